using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.Meeting
{
    /// <summary>Links of meeting types to mail operations to create, update or remove, one per process.</summary>
    public class MeetingTypeMailOperationlinkRequest : BaseRequest
    {
        public List<MeetingTypeMailOperationlinkItem> meetingTypeMailOperationlinks { get; set; }
    }

    /// <summary>The link of one process.</summary>
    public class MeetingTypeMailOperationlinkItem
    {
        public int? PROCESS_ID { get; set; }
        public MeetingTypeMailOperationlink meetingTypeMailOperationlinks { get; set; }
    }

    /// <summary>
    /// The mail (subject and body) that a mail operation (e.g. MINUTES) sends for meetings of a
    /// type. OPERATION_ID: 1 create, 2 update, 3 remove (LINK_ID names the link to change).
    /// </summary>
    public class MeetingTypeMailOperationlink
    {
        public int? OPERATION_ID { get; set; }
        public long? LINK_ID { get; set; }
        public long? MEETING_TYPE_ID { get; set; }
        public string MAIL_OPERATION { get; set; }
        public string MAIL_SUBJECT { get; set; }
        public string MAIL_BODY { get; set; }
    }

    /// <summary>The meeting that an outside participant's session asks for.</summary>
    public class GetMeetingDeatils : BaseRequest
    {
        public long? MEETING_ID { get; set; }
    }

    /// <summary>A minute that an outside participant records for a meeting (MINUTE_ID names one to change).</summary>
    public class Minutes : BaseRequest
    {
        public long? MEETING_ID { get; set; }
        public long? MINUTE_ID { get; set; }
        public string MINUTE_TEXT { get; set; }
        public string ACTION_BY { get; set; }
        public string DUE_DATE { get; set; }
    }

    /// <summary>The minutes of a meeting (all, or the one MINUTE_ID) that an outside participant's session asks for.</summary>
    public class GetMinute : BaseRequest
    {
        public long? MEETING_ID { get; set; }
        public long? MINUTE_ID { get; set; }
    }

    /// <summary>The answer to recorded minutes: the mails to send about them and the meeting's minutes.</summary>
    public class MeetingReponse
    {
        public string Token { get; set; }
        public Dictionary<string, List<List<BaseDataType>>> meetingMailDetails { get; set; }
        public List<ProcessDetail> ProcessDetails { get; set; }
    }
}
