/*
 * Serves four workflow lookups: comment log list, comment log details, run stage resources and
 * forwarded progress. Each method wraps one call on CWorkflow in the same envelope. It creates a
 * new CBaton and hands it by reference to access control, diagnostics and the workflow object,
 * then logs entry. Next it checks the token's login for the WorkflowManagement module and Workflow
 * submodule, and copies only the DataList from the business result. The finally block logs exit,
 * runs scheduled-process handling and attaches process details, so those details reach the caller
 * on login failure, on success and after a caught exception.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Wrench_BizLogic;
using Wrench_Shared;
using Wrench_DataContract.Utilities;
using Wrench_Utilities;
using static Wrench_Shared.CEnumerator;

namespace Wrench_Gateway
{
    public class Workflow
    {
        /// <summary>
        /// Shared state for the current call. Each public method replaces it with a new CBaton
        /// before building its helpers, so every helper in one call reads and writes the same
        /// messages and status.
        /// </summary>
        private CBaton moBaton;
        public Workflow()
        {
            
        }

        /// <summary>
        /// Returns the workflow comment log list for the request, or a response with no DataList if
        /// login fails or the business call throws.
        /// </summary>
        public DataResponse GetWFCommentLogList(DataRequest oGetWFCommentLogListRequest)
        {
            // Must be created before the helpers below, because each helper takes the baton by
            // reference at construction.
            moBaton = new CBaton();
            bool lbNewToken = false;
            DataResponse odataResponse = new DataResponse();
            string lcUserName = string.Empty;
            string lcUserNumber = string.Empty;
            string lcToken = string.Empty;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            CWorkflow oCWorkflow = new CWorkflow(ref moBaton);
            List<ProcessDetail> laProcessDetails = new List<ProcessDetail>();
            // Starts as GeneralException and is only used to stamp the baton's status when login
            // is rejected.
            ReturnCode lnProcessStatus = ReturnCode.GeneralException;
            List<string> laAuthorizedModules = new List<string>();
            try
            {

                // Paired with the ExitFunction call in finally, so entry and exit are both logged
                // even on the early return.
                oCDiagnostics.WrenchDiagnosis(DiagnosisTrigger.EnterFunction);
                odataResponse.Token = oGetWFCommentLogListRequest.Token;
                // Only a GeneralException result counts as a rejected login; any other return code
                // lets the request continue. ManageLogin may also set lbNewToken.
                if (oCAccessControl.ManageLogin(odataResponse.Token, ref lbNewToken, true, Modules.WorkflowManagement, SubModules.Workflow, false) == ReturnCode.GeneralException)
                {
                    // If login failed and the token was flagged as new, the caller gets an empty
                    // token back instead of the one it sent.
                    if (lbNewToken)
                    {
                        odataResponse.Token = string.Empty;
                    }
                    // Records the failure status on the baton before returning. The finally block
                    // still runs after this return and fills ProcessDetails on the same response
                    // object.
                    moBaton.Messages.ProcessStatus = (int)lnProcessStatus;
                    return odataResponse;
                }
                // Set on the baton just before the business call, and not on the rejected-login
                // path.
                moBaton.Messages.ProcessId = 1;
                // Only DataList is copied from the business-layer response. Other fields of that
                // result are dropped, and the token stays as set above.
                odataResponse.DataList = oCWorkflow.GetWFCommentLogList(oGetWFCommentLogListRequest).DataList;
            }
            catch (Exception ex)
            {
                // The exception is recorded as a baton message and not rethrown, so the caller
                // still receives a normal response with DataList left unset.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(DiagnosisTrigger.ExitFunction);
                // Created here rather than at the top so they pick up the baton in its final state
                // after the business call or the failure.
                CTools oCTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // Takes the list by reference and may fill or replace it. The response is given
                // the list only after this call returns.
                oCTools.ExitHandler(null, ref laProcessDetails);
                // The response keeps its own reference to the list, so nulling the local below
                // does not clear what the caller receives.
                odataResponse.ProcessDetails = laProcessDetails;
                // Dropping these references happens last, after everything that needs them has
                // run.
                oCAccessControl = null;
                oCDiagnostics = null;
                oCWorkflow = null;
                laProcessDetails = null;
            }
            return odataResponse;
        }

        /// <summary>
        /// Returns the detail records for a workflow comment log. Access check, error handling and
        /// exit processing are the same as in the list method above.
        /// </summary>
        public DataResponse GetWFCommentLogDetails(DataRequest oGetWFCommentLogDetailsRequest)
        {
            moBaton = new CBaton();
            bool lbNewToken = false;
            DataResponse odataResponse = new DataResponse();
            string lcUserName = string.Empty;
            string lcUserNumber = string.Empty;
            string lcToken = string.Empty;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            CWorkflow oCWorkflow = new CWorkflow(ref moBaton);
            List<ProcessDetail> laProcessDetails = new List<ProcessDetail>();
            ReturnCode lnProcessStatus = ReturnCode.GeneralException;
            List<string> laAuthorizedModules = new List<string>();
            try
            {

                oCDiagnostics.WrenchDiagnosis(DiagnosisTrigger.EnterFunction);
                odataResponse.Token = oGetWFCommentLogDetailsRequest.Token;
                if (oCAccessControl.ManageLogin(odataResponse.Token, ref lbNewToken, true, Modules.WorkflowManagement, SubModules.Workflow, false) == ReturnCode.GeneralException)
                {
                    if (lbNewToken)
                    {
                        odataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnProcessStatus;
                    return odataResponse;
                }
                moBaton.Messages.ProcessId = 1;
                // Passes the whole request through unchanged, so any filtering by log identifier
                // happens in CWorkflow.
                odataResponse.DataList = oCWorkflow.GetWFCommentLogDetails(oGetWFCommentLogDetailsRequest).DataList;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(DiagnosisTrigger.ExitFunction);
                CTools oCTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref laProcessDetails);
                odataResponse.ProcessDetails = laProcessDetails;
                oCAccessControl = null;
                oCDiagnostics = null;
                oCWorkflow = null;
                laProcessDetails = null;
            }
            return odataResponse;
        }

        /// <summary>
        /// Returns the resources assigned to a workflow run stage. Login uses the same module and
        /// submodule, so one permission covers all four methods.
        /// </summary>
        public DataResponse GetWFRunStageResourceList(DataRequest oWFRunStageResourceListRequest)
        {
            moBaton = new CBaton();
            bool lbNewToken = false;
            DataResponse odataResponse = new DataResponse();
            string lcUserName = string.Empty;
            string lcUserNumber = string.Empty;
            string lcToken = string.Empty;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            CWorkflow oCWorkflow = new CWorkflow(ref moBaton);
            List<ProcessDetail> laProcessDetails = new List<ProcessDetail>();
            ReturnCode lnProcessStatus = ReturnCode.GeneralException;
            List<string> laAuthorizedModules = new List<string>();
            try
            {

                oCDiagnostics.WrenchDiagnosis(DiagnosisTrigger.EnterFunction);
                odataResponse.Token = oWFRunStageResourceListRequest.Token;
                if (oCAccessControl.ManageLogin(odataResponse.Token, ref lbNewToken, true, Modules.WorkflowManagement, SubModules.Workflow, false) == ReturnCode.GeneralException)
                {
                    if (lbNewToken)
                    {
                        odataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnProcessStatus;
                    return odataResponse;
                }
                moBaton.Messages.ProcessId = 1;
                // The request reaches CWorkflow.GetWFRunStageResourceList only after ManageLogin
                // has returned something other than GeneralException.
                odataResponse.DataList = oCWorkflow.GetWFRunStageResourceList(oWFRunStageResourceListRequest).DataList;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(DiagnosisTrigger.ExitFunction);
                CTools oCTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref laProcessDetails);
                odataResponse.ProcessDetails = laProcessDetails;
                oCAccessControl = null;
                oCDiagnostics = null;
                oCWorkflow = null;
                laProcessDetails = null;
            }
            return odataResponse;
        }

        /// <summary>
        /// Returns progress for forwarded workflow items in the same envelope. ProcessDetails is
        /// still attached if the token is rejected or the call throws.
        /// </summary>
        public DataResponse GetWFForwardedProgress(DataRequest oWFDetailsRequest)
        {
            moBaton = new CBaton();
            bool lbNewToken = false;
            DataResponse odataResponse = new DataResponse();
            string lcUserName = string.Empty;
            string lcUserNumber = string.Empty;
            string lcToken = string.Empty;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            CWorkflow oCWorkflow = new CWorkflow(ref moBaton);
            List<ProcessDetail> laProcessDetails = new List<ProcessDetail>();
            ReturnCode lnProcessStatus = ReturnCode.GeneralException;
            List<string> laAuthorizedModules = new List<string>();
            try
            {

                oCDiagnostics.WrenchDiagnosis(DiagnosisTrigger.EnterFunction);
                odataResponse.Token = oWFDetailsRequest.Token;
                if (oCAccessControl.ManageLogin(odataResponse.Token, ref lbNewToken, true, Modules.WorkflowManagement, SubModules.Workflow, false) == ReturnCode.GeneralException)
                {
                    if (lbNewToken)
                    {
                        odataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnProcessStatus;
                    return odataResponse;
                }
                moBaton.Messages.ProcessId = 1;
                // As in the other methods, only DataList is taken from the CWorkflow result.
                odataResponse.DataList = oCWorkflow.GetWFForwardedProgress(oWFDetailsRequest).DataList;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(DiagnosisTrigger.ExitFunction);
                CTools oCTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref laProcessDetails);
                odataResponse.ProcessDetails = laProcessDetails;
                oCAccessControl = null;
                oCDiagnostics = null;
                oCWorkflow = null;
                laProcessDetails = null;
            }
            // Reached after the finally block, on success or after a caught exception. The early
            // login-failure path returns inside try instead.
            return odataResponse;
        }
    }
}
