/*
 * Returns personal-folder details for a gateway request. A new CBaton is shared by reference with
 * access control, diagnostics, CPersonalFolder and the utilities, and the login token is checked
 * before any data is fetched. Every exit runs the finally block, including the early return after
 * a failed login and a caught exception. That block ends diagnostics, runs scheduled processing
 * and puts the process details from ExitHandler into the response.
 */
using System;
using System.Collections.Generic;
using Wrench_BizLogic;
using Wrench_DataContract.Utilities;
using Wrench_MessageBank;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_Gateway
{
    public class PersonalFolder
    {
        #region Private Variables
        /// <summary>
        /// Replaced on each call, and every helper built in the method gets it by reference, so
        /// they all share one message and status state.
        /// </summary>
        private CBaton moBaton;
        #endregion

        public DataResponse GetObjectPersonalFolderDetails(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();

            CPersonalFolder oPersonalFolder = null;
            List<string> oParamList = null;
            List<ProcessDetail> oProcessDetails = new List<ProcessDetail>();
            string sJSONResult = string.Empty;
            bool bRefreshRequired = false;

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);

                oDataResponse.Token = oDataRequest.Token;
                // A failed login returns before any data is read, but the finally block still
                // fills ProcessDetails.
                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bRefreshRequired) == CEnumerator.ReturnCode.FAIL)
                {
                    // Reset token if the token is to be refreshed
                    if (bRefreshRequired)
                        oDataResponse.Token = string.Empty;

                    return oDataResponse;
                }

                oPersonalFolder = new CPersonalFolder(ref moBaton);

                moBaton.Messages.ProcessId = 1;

                oDataResponse.DataList = oPersonalFolder.GetObjectPersonalFolderDetails(oDataRequest, false).DataList;

                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                // The exception is not rethrown: its text is passed as the only parameter of a
                // message-bank message, and the response is still returned.
                oParamList = new List<string>();
                oParamList.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.EXTENDEDMENU, 1, oParamList));
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                CTools oTools = new CTools(ref moBaton);
                CUtility oRoutineUtility = new CUtility(ref moBaton);
                oRoutineUtility.ManageScheduledProcess();

                oTools.ExitHandler(null, ref oProcessDetails);
                oDataResponse.ProcessDetails = oProcessDetails;

                oDiagnostics = null;
                oAccessControl = null;
                oProcessDetails = null;
            }

            return oDataResponse;
        }
    }
}
