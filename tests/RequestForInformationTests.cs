/*
 * Exercises the request-for-information gateway against a seeded database. Drafts are created,
 * edited and removed, then moved through submit, send, respond, close and reopen, and finally
 * forwarded with clarifications and replies. Rfis builds multi-item requests whose 1-based
 * PROCESS_ID lets results be read back by index, and Rfi reads single fields back through
 * GetRFIDetails. Tokens of different users from SignIn drive the steps that belong to the
 * coordinator, the addressee or the adviser, and the sent mails are checked at the end.
 */
using Wrench_DataContract.RequestForInformation;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class RequestForInformationTests : DatabaseTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own gateway and runs
        /// the constructor's seeding again.
        /// </summary>
        private readonly RequestForInformation gateway = new RequestForInformation();
        /// <summary>
        /// Session of the default SignIn user, which the conversation test shows as admin; it
        /// drafts and submits the RFIs.
        /// </summary>
        private readonly string token;

        // Project 1 uses RFI type 1 (coordinator: user 2) and type 2 (no coordinator); users 3 and 4 answer and advise.
        public RequestForInformationTests()
        {
            // Only types 1 and 2 are linked to project 1, so type 3 exists but is refused for it;
            // only type 1 gets a coordinator row.
            Sql("INSERT INTO PROJECTS (PROJECT_ID, PROJECT_NAME) VALUES (1, 'Bridge'); INSERT INTO RFI_TYPES (RFI_TYPE_ID, RFI_TYPE_NAME) VALUES (1, 'Design'), (2, 'Site'), (3, 'Other');" +
                "INSERT INTO PROJECT_RFI_TYPES VALUES (1, 1, ''), (1, 2, ''); INSERT INTO PROJECT_RFI_COORDINATORS VALUES (1, 1, 2)");
            // The user ids the tests rely on follow this call order, so reordering these lines
            // breaks ADDRESSED_TO = 3 and FORWARD_TO = 4.
            AddUser("coordinator", "coordinator@site.test");
            AddUser("engineer", "engineer@site.test");
            AddUser("adviser", "adviser@site.test");
            token = SignIn();
        }

        /// <summary>
        /// Item i gets PROCESS_ID i + 1, so ProcessDetails[1] in a test belongs to the second
        /// details object given; the token is a parameter so that steps can run as other users.
        /// </summary>
        private static RFIRequest Rfis(string who, params RFIDetails[] rfis) => new RFIRequest { Token = who, rFIs = rfis.Select((x, i) => new RFIItem { PROCESS_ID = i + 1, rfiDetails = x }).ToList() };

        /// <summary>
        /// Single throws unless there is exactly one detail carrying one message, so this suits
        /// only one-item requests.
        /// </summary>
        private static string Message(ProcessResponse response) => response.ProcessDetails.Single().Messages.Single();

        /// <summary>
        /// Drafts a complete RFI on project 1 and returns its new id; the first call in a test
        /// gives id 1, as the messages naming RFI 1 expect.
        /// </summary>
        private long Create(long type = 1) => gateway.CreateRFI(Rfis(token, new RFIDetails { PROJECT_ID = 1, RFI_TYPE_ID = type, SUBJECT = "Rebar", QUESTION = "Which grade?" })).ObjectInfo[0].ObjectId;

        /// <summary>
        /// Reads one column of the RFI record returned for that id, under the admin token.
        /// </summary>
        private object Rfi(long id, string field) => Field(gateway.GetRFIDetails(Request(token, "RFI_ID", id)), "RFI", field);

        [Fact]
        public void DraftsAreRaisedEditedAndRemoved()
        {
            ProcessResponse created = gateway.CreateRFI(Rfis(token, new RFIDetails { PROJECT_ID = 1, RFI_TYPE_ID = 1, SUBJECT = "Rebar", QUESTION = "Which grade?" },
                new RFIDetails { PROJECT_ID = 1, RFI_TYPE_ID = 3, SUBJECT = "X" }, new RFIDetails { PROJECT_ID = 1, RFI_TYPE_ID = 1 }));
            // Refused items get ObjectId -1 while the valid one still gets id 1, so one bad item
            // does not stop the batch.
            Assert.Equal(new[] { 1, -1, -1 }, created.ObjectInfo.Select(x => x.ObjectId));
            Assert.Equal("Project 1 does not use the RFI type 3.", created.ProcessDetails[1].Messages.Single());
            // The third item has neither SUBJECT nor QUESTION, and the message names SUBJECT.
            Assert.Contains("SUBJECT", created.ProcessDetails[2].Messages.Single());
            Assert.Equal("DRAFT Design", $"{Rfi(1, "STATUS")} {Rfi(1, "RFI_TYPE_NAME")}");

            // ValidateEditRFI reports success but saves nothing, as the unchanged SUBJECT on the
            // next line shows.
            Assert.Equal(1, Status(gateway.ValidateEditRFI(Rfis(token, new RFIDetails { RFI_ID = 1, SUBJECT = "Grade" })).ProcessDetails));
            Assert.Equal("Rebar", Rfi(1, "SUBJECT"));
            // User 9 was never added.
            Assert.Contains("is no active user", Message(gateway.ValidateEditRFI(Rfis(token, new RFIDetails { RFI_ID = 1, ADDRESSED_TO = 9 }))));
            // Edit overwrites only the fields given: QUESTION keeps its drafted text, and
            // ADDRESSED_TO 3 resolves to engineer.
            Assert.Equal(1, Status(gateway.EditRFI(Rfis(token, new RFIDetails { RFI_ID = 1, SUBJECT = "Grade", ADDRESSED_TO = 3 })).ProcessDetails));
            Assert.Equal("Grade Which grade? engineer", $"{Rfi(1, "SUBJECT")} {Rfi(1, "QUESTION")} {Rfi(1, "ADDRESSED_TO_NAME")}");

            Assert.Equal(1, Status(gateway.RemoveRFI(Rfis(token, new RFIDetails { RFI_ID = 1 })).ProcessDetails));
            // A removed RFI leaves the list, and later edits treat its id as nonexistent.
            Assert.Empty(gateway.GetRFIList(Request(token)).DataList["RFI"]);
            Assert.Equal("RFI 1 does not exist.", Message(gateway.EditRFI(Rfis(token, new RFIDetails { RFI_ID = 1, SUBJECT = "Y" }))));
        }

        [Fact]
        public void AnRfiMovesThroughItsWorkflowOnlyFromTheRightState()
        {
            long id = Create(), site = Create(2);
            // Type 2 has no coordinator row, so its submit is refused.
            Assert.Equal("Project 1 has no RFI coordinator for the RFI type 2.", Message(gateway.SubmitRFI(Rfis(token, new RFIDetails { RFI_ID = site }))));
            // Steps check the state first: SEND needs SUBMITTED, and the message names both
            // states.
            Assert.Equal("RFI 1 is DRAFT: SEND takes an RFI that is SUBMITTED.", Message(gateway.SendRFI(Rfis(token, new RFIDetails { RFI_ID = id }))));
            Assert.Equal(1, Status(gateway.SubmitRFI(Rfis(token, new RFIDetails { RFI_ID = id, REMARKS = "Urgent" })).ProcessDetails));
            // Once the RFI is submitted, SEND still needs an addressee; the coordinator then sends
            // it to user 3.
            Assert.Contains("ADDRESSED_TO", Message(gateway.SendRFI(Rfis(token, new RFIDetails { RFI_ID = id }))));
            Assert.Equal(1, Status(gateway.SendRFI(Rfis(SignIn("coordinator"), new RFIDetails { RFI_ID = id, ADDRESSED_TO = 3 })).ProcessDetails));
            // For this admin call, the required RESPONSE field is what gets reported.
            Assert.Equal("The response (RESPONSE) is required.", Message(gateway.UpdateRFIResponse(Rfis(token, new RFIDetails { RFI_ID = id }))));
            Assert.Equal(1, Status(gateway.UpdateRFIResponse(Rfis(SignIn("engineer"), new RFIDetails { RFI_ID = id, RESPONSE = "B500" })).ProcessDetails));
            // RESPONDED_BY holds the engineer's user id 3, not a name.
            Assert.Equal("RESPONDED B500 3", $"{Rfi(id, "STATUS")} {Rfi(id, "RESPONSE")} {Rfi(id, "RESPONDED_BY")}");
            Assert.Equal(1, Status(gateway.CloseRFI(Rfis(token, new RFIDetails { RFI_ID = id })).ProcessDetails));
            // Closing also completes the WF_RUN row; reopening returns the RFI to SENT and the run
            // to OPEN.
            Assert.Equal("CLOSED COMPLETED", $"{Rfi(id, "STATUS")} {Query("SELECT STATUS FROM WF_RUN").Rows[0][0]}");
            Assert.Equal(1, Status(gateway.ReOpenRFI(Rfis(token, new RFIDetails { RFI_ID = id })).ProcessDetails));
            Assert.Equal("SENT OPEN", $"{Rfi(id, "STATUS")} {Query("SELECT STATUS FROM WF_RUN").Rows[0][0]}");
            // Three mails in all over the workflow, exactly one of them to the coordinator with
            // the RFI number and subject in its Subject line.
            string[] mails = SentMails();
            Assert.Equal(3, mails.Length);
            Assert.Single(mails, x => x.Contains("To: coordinator@site.test") && x.Contains("Subject: RFI 1: Rebar"));
        }

        [Fact]
        public void ForwardsRepliesAndClarificationsMakeTheConversation()
        {
            long id = Create();
            // Submitting first puts a SUBMIT entry at the head of the conversation.
            gateway.SubmitRFI(Rfis(token, new RFIDetails { RFI_ID = id }));
            Assert.Equal(1, Status(gateway.AddRFIClarification(Rfis(token, new RFIDetails { RFI_ID = id, REMARKS = "Which drawing?" })).ProcessDetails));
            // Forward needs FORWARD_TO, and the refusal names that field.
            Assert.Contains("FORWARD_TO", Message(gateway.ForwardRFI(Rfis(token, new RFIDetails { RFI_ID = id }))));
            Assert.Equal(1, Status(gateway.ForwardRFI(Rfis(token, new RFIDetails { RFI_ID = id, FORWARD_TO = 4, REMARKS = "Advise" })).ProcessDetails));
            // A reply is accepted only from the user the FORWARD stage was opened for, so admin is
            // refused and the adviser succeeds.
            Assert.Equal("RFI 1 has no open FORWARD stage of yours.", Message(gateway.ReplyForwardedRFI(Rfis(token, new RFIDetails { RFI_ID = id, REMARKS = "Me" }))));
            string adviser = SignIn("adviser");
            Assert.Equal(1, Status(gateway.ReplyForwardedRFI(Rfis(adviser, new RFIDetails { RFI_ID = id, REMARKS = "Use B500" })).ProcessDetails));

            DataResponse conversation = gateway.GetRFIConversations(Request(token, "RFI_ID", id));
            Assert.Equal(1, Status(conversation.ProcessDetails));
            // Each conversation row becomes ACTION/USER_NAME, with :COMMENTS appended only when
            // COMMENTS holds a string; the SUBMIT row has none, and the forward's ACTION names its
            // target.
            Assert.Equal("SUBMIT/admin CLARIFICATION/admin:Which drawing? FORWARD TO adviser/admin:Advise REPLY/adviser:Use B500", string.Join(" ", conversation.DataList["RFI_CONVERSATION"]
                .Select(x => x.Single(f => f.FieldName == "ACTION").Value + "/" + x.Single(f => f.FieldName == "USER_NAME").Value + (x.Single(f => f.FieldName == "COMMENTS").Value is string s ? ":" + s : ""))));
            // RFI 5 was never created.
            Assert.Equal("No RFI matches the request.", gateway.GetRFIConversations(Request(token, "RFI_ID", 5L)).ProcessDetails.Single().Messages.Single());
            // The latest mail that mentions forwarded went to the adviser.
            Assert.Contains("adviser@site.test", SentMails().Last(x => x.Contains("forwarded")));
        }
    }
}
