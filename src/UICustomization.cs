/*
 * Gateway entry points for custom UI definitions. Two methods apply batches of UI or
 * UI-object-link changes one item at a time, and two read a UI list or UI details into a
 * DataResponse. Each call starts a new CBaton, shares it by reference with access control,
 * diagnostics, CUICustomization and the utilities, and checks the login token before any work.
 * Exceptions are caught into the baton's messages rather than rethrown. The finally block always
 * ends diagnostics, runs scheduled processing and attaches the ExitHandler process details to the
 * response, even after an early return on a failed login.
 */
using System;
using System.Collections.Generic;
using Wrench_BizLogic;
using Wrench_DataContract.UICustomization;
using Wrench_DataContract.Utilities;
using Wrench_MessageBank;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_Gateway
{
    public class UICustomization
    {
        #region Private Variables
        /// <summary>
        /// Created anew by every public method, so state from one call never carries into the next;
        /// all helpers built in a call receive this same instance by reference.
        /// </summary>
        private CBaton moBaton;
        #endregion

        /// <summary>
        /// Applies each entry of customUIs in order and adds one ObjectInfo per entry, so the
        /// response list follows request order. The ProcessStatus left in the baton is the one from
        /// the last entry processed.
        /// </summary>
        public ProcessResponse ManageCustomUI(CustomUIRequest oCustomUIRequest)
        {
            moBaton = new CBaton();

            bool bRefreshRequired = false;
            string sJSONResult = string.Empty;
            string sFileName = string.Empty;
            string sLayout = string.Empty;

            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CUICustomization oCUICustomization = new CUICustomization(ref moBaton);

            List<ProcessDetail> oProcessDetails = new List<ProcessDetail>();
            // Starts at FAIL, so a rejected login reports FAIL as the process status; inside the
            // loop it is replaced by each item's result.
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.FAIL;
            List<string> oParamList = new List<string>();
            int iIndex = 0;

            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);

                oProcessResponse.Token = oCustomUIRequest.Token;
                if (oAccessControl.ManageLogin(oProcessResponse.Token, ref bRefreshRequired) == CEnumerator.ReturnCode.FAIL)
                {
                    // Reset token if the token is to be refreshed
                    if (bRefreshRequired)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }

                // A null customUIs throws here and is caught below. An empty list leaves
                // ObjectInfo null, and this method never sets ProcessStatus on that path.
                for (iIndex = 0; iIndex < oCustomUIRequest.customUIs.Count; iIndex++)
                {
                    // Set before each item's call so the baton ties the following status to that
                    // entry's process id.
                    moBaton.Messages.ProcessId = (int)oCustomUIRequest.customUIs[iIndex].PROCESS_ID;
                    eReturnCode = oCUICustomization.ManageCustomUI(oCustomUIRequest.customUIs[iIndex]);

                    // The list is created only on the first item; the braced block below is not
                    // governed by this if and runs for every item.
                    if (oProcessResponse.ObjectInfo == null)
                        oProcessResponse.ObjectInfo = new List<Wrench_DataContract.Utilities.ObjectInfo>();
                    {
                        // A null UI_ID becomes ObjectId -1, so each result can still be paired
                        // with its PROCESS_ID.
                        oProcessResponse.ObjectInfo.Add(new Wrench_DataContract.Utilities.ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oCustomUIRequest.customUIs[iIndex].uiHeaderInfo.UI_ID ?? -1),
                            ProcessId = Convert.ToInt32(oCustomUIRequest.customUIs[iIndex].PROCESS_ID)
                        });
                    }

                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                }
            }
            catch (Exception ex)
            {
                // Only the raw exception text is added here, while the read methods wrap it in a
                // message-bank message. ObjectInfo entries added before the failure stay in the
                // response.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                CTools oTools = new CTools(ref moBaton);
                CUtility oRoutineUtility = new CUtility(ref moBaton);
                oRoutineUtility.ManageScheduledProcess();

                // ExitHandler receives oProcessDetails by reference. Assigning the list to the
                // response afterwards makes the details present on every exit path.
                oTools.ExitHandler(null, ref oProcessDetails);
                oProcessResponse.ProcessDetails = oProcessDetails;

                oAccessControl = null;
                oDiagnostics = null;
                oCUICustomization = null;
                oProcessDetails = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// Follows the same batch flow as ManageCustomUI for the uiS entries, but returns no
        /// ObjectInfo; only the last entry's status remains in the baton.
        /// </summary>
        public ProcessResponse ManageUIObjectLInks(UIObjectLinkRequest oUIObjectLinkRequest)
        {
            moBaton = new CBaton();

            bool bRefreshRequired = false;
            string sJSONResult = string.Empty;
            string sFileName = string.Empty;
            string sLayout = string.Empty;

            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CUICustomization oCUICustomization = new CUICustomization(ref moBaton);

            List<ProcessDetail> oProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.FAIL;
            List<string> oParamList = new List<string>();
            int iIndex = 0;

            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);

                oProcessResponse.Token = oUIObjectLinkRequest.Token;
                if (oAccessControl.ManageLogin(oProcessResponse.Token, ref bRefreshRequired) == CEnumerator.ReturnCode.FAIL)
                {
                    // Reset token if the token is to be refreshed
                    if (bRefreshRequired)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }

                // A null uiS throws and is caught. An empty list does no work, and this method
                // never sets ProcessStatus on that path.
                for (iIndex = 0; iIndex < oUIObjectLinkRequest.uiS.Count; iIndex++)
                {
                    moBaton.Messages.ProcessId = (int)oUIObjectLinkRequest.uiS[iIndex].PROCESS_ID;
                    eReturnCode = oCUICustomization.ManageUIObjectLInks(oUIObjectLinkRequest.uiS[iIndex]);
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                }
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                CTools oTools = new CTools(ref moBaton);
                CUtility oRoutineUtility = new CUtility(ref moBaton);
                oRoutineUtility.ManageScheduledProcess();

                oTools.ExitHandler(null, ref oProcessDetails);
                oProcessResponse.ProcessDetails = oProcessDetails;

                oAccessControl = null;
                oDiagnostics = null;
                oCUICustomization = null;
                oProcessDetails = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// Reads the UI list: CUICustomization fills the response passed by reference, and its
        /// return code becomes the process status under process id 1.
        /// </summary>
        public DataResponse GetUIList(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();

            CUICustomization oCUICustomization = null;
            List<string> oParamList = null;
            List<ProcessDetail> oProcessDetails = new List<ProcessDetail>();
            bool bRefreshRequired = false;
            string jsonResult = string.Empty;

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);

                oDataResponse.Token = oDataRequest.Token;
                // On a failed login this returns without setting ProcessStatus, unlike the two
                // batch methods, which set it to FAIL first.
                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bRefreshRequired) == CEnumerator.ReturnCode.FAIL)
                {
                    // Reset token if the token is to be refreshed
                    if (bRefreshRequired)
                        oDataResponse.Token = string.Empty;

                    return oDataResponse;
                }

                oCUICustomization = new CUICustomization(ref moBaton);

                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)oCUICustomization.GetUIList(oDataRequest, ref oDataResponse);
            }
            catch (Exception ex)
            {
                oParamList = new List<string>();
                oParamList.Add(ex.Message);
                // The exception text is the single parameter of message 1 of the EXCELGATEWAY
                // module.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.EXCELGATEWAY, 1, oParamList));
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
                // Nulling the parameter clears only this method's copy of the reference; the
                // caller's request object is unaffected.
                oDataRequest = null;
                oAccessControl = null;
                oProcessDetails = null;
                oCUICustomization = null;
            }

            return oDataResponse;
        }

        /// <summary>
        /// Mirrors GetUIList but asks CUICustomization for UI details. Which UI is read depends on
        /// the request contents, which this gateway does not inspect.
        /// </summary>
        public DataResponse GetUIDetails(DataRequest oDataRequest)
        {

            moBaton = new CBaton();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();

            CUICustomization oCUICustomization = null;
            List<string> oParamList = null;
            List<ProcessDetail> oProcessDetails = new List<ProcessDetail>();
            bool bRefreshRequired = false;
            string jsonResult = string.Empty;

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);

                oDataResponse.Token = oDataRequest.Token;
                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bRefreshRequired) == CEnumerator.ReturnCode.FAIL)
                {
                    // Reset token if the token is to be refreshed
                    if (bRefreshRequired)
                        oDataResponse.Token = string.Empty;

                    return oDataResponse;
                }

                oCUICustomization = new CUICustomization(ref moBaton);

                moBaton.Messages.ProcessId = 1;
                // The business call may replace the response object through ref, so ProcessDetails
                // is later attached to whatever oDataResponse then refers to.
                moBaton.Messages.ProcessStatus = (int)oCUICustomization.GetUIDetails(oDataRequest, ref oDataResponse);
            }
            catch (Exception ex)
            {
                oParamList = new List<string>();
                oParamList.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.EXCELGATEWAY, 1, oParamList));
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
                oDataRequest = null;
                oAccessControl = null;
                oProcessDetails = null;
                oCUICustomization = null;
            }

            return oDataResponse;
        }
    }
}
