using System.Collections.Generic;

namespace Wrench_DataContract.Utilities
{
    /// <summary>Devices of the caller to register or remove.</summary>
    public class DeviceRegistrationRequest : BaseRequest
    {
        public List<DeviceRegistration> deviceRegistration { get; set; }
    }

    /// <summary>A device DEVICE_ID on PLATFORM; a REGISTRATION_CODE is made when none is given, and comes back.</summary>
    public class DeviceRegistration
    {
        public int? PROCESS_ID { get; set; }
        public string DEVICE_ID { get; set; }
        public string PLATFORM { get; set; }
        public string REGISTRATION_CODE { get; set; }
    }

    /// <summary>Links of templates to objects to add or remove.</summary>
    public class TemplateObjectLinkRequest : BaseRequest
    {
        public List<TemplateObjectLink> templateObjectLink { get; set; }
    }

    /// <summary>Links (OPERATION_ID Create) or unlinks (Remove) the template file TEMPLATE_ID and the object OBJECT_ID of type OBJECT_TYPE_ID.</summary>
    public class TemplateObjectLink
    {
        public int? PROCESS_ID { get; set; }
        public int? OPERATION_ID { get; set; }
        public int? TEMPLATE_ID { get; set; }
        public int? OBJECT_TYPE_ID { get; set; }
        public long? OBJECT_ID { get; set; }
    }

    /// <summary>A call of a configured custom API.</summary>
    public class CustomAPIRequest : BaseRequest
    {
        public CustomAPI oCustomAPI { get; set; }
    }

    /// <summary>Calls the stored API API_ID with PARAMETERS (a JSON object) and the caller's TOKEN.</summary>
    public class CustomAPI
    {
        public int? PROCESS_ID { get; set; }
        public string TOKEN { get; set; }
        public int? API_ID { get; set; }
        public string PARAMETERS { get; set; }
    }

    /// <summary>Three estimates to compute a beta distribution from.</summary>
    public class BetaDistributionRequest : BaseRequest
    {
        public Beta oBeta { get; set; }
    }

    /// <summary>The optimistic, most likely and pessimistic estimates.</summary>
    public class Beta
    {
        public int? PROCESS_ID { get; set; }
        public double? OPTIMISTIC { get; set; }
        public double? MOST_LIKELY { get; set; }
        public double? PESSIMISTIC { get; set; }
    }

    /// <summary>Texts to make QR code images of.</summary>
    public class QRCodeRequest : BaseRequest
    {
        public List<QRCode> qRCodes { get; set; }
    }

    /// <summary>The text QR_TEXT to put in a QR code image.</summary>
    public class QRCode
    {
        public int? PROCESS_ID { get; set; }
        public string QR_TEXT { get; set; }
    }

    /// <summary>Dates to convert to their projects' time zones.</summary>
    public class ConvertToProjectTimeZoneRequest : BaseRequest
    {
        public List<ConvertToProjectTimeZone> convertToProjectTimeZone { get; set; }
    }

    /// <summary>The date DATE_TIME (UTC unless it names its offset) to show in the time zone of project PROJECT_ID.</summary>
    public class ConvertToProjectTimeZone
    {
        public int? PROCESS_ID { get; set; }
        public int? PROJECT_ID { get; set; }
        public string DATE_TIME { get; set; }
    }
}
