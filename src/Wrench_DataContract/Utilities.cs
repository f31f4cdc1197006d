using System.Collections.Generic;

namespace Wrench_DataContract.Utilities
{
    /// <summary>Carries the caller's session token.</summary>
    public class BaseRequest
    {
        public string Token { get; set; }
    }

    /// <summary>A read request: the token and the filters, each matched against a column name.</summary>
    public class DataRequest : BaseRequest
    {
        public List<ObjectProperty> objectProperties { get; set; } = new List<ObjectProperty>();
    }

    /// <summary>One filter of a read: a column name and the value it must hold.</summary>
    public class ObjectProperty
    {
        public string PROPERTY { get; set; }
        public object PROPERTY_VALUE { get; set; }
    }

    /// <summary>Rows read, as lists of fields per table name.</summary>
    public class DataResponse
    {
        public string Token { get; set; }
        public Dictionary<string, List<List<BaseDataType>>> DataList { get; set; }
        public List<ProcessDetail> ProcessDetails { get; set; }
    }

    /// <summary>The outcome of a change: the ids it made and its status details.</summary>
    public class ProcessResponse
    {
        public string Token { get; set; }
        public List<ObjectInfo> ObjectInfo { get; set; }
        public List<ProcessDetail> ProcessDetails { get; set; }
    }

    /// <summary>An object made or touched by one process of a call.</summary>
    public class ObjectInfo
    {
        public int ProcessId { get; set; }
        public int ObjectId { get; set; }
        public string Info { get; set; }
    }

    /// <summary>One field of a row. ValueType 0 is a number, 1 text, 2 anything else.</summary>
    public class BaseDataType
    {
        public string FieldName { get; set; }
        public int ValueType { get; set; }
        public object Value { get; set; }
    }

    /// <summary>The status and messages of one process of a call.</summary>
    public class ProcessDetail
    {
        public int ProcessId { get; set; }
        public int ProcessStatus { get; set; }
        public List<string> Messages { get; set; }
    }

    /// <summary>Asks for a one-time code for a user, or for the mail address EMAIL, or for the bid evaluators of the tender TENDER_ID.</summary>
    public class WrenchOTP : BaseRequest
    {
        public string OTP { get; set; }
        public string UserName { get; set; }
        public string EMAIL { get; set; }
        public long? TENDER_ID { get; set; }
    }

    /// <summary>A one-time code sent to AUTHENTICATION_ID (an address or user name), with the password it may set.</summary>
    public class OTPAuthentication : BaseRequest
    {
        public string AUTHENTICATION_ID { get; set; }
        public string OTP { get; set; }
        public string PASSWORD { get; set; }
    }
}
