/*
 * Exercises the certificate-of-payment gateway against a seeded database, signing in once per test
 * and creating draft certificates for order 7 through the Create helper. Each test then drives a
 * certificate through update, validation, submit, certify, reject, approve and remove calls. It
 * checks both the per-item ProcessDetails outcome and the stored row read back through
 * GetCOPDetails. Every helper wraps a single COPItem under process id 1, so each response is read
 * as one process entry with one message. Together the tests pin down the order of steps the
 * workflow accepts and the text each refused step returns.
 */
using Wrench_DataContract.CertificateOfPayment;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class CertificateOfPaymentTests : DatabaseTest
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so the seeded rows, this
        /// gateway and the token are fresh for each test method.
        /// </summary>
        private readonly CertificateOfPayment gateway = new CertificateOfPayment();
        private readonly string token;

        public CertificateOfPaymentTests()
        {
            // Order 7 is the one Create uses and order 8 is the target of the update tests. Order
            // 9 is deliberately left absent so validation has a missing order to report.
            Sql("INSERT INTO PROJECTS (PROJECT_ID, PROJECT_NAME) VALUES (1, 'Bridge'); INSERT INTO ORDERS VALUES (7, 1, 'Piling'), (8, 1, 'Deck')");
            token = SignIn();
        }

        /// <summary>
        /// Wraps one certificate into a request under process id 1, so Message can read the
        /// response's single process entry with Single.
        /// </summary>
        private COPRequest Item(COPDetails details) => new COPRequest { Token = token, cop = [new COPItem { PROCESS_ID = 1, copDetails = details }] };

        /// <summary>
        /// Short form for steps that need only the certificate id (submit, certify, approve,
        /// remove); remarks carry the reason text that a reject stores.
        /// </summary>
        private COPRequest Item(long id, string remarks = null) => Item(new COPDetails { COP_ID = id, REMARKS = remarks });

        /// <summary>
        /// Creates a valid one-month draft for order 7 and returns the id from the single
        /// ObjectInfo entry; if creation is refused, Single throws, so the test fails with an
        /// exception rather than continuing with a wrong id.
        /// </summary>
        private long Create(double amount = 1500) => gateway.CreateCOP(Item(new COPDetails { ORDER_ID = 7, PERIOD_FROM = "2025-01-01", PERIOD_TO = "2025-01-31", AMOUNT = amount })).ObjectInfo.Single().ObjectId;

        /// <summary>
        /// Single on both levels throws if the response carries no process entry, several, or a
        /// number of messages other than one.
        /// </summary>
        private static string Message(ProcessResponse response) => response.ProcessDetails.Single().Messages.Single();

        private DataResponse Details(long id) => gateway.GetCOPDetails(Request(token, "COP_ID", id));

        [Fact]
        public void CreateValidateUpdateAndRemoveDrafts()
        {
            long id = Create();
            DataResponse details = Details(id);
            Assert.Equal(1, Status(details.ProcessDetails));
            Assert.Equal("Piling", Field(details, "COP", "ORDER_NAME"));
            Assert.Equal(1500.0, Field(details, "COP", "AMOUNT"));
            Assert.Equal("DRAFT", Field(details, "COP", "STATUS"));

            // A partial update that sends only ORDER_ID and AMOUNT; the check below shows
            // PERIOD_TO kept its stored value, so fields left unset do not overwrite stored ones.
            Assert.Equal(1, Status(gateway.UpdateCOP(Item(new COPDetails { COP_ID = id, ORDER_ID = 8, AMOUNT = 900 })).ProcessDetails));
            Assert.Equal(8L, Field(Details(id), "COP", "ORDER_ID"));
            Assert.Equal("2025-01-31", Field(Details(id), "COP", "PERIOD_TO"));

            // Validation reports success for a valid change but, as the next assertion shows,
            // writes nothing: the period end is unchanged.
            Assert.Equal(1, Status(gateway.ValidateManageCOP(Item(new COPDetails { COP_ID = id, PERIOD_TO = "2025-02-28" })).ProcessDetails));
            Assert.Equal("2025-01-31", Field(Details(id), "COP", "PERIOD_TO"));
            Assert.Contains("Order 9 does not exist", Message(gateway.ValidateManageCOP(Item(new COPDetails { ORDER_ID = 9, PERIOD_FROM = "2025-01-01", PERIOD_TO = "2025-01-31", AMOUNT = 1 }))));
            // The new start lies after the stored end, so validation merges the sent field with
            // the stored row before comparing the period.
            Assert.Contains("ends (PERIOD_TO) before", Message(gateway.ValidateManageCOP(Item(new COPDetails { COP_ID = id, PERIOD_FROM = "2025-03-01" }))));
            Assert.Contains("may not be negative", Message(gateway.CreateCOP(Item(new COPDetails { ORDER_ID = 7, PERIOD_FROM = "2025-01-01", PERIOD_TO = "2025-01-31", AMOUNT = -5 }))));
            // One row after the refused calls proves that none of the failing validations or the
            // negative-amount create inserted anything.
            Assert.Equal(1L, Query("SELECT COUNT(*) FROM COP").Rows[0][0]);

            // Removal hides the certificate from the list and leaves it REMOVED, a status UPDATE
            // refuses because it takes only DRAFT or REJECTED.
            Assert.Equal(1, Status(gateway.RemoveCOP(Item(id)).ProcessDetails));
            Assert.Empty(gateway.GetCOPList(Request(token)).DataList["COP"]);
            Assert.Contains("is REMOVED: UPDATE takes a certificate that is DRAFT or REJECTED", Message(gateway.UpdateCOP(Item(id))));
            Assert.Contains("Certificate 99 does not exist", Message(gateway.RemoveCOP(Item(99))));
            // A submit without COP_ID is refused before any lookup by id.
            Assert.Contains("(COP_ID) is required", Message(gateway.SubmitCOP(Item(new COPDetails()))));
        }

        [Fact]
        public void ApprovalStepsGoInTheirOrderOnly()
        {
            long id = Create();
            // Each step taken out of order is refused with the current status and the expected one
            // named in the message, before the chain is run properly.
            Assert.Contains("is DRAFT: CERTIFY takes a certificate that is SUBMITTED", Message(gateway.CertifyCOP(Item(id))));
            Assert.Equal(1, Status(gateway.SubmitCOP(Item(id)).ProcessDetails));
            Assert.Contains("is SUBMITTED: UPDATE", Message(gateway.UpdateCOP(Item(id))));
            Assert.Contains("is SUBMITTED: APPROVE takes a certificate that is CERTIFIED", Message(gateway.ApproveCOP(Item(id))));
            Assert.Equal(1, Status(gateway.CertifyCOP(Item(id)).ProcessDetails));
            // Rejecting from CERTIFIED is allowed and returns the certificate to a status that
            // UPDATE accepts, so the whole chain can be run a second time.
            Assert.Equal(1, Status(gateway.RejectCOP(Item(id, "Retention missing")).ProcessDetails));
            Assert.Equal(1, Status(gateway.UpdateCOP(Item(new COPDetails { COP_ID = id, AMOUNT = 1350 })).ProcessDetails));
            Assert.Equal(1, Status(gateway.SubmitCOP(Item(id)).ProcessDetails));
            Assert.Equal(1, Status(gateway.CertifyCOP(Item(id)).ProcessDetails));
            Assert.Equal(1, Status(gateway.ApproveCOP(Item(id)).ProcessDetails));
            // APPROVED is final for REJECT; the status read back stays APPROVED.
            Assert.Contains("is APPROVED: REJECT", Message(gateway.RejectCOP(Item(id))));
            Assert.Equal("APPROVED", Field(Details(id), "COP", "STATUS"));
        }

        [Fact]
        public void ListDetailsAndOperationLogShowEveryStep()
        {
            long id = Create();
            // Moving the second certificate to order 8 makes the ORDER_ID filter below match
            // exactly one certificate.
            long other = Create(200);
            gateway.UpdateCOP(Item(new COPDetails { COP_ID = other, ORDER_ID = 8 }));
            gateway.SubmitCOP(Item(id));
            gateway.RejectCOP(Item(id, "Wrong period"));

            DataResponse list = gateway.GetCOPList(Request(token, "ORDER_ID", 8L));
            Assert.Equal(token, list.Token);
            Assert.Equal(1, Status(list.ProcessDetails));
            Assert.Equal(other, Field(list, "COP", "COP_ID"));
            // Both certificates belong to project 1, and GetCOPDetails refuses a filter that
            // matches more than one certificate.
            Assert.Contains("matches 2 certificates", gateway.GetCOPDetails(Request(token, "PROJECT_ID", 1L)).ProcessDetails.Single().Messages.Single());
            Assert.Equal(-1, Status(Details(99).ProcessDetails));

            DataResponse log = gateway.GetCOPOperationLog(Request(token, "COP_ID", id));
            Assert.Equal(1, Status(log.ProcessDetails));
            // The log holds one row per step for this COP_ID only, in call order, each pairing the
            // operation with the status it produced; the other certificate's update is absent.
            Assert.Equal(["CREATE DRAFT", "SUBMIT SUBMITTED", "REJECT REJECTED"], log.DataList["COP_OPERATION_LOG"].Select(x => x.Single(f => f.FieldName == "OPERATION").Value + " " + x.Single(f => f.FieldName == "STATUS").Value));
            Assert.Equal("Wrong period", log.DataList["COP_OPERATION_LOG"][2].Single(f => f.FieldName == "REMARKS").Value);
            // The reject row keeps the remarks sent with it and the name of the signed-in user.
            Assert.Equal("admin", log.DataList["COP_OPERATION_LOG"][2].Single(f => f.FieldName == "USER_NAME").Value);
            Assert.Equal(-1, Status(gateway.GetCOPOperationLog(Request(token, "COP_ID", 99L)).ProcessDetails));
            // A filter on an unknown field such as PASSWORD is refused with status -1 instead of
            // being ignored.
            Assert.Equal(-1, Status(gateway.GetCOPList(Request(token, "PASSWORD", "x")).ProcessDetails));
        }
    }
}
