/*
 * Exposes the delegation operations as gateway methods that all follow one envelope. Each call
 * builds a fresh CBaton and passes it by ref to CAccessControl, CDiagnostics, CDelegation and the
 * exit helpers. It then checks the request token with ManageLogin, hands the work to CDelegation,
 * and runs the EXIT diagnosis and exit handler in finally so ProcessDetails is always filled. The
 * write methods (manage, cancel, complete) record each CDelegation return code on the baton and
 * return a ProcessResponse. The read methods let CDelegation fill a DataResponse by ref.
 * Exceptions are caught and turned into baton messages rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using Wrench_BizLogic;
using Wrench_DataContract.Delegation;
using Wrench_DataContract.Utilities;
using Wrench_MessageBank;
using Wrench_Shared;
using Wrench_Utilities;
namespace Wrench_Gateway
{
    public class Delegation
    {
        /// <summary>
        /// Shared context for one call: every helper receives it by ref, and each public method
        /// replaces it first so messages and process status from an earlier call do not leak in.
        /// Because it is an instance field, overlapping calls on the same instance share it.
        /// </summary>
        private CBaton moBaton;
        /// <summary>
        /// Create Delegation of  Articles/Packages/Personnel.         
        /// </summary>   
        /// <param name="oDelegationRequest">DelegationRequest object.</param>
        /// <returns>ProcessResponse object.</returns>
        /// <references>
        /// Wrench_BizLogic.CAccessControl.ManageLogin
        /// Wrench_Utilities.CDiagnostics.WrenchDiagnosis       
        /// Wrench_BizLogic.CDelegation.ManageDelegation
        /// </references>

        public ProcessResponse ManageDelegation(DelegationRequest oDelegationRequest)
        {
            moBaton = new CBaton();
            // Set by ManageLogin through ref; it is only read on a failed login, to decide whether
            // the echoed token must be blanked.
            bool isNewToken = false;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CDelegation oDelegation = new CDelegation(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            // Starts at FAILED so a rejected login reports failure; with an empty delegation list
            // the loop never runs and this method assigns no ProcessStatus at all.
            CEnumerator.ReturnCode enReturnCode = CEnumerator.ReturnCode.FAILED;
            int iLoop = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ENTRY);
                // Echoing the caller's token lets the client keep its session unless the
                // failed-login branch clears it.
                oProcessResponse.Token = oDelegationRequest.Token;

                // Any result other than FAILED counts as a valid session.
                if (oAccessControl.ManageLogin(oProcessResponse.Token, ref isNewToken) == CEnumerator.ReturnCode.FAILED)
                {
                    // Only when ManageLogin flagged the token as new is it emptied in the
                    // response; otherwise the caller's original token is sent back even though
                    // login failed.
                    if (isNewToken)
                        oProcessResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)enReturnCode;
                    // Returning inside try still runs finally, so a rejected login still gets the
                    // EXIT diagnosis, the exit handler and filled ProcessDetails.
                    return oProcessResponse;
                }

                // Items are handled in request order; an exception on any item jumps to catch, so
                // later items in the list are not processed at all.
                for (iLoop = 0; iLoop < oDelegationRequest.delegation.Count; iLoop++)
                {
                    // ProcessId is assigned before the CDelegation call so the messages that call
                    // raises on the shared baton belong to this item's process.
                    moBaton.Messages.ProcessId = oDelegationRequest.delegation[iLoop].PROCESS_ID.Value;
                    enReturnCode = oDelegation.ManageDelegation(oDelegationRequest.delegation[iLoop]);
                    // Created lazily, so ObjectInfo stays null when the request has no items or
                    // login fails; callers must handle a null list.
                    if (oProcessResponse.ObjectInfo == null)
                        oProcessResponse.ObjectInfo = new List<ObjectInfo>();
                    // Read after ManageDelegation returns, so it reflects the item at that point.
                    // For example, DELEGATION_ID 42 with PROCESS_ID 3 yields ObjectId 42,
                    // ProcessId 3, and a null DELEGATION_ID yields ObjectId -1. One entry is added
                    // per item regardless of its return code.
                    oProcessResponse.ObjectInfo.Add(new ObjectInfo { ObjectId = oDelegationRequest.delegation[iLoop].delegationDetails.DELEGATION_ID != null ? Convert.ToInt32(oDelegationRequest.delegation[iLoop].delegationDetails.DELEGATION_ID) : -1, ProcessId = Convert.ToInt32(oDelegationRequest.delegation[iLoop].PROCESS_ID) });
                    // Each item's own return code is assigned after it is processed, so the status
                    // reported for a process matches the item that just ran.
                    moBaton.Messages.ProcessStatus = (int)enReturnCode;
                }
            }
            catch (Exception ex)
            {
                // Only the raw exception text is recorded here, whereas the read methods wrap it
                // in a DELEGATION G_UNEXPECTED_ERROR message through CMsgManager.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Runs on every exit path, whether the method returned early, finished the loop or
                // threw.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                // Exit Handler
                CTools oExitHandlingObj = new CTools(ref moBaton);
                CUtility objUtil = new CUtility(ref moBaton);
                // ManageScheduledProcess(false) is called before ExitHandler, and both use the
                // same baton as the work above.
                objUtil.ManageScheduledProcess(false);
                // The detail list is passed by ref, so ExitHandler may fill it or replace it; the
                // response takes whatever the variable holds afterwards.
                oExitHandlingObj.ExitHandler(null, ref lstProcessDetail);
                oProcessResponse.ProcessDetails = lstProcessDetail;

                //Clear Objects
                oAccessControl = null;
                oDiagnostics = null;
                oDelegation = null;
                // Nulling the local does not empty the response, because ProcessDetails already
                // holds its own reference to the list.
                lstProcessDetail = null;
            }

            // Reached after the loop finishes or after an exception was logged, never after the
            // early login return, which left from inside try.
            return oProcessResponse;
        }

        /// <summary>
        /// Cancel Delegation of  Articles.         
        /// </summary>   
        /// <param name="oDelegationRequest">DelegationRequest object.</param>
        /// <returns>ProcessResponse object.</returns>
        /// <references>
        /// Wrench_BizLogic.CAccessControl.ManageLogin
        /// Wrench_Utilities.CDiagnostics.WrenchDiagnosis       
        /// Wrench_BizLogic.CDelegation.CancelDelegation
        /// </references>

        public ProcessResponse CancelDelegation(DelegationRequest oDelegationRequest)
        {
            // Same envelope as ManageDelegation, but no ObjectInfo is built, so the response
            // carries only the token and ProcessDetails.
            moBaton = new CBaton();
            bool isNewToken = false;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CDelegation oDelegation = new CDelegation(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            // Stays FAILED and is recorded only on a rejected login; an empty list leaves
            // ProcessStatus unset by this method.
            CEnumerator.ReturnCode enReturnCode = CEnumerator.ReturnCode.FAILED;
            int iLoop = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ENTRY);
                oProcessResponse.Token = oDelegationRequest.Token;

                if (oAccessControl.ManageLogin(oProcessResponse.Token, ref isNewToken) == CEnumerator.ReturnCode.FAILED)
                {
                    if (isNewToken)
                        oProcessResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)enReturnCode;
                    return oProcessResponse;
                }

                // As in ManageDelegation, each item is tagged with its own ProcessId before
                // cancelling, and any exception stops the remaining items.
                for (iLoop = 0; iLoop < oDelegationRequest.delegation.Count; iLoop++)
                {
                    moBaton.Messages.ProcessId = oDelegationRequest.delegation[iLoop].PROCESS_ID.Value;
                    // Each item's cancel result is kept only through ProcessStatus; nothing per
                    // item is added to the response.
                    enReturnCode = oDelegation.CancelDelegation(oDelegationRequest.delegation[iLoop]);
                    moBaton.Messages.ProcessStatus = (int)enReturnCode;
                }
            }
            catch (Exception ex)
            {
                // Records the raw exception message, matching ManageDelegation and unlike the
                // wrapped error of the read methods.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                // Exit Handler
                CTools oExitHandlingObj = new CTools(ref moBaton);
                CUtility objUtil = new CUtility(ref moBaton);
                objUtil.ManageScheduledProcess(false);
                oExitHandlingObj.ExitHandler(null, ref lstProcessDetail);
                oProcessResponse.ProcessDetails = lstProcessDetail;

                //Clear Objects
                oAccessControl = null;
                oDiagnostics = null;
                oDelegation = null;
                lstProcessDetail = null;
            }

            return oProcessResponse;
        }


        /// <summary>
        /// Get Delegation Item List/Get Department-Users-Location Lis        
        /// 
        /// Get User-Department Associated Delegation/All Delegations
        /// or All Users-Locations-Departments
        /// </summary>
        /// <param name="oDataRequest">DataRequest object</param>
        /// <returns>DataResponse object</returns>        
        /// <reference>
        /// Wrench_BizLogic.CDelegation.GetDelegationItemList
        /// </reference>
        /// 
        public DataResponse GetDelegationItemList(DataRequest oDataRequest)
        {
            // Read path: CDelegation fills the DataResponse by ref, and a rejected login returns
            // without setting any ProcessId or ProcessStatus.
            moBaton = new CBaton();
            bool isNewToken = false;
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CDelegation oDelegation = new CDelegation(ref moBaton);
            // Only built in catch, to carry the exception text as the single message argument.
            List<string> args = null;
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton); //AccessControler obj
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ENTRY);
                oDataResponse.Token = oDataRequest.Token;

                if (oAccessControl.ManageLogin(oDataResponse.Token, ref isNewToken) == CEnumerator.ReturnCode.FAILED)
                {
                    if (isNewToken)
                        oDataResponse.Token = string.Empty;
                    // Leaves before ProcessId is assigned, so the exit handler in finally runs
                    // without a process set by this method.
                    return oDataResponse;
                }
                //to create complete process trail for Delegation Item List
                moBaton.Messages.ProcessId = 1;
                // Preset to FAILED, and this method assigns no other value afterwards; any change
                // has to come from the CDelegation call below.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILED;

                // The response is passed by ref so CDelegation can fill or replace it; on either
                // branch the same variable is returned after finally sets ProcessDetails.
                if (oDelegation.GetDelegationItemList(oDataRequest, ref oDataResponse) != CEnumerator.ReturnCode.SUCCESS)
                    return oDataResponse;

            }
            catch (Exception ex)
            {
                args = new List<string> { ex.Message };
                // Wraps the exception text as argument of the DELEGATION module's
                // G_UNEXPECTED_ERROR message with type ERROR, so it reaches the caller through the
                // exit handler's details.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.DELEGATION, (int)CEnumerator.MessageID.G_UNEXPECTED_ERROR, args, (int)CEnumerator.MessageType.ERROR));
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                // Exit Handler
                CTools oExitHandlingObj = new CTools(ref moBaton);
                CUtility objUtil = new CUtility(ref moBaton);
                objUtil.ManageScheduledProcess(false);
                oExitHandlingObj.ExitHandler(null, ref lstProcessDetail);
                // Assigned to whatever object oDataResponse references after the ref call, so a
                // response replaced by CDelegation still receives the details.
                oDataResponse.ProcessDetails = lstProcessDetail;

                //Clear objects
                oDiagnostics = null;
                oDelegation = null;
                oAccessControl = null;
                lstProcessDetail = null;

            }
            return oDataResponse;
        }

        public DataResponse GetDelegationList(DataRequest oDataRequest)
        {
            // Same envelope as GetDelegationItemList, differing only in calling
            // CDelegation.GetDelegationList with the same request and ref response.
            moBaton = new CBaton();
            bool isNewToken = false;
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CDelegation oDelegation = new CDelegation(ref moBaton);
            List<string> args = null;
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton); //AccessControler obj
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ENTRY);
                oDataResponse.Token = oDataRequest.Token;

                // On a failed login no process trail is started here, so only the token handling
                // and the finally block affect the response.
                if (oAccessControl.ManageLogin(oDataResponse.Token, ref isNewToken) == CEnumerator.ReturnCode.FAILED)
                {
                    if (isNewToken)
                        oDataResponse.Token = string.Empty;
                    return oDataResponse;
                }
                //to create complete process trail for Delegation List
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILED;

                // The SUCCESS check decides only whether to return inside try or after finally;
                // both paths return this response with ProcessDetails set.
                if (oDelegation.GetDelegationList(oDataRequest, ref oDataResponse) != CEnumerator.ReturnCode.SUCCESS)
                    return oDataResponse;

            }
            catch (Exception ex)
            {
                args = new List<string> { ex.Message };
                // Same wrapping as GetDelegationItemList, so every read method reports unexpected
                // errors under the DELEGATION module.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.DELEGATION, (int)CEnumerator.MessageID.G_UNEXPECTED_ERROR, args, (int)CEnumerator.MessageType.ERROR));
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                // Exit Handler
                CTools oExitHandlingObj = new CTools(ref moBaton);
                CUtility objUtil = new CUtility(ref moBaton);
                objUtil.ManageScheduledProcess(false);
                oExitHandlingObj.ExitHandler(null, ref lstProcessDetail);
                oDataResponse.ProcessDetails = lstProcessDetail;

                //Clear objects
                oDiagnostics = null;
                oDelegation = null;
                oAccessControl = null;
                lstProcessDetail = null;

            }
            return oDataResponse;
        }
        /// <summary>
        /// Get Delegation of Equipment/User        
        /// 
        /// Get Specific Delegation
        /// </summary>
        /// <param name="odataRequest">DataRequest object</param>
        /// <returns>DataResponse object</returns>        
        /// <reference>
        /// Wrench_BizLogic.CDelegation.GetDelegationDetails
        /// </reference>
        public DataResponse GetDelegationDetails(DataRequest odataRequest)
        {
            // Same envelope as the other read methods; the request is passed unchanged to
            // CDelegation.GetDelegationDetails, which fills the response.
            moBaton = new CBaton();
            bool isNewToken = false;
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CDelegation oDelegation = new CDelegation(ref moBaton);
            List<string> args = null;
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton); //AccessControler obj
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ENTRY);
                oDataResponse.Token = odataRequest.Token;

                if (oAccessControl.ManageLogin(oDataResponse.Token, ref isNewToken) == CEnumerator.ReturnCode.FAILED)
                {
                    if (isNewToken)
                        oDataResponse.Token = string.Empty;
                    return oDataResponse;
                }
                //to create complete process trail for Delegation Details
                moBaton.Messages.ProcessId = 1;
                // As in the other read methods, FAILED is preset after login succeeds and this
                // method never assigns another value.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILED;

                if (oDelegation.GetDelegationDetails(odataRequest, ref oDataResponse) != CEnumerator.ReturnCode.SUCCESS)
                    return oDataResponse;

            }
            catch (Exception ex)
            {
                args = new List<string> { ex.Message };
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.DELEGATION, (int)CEnumerator.MessageID.G_UNEXPECTED_ERROR, args, (int)CEnumerator.MessageType.ERROR));
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                // Exit Handler
                CTools oExitHandlingObj = new CTools(ref moBaton);
                CUtility objUtil = new CUtility(ref moBaton);
                objUtil.ManageScheduledProcess(false);
                oExitHandlingObj.ExitHandler(null, ref lstProcessDetail);
                oDataResponse.ProcessDetails = lstProcessDetail;

                //Clear objects
                oDiagnostics = null;
                oDelegation = null;
                oAccessControl = null;
                lstProcessDetail = null;

            }
            return oDataResponse;
        }


        /// <summary>
        /// Get Delegation History        
        /// </summary>
        /// <param name="odataRequest">DataRequest object</param>
        /// <returns>DataResponse object</returns>        
        /// <reference>
        /// Wrench_BizLogic.CDelegation.GetDelegationHistory
        /// </reference>
        public DataResponse GetDelegationHistory(DataRequest odataRequest)
        {
            // Same envelope again, calling CDelegation.GetDelegationHistory; only that call
            // differs from GetDelegationDetails.
            moBaton = new CBaton();
            bool isNewToken = false;
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CDelegation oDelegation = new CDelegation(ref moBaton);
            List<string> args = null;
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton); //AccessControler obj
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ENTRY);
                oDataResponse.Token = odataRequest.Token;

                if (oAccessControl.ManageLogin(oDataResponse.Token, ref isNewToken) == CEnumerator.ReturnCode.FAILED)
                {
                    if (isNewToken)
                        oDataResponse.Token = string.Empty;
                    return oDataResponse;
                }
                //to create complete process trail for Delegation History
                moBaton.Messages.ProcessId = 1;
                // Process id 1 and a FAILED preset start the trail, as in the other read methods.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILED;

                if (oDelegation.GetDelegationHistory(odataRequest, ref oDataResponse) != CEnumerator.ReturnCode.SUCCESS)
                    return oDataResponse;

            }
            catch (Exception ex)
            {
                args = new List<string> { ex.Message };
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.DELEGATION, (int)CEnumerator.MessageID.G_UNEXPECTED_ERROR, args, (int)CEnumerator.MessageType.ERROR));
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                // Exit Handler
                CTools oExitHandlingObj = new CTools(ref moBaton);
                CUtility objUtil = new CUtility(ref moBaton);
                objUtil.ManageScheduledProcess(false);
                oExitHandlingObj.ExitHandler(null, ref lstProcessDetail);
                oDataResponse.ProcessDetails = lstProcessDetail;

                //Clear objects
                oDiagnostics = null;
                oDelegation = null;
                oAccessControl = null;
                lstProcessDetail = null;

            }
            return oDataResponse;
        }

        /// <summary>
        /// Complete Delegation of  Articles/Packages/Personnel.         
        /// </summary>   
        /// <param name="oBaseRequest">BaseRequest object.</param>
        /// <returns>ProcessResponse object.</returns>
        /// <references>
        /// Wrench_BizLogic.CAccessControl.ManageLogin
        /// Wrench_Utilities.CDiagnostics.WrenchDiagnosis       
        /// Wrench_BizLogic.CDelegation.CompleteDelegation
        /// </references>

        public ProcessResponse CompleteDelegation(BaseRequest oBaseRequest)
        {
            // Takes only a BaseRequest: nothing per item is sent, and a single process with id 1
            // covers the whole operation.
            moBaton = new CBaton();
            bool isNewToken = false;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CDelegation oDelegation = new CDelegation(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            CEnumerator.ReturnCode enReturnCode = CEnumerator.ReturnCode.FAILED;

            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ENTRY);

                // Unlike the other methods the token is not copied onto the response first, so a
                // successful call returns the response's default Token, and a failed login sets it
                // to empty only when the token is new.
                if (oAccessControl.ManageLogin(oBaseRequest.Token, ref isNewToken) == CEnumerator.ReturnCode.FAILED)
                {
                    if (isNewToken)
                        oProcessResponse.Token = string.Empty;
                    // Records the preset FAILED code before the early return; finally still runs
                    // the exit handler.
                    moBaton.Messages.ProcessStatus = (int)enReturnCode;
                    return oProcessResponse;
                }

                moBaton.Messages.ProcessId = 1;

                // CompleteDelegation receives no request data; apart from the token checked above,
                // only the baton built here reaches it.
                enReturnCode = oDelegation.CompleteDelegation();
                moBaton.Messages.ProcessStatus = (int)enReturnCode;
            }
            catch (Exception ex)
            {
                // Raw exception text again, as in the other write methods, and ProcessStatus keeps
                // whatever was last assigned before the throw.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                // Exit Handler
                CTools oExitHandlingObj = new CTools(ref moBaton);
                CUtility objUtil = new CUtility(ref moBaton);
                objUtil.ManageScheduledProcess(false);
                oExitHandlingObj.ExitHandler(null, ref lstProcessDetail);
                oProcessResponse.ProcessDetails = lstProcessDetail;

                //Clear Objects
                oAccessControl = null;
                oDiagnostics = null;
                oDelegation = null;
                lstProcessDetail = null;
            }

            return oProcessResponse;
        }
    }
}
