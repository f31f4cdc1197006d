/*
 * Exercises the Mail gateway against the test database. Mail sent through CTools lands in each
 * recipient's mailbox, and the signed-in caller lists and opens only its own mails. An email
 * verification request mails a six-digit code, and the OTP table is matched on a hash of that
 * code.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Wrench_Shared;
using Wrench_Utilities;
using Xunit;

namespace Wrench_Tests
{
    public class MailTests : DatabaseTest
    {
        private readonly Mail gateway = new Mail();

        [Fact]
        public void MailboxShowsTheCallersMailsAndReadingOneMarksItRead()
        {
            AddUser("jdoe", "JDoe@localhost");
            CBaton baton = new CBaton();
            new CTools(ref baton).SendMail("admin@localhost", "First", "Body one");
            // Both mails go to admin@localhost and the second also goes to jdoe, so the caller
            // expects two unread mails, listed newest first.
            new CTools(ref baton).SendMail("jdoe@localhost, admin@localhost", "Second", "Body two");
            string token = SignIn();
            DataRequest request = new DataRequest { Token = token };
            Assert.Equal(2L, Field(gateway.GetUnreadMailNotificationCount(request), "UNREAD_MAIL", "UNREAD_COUNT"));
            DataResponse list = gateway.GetMailList(request);
            Assert.Equal(["Second", "First"], list.DataList["MAILS"].Select(row => row.Single(x => x.FieldName == "SUBJECT").Value));

            // Row 1 of the newest-first list is "First", and its first field is passed as MAIL_ID;
            // opening it is expected to lower the unread count from 2 to 1.
            DataResponse details = gateway.GetMailDetails(Request(token, "MAIL_ID", list.DataList["MAILS"][1][0].Value));
            Assert.Equal("Body one", Field(details, "MAIL", "BODY"));
            Assert.Equal(1L, Field(gateway.GetMyMailInfo(request), "MAIL_INFO", "UNREAD_COUNT"));

            // Rows[0] needs a MAILBOX row for USER_ID 2, so the second mail must have reached
            // jdoe; the signed-in caller is still refused when opening that row.
            Assert.Equal(-1, Status(gateway.GetMailDetails(Request(token, "MAIL_ID", Query("SELECT MAIL_ID FROM MAILBOX WHERE USER_ID = 2").Rows[0][0])).ProcessDetails));
            Assert.Equal(-1, Status(gateway.GetMailDetails(request).ProcessDetails));
        }

        [Fact]
        public void EmailVerificationMailsACodeKeptWithTheOneTimeCodes()
        {
            Assert.Equal(1, Status(gateway.GenerateEmailVerificationOTP(new WrenchOTP { EMAIL = "new.user@example.org" }).ProcessDetails));
            string code = Regex.Match(SentMails().Single(), @"code is (\d{6})").Groups[1].Value;
            // The row is matched on the upper-case hex SHA-256 of the code's UTF-8 bytes, as
            // Convert.ToHexString renders it.
            Assert.Equal(1L, Query("SELECT COUNT(*) FROM OTP WHERE SENT_TO = 'new.user@example.org' AND CODE_HASH = '" +
                Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(code))) + "'").Rows[0][0]);
            // A blank address is refused with status -1.
            Assert.Equal(-1, Status(gateway.GenerateEmailVerificationOTP(new WrenchOTP { EMAIL = " " }).ProcessDetails));
        }
    }
}
