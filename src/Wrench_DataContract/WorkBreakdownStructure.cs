using System;
using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.WorkBreakdownStructure
{
    /// <summary>Rule links of tasks, one process each.</summary>
    public class TaskRequest : BaseRequest
    {
        public List<TaskItem> tasks { get; set; }
    }

    /// <summary>Links the rule to the task (OPERATION_ID Remove unlinks it).</summary>
    public class TaskItem
    {
        public int? PROCESS_ID { get; set; }
        public int? OPERATION_ID { get; set; }
        public long? TASK_ID { get; set; }
        public long? RULE_ID { get; set; }
    }

    /// <summary>Locks or unlocks of WBS, one process each.</summary>
    public class WBSRequest : BaseRequest
    {
        public List<WBSItem> wbs { get; set; }
    }

    /// <summary>Locks the WBS (IS_LOCKED true) or unlocks it (false).</summary>
    public class WBSItem
    {
        public int? PROCESS_ID { get; set; }
        public long? WBS_ID { get; set; }
        public bool? IS_LOCKED { get; set; }
    }

    /// <summary>Schedules the tasks of the WBS from START_DATE on.</summary>
    public class SmartScheduleRequest : BaseRequest
    {
        public long? WBS_ID { get; set; }
        public DateTime? START_DATE { get; set; }
    }

    /// <summary>The outcome of a smart scheduling; the tasks come back in the request's list.</summary>
    public class SmartScheduleResponse
    {
        public string Token { get; set; }
        public int ProcessStatus { get; set; }
        public List<ProcessDetail> ProcessDetails { get; set; }
    }

    /// <summary>A task to schedule (TASK_ID) and, once scheduled, its duration in days and its dates.</summary>
    public class ScheduleTaskDetails
    {
        public long? TASK_ID { get; set; }
        public string TASK_NAME { get; set; }
        public long DURATION { get; set; }
        public DateTime? PLANNED_START { get; set; }
        public DateTime? PLANNED_FINISH { get; set; }
    }

    /// <summary>The WBS to compute, and the date from which its uncompleted tasks are moved.</summary>
    public class RescheduleTaskDetails : BaseRequest
    {
        public long? WBS_ID { get; set; }
        public DateTime? AS_ON_DATE { get; set; }
    }
}

// Imported by the work-breakdown gateway, which uses no type of it.
namespace Wrench_DataContract.Registration { }
