using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.WorkBreakdownStructure;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// The work breakdown structure: planned progress, the task event log (the daily progress
    /// report), task lists, rule links, WBS locks, and the scheduling of a WBS's tasks by their
    /// durations and finish-to-start dependencies. A locked WBS takes no change to its tasks.
    /// </summary>
    public class CWorkBreakdownStructure
    {
        /// <summary>Every task with its WBS, status, linked rules and predecessors.</summary>
        private const string TASK_LIST = "SELECT T.TASK_ID, T.WBS_ID, W.PROJECT_ID, W.WBS_NAME, W.IS_LOCKED, T.PARENT_TASK_ID, T.TASK_NAME, " +
            "T.PLANNED_START, T.PLANNED_FINISH, T.DURATION, T.QUANTITY, T.PROGRESS, CASE WHEN T.PROGRESS >= 100 THEN 'COMPLETED' " +
            "WHEN T.PROGRESS > 0 THEN 'IN_PROGRESS' ELSE 'NOT_STARTED' END AS STATUS, T.TOTAL_FLOAT, T.IS_CRITICAL, " +
            "(SELECT group_concat(RULE_ID) FROM TASK_RULES R WHERE R.TASK_ID = T.TASK_ID) AS RULES, " +
            "(SELECT group_concat(PREDECESSOR_ID) FROM TASK_DEPENDENCIES D WHERE D.TASK_ID = T.TASK_ID) AS PREDECESSORS " +
            "FROM TASKS T JOIN WBS W ON W.WBS_ID = T.WBS_ID";
        private const string LOOP = "The dependencies of the WBS's tasks form a loop.";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        public CWorkBreakdownStructure(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Helpers
        private static string Day(DateTime dtDate) => dtDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        private static DateTime Date(object oValue) => Convert.ToDateTime(oValue, CultureInfo.InvariantCulture).Date;

        /// <summary>The value of a column of the row; null when the row, the column or the value is missing.</summary>
        private static object Value(DataRow oRow, string sColumn) =>
            oRow != null && oRow.Table.Columns.Contains(sColumn) && oRow[sColumn] != DBNull.Value ? oRow[sColumn] : null;

        /// <summary>
        /// Why the WBS that sColumn names (W.WBS_ID, or T.TASK_ID for a task's WBS) takes no change:
        /// the id is missing or unknown, or the WBS is locked. Null when it takes changes.
        /// </summary>
        private string Refusal(string sObject, string sColumn, object oId)
        {
            if (oId == null) return "The " + sObject + " is not given.";
            object oLocked = moData.GetValue("SELECT W.IS_LOCKED FROM WBS W LEFT JOIN TASKS T ON T.WBS_ID = W.WBS_ID WHERE " + sColumn + " = @ID LIMIT 1",
                new Dictionary<string, object> { { "@ID", oId } });
            if (oLocked == null) return "The " + sObject + " " + oId + " does not exist.";
            return Convert.ToInt64(oLocked) == 1 ? "The WBS is locked: its tasks cannot be changed." : null;
        }

        /// <summary>The tasks of the WBS by id, each with its duration in days (from its dates where none is set).</summary>
        private Dictionary<long, DataRow> Tasks(object oWbsId)
        {
            return moData.GetDataSet("SELECT TASK_ID, TASK_NAME, PLANNED_START, PLANNED_FINISH, PROGRESS, " +
                "COALESCE(DURATION, CAST(julianday(PLANNED_FINISH) - julianday(PLANNED_START) AS INTEGER), 0) AS DURATION FROM TASKS WHERE WBS_ID = @WBS ORDER BY TASK_ID",
                new Dictionary<string, object> { { "@WBS", oWbsId } }).Tables[0].Rows.Cast<DataRow>().ToDictionary(x => Convert.ToInt64(x["TASK_ID"]));
        }

        /// <summary>Stores a task's planned dates and the duration between them.</summary>
        private void SetDates(object oTaskId, DateTime dtStart, DateTime dtFinish)
        {
            moData.Execute("UPDATE TASKS SET PLANNED_START = @START, PLANNED_FINISH = @FINISH, DURATION = @DURATION WHERE TASK_ID = @TASK",
                new Dictionary<string, object> { { "@START", Day(dtStart) }, { "@FINISH", Day(dtFinish) }, { "@DURATION", (long)(dtFinish - dtStart).TotalDays }, { "@TASK", oTaskId } });
        }

        /// <summary>
        /// Gives each task its earliest start in days from the start of the schedule (0): after the
        /// finish plus lag of each predecessor in the same WBS. lstOrder puts predecessors first; a
        /// task in dicFixed keeps the start given there. Null when the dependencies form a loop.
        /// </summary>
        private Dictionary<long, long> EarlyStarts(object oWbsId, Dictionary<long, long> dicDuration, Dictionary<long, long> dicFixed, out List<long[]> lstLinks, out List<long> lstOrder)
        {
            lstLinks = moData.GetDataSet("SELECT D.TASK_ID, D.PREDECESSOR_ID, D.LAG FROM TASK_DEPENDENCIES D JOIN TASKS T ON T.TASK_ID = D.TASK_ID " +
                "JOIN TASKS P ON P.TASK_ID = D.PREDECESSOR_ID AND P.WBS_ID = T.WBS_ID WHERE T.WBS_ID = @WBS", new Dictionary<string, object> { { "@WBS", oWbsId } })
                .Tables[0].Rows.Cast<DataRow>().Select(x => x.ItemArray.Select(v => Convert.ToInt64(v)).ToArray()).ToList();
            List<long[]> lstDependencies = lstLinks;
            Dictionary<long, long> dicStart = new Dictionary<long, long>();
            Dictionary<long, int> dicWaiting = dicDuration.Keys.ToDictionary(x => x, x => lstDependencies.Count(l => l[0] == x));
            Queue<long> queReady = new Queue<long>(dicWaiting.Where(x => x.Value == 0).Select(x => x.Key));
            lstOrder = new List<long>();
            while (queReady.Count > 0)
            {
                long lTask = queReady.Dequeue();
                lstOrder.Add(lTask);
                dicStart[lTask] = dicFixed.TryGetValue(lTask, out long lFixed) ? lFixed :
                    lstDependencies.Where(l => l[0] == lTask).Select(l => dicStart[l[1]] + dicDuration[l[1]] + l[2]).Append(0).Max();
                foreach (long[] arrLink in lstDependencies.Where(l => l[1] == lTask))
                {
                    if (--dicWaiting[arrLink[0]] == 0) queReady.Enqueue(arrLink[0]);
                }
            }
            return lstOrder.Count == dicDuration.Count ? dicStart : null;
        }
        #endregion

        #region Planned progress
        /// <summary>
        /// The task's planned progress on dAsOnDate (table PLANNED_PROGRESS): the share of the days
        /// from its planned start to its planned finish that have passed, in percent and of its quantity.
        /// </summary>
        public CEnumerator.ReturnCode GetPlannedProgressAsOn(int iTaskId, DateTime dAsOnDate, ref DataSet dsProgress)
        {
            try
            {
                dsProgress = moData.GetDataSet("SELECT TASK_ID, TASK_NAME, PLANNED_START, PLANNED_FINISH, QUANTITY, PROGRESS FROM TASKS WHERE TASK_ID = @TASK",
                    new Dictionary<string, object> { { "@TASK", iTaskId } }, "PLANNED_PROGRESS");
                DataRow oTask = dsProgress.Tables[0].Rows.Cast<DataRow>().FirstOrDefault();
                if (oTask == null) return moTools.Refuse("The task " + iTaskId + " does not exist.");
                if (Value(oTask, "PLANNED_START") == null || Value(oTask, "PLANNED_FINISH") == null) return moTools.Refuse("The task " + iTaskId + " has no planned start and finish.");
                DateTime dtStart = Date(oTask["PLANNED_START"]), dtFinish = Date(oTask["PLANNED_FINISH"]), dtOn = dAsOnDate.Date;
                double dShare = dtOn >= dtFinish ? 1 : dtOn <= dtStart ? 0 : (dtOn - dtStart).TotalDays / (dtFinish - dtStart).TotalDays;
                foreach (string sColumn in new[] { "AS_ON_DATE", "PLANNED_PERCENT", "PLANNED_QUANTITY" }) oTask.Table.Columns.Add(sColumn, typeof(object));
                oTask["AS_ON_DATE"] = Day(dtOn);
                oTask["PLANNED_PERCENT"] = Math.Round(dShare * 100, 2);
                oTask["PLANNED_QUANTITY"] = Value(oTask, "QUANTITY") == null ? DBNull.Value : Math.Round(dShare * Convert.ToDouble(oTask["QUANTITY"]), 3);
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Task event log
        /// <summary>The empty input of ManageTaskEventLog: the task of each process and its event.</summary>
        public DataSet GetSchemaManageTaskEventLog()
        {
            DataSet dsSchema = new DataSet();
            DataTable dtMain = dsSchema.Tables.Add("INPUT_MAIN");
            dtMain.Columns.Add("PROCESS_ID", typeof(int));
            dtMain.Columns.Add("TASK_ID", typeof(long));
            DataTable dtEvent = dsSchema.Tables.Add("INPUT_EVENT_LOG_ADD");
            dtEvent.Columns.Add("PROCESS_ID", typeof(int));
            dtEvent.Columns.Add("EVENT_DATE", typeof(DateTime));
            dtEvent.Columns.Add("PROGRESS", typeof(double));
            dtEvent.Columns.Add("QUANTITY", typeof(double));
            dtEvent.Columns.Add("REMARKS", typeof(string));
            dtEvent.Columns.Add("EVENT_LOG_ID", typeof(long));
            return dsSchema;
        }

        /// <summary>
        /// Checks one process's entry: its task (INPUT_MAIN.TASK_ID) exists in an unlocked WBS and has
        /// no child tasks (those take the entries; they are listed in CHILD_TASK_LIST), and its event
        /// (INPUT_EVENT_LOG_ADD) has a date and a progress from 0 to 100 percent.
        /// </summary>
        private CEnumerator.ReturnCode CheckTaskEventLog(DataSet dsInput, out DataRow oEvent, out object oTaskId)
        {
            DataRow oMain = dsInput.Tables["INPUT_MAIN"].Rows[0];
            int.TryParse(Convert.ToString(oMain["PROCESS_ID"]), out int iProcessId);
            moBaton.Messages.ProcessId = iProcessId;
            oTaskId = Value(oMain, "TASK_ID");
            oEvent = dsInput.Tables["INPUT_EVENT_LOG_ADD"]?.Rows.Cast<DataRow>().FirstOrDefault();
            string sRefusal = Refusal("task", "T.TASK_ID", oTaskId);
            DataTable dtChildren = moData.GetDataSet("SELECT @PROCESS AS PROCESS_ID, TASK_ID, TASK_NAME, PROGRESS FROM TASKS WHERE PARENT_TASK_ID = @TASK",
                new Dictionary<string, object> { { "@PROCESS", iProcessId }, { "@TASK", oTaskId } }, "CHILD_TASK_LIST").Tables[0];
            if (sRefusal == null && dtChildren.Rows.Count > 0)
            {
                dsInput.Merge(dtChildren);
                sRefusal = "The task has child tasks (CHILD_TASK_LIST): the progress is recorded on them.";
            }
            if (sRefusal == null && (Value(oEvent, "EVENT_DATE") == null || Value(oEvent, "PROGRESS") == null)) sRefusal = "The event's date and progress are not given.";
            if (sRefusal == null && Convert.ToDouble(oEvent["PROGRESS"], CultureInfo.InvariantCulture) is < 0 or > 100) sRefusal = "The progress must be from 0 to 100 percent.";
            if (sRefusal != null)
            {
                moTools.Refuse(sRefusal);
                return CEnumerator.ReturnCode.ValidationFailed;
            }
            moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;
            return CEnumerator.ReturnCode.Success;
        }

        /// <summary>Runs the checks of ManageTaskEventLog on one process's entry without saving it.</summary>
        public CEnumerator.ReturnCode ValidateManageTaskEventLog(DataSet dsInput)
        {
            try
            {
                return CheckTaskEventLog(dsInput, out _, out _);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Records one process's checked event as the next version of its task's log (the new
        /// EVENT_LOG_ID goes back into INPUT_EVENT_LOG_ADD) and sets the task's progress. The outcome
        /// is added to PROCESS_DETAILS.
        /// </summary>
        public CEnumerator.ReturnCode ManageTaskEventLog(DataSet dsInput)
        {
            CEnumerator.ReturnCode eReturnCode;
            try
            {
                eReturnCode = CheckTaskEventLog(dsInput, out DataRow oEvent, out object oTaskId);
                if (eReturnCode == CEnumerator.ReturnCode.Success)
                {
                    Dictionary<string, object> dicEvent = new Dictionary<string, object> { { "@TASK", oTaskId }, { "@DATE", Day(Date(oEvent["EVENT_DATE"])) },
                        { "@PROGRESS", Convert.ToDouble(oEvent["PROGRESS"], CultureInfo.InvariantCulture) }, { "@QUANTITY", Value(oEvent, "QUANTITY") },
                        { "@REMARKS", Value(oEvent, "REMARKS") }, { "@USER", moBaton.Session.UserId } };
                    object oEventLogId = moData.GetValue("INSERT INTO TASK_EVENT_LOG (TASK_ID, VERSION, EVENT_DATE, PROGRESS, QUANTITY, REMARKS, CREATED_BY, CREATED_ON) " +
                        "VALUES (@TASK, (SELECT COUNT(*) + 1 FROM TASK_EVENT_LOG WHERE TASK_ID = @TASK), @DATE, @PROGRESS, @QUANTITY, @REMARKS, @USER, datetime('now')) RETURNING EVENT_LOG_ID", dicEvent);
                    moData.Execute("UPDATE TASKS SET PROGRESS = @PROGRESS WHERE TASK_ID = @TASK", dicEvent);
                    if (!oEvent.Table.Columns.Contains("EVENT_LOG_ID")) oEvent.Table.Columns.Add("EVENT_LOG_ID", typeof(long));
                    oEvent["EVENT_LOG_ID"] = oEventLogId;
                }
            }
            catch (Exception ex)
            {
                eReturnCode = moTools.Refuse(ex.Message);
            }
            string sMessage = string.Empty;
            moTools.ManageMessage(moBaton.Messages.ProcessId, ref sMessage);
            if (!dsInput.Tables.Contains("PROCESS_DETAILS")) dsInput.Tables.Add(moTools.CreateTableProcessDetails());
            dsInput.Tables["PROCESS_DETAILS"].Rows.Add(moBaton.Messages.ProcessId, (int)eReturnCode, sMessage);
            return eReturnCode;
        }

        /// <summary>
        /// The entry (table EVENT_LOG) and the entries of its task whose VERSION is listed (table
        /// EVENT_LOG_VERSIONS; every entry of the task when the list is empty).
        /// </summary>
        public DataSet GetTaskEventLogDetails(int iEventLogId, List<int> lstVersions)
        {
            DataSet dsDetails = new DataSet();
            try
            {
                dsDetails = moData.GetDataSet("SELECT * FROM TASK_EVENT_LOG WHERE EVENT_LOG_ID = @ID; SELECT * FROM TASK_EVENT_LOG " +
                    "WHERE TASK_ID = (SELECT TASK_ID FROM TASK_EVENT_LOG WHERE EVENT_LOG_ID = @ID) AND (@ALL OR VERSION IN (SELECT value FROM json_each(@VERSIONS))) ORDER BY VERSION",
                    new Dictionary<string, object> { { "@ID", iEventLogId }, { "@ALL", lstVersions == null || lstVersions.Count == 0 },
                        { "@VERSIONS", "[" + string.Join(",", lstVersions ?? new List<int>()) + "]" } }, "EVENT_LOG", "EVENT_LOG_VERSIONS");
                if (dsDetails.Tables[0].Rows.Count == 0) moTools.Refuse("The event log entry " + iEventLogId + " does not exist.");
                else moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                moTools.Refuse(ex.Message);
            }
            return dsDetails;
        }
        #endregion

        #region Lists
        /// <summary>Tasks (table TASK_LIST) matching the request's filters on any of their columns.</summary>
        public DataResponse GetAdvancedTaskList(DataRequest oRequest)
        {
            return moTools.Read(TASK_LIST, "TASK_LIST", oRequest);
        }

        /// <summary>The uncompleted tasks that a smart scheduling moves (table SMART_SCHEDULE_TASK_LIST).</summary>
        public DataResponse GetSmartScheduledTaskList(DataRequest oRequest)
        {
            return moTools.Read(TASK_LIST + " WHERE T.PROGRESS < 100", "SMART_SCHEDULE_TASK_LIST", oRequest);
        }

        /// <summary>The daily progress report log (table DPR_REPORT_LOG): the task event log entries with the progress each added.</summary>
        public DataResponse GetDPRReportlog(DataRequest oRequest)
        {
            return moTools.Read("SELECT L.EVENT_LOG_ID, L.EVENT_DATE, L.TASK_ID, T.TASK_NAME, T.WBS_ID, W.PROJECT_ID, L.VERSION, L.PROGRESS, " +
                "L.PROGRESS - COALESCE(LAG(L.PROGRESS) OVER (PARTITION BY L.TASK_ID ORDER BY L.VERSION), 0) AS PROGRESS_OF_DAY, L.QUANTITY, L.REMARKS, L.CREATED_BY, " +
                "L.CREATED_ON FROM TASK_EVENT_LOG L JOIN TASKS T ON T.TASK_ID = L.TASK_ID JOIN WBS W ON W.WBS_ID = T.WBS_ID", "DPR_REPORT_LOG", oRequest);
        }

        /// <summary>The deliverables linked to schedule tasks (table SCHEDULE_DELIVERABLE_LINK_LIST).</summary>
        public DataResponse GetScheduleDeliverableLinkList(DataRequest oRequest)
        {
            return moTools.Read("SELECT D.DELIVERABLE_ID, D.DELIVERABLE_NAME, D.DUE_DATE, D.TASK_ID, T.TASK_NAME, T.WBS_ID, T.PLANNED_FINISH, T.PROGRESS " +
                "FROM TASK_DELIVERABLES D JOIN TASKS T ON T.TASK_ID = D.TASK_ID", "SCHEDULE_DELIVERABLE_LINK_LIST", oRequest);
        }
        #endregion

        #region Rules and locks
        /// <summary>
        /// Links the rule to the task, or unlinks it (OPERATION_ID Remove). Both must exist, the
        /// task's WBS must be unlocked, and a link is made, or removed, once.
        /// </summary>
        public CEnumerator.ReturnCode ManageTaskRuleLinking(TaskItem oTask)
        {
            try
            {
                Dictionary<string, object> dicLink = new Dictionary<string, object> { { "@TASK", oTask.TASK_ID }, { "@RULE", oTask.RULE_ID }, { "@USER", moBaton.Session.UserId } };
                bool bRemove = oTask.OPERATION_ID == (int)CEnumerator.Operation.Remove;
                bool bLinked = moData.GetValue("SELECT 1 FROM TASK_RULES WHERE TASK_ID = @TASK AND RULE_ID = @RULE", dicLink) != null;
                string sRefusal = Refusal("task", "T.TASK_ID", oTask.TASK_ID);
                if (sRefusal == null && moData.GetValue("SELECT 1 FROM RULES WHERE RULE_ID = @RULE", dicLink) == null) sRefusal = "The rule " + oTask.RULE_ID + " does not exist.";
                if (sRefusal == null && bLinked != bRemove) sRefusal = bLinked ? "The rule is already linked to the task." : "The rule is not linked to the task.";
                if (sRefusal != null) return moTools.Refuse(sRefusal);
                moData.Execute(bRemove ? "DELETE FROM TASK_RULES WHERE TASK_ID = @TASK AND RULE_ID = @RULE" :
                    "INSERT INTO TASK_RULES (TASK_ID, RULE_ID, LINKED_BY, LINKED_ON) VALUES (@TASK, @RULE, @USER, datetime('now'))", dicLink);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Locks the WBS (IS_LOCKED true) for iLockedBy, or for the signed-in user when that is 0, or
        /// unlocks it. A WBS is locked once, and only the user who holds the lock unlocks it.
        /// </summary>
        public CEnumerator.ReturnCode LockUnlockWBS(WBSItem oWbs, int iLockedBy)
        {
            try
            {
                DataRow oState = moData.GetDataSet("SELECT IS_LOCKED, LOCKED_BY FROM WBS WHERE WBS_ID = @WBS", new Dictionary<string, object> { { "@WBS", oWbs.WBS_ID } })
                    .Tables[0].Rows.Cast<DataRow>().FirstOrDefault();
                long? lUser = iLockedBy > 0 ? iLockedBy : moBaton.Session.UserId;
                if (oState == null) return moTools.Refuse("The WBS " + oWbs.WBS_ID + " does not exist.");
                if (oWbs.IS_LOCKED == null) return moTools.Refuse("Whether to lock or unlock the WBS is not given.");
                bool bLocked = Convert.ToInt64(oState["IS_LOCKED"]) == 1;
                if (oWbs.IS_LOCKED == bLocked) return moTools.Refuse(bLocked ? "The WBS is already locked." : "The WBS is not locked.");
                if (bLocked && !Equals(Value(oState, "LOCKED_BY"), lUser)) return moTools.Refuse("The WBS is locked by another user: only that user can unlock it.");
                moData.Execute("UPDATE WBS SET IS_LOCKED = @LOCKED, LOCKED_BY = @USER, LOCKED_ON = datetime('now') WHERE WBS_ID = @WBS",
                    new Dictionary<string, object> { { "@LOCKED", !bLocked }, { "@USER", bLocked ? null : lUser }, { "@WBS", oWbs.WBS_ID } });
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Scheduling
        /// <summary>
        /// Schedules tasks of the WBS as early as their dependencies allow from START_DATE on, each
        /// lasting its duration: the tasks listed in scheduleTaskList, or every uncompleted task when
        /// it is empty. Completed and unlisted tasks keep their dates. The dates are stored, and the
        /// scheduled tasks come back in scheduleTaskList, predecessors first.
        /// </summary>
        public SmartScheduleResponse SmartScheduleWBS(SmartScheduleRequest oRequest, ref List<ScheduleTaskDetails> scheduleTaskList)
        {
            SmartScheduleResponse oResponse = new SmartScheduleResponse();
            try
            {
                Dictionary<long, DataRow> dicTasks = Tasks(oRequest.WBS_ID);
                List<long?> lstChosen = scheduleTaskList?.Select(x => x.TASK_ID).ToList() ?? new List<long?>();
                string sRefusal = Refusal("WBS", "W.WBS_ID", oRequest.WBS_ID) ?? (oRequest.START_DATE == null ? "The start date of the schedule is not given." : null);
                if (sRefusal == null && lstChosen.Any(x => x == null || !dicTasks.ContainsKey(x.Value))) sRefusal = "A task to schedule is not a task of the WBS.";
                DateTime dtStart = oRequest.START_DATE?.Date ?? DateTime.MinValue;
                Dictionary<long, long> dicDuration = dicTasks.ToDictionary(x => x.Key, x => Convert.ToInt64(x.Value["DURATION"]));
                Dictionary<long, long> dicFixed = dicTasks.Where(x => Convert.ToDouble(x.Value["PROGRESS"]) >= 100 || lstChosen.Count > 0 && !lstChosen.Contains(x.Key))
                    .ToDictionary(x => x.Key, x => Value(x.Value, "PLANNED_START") == null ? 0 : (long)(Date(x.Value["PLANNED_START"]) - dtStart).TotalDays);
                List<long> lstOrder = null;
                Dictionary<long, long> dicStart = sRefusal == null ? EarlyStarts(oRequest.WBS_ID, dicDuration, dicFixed, out _, out lstOrder) : null;
                if (sRefusal != null || dicStart == null)
                {
                    oResponse.ProcessStatus = (int)moTools.Refuse(sRefusal ?? LOOP);
                    return oResponse;
                }
                scheduleTaskList = lstOrder.Where(x => !dicFixed.ContainsKey(x)).Select(x => new ScheduleTaskDetails { TASK_ID = x, TASK_NAME = Convert.ToString(dicTasks[x]["TASK_NAME"]),
                    DURATION = dicDuration[x], PLANNED_START = dtStart.AddDays(dicStart[x]), PLANNED_FINISH = dtStart.AddDays(dicStart[x] + dicDuration[x]) }).ToList();
                scheduleTaskList.ForEach(x => SetDates(x.TASK_ID, x.PLANNED_START.Value, x.PLANNED_FINISH.Value));
                oResponse.ProcessStatus = (int)CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                oResponse.ProcessStatus = (int)moTools.Refuse(ex.Message);
            }
            return oResponse;
        }

        /// <summary>
        /// Computes the critical path of the WBS from its tasks' durations and dependencies: each
        /// task's total float (TOTAL_FLOAT, in days, latest less earliest start) and IS_CRITICAL for
        /// the tasks without float.
        /// </summary>
        public CEnumerator.ReturnCode UpdateCriticalPath(RescheduleTaskDetails oRequest)
        {
            try
            {
                string sRefusal = Refusal("WBS", "W.WBS_ID", oRequest.WBS_ID);
                if (sRefusal != null) return moTools.Refuse(sRefusal);
                Dictionary<long, long> dicDuration = Tasks(oRequest.WBS_ID).ToDictionary(x => x.Key, x => Convert.ToInt64(x.Value["DURATION"]));
                Dictionary<long, long> dicStart = EarlyStarts(oRequest.WBS_ID, dicDuration, new Dictionary<long, long>(), out List<long[]> lstLinks, out List<long> lstOrder);
                if (dicStart == null) return moTools.Refuse(LOOP);
                long lEnd = lstOrder.Select(x => dicStart[x] + dicDuration[x]).Append(0).Max();
                Dictionary<long, long> dicLateStart = new Dictionary<long, long>();
                foreach (long lTask in Enumerable.Reverse(lstOrder))
                {
                    dicLateStart[lTask] = lstLinks.Where(l => l[1] == lTask).Select(l => dicLateStart[l[0]] - l[2]).Append(lEnd).Min() - dicDuration[lTask];
                    moData.Execute("UPDATE TASKS SET TOTAL_FLOAT = @FLOAT, IS_CRITICAL = (@FLOAT = 0) WHERE TASK_ID = @TASK",
                        new Dictionary<string, object> { { "@FLOAT", dicLateStart[lTask] - dicStart[lTask] }, { "@TASK", lTask } });
                }
                moBaton.Messages.Add(dicLateStart.Count(x => x.Value == dicStart[x.Key]) + " of " + lstOrder.Count + " tasks are on the critical path.");
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Moves the WBS's uncompleted tasks that are behind AS_ON_DATE: one not started that was to
        /// start before then starts on that date and keeps its duration; one started that was to
        /// finish before then finishes after the rest of its duration (by its progress) from that date.
        /// </summary>
        public CEnumerator.ReturnCode RescheduleUnCompletedTasks(RescheduleTaskDetails oRequest)
        {
            try
            {
                string sRefusal = Refusal("WBS", "W.WBS_ID", oRequest.WBS_ID) ?? (oRequest.AS_ON_DATE == null ? "The date to reschedule from is not given." : null);
                if (sRefusal != null) return moTools.Refuse(sRefusal);
                DateTime dtOn = oRequest.AS_ON_DATE.Value.Date;
                int iMoved = 0;
                foreach (DataRow oTask in Tasks(oRequest.WBS_ID).Values.Where(x => Convert.ToDouble(x["PROGRESS"]) < 100 && Value(x, "PLANNED_START") != null))
                {
                    double dProgress = Convert.ToDouble(oTask["PROGRESS"]);
                    long lDuration = Convert.ToInt64(oTask["DURATION"]);
                    DateTime dtStart = Date(oTask["PLANNED_START"]), dtFinish = Value(oTask, "PLANNED_FINISH") == null ? dtStart.AddDays(lDuration) : Date(oTask["PLANNED_FINISH"]);
                    if (dProgress == 0 && dtStart < dtOn) SetDates(oTask["TASK_ID"], dtOn, dtOn.AddDays(lDuration));
                    else if (dProgress > 0 && dtFinish < dtOn) SetDates(oTask["TASK_ID"], dtStart, dtOn.AddDays(Math.Ceiling(lDuration * (100 - dProgress) / 100)));
                    else continue;
                    iMoved++;
                }
                moBaton.Messages.Add(iMoved + " uncompleted tasks were moved to " + Day(dtOn) + ".");
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion
    }
}
