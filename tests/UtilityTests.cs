/*
 * Drives the Utility gateway against the test database: one-time codes, module licences, device
 * registration, server time, template links, custom API calls, PERT estimates, system ids,
 * external mail lookups, QR codes and time zone conversion. A single sign-in in the constructor
 * supplies the token for every call. Most tests seed rows with raw SQL and then check both the
 * per-entry status (1 or -1) and the stored or returned values. One test hosts a small web server
 * that forwards HTTP posts to the gateway classes themselves, so a stored custom API address can
 * point back into this program.
 */
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Wrench_DataContract.AccessControl;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class UtilityTests : DatabaseTest
    {
        private readonly Utility gateway = new Utility();
        private readonly string token;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own fresh token.
        /// </summary>
        public UtilityTests() => token = SignIn();

        [Fact]
        public void ValidateOTPTakesACodeOnce()
        {
            new AccessControl().GenerateOTP(new WrenchOTP { Token = token, UserName = "admin" });
            // The six-digit code is taken from the only mail sent, which is the one GenerateOTP
            // produced.
            string code = System.Text.RegularExpressions.Regex.Match(SentMails().Single(), @"code is (\d{6})").Groups[1].Value;
            // A code with a leading character added must not match.
            Assert.Equal(-1, Status(gateway.ValidateOTP(new OTPAuthentication { AUTHENTICATION_ID = "admin", OTP = "x" + code }).ProcessDetails));
            ProcessResponse response = gateway.ValidateOTP(new OTPAuthentication { AUTHENTICATION_ID = "admin", OTP = code });
            Assert.Equal(1, Status(response.ProcessDetails));
            // A valid code opens a session whose IS_GUEST column is 1.
            Assert.Equal(1L, Query("SELECT IS_GUEST FROM SESSIONS WHERE TOKEN = '" + response.Token + "'").Rows[0][0]);
            // The same code is refused on its second use.
            Assert.Equal(-1, Status(gateway.ValidateOTP(new OTPAuthentication { AUTHENTICATION_ID = "admin", OTP = code }).ProcessDetails));
        }

        [Fact]
        public void GetModuleLicenseDetailsReadsStoredRecords()
        {
            // Two licences are stored, and the filter on MODULE_NAME must pick only the Meeting
            // row with 5 users.
            Sql("INSERT INTO MODULE_LICENSE VALUES (1, 'Tender', 25, '2026-01-01', '2026-12-31'), (2, 'Meeting', 5, '2026-01-01', '2027-06-30')");
            Assert.Equal(5L, Field(gateway.GetModuleLicenseDetails(Request(token, "MODULE_NAME", "Meeting")), "MODULE_LICENSE", "LICENSED_USERS"));
        }

        [Fact]
        public void RegisterDeviceGivesCodesAndRemoveDeviceRemoves()
        {
            // Three devices go in one request: one with no registration code, one with its own
            // code, and one whose id is only a space.
            ProcessResponse response = gateway.RegisterDevice(new DeviceRegistrationRequest { Token = token, deviceRegistration = [
                new DeviceRegistration { PROCESS_ID = 1, DEVICE_ID = "phone" }, new DeviceRegistration { PROCESS_ID = 2, DEVICE_ID = "tab", REGISTRATION_CODE = "APNS-1" },
                new DeviceRegistration { PROCESS_ID = 3, DEVICE_ID = " " }] });
            // DEVICES ordered by id gives phone before tab, the same order as the request. Since
            // the sequences must match in length, the blank device adds neither a row nor an
            // ObjectInfo entry.
            Assert.Equal(Query("SELECT REGISTRATION_CODE FROM DEVICES ORDER BY DEVICE_ID").Rows.Cast<System.Data.DataRow>().Select(x => x[0]), response.ObjectInfo.Select(x => x.Info));
            // The blank device id is the only entry that fails.
            Assert.Equal([1, 1, -1], response.ProcessDetails.Select(x => x.ProcessStatus));
            DeviceRegistrationRequest removal = new DeviceRegistrationRequest { Token = token, deviceRegistration = [new DeviceRegistration { PROCESS_ID = 1, DEVICE_ID = "phone" }] };
            Assert.Equal(1, Status(gateway.RemoveDevice(removal).ProcessDetails));
            // Removing the same device again fails, because it is already gone.
            Assert.Equal(-1, Status(gateway.RemoveDevice(removal).ProcessDetails));
        }

        [Fact]
        public void GetServerDateGivesTheTimeNow()
        {
            DataResponse response = gateway.GetServerDate(Request(token));
            Assert.Equal(1, Status(response.ProcessDetails));
            // A window of one minute on either side of the test clock allows for run time and for
            // rounding in the returned string.
            Assert.InRange(DateTime.Parse((string)Field(response, "SERVER_DATE", "UTC_DATE")), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }

        /// <summary>
        /// Operation 1 links a template to object 100 of object type 7, and operation 3 unlinks it.
        /// </summary>
        private ProcessResponse Link(int operation, int template, long objectId) => gateway.ManageTemplateObjectLink(new TemplateObjectLinkRequest { Token = token,
            templateObjectLink = [new TemplateObjectLink { PROCESS_ID = 1, OPERATION_ID = operation, TEMPLATE_ID = template, OBJECT_TYPE_ID = 7, OBJECT_ID = objectId }] });

        [Fact]
        public void TemplatesAreLinkedToObjectsOnceAndUnlinked()
        {
            // Three files are seeded: file 1 is a template, file 2 is not a template, and file 3
            // is revision 1 and points at file 1 through DOCUMENT_ID.
            Sql("INSERT INTO DOCUMENT_FILES (DOCUMENT_ID, FILE_NAME, FILE_URL, REVISION, IS_TEMPLATE, CREATED_ON) VALUES (NULL, 'list.docx', 'a', 0, 1, ''), (NULL, 'plain.pdf', 'b', 0, 0, ''), (1, 'list-v2.docx', 'c', 1, 1, '')");
            Assert.Equal(1, Status(Link(1, 1, 100).ProcessDetails));
            // The second identical link is a duplicate and is refused.
            Assert.Equal(-1, Status(Link(1, 1, 100).ProcessDetails));
            // File 2 has IS_TEMPLATE 0, so it cannot be linked.
            Assert.Equal(-1, Status(Link(1, 2, 100).ProcessDetails));
            // The link names template file 1, yet the expected name is that of file 3, the
            // revision that points at file 1.
            Assert.Equal("list-v2.docx", Field(gateway.GetTemplateObjectLinks(Request(token, "OBJECT_ID", 100)), "TEMPLATE_OBJECT_LINK", "TEMPLATE_NAME"));
            Assert.Equal(1, Status(Link(3, 1, 100).ProcessDetails));
            // Unlinking a link that no longer exists fails.
            Assert.Equal(-1, Status(Link(3, 1, 100).ProcessDetails));
            Assert.Empty(gateway.GetTemplateObjectLinks(Request(token)).DataList["TEMPLATE_OBJECT_LINK"]);
        }

        [Fact]
        public async Task InvokeCustomAPICallsTheStoredAddress()
        {
            // Port 0 lets the system pick a free port, and the real address is read back from
            // host.Urls.
            WebApplication host = WebApplication.CreateBuilder(["--urls", "http://127.0.0.1:0"]).Build();
            // The route finds the Wrench_Gateway class named by the path and the method by name.
            // It reads the body as that method's first parameter type, calls the method on a new
            // instance and returns the result as JSON.
            host.MapPost("/{service}.svc/{method}", async (string service, string method, HttpRequest request) =>
            {
                MethodInfo operation = typeof(Utility).Assembly.GetType("Wrench_Gateway." + service).GetMethod(method);
                object input = await JsonSerializer.DeserializeAsync(request.Body, operation.GetParameters()[0].ParameterType);
                return Results.Json(operation.Invoke(Activator.CreateInstance(operation.DeclaringType), [input]));
            });
            await host.StartAsync();
            Sql("INSERT INTO MODULE_LICENSE (MODULE_ID, MODULE_NAME) VALUES (4, 'Tender')");
            // The stored address points at GetModuleLicenseDetails on the local host, so the
            // custom call reads the Tender licence seeded just above.
            Sql("INSERT INTO CUSTOM_API VALUES (1, 'licences', @URL)", new() { { "@URL", host.Urls.First() + "/Utility.svc/GetModuleLicenseDetails" } });
            CustomAPIRequest call = new CustomAPIRequest { Token = token, oCustomAPI = new CustomAPI { PROCESS_ID = 1, API_ID = 1, PARAMETERS = "{\"objectProperties\":[]}" } };
            DataResponse response = gateway.InvokeCustomAPI(call);
            // The host stops before the assertions so a failed check does not leave it running.
            await host.StopAsync();
            Assert.Equal(token, response.Token);
            // RESPONSE holds the raw JSON text of the remote reply, which includes the module
            // name.
            Assert.Contains("\"Tender\"", (string)Field(response, "CUSTOM_API", "RESPONSE"));
            call.oCustomAPI.API_ID = 2;
            // No API 2 is stored, so the call fails.
            Assert.Equal(-1, Status(gateway.InvokeCustomAPI(call).ProcessDetails));
        }

        [Fact]
        public void BetaDistributionNeedsOrderedEstimates()
        {
            DataResponse response = gateway.BetaDistribution(new BetaDistributionRequest { Token = token, oBeta = new Beta { PROCESS_ID = 1, OPTIMISTIC = 4, MOST_LIKELY = 5.5, PESSIMISTIC = 16 } });
            Assert.Equal(1, Status(response.ProcessDetails));
            // With the PERT formulas, mean = (4 + 4 × 5.5 + 16) / 6 = 42 / 6 = 7, and variance =
            // ((16 − 4) / 6)² = 2² = 4.
            Assert.Equal(7.0, Field(response, "BETA_DISTRIBUTION", "MEAN"));
            Assert.Equal(4.0, Field(response, "BETA_DISTRIBUTION", "VARIANCE"));
            // The optimistic estimate 7 is above the most likely 6, so the estimates are out of
            // order and refused.
            Assert.Equal(-1, Status(gateway.BetaDistribution(new BetaDistributionRequest { Token = token, oBeta = new Beta { PROCESS_ID = 1, OPTIMISTIC = 7, MOST_LIKELY = 6, PESSIMISTIC = 16 } }).ProcessDetails));
        }

        [Fact]
        public void GenerateSystemIDGivesANewIdEachCall()
        {
            string first = gateway.GenerateSystemID(new BaseRequest { Token = token }).ObjectInfo.Single().Info;
            Assert.NotEqual(first, gateway.GenerateSystemID(new BaseRequest { Token = token }).ObjectInfo.Single().Info);
        }

        [Fact]
        public void GetExternalEMailIdsReadsByFilter()
        {
            Sql("INSERT INTO EXTERNAL_EMAIL (EMAIL, ORGANIZATION) VALUES ('ann@consult.example', 'Consult'), ('bob@steel.example', 'Steel')");
            Assert.Equal("bob@steel.example", Field(gateway.GetExternalEMailIds(Request(token, "ORGANIZATION", "Steel")), "EXTERNAL_EMAIL", "EMAIL"));
        }

        [Fact]
        public void GenerateQRCodeWritesImagesThatReadQRCodeReads()
        {
            // A fresh temporary folder keeps the written images apart from other runs.
            Environment.SetEnvironmentVariable("WRENCH_FILES", Directory.CreateTempSubdirectory().FullName);
            // The second entry has no text to encode, so it fails and gets an empty file name.
            ProcessResponse response = gateway.GenerateQRCode(new QRCodeRequest { Token = token, qRCodes = [new QRCode { PROCESS_ID = 1, QR_TEXT = "ORDER-7 item ü" }, new QRCode { PROCESS_ID = 2 }] });
            Assert.Equal([1, -1], response.ProcessDetails.Select(x => x.ProcessStatus));
            Assert.Equal("", response.ObjectInfo[1].Info);
            // Reading the first image back returns the exact text, including the non-ASCII
            // character.
            Assert.Equal("ORDER-7 item ü", Field(gateway.ReadQRCode(Request(token, "FILE_NAME", response.ObjectInfo[0].Info)), "QR_CODE", "QR_TEXT"));
            // A .png file that holds plain text stands in for a broken image, and reading it must
            // fail.
            File.WriteAllText(Path.Combine(Wrench_Utilities.CTools.FilesFolder, "x.png"), "no image");
            Assert.Equal(-1, Status(gateway.ReadQRCode(Request(token, "FILE_NAME", "x.png")).ProcessDetails));
        }

        [Fact]
        public void ConvertDateToProjectTimeZoneStopsAtAnUnknownProject()
        {
            Sql("INSERT INTO PROJECTS VALUES (1, 'Metro', 'Asia/Kolkata')");
            // The second entry names project 9, which does not exist, and the third entry is never
            // processed.
            ProcessResponse response = gateway.ConvertDateToProjectTimeZone(new ConvertToProjectTimeZoneRequest { Token = token, convertToProjectTimeZone = [
                new ConvertToProjectTimeZone { PROCESS_ID = 1, PROJECT_ID = 1, DATE_TIME = "2026-07-01 12:00:00" },
                new ConvertToProjectTimeZone { PROCESS_ID = 2, PROJECT_ID = 9, DATE_TIME = "2026-07-01" },
                new ConvertToProjectTimeZone { PROCESS_ID = 3, PROJECT_ID = 1, DATE_TIME = "2026-07-01" }] });
            // The time is read as UTC and shifted by the project's +05:30 offset, so 12:00 becomes
            // 17:30.
            Assert.Equal("2026-07-01 17:30:00 +05:30", response.ObjectInfo.Single().Info);
            // Only two statuses come back, which shows that processing stops at the unknown
            // project.
            Assert.Equal([1, -1], response.ProcessDetails.Select(x => x.ProcessStatus));
        }
    }
}
