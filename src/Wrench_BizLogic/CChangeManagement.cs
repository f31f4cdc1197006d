using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Wrench_DataContract.BillOfQuantity;
using Wrench_DataContract.ChangeManagement;
using Wrench_DataContract.Document;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.WorkBreakdownStructure;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Change requests: drafts that name the objects they affect (documents, tasks, BOQ items) with
    /// the requests made on each, sent into a workflow (WF_RUN of object type CR) where each request
    /// is accepted, rejected or revoked and the change request is approved or rejected, then closed.
    /// An approval revises the affected objects of the accepted requests and schedules their tasks.
    /// </summary>
    public class CChangeManagement
    {
        private const string DRAFT = "DRAFT", SUBMITTED = "SUBMITTED", APPROVED = "APPROVED", REJECTED = "REJECTED", CLOSED = "CLOSED", REMOVED = "REMOVED";
        private const string OPEN = "OPEN", ACCEPTED = "ACCEPTED", REVOKED = "REVOKED";
        private const string HEADER_COLUMNS = "CR_REF_NO,CR_MODE,CR_CATEGORY,ORDER_ID,REMARKS";
        private const string OBJECT_COLUMNS = "OBJECT_ID,OBJECT_TYPE,INT_REV_NO,NEXT_USER_REV_NO_VALUE,NEXT_USER_REV_NO_INDEX,NEXT_LCS_CODE,NEXT_REV_NO_INDEX," +
            "IS_LCS_USER_REV_NO_OVERRIDEN,NEXT_LCS_REV_SERIES_ID,WF_TEAM_ID";
        private const string REQUEST_COLUMNS = "OBJECT_ID,OBJECT_TYPE,CHANGE_DESCRIPTION,REASON_FOR_CHANGE,CAUSE_CODE,PRIORITY,REQUEST_REMARKS";
        private const string PROPERTY_COLUMNS = "CHAR_FIELD,CHAR_VALUE,LOV_ID";

        /// <summary>How an affected object of each type is found by its OBJECT_ID.</summary>
        private static readonly Dictionary<string, string> OBJECT_TYPES = new Dictionary<string, string> {
            { "DOCUMENT", "SELECT 1 FROM DOCUMENT_FILES WHERE DOCUMENT_ID = @ID" }, { "TASK", "SELECT 1 FROM TASKS WHERE TASK_ID = @ID" },
            { "BOQ_ITEM", "SELECT 1 FROM BOQ_ITEMS WHERE BOQ_ITEM_ID = @ID" } };

        private const string CR_SQL = "SELECT C.CR_ID, C.CR_REF_NO, C.CR_MODE, C.CR_CATEGORY, C.ORDER_ID, O.ORDER_NAME, O.PROJECT_ID, C.REMARKS, C.STATUS, " +
            "C.CREATED_BY, U.USER_NAME AS CREATED_BY_NAME, C.CREATED_ON, C.UPDATED_ON, (SELECT COUNT(*) FROM CR_OBJECTS X WHERE X.CR_ID = C.CR_ID) AS OBJECT_COUNT, " +
            "(SELECT COUNT(*) FROM CR_REQUESTS Q WHERE Q.CR_ID = C.CR_ID) AS REQUEST_COUNT, " +
            "(SELECT COUNT(*) FROM CR_REQUESTS Q WHERE Q.CR_ID = C.CR_ID AND Q.STATUS = 'OPEN') AS OPEN_REQUEST_COUNT " +
            "FROM CR C LEFT JOIN ORDERS O ON O.ORDER_ID = C.ORDER_ID LEFT JOIN USERS U ON U.USER_ID = C.CREATED_BY WHERE C.STATUS <> 'REMOVED'";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;
        private CWorkflowRun moRun;

        public CChangeManagement(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
            moRun = new CWorkflowRun(ref oBaton, "CR");
        }

        #region Helpers
        private static Dictionary<string, object> Id(object oId) => new Dictionary<string, object> { { "@ID", oId } };

        /// <summary>A value of an input row or of a contract by its column name (a request's CAUSE_CODE is its CAUSE_CODE_ID); null when missing.</summary>
        private static object Field(object oSource, string sColumn)
        {
            object oValue = oSource is DataRow oRow ? (oRow.Table.Columns.Contains(sColumn) ? oRow[sColumn] : null)
                : oSource?.GetType().GetProperty(sColumn == "CAUSE_CODE" && oSource is CRRequestDetails ? "CAUSE_CODE_ID" : sColumn)?.GetValue(oSource);
            return oValue == DBNull.Value ? null : oValue;
        }

        /// <summary>The parameters @CR_ID, @USER and one for each of sColumns, taken from the first source that has a value for it.</summary>
        private Dictionary<string, object> Values(object oCrId, string sColumns, params object[] arrSources)
        {
            Dictionary<string, object> dicValues = sColumns.Split(',').ToDictionary(x => "@" + x, x => arrSources.Select(s => Field(s, x)).FirstOrDefault(v => v != null));
            dicValues["@CR_ID"] = oCrId;
            dicValues["@USER"] = moBaton.Session.UserId;
            return dicValues;
        }

        private static string Parameters(string sColumns) => "@" + sColumns.Replace(",", ", @");

        private bool Exists(string sSql, object oId) => oId != null && moData.GetValue(sSql, Id(oId)) != null;

        /// <summary>An empty input table with the given columns.</summary>
        private static DataTable Table(string sName, string sColumns)
        {
            DataTable dtTable = new DataTable(sName);
            foreach (string sColumn in sColumns.Split(',')) dtTable.Columns.Add(sColumn, typeof(object));
            return dtTable;
        }

        /// <summary>The change request, or null after a refusal when it is unknown or in none of the states arrFrom.</summary>
        private DataRow ChangeRequest(object oCrId, string sOperation, params string[] arrFrom)
        {
            DataRow oRow = moData.GetDataSet("SELECT * FROM CR WHERE CR_ID = @ID", Id(oCrId)).Tables[0].Rows.Cast<DataRow>().FirstOrDefault();
            if (oRow == null) moTools.Refuse(oCrId == null ? "The change request (CR_ID) is required." : "Change request " + oCrId + " does not exist.");
            else if (!arrFrom.Contains(oRow["STATUS"]))
                moTools.Refuse("Change request " + oCrId + " is " + oRow["STATUS"] + ": " + sOperation + " takes a change request that is " + string.Join(" or ", arrFrom) + ".");
            else return oRow;
            return null;
        }

        /// <summary>Records the new state of the change request and logs the action with its comments in its latest workflow run.</summary>
        private CEnumerator.ReturnCode SetState(object oCrId, string sStatus, string sAction, string sComments)
        {
            moData.Execute("UPDATE CR SET STATUS = @STATUS, UPDATED_ON = datetime('now') WHERE CR_ID = @ID", new Dictionary<string, object> { { "@ID", oCrId }, { "@STATUS", sStatus } });
            moRun.Log(oCrId, sAction, sComments);
            return CEnumerator.ReturnCode.Success;
        }
        #endregion

        #region Drafts
        /// <summary>The empty input of CreateCR: headers, affected objects, their requests and custom properties, per process.</summary>
        public DataSet GetSchemaCreateCR()
        {
            DataSet dsSchema = new DataSet();
            dsSchema.Tables.Add(Table("INPUT_MAIN", "PROCESS_ID,CR_ID," + HEADER_COLUMNS));
            dsSchema.Tables.Add(Table("INPUT_CR_OBJECTS", "PROCESS_ID," + OBJECT_COLUMNS));
            dsSchema.Tables.Add(Table("INPUT_CR_REQUESTS", "PROCESS_ID," + REQUEST_COLUMNS));
            dsSchema.Tables.Add(Table("CR_CUSTOM_PROPERTY", "PROCESS_ID," + PROPERTY_COLUMNS));
            return dsSchema;
        }

        /// <summary>
        /// Writes the change request of the INPUT_MAIN row added last as a draft, with the objects,
        /// requests and custom properties of its process, and puts its id into the row's CR_ID.
        /// </summary>
        public CEnumerator.ReturnCode CreateCR(DataSet dsInput)
        {
            try
            {
                DataRow oMain = dsInput?.Tables["INPUT_MAIN"]?.Rows.Cast<DataRow>().LastOrDefault();
                if (oMain == null) return moTools.Refuse("The change request to create is missing.");
                DataSet dsProcess = moTools.GetSingleProcessInputData<DataSet>(Convert.ToInt32(Field(oMain, "PROCESS_ID")), dsInput, false);
                List<DataRow> lstRequests = dsProcess.Tables["INPUT_CR_REQUESTS"].Rows.Cast<DataRow>().ToList();
                List<(object, List<object>)> lstObjects = dsProcess.Tables["INPUT_CR_OBJECTS"].Rows.Cast<DataRow>().Select(o => ((object)o, lstRequests
                    .Where(r => $"{r["OBJECT_TYPE"]}/{r["OBJECT_ID"]}" == $"{o["OBJECT_TYPE"]}/{o["OBJECT_ID"]}").Cast<object>().ToList())).ToList();
                List<object> lstProperties = dsProcess.Tables["CR_CUSTOM_PROPERTY"].Rows.Cast<object>().ToList();
                if (!Checked(lstObjects, lstProperties, oMain)) return CEnumerator.ReturnCode.Failure;
                oMain["CR_ID"] = moData.GetValue("INSERT INTO CR (" + HEADER_COLUMNS + ", STATUS, CREATED_BY, CREATED_ON) VALUES (" + Parameters(HEADER_COLUMNS) +
                    ", 'DRAFT', @USER, datetime('now')) RETURNING CR_ID", Values(null, HEADER_COLUMNS, oMain));
                SaveParts(oMain["CR_ID"], lstObjects, lstProperties);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Changes a draft (cRHeader.CR_ID): the header values the item gives, and its objects with
        /// their requests, or its custom properties, replaced where the item gives a list of them.
        /// </summary>
        public CEnumerator.ReturnCode UpdateCR(CRItem oItem)
        {
            try
            {
                object oCrId = oItem?.cRHeader?.CR_ID;
                DataRow oStored = ChangeRequest(oCrId, "UPDATE", DRAFT);
                if (oStored == null) return CEnumerator.ReturnCode.Failure;
                List<(object, List<object>)> lstObjects = oItem.cRObjects?.Select(o => ((object)o.cRObjectDetails,
                    o.cRObjectChangeRequests?.Select(r => (object)r.cRRequestDetails).ToList() ?? new List<object>())).ToList();
                List<object> lstProperties = oItem.cRCustomProperty?.Cast<object>().ToList();
                if (!Checked(lstObjects ?? new List<(object, List<object>)>(), lstProperties ?? new List<object>(), oItem.cRHeader, oStored)) return CEnumerator.ReturnCode.Failure;
                moData.Execute("UPDATE CR SET " + string.Join(", ", HEADER_COLUMNS.Split(',').Select(x => x + " = @" + x)) + ", UPDATED_ON = datetime('now') WHERE CR_ID = @CR_ID",
                    Values(oCrId, HEADER_COLUMNS, oItem.cRHeader, oStored));
                if (lstObjects != null) moData.Execute("DELETE FROM CR_OBJECTS WHERE CR_ID = @ID; DELETE FROM CR_REQUESTS WHERE CR_ID = @ID", Id(oCrId));
                if (lstProperties != null) moData.Execute("DELETE FROM CR_CUSTOM_PROPERTY WHERE CR_ID = @ID", Id(oCrId));
                SaveParts(oCrId, lstObjects ?? new List<(object, List<object>)>(), lstProperties ?? new List<object>());
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Removes a draft: it is kept as REMOVED and no read shows it.</summary>
        public CEnumerator.ReturnCode RemoveCR(CRItem oItem)
        {
            try
            {
                object oCrId = oItem?.cRHeader?.CR_ID;
                return ChangeRequest(oCrId, "REMOVE", DRAFT) == null ? CEnumerator.ReturnCode.Failure : SetState(oCrId, REMOVED, "REMOVE", oItem.cRHeader.REMARKS);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Refuses, and gives false, when the header (the first of arrHeader that has a value) has no
        /// CR_REF_NO or names an unknown order, an object is of an unknown type or does not exist, or a
        /// custom property has no name or names an unknown list entry.
        /// </summary>
        private bool Checked(List<(object Details, List<object> Requests)> lstObjects, List<object> lstProperties, params object[] arrHeader)
        {
            string sProblem = Problems(lstObjects, lstProperties, arrHeader).FirstOrDefault();
            if (sProblem != null) moTools.Refuse(sProblem);
            return sProblem == null;
        }

        private IEnumerable<string> Problems(List<(object Details, List<object> Requests)> lstObjects, List<object> lstProperties, object[] arrHeader)
        {
            object oOrder = arrHeader.Select(x => Field(x, "ORDER_ID")).FirstOrDefault(x => x != null);
            if (string.IsNullOrWhiteSpace(arrHeader.Select(x => Field(x, "CR_REF_NO") as string).FirstOrDefault(x => x != null))) yield return "The reference number (CR_REF_NO) is required.";
            if (oOrder != null && !Exists("SELECT 1 FROM ORDERS WHERE ORDER_ID = @ID", oOrder)) yield return "Order " + oOrder + " does not exist.";
            foreach (object oObject in lstObjects.Select(x => x.Details))
            {
                string sType = Convert.ToString(Field(oObject, "OBJECT_TYPE"));
                if (!OBJECT_TYPES.ContainsKey(sType)) yield return "The object type '" + sType + "' is unknown: OBJECT_TYPE is DOCUMENT, TASK or BOQ_ITEM.";
                else if (!Exists(OBJECT_TYPES[sType], Field(oObject, "OBJECT_ID"))) yield return "The " + sType + " '" + Field(oObject, "OBJECT_ID") + "' does not exist.";
            }
            foreach (object oProperty in lstProperties)
            {
                if (string.IsNullOrWhiteSpace(Field(oProperty, "CHAR_FIELD") as string)) yield return "A custom property has no name (CHAR_FIELD).";
                else if (Field(oProperty, "LOV_ID") != null && !Exists("SELECT 1 FROM PREDEFINED_LOV WHERE LOV_ID = @ID", Field(oProperty, "LOV_ID")))
                    yield return "The list entry (LOV_ID) " + Field(oProperty, "LOV_ID") + " does not exist.";
            }
        }

        /// <summary>Writes the objects of the change request, each with its requests (open), and its custom properties.</summary>
        private void SaveParts(object oCrId, List<(object Details, List<object> Requests)> lstObjects, List<object> lstProperties)
        {
            foreach ((object Details, List<object> Requests) oObject in lstObjects)
            {
                moData.Execute("INSERT INTO CR_OBJECTS (CR_ID, " + OBJECT_COLUMNS + ") VALUES (@CR_ID, " + Parameters(OBJECT_COLUMNS) + ")", Values(oCrId, OBJECT_COLUMNS, oObject.Details));
                oObject.Requests.ForEach(x => moData.Execute("INSERT INTO CR_REQUESTS (CR_ID, " + REQUEST_COLUMNS + ") VALUES (@CR_ID, " + Parameters(REQUEST_COLUMNS) + ")",
                    Values(oCrId, REQUEST_COLUMNS, x, oObject.Details)));
            }
            lstProperties.ForEach(x => moData.Execute("INSERT INTO CR_CUSTOM_PROPERTY (CR_ID, " + PROPERTY_COLUMNS + ") VALUES (@CR_ID, " + Parameters(PROPERTY_COLUMNS) + ")",
                Values(oCrId, PROPERTY_COLUMNS, x)));
        }
        #endregion

        #region Workflow
        /// <summary>
        /// Sends a draft into a new workflow run: stage 1 SUBMIT, done by the caller and forwarded to
        /// stage 2 REVIEW, where its requests and then the change request itself are decided.
        /// </summary>
        public CEnumerator.ReturnCode SubmitCR(SubmitCRItem oItem)
        {
            try
            {
                if (ChangeRequest(oItem?.CR_ID, "SUBMIT", DRAFT) == null) return CEnumerator.ReturnCode.Failure;
                moRun.Start(oItem.CR_ID, "CHANGE_REQUEST", "SUBMIT", "SUBMITTED", "REVIEW", new long[0]);
                return SetState(oItem.CR_ID, SUBMITTED, "SUBMIT", null);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Resets the workflow of a submitted change request: its run is ended as FLUSHED, the
        /// decisions on its requests are undone and it is a draft again, to be submitted anew.
        /// </summary>
        public CEnumerator.ReturnCode FlushCRWorkflow(FlushCRWFItem oItem)
        {
            try
            {
                if (ChangeRequest(oItem?.CR_ID, "FLUSH", SUBMITTED) == null) return CEnumerator.ReturnCode.Failure;
                moRun.EndStages(oItem.CR_ID, "FLUSHED", "FLUSHED", "FLUSHED");
                moData.Execute("UPDATE CR_REQUESTS SET STATUS = 'OPEN', COMMENTS = NULL, DECIDED_BY = NULL, DECIDED_ON = NULL WHERE CR_ID = @ID AND STATUS IN ('ACCEPTED', 'REJECTED')", Id(oItem.CR_ID));
                return SetState(oItem.CR_ID, DRAFT, "FLUSH", null);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The empty input of AcceptRequest: the change request of each process and the requests to accept with their comments.</summary>
        public DataSet GetSchemaAcceptRequest()
        {
            DataSet dsSchema = new DataSet();
            dsSchema.Tables.Add(Table("INPUT_MAIN", "PROCESS_ID,CR_ID"));
            dsSchema.Tables.Add(Table("INPUT_CR_REQUESTS", "PROCESS_ID,REQUEST_ID,ACCEPT_COMMENTS"));
            return dsSchema;
        }

        /// <summary>Accepts the open requests of a submitted change request that the rows added since the last call name, with their comments.</summary>
        public CEnumerator.ReturnCode AcceptRequest(DataSet dsInput)
        {
            try
            {
                DataRow oMain = dsInput.Tables["INPUT_MAIN"].Select("", "", DataViewRowState.Added).LastOrDefault();
                List<(object, string)> lstRequests = dsInput.Tables["INPUT_CR_REQUESTS"].Select("", "", DataViewRowState.Added)
                    .Select(x => (Field(x, "REQUEST_ID"), Field(x, "ACCEPT_COMMENTS") as string)).ToList();
                dsInput.AcceptChanges();
                return Decide(Field(oMain, "CR_ID"), lstRequests, "ACCEPT", ACCEPTED, SUBMITTED);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Rejects open requests of a submitted change request, with their comments.</summary>
        public CEnumerator.ReturnCode RejectRequest(CRRequestProcess oProcess)
        {
            return Decide(oProcess, "REJECT", REJECTED, SUBMITTED);
        }

        /// <summary>Withdraws open requests of a draft or submitted change request, with their comments.</summary>
        public CEnumerator.ReturnCode RevokeRequest(CRRequestProcess oProcess)
        {
            return Decide(oProcess, "REVOKE", REVOKED, DRAFT, SUBMITTED);
        }

        private CEnumerator.ReturnCode Decide(CRRequestProcess oProcess, string sAction, string sStatus, params string[] arrFrom)
        {
            try
            {
                return Decide(oProcess?.CR_ID, oProcess?.cRRequestList?.Select(x => ((object)x.REQUEST_ID, x.COMMENTS)).ToList(), sAction, sStatus, arrFrom);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Gives each listed request of the change request (in one of the states arrFrom) the state
        /// sStatus with its comments and the caller as decider, and logs it; refuses them all when
        /// one is unknown or no longer open.
        /// </summary>
        private CEnumerator.ReturnCode Decide(object oCrId, List<(object Id, string Comments)> lstRequests, string sAction, string sStatus, params string[] arrFrom)
        {
            if (ChangeRequest(oCrId, sAction, arrFrom) == null) return CEnumerator.ReturnCode.Failure;
            if (lstRequests == null || lstRequests.Count == 0) return moTools.Refuse("Name the requests (REQUEST_ID) to " + sAction + ".");
            foreach ((object Id, string Comments) oRequest in lstRequests)
            {
                object oStatus = moData.GetValue("SELECT STATUS FROM CR_REQUESTS WHERE REQUEST_ID = @ID AND CR_ID = @CR", new Dictionary<string, object> { { "@ID", oRequest.Id }, { "@CR", oCrId } });
                if (oStatus == null) return moTools.Refuse("Change request " + oCrId + " has no request '" + oRequest.Id + "'.");
                if (!OPEN.Equals(oStatus)) return moTools.Refuse("Request " + oRequest.Id + " is " + oStatus + ": " + sAction + " takes a request that is OPEN.");
            }
            foreach ((object Id, string Comments) oRequest in lstRequests)
            {
                moData.Execute("UPDATE CR_REQUESTS SET STATUS = @STATUS, COMMENTS = @COMMENTS, DECIDED_BY = @USER, DECIDED_ON = datetime('now') WHERE REQUEST_ID = @ID",
                    new Dictionary<string, object> { { "@ID", oRequest.Id }, { "@STATUS", sStatus }, { "@COMMENTS", oRequest.Comments }, { "@USER", moBaton.Session.UserId } });
                moRun.Log(oCrId, sAction + " REQUEST " + oRequest.Id, oRequest.Comments);
            }
            return CEnumerator.ReturnCode.Success;
        }
        #endregion

        #region Decisions
        /// <summary>The empty input of ApproveCR.</summary>
        public DataSet GetSchemaApproveCR()
        {
            DataSet dsSchema = new DataSet();
            dsSchema.Tables.Add(Table("INPUT_MAIN", "PROCESS_ID,CR_ID,IS_FASTTRACK,OBJECT_REVISE_REQUIRED,TASK_AUTO_SCHEDULE_REQUIRED"));
            return dsSchema;
        }

        /// <summary>
        /// Approves the submitted change request of the INPUT_MAIN row added since the last call,
        /// once none of its requests is open. The tasks of the objects with an accepted request are
        /// scheduled where TASK_AUTO_SCHEDULE_REQUIRED is 1, then the objects revised where
        /// OBJECT_REVISE_REQUIRED is 1 (a document gets its next revision, a BOQ item's bill is kept
        /// as a revision); a refusal puts the tasks' dates back.
        /// </summary>
        public CEnumerator.ReturnCode ApproveCR(DataSet dsInput)
        {
            try
            {
                DataRow oMain = dsInput.Tables["INPUT_MAIN"].Select("", "", DataViewRowState.Added).LastOrDefault();
                dsInput.AcceptChanges();
                object oCrId = Field(oMain, "CR_ID");
                if (ChangeRequest(oCrId, "APPROVE", SUBMITTED) == null) return CEnumerator.ReturnCode.Failure;
                object oOpen = moData.GetValue("SELECT COUNT(*) FROM CR_REQUESTS WHERE CR_ID = @ID AND STATUS = 'OPEN'", Id(oCrId));
                if (Convert.ToInt64(oOpen) > 0) return moTools.Refuse("Change request " + oCrId + " has " + oOpen + " open requests: accept, reject or revoke them first.");
                List<DataRow> lstObjects = moData.GetDataSet("SELECT DISTINCT O.OBJECT_TYPE, O.OBJECT_ID, CASE WHEN O.OBJECT_TYPE = 'DOCUMENT' THEN " +
                    "(SELECT FILE_URL FROM DOCUMENT_FILES D WHERE D.DOCUMENT_ID = O.OBJECT_ID ORDER BY D.REVISION DESC LIMIT 1) END AS FILE_URL, B.BOQ_ID, T.WBS_ID, T.PLANNED_START, " +
                    "T.PLANNED_FINISH, T.DURATION FROM CR_OBJECTS O JOIN CR_REQUESTS Q ON Q.CR_ID = O.CR_ID AND Q.OBJECT_ID = O.OBJECT_ID AND Q.OBJECT_TYPE = O.OBJECT_TYPE AND Q.STATUS = 'ACCEPTED' " +
                    "LEFT JOIN BOQ_ITEMS B ON O.OBJECT_TYPE = 'BOQ_ITEM' AND B.BOQ_ITEM_ID = O.OBJECT_ID LEFT JOIN TASKS T ON O.OBJECT_TYPE = 'TASK' AND T.TASK_ID = O.OBJECT_ID " +
                    "WHERE O.CR_ID = @ID", Id(oCrId)).Tables[0].Rows.Cast<DataRow>().ToList();
                if (Convert.ToInt32(Field(oMain, "TASK_AUTO_SCHEDULE_REQUIRED")) == 1 && !Schedule(lstObjects) ||
                    Convert.ToInt32(Field(oMain, "OBJECT_REVISE_REQUIRED")) == 1 && !Revise(lstObjects))
                {
                    RestoreDates(lstObjects);
                    return CEnumerator.ReturnCode.Failure;
                }
                moRun.EndStages(oCrId, APPROVED, "DONE", "COMPLETED");
                return SetState(oCrId, APPROVED, "APPROVE", null);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Gives each document its next revision (from its latest file) and keeps the bill of each BOQ item, once a bill, as a revision.</summary>
        private bool Revise(List<DataRow> lstObjects)
        {
            foreach (DataRow oDocument in lstObjects.Where(x => x["FILE_URL"] != DBNull.Value))
            {
                if (new CDocument(ref moBaton).BulkFileRegister(new DocumentFile { DOCUMENT_ID = Convert.ToInt32(oDocument["OBJECT_ID"]), FILE_URL = (string)oDocument["FILE_URL"] })
                    != CEnumerator.ReturnCode.Success) return false;
            }
            foreach (int iBoqId in lstObjects.Where(x => x["BOQ_ID"] != DBNull.Value).Select(x => Convert.ToInt32(x["BOQ_ID"])).Distinct())
            {
                if (new CBillOfQuantity(ref moBaton).ReviseBOQ(new BOQRevision { BOQ_ID = iBoqId }) != CEnumerator.ReturnCode.Success) return false;
            }
            return true;
        }

        /// <summary>Schedules the tasks of each WBS as early as their dependencies allow, from the earliest planned start among them (else today).</summary>
        private bool Schedule(List<DataRow> lstObjects)
        {
            foreach (IGrouping<long, DataRow> oWbs in lstObjects.Where(x => x["WBS_ID"] != DBNull.Value).GroupBy(x => Convert.ToInt64(x["WBS_ID"])))
            {
                List<ScheduleTaskDetails> lstTasks = oWbs.Select(x => new ScheduleTaskDetails { TASK_ID = Convert.ToInt64(x["OBJECT_ID"]) }).ToList();
                DateTime dtStart = oWbs.Where(x => x["PLANNED_START"] != DBNull.Value).Select(x => Convert.ToDateTime(x["PLANNED_START"], CultureInfo.InvariantCulture))
                    .DefaultIfEmpty(DateTime.Today).Min();
                if (new CWorkBreakdownStructure(ref moBaton).SmartScheduleWBS(new SmartScheduleRequest { WBS_ID = oWbs.Key, START_DATE = dtStart }, ref lstTasks).ProcessStatus
                    != (int)CEnumerator.ReturnCode.Success) return false;
            }
            return true;
        }

        /// <summary>Puts the planned dates of the tasks back as they stood before the approval, which refused.</summary>
        private void RestoreDates(List<DataRow> lstObjects)
        {
            foreach (DataRow oTask in lstObjects.Where(x => x["WBS_ID"] != DBNull.Value))
            {
                moData.Execute("UPDATE TASKS SET PLANNED_START = @START, PLANNED_FINISH = @FINISH, DURATION = @DURATION WHERE TASK_ID = @ID", new Dictionary<string, object>
                    { { "@START", oTask["PLANNED_START"] }, { "@FINISH", oTask["PLANNED_FINISH"] }, { "@DURATION", oTask["DURATION"] }, { "@ID", oTask["OBJECT_ID"] } });
            }
        }

        /// <summary>Rejects a submitted change request; the header's REMARKS are logged as the reason.</summary>
        public CEnumerator.ReturnCode RejectCR(CRItem oItem)
        {
            try
            {
                object oCrId = oItem?.cRHeader?.CR_ID;
                if (ChangeRequest(oCrId, "REJECT", SUBMITTED) == null) return CEnumerator.ReturnCode.Failure;
                moRun.EndStages(oCrId, REJECTED, "DONE", "COMPLETED");
                return SetState(oCrId, REJECTED, "REJECT", oItem.cRHeader.REMARKS);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Closes an approved or rejected change request; the header's REMARKS are logged.</summary>
        public CEnumerator.ReturnCode CloseCR(CRItem oItem)
        {
            try
            {
                object oCrId = oItem?.cRHeader?.CR_ID;
                return ChangeRequest(oCrId, "CLOSE", APPROVED, REJECTED) == null ? CEnumerator.ReturnCode.Failure : SetState(oCrId, CLOSED, "CLOSE", oItem.cRHeader.REMARKS);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Reads
        /// <summary>The change requests that are not removed, with their order and counts of objects and requests, by the request's filters.</summary>
        public CEnumerator.ReturnCode GetCRList(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            oDataResponse.DataList = moTools.Read(CR_SQL, "CR", oDataRequest).DataList;
            return oDataResponse.DataList == null ? CEnumerator.ReturnCode.Failure : CEnumerator.ReturnCode.Success;
        }

        /// <summary>The one change request that the filters name (CR), its objects with their names and current revisions, its requests and custom properties.</summary>
        public CEnumerator.ReturnCode GetCRDetails(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            return ReadOne(CR_SQL, "CR", oDataRequest, ref oDataResponse, "SELECT O.*, CASE O.OBJECT_TYPE " +
                "WHEN 'DOCUMENT' THEN (SELECT FILE_NAME FROM DOCUMENT_FILES D WHERE D.DOCUMENT_ID = O.OBJECT_ID ORDER BY D.REVISION DESC LIMIT 1) " +
                "WHEN 'TASK' THEN (SELECT TASK_NAME FROM TASKS T WHERE T.TASK_ID = O.OBJECT_ID) ELSE (SELECT DESCRIPTION FROM BOQ_ITEMS B WHERE B.BOQ_ITEM_ID = O.OBJECT_ID) END AS OBJECT_NAME, " +
                "CASE O.OBJECT_TYPE WHEN 'DOCUMENT' THEN (SELECT MAX(REVISION) FROM DOCUMENT_FILES D WHERE D.DOCUMENT_ID = O.OBJECT_ID) " +
                "WHEN 'BOQ_ITEM' THEN (SELECT B.REVISION_NO FROM BOQ B JOIN BOQ_ITEMS I ON I.BOQ_ID = B.BOQ_ID WHERE I.BOQ_ITEM_ID = O.OBJECT_ID) END AS CURRENT_REV_NO " +
                "FROM CR_OBJECTS O WHERE O.CR_ID = @ID ORDER BY O.CR_OBJECT_ID; " +
                "SELECT Q.*, U.USER_NAME AS DECIDED_BY_NAME FROM CR_REQUESTS Q LEFT JOIN USERS U ON U.USER_ID = Q.DECIDED_BY WHERE Q.CR_ID = @ID ORDER BY Q.REQUEST_ID; " +
                "SELECT P.*, L.LOV_VALUE FROM CR_CUSTOM_PROPERTY P LEFT JOIN PREDEFINED_LOV L ON L.LOV_ID = P.LOV_ID WHERE P.CR_ID = @ID",
                "CR_OBJECTS", "CR_REQUESTS", "CR_CUSTOM_PROPERTY");
        }

        /// <summary>The number of change requests in each state (CR_WORKSPACE_COUNT), counted among those the filters select (e.g. ORDER_ID, CREATED_BY).</summary>
        public CEnumerator.ReturnCode GetCRWorkspaceCount(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            try
            {
                List<object> lstStates = moData.GetFiltered(CR_SQL, "CR", oDataRequest?.objectProperties).Tables[0].Rows.Cast<DataRow>().Select(x => x["STATUS"]).ToList();
                DataTable dtCount = Table("CR_WORKSPACE_COUNT", "STATUS,CR_COUNT");
                foreach (string sStatus in new[] { DRAFT, SUBMITTED, APPROVED, REJECTED, CLOSED }) dtCount.Rows.Add(sStatus, (long)lstStates.Count(x => sStatus.Equals(x)));
                DataSet dsCount = new DataSet();
                dsCount.Tables.Add(dtCount);
                oDataResponse.DataList = moTools.DataSetToList(dsCount);
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// What a notification on the change request that the filters name tells (CR_NOTIFICATION:
        /// the change request with its latest workflow action) and to whom (CR_NOTIFICATION_RECIPIENTS:
        /// its creator, the users who acted in its workflow and who decided its requests).
        /// </summary>
        public CEnumerator.ReturnCode GetCRNotificationDetails(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            return ReadOne("SELECT N.*, L.ACTION AS LAST_ACTION, L.COMMENTS AS LAST_COMMENTS, L.USER_NAME AS LAST_ACTION_BY, L.COMMENTED_ON AS LAST_ACTION_ON FROM (" + CR_SQL + ") N " +
                "LEFT JOIN (SELECT R.OBJECT_ID, C.ACTION, C.COMMENTS, U.USER_NAME, C.COMMENTED_ON, ROW_NUMBER() OVER (PARTITION BY R.OBJECT_ID ORDER BY C.WF_COMMENT_ID DESC) AS NO " +
                "FROM WF_COMMENT_LOG C JOIN WF_RUN R ON R.WF_RUN_ID = C.WF_RUN_ID AND R.OBJECT_TYPE = 'CR' LEFT JOIN USERS U ON U.USER_ID = C.USER_ID) L ON L.OBJECT_ID = N.CR_ID AND L.NO = 1",
                "CR_NOTIFICATION", oDataRequest, ref oDataResponse, "SELECT USER_ID, USER_NAME, EMAIL, MOBILE_NUMBER FROM USERS WHERE USER_ID IN (SELECT CREATED_BY FROM CR WHERE CR_ID = @ID " +
                "UNION SELECT DECIDED_BY FROM CR_REQUESTS WHERE CR_ID = @ID UNION SELECT SR.USER_ID FROM WF_RUN_STAGE_RESOURCE SR JOIN WF_RUN_STAGE S ON S.WF_RUN_STAGE_ID = SR.WF_RUN_STAGE_ID " +
                "JOIN WF_RUN R ON R.WF_RUN_ID = S.WF_RUN_ID WHERE R.OBJECT_TYPE = 'CR' AND R.OBJECT_ID = @ID) ORDER BY USER_ID", "CR_NOTIFICATION_RECIPIENTS");
        }

        /// <summary>Reads the one change request that the filters name as table sTable, then the tables of sMore for its CR_ID (@ID).</summary>
        private CEnumerator.ReturnCode ReadOne(string sSql, string sTable, DataRequest oRequest, ref DataResponse oResponse, string sMore, params string[] arrMore)
        {
            oResponse.DataList = moTools.Read(sSql, sTable, oRequest).DataList;
            if (oResponse.DataList == null) return CEnumerator.ReturnCode.Failure;
            int iRows = oResponse.DataList[sTable].Count;
            if (iRows != 1) return moTools.Refuse(iRows == 0 ? "No change request matches the request." : "The request matches " + iRows + " change requests; name one by its CR_ID.");
            object oCrId = oResponse.DataList[sTable][0].First(x => x.FieldName == "CR_ID").Value;
            foreach (KeyValuePair<string, List<List<BaseDataType>>> oTable in moTools.DataSetToList(moData.GetDataSet(sMore, Id(oCrId), arrMore))) oResponse.DataList[oTable.Key] = oTable.Value;
            return CEnumerator.ReturnCode.Success;
        }
        #endregion
    }
}
