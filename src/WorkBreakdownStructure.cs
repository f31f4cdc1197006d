/*
 * Exposes work breakdown structure operations by wrapping each call into CWorkBreakdownStructure
 * in the same envelope. That envelope is a fresh CBaton, a diagnosis switch, a login check through
 * CAccessControl.ManageLogin, the business call, and a finally block. The finally block switches
 * diagnosis off, runs CUtility.ManageScheduledProcess(false) and collects results through
 * CTools.ExitHandler. The older methods take a ref token, a DataSet and an error array and return
 * an int code; the newer ones take a request object and return a response carrying the token, data
 * and ProcessDetails. Every helper of a call receives the one CBaton by ref, so that baton is the
 * state they share. An expired login empties the token handed back, while any other login failure
 * leaves it as sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Claims;
using System.IO;

using Wrench_BizLogic;
using Wrench_DataContract.Registration;
using Wrench_DataContract.Utilities;
using Wrench_MessageBank;
using Wrench_Shared;
using Wrench_Utilities;
using Wrench_DataContract.WorkBreakdownStructure;

namespace Wrench_Gateway
{
    /// <summary>
    /// Holds no state between calls apart from oBaton, and each public method replaces that at its
    /// start, so every method runs as a self-contained request.
    /// </summary>
    public class WorkBreakdownStructure
    {
        /// <summary>
        /// Message and status carrier for the current call. Each method overwrites it with a new
        /// CBaton, then passes it by ref to CAccessControl, CDiagnostics, CWorkBreakdownStructure,
        /// CTools and CUtility. Messages added by any of them, including caught exception messages,
        /// land in the one baton that ExitHandler reads in the finally block.
        /// </summary>
        private CBaton oBaton;

        /// <summary>
        /// Nothing is set up here; each method creates oBaton itself instead of the instance doing
        /// it once.
        /// </summary>
        public WorkBreakdownStructure()
        {

        }

        #region --GetPlannedProgressAsOn--
        /// <summary>
        /// Fills oDsProgress with the planned progress of task iTaskId as of dAsOnDate. Returns 1
        /// when the business call reports Success and -1 for any other business result. Returns
        /// (int)Failed when login fails or an exception is thrown before the result is set. rsError
        /// is filled in the finally block, so it carries ExitHandler's messages even after the
        /// early login return.
        /// </summary>
        public int GetPlannedProgressAsOn(ref string sToken, int iTaskId,DateTime dAsOnDate, ref DataSet oDsProgress, ref string[] rsError)
        {
            oBaton = new CBaton();
            // bExpired goes to ManageLogin by ref and is read only when the login check fails.
            CAccessControl oAccessControl = new CAccessControl(ref oBaton); bool bExpired = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            // Both codes start as Failed, so any path that never reaches the business call reports
            // failure.
            var oCWBS = new CWorkBreakdownStructure(ref oBaton); int iEvalReturn = (int)Enumerators.ReturnCode.Failed, iRetVal = (int)Enumerators.ReturnCode.Failed;

            try
            {
                //Dummy Call for Diagnosis
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON); iRetVal = (int)Enumerators.ReturnCode.Failed;
                // Login is checked against all modules and sub-modules. Returning from inside the
                // try still runs the finally block, so diagnosis is switched off and rsError is
                // filled before the caller gets the code.
                if ((int)oAccessControl.ManageLogin(sToken, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.ALL, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    // Only an expired session empties the ref token; any other login failure
                    // returns the token unchanged.
                    if (bExpired) sToken = string.Empty;
                    return iRetVal;
                }
                //Call the function in Biz Logic
                iEvalReturn = (int)oCWBS.GetPlannedProgressAsOn(iTaskId,dAsOnDate, ref oDsProgress);
                // Maps the business enum onto this method's literal 1 / -1 convention. A
                // ValidationFailed result, for example, becomes -1 just like Failed.
                if (iEvalReturn == (int)Enumerators.ReturnCode.Success) iRetVal = 1; else iRetVal = -1;

            }
            catch (Exception oEx)
            {
                // The exception is not rethrown. Its message joins the baton messages and iRetVal
                // keeps what it held, so the caller learns of the failure only through the code
                // and rsError.
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                // ExitHandler runs last, after diagnosis is switched off and
                // ManageScheduledProcess has run. It fills a new list that becomes rsError.
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools = new CTools(ref oBaton); List<String> rsMessages = new List<String>();
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref rsMessages, false);
                // Only the rsError assignment has an effect outside the method; the rest just
                // drops local references.
                oCWBS = null; oAccessControl = null; rsError = rsMessages.ToArray(); oCDiagnostics = null; rsMessages = null;
            }
            return iRetVal;
        }
        #endregion
        #region --GetSchemaManageTaskEventLog--
        /// <summary>
        /// Puts into roDsSchema the DataSet that the business GetSchemaManageTaskEventLog returns.
        /// No business status is checked, so the code is 1 whenever that call returns without an
        /// exception, and (int)Failed on login failure or exception.
        /// </summary>
        public int GetSchemaManageTaskEventLog(ref string sToken, ref DataSet roDsSchema, ref string[] rsError)
        {
            oBaton = new CBaton();
            CAccessControl oAccessControl = new CAccessControl(ref oBaton); bool bExpired = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            var oCWBS = new CWorkBreakdownStructure(ref oBaton); int iRetVal = (int)Enumerators.ReturnCode.Failed;

            try
            {
                //Dummy Call for Diagnosis
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON); iRetVal = (int)Enumerators.ReturnCode.Failed;
                if ((int)oAccessControl.ManageLogin(sToken, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.ALL, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    if (bExpired) sToken = string.Empty;
                    return iRetVal;
                }
                roDsSchema = oCWBS.GetSchemaManageTaskEventLog();
                // Here 1 means only that no exception was thrown, whatever DataSet came back.
                iRetVal = 1;
            }
            catch (Exception oEx)
            {
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools = new CTools(ref oBaton); List<String> rsMessages = new List<String>();
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref rsMessages, false);
                oCWBS = null; oAccessControl = null; rsError = rsMessages.ToArray(); oCDiagnostics = null; rsMessages = null;
            }
            return iRetVal;
        }
        #endregion
        #region --ManageTaskEventLog--
        /// <summary>
        /// Runs the business ManageTaskEventLog once per INPUT_MAIN row of roDsInput. roDsInput
        /// must hold an INPUT_MAIN table with at least one row and a PROCESS_ID column. Each row's
        /// process data is cut out, handed to the business layer, then written back into roDsInput
        /// with its status and message. A row's Success or ValidationFailed overwrites iRetVal and
        /// any other result leaves it alone. So ValidationFailed then Success reports Success, and
        /// rows that only fail leave the initial Failed.
        /// </summary>
        public int ManageTaskEventLog(ref string sToken, ref DataSet roDsInput, ref string[] rsError)
        {
            oBaton = new CBaton();
            CAccessControl oAccessControl = new CAccessControl(ref oBaton); bool bExpired = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            // oCTools is assigned only after the input passes validation. The finally block builds
            // its own CTools, so it does not depend on this one.
            var oCWBS = new CWorkBreakdownStructure(ref oBaton); CTools oCTools;
            Enumerators.ReturnCode eReturnCode = Enumerators.ReturnCode.Failed;
            List<string> rsMessages = new List<string>(); DataSet oProcessInputData;
            string sMessage = string.Empty; int iRetVal = (int)Enumerators.ReturnCode.Failed;
            // iProcessId is reused for every row. A PROCESS_ID that does not parse as int sets it
            // to 0, since int.TryParse writes 0 on failure.
            int iRowCount = 0, iProcessId = 0;
            try
            {
                //Dummy Call for Diagnosis
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON); iRetVal = (int)Enumerators.ReturnCode.Failed;

                // Same login check as the other DataSet methods; the early return still passes
                // through the finally block.
                if ((int)oAccessControl.ManageLogin(sToken, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.ALL, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    if (bExpired) sToken = string.Empty;
                    return iRetVal;
                }


                // The checks short-circuit left to right, so each table lookup runs only after the
                // earlier checks pass. A null DataSet, a missing INPUT_MAIN, an empty INPUT_MAIN
                // or a missing PROCESS_ID column all land here.
                if (roDsInput == null || !(roDsInput.Tables.Contains("INPUT_MAIN")) || roDsInput.Tables["INPUT_MAIN"].Rows.Count <= 0 || !(roDsInput.Tables["INPUT_MAIN"].Columns.Contains("PROCESS_ID")))
                {
                    // Records a ValidationFailed message for the work breakdown structure module
                    // in the baton, which ExitHandler later returns through rsError.
                    oBaton.Messages.Add(CMsgManager.GetMessage(Enumerators.Modules.WORK_BREAKDOWN_STRUCTURE, (int)Enumerators.ReturnCode.ValidationFailed, null, 1));
                    // Bad input returns the literal 0 rather than an enum value.
                    iRetVal = 0; return iRetVal;
                }

                oCTools = new CTools(ref oBaton);
                iRowCount = roDsInput.Tables["INPUT_MAIN"].Rows.Count;
                // PROCESS_DETAILS is added to the caller's DataSet before the loop, in the layout
                // CreateTableProcessDetails builds. Every row's merge at the end of the loop
                // therefore has a target table.
                if (!roDsInput.Tables.Contains("PROCESS_DETAILS"))
                {
                    DataTable dtOutputProcessDetails = oCTools.CreateTableProcessDetails();
                    roDsInput.Tables.Add(dtOutputProcessDetails);
                }

                // iRowCount is read once, so rows that the merges below add to INPUT_MAIN are
                // never visited by this loop.
                for (int i = 0; i < iRowCount; i++)
                {
                    int.TryParse(roDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_ID"].ToString(), out iProcessId);
                    // The business call works on this per-process DataSet, not on roDsInput. The
                    // code below writes to Rows[0] of its INPUT_MAIN, so it needs at least one row
                    // there.
                    oProcessInputData = oCTools.GetSingleProcessInputData<DataSet>(iProcessId, roDsInput, true);
                    eReturnCode = oCWBS.ManageTaskEventLog(oProcessInputData);

                    // Only Success and ValidationFailed change the overall code; a Failed row
                    // keeps the value from earlier rows.
                    if (eReturnCode == Enumerators.ReturnCode.Success)
                        iRetVal = (int)Enumerators.ReturnCode.Success;
                    if (eReturnCode == Enumerators.ReturnCode.ValidationFailed)
                        iRetVal = (int)Enumerators.ReturnCode.ValidationFailed;

                    // sMessage is reset before ManageMessage fills it for this process id. A row
                    // that gets no message therefore cannot carry the previous row's text.
                    sMessage = string.Empty;
                    oCTools.ManageMessage(iProcessId, ref sMessage);

                    //Adding Process Status Column to Process Input
                    if (!(oProcessInputData.Tables["INPUT_MAIN"].Columns.Contains("_PROCESS_STATUS_")))
                    {
                        // The column is declared as string, so the int status assigned below is
                        // stored as its text form.
                        oProcessInputData.Tables["INPUT_MAIN"].Columns.Add("_PROCESS_STATUS_", typeof(string));
                    }
                    // Only Rows[0] of the per-process INPUT_MAIN is stamped; other rows in that
                    // table keep DBNull in this column.
                    oProcessInputData.Tables["INPUT_MAIN"].Rows[0]["_PROCESS_STATUS_"] = (int)eReturnCode;

                    //Adding Nucleus Error Message Column To Process Input
                    if (!(oProcessInputData.Tables["INPUT_MAIN"].Columns.Contains("_NUCLEUS_ERROR_MESSAGE_")))
                    {
                        oProcessInputData.Tables["INPUT_MAIN"].Columns.Add("_NUCLEUS_ERROR_MESSAGE_", typeof(string));
                    }
                    // Stores the message ManageMessage produced for this process next to its
                    // status, as an empty string when there was none.
                    oProcessInputData.Tables["INPUT_MAIN"].Rows[0]["_NUCLEUS_ERROR_MESSAGE_"] = sMessage;

                    // DataTable.Merge folds the stamped rows and the two new columns back into the
                    // caller's INPUT_MAIN. Whether rows are matched or appended depends on the
                    // table's primary key.
                    roDsInput.Tables["INPUT_MAIN"].Merge(oProcessInputData.Tables["INPUT_MAIN"]);

                    // An EVENT_LOG_ID generated by the business logic is copied back into the
                    // caller's INPUT_EVENT_LOG_ADD row of this process. The column is added as int if
                    // the caller did not supply it.
                    if (roDsInput.Tables.Contains("INPUT_EVENT_LOG_ADD"))
                    {
                        if (roDsInput.Tables["INPUT_EVENT_LOG_ADD"].Rows.Count > 0)
                        {
                            // The generated id is read from Rows[0] of the per-process
                            // INPUT_EVENT_LOG_ADD. This step therefore expects that table to
                            // exist, with a row, whenever the caller sent event log rows.
                            if (oProcessInputData.Tables["INPUT_EVENT_LOG_ADD"].Columns.Contains("EVENT_LOG_ID"))
                            {
                                if (!roDsInput.Tables["INPUT_EVENT_LOG_ADD"].Columns.Contains("EVENT_LOG_ID"))
                                {
                                    roDsInput.Tables["INPUT_EVENT_LOG_ADD"].Columns.Add("EVENT_LOG_ID", typeof(int));
                                }
                                // The filter expression compares PROCESS_ID, so every caller row
                                // of this process gets the same id. A process id that failed to
                                // parse filters on PROCESS_ID = 0.
                                foreach (DataRow oRow in roDsInput.Tables["INPUT_EVENT_LOG_ADD"].Select("PROCESS_ID = " + iProcessId)) oRow["EVENT_LOG_ID"] = oProcessInputData.Tables["INPUT_EVENT_LOG_ADD"].Rows[0]["EVENT_LOG_ID"];
                            }

                        }
                    }

                    if (roDsInput.Tables.Contains("PROCESS_DETAILS"))
                    {
                        // Merges the per-process PROCESS_DETAILS into the table prepared before
                        // the loop, collecting the details of all processed rows in one table.
                        roDsInput.Tables["PROCESS_DETAILS"].Merge(oProcessInputData.Tables["PROCESS_DETAILS"]);
                    }
                }
            }
            catch (Exception oEx)
            {
                // An exception stops the remaining rows. Rows already merged stay in roDsInput,
                // and iRetVal keeps the value set by the rows handled so far.
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                // The names oCTools1 and rsMessages1 are needed because oCTools and rsMessages are
                // already declared in this method's scope.
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools1 = new CTools(ref oBaton); List<String> rsMessages1 = new List<String>();
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                // rsError is filled here, in finally, so it reflects the messages of all rows
                // handled, whichever path left the try.
                oCTools1.ExitHandler(null, ref rsMessages1, false); rsError = rsMessages1.ToArray();
                oAccessControl = null; oCWBS = null; oCDiagnostics = null; rsMessages1 = null; oCTools1 = null;
            }
            return iRetVal;
        }
        #endregion
        #region --ValidateManageTaskEventLog--
        /// <summary>
        /// To Validate Manage Task Event Log
        /// </summary>
        /// <param name="sToken"></param>
        /// <param name="roDsInput"></param>
        /// <param name="rsError"></param>
        /// <returns></returns>
        public int ValidateManageTaskEventLog(ref string sToken, ref DataSet roDsInput, ref string[] rsError)
        {
            // Same per-row loop and return code rule as ManageTaskEventLog, but each process goes
            // to the business validation instead of the save. No PROCESS_DETAILS table is prepared
            // or merged here. The CHILD_TASK_LIST each process returns is gathered into roDsInput
            // instead.
            oBaton = new CBaton();
            CAccessControl oAccessControl = new CAccessControl(ref oBaton); bool bExpired = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            var oCWBS = new CWorkBreakdownStructure(ref oBaton); CTools oCTools;
            Enumerators.ReturnCode eReturnCode = Enumerators.ReturnCode.Failed;
            List<string> rsMessages = new List<string>(); DataSet oProcessInputData;
            string sMessage = string.Empty; int iRetVal = (int)Enumerators.ReturnCode.Failed;
            int iRowCount = 0, iProcessId = 0;
            try
            {
                //Dummy Call for Diagnosis
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON); iRetVal = (int)Enumerators.ReturnCode.Failed;

                if ((int)oAccessControl.ManageLogin(sToken, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.ALL, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    if (bExpired) sToken = string.Empty;
                    return iRetVal;
                }


                // Same input guard as ManageTaskEventLog: the caller must supply INPUT_MAIN with
                // rows and a PROCESS_ID column.
                if (roDsInput == null || !(roDsInput.Tables.Contains("INPUT_MAIN")) || roDsInput.Tables["INPUT_MAIN"].Rows.Count <= 0 || !(roDsInput.Tables["INPUT_MAIN"].Columns.Contains("PROCESS_ID")))
                {
                    oBaton.Messages.Add(CMsgManager.GetMessage(Enumerators.Modules.WORK_BREAKDOWN_STRUCTURE, (int)Enumerators.ReturnCode.ValidationFailed, null, 1));
                    iRetVal = 0; return iRetVal;
                }

                oCTools = new CTools(ref oBaton);
                iRowCount = roDsInput.Tables["INPUT_MAIN"].Rows.Count;

                // As in ManageTaskEventLog, the row count is fixed before the loop, so rows added
                // by the merges are not revisited.
                for (int i = 0; i < iRowCount; i++)
                {
                    int.TryParse(roDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_ID"].ToString(), out iProcessId);
                    oProcessInputData = oCTools.GetSingleProcessInputData<DataSet>(iProcessId, roDsInput, true);
                    // The validation result is stored per row below, so a caller can see which
                    // processes failed before saving.
                    eReturnCode = oCWBS.ValidateManageTaskEventLog(oProcessInputData);

                    if (eReturnCode == Enumerators.ReturnCode.Success)
                        iRetVal = (int)Enumerators.ReturnCode.Success;
                    if (eReturnCode == Enumerators.ReturnCode.ValidationFailed)
                        iRetVal = (int)Enumerators.ReturnCode.ValidationFailed;

                    sMessage = string.Empty;
                    oCTools.ManageMessage(iProcessId, ref sMessage);

                    //Adding Process Status Column to Process Input
                    if (!(oProcessInputData.Tables["INPUT_MAIN"].Columns.Contains("_PROCESS_STATUS_")))
                    {
                        oProcessInputData.Tables["INPUT_MAIN"].Columns.Add("_PROCESS_STATUS_", typeof(string));
                    }
                    // Status is written as text into the string column, on Rows[0] only.
                    oProcessInputData.Tables["INPUT_MAIN"].Rows[0]["_PROCESS_STATUS_"] = (int)eReturnCode;

                    //Adding Nucleus Error Message Column To Process Input
                    if (!(oProcessInputData.Tables["INPUT_MAIN"].Columns.Contains("_NUCLEUS_ERROR_MESSAGE_")))
                    {
                        oProcessInputData.Tables["INPUT_MAIN"].Columns.Add("_NUCLEUS_ERROR_MESSAGE_", typeof(string));
                    }
                    oProcessInputData.Tables["INPUT_MAIN"].Rows[0]["_NUCLEUS_ERROR_MESSAGE_"] = sMessage;

                    // Brings the stamped status and message back into the caller's INPUT_MAIN.
                    roDsInput.Tables["INPUT_MAIN"].Merge(oProcessInputData.Tables["INPUT_MAIN"]);

                    // When missing, an empty CHILD_TASK_LIST with no columns is added on the first
                    // row. The output then always contains that table, even if no process returns
                    // child tasks.
                    if (!(roDsInput.Tables.Contains("CHILD_TASK_LIST")))
                    {
                        roDsInput.Tables.Add("CHILD_TASK_LIST");

                    }
                    if ((oProcessInputData.Tables.Contains("CHILD_TASK_LIST")))
                    {
                        // DataTable.Merge adds missing columns by default, so the first child list
                        // merged in gives the empty table its schema, and later lists add their
                        // rows.
                        roDsInput.Tables["CHILD_TASK_LIST"].Merge(oProcessInputData.Tables["CHILD_TASK_LIST"]);

                    }

                }

            }
            catch (Exception oEx)
            {
                // Rows validated before an exception keep their merged status and child tasks in
                // roDsInput.
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools1 = new CTools(ref oBaton); List<String> rsMessages1 = new List<String>();
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                // ExitHandler's messages become rsError on every exit path, including bad input
                // and login failure.
                oCTools1.ExitHandler(null, ref rsMessages1, false); rsError = rsMessages1.ToArray();
                oAccessControl = null; oCWBS = null; oCDiagnostics = null; rsMessages1 = null; oCTools1 = null;
            }
            return iRetVal;
        }
        #endregion
        #region --GetTaskEventLogDetails--

        /// <summary>
        /// Loads the details of event log iEventLogId for the versions in iVersionList into
        /// oDsTaskEventLogDetails. Unlike GetPlannedProgressAsOn, the code is not taken from a
        /// return value. It comes from the baton's ProcessStatus after the call: 1 when it equals
        /// Success, otherwise -1.
        /// </summary>
        public int GetTaskEventLogDetails(ref string sToken, int iEventLogId, List<int> iVersionList, ref DataSet oDsTaskEventLogDetails, ref string[] rsError)
        {
            oBaton = new CBaton();
            CAccessControl oAccessControl = new CAccessControl(ref oBaton); bool bExpired = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            var oCWBS = new CWorkBreakdownStructure(ref oBaton); int iEvalReturn = (int)Enumerators.ReturnCode.Failed, iRetVal = (int)Enumerators.ReturnCode.Failed;

            try
            {
                //Dummy Call for Diagnosis
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON); iRetVal = (int)Enumerators.ReturnCode.Failed;
                if ((int)oAccessControl.ManageLogin(sToken, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.ALL, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    if (bExpired) sToken = string.Empty;
                    return iRetVal;
                }
                //Call the function in Biz Logic
                oDsTaskEventLogDetails = new DataSet();
                // The DataSet created on the line above is replaced by the business result, so the
                // caller receives exactly what GetTaskEventLogDetails returns.
                oDsTaskEventLogDetails = oCWBS.GetTaskEventLogDetails(iEventLogId, iVersionList);

                // ProcessStatus is read from the baton shared with oCWBS. A business call that
                // records Failed or ValidationFailed there therefore yields -1.
                iRetVal = oBaton.Messages.ProcessStatus == (int)Enumerators.ReturnCode.Success ? 1 : -1;

            }
            catch (Exception oEx)
            {
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools = new CTools(ref oBaton); List<String> rsMessages = new List<String>();
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref rsMessages, false);
                oCWBS = null; oAccessControl = null; rsError = rsMessages.ToArray(); oCDiagnostics = null; rsMessages = null;
            }
            return iRetVal;
        }
        #endregion
        #region --GetAdvancedTaskList--
        /// <summary>
        /// To Get the Advanced Task List
        /// </summary>
        /// <param name="oGetAdvancedTaskList"></param>
        /// <returns></returns>
        public DataResponse GetAdvancedTaskList(DataRequest oGetAdvancedTaskList)
        {
            // Fetches the advanced task list for the request. Login is checked against the
            // WRK_WBS_HANDLER sub-module rather than all sub-modules. Only DataList is copied from
            // the business response; the token is echoed from the request, and ProcessDetails
            // comes from ExitHandler.
            oBaton = new CBaton(); bool bExpired = false;
            CAccessControl oAccessControl = new CAccessControl(ref oBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            var oCWBS = new CWorkBreakdownStructure(ref oBaton);
            List<ProcessDetail> lProcessDetails = new List<ProcessDetail>(); Enumerators.ReturnCode eReturnCode = Enumerators.ReturnCode.Failed;
            List<String> rsMessages = new List<String>();
            DataResponse oGetAdvancedTaskListResponse = new DataResponse();

            try
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON);
                // The token is copied before the login check, so the response carries the caller's
                // token on every path, or an empty one if the session expired.
                oGetAdvancedTaskListResponse.Token = oGetAdvancedTaskList.Token;
                if ((int)oAccessControl.ManageLogin(oGetAdvancedTaskListResponse.Token, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.WRK_WBS_HANDLER, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    if (bExpired) oGetAdvancedTaskListResponse.Token = string.Empty;
                    // Failed is stored as the baton's ProcessStatus before returning; the finally
                    // block still runs and fills ProcessDetails.
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oGetAdvancedTaskListResponse;
                }

                // A fixed ProcessId of 1 is set on the baton for this single business call.
                oBaton.Messages.ProcessId = 1;
                oGetAdvancedTaskListResponse.DataList = oCWBS.GetAdvancedTaskList(oGetAdvancedTaskList).DataList;
            }
            catch (Exception oEx)
            {
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools = new CTools(ref oBaton);
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                // This ExitHandler overload fills a List<ProcessDetail> instead of strings, and
                // that list is attached to the response as its ProcessDetails.
                oCTools.ExitHandler(null, ref lProcessDetails);
                oGetAdvancedTaskListResponse.ProcessDetails = lProcessDetails;
                oAccessControl = null; oCDiagnostics = null; oCWBS = null; lProcessDetails = null;
            }
            return oGetAdvancedTaskListResponse;
        }
        #endregion --GetAdvancedTaskList--

        #region --GetTaskReportlog--
        /// <summary>
        /// To Get the DPR Report Log
        /// </summary>
        /// <param name="oGetDPRReportlog"></param>
        /// <returns></returns>
        public DataResponse GetDPRReportlog(DataRequest oGetDPRReportlog)
        {
            // Same envelope as GetAdvancedTaskList, including the WRK_WBS_HANDLER login check.
            // DataList comes from the business GetDPRReportlog, and the rest of the business
            // response is not carried over.
            oBaton = new CBaton(); bool bExpired = false;
            CAccessControl oAccessControl = new CAccessControl(ref oBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            var oCWBS = new CWorkBreakdownStructure(ref oBaton);
            List<ProcessDetail> lProcessDetails = new List<ProcessDetail>(); Enumerators.ReturnCode eReturnCode = Enumerators.ReturnCode.Failed;
            List<String> rsMessages = new List<String>();
            DataResponse oGetDPRReportlogResponse = new DataResponse();

            try
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON);
                oGetDPRReportlogResponse.Token = oGetDPRReportlog.Token;
                // Access is checked against the WRK_WBS_HANDLER sub-module, as for the other list
                // reads in this class.
                if ((int)oAccessControl.ManageLogin(oGetDPRReportlogResponse.Token, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.WRK_WBS_HANDLER, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    if (bExpired) oGetDPRReportlogResponse.Token = string.Empty;
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oGetDPRReportlogResponse;
                }

                oBaton.Messages.ProcessId = 1;
                oGetDPRReportlogResponse.DataList = oCWBS.GetDPRReportlog(oGetDPRReportlog).DataList;
            }
            catch (Exception oEx)
            {
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools = new CTools(ref oBaton);
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                // ProcessDetails is built from the baton by ExitHandler and is attached even when
                // login failed or an exception was caught.
                oCTools.ExitHandler(null, ref lProcessDetails);
                oGetDPRReportlogResponse.ProcessDetails = lProcessDetails;
                oAccessControl = null; oCDiagnostics = null; oCWBS = null; lProcessDetails = null;
            }
            return oGetDPRReportlogResponse;
        }
        #endregion --GetTaskReportlog--

        #region --ManageTaskRuleLinking--
        /// <summary>
        /// To Manage the Task Rule Linking
        /// </summary>
        /// <param name="oTaskRequest"></param>
        /// <returns></returns>
        public ProcessResponse ManageTaskRuleLinking(TaskRequest oTaskRequest)
        {
            // Runs the business ManageTaskRuleLinking once per entry of oTaskRequest.tasks, in
            // list order, after a login check against all sub-modules. An empty list skips the
            // loop, so this method never sets the baton's ProcessStatus.
            oBaton = new CBaton(); bool bExpired = false;
            CAccessControl oAccessControl = new CAccessControl(ref oBaton);
            ProcessResponse oProcessResponse = new ProcessResponse();
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            var oCWBS = new CWorkBreakdownStructure(ref oBaton);
            List<ProcessDetail> lProcessDetails = new List<ProcessDetail>(); Enumerators.ReturnCode eReturnCode = Enumerators.ReturnCode.Failed;
            List<String> rsMessages = new List<String>();
            int iIndex = 0;
            try
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON);
                oProcessResponse.Token = oTaskRequest.Token;
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.ALL, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    if (bExpired) oProcessResponse.Token = string.Empty;
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }

                for (iIndex = 0; iIndex < oTaskRequest.tasks.Count; iIndex++)
                {
                    // ProcessId is switched to the task's PROCESS_ID before its call, and
                    // ProcessStatus is set from the result after it. The two properties describe
                    // the task in hand, and after the loop they hold the last task's values. A
                    // task that fails without throwing does not stop the loop.
                    oBaton.Messages.ProcessId = (int)oTaskRequest.tasks[iIndex].PROCESS_ID;
                    eReturnCode = oCWBS.ManageTaskRuleLinking(oTaskRequest.tasks[iIndex]);
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                }
            }
            catch (Exception oEx)
            {
                // An exception ends the loop early; tasks before it have already been passed to
                // the business layer.
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools = new CTools(ref oBaton);
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref lProcessDetails); oProcessResponse.ProcessDetails = lProcessDetails;
                oAccessControl = null; oCDiagnostics = null; oCWBS = null; lProcessDetails = null;
            }
            return oProcessResponse;
        }
        #endregion --ManageTaskRuleLinking--

        #region --LockUnLockWBS--
        /// <summary>
        /// To Lock and UnLock WBS
        /// </summary>
        /// <param name="oWBSRequest"></param>
        /// <returns></returns>
        public ProcessResponse LockUnlockWBS(WBSRequest oWBSRequest)
        {
            // Applies the business LockUnlockWBS to each entry of oWBSRequest.wbs in list order.
            // Each entry gets the same per-item ProcessId and ProcessStatus handling as
            // ManageTaskRuleLinking, and an empty list makes no calls.
            oBaton = new CBaton(); bool bExpired = false;
            CAccessControl oAccessControl = new CAccessControl(ref oBaton);
            ProcessResponse oProcessResponse = new ProcessResponse();
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            var oCWBS = new CWorkBreakdownStructure(ref oBaton);
            List<ProcessDetail> lProcessDetails = new List<ProcessDetail>(); Enumerators.ReturnCode eReturnCode = Enumerators.ReturnCode.Failed;
            List<String> rsMessages = new List<String>();
            int iIndex = 0;
            try
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON);
                oProcessResponse.Token = oWBSRequest.Token;
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.ALL, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    if (bExpired) oProcessResponse.Token = string.Empty;
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }

                for (iIndex = 0; iIndex < oWBSRequest.wbs.Count; iIndex++)
                {
                    oBaton.Messages.ProcessId = (int)oWBSRequest.wbs[iIndex].PROCESS_ID;
                    // This entry point always passes 0 as the second argument.
                    eReturnCode = oCWBS.LockUnlockWBS(oWBSRequest.wbs[iIndex], 0);
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                }
            }
            catch (Exception oEx)
            {
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools = new CTools(ref oBaton);
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref lProcessDetails); oProcessResponse.ProcessDetails = lProcessDetails;
                oAccessControl = null; oCDiagnostics = null; oCWBS = null; lProcessDetails = null;
            }
            return oProcessResponse;
        }
        #endregion --LockUnLockWBS--

        #region--GetSmartScheduleTaskList--

        /// <summary>
        /// To Get the SmartSchedule Task List
        /// </summary>
        /// <param name="oDataRequest"></param>
        /// <returns></returns>
        public DataResponse GetSmartScheduledTaskList(DataRequest oDataRequest)
        {
            // Returns the smart-scheduled task list for the request, with login checked against
            // the WRK_WBS_HANDLER sub-module. Only DataList is taken from the business response.
            oBaton = new CBaton(); bool bExpired = false;
            CAccessControl oAccessControl = new CAccessControl(ref oBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            var oCWBS = new CWorkBreakdownStructure(ref oBaton);
            List<ProcessDetail> lProcessDetails = new List<ProcessDetail>(); Enumerators.ReturnCode eReturnCode = Enumerators.ReturnCode.Failed;
            List<String> rsMessages = new List<String>();
            DataResponse oSmartSchedulingResponse = new DataResponse();
            try
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON);
                oSmartSchedulingResponse.Token = oDataRequest.Token;
                if ((int)oAccessControl.ManageLogin(oSmartSchedulingResponse.Token, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.WRK_WBS_HANDLER, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    if (bExpired) oSmartSchedulingResponse.Token = string.Empty;
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oSmartSchedulingResponse;
                }

                // A fixed ProcessId of 1 is set on the baton before the single business call.
                oBaton.Messages.ProcessId = 1;
                oSmartSchedulingResponse.DataList = oCWBS.GetSmartScheduledTaskList(oDataRequest).DataList;
            }
            catch (Exception oEx)
            {
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools = new CTools(ref oBaton);
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref lProcessDetails); oSmartSchedulingResponse.ProcessDetails = lProcessDetails;
                oAccessControl = null; oCDiagnostics = null; oCWBS = null; lProcessDetails = null;
            }
            return oSmartSchedulingResponse;
        }
        #endregion --GetSmartScheduleTaskList--

        #region--SmartScheduleWBS--
        /// <summary>
        /// To Smart Schedule the WBS
        /// </summary>
        /// <param name="oRequest"></param>
        /// <param name="scheduleTaskList"></param>
        /// <returns></returns>
        public SmartScheduleResponse SmartScheduleWBS(SmartScheduleRequest oRequest, ref List<ScheduleTaskDetails> scheduleTaskList)
        {
            // Passes the request and the ref scheduleTaskList straight to the business
            // SmartScheduleWBS, so any list the business layer assigns reaches the caller. Unlike
            // the list reads, the whole business response replaces the locally built one.
            oBaton = new CBaton(); bool bExpired = false;
            CAccessControl oAccessControl = new CAccessControl(ref oBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            var oCWBS = new CWorkBreakdownStructure(ref oBaton);
            List<ProcessDetail> lProcessDetails = new List<ProcessDetail>(); Enumerators.ReturnCode eReturnCode = Enumerators.ReturnCode.Failed;
            SmartScheduleResponse oSmartSchedulingResponse = new SmartScheduleResponse();
            List<String> rsMessages = new List<String>();
            try
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON);
                oSmartSchedulingResponse.Token = oRequest.Token;
                if ((int)oAccessControl.ManageLogin(oSmartSchedulingResponse.Token, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.ALL, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    if (bExpired) oSmartSchedulingResponse.Token = string.Empty;
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oSmartSchedulingResponse;
                }

                oBaton.Messages.ProcessId = 1;
                // The response created at the top is discarded here in favour of the business
                // layer's object.
                oSmartSchedulingResponse = oCWBS.SmartScheduleWBS(oRequest, ref scheduleTaskList);
                // The token is set again because oSmartSchedulingResponse now refers to the object
                // the business layer returned.
                oSmartSchedulingResponse.Token = oRequest.Token;
                // The baton's ProcessStatus is taken from the returned response rather than from a
                // return code.
                oBaton.Messages.ProcessStatus = oSmartSchedulingResponse.ProcessStatus;

            }
            catch (Exception oEx)
            {
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools = new CTools(ref oBaton);
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref lProcessDetails);
                // ProcessDetails goes onto whichever response object is current. That is the
                // initial one after a login failure or an exception thrown before the business
                // call, otherwise the business one.
                oSmartSchedulingResponse.ProcessDetails = lProcessDetails;
                oAccessControl = null; oCDiagnostics = null; oCWBS = null; lProcessDetails = null;
            }
            return oSmartSchedulingResponse;
        }
        #endregion --SmartScheduleWBS--

        #region--UpdateCriticalPath--
        /// <summary>
        /// To Update Critical Path In WBS
        /// </summary>
        /// <param name="oRequest"></param>
        /// <returns></returns>
        public ProcessResponse UpdateCriticalPath(RescheduleTaskDetails oRequest)
        {
            // Sends the RescheduleTaskDetails request to the business UpdateCriticalPath after a
            // login check against all sub-modules. The response carries only the token and
            // ProcessDetails; the business result reaches it through the baton's ProcessStatus.
            oBaton = new CBaton(); bool bExpired = false;
            CAccessControl oAccessControl = new CAccessControl(ref oBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            var oCWBS = new CWorkBreakdownStructure(ref oBaton);
            List<ProcessDetail> lProcessDetails = new List<ProcessDetail>(); Enumerators.ReturnCode eReturnCode = Enumerators.ReturnCode.Failed;
            ProcessResponse oProcessResponse = new ProcessResponse();
            List<String> rsMessages = new List<String>();
           
            try
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON);
                oProcessResponse.Token = oRequest.Token;
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.ALL, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    if (bExpired) oProcessResponse.Token = string.Empty;
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }

                oBaton.Messages.ProcessId = 1;
                eReturnCode = oCWBS.UpdateCriticalPath(oRequest);
                // The business result is stored in the baton, where ExitHandler can pick it up for
                // ProcessDetails.
                oBaton.Messages.ProcessStatus = (int)eReturnCode;
            }
            catch (Exception oEx)
            {
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools = new CTools(ref oBaton);
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref lProcessDetails);
                oProcessResponse.ProcessDetails = lProcessDetails;
                oAccessControl = null; oCDiagnostics = null; oCWBS = null; lProcessDetails = null;
            }
            return oProcessResponse;
        }
        #endregion --UpdateCriticalPath--

        #region--RescheduleUnCompletedTasks--
        /// <summary>
        /// To Update UnCompleted Tasks In WBS
        /// </summary>
        /// <param name="oRequest"></param>
        /// <returns></returns>
        public ProcessResponse RescheduleUnCompletedTasks(RescheduleTaskDetails oRequest)
        {
            // Same shape as UpdateCriticalPath and the same request type, but calls the business
            // RescheduleUnCompletedTasks. The response again carries only the token and
            // ProcessDetails.
            oBaton = new CBaton(); bool bExpired = false;
            CAccessControl oAccessControl = new CAccessControl(ref oBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            var oCWBS = new CWorkBreakdownStructure(ref oBaton);
            List<ProcessDetail> lProcessDetails = new List<ProcessDetail>(); Enumerators.ReturnCode eReturnCode = Enumerators.ReturnCode.Failed;
            ProcessResponse oProcessResponse = new ProcessResponse();
            List<String> rsMessages = new List<String>();
            
            try
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON);
                oProcessResponse.Token = oRequest.Token;
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.ALL, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    if (bExpired) oProcessResponse.Token = string.Empty;
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }

                oBaton.Messages.ProcessId = 1;
                eReturnCode = oCWBS.RescheduleUnCompletedTasks(oRequest);
                // The business result reaches the caller only through the baton's ProcessStatus
                // and the ProcessDetails built from it.
                oBaton.Messages.ProcessStatus = (int)eReturnCode;
            }
            catch (Exception oEx)
            {
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools = new CTools(ref oBaton);
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref lProcessDetails);
                oProcessResponse.ProcessDetails = lProcessDetails;
                oAccessControl = null; oCDiagnostics = null; oCWBS = null; lProcessDetails = null;
            }
            return oProcessResponse;
        }
        #endregion --RescheduleUnCompletedTasks--

        #region --GetScheduleDeliverableLinkList--
        /// <summary>
        /// To Get Liked WBS task Deliverables List
        /// </summary>
        /// <param name="oDataRequest"></param>
        /// <returns></returns>
        public DataResponse GetScheduleDeliverableLinkList(DataRequest oDataRequest)
        {
            // Returns the deliverable link list for the request in the same way as the other list
            // reads. Login is checked against all sub-modules instead of WRK_WBS_HANDLER.
            oBaton = new CBaton(); bool bExpired = false;
            CAccessControl oAccessControl = new CAccessControl(ref oBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            var oCWBS = new CWorkBreakdownStructure(ref oBaton);
            List<ProcessDetail> lProcessDetails = new List<ProcessDetail>(); Enumerators.ReturnCode eReturnCode = Enumerators.ReturnCode.Failed;
            List<String> rsMessages = new List<String>();
            DataResponse oGetDeliverableLinkListResponse = new DataResponse();
            try
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.ON);
                oGetDeliverableLinkListResponse.Token = oDataRequest.Token;
                if ((int)oAccessControl.ManageLogin(oGetDeliverableLinkListResponse.Token, ref bExpired, true, Enumerators.Modules.ALL, Enumerators.SubModules.ALL, false) == (int)Enumerators.ReturnCode.Failed)
                {
                    if (bExpired) oGetDeliverableLinkListResponse.Token = string.Empty;
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oGetDeliverableLinkListResponse;
                }

                oBaton.Messages.ProcessId = 1;
                // Only DataList is copied from the business response; the token was already echoed
                // from the request.
                oGetDeliverableLinkListResponse.DataList = oCWBS.GetScheduleDeliverableLinkList(oDataRequest).DataList;
            }
            catch (Exception oEx)
            {
                this.oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(Enumerators.DiagnosisTrigger.OFF); CTools oCTools = new CTools(ref oBaton);
                var oCUtil = new CUtility(ref oBaton); oCUtil.ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref lProcessDetails); oGetDeliverableLinkListResponse.ProcessDetails = lProcessDetails;
                oAccessControl = null; oCDiagnostics = null; oCWBS = null; lProcessDetails = null;
            }
            return oGetDeliverableLinkListResponse;
        }
        #endregion

    }
}
