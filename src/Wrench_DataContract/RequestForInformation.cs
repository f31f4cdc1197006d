using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.RequestForInformation
{
    /// <summary>RFIs to create, edit, remove or move through their workflow.</summary>
    public class RFIRequest : BaseRequest
    {
        public List<RFIItem> rFIs { get; set; }
    }

    /// <summary>One RFI of the call, a process of its own.</summary>
    public class RFIItem
    {
        public int? PROCESS_ID { get; set; }
        public RFIDetails rfiDetails { get; set; }
    }

    /// <summary>
    /// An RFI of a project, of an RFI type the project uses, to the user ADDRESSED_TO; a create puts
    /// the new id in RFI_ID. RESPONSE is the answer (UpdateRFIResponse), FORWARD_TO the user an RFI
    /// is forwarded to, REMARKS the text of a step: a clarification, a forward's note, a reply.
    /// </summary>
    public class RFIDetails
    {
        public long? RFI_ID { get; set; }
        public long? PROJECT_ID { get; set; }
        public long? RFI_TYPE_ID { get; set; }
        public string SUBJECT { get; set; }
        public string QUESTION { get; set; }
        public long? ADDRESSED_TO { get; set; }
        public string DUE_DATE { get; set; }
        public string RESPONSE { get; set; }
        public long? FORWARD_TO { get; set; }
        public string REMARKS { get; set; }
    }
}
