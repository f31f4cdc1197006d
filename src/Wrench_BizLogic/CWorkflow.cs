using System;
using System.Linq;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Reads of workflow runs: their comment logs, the users assigned to their stages and their
    /// forwarding from stage to stage. A run is for any object, named by OBJECT_TYPE and
    /// OBJECT_ID; the modules that run workflows write the rows.
    /// </summary>
    public class CWorkflow
    {
        private const string COMMENT_LOG = "SELECT C.WF_COMMENT_ID, C.WF_RUN_ID, R.OBJECT_TYPE, R.OBJECT_ID, C.WF_RUN_STAGE_ID, S.STAGE_NAME, C.USER_ID, U.USER_NAME, " +
            "C.ACTION, C.COMMENTS, C.COMMENTED_ON FROM WF_COMMENT_LOG C JOIN WF_RUN R ON R.WF_RUN_ID = C.WF_RUN_ID " +
            "LEFT JOIN WF_RUN_STAGE S ON S.WF_RUN_STAGE_ID = C.WF_RUN_STAGE_ID LEFT JOIN USERS U ON U.USER_ID = C.USER_ID ORDER BY C.COMMENTED_ON, C.WF_COMMENT_ID";

        private CTools moTools;

        public CWorkflow(ref CBaton oBaton)
        {
            moTools = new CTools(ref oBaton);
        }

        #region Reads
        /// <summary>The comments given in workflow runs, by the request's filters, oldest first.</summary>
        public DataResponse GetWFCommentLogList(DataRequest oRequest)
        {
            return moTools.Read(COMMENT_LOG, "WF_COMMENT_LOG", oRequest);
        }

        /// <summary>The one comment-log entry that the filter WF_COMMENT_ID names.</summary>
        public DataResponse GetWFCommentLogDetails(DataRequest oRequest)
        {
            if (!oRequest.objectProperties.Any(x => "WF_COMMENT_ID".Equals(x.PROPERTY, StringComparison.OrdinalIgnoreCase) && x.PROPERTY_VALUE != null))
            {
                moTools.Refuse("Name the comment-log entry: the filter WF_COMMENT_ID is missing.");
                return new DataResponse();
            }
            DataResponse oResponse = moTools.Read(COMMENT_LOG, "WF_COMMENT_LOG", oRequest);
            if (oResponse.DataList?["WF_COMMENT_LOG"].Count == 0)
            {
                moTools.Refuse("The comment-log entry does not exist.");
                return new DataResponse();
            }
            return oResponse;
        }

        /// <summary>The users assigned to the stages of workflow runs and what each has done, by the request's filters.</summary>
        public DataResponse GetWFRunStageResourceList(DataRequest oRequest)
        {
            return moTools.Read("SELECT SR.WF_RUN_STAGE_ID, S.WF_RUN_ID, R.OBJECT_TYPE, R.OBJECT_ID, S.STAGE_NO, S.STAGE_NAME, SR.USER_ID, U.USER_NAME, SR.ACTION_STATUS, SR.ACTED_ON " +
                "FROM WF_RUN_STAGE_RESOURCE SR JOIN WF_RUN_STAGE S ON S.WF_RUN_STAGE_ID = SR.WF_RUN_STAGE_ID JOIN WF_RUN R ON R.WF_RUN_ID = S.WF_RUN_ID " +
                "LEFT JOIN USERS U ON U.USER_ID = SR.USER_ID ORDER BY S.STAGE_NO, U.USER_NAME", "WF_RUN_STAGE_RESOURCE", oRequest);
        }

        /// <summary>How workflow runs were forwarded from stage to stage, by whom and when, by the request's filters, in order.</summary>
        public DataResponse GetWFForwardedProgress(DataRequest oRequest)
        {
            return moTools.Read("SELECT F.WF_FORWARD_ID, F.WF_RUN_ID, R.OBJECT_TYPE, R.OBJECT_ID, R.STATUS AS RUN_STATUS, F.FROM_STAGE_ID, FS.STAGE_NAME AS FROM_STAGE_NAME, " +
                "F.TO_STAGE_ID, TS.STAGE_NAME AS TO_STAGE_NAME, F.FORWARDED_BY, U.USER_NAME AS FORWARDED_BY_NAME, F.FORWARDED_ON FROM WF_FORWARD F " +
                "JOIN WF_RUN R ON R.WF_RUN_ID = F.WF_RUN_ID LEFT JOIN WF_RUN_STAGE FS ON FS.WF_RUN_STAGE_ID = F.FROM_STAGE_ID " +
                "JOIN WF_RUN_STAGE TS ON TS.WF_RUN_STAGE_ID = F.TO_STAGE_ID LEFT JOIN USERS U ON U.USER_ID = F.FORWARDED_BY ORDER BY F.FORWARDED_ON, F.WF_FORWARD_ID",
                "WF_FORWARDED_PROGRESS", oRequest);
        }
        #endregion
    }
}
