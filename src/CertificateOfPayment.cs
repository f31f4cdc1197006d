/*
 * Runs certificate-of-payment operations as gateway entry points. Each one wraps calls into
 * CCertificateOfPayment with a login check, entry and exit diagnostics, and process bookkeeping.
 * Every method starts a fresh CBaton, builds its helpers from it by reference, checks the request
 * token with CAccessControl.ManageLogin, and only then delegates. The three Get methods pass the
 * whole DataRequest in one call and let the business layer fill the response. The ProcessResponse
 * methods loop over the request's cop list, calling the business method once per item and stamping
 * the baton with that item's PROCESS_ID and resulting status. A finally block in every method
 * records exit diagnostics, runs scheduled-process handling and ExitHandler, and attaches
 * ProcessDetails, so this happens on normal completion, early return and caught exceptions alike.
 */
using Wrench_Shared;
using System;
using System.Collections.Generic;
using Wrench_DataContract.Utilities;
using Wrench_BizLogic;
using Wrench_Utilities;
using Wrench_DataContract.CertificateOfPayment;
using Wrench_MessageBank;

namespace Wrench_Gateway
{    public class CertificateOfPayment
    {
        /// <summary>
        /// Baton for the call in progress. Each public method overwrites it with a new CBaton
        /// before creating any helper, and each helper in that call is built from this field by
        /// reference. The finally block hands this same field to CTools and CUtility.
        /// </summary>
        private CBaton moBaton;
       
        /// <summary>
        /// Returns the list that CCertificateOfPayment.GetCOPList writes into oResponse through
        /// ref; the gateway itself only sets Token and ProcessDetails. On a failed login the
        /// response carries just the token, possibly blanked, plus the process details added in
        /// finally.
        /// </summary>
        public DataResponse GetCOPList(DataRequest oDataRequest) 
        {
            // The new baton must exist before the helpers below, because each one is constructed
            // from moBaton by reference.
            moBaton = new CBaton();
            CAccessControl oManageLogin = new Wrench_BizLogic.CAccessControl(ref moBaton);
            CDiagnostics oDiag = new Wrench_Utilities.CDiagnostics(ref moBaton);
            DataResponse oResponse = new DataResponse();
            List<string> oParams = null;
            // Stays empty until CTools.ExitHandler fills it in the finally block, where it is then
            // attached to the response.
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            string lsError = string.Empty;
            bool lbtoken = false;
            try
            {
                // Entry is recorded before any other work so that it pairs with the Exit record in
                // finally, which runs on every path out of the try.
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);

                // The request token is copied into the response first; ManageLogin checks that
                // copy, and clearing it below changes only what goes back to the caller.
                oResponse.Token = oDataRequest.Token;

                // ManageLogin's result is compared against ReturnCode.Error. Any other
                // code, not only Completed, lets the call continue.
                if (oManageLogin.ManageLogin(oResponse.Token, ref lbtoken) == CEnumerator.ReturnCode.Error)
                {
                    // ManageLogin sets this flag through ref. When it comes back true, the echoed
                    // token is cleared, so the caller receives an empty Token instead of the one
                    // it sent.
                    if (lbtoken)
                    {
                        oResponse.Token = String.Empty;
                    }
                    // The finally block still runs before this return, so exit diagnostics,
                    // scheduled-process handling and ExitHandler all happen even though no
                    // business call is made.
                    return oResponse;
                }
                CCertificateOfPayment copManager = new CCertificateOfPayment(ref moBaton);
                // Init and Pending are placed on the baton before GetCOPList runs. They are what
                // the finally block sees unless the business call changes them.
                moBaton.Messages.ProcessId = (int)CEnumerator.ProcessStep.Init;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ProcessStatus.Pending;

                // oResponse is passed by ref so GetCOPList can fill or replace it. Its code is
                // only compared with Completed, and either way the method ends by returning
                // oResponse.
                if (copManager.GetCOPList(oDataRequest, ref oResponse) != CEnumerator.ReturnCode.Completed)
                    return oResponse;
            }
            catch (Exception ex)
            {

                 // The exception text becomes the single parameter of the GatewayException
                 // message. That message is added to the baton as an Error-type message instead of
                 // being rethrown, and the caller gets whatever response was built so far.
                 oParams = new List<string>{ex.Message};
                 moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Gateway, (int)CEnumerator.GatewayMsgCode.GatewayException, oParams, (int)(CEnumerator.MessageType.Error)));

            }
            finally
            {
                // Order matters here: Exit diagnostics first, then scheduled-process handling,
                // then ExitHandler. ProcessDetails must be attached after ExitHandler, because
                // ExitHandler takes the list by ref and may fill or replace it.
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oTools = new CTools(ref moBaton);
                CUtility ocUtility = new CUtility(ref moBaton);
                // Called with false on every exit path of every method in this class.
                ocUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref loProcessDetails);
                // This must come before loProcessDetails is set to null below; swapping the two
                // lines would hand the caller a null ProcessDetails.
                oResponse.ProcessDetails = loProcessDetails;
                oDiag = null;
                // Nulling the parameter and the local helpers only drops this method's references.
                // The caller's request object and the list now held by oResponse are unaffected.
                oDataRequest = null;
                
                oManageLogin = null;
                loProcessDetails = null;
               
            }
            return oResponse;
        }

        /// <summary>
        /// Same flow as GetCOPList, differing only in delegating to
        /// CCertificateOfPayment.GetCOPDetails. Every method here repeats the login, baton and
        /// finally handling, so a change to one of them has to be copied to the others.
        /// </summary>
        public DataResponse GetCOPDetails(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            CAccessControl oManageLogin = new Wrench_BizLogic.CAccessControl(ref moBaton);
            CDiagnostics oDiag = new Wrench_Utilities.CDiagnostics(ref moBaton);
            DataResponse oResponse = new DataResponse();
            List<string> oParams = null;
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            string lsError = string.Empty;
            bool lbtoken = false;
            try
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);

                oResponse.Token = oDataRequest.Token;

                // A failed login returns before the Init and Pending stamping below, so this
                // method has set neither value on the baton when finally runs.
                if (oManageLogin.ManageLogin(oResponse.Token, ref lbtoken) == CEnumerator.ReturnCode.Error)
                {
                    if (lbtoken)
                    {
                        oResponse.Token = String.Empty;
                    }
                    return oResponse;
                }
                CCertificateOfPayment copManager = new CCertificateOfPayment(ref moBaton);
                moBaton.Messages.ProcessId =    (int)CEnumerator.ProcessStep.Init;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ProcessStatus.Pending;

                // GetCOPDetails fills oResponse through ref. As in GetCOPList, its code is only
                // compared with Completed before the response is returned.
                if (copManager.GetCOPDetails(oDataRequest, ref oResponse) != CEnumerator.ReturnCode.Completed)
                    return oResponse;
            }
            catch (Exception ex)
            {
                    // Any exception becomes a GatewayException error message on the baton rather
                    // than propagating to the caller.
                    oParams = new List<string> { ex.Message };
                    moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Gateway, (int)CEnumerator.GatewayMsgCode.GatewayException, oParams, (int)(CEnumerator.MessageType.Error)));
            }
            finally
            {
                // Same exit sequence as GetCOPList; ProcessDetails is attached only after
                // ExitHandler has run.
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oTools = new CTools(ref moBaton);
                CUtility ocUtility = new CUtility(ref moBaton);
                ocUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref loProcessDetails);
                oResponse.ProcessDetails = loProcessDetails;
                oDiag = null;
                oDataRequest = null;

                oManageLogin = null;
                loProcessDetails = null;

            }
            return oResponse;
        }

        /// <summary>
        /// Same flow as the other Get methods, delegating to
        /// CCertificateOfPayment.GetCOPOperationLog with the whole request.
        /// </summary>
        public DataResponse GetCOPOperationLog(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            CAccessControl oManageLogin = new Wrench_BizLogic.CAccessControl(ref moBaton);
            CDiagnostics oDiag = new Wrench_Utilities.CDiagnostics(ref moBaton);
            DataResponse oResponse = new DataResponse();
            List<string> oParams = null;
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            string lsError = string.Empty;
            bool lbtoken = false;
            try
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);

                oResponse.Token = oDataRequest.Token;

                if (oManageLogin.ManageLogin(oResponse.Token, ref lbtoken) == CEnumerator.ReturnCode.Error)
                {
                    if (lbtoken)
                    {
                        oResponse.Token = String.Empty;
                    }
                    return oResponse;
                }
                CCertificateOfPayment copManager = new CCertificateOfPayment(ref moBaton);
                moBaton.Messages.ProcessId = (int)CEnumerator.ProcessStep.Init;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ProcessStatus.Pending;

                // The operation log is written into oResponse by the business layer through ref;
                // this method adds only Token and ProcessDetails.
                if (copManager.GetCOPOperationLog(oDataRequest, ref oResponse) != CEnumerator.ReturnCode.Completed)
                    return oResponse;
            }
            catch (Exception ex)
            {
                // The exception message is wrapped in the GatewayException template, as in the
                // other Get methods.
                oParams = new List<string> { ex.Message };
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Gateway, (int)CEnumerator.GatewayMsgCode.GatewayException, oParams, (int)(CEnumerator.MessageType.Error)));
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oTools = new CTools(ref moBaton);
                CUtility ocUtility = new CUtility(ref moBaton);
                // Runs even when login failed, since it sits in finally.
                ocUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref loProcessDetails);
                oResponse.ProcessDetails = loProcessDetails;
                oDiag = null;
                oDataRequest = null;

                oManageLogin = null;
                loProcessDetails = null;

            }
            return oResponse;
        }
        /// <summary>
        /// Creates each certificate in oCOPRequest.cop in list order, with one
        /// CCertificateOfPayment.CreateCOP call per item, and adds one ObjectInfo per item reached.
        /// A failing return code does not stop the loop. An exception does stop it: later items are
        /// left unprocessed, while earlier ones keep their results.
        /// </summary>
        public ProcessResponse CreateCOP(COPRequest oCOPRequest)
        {
            moBaton = new CBaton();
            bool       lbtoken = false;
            string       lsChecksum = string.Empty;
            string       lsToken = string.Empty;
            string       lsSaltStr = string.Empty;
            CAccessControl oManageLogin = new Wrench_BizLogic.CAccessControl(ref moBaton);
            CDiagnostics oDiag = new Wrench_Utilities.CDiagnostics(ref moBaton);
            // Unlike in the Get methods, the business object is built before login is checked,
            // from the same baton. One instance serves every item in the loop.
            CCertificateOfPayment oCertOfPayment = new Wrench_BizLogic.CCertificateOfPayment(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            // Starts as Error, so a login failure reports Error as the process status. After the
            // loop it holds the last item's code.
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> oParams;
            int i = 0;
            // The loop creates ObjectInfo only when it finds it null. With an empty cop list the
            // loop never runs, and ObjectInfo keeps whatever value the new ProcessResponse gave
            // it.
            ProcessResponse oResponse = new ProcessResponse();
            try
            {

                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);

                oResponse.Token = oCOPRequest.Token;

                if (oManageLogin.ManageLogin(oResponse.Token, ref lbtoken) == CEnumerator.ReturnCode.Error)
                {
                    if (lbtoken)
                    {
                        oResponse.Token = String.Empty;
                    }
                    // ReturnCode is still Error at this point, so a failed login stamps Error on
                    // the baton before finally runs.
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return oResponse;
                }
              
                // A null cop list throws here and ends in the catch. An empty list skips the loop,
                // so this method never sets ProcessId or ProcessStatus.
                for (i = 0; i < oCOPRequest.cop.Count; i++)
                {
                    // The baton is switched to the current item's PROCESS_ID before the business
                    // call, so that call runs with this item's id in place.
                    moBaton.Messages.ProcessId = (int)oCOPRequest.cop[i].PROCESS_ID;
                    ReturnCode = oCertOfPayment.CreateCOP(oCOPRequest.cop[i]);
                    if (oResponse.ObjectInfo == null)
                        oResponse.ObjectInfo = new List<ObjectInfo>();

                    // COP_ID is read after CreateCOP returns, so ObjectId is whatever the item
                    // holds then. Null gives -1, and 42 gives 42 through Convert.ToInt32, which
                    // throws for a value outside the Int32 range and ends the loop in the catch.
                    // An entry is added whether or not CreateCOP succeeded, so ObjectInfo lists
                    // the items reached in order.
                    oResponse.ObjectInfo.Add(new ObjectInfo { ObjectId = oCOPRequest.cop[i].copDetails.COP_ID == null?-1:(Convert.ToInt32(oCOPRequest.cop[i].copDetails.COP_ID.Value)), ProcessId = Convert.ToInt32(oCOPRequest.cop[i].PROCESS_ID) });


                    // Overwritten on every item, so once the loop ends the baton holds only the
                    // last item's status and ProcessId.
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // Unlike in the Get methods, the raw exception message is added without the
                // GatewayException template. The response returns with the ObjectInfo entries
                // added before the throw.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oTools = new CTools(ref moBaton);
                CUtility ocUtility = new CUtility(ref moBaton);
                ocUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref loProcessDetails);
                // Attached after ExitHandler, as in every method here, so the caller receives the
                // list as ExitHandler left it.
                oResponse.ProcessDetails = loProcessDetails;

                oManageLogin = null;
                oDiag = null;
                oCertOfPayment = null;
                loProcessDetails = null;
               
            }
            return oResponse;
        }

        /// <summary>
        /// Updates each certificate in oCOPRequest.cop in list order through
        /// CCertificateOfPayment.UpdateCOP. Unlike CreateCOP it adds no ObjectInfo, so the response
        /// carries only the token and ProcessDetails.
        /// </summary>
        public ProcessResponse UpdateCOP(COPRequest oCOPRequest)
        {
            moBaton = new CBaton();
            bool lbtoken = false;
            string lsChecksum = string.Empty;
            string lsToken = string.Empty;
            string lsSaltStr = string.Empty;
            CAccessControl oManageLogin = new Wrench_BizLogic.CAccessControl(ref moBaton);
            CDiagnostics oDiag = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CCertificateOfPayment oCertOfPayment = new Wrench_BizLogic.CCertificateOfPayment(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> oParams;
            int i = 0;
            ProcessResponse oResponse = new ProcessResponse();
            try
            {

                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);

                oResponse.Token = oCOPRequest.Token;

                if (oManageLogin.ManageLogin(oResponse.Token, ref lbtoken) == CEnumerator.ReturnCode.Error)
                {
                    if (lbtoken)
                    {
                        oResponse.Token = String.Empty;
                    }
                    // ReturnCode has not been assigned since its Error initialiser, so a failed
                    // login records Error as the process status.
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return oResponse;
                }

                // A non-Completed item does not stop the loop; an exception does. Items already
                // updated are not undone here.
                for (i = 0; i < oCOPRequest.cop.Count; i++)
                {
                    moBaton.Messages.ProcessId = (int)oCOPRequest.cop[i].PROCESS_ID;
                    ReturnCode = oCertOfPayment.UpdateCOP(oCOPRequest.cop[i]);

                    // Overwritten per item; after the loop the baton holds the last item's code.
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is recorded, and the loop ends at the failing item.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oTools = new CTools(ref moBaton);
                CUtility ocUtility = new CUtility(ref moBaton);
                ocUtility.ManageScheduledProcess(false);
                // ExitHandler runs after ManageScheduledProcess and fills loProcessDetails, which
                // is attached on the next line.
                oTools.ExitHandler(null, ref loProcessDetails);
                oResponse.ProcessDetails = loProcessDetails;

                oManageLogin = null;
                oDiag = null;
                oCertOfPayment = null;
                loProcessDetails = null;

            }
            return oResponse;
        }

        /// <summary>
        /// Removes each certificate in oCOPRequest.cop in order through
        /// CCertificateOfPayment.RemoveCOP, with the same login gate, per-item baton stamping and
        /// finally handling as UpdateCOP.
        /// </summary>
        public ProcessResponse RemoveCOP(COPRequest oCOPRequest)
        {
            moBaton = new CBaton();
            bool lbtoken = false;
            string lsChecksum = string.Empty;
            string lsToken = string.Empty;
            string lsSaltStr = string.Empty;
            CAccessControl oManageLogin = new Wrench_BizLogic.CAccessControl(ref moBaton);
            CDiagnostics oDiag = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CCertificateOfPayment oCertOfPayment = new Wrench_BizLogic.CCertificateOfPayment(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> oParams;
            int i = 0;
            ProcessResponse oResponse = new ProcessResponse();
            try
            {

                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);

                oResponse.Token = oCOPRequest.Token;

                if (oManageLogin.ManageLogin(oResponse.Token, ref lbtoken) == CEnumerator.ReturnCode.Error)
                {
                    if (lbtoken)
                    {
                        oResponse.Token = String.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return oResponse;
                }

                // Each item is passed whole to RemoveCOP. The loop continues past a non-Completed
                // code and stops only on an exception.
                for (i = 0; i < oCOPRequest.cop.Count; i++)
                {
                    moBaton.Messages.ProcessId = (int)oCOPRequest.cop[i].PROCESS_ID;
                    ReturnCode = oCertOfPayment.RemoveCOP(oCOPRequest.cop[i]);

                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // Items removed before the exception stay removed as far as this method is
                // concerned; only the message is added.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oTools = new CTools(ref moBaton);
                CUtility ocUtility = new CUtility(ref moBaton);
                ocUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref loProcessDetails);
                oResponse.ProcessDetails = loProcessDetails;

                oManageLogin = null;
                oDiag = null;
                oCertOfPayment = null;
                loProcessDetails = null;

            }
            return oResponse;
        }

        /// <summary>
        /// Submits each certificate in oCOPRequest.cop in order through
        /// CCertificateOfPayment.SubmitCOP. The response holds no per-item result of its own, only
        /// the token and the ProcessDetails produced by ExitHandler.
        /// </summary>
        public ProcessResponse SubmitCOP(COPRequest oCOPRequest)
        {
            moBaton = new CBaton();
            bool lbtoken = false;
            string lsChecksum = string.Empty;
            string lsToken = string.Empty;
            string lsSaltStr = string.Empty;
            CAccessControl oManageLogin = new Wrench_BizLogic.CAccessControl(ref moBaton);
            CDiagnostics oDiag = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CCertificateOfPayment oCertOfPayment = new Wrench_BizLogic.CCertificateOfPayment(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> oParams;
            int i = 0;
            ProcessResponse oResponse = new ProcessResponse();
            try
            {

                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);

                oResponse.Token = oCOPRequest.Token;

                if (oManageLogin.ManageLogin(oResponse.Token, ref lbtoken) == CEnumerator.ReturnCode.Error)
                {
                    if (lbtoken)
                    {
                        oResponse.Token = String.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return oResponse;
                }

                for (i = 0; i < oCOPRequest.cop.Count; i++)
                {
                    // PROCESS_ID is placed on the baton before SubmitCOP, so that call runs with
                    // this item's id in place.
                    moBaton.Messages.ProcessId = (int)oCOPRequest.cop[i].PROCESS_ID;
                    ReturnCode = oCertOfPayment.SubmitCOP(oCOPRequest.cop[i]);

                    // Only the last item's code survives the loop on the baton.
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oTools = new CTools(ref moBaton);
                CUtility ocUtility = new CUtility(ref moBaton);
                ocUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref loProcessDetails);
                oResponse.ProcessDetails = loProcessDetails;

                oManageLogin = null;
                oDiag = null;
                oCertOfPayment = null;
                loProcessDetails = null;

            }
            return oResponse;
        }

        /// <summary>
        /// Approves each certificate in oCOPRequest.cop in order through
        /// CCertificateOfPayment.ApproveCOP, with the same wrapping as the other list methods.
        /// </summary>
        public ProcessResponse ApproveCOP(COPRequest oCOPRequest)
        {
            moBaton = new CBaton();
            bool lbtoken = false;
            string lsChecksum = string.Empty;
            string lsToken = string.Empty;
            string lsSaltStr = string.Empty;
            CAccessControl oManageLogin = new Wrench_BizLogic.CAccessControl(ref moBaton);
            CDiagnostics oDiag = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CCertificateOfPayment oCertOfPayment = new Wrench_BizLogic.CCertificateOfPayment(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> oParams;
            int i = 0;
            ProcessResponse oResponse = new ProcessResponse();
            try
            {

                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);

                oResponse.Token = oCOPRequest.Token;

                if (oManageLogin.ManageLogin(oResponse.Token, ref lbtoken) == CEnumerator.ReturnCode.Error)
                {
                    if (lbtoken)
                    {
                        oResponse.Token = String.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return oResponse;
                }

                // The loop keeps going after a non-Completed code and stops only on an exception,
                // leaving later items unapproved.
                for (i = 0; i < oCOPRequest.cop.Count; i++)
                {
                    moBaton.Messages.ProcessId = (int)oCOPRequest.cop[i].PROCESS_ID;
                    ReturnCode = oCertOfPayment.ApproveCOP(oCOPRequest.cop[i]);

                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oTools = new CTools(ref moBaton);
                CUtility ocUtility = new CUtility(ref moBaton);
                ocUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref loProcessDetails);
                oResponse.ProcessDetails = loProcessDetails;

                oManageLogin = null;
                oDiag = null;
                oCertOfPayment = null;
                loProcessDetails = null;

            }
            return oResponse;
        }

        /// <summary>
        /// Rejects each certificate in oCOPRequest.cop in order through
        /// CCertificateOfPayment.RejectCOP, with the same login gate and finally handling as the
        /// other list methods.
        /// </summary>
        public ProcessResponse RejectCOP(COPRequest oCOPRequest)
        {
            moBaton = new CBaton();
            bool lbtoken = false;
            string lsChecksum = string.Empty;
            string lsToken = string.Empty;
            string lsSaltStr = string.Empty;
            CAccessControl oManageLogin = new Wrench_BizLogic.CAccessControl(ref moBaton);
            CDiagnostics oDiag = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CCertificateOfPayment oCertOfPayment = new Wrench_BizLogic.CCertificateOfPayment(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> oParams;
            int i = 0;
            ProcessResponse oResponse = new ProcessResponse();
            try
            {

                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);

                oResponse.Token = oCOPRequest.Token;

                if (oManageLogin.ManageLogin(oResponse.Token, ref lbtoken) == CEnumerator.ReturnCode.Error)
                {
                    if (lbtoken)
                    {
                        oResponse.Token = String.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return oResponse;
                }

                for (i = 0; i < oCOPRequest.cop.Count; i++)
                {
                    moBaton.Messages.ProcessId = (int)oCOPRequest.cop[i].PROCESS_ID;
                    // Each item is handed whole to RejectCOP, and its code is then written to the
                    // baton as ProcessStatus.
                    ReturnCode = oCertOfPayment.RejectCOP(oCOPRequest.cop[i]);

                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oTools = new CTools(ref moBaton);
                CUtility ocUtility = new CUtility(ref moBaton);
                ocUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref loProcessDetails);
                oResponse.ProcessDetails = loProcessDetails;

                oManageLogin = null;
                oDiag = null;
                oCertOfPayment = null;
                loProcessDetails = null;

            }
            return oResponse;
        }

        /// <summary>
        /// Certifies each certificate in oCOPRequest.cop in order through
        /// CCertificateOfPayment.CertifyCOP, with the same per-item baton stamping as the other
        /// list methods.
        /// </summary>
        public ProcessResponse CertifyCOP(COPRequest oCOPRequest)
        {
            moBaton = new CBaton();
            bool lbtoken = false;
            string lsChecksum = string.Empty;
            string lsToken = string.Empty;
            string lsSaltStr = string.Empty;
            CAccessControl oManageLogin = new Wrench_BizLogic.CAccessControl(ref moBaton);
            CDiagnostics oDiag = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CCertificateOfPayment oCertOfPayment = new Wrench_BizLogic.CCertificateOfPayment(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> oParams;
            int i = 0;
            ProcessResponse oResponse = new ProcessResponse();
            try
            {

                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);

                oResponse.Token = oCOPRequest.Token;

                if (oManageLogin.ManageLogin(oResponse.Token, ref lbtoken) == CEnumerator.ReturnCode.Error)
                {
                    if (lbtoken)
                    {
                        oResponse.Token = String.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return oResponse;
                }

                for (i = 0; i < oCOPRequest.cop.Count; i++)
                {
                    moBaton.Messages.ProcessId = (int)oCOPRequest.cop[i].PROCESS_ID;
                    // A failing code from CertifyCOP does not end the loop; the next item is still
                    // processed.
                    ReturnCode = oCertOfPayment.CertifyCOP(oCOPRequest.cop[i]);

                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oTools = new CTools(ref moBaton);
                CUtility ocUtility = new CUtility(ref moBaton);
                ocUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref loProcessDetails);
                oResponse.ProcessDetails = loProcessDetails;

                oManageLogin = null;
                oDiag = null;
                oCertOfPayment = null;
                loProcessDetails = null;

            }
            return oResponse;
        }

        /// <summary>
        /// Runs CCertificateOfPayment.ValidateManageCOP on each item in order, with the same
        /// wrapping as the other list methods. Its return codes reach only the baton's
        /// ProcessStatus, and the last one remains after the loop.
        /// </summary>
        public ProcessResponse ValidateManageCOP(COPRequest oCOPRequest)
        {
            moBaton = new CBaton();
            bool lbtoken = false;
            string lsChecksum = string.Empty;
            string lsToken = string.Empty;
            string lsSaltStr = string.Empty;
            CAccessControl oManageLogin = new Wrench_BizLogic.CAccessControl(ref moBaton);
            CDiagnostics oDiag = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CCertificateOfPayment oCertOfPayment = new Wrench_BizLogic.CCertificateOfPayment(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> oParams;
            int i = 0;
            ProcessResponse oResponse = new ProcessResponse();
            try
            {

                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);

                oResponse.Token = oCOPRequest.Token;

                if (oManageLogin.ManageLogin(oResponse.Token, ref lbtoken) == CEnumerator.ReturnCode.Error)
                {
                    if (lbtoken)
                    {
                        oResponse.Token = String.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return oResponse;
                }

                for (i = 0; i < oCOPRequest.cop.Count; i++)
                {
                    moBaton.Messages.ProcessId = (int)oCOPRequest.cop[i].PROCESS_ID;
                    // The validation result is not added to the response directly; only
                    // ProcessStatus on the baton receives it.
                    ReturnCode = oCertOfPayment.ValidateManageCOP(oCOPRequest.cop[i]);

                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // As in the other list methods, the raw exception message is added and the loop
                // ends at the failing item.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oTools = new CTools(ref moBaton);
                CUtility ocUtility = new CUtility(ref moBaton);
                ocUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref loProcessDetails);
                // Attached after ExitHandler so the caller gets the list as ExitHandler left it.
                oResponse.ProcessDetails = loProcessDetails;

                oManageLogin = null;
                oDiag = null;
                oCertOfPayment = null;
                loProcessDetails = null;

            }
            return oResponse;
        }
    }
}
