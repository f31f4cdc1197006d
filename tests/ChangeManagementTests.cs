/*
 * Drives the change-request gateway over a fixture of one order, one document file on disk, two
 * linked tasks and one BOQ item. With these, a change request can name objects of type DOCUMENT,
 * TASK and BOQ_ITEM. Each object carries change descriptions that become rows in CR_REQUESTS.
 * While the change request is SUBMITTED, these requests are accepted, rejected or revoked one by
 * one, and approval is allowed only once none is open. Approval then applies the accepted changes,
 * making a new document revision and rescheduling the dependent task. The tests check per-process
 * outcomes and the stored rows read by raw SQL, and cover flush, rejection, batched approval, the
 * workflow comment log and the workspace counts.
 */
using Wrench_DataContract.ChangeManagement;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;
using Gateway = Wrench_BizLogic.GateWay.CChangeManagement;

namespace Wrench_Tests
{
    public class ChangeManagementTests : DatabaseTest
    {
        private readonly Gateway gateway = new Gateway();
        private readonly string token;

        // Order 7; document 3 (revision 0); tasks 1 (10 days from 2025-01-01) -> 2; BOQ item 4 of bill 1.
        public ChangeManagementTests()
        {
            // Files live in a fresh temporary directory named through WRENCH_FILES; plan.pdf is
            // written there because document 3 points at it and approval later makes a new
            // revision of that document.
            string files = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("WRENCH_FILES", files);
            File.WriteAllText(Path.Combine(files, "plan.pdf"), "plan");
            // Task 2 depends on task 1 but is planned to start before task 1 finishes, so an
            // approved TASK change has to push task 2's start out to task 1's planned finish.
            Sql("INSERT INTO PROJECTS VALUES (1, 'P', NULL); INSERT INTO ORDERS VALUES (7, 1, 'Deck');" +
                "INSERT INTO DOCUMENT_FILES (FILE_ID, FILE_NAME, FILE_URL, REVISION, CREATED_ON) VALUES (3, 'plan.pdf', 'plan.pdf', 0, '');" +
                "INSERT INTO WBS (WBS_ID, PROJECT_ID, WBS_NAME) VALUES (1, 1, 'W'); INSERT INTO TASKS (TASK_ID, WBS_ID, TASK_NAME, PLANNED_START, PLANNED_FINISH, DURATION) " +
                "VALUES (1, 1, 'Dig', '2025-01-01', '2025-01-11', 10), (2, 1, 'Pour', '2025-01-05', '2025-01-08', 3); INSERT INTO TASK_DEPENDENCIES (TASK_ID, PREDECESSOR_ID) VALUES (2, 1);" +
                "INSERT INTO BOQ (BOQ_ID, ORDER_ID, CREATED_ON) VALUES (1, 7, ''); INSERT INTO BOQ_ITEMS (BOQ_ITEM_ID, BOQ_ID, SEQUENCE_NO, ITEM_CODE, DESCRIPTION) VALUES (4, 1, 1, '1', 'Concrete')");
            // This second user later accepts requests under its own token and then appears among
            // the notification recipients.
            AddUser("reviewer");
            token = SignIn();
        }

        /// <summary>
        /// Every change string becomes its own request with cause code 2; INT_REV_NO is 0, the
        /// revision the fixture document starts at.
        /// </summary>
        private static CRObject Obj(string type, int id, params string[] changes) => new CRObject { cRObjectDetails = new CRObjectDetails { OBJECT_TYPE = type, OBJECT_ID = id, INT_REV_NO = 0 },
            cRObjectChangeRequests = changes.Select(x => new CRObjectChangeRequest { cRRequestDetails = new CRRequestDetails { CHANGE_DESCRIPTION = x, CAUSE_CODE_ID = 2 } }).ToList() };

        /// <summary>
        /// Every change request built here targets order 7 in NORMAL mode and carries one custom
        /// property, which a later update without properties must keep.
        /// </summary>
        private static CRItem Cr(int process, string refNo, params CRObject[] objects) => new CRItem { PROCESS_ID = process, cRHeader = new CRHeader { CR_REF_NO = refNo, CR_MODE = "NORMAL", ORDER_ID = 7 },
            cRObjects = objects.ToList(), cRCustomProperty = [new CRCustomProperty { CHAR_FIELD = "Zone", CHAR_VALUE = "A" }] };

        /// <summary>
        /// Minimal item naming only CR_ID, used for remove, approve, reject and close; REMARKS is
        /// stored as the last comment that the notification details show.
        /// </summary>
        private static CRItem Id(int id, string remarks = null) => new CRItem { PROCESS_ID = 1, cRHeader = new CRHeader { CR_ID = id, REMARKS = remarks } };

