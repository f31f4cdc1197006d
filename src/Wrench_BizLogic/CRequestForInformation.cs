using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Wrench_DataContract.RequestForInformation;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Requests for information: drafts of a project's RFI types, submitted to the project's RFI
    /// coordinators of the type, sent by them to the addressee, who responds; the RFI is then closed
    /// (and may be reopened). Its workflow is a WF_RUN of object type RFI, with a stage for each
    /// holder (COORDINATE, RESPOND, FORWARD for a user it is forwarded to), and its conversation is
    /// the comment log of that run. The users each stage goes to are told by mail.
    /// </summary>
    public class CRequestForInformation
    {
        private const string DRAFT = "DRAFT", SUBMITTED = "SUBMITTED", SENT = "SENT", RESPONDED = "RESPONDED", CLOSED = "CLOSED", REMOVED = "REMOVED";
        private const string COLUMNS = "PROJECT_ID,RFI_TYPE_ID,SUBJECT,QUESTION,ADDRESSED_TO,DUE_DATE";

        private const string RFI_SQL = "SELECT F.*, P.PROJECT_NAME, T.RFI_TYPE_NAME, A.USER_NAME AS ADDRESSED_TO_NAME, C.USER_NAME AS CREATED_BY_NAME FROM RFI F " +
            "LEFT JOIN PROJECTS P ON P.PROJECT_ID = F.PROJECT_ID LEFT JOIN RFI_TYPES T ON T.RFI_TYPE_ID = F.RFI_TYPE_ID LEFT JOIN USERS A ON A.USER_ID = F.ADDRESSED_TO " +
            "LEFT JOIN USERS C ON C.USER_ID = F.CREATED_BY WHERE F.STATUS <> 'REMOVED'";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;
        private CWorkflowRun moRun;

        public CRequestForInformation(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
            moRun = new CWorkflowRun(ref oBaton, "RFI");
        }

        #region Helpers
        private static Dictionary<string, object> Id(object oId) => new Dictionary<string, object> { { "@ID", oId } };

        private static object Stored(DataRow oRow, string sColumn) => oRow == null || oRow[sColumn] == DBNull.Value ? null : oRow[sColumn];

        /// <summary>The name of the active user oUserId; null when there is none.</summary>
        private object ActiveUser(object oUserId) => moData.GetValue("SELECT USER_NAME FROM USERS WHERE USER_ID = @ID AND IS_ACTIVE = 1", Id(oUserId));

        /// <summary>The RFI, or null after a refusal when it is unknown or in none of the states arrFrom.</summary>
        private DataRow Rfi(object oId, string sOperation, string[] arrFrom)
        {
            DataRow oRow = moData.GetDataSet("SELECT * FROM RFI WHERE RFI_ID = @ID AND STATUS <> 'REMOVED'", Id(oId)).Tables[0].Rows.Cast<DataRow>().FirstOrDefault();
            if (oRow == null) moTools.Refuse(oId == null ? "The RFI (RFI_ID) is required." : "RFI " + oId + " does not exist.");
            else if (!arrFrom.Contains(oRow["STATUS"])) moTools.Refuse("RFI " + oId + " is " + oRow["STATUS"] + ": " + sOperation + " takes an RFI that is " + string.Join(" or ", arrFrom) + ".");
            else return oRow;
            return null;
        }

        /// <summary>
        /// Runs fnStep on the RFI that the item names (its id, stored row and the item's details) when
        /// it is in one of the states arrFrom, else refuses; an exception is refused too.
        /// </summary>
        private CEnumerator.ReturnCode Step(RFIItem oItem, string sOperation, string[] arrFrom, Func<object, DataRow, RFIDetails, CEnumerator.ReturnCode> fnStep)
        {
            try
            {
                object oId = oItem?.rfiDetails?.RFI_ID;
                DataRow oRfi = Rfi(oId, sOperation, arrFrom);
                return oRfi == null ? CEnumerator.ReturnCode.Failure : fnStep(oId, oRfi, oItem.rfiDetails);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Records the new state of the RFI and logs the action with its comments in its workflow run.</summary>
        private CEnumerator.ReturnCode SetState(object oId, string sStatus, string sAction, string sComments)
        {
            moData.Execute("UPDATE RFI SET STATUS = @STATUS, UPDATED_ON = datetime('now') WHERE RFI_ID = @ID", new Dictionary<string, object> { { "@ID", oId }, { "@STATUS", sStatus } });
            moRun.Log(oId, sAction, sComments);
            return CEnumerator.ReturnCode.Success;
        }

        /// <summary>Mails the users that the RFI has come to them (sWhat says how), with its question.</summary>
        private void Tell(IEnumerable<long> lstUsers, DataRow oRfi, string sWhat)
        {
            foreach (DataRow oUser in moData.GetDataSet("SELECT EMAIL FROM USERS WHERE EMAIL IS NOT NULL AND USER_ID IN (SELECT value FROM json_each(@USERS))",
                new Dictionary<string, object> { { "@USERS", "[" + string.Join(",", lstUsers) + "]" } }).Tables[0].Rows)
            {
                moTools.SendMail((string)oUser["EMAIL"], "RFI " + oRfi["RFI_ID"] + ": " + oRfi["SUBJECT"], "The RFI '" + oRfi["SUBJECT"] + "' " + sWhat + "." +
                    Environment.NewLine + Environment.NewLine + oRfi["QUESTION"]);
            }
        }
        #endregion

        #region Drafts
        /// <summary>Writes a new draft RFI and puts its id in RFI_ID.</summary>
        public CEnumerator.ReturnCode CreateRFI(RFIItem oItem)
        {
            try
            {
                if (oItem?.rfiDetails == null) return moTools.Refuse("The RFI (rfiDetails) is missing.");
                Dictionary<string, object> dicValues = Values(oItem.rfiDetails, null);
                if (!Checked(dicValues)) return CEnumerator.ReturnCode.Failure;
                oItem.rfiDetails.RFI_ID = Convert.ToInt64(moData.GetValue("INSERT INTO RFI (" + COLUMNS + ", STATUS, CREATED_BY, CREATED_ON) VALUES (@" + COLUMNS.Replace(",", ", @") +
                    ", 'DRAFT', @USER, datetime('now')) RETURNING RFI_ID", dicValues));
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Checks, without saving, that the RFI may be edited (it is a draft or submitted, not yet sent) with the values the item gives.</summary>
        public CEnumerator.ReturnCode ValidateEditRFI(RFIItem oItem)
        {
            return Step(oItem, "EDIT", new[] { DRAFT, SUBMITTED }, (oId, oRfi, oDetails) =>
                Checked(Values(oDetails, oRfi)) ? CEnumerator.ReturnCode.Success : CEnumerator.ReturnCode.Failure);
        }

        /// <summary>Edits the RFI as ValidateEditRFI checks it: each value the item gives replaces the stored one.</summary>
        public CEnumerator.ReturnCode EditRFI(RFIItem oItem)
        {
            return Step(oItem, "EDIT", new[] { DRAFT, SUBMITTED }, (oId, oRfi, oDetails) =>
            {
                Dictionary<string, object> dicValues = Values(oDetails, oRfi);
                if (!Checked(dicValues)) return CEnumerator.ReturnCode.Failure;
                moData.Execute("UPDATE RFI SET " + string.Join(", ", COLUMNS.Split(',').Select(x => x + " = @" + x)) + ", UPDATED_ON = datetime('now') WHERE RFI_ID = @ID", dicValues);
                moRun.Log(oId, "EDIT", oDetails.REMARKS);
                return CEnumerator.ReturnCode.Success;
            });
        }

        /// <summary>Removes a draft: it is kept as REMOVED and no read shows it.</summary>
        public CEnumerator.ReturnCode RemoveRFI(RFIItem oItem)
        {
            return Step(oItem, "REMOVE", new[] { DRAFT }, (oId, oRfi, oDetails) => SetState(oId, REMOVED, "REMOVE", oDetails.REMARKS));
        }

        /// <summary>The parameters @ID, @USER and one for each column: the item's value, else the stored one.</summary>
        private Dictionary<string, object> Values(RFIDetails oDetails, DataRow oStored)
        {
            Dictionary<string, object> dicValues = COLUMNS.Split(',').ToDictionary(x => "@" + x, x => typeof(RFIDetails).GetProperty(x).GetValue(oDetails) ?? Stored(oStored, x));
            dicValues["@ID"] = oDetails.RFI_ID;
            dicValues["@USER"] = moBaton.Session.UserId;
            return dicValues;
        }

        /// <summary>
        /// Refuses, and gives false, when the subject, project or RFI type is missing, the project
        /// does not exist or does not use the type, or the addressee is no active user.
        /// </summary>
        private bool Checked(Dictionary<string, object> dicValues)
        {
            object oProject = dicValues["@PROJECT_ID"], oType = dicValues["@RFI_TYPE_ID"], oTo = dicValues["@ADDRESSED_TO"];
            string sProblem = string.IsNullOrWhiteSpace(dicValues["@SUBJECT"] as string) ? "The subject (SUBJECT) is required."
                : oProject == null ? "The project (PROJECT_ID) is required." : oType == null ? "The RFI type (RFI_TYPE_ID) is required."
                : moData.GetValue("SELECT 1 FROM PROJECTS WHERE PROJECT_ID = @PROJECT_ID", dicValues) == null ? "Project " + oProject + " does not exist."
                : moData.GetValue("SELECT 1 FROM PROJECT_RFI_TYPES WHERE PROJECT_ID = @PROJECT_ID AND RFI_TYPE_ID = @RFI_TYPE_ID", dicValues) == null
                    ? "Project " + oProject + " does not use the RFI type " + oType + "."
                : oTo != null && ActiveUser(oTo) == null ? "The addressee (ADDRESSED_TO) " + oTo + " is no active user." : null;
            if (sProblem != null) moTools.Refuse(sProblem);
            return sProblem == null;
        }
        #endregion

        #region Workflow
        /// <summary>
        /// Submits a draft to the project's RFI coordinators of its type: a new workflow run, stage
        /// SUBMIT done by the caller, forwarded to the stage COORDINATE of the coordinators.
        /// </summary>
        public CEnumerator.ReturnCode SubmitRFI(RFIItem oItem)
        {
            return Step(oItem, "SUBMIT", new[] { DRAFT }, (oId, oRfi, oDetails) =>
            {
                List<long> lstCoordinators = moData.GetDataSet("SELECT USER_ID FROM PROJECT_RFI_COORDINATORS WHERE PROJECT_ID = @PROJECT AND RFI_TYPE_ID = @TYPE",
                    new Dictionary<string, object> { { "@PROJECT", oRfi["PROJECT_ID"] }, { "@TYPE", oRfi["RFI_TYPE_ID"] } }).Tables[0].Rows.Cast<DataRow>().Select(x => Convert.ToInt64(x[0])).ToList();
                if (lstCoordinators.Count == 0) return moTools.Refuse("Project " + oRfi["PROJECT_ID"] + " has no RFI coordinator for the RFI type " + oRfi["RFI_TYPE_ID"] + ".");
                moRun.Start(oId, "RFI", "SUBMIT", SUBMITTED, "COORDINATE", lstCoordinators);
                Tell(lstCoordinators, oRfi, "was submitted to you to coordinate");
                return SetState(oId, SUBMITTED, "SUBMIT", oDetails.REMARKS);
            });
        }

        /// <summary>
        /// Sends a submitted RFI to its addressee (ADDRESSED_TO as the item gives it, else as stored):
        /// the stage COORDINATE is done and the stage RESPOND of the addressee opens.
        /// </summary>
        public CEnumerator.ReturnCode SendRFI(RFIItem oItem)
        {
            return Step(oItem, "SEND", new[] { SUBMITTED }, (oId, oRfi, oDetails) =>
            {
                object oTo = (object)oDetails.ADDRESSED_TO ?? Stored(oRfi, "ADDRESSED_TO");
                if (oTo == null) return moTools.Refuse("Name the addressee (ADDRESSED_TO) to send RFI " + oId + " to.");
                if (ActiveUser(oTo) == null) return moTools.Refuse("The addressee (ADDRESSED_TO) " + oTo + " is no active user.");
                moData.Execute("UPDATE RFI SET ADDRESSED_TO = @TO WHERE RFI_ID = @ID", new Dictionary<string, object> { { "@ID", oId }, { "@TO", oTo } });
                moRun.EndStages(oId, SENT, "DONE", null, "COORDINATE");
                return Hand(oId, oRfi, "SEND", oDetails.REMARKS, Convert.ToInt64(oTo), "was sent to you for your response");
            });
        }

        /// <summary>Stores the response (RESPONSE) to a sent RFI, or replaces it on a responded one; the stage RESPOND is done.</summary>
        public CEnumerator.ReturnCode UpdateRFIResponse(RFIItem oItem)
        {
            return Step(oItem, "RESPOND", new[] { SENT, RESPONDED }, (oId, oRfi, oDetails) =>
            {
                if (string.IsNullOrWhiteSpace(oDetails.RESPONSE)) return moTools.Refuse("The response (RESPONSE) is required.");
                moData.Execute("UPDATE RFI SET RESPONSE = @RESPONSE, RESPONDED_BY = @USER, RESPONDED_ON = datetime('now') WHERE RFI_ID = @ID",
                    new Dictionary<string, object> { { "@ID", oId }, { "@RESPONSE", oDetails.RESPONSE }, { "@USER", moBaton.Session.UserId } });
                moRun.EndStages(oId, RESPONDED, "DONE", null, "RESPOND");
                return SetState(oId, RESPONDED, "RESPOND", oDetails.RESPONSE);
            });
        }

        /// <summary>Adds a clarification (REMARKS) to the conversation of an RFI in its workflow (submitted, sent or responded).</summary>
        public CEnumerator.ReturnCode AddRFIClarification(RFIItem oItem)
        {
            return Converse(oItem, "CLARIFICATION", "The clarification (REMARKS) is required.", null);
        }

        /// <summary>Closes a responded RFI: its open stages are done and its workflow run completed.</summary>
        public CEnumerator.ReturnCode CloseRFI(RFIItem oItem)
        {
            return Step(oItem, "CLOSE", new[] { RESPONDED }, (oId, oRfi, oDetails) =>
            {
                moRun.EndStages(oId, CLOSED, "DONE", "COMPLETED");
                return SetState(oId, CLOSED, "CLOSE", oDetails.REMARKS);
            });
        }

        /// <summary>Reopens a closed RFI: it is sent again, its run reopened with a new stage RESPOND of the addressee.</summary>
        public CEnumerator.ReturnCode ReOpenRFI(RFIItem oItem)
        {
            return Step(oItem, "REOPEN", new[] { CLOSED }, (oId, oRfi, oDetails) =>
                Hand(oId, oRfi, "REOPEN", oDetails.REMARKS, Convert.ToInt64(oRfi["ADDRESSED_TO"]), "was reopened for your response"));
        }

        /// <summary>
        /// Forwards a submitted or sent RFI to the user FORWARD_TO for input, with a note (REMARKS):
        /// a stage FORWARD of that user opens, which the reply ends.
        /// </summary>
        public CEnumerator.ReturnCode ForwardRFI(RFIItem oItem)
        {
            return Step(oItem, "FORWARD", new[] { SUBMITTED, SENT }, (oId, oRfi, oDetails) =>
            {
                object oName = oDetails.FORWARD_TO == null ? null : ActiveUser(oDetails.FORWARD_TO);
                if (oName == null) return moTools.Refuse(oDetails.FORWARD_TO == null ? "Name the user (FORWARD_TO) to forward RFI " + oId + " to."
                    : "The user (FORWARD_TO) " + oDetails.FORWARD_TO + " is no active user.");
                moRun.AddStage(oId, "FORWARD", new[] { oDetails.FORWARD_TO.Value });
                Tell(new[] { oDetails.FORWARD_TO.Value }, oRfi, "was forwarded to you for your input");
                moRun.Log(oId, "FORWARD TO " + oName, oDetails.REMARKS);
                return CEnumerator.ReturnCode.Success;
            });
        }

        /// <summary>The caller's reply (REMARKS) to an RFI forwarded to them: their open stage FORWARD is done.</summary>
        public CEnumerator.ReturnCode ReplyForwardedRFI(RFIItem oItem)
        {
            return Converse(oItem, "REPLY", "The reply (REMARKS) is required.", "FORWARD");
        }

        /// <summary>
        /// Logs the item's REMARKS (required: sRequired says so) as sAction on an RFI in its workflow;
        /// with sStage, only when the caller's open stage of that name ends with it.
        /// </summary>
        private CEnumerator.ReturnCode Converse(RFIItem oItem, string sAction, string sRequired, string sStage)
        {
            return Step(oItem, sAction, new[] { SUBMITTED, SENT, RESPONDED }, (oId, oRfi, oDetails) =>
            {
                if (string.IsNullOrWhiteSpace(oDetails.REMARKS)) return moTools.Refuse(sRequired);
                if (sStage != null && !moRun.EndStages(oId, sAction, "DONE", null, sStage, true)) return moTools.Refuse("RFI " + oId + " has no open " + sStage + " stage of yours.");
                moRun.Log(oId, sAction, oDetails.REMARKS);
                return CEnumerator.ReturnCode.Success;
            });
        }

        /// <summary>Sends the RFI to the user lTo (a new stage RESPOND of theirs, a mail saying sWhat), logged as sAction.</summary>
        private CEnumerator.ReturnCode Hand(object oId, DataRow oRfi, string sAction, string sRemarks, long lTo, string sWhat)
        {
            moRun.AddStage(oId, "RESPOND", new[] { lTo });
            Tell(new[] { lTo }, oRfi, sWhat);
            return SetState(oId, SENT, sAction, sRemarks);
        }
        #endregion

        #region Reads
        /// <summary>The RFIs that are not removed, with their project, type and users' names, by the request's filters.</summary>
        public CEnumerator.ReturnCode GetRFIList(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            oDataResponse.DataList = moTools.Read(RFI_SQL, "RFI", oDataRequest).DataList;
            return oDataResponse.DataList == null ? CEnumerator.ReturnCode.Failure : CEnumerator.ReturnCode.Success;
        }

        /// <summary>The one RFI that the request's filters name (RFI_ID).</summary>
        public CEnumerator.ReturnCode GetRFIDetails(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            return ReadOne(oDataRequest, ref oDataResponse, false);
        }

        /// <summary>The one RFI that the filters name and its conversation (RFI_CONVERSATION): every action logged in its workflow runs, in order.</summary>
        public CEnumerator.ReturnCode GetRFIConversations(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            return ReadOne(oDataRequest, ref oDataResponse, true);
        }

        private CEnumerator.ReturnCode ReadOne(DataRequest oRequest, ref DataResponse oResponse, bool bConversation)
        {
            oResponse.DataList = moTools.Read(RFI_SQL, "RFI", oRequest).DataList;
            if (oResponse.DataList == null) return CEnumerator.ReturnCode.Failure;
            int iRows = oResponse.DataList["RFI"].Count;
            if (iRows != 1) return moTools.Refuse(iRows == 0 ? "No RFI matches the request." : "The request matches " + iRows + " RFIs; name one by its RFI_ID.");
            if (bConversation)
            {
                oResponse.DataList["RFI_CONVERSATION"] = moTools.DataSetToList(moData.GetDataSet("SELECT C.WF_COMMENT_ID, C.WF_RUN_ID, S.STAGE_NAME, C.ACTION, C.COMMENTS, " +
                    "C.USER_ID, U.USER_NAME, C.COMMENTED_ON FROM WF_COMMENT_LOG C JOIN WF_RUN R ON R.WF_RUN_ID = C.WF_RUN_ID LEFT JOIN WF_RUN_STAGE S ON S.WF_RUN_STAGE_ID = C.WF_RUN_STAGE_ID " +
                    "LEFT JOIN USERS U ON U.USER_ID = C.USER_ID WHERE R.OBJECT_TYPE = 'RFI' AND R.OBJECT_ID = @ID ORDER BY C.WF_COMMENT_ID",
                    Id(oResponse.DataList["RFI"][0].First(x => x.FieldName == "RFI_ID").Value))).Values.Single();
            }
            return CEnumerator.ReturnCode.Success;
        }
        #endregion
    }
}
