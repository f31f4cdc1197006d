/*
 * Checks the SMS gateway: configurations are inserted and updated in batches through
 * ManageSMSConfiguration and read back, and stored templates are read by name.
 */
using Wrench_BizLogic.GateWay;
using Wrench_DataContract.ShortMessage;
using Wrench_DataContract.Utilities;
using Xunit;

namespace Wrench_Tests
{
    public class ShortMessageTests : DatabaseTest
    {
        private readonly CShortMessage gateway = new CShortMessage();

        [Fact]
        public void SMSConfigurationIsSavedChangedAndReadBack()
        {
            string token = SignIn();
            // This same object is sent again later with a new SENDER_ID, after which the first
            // stored configuration reads back as SITE.
            SMSConfiguration setting = new SMSConfiguration { PROCESS_ID = 1, PROVIDER_URL = "http://127.0.0.1:9/sms/send", SENDER_ID = "WRENCH" };
            gateway.ManageSMSConfiguration(new SMSConfigurationRequest { Token = token, sMSConfigurations = [setting] });
            DataResponse read = gateway.GetSMSConfigurations(new DataRequest { Token = token });
            Assert.Equal("WRENCH", Field(read, "SMS_CONFIGURATION", "SENDER_ID"));

            setting.SENDER_ID = "SITE";
            // The items are listed out of PROCESS_ID order: a new OTHER row (4), the changed first
            // setting (1), unknown id 99 (2) and a blank URL (3).
            ProcessResponse batch = gateway.ManageSMSConfiguration(new SMSConfigurationRequest { Token = token, sMSConfigurations = [
                new SMSConfiguration { PROCESS_ID = 4, PROVIDER_URL = "http://127.0.0.1:9/sms/send", SENDER_ID = "OTHER" }, setting,
                new SMSConfiguration { PROCESS_ID = 2, SMS_CONFIGURATION_ID = 99, PROVIDER_URL = "http://127.0.0.1:9" }, new SMSConfiguration { PROCESS_ID = 3, PROVIDER_URL = " " }] });
            // The statuses line up with PROCESS_ID order 1 to 4: the update succeeds, id 99 and
            // the blank URL fail, and the new row succeeds.
            Assert.Equal([1, -1, -1, 1], batch.ProcessDetails.Select(x => x.ProcessStatus));
            Assert.Equal("SITE", gateway.GetSMSConfigurations(new DataRequest { Token = token }).DataList["SMS_CONFIGURATION"][0].Single(x => x.FieldName == "SENDER_ID").Value);
        }

        [Fact]
        public void GetSMSTemplatesReadsTheStoredTemplatesByFilter()
        {
            Sql("INSERT INTO SMS_TEMPLATE (TEMPLATE_NAME, TEMPLATE_TEXT) VALUES ('OTP', 'Your code is {0}'), ('REMINDER', 'Meeting at {0}')");
            // The {0} placeholder comes back exactly as stored.
            Assert.Equal("Meeting at {0}", Field(gateway.GetSMSTemplates(Request(SignIn(), "TEMPLATE_NAME", "REMINDER")), "SMS_TEMPLATE", "TEMPLATE_TEXT"));
        }
    }
}
