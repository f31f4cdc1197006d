using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.ChangeManagement
{
    /// <summary>Change requests to create, update, remove, approve, reject or close.</summary>
    public class CRRequest : BaseRequest
    {
        public List<CRItem> changeRequest { get; set; }
    }

    /// <summary>One change request of the call, a process of its own: its header, the objects it affects and its custom properties.</summary>
    public class CRItem
    {
        public int? PROCESS_ID { get; set; }
        public CRHeader cRHeader { get; set; }
        public List<CRObject> cRObjects { get; set; }
        public List<CRCustomProperty> cRCustomProperty { get; set; }
    }

    /// <summary>
    /// The header of a change request. An approval revises the affected objects and schedules
    /// their tasks unless OBJECT_REVISE_REQUIRED or TASK_AUTO_SCHEDULE_REQUIRED is 0.
    /// </summary>
    public class CRHeader
    {
        public int? CR_ID { get; set; }
        public string CR_REF_NO { get; set; }
        public string CR_MODE { get; set; }
        public int? CR_CATEGORY { get; set; }
        public int? ORDER_ID { get; set; }
        public string REMARKS { get; set; }
        public int? OBJECT_REVISE_REQUIRED { get; set; }
        public int? TASK_AUTO_SCHEDULE_REQUIRED { get; set; }
    }

    /// <summary>An object that the change request affects, with the requests made on it.</summary>
    public class CRObject
    {
        public CRObjectDetails cRObjectDetails { get; set; }
        public List<CRObjectChangeRequest> cRObjectChangeRequests { get; set; }
    }

    /// <summary>
    /// An affected object (OBJECT_TYPE DOCUMENT, TASK or BOQ_ITEM, and its id), its current
    /// internal revision and the proposed next revision and lifecycle values.
    /// </summary>
    public class CRObjectDetails
    {
        public int? OBJECT_ID { get; set; }
        public string OBJECT_TYPE { get; set; }
        public int? INT_REV_NO { get; set; }
        public string NEXT_USER_REV_NO_VALUE { get; set; }
        public int? NEXT_USER_REV_NO_INDEX { get; set; }
        public string NEXT_LCS_CODE { get; set; }
        public int? NEXT_REV_NO_INDEX { get; set; }
        public int? IS_LCS_USER_REV_NO_OVERRIDEN { get; set; }
        public int? NEXT_LCS_REV_SERIES_ID { get; set; }
        public int? WF_TEAM_ID { get; set; }
    }

    /// <summary>One request made on an affected object.</summary>
    public class CRObjectChangeRequest
    {
        public CRRequestDetails cRRequestDetails { get; set; }
    }

    /// <summary>What is to change, why, its cause and priority.</summary>
    public class CRRequestDetails
    {
        public string CHANGE_DESCRIPTION { get; set; }
        public string REASON_FOR_CHANGE { get; set; }
        public int? CAUSE_CODE_ID { get; set; }
        public int? PRIORITY { get; set; }
        public string REQUEST_REMARKS { get; set; }
    }

    /// <summary>A custom property of a change request; LOV_ID names an entry of a predefined list.</summary>
    public class CRCustomProperty
    {
        public string CHAR_FIELD { get; set; }
        public string CHAR_VALUE { get; set; }
        public int? LOV_ID { get; set; }
    }

    /// <summary>Change requests to send into their workflow.</summary>
    public class SubmitCRRequest : BaseRequest
    {
        public List<SubmitCRItem> submitCR { get; set; }
    }

    /// <summary>A change request (CR_ID) to submit.</summary>
    public class SubmitCRItem
    {
        public int? PROCESS_ID { get; set; }
        public int? CR_ID { get; set; }
    }

    /// <summary>Change requests whose workflow is to be reset.</summary>
    public class FlushCRWFRequest : BaseRequest
    {
        public List<FlushCRWFItem> flushCRWF { get; set; }
    }

    /// <summary>A change request (CR_ID) whose workflow is reset.</summary>
    public class FlushCRWFItem
    {
        public int? PROCESS_ID { get; set; }
        public int? CR_ID { get; set; }
    }

    /// <summary>Requests inside change requests to accept, reject or revoke.</summary>
    public class CRRequestRequest : BaseRequest
    {
        public List<CRRequestProcess> cRRequestProcess { get; set; }
    }

    /// <summary>The requests of one change request (CR_ID) acted on, a process of its own.</summary>
    public class CRRequestProcess
    {
        public int? PROCESS_ID { get; set; }
        public int? CR_ID { get; set; }
        public List<CRRequestListItem> cRRequestList { get; set; }
    }

    /// <summary>A request (REQUEST_ID) and the comments given with the decision.</summary>
    public class CRRequestListItem
    {
        public int? REQUEST_ID { get; set; }
        public string COMMENTS { get; set; }
    }
}