        private CRRequest Req(params CRItem[] items) => new CRRequest { Token = token, changeRequest = items.ToList() };

        /// <summary>
        /// All creates share the reference CR-1 and still yield separate change requests, as the
        /// later tests submit and approve several of them.
        /// </summary>
        private int Create(params CRObject[] objects) => gateway.CreateCR(Req(Cr(1, "CR-1", objects))).ObjectInfo.Single().ObjectId;

        private ProcessResponse Submit(int id) => gateway.SubmitCR(new SubmitCRRequest { Token = token, submitCR = [new SubmitCRItem { PROCESS_ID = 1, CR_ID = id }] });

        /// <summary>
        /// The token argument lets a user other than the signed-in one decide requests; each
        /// comment is "c" followed by the request id.
        /// </summary>
        private static CRRequestRequest Requests(string who, int cr, params long[] ids) => new CRRequestRequest { Token = who,
            cRRequestProcess = [new CRRequestProcess { PROCESS_ID = 1, CR_ID = cr, cRRequestList = ids.Select(x => new CRRequestListItem { REQUEST_ID = (int)x, COMMENTS = "c" + x }).ToList() }] };

        /// <summary>
        /// Returns every request id across all change requests in ascending order; in the approval
        /// test, r[0] is the document's request, r[1] and r[2] are the task's two, and r[3] is the
        /// BOQ item's.
        /// </summary>
        private static long[] RequestIds() => Query("SELECT REQUEST_ID FROM CR_REQUESTS ORDER BY REQUEST_ID").Rows.Cast<System.Data.DataRow>().Select(x => (long)x[0]).ToArray();

        private static string Message(ProcessResponse response) => response.ProcessDetails.Single().Messages.Single();

        private DataResponse Details(int id) => gateway.GetCRDetails(Request(token, "CR_ID", id));

        private static object Value(string sql) => Query(sql).Rows[0][0];

        [Fact]
        public void BatchCreatesEachEntryOnceThenDraftsAreUpdatedAndRemoved()
        {
            // One batch of two entries with process ids 5 and 6; both succeed, and ObjectInfo
            // lists the two new ids in batch order.
            ProcessResponse created = gateway.CreateCR(Req(Cr(5, "CR-1", Obj("DOCUMENT", 3, "Redraw")), Cr(6, "CR-2", Obj("TASK", 2, "Longer"))));
            Assert.Equal(new[] { 5, 6 }, created.ProcessDetails.Where(x => x.ProcessStatus == 1).Select(x => x.ProcessId));
            int first = created.ObjectInfo[0].ObjectId, second = created.ObjectInfo[1].ObjectId;
            Assert.NotEqual(first, second);
            DataResponse details = Details(second);
            Assert.Equal("Deck", Field(details, "CR", "ORDER_NAME"));
            Assert.Equal("Pour", Field(details, "CR_OBJECTS", "OBJECT_NAME"));
            Assert.Equal("Longer", Field(details, "CR_REQUESTS", "CHANGE_DESCRIPTION"));
            // CAUSE_CODE reads back the CAUSE_CODE_ID that Obj sends for every request.
            Assert.Equal(2L, Field(details, "CR_REQUESTS", "CAUSE_CODE"));
            Assert.Equal("A", Field(details, "CR_CUSTOM_PROPERTY", "CHAR_VALUE"));

            // A blank reference, an unknown BOQ item id and an unknown object type are each
            // refused; the count of two rows afterwards shows none of them was written.
            Assert.Contains("CR_REF_NO", Message(gateway.CreateCR(Req(Cr(1, " ")))));
            Assert.Contains("BOQ_ITEM '99' does not exist", Message(gateway.CreateCR(Req(Cr(1, "X", Obj("BOQ_ITEM", 99))))));
            Assert.Contains("'PLAN' is unknown", Message(gateway.CreateCR(Req(Cr(1, "X", Obj("PLAN", 3))))));
            Assert.Equal(2L, Value("SELECT COUNT(*) FROM CR"));

            // The update sends a null reference and null custom properties; the stored reference
            // and property survive, while the object read back is now the BOQ item.
            CRItem update = Cr(1, null, Obj("BOQ_ITEM", 4, "Qty"));
            update.cRHeader.CR_ID = first;
            update.cRCustomProperty = null;
            Assert.Equal(1, Status(gateway.UpdateCR(Req(update)).ProcessDetails));
            details = Details(first);
            Assert.Equal("CR-1", Field(details, "CR", "CR_REF_NO"));
            Assert.Equal("Concrete", Field(details, "CR_OBJECTS", "OBJECT_NAME"));
            Assert.Equal("Qty", Field(details, "CR_REQUESTS", "CHANGE_DESCRIPTION"));
            Assert.Equal("Zone", Field(details, "CR_CUSTOM_PROPERTY", "CHAR_FIELD"));

            // After removal the list shows only the second change request, and UPDATE refuses the
            // removed one because it takes only DRAFT.
            Assert.Equal(1, Status(gateway.RemoveCR(Req(Id(first))).ProcessDetails));
            Assert.Equal(second, Convert.ToInt32(Field(gateway.GetCRList(Request(token)), "CR", "CR_ID")));
            Assert.Contains("is REMOVED: UPDATE takes a change request that is DRAFT", Message(gateway.UpdateCR(Req(Id(first)))));
            Assert.Contains("Change request 99 does not exist", Message(gateway.RemoveCR(Req(Id(99)))));
            // Details are wrapped in a ProcessResponse only to reuse Message; a removed change
            // request no longer matches.
            Assert.Contains("No change request matches", Message(new ProcessResponse { ProcessDetails = Details(first).ProcessDetails }));
        }

