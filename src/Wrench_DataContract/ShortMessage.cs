using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.ShortMessage
{
    /// <summary>A batch of SMS provider settings to save.</summary>
    public class SMSConfigurationRequest : BaseRequest
    {
        public List<SMSConfiguration> sMSConfigurations { get; set; }
    }

    /// <summary>
    /// The settings of an SMS provider: the address that takes the messages and the sender shown.
    /// Without SMS_CONFIGURATION_ID a new setting is saved and its id written back; with it, that
    /// setting is changed.
    /// </summary>
    public class SMSConfiguration
    {
        public int? PROCESS_ID { get; set; }
        public int? SMS_CONFIGURATION_ID { get; set; }
        public string PROVIDER_NAME { get; set; }
        public string PROVIDER_URL { get; set; }
        public string SENDER_ID { get; set; }
    }
}
