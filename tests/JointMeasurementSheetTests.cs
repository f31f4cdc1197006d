/*
 * Tests the joint measurement sheet gateway, each instance against its own database seeded with
 * one project and orders 7 and 8. ManageJMS creates a sheet when no JMS_ID is given, from an
 * order, a year-month-day measured date and lines of BOQ item and quantity. When JMS_ID is set,
 * the same call updates that sheet. ValidateJMS applies the same checks but stores nothing. Sheets
 * move from DRAFT to SUBMITTED to APPROVED, and the list, detail and summary reads are checked
 * against that state.
 */
using Wrench_DataContract.JointMeasurementSheet;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class JointMeasurementSheetTests : DatabaseTest
    {
        private readonly JointMeasurementSheet gateway = new JointMeasurementSheet();
        private readonly string token;

        public JointMeasurementSheetTests()
        {
            // The ORDERS insert gives no column list, so the values follow the table's column
            // order.
            Sql("INSERT INTO PROJECTS (PROJECT_ID, PROJECT_NAME) VALUES (1, 'Bridge'); INSERT INTO ORDERS VALUES (7, 1, 'Piling'), (8, 1, 'Deck')");
            token = SignIn();
        }

        private JMSRequest Item(JMSDetails details) => new JMSRequest { Token = token, jms = [new JMSItem { PROCESS_ID = 1, jmsDetails = details }] };

        /// <summary>
        /// Submit and approve need only the sheet id.
        /// </summary>
        private JMSRequest Item(long id) => Item(new JMSDetails { JMS_ID = id });

        /// <summary>
        /// Takes an even count of numbers as pairs of BOQ item and quantity. For example, 101,
        /// 12.5, 102, 4 gives two lines.
        /// </summary>
        private static List<JMSLine> Lines(params double[] itemAndQuantity) => itemAndQuantity.Chunk(2).Select(x => new JMSLine { BOQ_ITEM_ID = (long)x[0], QUANTITY = x[1] }).ToList();

        /// <summary>
        /// Returns the JMS_ID of the sheet just created.
        /// </summary>
        private long Create(long order, params double[] lines) =>
            gateway.ManageJMS(Item(new JMSDetails { ORDER_ID = order, MEASURED_ON = "2025-03-10", jmsLines = Lines(lines) })).ObjectInfo.Single().ObjectId;

        private static string Message(ProcessResponse response) => response.ProcessDetails.Single().Messages.Single();

        [Fact]
        public void ManageJMSCreatesAndUpdatesAndValidateStoresNothing()
        {
            long id = Create(7, 101, 12.5, 102, 4);
            Assert.Equal(2L, Field(gateway.GetJMSList(Request(token, "JMS_ID", id)), "JMS", "LINE_COUNT"));
            // Giving lines on update replaces the old ones. After this call the details hold a
            // single line, item 103 with quantity 8, while MEASURED_ON keeps its value from
            // creation.
            ProcessResponse updated = gateway.ManageJMS(Item(new JMSDetails { JMS_ID = id, REMARKS = "Pier 2", jmsLines = Lines(103, 8) }));
            Assert.Equal(id, updated.ObjectInfo.Single().ObjectId);
            DataResponse details = gateway.GetJMSDetails(Request(token, "JMS_ID", id));
            Assert.Equal("Pier 2", Field(details, "JMS", "REMARKS"));
            Assert.Equal("2025-03-10", Field(details, "JMS", "MEASURED_ON"));
            Assert.Equal(8.0, Field(details, "JMS_LINE", "QUANTITY"));
            // An update without lines keeps the existing lines, so item 103 is still there.
            gateway.ManageJMS(Item(new JMSDetails { JMS_ID = id, REMARKS = "Pier 3" }));
            Assert.Equal(103L, Field(gateway.GetJMSDetails(Request(token, "JMS_ID", id)), "JMS_LINE", "BOQ_ITEM_ID"));

            // Validation reports success for a complete new sheet but adds no row. The count check
            // at the end confirms that only the created sheet exists.
            Assert.Equal(1, Status(gateway.ValidateJMS(Item(new JMSDetails { ORDER_ID = 8, MEASURED_ON = "2025-03-11", jmsLines = Lines(101, 1) })).ProcessDetails));
            Assert.Contains("at least one line", Message(gateway.ValidateJMS(Item(new JMSDetails { ORDER_ID = 8, MEASURED_ON = "2025-03-11" }))));
            Assert.Contains("above 0", Message(gateway.ValidateJMS(Item(new JMSDetails { JMS_ID = id, jmsLines = Lines(101, 0) }))));
            Assert.Contains("Order 9 does not exist", Message(gateway.ValidateJMS(Item(new JMSDetails { JMS_ID = id, ORDER_ID = 9 }))));
            // A date not in year-month-day form is refused by field name. The failed call still
            // returns an ObjectInfo entry, with ObjectId -1.
            ProcessResponse refused = gateway.ManageJMS(Item(new JMSDetails { ORDER_ID = 7, MEASURED_ON = "10.03.2025", jmsLines = Lines(101, 1) }));
            Assert.Contains("MEASURED_ON", Message(refused));
            Assert.Equal(-1, refused.ObjectInfo.Single().ObjectId);
            Assert.Equal(1L, Query("SELECT COUNT(*) FROM JMS").Rows[0][0]);
        }

        [Fact]
        public void SheetsAreSubmittedThenApprovedOnly()
        {
            long id = Create(7, 101, 3);
            // Approval needs SUBMITTED, and once submitted a sheet can no longer be changed
            // through ManageJMS.
            Assert.Contains("is DRAFT, not SUBMITTED: it cannot be approved", Message(gateway.ApproveJMS(Item(id))));
            ProcessResponse submitted = gateway.SubmitJMS(Item(id));
            Assert.Equal(1, Status(submitted.ProcessDetails));
            Assert.Equal(id, submitted.ObjectInfo.Single().ObjectId);
            Assert.Contains("is SUBMITTED, not DRAFT: it cannot be changed", Message(gateway.ManageJMS(Item(new JMSDetails { JMS_ID = id, REMARKS = "x" }))));
            Assert.Equal(1, Status(gateway.ApproveJMS(Item(id)).ProcessDetails));
            Assert.Equal("APPROVED", Field(gateway.GetJMSList(Request(token, "JMS_ID", id)), "JMS", "STATUS"));
            Assert.Contains("Measurement sheet 99 does not exist", Message(gateway.SubmitJMS(Item(99))));
            Assert.Contains("(JMS_ID) is required", Message(gateway.ApproveJMS(Item(new JMSDetails()))));
        }

        [Fact]
        public void ListDetailsAndSummaryReadTheSheets()
        {
            // Order 7 gets two sheets, with quantities of item 101 of 10 and 5. The first sheet
            // also has a line for 102. Only the first sheet is approved, and order 8's sheet must
            // stay out of order 7's reads.
            long first = Create(7, 101, 10, 102, 2);
            long second = Create(7, 101, 5);
            Create(8, 101, 1);
            gateway.SubmitJMS(Item(first));
            gateway.ApproveJMS(Item(first));

            DataResponse list = gateway.GetJMSList(Request(token, "ORDER_ID", 7L));
            Assert.Equal(token, list.Token);
            Assert.Equal(1, Status(list.ProcessDetails));
            // The first field of each list row is compared with the ids, so the list returns its
            // sheets in creation order.
            Assert.Equal([first, second], list.DataList["JMS"].Select(row => row[0].Value));
            // Details by ORDER_ID return the lines of every sheet of the order: 2 + 1 = 3.
            Assert.Equal(3, gateway.GetJMSDetails(Request(token, "ORDER_ID", 7L)).DataList["JMS_LINE"].Count);
            Assert.Equal(-1, Status(gateway.GetJMSDetails(Request(token, "JMS_ID", 99L)).ProcessDetails));

            // For item 101 on order 7 the summary counts 2 sheets and measures 10 + 5 = 15. Only
            // the approved sheet's 10 is counted as approved.
            DataResponse summary = gateway.GetJMSSummary(Request(token, "ORDER_ID", 7L, "BOQ_ITEM_ID", 101L));
            Assert.Equal(1, Status(summary.ProcessDetails));
            Assert.Equal(2L, Field(summary, "JMS_SUMMARY", "SHEET_COUNT"));
            Assert.Equal(15.0, Field(summary, "JMS_SUMMARY", "MEASURED_QUANTITY"));
            Assert.Equal(10.0, Field(summary, "JMS_SUMMARY", "APPROVED_QUANTITY"));
        }
    }
}