        [Fact]
        public void RequestsAreDecidedThenApprovalRevisesAndSchedulesTheAcceptedObjects()
        {
            // Four requests result: one for the document, two for the task and one for the BOQ
            // item.
            int id = Create(Obj("DOCUMENT", 3, "Redraw"), Obj("TASK", 2, "Move", "Extra"), Obj("BOQ_ITEM", 4, "Qty"));
            long[] r = RequestIds();
            // While DRAFT, neither approval nor a request decision is allowed, and a second submit
            // is refused once the change request is SUBMITTED.
            Assert.Contains("is DRAFT: APPROVE takes a change request that is SUBMITTED", Message(gateway.ApproveCR(Req(Id(id)))));
            Assert.Contains("is DRAFT: ACCEPT", Message(gateway.AcceptRequest(Requests(token, id, r[0]))));
            Assert.Equal(1, Status(Submit(id).ProcessDetails));
            Assert.Contains("is SUBMITTED: SUBMIT", Message(Submit(id)));
            // Approval waits until no request is OPEN, and all four are still open at this point.
            Assert.Contains("4 open requests", Message(gateway.ApproveCR(Req(Id(id)))));

            string reviewer = SignIn("reviewer");
            Assert.Equal(1, Status(gateway.AcceptRequest(Requests(reviewer, id, r[0], r[1])).ProcessDetails));
            // The batch mixes open r[2] with already accepted r[1] and is refused as a whole,
            // since r[2] can still be rejected on its own right after.
            Assert.Contains("is ACCEPTED: REJECT takes a request that is OPEN", Message(gateway.RejectRequest(Requests(token, id, r[2], r[1]))));
            Assert.Contains("has no request '99'", Message(gateway.RevokeRequest(Requests(token, id, 99))));
            Assert.Equal(1, Status(gateway.RejectRequest(Requests(token, id, r[2])).ProcessDetails));
            Assert.Equal(1, Status(gateway.RevokeRequest(Requests(token, id, r[3])).ProcessDetails));
            Assert.Equal("ACCEPTED REJECTED REVOKED", string.Join(" ", Details(id).DataList["CR_REQUESTS"].Skip(1).Select(x => x.Single(f => f.FieldName == "STATUS").Value)));
            // Locking the WBS blocks approval; the reads that follow show neither the document
            // revision nor the task start moved, so a failed approval applies none of its changes.
            Sql("UPDATE WBS SET IS_LOCKED = 1");
            Assert.Contains("The WBS is locked", Message(gateway.ApproveCR(Req(Id(id)))));
            Assert.Equal(new object[] { 0L, "2025-01-05" }, new[] { Value("SELECT MAX(REVISION) FROM DOCUMENT_FILES WHERE DOCUMENT_ID = 3"), Value("SELECT PLANNED_START FROM TASKS WHERE TASK_ID = 2") });
            Sql("UPDATE WBS SET IS_LOCKED = 0");

            // With the lock lifted, approval makes revision 1 of document 3 and moves task 2's
            // start to task 1's planned finish, ten days after task 1's start. The BOQ revision
            // stays 0, since its only request was revoked.
            Assert.Equal(1, Status(gateway.ApproveCR(Req(Id(id))).ProcessDetails));
            Assert.Equal(1L, Value("SELECT MAX(REVISION) FROM DOCUMENT_FILES WHERE DOCUMENT_ID = 3"));
            Assert.Equal("2025-01-11", Value("SELECT PLANNED_START FROM TASKS WHERE TASK_ID = 2"));
            Assert.Equal(0L, Value("SELECT REVISION_NO FROM BOQ"));
            // CURRENT_REV_NO on the document object reports the revision the approval created.
            Assert.Equal(1L, Details(id).DataList["CR_OBJECTS"][0].Single(x => x.FieldName == "CURRENT_REV_NO").Value);

            Assert.Contains("is APPROVED: REJECT", Message(gateway.RejectCR(Req(Id(id)))));
            // An approved change request can no longer be rejected but can be closed, and closing
            // stores "done" as the last comment.
            Assert.Equal(1, Status(gateway.CloseCR(Req(Id(id, "done"))).ProcessDetails));
            // The workflow log has one entry per step in call order, each decided request numbered
            // by its position; column 5 names the stage, SUBMIT for the first entry and REVIEW for
            // the seventh.
            DataResponse log = new Workflow().GetWFCommentLogList(Request(token, "OBJECT_TYPE", "CR", "OBJECT_ID", id));
            Assert.Equal("SUBMIT|ACCEPT REQUEST 1|ACCEPT REQUEST 2|REJECT REQUEST 3|REVOKE REQUEST 4|APPROVE|CLOSE", string.Join("|", log.DataList["WF_COMMENT_LOG"].Select(x => x[8].Value)));
            Assert.Equal(new object[] { "SUBMIT", "REVIEW" }, new[] { log.DataList["WF_COMMENT_LOG"][0][5].Value, log.DataList["WF_COMMENT_LOG"][6][5].Value });
            DataResponse notification = gateway.GetCRNotificationDetails(Request(token, "CR_ID", id));
            Assert.Equal("done", Field(notification, "CR_NOTIFICATION", "LAST_COMMENTS"));
            // The recipients are the two users who acted on this change request.
            Assert.Equal(new object[] { "admin", "reviewer" }, notification.DataList["CR_NOTIFICATION_RECIPIENTS"].Select(x => x[1].Value));
        }

