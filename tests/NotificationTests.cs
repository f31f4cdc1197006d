using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Wrench_DataContract.Notifications;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class NotificationTests : DatabaseTest, IAsyncLifetime
    {
        private readonly Notification gateway = new Notification();
        private WebApplication standIns;
        private string address, token;

        /// <summary>
        /// xUnit calls this before each test, once the constructor has run.
        /// </summary>
        public async Task InitializeAsync()
        {
            // GetTempFileName creates an empty temporary file and returns its path.
            Environment.SetEnvironmentVariable("WRENCH_SAML_CERT", Path.GetTempFileName());
            // Port 0 lets the operating system pick a free port. The real address is only known
            // once the host has started, which is why Urls is read after StartAsync.
            standIns = StandIns.Build(["--urls", "http://127.0.0.1:0"]);
            await standIns.StartAsync();
            address = standIns.Urls.First();
            Environment.SetEnvironmentVariable("WRENCH_PUSH", address);
            token = SignIn();
        }

        public Task DisposeAsync() => standIns.StopAsync();

        private void SaveSMSSetting() => Sql("INSERT INTO SMS_CONFIGURATION (PROVIDER_URL, UPDATED_ON) VALUES (@URL, datetime('now'))", new() { { "@URL", address + "/sms/send" } });

        private string[] Held(string read) => new HttpClient().GetFromJsonAsync<JsonElement[]>(address + "/" + read).Result.Select(x => x.GetProperty("message").GetString()).ToArray();

        private static NotificationSettings Settings(string eventName, string channel, string recipients, string message) =>
            new NotificationSettings { OPERATION_ID = 1, EVENT_NAME = eventName, CHANNEL = channel, RECIPIENTS = recipients, MESSAGE = message };

        /// <summary>
        /// Numbers the items 1, 2, … so that each setting gets its own process detail, in order.
        /// </summary>
        private ProcessResponse Configure(params NotificationSettings[] settings) => gateway.ManageNotificationConfiguration(new NotificationConfigurationRequest
            { Token = token, notificationConfiguration = settings.Select((x, i) => new NotificationConfiguration { PROCESS_ID = i + 1, notificationSettings = x }).ToList() });

        private ProcessResponse Fire(string eventName) => gateway.ProcessConfiguredNotification(new ProcessNotificationRequest { Token = token,
            notification = [new NotificationConfiguration { PROCESS_ID = 1, notificationSettings = new NotificationSettings { EVENT_NAME = eventName } }] });

        private ProcessResponse Register(string caller, int operation, string device) => gateway.ManagePushNotificationRegister(new PushNotificationRegisterRequest
            { Token = caller, pushNotificationRegister = [new PushNotificationRegister { PROCESS_ID = 1, OPERATION_ID = operation, DEVICE_ID = device }] });

        [Fact]
        public void ConfigurationsAreCreatedChangedRemovedAndReadBack()
        {
            NotificationSettings settings = Settings("RFI_RAISED", "mail", "admin", "An RFI was raised.");
            NotificationSettingsRequest byId = new NotificationSettingsRequest { Token = token, notificationSettings = new NotificationSettings { NOTIFICATION_ID = Configure(settings).ObjectInfo.Single().ObjectId } };
            // The channel was given as "mail" and is read back as "MAIL".
            Assert.Equal("MAIL", Field(gateway.GetNotificationConfiguration(byId), "NOTIFICATION_CONFIGURATION", "CHANNEL"));
            (settings.OPERATION_ID, settings.CHANNEL) = (2, "SMS");
            Assert.Equal(1, Status(Configure(settings).ProcessDetails));
            Assert.Equal("SMS", Field(gateway.GetNotificationConfiguration(byId), "NOTIFICATION_CONFIGURATION", "CHANNEL"));

            // Each item is judged separately: PUSH is accepted and FAX is refused, giving 1 and
            // -1.
            Assert.Equal([1, -1], Configure(Settings("E", "PUSH", "admin", "M"), Settings("E", "FAX", "admin", "M")).ProcessDetails.Select(x => x.ProcessStatus));
            settings.OPERATION_ID = 3;
            Assert.Equal(1, Status(Configure(settings).ProcessDetails));
            // After removal the read still succeeds but returns an empty list; removing again
            // gives -1.
            Assert.Empty(gateway.GetNotificationConfiguration(byId).DataList["NOTIFICATION_CONFIGURATION"]);
            Assert.Equal(-1, Status(Configure(settings).ProcessDetails));
        }

        [Fact]
        public void ConfiguredNotificationsReachEachRecipientAndAreRecorded()
        {
            AddUser("jdoe", "jdoe@localhost", "4930123");
            string jdoe = SignIn("jdoe");
            SaveSMSSetting();
            Register(jdoe, 1, "phone-jdoe");
            // TASK_DUE mails both users and sends jdoe an SMS and a push message. NO_NUMBER tries
            // to text admin, who has no mobile number.
            Configure(Settings("TASK_DUE", "MAIL", "admin,jdoe", "Due (mail)."), Settings("TASK_DUE", "SMS", "jdoe", "Due (SMS)."),
                Settings("TASK_DUE", "PUSH", "jdoe", "Due (push)."), Settings("NO_NUMBER", "SMS", "admin", "Unreachable."));

            Assert.Equal(1, Status(Fire("TASK_DUE").ProcessDetails));
            // One mail per recipient: admin and jdoe give 2.
            Assert.Equal(2, SentMails().Count(x => x.Contains("Due (mail).")));
            Assert.Equal(["Due (SMS)."], Held("sms/messages?number=4930123"));
            Assert.Equal(["Due (push)."], Held("push/messages?device=phone-jdoe"));
            // jdoe is expected to have three records, one each for mail, SMS and push; admin has
            // the mail only.
            Assert.Equal(3, gateway.GetNotificationDetails(new DataRequest { Token = jdoe }).DataList["NOTIFICATION_DETAILS"].Count);
            Assert.Equal("Due (mail).", Field(gateway.GetNotificationDetails(new DataRequest { Token = token }), "NOTIFICATION_DETAILS", "MESSAGE"));

            // The refusal names the recipient that has no number.
            Assert.Contains("admin has no mobile number", Fire("NO_NUMBER").ProcessDetails.Single().Messages.Single());
            Assert.Equal(-1, Status(Fire("UNKNOWN").ProcessDetails));
        }

        [Fact]
        public void TimesheetApproversGetTheSelectedWaitingTimesheetsByMail()
        {
            AddUser("jdoe");
            // Only the first timesheet is SUBMITTED. The second is APPROVED and must stay out of
            // the mail.
            Sql("INSERT INTO TIMESHEETS (USER_ID, APPROVER_ID, PROJECT_ID, PERIOD_START, PERIOD_END, STATUS) VALUES (2, 1, 7, '2025-01-06', '2025-01-12', 'SUBMITTED'), " +
                "(2, 1, 7, '2025-01-20', '2025-01-26', 'APPROVED')");
            ProcessResponse response = gateway.TimesheetApproversNotification(Request(token, "PROJECT_ID", 7L));
            Assert.Equal(1, Status(response.ProcessDetails));
            string mail = (string)Query("SELECT BODY FROM MAILBOX").Rows[0][0];
            Assert.Contains("Timesheet 1 of jdoe, 2025-01-06 to 2025-01-12", mail);
            Assert.DoesNotContain("Timesheet 2", mail);
            // Project 9 has no timesheets, so the request is refused.
            Assert.Equal(-1, Status(gateway.TimesheetApproversNotification(Request(token, "PROJECT_ID", 9L)).ProcessDetails));
        }

        [Fact]
        public void PushMessagesGoToTheDevicesTheUserRegistered()
        {
            SendIOTNotificationRequest push = new SendIOTNotificationRequest { Token = token, iotNotification = [new IOTNotification { USER_NAME = "admin", MESSAGE = "Meeting at 10." }] };
            // Operation 1 registers the device for the caller; the push to "admin" then reaches
            // tablet-1.
            Register(token, 1, "tablet-1");
            Assert.Equal(1, Status(gateway.PushNotification(push).ProcessDetails));
            Assert.Equal(["Meeting at 10."], Held("push/messages?device=tablet-1"));

            // Once the device is unregistered the user has no device left, so the push fails.
            // Unregistering the same device again fails too.
            Assert.Equal(1, Status(Register(token, 3, "tablet-1").ProcessDetails));
            Assert.Equal(-1, Status(gateway.PushNotification(push).ProcessDetails));
            Assert.Equal(-1, Status(Register(token, 3, "tablet-1").ProcessDetails));
        }

        [Fact]
        public void SMSGoThroughTheSavedProviderAndEmptyNumbersAreRefused()
        {
            // The second SMS has an empty number and no PROCESS_ID.
            SmsRequest request = new SmsRequest { Token = token, sms = [new SMS { PROCESS_ID = 1, MOBILE_NUMBER = "4930999", MESSAGE = "Site closed." }, new SMS { MOBILE_NUMBER = "", MESSAGE = "Lost." }] };
            // Before any provider is saved, the first SMS is refused with a message saying so.
            Assert.Contains("No SMS configuration", gateway.SendSMS(request).ProcessDetails[0].Messages.Single());
            string stub = address + "/sms/send";
            new Wrench_BizLogic.GateWay.CShortMessage().ManageSMSConfiguration(new Wrench_DataContract.ShortMessage.SMSConfigurationRequest { Token = token, sMSConfigurations = [
                new() { PROCESS_ID = 1, PROVIDER_URL = stub }, new() { PROCESS_ID = 2, PROVIDER_URL = "http://127.0.0.1:9" }, new() { PROCESS_ID = 3, SMS_CONFIGURATION_ID = 1, PROVIDER_URL = stub }] });
            // The first SMS is delivered, while the empty number is refused on its own.
            Assert.Equal([1, -1], gateway.SendSMS(request).ProcessDetails.Select(x => x.ProcessStatus));
            Assert.Equal(["Site closed."], Held("sms/messages?number=4930999"));
        }
    }
}
