using System.Collections.Generic;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Writes the workflow runs of one type of object (WF_RUN rows of OBJECT_TYPE) for the modules
    /// that move their objects through a workflow: the start of a run, its stages with the users
    /// assigned to them, the forwarding from stage to stage and the comment log. The session's user
    /// is the one who acts.
    /// </summary>
    public class CWorkflowRun
    {
        /// <summary>The latest run of the object @ID.</summary>
        private const string RUN = "(SELECT MAX(WF_RUN_ID) FROM WF_RUN WHERE OBJECT_TYPE = @TYPE AND OBJECT_ID = @ID)";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private string msObjectType;

        public CWorkflowRun(ref CBaton oBaton, string sObjectType)
        {
            moBaton = oBaton;
            msObjectType = sObjectType;
        }

        private Dictionary<string, object> Values(object oId) => new Dictionary<string, object> { { "@TYPE", msObjectType }, { "@ID", oId }, { "@USER", moBaton.Session.UserId } };

        /// <summary>
        /// Starts a new run of the object: stage 1 sFirstStage, done by the caller (sAction), forwarded
        /// to the open stage sNextStage of the users lstUsers.
        /// </summary>
        public void Start(object oId, string sWorkflow, string sFirstStage, string sAction, string sNextStage, IEnumerable<long> lstUsers)
        {
            Dictionary<string, object> dicValues = Values(oId);
            dicValues["@WORKFLOW"] = sWorkflow;
            dicValues["@STAGE"] = sFirstStage;
            dicValues["@ACTION"] = sAction;
            moData.Execute("INSERT INTO WF_RUN (OBJECT_TYPE, OBJECT_ID, WORKFLOW_NAME, STATUS, STARTED_ON) VALUES (@TYPE, @ID, @WORKFLOW, 'OPEN', datetime('now')); " +
                "INSERT INTO WF_RUN_STAGE (WF_RUN_ID, STAGE_NO, STAGE_NAME, STATUS) VALUES (" + RUN + ", 1, @STAGE, 'DONE'); " +
                "INSERT INTO WF_RUN_STAGE_RESOURCE (WF_RUN_STAGE_ID, USER_ID, ACTION_STATUS, ACTED_ON) VALUES (last_insert_rowid(), @USER, @ACTION, datetime('now'))", dicValues);
            AddStage(oId, sNextStage, lstUsers);
        }

        /// <summary>
        /// Adds the open stage sStage for the users lstUsers to the latest run, which is open again,
        /// forwarded by the caller from the run's latest open stage (else its last stage).
        /// </summary>
        public void AddStage(object oId, string sStage, IEnumerable<long> lstUsers)
        {
            Dictionary<string, object> dicValues = Values(oId);
            dicValues["@STAGE"] = sStage;
            dicValues["@USERS"] = "[" + string.Join(",", lstUsers) + "]";
            dicValues["@FROM"] = moData.GetValue("SELECT WF_RUN_STAGE_ID FROM WF_RUN_STAGE WHERE WF_RUN_ID = " + RUN + " ORDER BY STATUS = 'OPEN' DESC, STAGE_NO DESC LIMIT 1", dicValues);
            dicValues["@TO"] = moData.GetValue("INSERT INTO WF_RUN_STAGE (WF_RUN_ID, STAGE_NO, STAGE_NAME, STATUS) SELECT WF_RUN_ID, MAX(STAGE_NO) + 1, @STAGE, 'OPEN' " +
                "FROM WF_RUN_STAGE WHERE WF_RUN_ID = " + RUN + " RETURNING WF_RUN_STAGE_ID", dicValues);
            moData.Execute("INSERT OR IGNORE INTO WF_RUN_STAGE_RESOURCE (WF_RUN_STAGE_ID, USER_ID) SELECT @TO, value FROM json_each(@USERS); " +
                "INSERT INTO WF_FORWARD (WF_RUN_ID, FROM_STAGE_ID, TO_STAGE_ID, FORWARDED_BY, FORWARDED_ON) VALUES (" + RUN + ", @FROM, @TO, @USER, datetime('now')); " +
                "UPDATE WF_RUN SET STATUS = 'OPEN' WHERE WF_RUN_ID = " + RUN, dicValues);
        }

        /// <summary>
        /// Logs an action on the object in its latest run (nothing before its first run), at the
        /// stage named after the action, else at the last stage.
        /// </summary>
        public void Log(object oId, string sAction, string sComments)
        {
            Dictionary<string, object> dicValues = Values(oId);
            dicValues["@ACTION"] = sAction;
            dicValues["@COMMENTS"] = sComments;
            moData.Execute("INSERT INTO WF_COMMENT_LOG (WF_RUN_ID, WF_RUN_STAGE_ID, USER_ID, ACTION, COMMENTS, COMMENTED_ON) SELECT WF_RUN_ID, WF_RUN_STAGE_ID, @USER, @ACTION, " +
                "@COMMENTS, datetime('now') FROM WF_RUN_STAGE WHERE WF_RUN_ID = " + RUN + " ORDER BY STAGE_NAME = @ACTION DESC, STAGE_NO DESC LIMIT 1", dicValues);
        }

        /// <summary>
        /// Ends the open stages of the latest run, only those named sStage when it is given, and only
        /// those the caller is assigned to when bAssigned: the caller acted (sAction) on each, which
        /// takes sStageStatus, and the run takes sRunStatus (null keeps it). False when none was open.
        /// </summary>
        public bool EndStages(object oId, string sAction, string sStageStatus, string sRunStatus, string sStage = null, bool bAssigned = false)
        {
            Dictionary<string, object> dicValues = Values(oId);
            dicValues["@ACTION"] = sAction;
            dicValues["@STATUS"] = sStageStatus;
            dicValues["@RUN"] = sRunStatus;
            dicValues["@STAGE"] = sStage;
            dicValues["@ASSIGNED"] = bAssigned;
            dicValues["@STAGES"] = moData.GetValue("SELECT json_group_array(WF_RUN_STAGE_ID) FROM WF_RUN_STAGE S WHERE WF_RUN_ID = " + RUN + " AND STATUS = 'OPEN' " +
                "AND STAGE_NAME = COALESCE(@STAGE, STAGE_NAME) AND (NOT @ASSIGNED OR EXISTS (SELECT 1 FROM WF_RUN_STAGE_RESOURCE R WHERE R.WF_RUN_STAGE_ID = S.WF_RUN_STAGE_ID AND R.USER_ID = @USER))",
                dicValues);
            moData.Execute("INSERT OR REPLACE INTO WF_RUN_STAGE_RESOURCE (WF_RUN_STAGE_ID, USER_ID, ACTION_STATUS, ACTED_ON) SELECT value, @USER, @ACTION, datetime('now') FROM json_each(@STAGES); " +
                "UPDATE WF_RUN_STAGE SET STATUS = @STATUS WHERE WF_RUN_STAGE_ID IN (SELECT value FROM json_each(@STAGES)); " +
                "UPDATE WF_RUN SET STATUS = COALESCE(@RUN, STATUS) WHERE WF_RUN_ID = " + RUN, dicValues);
            return (string)dicValues["@STAGES"] != "[]";
        }
    }
}
