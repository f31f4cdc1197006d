/*
 * Exercises the Meeting gateway. It checks the links that attach mail operations and bodies to
 * meeting types, and the access of an outside participant. The outsider signs in with an emailed
 * one-time code and may then read and minute only its own meeting. The constructor seeds one
 * active and one inactive meeting type, meetings 5 and 6, and their participants. Meeting 5 mixes
 * an outsider with admin, while meeting 6 has only a different outsider.
 */
using System.Text.RegularExpressions;
using Wrench_DataContract.Meeting;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class MeetingTests : DatabaseTest
    {
        private readonly Meeting gateway = new Meeting();
        private readonly string token;

        public MeetingTests()
        {
            // Meeting type 2 is inactive. In meeting 5, eve has no user id, which marks her as the
            // outside participant, while admin is linked to user 1.
            Sql("INSERT INTO MEETING_TYPES VALUES (1, 'Site', NULL, 1), (2, 'Old', NULL, 0); INSERT INTO MEETINGS (MEETING_ID, MEETING_TYPE_ID, TITLE) VALUES (5, 1, 'Kick-off'), (6, 1, 'B'); " +
                "INSERT INTO MEETING_PARTICIPANTS VALUES (5, 'eve@out.example', 'Eve', NULL), (5, 'admin@localhost', 'Admin', 1), (6, 'sam@out.example', 'Sam', NULL)");
            token = SignIn();
        }

        /// <summary>
        /// The mail body is "Body" followed by the operation number, so a create yields "Body1" and
        /// an update yields "Body2". The meeting type defaults to 1.
        /// </summary>
        private List<ProcessDetail> Link(int operation, long? id = null, long? type = 1, string mail = null) => gateway.ManageMeetingTypeOperationLink(new MeetingTypeMailOperationlinkRequest { Token = token,
            meetingTypeMailOperationlinks = [new MeetingTypeMailOperationlinkItem { PROCESS_ID = 1, meetingTypeMailOperationlinks = new MeetingTypeMailOperationlink {
                OPERATION_ID = operation, LINK_ID = id, MEETING_TYPE_ID = type, MAIL_OPERATION = mail, MAIL_BODY = "Body" + operation } }] }).ProcessDetails;

        private static string Message(List<ProcessDetail> details) => details.Single().Messages.Single();

        [Fact]
        public void MailOperationLinks()
        {
            Assert.Equal(1, Status(Link(1, mail: "MINUTES")));
            long id = (long)Field(gateway.GetMeetingTypeOperationLinkList(Request(token, "MEETING_TYPE_ID", 1L)), "MEETING_TYPE_MAIL_OPERATION", "LINK_ID");
            // The update sends neither a meeting type nor a mail operation, yet the details below
            // still show "Site" and "MINUTES". Unset values are therefore kept.
            Assert.Equal(1, Status(Link(2, id, null)));
            DataResponse details = gateway.GetMeetingTypeOperationLinkDetails(Request(token, "LINK_ID", id));
            // The join follows the field order of the row, so the expected string also pins
            // MEETING_TYPE_NAME before MAIL_OPERATION and MAIL_BODY.
            Assert.Equal("Site MINUTES Body2", string.Join(" ", details.DataList["MEETING_TYPE_MAIL_OPERATION"].Single().Where(f => f.FieldName is "MAIL_OPERATION" or "MAIL_BODY" or "MEETING_TYPE_NAME").Select(f => f.Value)));
            // Inactive type 2 is refused, even though every other field is valid.
            Assert.Contains("must be an active meeting type", Message(Link(1, null, 2, "X")));
            Assert.Contains("(MAIL_OPERATION) is required", Message(Link(1)));
            Assert.Contains("OPERATION_ID must be", Message(Link(0, id)));
            // The first removal succeeds; the second one names the missing link, and the details
            // of that link are then refused.
            Assert.Equal(1, Status(Link(3, id)));
            Assert.Contains("Link " + id + " does not exist", Message(Link(3, id)));
            Assert.Equal(-1, Status(gateway.GetMeetingTypeOperationLinkDetails(Request(token, "LINK_ID", id)).ProcessDetails));
        }

        [Fact]
        public void OutsiderSeesOnlyItsMeeting()
        {
            Link(1, mail: "MINUTES");
            // admin@localhost takes part only as a linked user, so it gets no code.
            Assert.Contains("no outside participant", Message(gateway.GenerateExternalResourceOTP(new WrenchOTP { EMAIL = "admin@localhost" }).ProcessDetails));
            Assert.Equal(1, Status(gateway.GenerateExternalResourceOTP(new WrenchOTP { EMAIL = "eve@out.example" }).ProcessDetails));
            string code = Regex.Match(SentMails().Single(), @"code is (\d{6})").Groups[1].Value;
            // A wrong code yields a token that the meeting read below refuses.
            string guest = new Utility().ValidateOTP(new OTPAuthentication { AUTHENTICATION_ID = "eve@out.example", OTP = "x" }).Token;
            string session = new Utility().ValidateOTP(new OTPAuthentication { AUTHENTICATION_ID = "eve@out.example", OTP = code }).Token;

            Assert.Equal(-1, Status(gateway.GetMeetingDetailsForExternalResource(new GetMeetingDeatils { Token = guest, MEETING_ID = 5 }).ProcessDetails));
            DataResponse meeting = gateway.GetMeetingDetailsForExternalResource(new GetMeetingDeatils { Token = session, MEETING_ID = 5 });
            Assert.Equal("Site", Field(meeting, "MEETING", "MEETING_TYPE_NAME"));
            // Eve does not take part in meeting 6, so the meeting counts as not open for her
            // session.
            Assert.Contains("Meeting 6 is not open", Message(gateway.GetMeetingDetailsForExternalResource(new GetMeetingDeatils { Token = session, MEETING_ID = 6 }).ProcessDetails));

            MeetingReponse minutes = gateway.ManageMinuteForExternalResource(new Minutes { Token = session, MEETING_ID = 5, MINUTE_TEXT = "Piles by May" });
            Assert.Equal(1, Status(minutes.ProcessDetails));
            // Recording minutes returns a mail for every participant of meeting 5. The mail uses
            // the body of the MINUTES link created at the start ("Body1").
            Assert.Equal("admin@localhost;eve@out.example Body1", string.Join(" ", minutes.meetingMailDetails["MAIL_DETAILS"].Single().Where(f => f.FieldName is "MAIL_TO" or "MAIL_BODY").Select(f => f.Value)));
            Assert.Contains("(MINUTE_TEXT) is required", Message(gateway.ManageMinuteForExternalResource(new Minutes { Token = session, MEETING_ID = 5 }).ProcessDetails));
            Assert.Contains("not open", Message(gateway.ManageMinuteForExternalResource(new Minutes { Token = session, MEETING_ID = 6, MINUTE_TEXT = "x" }).ProcessDetails));
            // RECORDED_BY holds the outsider's email address, because she has no user name.
            Assert.Equal("eve@out.example", Field(gateway.GetMinuteDetailsForExternalResource(new GetMinute { Token = session, MEETING_ID = 5 }), "MINUTES", "RECORDED_BY"));
        }
    }
}
