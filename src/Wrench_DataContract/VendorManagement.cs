using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.VendorManagement
{
    /// <summary>A vendor's credentials: its authentication id (mail address), password and client address.</summary>
    public class VendorAuthentication
    {
        public string AUTHENTICATION_ID { get; set; }
        public string PASSWORD { get; set; }
        public string SOURCE_ID { get; set; }
    }

    /// <summary>A read made with a vendor's credentials instead of a token.</summary>
    public class DataAuthenticationRequest : DataRequest
    {
        public string AUTHENTICATION_ID { get; set; }
        public string PASSWORD { get; set; }
        public string SOURCE_ID { get; set; }
    }

    #region Registration
    /// <summary>Vendor registrations, submitted or edited by the vendor.</summary>
    public class VendorRegistrationRequest
    {
        public List<VendorRegistration> VendorRegistrations { get; set; }
    }

    /// <summary>One registration with the credentials of the vendor who sends it.</summary>
    public class VendorRegistration
    {
        public int? PROCESS_ID { get; set; }
        public VendorAuthentication vendorAuthentication { get; set; }
        public VendorRegistrationHeader vendorRegistrationHeader { get; set; }
    }

    /// <summary>The vendor's data in a registration.</summary>
    public class VendorRegistrationHeader
    {
        public int? VENDOR_REGISTRATION_ID { get; set; }
        public string VENDOR_NAME { get; set; }
        public string ADDRESS { get; set; }
        public string CONTACT_PERSON { get; set; }
        public string PHONE { get; set; }
    }

    /// <summary>Registrations that staff certify.</summary>
    public class CertifyVendorRegistrationRequest : BaseRequest
    {
        public List<VendorRegistrationDecision> certifyVendorRegistrations { get; set; }
    }

    /// <summary>Registrations that staff reject.</summary>
    public class RejectVendorRegistrationRequest : BaseRequest
    {
        public List<VendorRegistrationDecision> rejectVendorRegistrations { get; set; }
    }

    /// <summary>Staff's decision on one registration, with its remarks.</summary>
    public class VendorRegistrationDecision
    {
        public int? PROCESS_ID { get; set; }
        public int? VENDOR_REGISTRATION_ID { get; set; }
        public string REMARKS { get; set; }
    }

    /// <summary>Changes to the users told of new registrations.</summary>
    public class VendorRegistrationNotificationPoolRequest : BaseRequest
    {
        public List<VendorRegistrationNotificationPool> vendorRegistrationNotificationPools { get; set; }
    }

    /// <summary>A user added to (OPERATION_ID 1) or removed from (3) the pool.</summary>
    public class VendorRegistrationNotificationPool
    {
        public int? PROCESS_ID { get; set; }
        public int? OPERATION_ID { get; set; }
        public int? USER_ID { get; set; }
    }
    #endregion

    #region Prequalification
    /// <summary>Prequalifications that staff create, update, remove or publish.</summary>
    public class VendorPrequalificationInfoRequest : BaseRequest
    {
        public List<VendorPrequalificationInfo> vendorPrequalificationInfos { get; set; }
    }

    /// <summary>A prequalification: its header and its questions.</summary>
    public class VendorPrequalificationInfo
    {
        public int? PROCESS_ID { get; set; }
        public VendorPrequalificationHeader vendorPrequalificationHeader { get; set; }
        public List<VendorPrequalificationDetail> vendorPrequalificationDetails { get; set; }
    }

    public class VendorPrequalificationHeader
    {
        public int? PREQUALIFICATION_ID { get; set; }
        public string TITLE { get; set; }
        public string DESCRIPTION { get; set; }
    }

    /// <summary>One question of a prequalification, and a vendor's answer to it.</summary>
    public class VendorPrequalificationDetail
    {
        public int? PREQUALIFICATION_DTL_ID { get; set; }
        public string QUESTION { get; set; }
        public string ANSWER { get; set; }
    }

    /// <summary>A vendor's answers, sent with its credentials.</summary>
    public class VendorPrequalificationRequest
    {
        public VendorAuthentication guestAuthentication { get; set; }
        public List<VendorPrequalification> vendorPrequalifications { get; set; }
    }

    public class VendorPrequalification
    {
        public int? PROCESS_ID { get; set; }
        public VendorPrequalificationDetail vendorPrequalificationDetail { get; set; }
    }

    /// <summary>Staff's decisions on vendors' answers.</summary>
    public class ProcessPrequalificationRequest : BaseRequest
    {
        public List<ProcessPrequalification> processPrequalification { get; set; }
    }

    /// <summary>The decision (STATUS APPROVED or REJECTED) on one vendor's answers to a prequalification.</summary>
    public class ProcessPrequalification
    {
        public int? PROCESS_ID { get; set; }
        public VendorPrequalificationHeader vendorPrequalificationHeader { get; set; }
        public string AUTHENTICATION_ID { get; set; }
        public string STATUS { get; set; }
        public string REMARKS { get; set; }
    }
    #endregion
}
