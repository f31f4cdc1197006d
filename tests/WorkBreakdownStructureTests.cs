/*
 * Exercises the work breakdown structure gateway against a seeded database. Each test starts from
 * the constructor's project, its one WBS, rule 7 and six tasks, then calls gateway methods and
 * checks both the returned status codes and the rows read back through the task list. The helpers
 * cover two calling styles: request objects answered with lists of named fields, and ref DataSets
 * with a separate errors array. The signed-in token is passed by ref, so a call may write back a
 * value that later calls then send.
 */
using System.Data;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.WorkBreakdownStructure;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class WorkBreakdownStructureTests : DatabaseTest
    {
        private readonly WorkBreakdownStructure gateway = new WorkBreakdownStructure();
        /// <summary>
        /// Passed by ref into the DataSet-style calls, so any value they write back is the one
        /// later calls send.
        /// </summary>
        private string token;
        /// <summary>
        /// Filled by the ref-style calls with their messages; tests read it with Single, so each
        /// failure is expected to report exactly one message.
        /// </summary>
        private string[] errors = null;

        // Tasks 1 -> (2, 3) -> 4 of 10, 5, 3 and 2 days; task 5 has the child task 6.
        public WorkBreakdownStructureTests()
        {
            // xUnit builds a new instance for each test, so every test starts from this seed. Task
            // 1's quantity of 200 feeds the planned quantity check, and tasks 5 and 6 have no
            // dates and no duration.
            token = SignIn();
            Sql("INSERT INTO PROJECTS VALUES (1, 'Plant', NULL); INSERT INTO WBS (WBS_ID, PROJECT_ID, WBS_NAME) VALUES (1, 1, 'Main'); INSERT INTO RULES VALUES (7, 'Quantity');" +
                "INSERT INTO TASKS (TASK_ID, WBS_ID, PARENT_TASK_ID, TASK_NAME, PLANNED_START, PLANNED_FINISH, DURATION, QUANTITY) VALUES " +
                "(1, 1, NULL, 'Dig', '2024-03-01', '2024-03-11', 10, 200), (2, 1, NULL, 'Pour', '2024-03-11', '2024-03-16', 5, NULL), (3, 1, NULL, 'Wall', '2024-03-11', '2024-03-14', 3, NULL)," +
                "(4, 1, NULL, 'Roof', '2024-03-16', '2024-03-18', 2, NULL), (5, 1, NULL, 'Fit', NULL, NULL, 0, NULL), (6, 1, 5, 'Wire', NULL, NULL, 0, NULL);" +
                "INSERT INTO TASK_DEPENDENCIES (TASK_ID, PREDECESSOR_ID) VALUES (2, 1), (3, 1), (4, 2), (4, 3)");
        }

        /// <summary>
        /// Builds a request that carries the token and one property filter, such as WBS_ID 1 or
        /// VERSION 2.
        /// </summary>
        private DataRequest Filter(string property, object value) =>
            new DataRequest { Token = token, objectProperties = { new ObjectProperty { PROPERTY = property, PROPERTY_VALUE = value } } };

        /// <summary>
        /// Reads every task of WBS 1 again as rows of named fields. Tests index it as tasks 1 to 4
        /// first, so they rely on rows coming back in task id order.
        /// </summary>
        private List<List<BaseDataType>> Tasks() => gateway.GetAdvancedTaskList(Filter("WBS_ID", 1)).DataList["TASK_LIST"];

        /// <summary>
        /// Single throws when a row lacks the field or holds it twice, so the test fails instead of
        /// going on with a default.
        /// </summary>
        private static object Cell(List<BaseDataType> row, string field) => row.Single(x => x.FieldName == field).Value;

        /// <summary>
        /// Builds event log input with one process per event. Process i+1 pairs a task in
        /// INPUT_MAIN with an event dated one day after the previous one and remarked "day i", so
        /// the first event is "day 0".
        /// </summary>
        private DataSet EventLog(params (long task, object progress)[] events)
        {
            DataSet input = null;
            // input starts null, and this call must fill it with the INPUT_MAIN and
            // INPUT_EVENT_LOG_ADD tables, or the row adds below throw.
            gateway.GetSchemaManageTaskEventLog(ref token, ref input, ref errors);
            for (int i = 0; i < events.Length; i++)
            {
                input.Tables["INPUT_MAIN"].Rows.Add(i + 1, events[i].task);
                input.Tables["INPUT_EVENT_LOG_ADD"].Rows.Add(i + 1, new DateTime(2024, 3, 4 + i), events[i].progress, null, "day " + i);
            }
            return input;
        }

        [Fact]
        public void PlannedProgressIsTheShareOfThePlannedDaysPassed()
        {
            DataSet progress = null;
            // Task 1 runs ten days and the as-on date is five days after its start, so 5 / 10
            // gives 50 percent. Fifty percent of its quantity of 200 gives 100.
            Assert.Equal(1, gateway.GetPlannedProgressAsOn(ref token, 1, new DateTime(2024, 3, 6), ref progress, ref errors));
            Assert.Equal(50.0, progress.Tables["PLANNED_PROGRESS"].Rows[0]["PLANNED_PERCENT"]);
            Assert.Equal(100.0, progress.Tables["PLANNED_PROGRESS"].Rows[0]["PLANNED_QUANTITY"]);
            // Task 9 was never seeded, so the call returns -1 and reports the reason through
            // errors rather than throwing.
            Assert.Equal(-1, gateway.GetPlannedProgressAsOn(ref token, 9, DateTime.Today, ref progress, ref errors));
            Assert.Contains("task 9 does not exist", errors.Single());
        }

        [Fact]
        public void EventLogIsCheckedRecordedPerProcessAndReadBack()
        {
            // Task 5 has the child task 6, so its event is refused while task 1's event passes.
            DataSet input = EventLog((1, 40.0), (5, 10.0));
            // Validation returns -2 when any process fails. It marks each INPUT_MAIN row with its
            // own status, lists the blocking child in CHILD_TASK_LIST and writes nothing to
            // TASK_EVENT_LOG.
            Assert.Equal(-2, gateway.ValidateManageTaskEventLog(ref token, ref input, ref errors));
            Assert.Equal(new object[] { "1", "-2" }, input.Tables["INPUT_MAIN"].Rows.Cast<DataRow>().Select(x => x["_PROCESS_STATUS_"]));
            Assert.Equal(6L, input.Tables["CHILD_TASK_LIST"].Rows[0]["TASK_ID"]);
            Assert.Empty(Query("SELECT * FROM TASK_EVENT_LOG").Rows);

            // 150 is outside 0 to 100, so only process 1 fails. The call still returns 1: the
            // saved row gets its EVENT_LOG_ID and the refused row stays DBNull.
            input = EventLog((2, 150.0), (1, 40.0));
            Assert.Equal(1, gateway.ManageTaskEventLog(ref token, ref input, ref errors));
            Assert.Contains("from 0 to 100", (string)input.Tables["INPUT_MAIN"].Rows[0]["_NUCLEUS_ERROR_MESSAGE_"]);
            Assert.Equal(DBNull.Value, input.Tables["INPUT_EVENT_LOG_ADD"].Rows[0]["EVENT_LOG_ID"]);
            int id = Convert.ToInt32(input.Tables["INPUT_EVENT_LOG_ADD"].Rows[1]["EVENT_LOG_ID"]);
            Assert.Equal(2, input.Tables["PROCESS_DETAILS"].Rows.Count);
            // A second event for task 1 adds version 2 to the same log entry rather than a new
            // entry, and the entry keeps its first remarks, "day 1".
            input = EventLog((1, 70.0));
            gateway.ManageTaskEventLog(ref token, ref input, ref errors);

            DataSet details = null;
            Assert.Equal(1, gateway.GetTaskEventLogDetails(ref token, id, new List<int> { 2 }, ref details, ref errors));
            Assert.Equal("day 1", details.Tables["EVENT_LOG"].Rows[0]["REMARKS"]);
            Assert.Equal(70.0, details.Tables["EVENT_LOG_VERSIONS"].Rows.Cast<DataRow>().Single()["PROGRESS"]);
            // An event log id that does not exist returns -1; a null version list is accepted
            // here.
            Assert.Equal(-1, gateway.GetTaskEventLogDetails(ref token, id + 9, null, ref details, ref errors));
            // The day's progress in the DPR log is the rise between versions, 70 - 40 = 30, while
            // the task itself now shows the latest value, 70.
            Assert.Equal(30.0, Cell(gateway.GetDPRReportlog(Filter("VERSION", 2)).DataList["DPR_REPORT_LOG"].Single(), "PROGRESS_OF_DAY"));
            Assert.Equal(70.0, Cell(Tasks()[0], "PROGRESS"));

            // A DataSet without the expected tables fails validation as a whole, so the call
            // returns 0 with one general message.
            input = new DataSet();
            Assert.Equal(0, gateway.ManageTaskEventLog(ref token, ref input, ref errors));
            Assert.Equal("The input failed validation.", errors.Single());
        }

        [Fact]
        public void RulesLinkOnceAndALockedWbsRefusesChanges()
        {
            // The same request is reused later with operation 3, which removes the link, as the
            // final "not linked" message shows.
            TaskRequest link = new TaskRequest { Token = token, tasks = new() { new TaskItem { PROCESS_ID = 1, TASK_ID = 1, RULE_ID = 7 } } };
            Assert.Equal(1, Status(gateway.ManageTaskRuleLinking(link).ProcessDetails));
            Assert.Equal("7", Cell(Tasks()[0], "RULES"));
            // Linking the same rule to the same task twice is refused for that process.
            Assert.Contains("already linked", gateway.ManageTaskRuleLinking(link).ProcessDetails[0].Messages.Single());

            WBSRequest lockWbs = new WBSRequest { Token = token, wbs = new() { new WBSItem { PROCESS_ID = 1, WBS_ID = 1, IS_LOCKED = true } } };
            Assert.Equal(1, Status(gateway.LockUnlockWBS(lockWbs).ProcessDetails));
            // The lock shows as 1 on the task rows of the WBS.
            Assert.Equal(1L, Cell(Tasks()[0], "IS_LOCKED"));
            Assert.Contains("already locked", gateway.LockUnlockWBS(lockWbs).ProcessDetails[0].Messages.Single());
            // While the WBS is locked, removing the link is refused and rescheduling the WBS
            // returns -1.
            link.tasks[0].OPERATION_ID = 3;
            Assert.Contains("locked", gateway.ManageTaskRuleLinking(link).ProcessDetails[0].Messages.Single());
            Assert.Equal(-1, Status(gateway.RescheduleUnCompletedTasks(new RescheduleTaskDetails { Token = token, WBS_ID = 1, AS_ON_DATE = DateTime.Today }).ProcessDetails));

            // Setting LOCKED_BY to another user id makes the unlock fail. Setting it back to 1
            // lets the same request succeed.
            Sql("UPDATE WBS SET LOCKED_BY = 2");
            lockWbs.wbs[0].IS_LOCKED = false;
            Assert.Contains("another user", gateway.LockUnlockWBS(lockWbs).ProcessDetails[0].Messages.Single());
            Sql("UPDATE WBS SET LOCKED_BY = 1");
            Assert.Equal(1, Status(gateway.LockUnlockWBS(lockWbs).ProcessDetails));
            // With the lock lifted, operation 3 removes the link, so repeating it finds nothing to
            // remove.
            Assert.Equal(1, Status(gateway.ManageTaskRuleLinking(link).ProcessDetails));
            Assert.Contains("not linked", gateway.ManageTaskRuleLinking(link).ProcessDetails[0].Messages.Single());
        }

        [Fact]
        public void SmartScheduleFollowsDependenciesAndRefusesLoops()
        {
            // Task 3 is complete, so the smart schedule list holds the other five tasks and the
            // schedule leaves task 3's dates alone.
            Sql("UPDATE TASKS SET PROGRESS = 100 WHERE TASK_ID = 3");
            Assert.Equal(5, gateway.GetSmartScheduledTaskList(Filter("WBS_ID", 1)).DataList["SMART_SCHEDULE_TASK_LIST"].Count);
            List<ScheduleTaskDetails> tasks = null;
            SmartScheduleResponse response = gateway.SmartScheduleWBS(new SmartScheduleRequest { Token = token, WBS_ID = 1, START_DATE = new DateTime(2024, 4, 1) }, ref tasks);
            Assert.Equal(1, response.ProcessStatus);
            // The order follows dependencies: task 1 first, then the independent task 5 with its
            // child 6, then task 2 and its successor 4.
            Assert.Equal(new long?[] { 1, 5, 6, 2, 4 }, tasks.Select(x => x.TASK_ID));
            // Task 1 starts on the given date, task 2 ten days later when task 1 ends, and task 4
            // five days after that. Task 3 keeps its old start.
            Assert.Equal(new object[] { "2024-04-01", "2024-04-11", "2024-03-11", "2024-04-16" },
                Tasks().Where(x => (long)Cell(x, "TASK_ID") <= 4).Select(x => Cell(x, "PLANNED_START")));

            // Making task 1 depend on task 4 closes the loop 1 -> 2 -> 4 -> 1, which the schedule
            // refuses with a message.
            Sql("INSERT INTO TASK_DEPENDENCIES (TASK_ID, PREDECESSOR_ID) VALUES (1, 4)");
            tasks = new List<ScheduleTaskDetails> { new ScheduleTaskDetails { TASK_ID = 2 } };
            Assert.Contains("loop", gateway.SmartScheduleWBS(new SmartScheduleRequest { Token = token, WBS_ID = 1, START_DATE = DateTime.Today }, ref tasks).ProcessDetails[0].Messages.Single());
        }

        [Fact]
        public void CriticalPathMarksTasksWithoutFloat()
        {
            // The longest chain is 1 -> 2 -> 4, at 10 + 5 + 2 = 17 days. Task 3 takes 3 of the 5
            // days that run beside task 2, so its float is 2 and the other three tasks have 0.
            Assert.Equal(1, Status(gateway.UpdateCriticalPath(new RescheduleTaskDetails { Token = token, WBS_ID = 1 }).ProcessDetails));
            Assert.Equal(new object[] { 0L, 0L, 2L, 0L }, Tasks().Take(4).Select(x => Cell(x, "TOTAL_FLOAT")));
            // WBS 9 does not exist, so the call returns -1.
            Assert.Equal(-1, Status(gateway.UpdateCriticalPath(new RescheduleTaskDetails { Token = token, WBS_ID = 9 }).ProcessDetails));
        }

        [Fact]
        public void RescheduleMovesTasksBehindTheDate()
        {
            // Task 1 is half done as of the as-on date. Its start stays and its finish moves to
            // five days after that date, the unfinished half of its ten days. Task 2 has not
            // started, so it moves to start on that date and keeps its five days.
            Sql("UPDATE TASKS SET PROGRESS = 50 WHERE TASK_ID = 1");
            Assert.Equal(1, Status(gateway.RescheduleUnCompletedTasks(new RescheduleTaskDetails { Token = token, WBS_ID = 1, AS_ON_DATE = new DateTime(2024, 3, 12) }).ProcessDetails));
            Assert.Equal(new object[] { "2024-03-01", "2024-03-17", "2024-03-12", "2024-03-17" }, Tasks().Take(2).SelectMany(x => new[] { Cell(x, "PLANNED_START"), Cell(x, "PLANNED_FINISH") }));
        }

        [Fact]
        public void DeliverablesAreListedWithTheirTasks()
        {
            // The deliverable is linked to task 2, so the list reports that task's name.
            Sql("INSERT INTO TASK_DELIVERABLES (TASK_ID, DELIVERABLE_NAME) VALUES (2, 'Pour report')");
            Assert.Equal("Pour", Field(gateway.GetScheduleDeliverableLinkList(Filter("WBS_ID", 1)), "SCHEDULE_DELIVERABLE_LINK_LIST", "TASK_NAME"));
        }
    }
}
