using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Security definitions and the log of the operations done on them. No job of this program
    /// writes them: they are rows of SECURITY and SECURITY_OPERATION_LOG.
    /// </summary>
    public class CSecurity
    {
        private CTools moTools;

        public CSecurity(ref CBaton oBaton)
        {
            moTools = new CTools(ref oBaton);
        }

        #region Reads
        /// <summary>Puts the security definitions that match the request's filters into the response.</summary>
        public CEnumerator.ReturnCode GetSecurityList(DataRequest oRequest, ref DataResponse oResponse)
        {
            oResponse.DataList = moTools.Read("SELECT SECURITY_ID, SECURITY_NAME, SECURITY_LEVEL, DESCRIPTION FROM SECURITY", "SECURITY", oRequest).DataList;
            return oResponse.DataList == null ? CEnumerator.ReturnCode.Failure : CEnumerator.ReturnCode.Success;
        }

        /// <summary>The logged security operations, with their definition and user, by the request's filters, oldest first.</summary>
        public DataResponse GetSecuirtyOperationLog(DataRequest oRequest)
        {
            return moTools.Read("SELECT L.LOG_ID, L.SECURITY_ID, S.SECURITY_NAME, L.OPERATION, L.USER_ID, U.USER_NAME, L.DETAILS, L.LOGGED_ON " +
                "FROM SECURITY_OPERATION_LOG L LEFT JOIN SECURITY S ON S.SECURITY_ID = L.SECURITY_ID LEFT JOIN USERS U ON U.USER_ID = L.USER_ID " +
                "ORDER BY L.LOGGED_ON, L.LOG_ID", "SECURITY_OPERATION_LOG", oRequest);
        }
        #endregion
    }
}
