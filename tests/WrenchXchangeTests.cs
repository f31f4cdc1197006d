/*
 * Runs two systems that enrol with a hub and pass exchanges through it: OFFICE on this test's
 * database and SITE on a temporary database file. InitializeAsync points the certificate, file
 * share and file folders at temporary paths and starts the hub before any test, and DisposeAsync
 * stops it. Each gateway call acts on the database named in WRENCH_DB, so On switches that
 * variable and signs in before the test acts as the other side. Exchange chains the helpers: both
 * systems enrol, OFFICE sends to SITE, and SITE fetches the exchange.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.WrenchXchange;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    /// <summary>OFFICE (this test's database) and SITE exchange through the stand-in hub.</summary>
    public class WrenchXchangeTests : DatabaseTest, IAsyncLifetime
    {
        private readonly WrenchXchange gateway = new();
        /// <summary>
        /// A fresh empty file for each test instance gives SITE its own database.
        /// </summary>
        private readonly string site = "Data Source=" + Path.GetTempFileName();
        private string office;
        private WebApplication hub;

        public async Task InitializeAsync()
        {
            // The office database is read from WRENCH_DB before On starts overwriting that
            // variable.
            office = Environment.GetEnvironmentVariable("WRENCH_DB");
            Environment.SetEnvironmentVariable("WRENCH_SAML_CERT", Path.GetTempFileName());
            Environment.SetEnvironmentVariable("WRENCH_FILE_SHARE", Directory.CreateTempSubdirectory().FullName);
            Environment.SetEnvironmentVariable("WRENCH_FILES", Directory.CreateTempSubdirectory().FullName);
            // Port 0 lets the system pick a free port. The real address is known only after
            // StartAsync, so the hub URL is published after that call.
            hub = StandIns.Build(["--urls", "http://127.0.0.1:0"]);
            await hub.StartAsync();
            Environment.SetEnvironmentVariable("WRENCH_XCHANGE_HUB", hub.Urls.First());
        }

        public Task DisposeAsync() => hub.StopAsync();

        /// <summary>
        /// Returns a token for the chosen database. Exchange keeps using earlier tokens after
        /// switching, so they stay usable.
        /// </summary>
        private static string On(string database)
        {
            Environment.SetEnvironmentVariable("WRENCH_DB", database);
            return SignIn();
        }

        private static string Message(List<ProcessDetail> details) => details.Single().Messages.Single();

        /// <summary>
        /// Requests a one-time code, takes the six digits after "code is" from the single mail
        /// file, and deletes that file so the next enrolment again finds exactly one. Passing code
        /// overrides the mailed code, which lets a test try a wrong one.
        /// </summary>
        private List<ProcessDetail> Enrol(string token, string name, string code = null)
        {
            gateway.GetEnrollWrenchXchangeOTP(new BaseRequest { Token = token });
            string mail = Directory.GetFiles(Mails).Single();
            code ??= Regex.Match(File.ReadAllText(mail), @"code is (\d{6})").Groups[1].Value;
            File.Delete(mail);
            return gateway.EnrollWrenchXchange(new EnrollWrenchXchangeRequest { Token = token, lenrollWrenchXchange = [new() { SYSTEM_NAME = name, OTP = code }] }).ProcessDetails;
        }

        /// <summary>
        /// Sends one exchange to the system named by to; "site" reaches SITE, so names match
        /// without regard to case.
        /// </summary>
        private List<ProcessDetail> Send(string token, string to) => gateway.CreateXchangeRequest(new XchangeRequest { Token = token,
            xchangeDetails = [new() { TO_SYSTEM = to, SUBJECT = "Pour 7", CONTENT = "Slab ready" }] }).ProcessDetails;

        /// <summary>
        /// Records the receiving side's receipt for an exchange; remarks may be null.
        /// </summary>
        private List<ProcessDetail> Receipt(string token, long id, string remarks) => gateway.UpdateXChangeReceiptDetails(new XchangeObjectLinkRequest { Token = token,
            XchangeObjectLinkDetail = new() { XCHANGE_ID = id, REMARKS = remarks } }).ProcessDetails;

        /// <summary>
        /// Sets the status of one exchange, always with the remarks "Done".
        /// </summary>
        private List<ProcessDetail> Update(string token, long id, string status) =>
            gateway.UpdateXChange(new XchangeInfoRequest { token = token, xchangeInfo = [new() { XCHANGE_ID = id, STATUS = status, REMARKS = "Done" }] }).ProcessDetails;

        /// <summary>OFFICE sends to SITE, which fetches it: the tokens and SITE's exchange id.</summary>
        private (string Office, string Site, long Id) Exchange()
        {
            // SITE enrols first, then OFFICE, and the send addresses SITE in lower case.
            string sited = On(site), officer;
            Enrol(sited, "SITE");
            Enrol(officer = On(office), "OFFICE");
            Assert.Equal(1, Status(Send(officer, "site")));
            // Switches back to SITE so the fetch reads SITE's inbox with its earlier token.
            On(site);
            DataResponse inbox = gateway.FetchXChangeInbox(Request(sited));
            Assert.Equal(("OFFICE", 1), (Field(inbox, "XCHANGE_INBOX", "FROM_SYSTEM"), Status(inbox.ProcessDetails)));
            return (officer, sited, (long)Field(inbox, "XCHANGE_INBOX", "XCHANGE_ID"));
        }

        [Fact]
        public void EnrolmentTakesTheMailedCodeAndAFreeName()
        {
            string token = SignIn();
            // Before enrolment, asking for the system list reports that this system is not
            // enrolled.
            Assert.Contains("not enrolled", Message(gateway.GetWrenchXchangeSystemDetails(Request(token)).ProcessDetails));
            Assert.Contains("one-time code", Message(Enrol(token, "OFFICE", "x")));
            Assert.Equal(1, Status(Enrol(token, "OFFICE")));
            Assert.Equal("OFFICE", Field(gateway.GetWrenchXchangeDetails(Request(token)), "XCHANGE_ENROLMENT", "SYSTEM_NAME"));
            // A database enrols only once, whatever the new name.
            Assert.Contains("already enrolled", Message(Enrol(token, "YARD")));
            string sited = On(site);
            // Names are unique across the hub without regard to case, so "office" is refused on
            // SITE.
            Assert.Contains("taken", Message(Enrol(sited, "office")));
            Assert.Equal(1, Status(Enrol(sited, "SITE")));
            // Both enrolled systems are then listed.
            Assert.Equal(2, gateway.GetWrenchXchangeSystemDetails(Request(sited)).DataList["XCHANGE_SYSTEM"].Count);
        }

        [Fact]
        public void AnExchangeReachesTheInboxOnceAndItsReceiptGoesBack()
        {
            var (officer, sited, id) = Exchange();
            DataResponse item = gateway.FetchXChangeInboxItemDetails(Request(sited, "XCHANGE_ID", id));
            Assert.Equal(("Slab ready", 1), (Field(item, "XCHANGE_INBOX_ITEM", "CONTENT"), Status(item.ProcessDetails)));
            // Fetching the inbox again does not add the same exchange a second time.
            Assert.Single(gateway.FetchXChangeInbox(Request(sited)).DataList["XCHANGE_INBOX"]);
            Assert.Contains("Nothing matches", Message(gateway.FetchXChangeInboxItemDetails(Request(sited, "XCHANGE_ID", id + 1)).ProcessDetails));
            // SITE's receipt travels back to OFFICE, which picks it up on its next inbox fetch.
            Assert.Equal(1, Status(Receipt(sited, id, "Checked")));

            On(office);
            // An unknown target system is refused, and the outbox shows the earlier exchange as
            // SENT.
            Assert.Contains("No system", Message(Send(officer, "YARD")));
            Assert.Equal("SENT", Field(gateway.GetXChangeOutbox(Request(officer)), "XCHANGE_OUTBOX", "STATUS"));
            gateway.FetchXChangeInbox(Request(officer));
            DataResponse receipt = gateway.GetXChangeReceiptDetails(Request(officer, "DIRECTION", "OUT"));
            Assert.Equal(("Checked", "RECEIVED"), (Field(receipt, "XCHANGE_RECEIPT", "RECEIPT_REMARKS"), Field(receipt, "XCHANGE_RECEIPT", "STATUS")));
            // OFFICE's history holds the send and then the receipt, and log entry 1 describes the
            // send.
            Assert.Equal(["SENT", "RECEIPT"], gateway.GetXChangeHistory(Request(officer)).DataList["XCHANGE_HISTORY"].Select(x => x.Single(y => y.FieldName == "ACTION").Value));
            Assert.Equal("To SITE", Field(gateway.GetXChangeHistoryItemDetails(Request(officer, "LOG_ID", 1L)), "XCHANGE_HISTORY_ITEM", "DETAILS"));
            Assert.All(new[] { receipt, gateway.GetXChangeOutbox(Request(officer)), gateway.GetXChangeHistory(Request(officer)), gateway.GetXChangeHistoryItemDetails(Request(officer, "LOG_ID", 1L)) },
                x => Assert.Equal(1, Status(x.ProcessDetails)));
            // Each row of a multi-row send gets its own status: the unknown YARD fails while site
            // succeeds.
            Assert.Equal([-1, 1], gateway.CreateXchangeRequest(new XchangeRequest { Token = officer, xchangeDetails = [new() { TO_SYSTEM = "YARD", SUBJECT = "Pour 8" },
                new() { TO_SYSTEM = "site", SUBJECT = "Pour 9" }] }).ProcessDetails.Select(x => x.ProcessStatus));
        }

        [Fact]
        public void UpdateXChangeClosesAReceivedExchangeOnlyAfterItsReceipt()
        {
            var (_, sited, id) = Exchange();
            // A received exchange cannot be closed before its receipt is recorded; a receipt with
            // no remarks is enough.
            Assert.Contains("before closing", Message(Update(sited, id, "CLOSED")));
            Receipt(sited, id, null);
            // The status is accepted in lower case and stored as CLOSED, together with the
            // remarks.
            Assert.Equal(1, Status(Update(sited, id, "closed")));
            DataResponse read = gateway.GetWrenchXchange(Request(sited, "XCHANGE_ID", id));
            Assert.Equal(("CLOSED", "Done"), (Field(read, "XCHANGE", "STATUS"), Field(read, "XCHANGE", "REMARKS")));
            Assert.Contains("already closed", Message(Update(sited, id, "CLOSED")));
            // Closing a second time is refused with a message, and so is closing an unknown id.
            Assert.Contains("No exchange", Message(Update(sited, id + 1, "CLOSED")));
        }

        [Fact]
        public void ManageXChangeFilesAttachesAndRemovesFiles()
        {
            var (_, sited, id) = Exchange();
            string path = Path.GetTempFileName();
            // Operation 1 attaches the file to the exchange and operation 3 removes a file by id.
            // A second attach or a second removal is refused.
            List<ProcessDetail> Manage(int operation, long? file = null) => gateway.ManageXChangeFiles(new XchangeFileManageRequest { Token = sited,
                xchangeFileManage = [new() { OPERATION_ID = operation, XCHANGE_ID = id, FILE_ID = file, FILE_NAME = "plan.txt", FILE_PATH = path }] }).ProcessDetails;
            Assert.Equal(1, Status(Manage(1)));
            Assert.Contains("already has", Message(Manage(1)));
            // Reading without an exchange id still returns the single attached file.
            long fileId = (long)Field(gateway.GetWrenchXchange(Request(sited)), "XCHANGE_FILE", "FILE_ID");
            Assert.Equal(1, Status(Manage(3, fileId)));
            Assert.Contains("no file", Message(Manage(3, fileId)));
            // After removal, the item details list no files.
            Assert.Empty(gateway.FetchXChangeInboxItemDetails(Request(sited)).DataList["XCHANGE_FILE"]);
        }

        [Fact]
        public void FilesMoveThroughTheFileShare()
        {
            string token = SignIn(), path = Path.GetTempFileName(), target = Path.GetTempFileName();
            File.WriteAllText(path, "spec");
            // The process id given in the request comes back in the response's object info.
            ProcessResponse Upload(string name) => gateway.UploadToFileShare(new UploadRequest { Token = token,
                uploadDetail = [new() { PROCESS_ID = 2, FOLDER_NAME = "specs", FILE_NAME = name, FILE_PATH = path }] });
            List<ProcessDetail> Download(string url) => gateway.DownloadFromFileShare(new DownloadRequest { Token = token,
                downloadDetail = [new() { PROCESS_ID = 1, FILE_URL = url, TARGET_PATH = target }] }).ProcessDetails;
            ProcessResponse upload = Upload("a.txt");
            Assert.Equal((2, 1), (upload.ObjectInfo.Single().ProcessId, Status(upload.ProcessDetails)));
            // Uploading the same name with the same content again returns 4, while changing the
            // content under the same name is refused.
            Assert.Equal(4, Status(Upload("a.txt").ProcessDetails));
            File.WriteAllText(path, "spec 2");
            Assert.Contains("Another file", Message(Upload("a.txt").ProcessDetails));
            // Downloading the URL from the first upload returns the first content, since the
            // changed upload was refused.
            Assert.Equal(1, Status(Download(upload.ObjectInfo[0].Info)));
            Assert.Equal("spec", File.ReadAllText(target));
            // A file URL outside the share is refused.
            Assert.Contains("not on the file share", Message(Download(new Uri(path).AbsoluteUri)));
            // The share listing for the folder gives the same URL that the upload returned.
            Assert.Equal(upload.ObjectInfo[0].Info, Field(gateway.GetFileShareInfo(Request(token, "FOLDER_NAME", "specs")), "FILE_SHARE", "FILE_URL"));
        }
    }
}
