using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.WrenchXchange
{
    /// <summary>Enrols this system at the exchange hub.</summary>
    public class EnrollWrenchXchangeRequest : BaseRequest
    {
        public List<EnrollWrenchXchangeDetail> lenrollWrenchXchange { get; set; }
    }

    /// <summary>The name this system takes at the hub and the one-time code mailed for it.</summary>
    public class EnrollWrenchXchangeDetail
    {
        public string SYSTEM_NAME { get; set; }
        public string OTP { get; set; }
    }

    /// <summary>Exchange requests to send to other systems.</summary>
    public class XchangeRequest : BaseRequest
    {
        public List<XchangeDetail> xchangeDetails { get; set; }
    }

    /// <summary>An exchange for TO_SYSTEM about an object; a received one has its HUB_ID and FROM_SYSTEM.</summary>
    public class XchangeDetail
    {
        public long? XCHANGE_ID { get; set; }
        public long? HUB_ID { get; set; }
        public string FROM_SYSTEM { get; set; }
        public string TO_SYSTEM { get; set; }
        public string SUBJECT { get; set; }
        public string OBJECT_TYPE { get; set; }
        public long? OBJECT_ID { get; set; }
        public string CONTENT { get; set; }
    }

    /// <summary>Changes to exchange records.</summary>
    public class XchangeInfoRequest
    {
        public string token { get; set; }
        public List<XchangeInfo> xchangeInfo { get; set; }
    }

    /// <summary>Sets the remarks of an exchange, or closes it (STATUS CLOSED).</summary>
    public class XchangeInfo
    {
        public long? XCHANGE_ID { get; set; }
        public string STATUS { get; set; }
        public string REMARKS { get; set; }
    }

    /// <summary>The receipt of a received exchange.</summary>
    public class XchangeObjectLinkRequest : BaseRequest
    {
        public XchangeObjectLinkDetail XchangeObjectLinkDetail { get; set; }
    }

    /// <summary>The receipt's remarks and the object here that the exchange is linked to.</summary>
    public class XchangeObjectLinkDetail
    {
        public long? XCHANGE_ID { get; set; }
        public long? HUB_ID { get; set; }
        public string REMARKS { get; set; }
        public string OBJECT_TYPE { get; set; }
        public long? OBJECT_ID { get; set; }
    }

    /// <summary>Files to put on the file share.</summary>
    public class UploadRequest : BaseRequest
    {
        public List<UploadDetail> uploadDetail { get; set; }
    }

    /// <summary>Copies the file at FILE_PATH to FOLDER_NAME/FILE_NAME on the share.</summary>
    public class UploadDetail
    {
        public int? PROCESS_ID { get; set; }
        public string FOLDER_NAME { get; set; }
        public string FILE_NAME { get; set; }
        public string FILE_PATH { get; set; }
    }

    /// <summary>Files to take from the file share.</summary>
    public class DownloadRequest : BaseRequest
    {
        public List<DownloadDetail> downloadDetail { get; set; }
    }

    /// <summary>Copies the share's file at FILE_URL to TARGET_PATH.</summary>
    public class DownloadDetail
    {
        public int? PROCESS_ID { get; set; }
        public string FILE_URL { get; set; }
        public string TARGET_PATH { get; set; }
    }

    /// <summary>Files to attach to exchanges or remove from them.</summary>
    public class XchangeFileManageRequest : BaseRequest
    {
        public List<XchangeFileManage> xchangeFileManage { get; set; }
    }

    /// <summary>Create (1) attaches the file at FILE_PATH as FILE_NAME; Remove (3) takes FILE_ID off.</summary>
    public class XchangeFileManage
    {
        public int? PROCESS_ID { get; set; }
        public int? OPERATION_ID { get; set; }
        public long? XCHANGE_ID { get; set; }
        public long? FILE_ID { get; set; }
        public string FILE_NAME { get; set; }
        public string FILE_PATH { get; set; }
    }
}
