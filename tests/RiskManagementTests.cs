/*
 * Checks the risk register gateway: risks are created and updated in batches whose progress is
 * recorded under a BULK_OPERATION_ID, and a risk is read back with its action items and their
 * counts. Risks wraps details into one request with 1-based PROCESS_IDs, so ProcessDetails[i]
 * belongs to the i-th risk given. Bulk reads the progress row back as "total processed status" for
 * comparison.
 */
using Wrench_DataContract.RiskManagement;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class RiskManagementTests : DatabaseTest
    {
        private readonly RiskManagement gateway = new RiskManagement();
        private readonly string token;

        public RiskManagementTests()
        {
            Sql("INSERT INTO PROJECTS (PROJECT_ID, PROJECT_NAME) VALUES (1, 'Bridge')");
            // The owner becomes user 2, the OWNER_ID the first risk names.
            AddUser("owner");
            token = SignIn();
        }

        /// <summary>
        /// bulk may be null; the action-item test passes null and never reads a progress row.
        /// </summary>
        private RiskRequest Risks(int? bulk, params RiskDetails[] risks) => new RiskRequest { Token = token, BULK_OPERATION_ID = bulk,
            risk = risks.Select((x, i) => new RiskItem { PROCESS_ID = i + 1, risk = x }).ToList() };

        /// <summary>
        /// Joins the three columns with spaces, e.g. "3 3 -3"; Rows[0] throws if the id has no row.
        /// </summary>
        private static string Bulk(int id) => string.Join(" ", Query("SELECT TOTAL_COUNT, PROCESS_COUNT, PROCESS_STATUS FROM BULK_OPERATION WHERE BULK_OPERATION_ID = " + id).Rows[0].ItemArray);

        [Fact]
        public void RisksAreRegisteredAndUpdatedWithBulkProgress()
        {
            // The second risk names a project that does not exist and the third has a blank title,
            // so only the first is created.
            ProcessResponse created = gateway.CreateRisk(Risks(5, new RiskDetails { PROJECT_ID = 1, RISK_TITLE = "Crane failure", PROBABILITY = 3, IMPACT = 5, OWNER_ID = 2 },
                new RiskDetails { PROJECT_ID = 9, RISK_TITLE = "Flood" }, new RiskDetails { PROJECT_ID = 1, RISK_TITLE = " " }));
            Assert.Equal(new[] { 1, -1, -1 }, created.ObjectInfo.Select(x => x.ObjectId));
            Assert.Equal("Project 9 does not exist.", created.ProcessDetails[1].Messages.Single());
            Assert.Contains("RISK_TITLE", created.ProcessDetails[2].Messages.Single());
            // Status -3 marks a batch with both successes and failures: 3 items, 3 processed, 1
            // created. Compare "1 1 -1" when every item fails and "1 1 1" when every item
            // succeeds.
            Assert.Equal("3 3 -3", Bulk(5));
            DataResponse risk = gateway.GetRiskDetails(Request(token, "RISK_ID", 1L));
            Assert.Equal("OPEN owner 5", $"{Field(risk, "RISK", "STATUS")} {Field(risk, "RISK", "OWNER_NAME")} {Field(risk, "RISK", "IMPACT")}");

            // The second item in the same batch names owner 99 and fails on its own.
            ProcessResponse updated = gateway.UpdateRisk(Risks(6, new RiskDetails { RISK_ID = 1, PROBABILITY = 1, STATUS = "MITIGATED" }, new RiskDetails { RISK_ID = 1, OWNER_ID = 99 }));
            Assert.Equal(new[] { 1, -1 }, updated.ProcessDetails.Select(x => x.ProcessStatus));
            Assert.Equal("2 2 -3", Bulk(6));
            risk = gateway.GetRiskDetails(Request(token, "RISK_ID", 1L));
            // Fields not given keep their values: the title and owner 2 survive the update.
            Assert.Equal("MITIGATED 1 Crane failure 2", $"{Field(risk, "RISK", "STATUS")} {Field(risk, "RISK", "PROBABILITY")} {Field(risk, "RISK", "RISK_TITLE")} {Field(risk, "RISK", "OWNER_ID")}");
            Assert.Equal("Risk 7 does not exist.", gateway.UpdateRisk(Risks(8, new RiskDetails { RISK_ID = 7 })).ProcessDetails.Single().Messages.Single());
            Assert.Equal("1 1 -1", Bulk(8));
            // An update naming only RISK_ID still counts as a success.
            gateway.UpdateRisk(Risks(9, new RiskDetails { RISK_ID = 1 }));
            Assert.Equal("1 1 1", Bulk(9));
        }

        [Fact]
        public void ARiskIsViewedWithItsActionItemsCounted()
        {
            gateway.CreateRisk(Risks(null, new RiskDetails { PROJECT_ID = 1, RISK_TITLE = "Wind" }, new RiskDetails { PROJECT_ID = 1, RISK_TITLE = "Rain" }));
            // Risk 1 gets an open item due in 2000, an open item due in 2999 and a closed item
            // with no due date; risk 2 gets one open item.
            Sql("INSERT INTO RISK_ACTION_ITEMS (RISK_ID, DESCRIPTION, DUE_DATE, STATUS) VALUES (1, 'Forecast', '2000-01-01', 'OPEN'), (1, 'Tie down', '2999-01-01', 'OPEN'), " +
                "(1, 'Brief', NULL, 'CLOSED'), (2, 'Tarps', NULL, 'OPEN')");
            DataResponse counts = gateway.GetRiskActionItemsCount(Request(token, "RISK_ID", 1L));
            Assert.Equal(1, Status(counts.ProcessDetails));
            // Only the open item due in 2000 is overdue, not the one due in 2999, which gives
            // total 3, open 2, closed 1, overdue 1.
            Assert.Equal("3 2 1 1", string.Join(" ", new[] { "TOTAL_COUNT", "OPEN_COUNT", "CLOSED_COUNT", "OVERDUE_COUNT" }.Select(x => Field(counts, "RISK_ACTION_ITEMS_COUNT", x))));
            // Filtering by project gives one count row per risk.
            Assert.Equal(2, gateway.GetRiskActionItemsCount(Request(token, "PROJECT_ID", 1L)).DataList["RISK_ACTION_ITEMS_COUNT"].Count);
            Assert.Equal(3, gateway.GetRiskDetails(Request(token, "RISK_ID", 1L)).DataList["RISK_ACTION_ITEMS"].Count);

            Assert.Equal("No risk matches the request.", gateway.GetRiskActionItemsCount(Request(token, "RISK_ID", 3L)).ProcessDetails.Single().Messages.Single());
            // Details need a filter that picks out one risk, so a project with two risks is
            // refused.
            Assert.Contains("matches 2 risks", gateway.GetRiskDetails(Request(token, "PROJECT_ID", 1L)).ProcessDetails.Single().Messages.Single());
        }
    }
}