        [Fact]
        public void FlushResetsTheWorkflowAndApprovalFlagsRejectionAndBatchesHold()
        {
            int id = Create(Obj("BOQ_ITEM", 4, "Qty"));
            // Flush is refused while DRAFT; after submit and acceptance it resets the change
            // request to DRAFT, its request to OPEN and the workflow run to FLUSHED.
            Assert.Contains("is DRAFT: FLUSH", Message(gateway.FlushCRWorkflow(new FlushCRWFRequest { Token = token, flushCRWF = [new FlushCRWFItem { PROCESS_ID = 1, CR_ID = id }] })));
            Submit(id);
            gateway.AcceptRequest(Requests(token, id, RequestIds()));
            Assert.Equal(1, Status(gateway.FlushCRWorkflow(new FlushCRWFRequest { Token = token, flushCRWF = [new FlushCRWFItem { PROCESS_ID = 1, CR_ID = id }] }).ProcessDetails));
            Assert.Equal("DRAFT OPEN FLUSHED", $"{Value("SELECT STATUS FROM CR")} {Value("SELECT STATUS FROM CR_REQUESTS")} {Value("SELECT STATUS FROM WF_RUN")}");

            Submit(id);
            gateway.AcceptRequest(Requests(token, id, RequestIds()));
            // With OBJECT_REVISE_REQUIRED set to 0, approval succeeds but the BOQ revision stays 0
            // even though its request was accepted.
            CRItem noRevision = Id(id);
            noRevision.cRHeader.OBJECT_REVISE_REQUIRED = 0;
            Assert.Equal(1, Status(gateway.ApproveCR(Req(noRevision)).ProcessDetails));
            Assert.Equal(0L, Value("SELECT REVISION_NO FROM BOQ"));

            // These change requests have no objects and so no requests, so each can be approved
            // right after submit; two are approved in one batch under process ids 1 and 2.
            int second = Create(), third = Create();
            Submit(second);
            Submit(third);
            CRItem other = Id(third);
            other.PROCESS_ID = 2;
            Assert.All(gateway.ApproveCR(Req(Id(second), other)).ProcessDetails, x => Assert.Equal(1, x.ProcessStatus));
            int rejected = Create();
            Submit(rejected);
            // Rejecting from SUBMITTED is allowed, and a REJECTED change request can no longer be
            // approved.
            Assert.Equal(1, Status(gateway.RejectCR(Req(Id(rejected, "too late"))).ProcessDetails));
            Assert.Contains("is REJECTED: APPROVE", Message(gateway.ApproveCR(Req(Id(rejected)))));

            DataResponse counts = gateway.GetCRWorkspaceCount(Request(token));
            // Three APPROVED (the first change request after its second approval, plus the batched
            // two) and one REJECTED, with every other status at zero.
            Assert.Equal("DRAFT 0 SUBMITTED 0 APPROVED 3 REJECTED 1 CLOSED 0", string.Join(" ", counts.DataList["CR_WORKSPACE_COUNT"].SelectMany(x => x.Select(f => f.Value))));
        }
    }
}
