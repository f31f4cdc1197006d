/*
 * Gateway entry points that check a caller's token and then hand each request to a matching
 * CUtility business method, for OTP checks, device registration and removal, server date, template
 * object links, custom API calls, beta distribution, system IDs, external e-mail ids, QR codes and
 * time-zone conversion. Every method follows one sequence: create a fresh CBaton in moBaton, build
 * CAccessControl, CDiagnostics and CUtility around it by ref, log the Enter trigger, check the
 * token with ManageLogin, then call CUtility. The baton is the state they share, and ProcessId and
 * ProcessStatus are set on its Messages around each business call. A finally block logs Exit,
 * calls ManageScheduledProcess(false) and lets CTools.ExitHandler fill the ProcessDetails attached
 * to the response. Batch requests run item by item and reset ProcessId and ProcessStatus for each
 * one.
 */
using System;
using System.Collections.Generic;

using Wrench_BizLogic;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_MessageBank;
using Wrench_Utilities;

namespace Wrench_Gateway
{
    /// <summary>
    /// Holds one baton at a time in moBaton. Every public method assigns a new CBaton before
    /// anything else uses it, so a call never starts with the baton left by an earlier call on the
    /// same instance.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// Passed by ref to every helper built in a call (access control, diagnostics, CUtility,
        /// CTools), so they all work on this same baton for that call.
        /// </summary>
        private CBaton moBaton = null;

        // Default Constructor
        public Utility()
        {
        }

        #region Common Methods
        /// <summary>
        /// Checks an OTP without needing a caller token. It first obtains a guest token through
        /// ManageGuestLogin, checks that token with ManageLogin, and only then passes the request
        /// to CUtility.ValidateOTP. The token returned to the caller is the guest token, not
        /// anything taken from the request.
        /// </summary>
        public ProcessResponse ValidateOTP(OTPAuthentication oValidateOTP)
        {
            this.moBaton = new CBaton();
            // Set by ManageLogin through ref and read only when ManageLogin reports Failure.
            bool boNewToken = false;
            string lsGuestToken = string.Empty;
            string lsToken = string.Empty;
            string lsUserPool = string.Empty;
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref this.moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            CUtility oUtility = new CUtility(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            // Starts at Failure, so each early return below writes Failure as the ProcessStatus.
            CEnumerator.ReturnCode leReturnCode = CEnumerator.ReturnCode.Failure;
            List<string> loObject = new List<string>();
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                // ManageGuestLogin returns an int, so it is compared with the enum value cast to
                // int, and the literal "::1" is passed as its second argument. On failure the
                // response is returned without Token ever being set.
                if (ACCESS_CONTROL.ManageGuestLogin(ref lsGuestToken, "::1") == (int)CEnumerator.ReturnCode.Failure)
                {
                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                    return oProcessResponse;
                }
                else
                {
                    // From here on the guest token is both what the response carries and what
                    // ManageLogin checks.
                    oProcessResponse.Token = lsGuestToken;
                }

                // ManageLogin is called with the same arguments (true, BASE, NONE) as in every
                // other method here.
                if (ACCESS_CONTROL.ManageLogin(oProcessResponse.Token, ref boNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    // A dead token is blanked so the caller cannot reuse it. Other
                    // failures hand the token back unchanged.
                    if (boNewToken)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                    return oProcessResponse;
                }

               
               // The business result becomes the process status. If the call throws, this write is
               // skipped and the exception text is added raw to the baton's messages in the catch.
               leReturnCode = oUtility.ValidateOTP(oValidateOTP);
               moBaton.Messages.ProcessStatus = (int) leReturnCode;
            }
            catch (Exception LoEx)
            {
                moBaton.Messages.Add(LoEx.Message);
            }
            finally
            {
                // This block runs on every exit, including the early returns above. It logs Exit,
                // calls ManageScheduledProcess(false) on a new CUtility built on the same baton,
                // and lets ExitHandler fill loProcessDetails before the list is attached to the
                // response. The same block closes every method in this class.
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);

                oProcessResponse.ProcessDetails = loProcessDetails;
                // Nulling these locals only drops references at the end of the method and changes
                // nothing the caller sees.
                ACCESS_CONTROL = null;
                MY_DIAGNOSTICS = null;
                loProcessDetails = null;
            }
            return oProcessResponse;
        }


        #region Module License
        /// <summary>
        /// Returns module licence data for a valid token. CUtility fills oDataResponse through ref,
        /// so anything it sets on it, including a replacement object, is what the caller receives.
        /// </summary>
        public DataResponse GetModuleLicenseDetails(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            List<string> loObject = null;
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            string lsToken = string.Empty;
            bool lbNewToken = false;
            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                // The request token is echoed back, and it is blanked only when it is dead.
                oDataResponse.Token =oDataRequest.Token;

                // On this failure path no ProcessStatus is written, unlike the methods that return
                // a ProcessResponse.
                if (ACCESS_CONTROL.ManageLogin(oDataResponse.Token, ref lbNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    if (lbNewToken)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                CUtility oUtility = new CUtility(ref moBaton);
                // The baton's ProcessId is set to the SEMANTIC message process before the business
                // call, as in the other methods here that take a DataRequest.
                moBaton.Messages.ProcessId = (int)CEnumerator.MessageProcess.SEMANTIC;
                // A non-Success result returns at once. The finally block still runs and the same
                // object would be returned below anyway, so this return gives the same response as
                // falling through.
                if (oUtility.GetModuleLicenseDetails(oDataRequest,ref oDataResponse) != CEnumerator.ReturnCode.Success)
                {
                    return oDataResponse;
                }
            }
            catch (Exception ex)
            {
                // The exception text is wrapped as the one argument of the UTILITY /
                // UTILITY_GATEWAY message from CMsgManager, instead of being added raw as in the
                // ProcessResponse methods.
                loObject = new List<string>();
                loObject.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.UTILITY, CEnumerator.FunctionName.UTILITY_GATEWAY, loObject));
            }
            finally
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);
                oDataResponse.ProcessDetails = loProcessDetails;
                MY_DIAGNOSTICS = null;
                // Only the local parameter is nulled, and the caller's reference to the request is
                // unaffected.
                oDataRequest = null;
                ACCESS_CONTROL = null;
                loProcessDetails = null;
            }
            return oDataResponse;
        }
        #endregion

        #region Register Device
        /// <summary>
        /// Registers each device in the request under a single login check. It then reports the
        /// registration code of every item that registered successfully, keyed by that item's
        /// PROCESS_ID.
        /// </summary>
        public ProcessResponse RegisterDevice(DeviceRegistrationRequest oDeviceRegistrationRequest)
        {
            this.moBaton = new CBaton();
            bool boNewToken = false;
            string lsGuestToken = string.Empty;
            string lsToken = string.Empty;
            string lsUserPool = string.Empty;
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref this.moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            CUtility oUtility = new CUtility(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode leReturnCode = CEnumerator.ReturnCode.Failure;
            List<string> loObject = new List<string>();
            ProcessResponse oProcessResponse = new ProcessResponse();
            int liCntr = 0;

            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                oProcessResponse.Token = oDeviceRegistrationRequest.Token;

                if (ACCESS_CONTROL.ManageLogin(oProcessResponse.Token, ref boNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    if (boNewToken)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                    return oProcessResponse;
                }

               
                // Items run in request order, and each one sets ProcessId from its own PROCESS_ID
                // before its call. Any exception from an item lands in the catch and skips the
                // remaining items. With an empty list nothing runs, and no status is written after
                // login.
                for (liCntr = 0; liCntr < oDeviceRegistrationRequest.deviceRegistration.Count; liCntr++)
                {
                    moBaton.Messages.ProcessId = oDeviceRegistrationRequest.deviceRegistration[liCntr].PROCESS_ID.Value;
                    leReturnCode = oUtility.RegisterDevice(oDeviceRegistrationRequest.deviceRegistration[liCntr]);

                    // Only a Success with a non-blank REGISTRATION_CODE yields an entry, and the
                    // code is read from the request item after the call. Example: item 7 (Success,
                    // code "A1") and item 8 (Success, code "  ") give one entry, ProcessId 7 with
                    // Info "A1".
                    if (leReturnCode == CEnumerator.ReturnCode.Success && oDeviceRegistrationRequest.deviceRegistration[liCntr].REGISTRATION_CODE != null && oDeviceRegistrationRequest.deviceRegistration[liCntr].REGISTRATION_CODE.Trim().Length > 0)
                    {
                        // ObjectInfo is created on first use, so it stays null when no item
                        // qualifies.
                        if (oProcessResponse.ObjectInfo == null)
                        {
                            oProcessResponse.ObjectInfo = new List<ObjectInfo>();
                        }
                        oProcessResponse.ObjectInfo.Add(new ObjectInfo { ProcessId = Convert.ToInt32(oDeviceRegistrationRequest.deviceRegistration[liCntr].PROCESS_ID), Info = oDeviceRegistrationRequest.deviceRegistration[liCntr].REGISTRATION_CODE });
                    }

                    // The status is overwritten for each item, so after the loop the baton holds
                    // the last item's code.
                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                }
            }
            catch (Exception LoEx)
            {
                moBaton.Messages.Add(LoEx.Message);
            }
            finally
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);

                oProcessResponse.ProcessDetails = loProcessDetails;
                ACCESS_CONTROL = null;
                MY_DIAGNOSTICS = null;
                loProcessDetails = null;
            }
            return oProcessResponse;
        }
        #endregion

        #region Remove Device
        /// <summary>
        /// Removes each listed device under a single login check. Apart from the status written to
        /// the baton for each item, nothing per item is returned.
        /// </summary>
        public ProcessResponse RemoveDevice(DeviceRegistrationRequest oDeviceRegistrationRequest)
        {
            this.moBaton = new CBaton();
            bool boNewToken = false;
            string lsGuestToken = string.Empty;
            string lsToken = string.Empty;
            string lsUserPool = string.Empty;
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref this.moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            CUtility oUtility = new CUtility(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode leReturnCode = CEnumerator.ReturnCode.Failure;
            List<string> loObject = new List<string>();
            ProcessResponse oProcessResponse = new ProcessResponse();
            int liCntr = 0;

            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                oProcessResponse.Token = oDeviceRegistrationRequest.Token;

                if (ACCESS_CONTROL.ManageLogin(oProcessResponse.Token, ref boNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    if (boNewToken)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                    return oProcessResponse;
                }


                // The per-item loop works as in RegisterDevice: ProcessId and then status are
                // reset for each entry, and an exception stops the remaining items.
                for (liCntr = 0; liCntr < oDeviceRegistrationRequest.deviceRegistration.Count; liCntr++)
                {
                    moBaton.Messages.ProcessId = oDeviceRegistrationRequest.deviceRegistration[liCntr].PROCESS_ID.Value;
                    leReturnCode = oUtility.RemoveDevice(oDeviceRegistrationRequest.deviceRegistration[liCntr]);
                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                }
            }
            catch (Exception LoEx)
            {
                moBaton.Messages.Add(LoEx.Message);
            }
            finally
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);

                oProcessResponse.ProcessDetails = loProcessDetails;
                ACCESS_CONTROL = null;
                MY_DIAGNOSTICS = null;
                loProcessDetails = null;
            }
            return oProcessResponse;
        }
        #endregion

        #region Get Server Date
        /// <summary>
        /// Returns the server date for a valid token.
        /// </summary>
        public DataResponse GetServerDate(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            List<string> loObject = null;
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            string lsToken = string.Empty;
            bool lbNewToken = false;
            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                oDataResponse.Token = oDataRequest.Token;

                if (ACCESS_CONTROL.ManageLogin(oDataResponse.Token, ref lbNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    if (lbNewToken)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                CUtility oUtility = new CUtility(ref moBaton);
                moBaton.Messages.ProcessId = (int)CEnumerator.MessageProcess.SEMANTIC;
                // The whole response is replaced by the object that CUtility.GetServerDate
                // returns, so the Token echoed above is not kept by this method. Only what that
                // object carries goes back, together with the ProcessDetails set in finally.
                oDataResponse = oUtility.GetServerDate();
            }
            catch (Exception ex)
            {
                loObject = new List<string>();
                loObject.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.UTILITY, CEnumerator.FunctionName.UTILITY_GATEWAY, loObject));
            }
            finally
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);
                oDataResponse.ProcessDetails = loProcessDetails;
                MY_DIAGNOSTICS = null;
                oDataRequest = null;
                ACCESS_CONTROL = null;
                loProcessDetails = null;
            }
            return oDataResponse;
        }
        #endregion

        #region Template Object Link
        /// <summary>
        /// Applies each template-object link in the request through CUtility one item at a time. It
        /// uses the same login check and per-item ProcessId and ProcessStatus handling as
        /// RemoveDevice, and returns no per-item info.
        /// </summary>
        public ProcessResponse ManageTemplateObjectLink(TemplateObjectLinkRequest oTemplateObjectLinkRequest)
        {
            this.moBaton = new CBaton();
            bool boNewToken = false;
            string lsGuestToken = string.Empty;
            string lsToken = string.Empty;
            string lsUserPool = string.Empty;
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref this.moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            CUtility oUtility = new CUtility(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode leReturnCode = CEnumerator.ReturnCode.Failure;
            List<string> loObject = new List<string>();
            ProcessResponse oProcessResponse = new ProcessResponse();
            int liCntr = 0;

            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                oProcessResponse.Token = oTemplateObjectLinkRequest.Token;

                if (ACCESS_CONTROL.ManageLogin(oProcessResponse.Token, ref boNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    if (boNewToken)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                    return oProcessResponse;
                }


                for (liCntr = 0; liCntr < oTemplateObjectLinkRequest.templateObjectLink.Count; liCntr++)
                {
                    moBaton.Messages.ProcessId = oTemplateObjectLinkRequest.templateObjectLink[liCntr].PROCESS_ID.Value;
                    leReturnCode = oUtility.ManageTemplateObjectLink(oTemplateObjectLinkRequest.templateObjectLink[liCntr]);
                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                }
            }
            catch (Exception LoEx)
            {
                moBaton.Messages.Add(LoEx.Message);
            }
            finally
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);

                oProcessResponse.ProcessDetails = loProcessDetails;
                ACCESS_CONTROL = null;
                MY_DIAGNOSTICS = null;
                loProcessDetails = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// Fetches template-object links. Only DataList is copied from CUtility's result, so the
        /// echoed Token stays on this method's own response object.
        /// </summary>
        public DataResponse GetTemplateObjectLinks(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CUtility oUtility = null;
            List<string> loObject = null;
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            string lsToken = string.Empty;
            bool lbNewToken = false;
            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                oDataResponse.Token = oDataRequest.Token;

                if (ACCESS_CONTROL.ManageLogin(oDataResponse.Token, ref lbNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    if (lbNewToken)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                oUtility = new CUtility(ref moBaton);
                moBaton.Messages.ProcessId = (int)CEnumerator.MessageProcess.SEMANTIC;
                oDataResponse.DataList = oUtility.GetTemplateObjectLinks(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                loObject = new List<string>();
                loObject.Add(ex.Message);
                // Exceptions here are reported under the SEMANTICQUERY module and the
                // SEMANTIC_QUERY_GATEWAY function.
                moBaton.Messages.Add(CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.SEMANTICQUERY, CEnumerator.FunctionName.SEMANTIC_QUERY_GATEWAY, loObject));
            }
            finally
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);
                oDataResponse.ProcessDetails = loProcessDetails;
                MY_DIAGNOSTICS = null;
                oDataRequest = null;
                ACCESS_CONTROL = null;
                loProcessDetails = null;
                oUtility = null;
            }
            return oDataResponse;
        }
        #endregion

        #region Custom API
        /// <summary>
        /// Runs a custom API call for a valid token and returns the response object that CUtility
        /// builds.
        /// </summary>
        public DataResponse InvokeCustomAPI(CustomAPIRequest oCustomAPIRequest)
        {
            moBaton = new CBaton();
            bool boNewToken = false;
            string lsGuestToken = string.Empty;
            string lsToken = string.Empty;
            string lsUserPool = string.Empty;
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref this.moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            CUtility oUtility = new CUtility(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode leReturnCode = CEnumerator.ReturnCode.Failure;
            List<string> loObject = new List<string>();
            DataResponse oDataResponse = new DataResponse();
            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                oDataResponse.Token = oCustomAPIRequest.Token;

                if (ACCESS_CONTROL.ManageLogin(oDataResponse.Token, ref boNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    if (boNewToken)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                    return oDataResponse;
                }

                // This line is reached only after a successful login, so TOKEN receives the
                // request token exactly as echoed above and travels to CUtility inside the API
                // payload.
                oCustomAPIRequest.oCustomAPI.TOKEN = oDataResponse.Token;
                // ProcessId is taken from the payload's PROCESS_ID rather than the SEMANTIC
                // process.
                moBaton.Messages.ProcessId = oCustomAPIRequest.oCustomAPI.PROCESS_ID.Value;
                // As in GetServerDate, the response object is replaced, so the Token on the result
                // is whatever this returned object holds.
                oDataResponse = oUtility.InvokeCustomAPI(oCustomAPIRequest.oCustomAPI);

            }
            catch (Exception LoEx)
            {
                moBaton.Messages.Add(LoEx.Message);
            }
            finally
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);

                oDataResponse.ProcessDetails = loProcessDetails;
                ACCESS_CONTROL = null;
                MY_DIAGNOSTICS = null;
                loProcessDetails = null;
            }
            return oDataResponse;
        }
        #endregion

        #region Beta Distribution
        /// <summary>
        /// Computes a beta distribution for the single oBeta payload and returns only the DataList
        /// of CUtility's result.
        /// </summary>
        public DataResponse BetaDistribution(BetaDistributionRequest oBetaDistribution)
        {
            moBaton = new CBaton();
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            CUtility oUtility = null;
            List<string> loObject = null;
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            string lsToken = string.Empty;
            bool lbNewToken = false;
            DataResponse oDataResponse = new DataResponse();
            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                oDataResponse.Token = oBetaDistribution.Token;
                // Failure is written before the login check, so the login-failure return reports
                // Failure. After a successful login the status stays Failure unless CUtility
                // changes it on the shared baton.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Failure;
                if (ACCESS_CONTROL.ManageLogin(oDataResponse.Token, ref lbNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    if (lbNewToken)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                oUtility = new CUtility(ref moBaton);
                // ProcessId comes from the payload's PROCESS_ID, not from the SEMANTIC process
                // used by the DataRequest methods.
                moBaton.Messages.ProcessId = oBetaDistribution.oBeta.PROCESS_ID.Value;
                oDataResponse.DataList = oUtility.BetaDistribution(oBetaDistribution.oBeta).DataList;
            }
            catch (Exception ex)
            {
                loObject = new List<string>();
                loObject.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.SEMANTICQUERY, CEnumerator.FunctionName.SEMANTIC_QUERY_GATEWAY, loObject));
            }
            finally
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);
                oDataResponse.ProcessDetails = loProcessDetails;
                MY_DIAGNOSTICS = null;
                ACCESS_CONTROL = null;
                loProcessDetails = null;
            }
            return oDataResponse;
        }
        #endregion

        

        #region Generate System ID
        /// <summary>
        /// Generates one system ID and returns it as the Info of a single ObjectInfo entry.
        /// </summary>
        public ProcessResponse GenerateSystemID(BaseRequest oBaseRequest)
        {
            CEnumerator.ReturnCode leReturnCode = CEnumerator.ReturnCode.Failure;
            moBaton = new CBaton();
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            CUtility oUtility = new CUtility(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            ProcessResponse oProcessResponse = new ProcessResponse();
            List<string> loObject = new List<string>();
            bool boNewToken = false;
            string lsSystemID = string.Empty;
            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                oProcessResponse.Token = oBaseRequest.Token;

                if (ACCESS_CONTROL.ManageLogin(oProcessResponse.Token, ref boNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    if (boNewToken)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                    return oProcessResponse;
                }

                // This uses the SEMANTIC message process, since the request carries no per-item
                // ids in this method.
                moBaton.Messages.ProcessId = (int)CEnumerator.MessageProcess.SEMANTIC;
                // lsSystemID starts empty and is filled by ref. On any result other than Success,
                // ObjectInfo is never set. On Success, the single entry's ProcessId keeps its
                // default value.
                leReturnCode = oUtility.GenerateSystemID(ref lsSystemID);
                if (leReturnCode == CEnumerator.ReturnCode.Success)
                {
                    oProcessResponse.ObjectInfo = new List<ObjectInfo>() { new ObjectInfo() { Info = lsSystemID } };
                }
                moBaton.Messages.ProcessStatus = (int)leReturnCode;
            }
            catch (Exception LoEx)
            {
                moBaton.Messages.Add(LoEx.Message);
            }
            finally
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);

                oProcessResponse.ProcessDetails = loProcessDetails;
                ACCESS_CONTROL = null;
                MY_DIAGNOSTICS = null;
                loProcessDetails = null;
            }
            return oProcessResponse;
        }
        #endregion

        #region Get External E-Mail Id
        /// <summary>
        /// Returns external e-mail ids as a DataList for a valid token.
        /// </summary>
        public DataResponse GetExternalEMailIds(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CUtility oUtility = null;
            List<string> loObject = null;
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            string lsToken = string.Empty;
            bool lbNewToken = false;
            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                oDataResponse.Token = oDataRequest.Token;

                if (ACCESS_CONTROL.ManageLogin(oDataResponse.Token, ref lbNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    if (lbNewToken)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                oUtility = new CUtility(ref moBaton);
                moBaton.Messages.ProcessId = (int)CEnumerator.MessageProcess.SEMANTIC;
				// Failure is set after login and before the call, so the status stays Failure
				// unless CUtility changes it on the shared baton.
				moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Failure;

				oDataResponse.DataList = oUtility.GetExternalEMailIds(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                loObject = new List<string>();
                loObject.Add(ex.Message);
                // Exceptions here are reported under the MAIL module and the MAIL_GATEWAY
                // function.
                moBaton.Messages.Add(CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.MAIL, CEnumerator.FunctionName.MAIL_GATEWAY, loObject));
            }
            finally
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);
                oDataResponse.ProcessDetails = loProcessDetails;
                MY_DIAGNOSTICS = null;
                oDataRequest = null;
                ACCESS_CONTROL = null;
                loProcessDetails = null;
            }
            return oDataResponse;
        }
        #endregion

        #region QR Code
        #region Generate QR Code
        /// <summary>
        /// Generates a QR code for each item and returns, for each item, its PROCESS_ID paired with
        /// the image file value from CUtility.
        /// </summary>
        public ProcessResponse GenerateQRCode(QRCodeRequest oQRCodeRequest)
        {
            moBaton = new CBaton();
            bool boNewToken = false;
            string lsGuestToken = string.Empty;
            string lsToken = string.Empty;
            string lsUserPool = string.Empty;
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref this.moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            CUtility oUtility = new CUtility(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode leReturnCode = CEnumerator.ReturnCode.Failure;
            List<string> loObject = new List<string>();
            ProcessResponse oProcessResponse = new ProcessResponse();
            string lsImageFile = string.Empty;
            int liCntr = 0;

            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                oProcessResponse.Token = oQRCodeRequest.Token;

                if (ACCESS_CONTROL.ManageLogin(oProcessResponse.Token, ref boNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    if (boNewToken)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                    return oProcessResponse;
                }


                // Items run in request order, with ProcessId and status reset for each one. An
                // exception stops the remaining items, and the entries added so far stay in
                // ObjectInfo.
                for (liCntr = 0; liCntr < oQRCodeRequest.qRCodes.Count; liCntr++)
                {
                    moBaton.Messages.ProcessId = oQRCodeRequest.qRCodes[liCntr].PROCESS_ID.Value;
                    // lsImageFile is passed by ref and is not reset between items, so each entry
                    // takes whatever value the variable holds after that item's call.
                    leReturnCode = oUtility.GenerateQRCode(oQRCodeRequest.qRCodes[liCntr], ref lsImageFile);

                    // Unlike RegisterDevice, an entry is added for every item whatever
                    // leReturnCode is. For example, three items give three entries in request
                    // order.
                    if (oProcessResponse.ObjectInfo == null)
                    {
                        oProcessResponse.ObjectInfo = new List<ObjectInfo>();
                    }
                    oProcessResponse.ObjectInfo.Add(new ObjectInfo { ProcessId = Convert.ToInt32(oQRCodeRequest.qRCodes[liCntr].PROCESS_ID), Info = lsImageFile });

                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                }
            }
            catch (Exception LoEx)
            {
                moBaton.Messages.Add(LoEx.Message);
            }
            finally
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);

                oProcessResponse.ProcessDetails = loProcessDetails;
                ACCESS_CONTROL = null;
                MY_DIAGNOSTICS = null;
                loProcessDetails = null;
            }
            return oProcessResponse;
        }
        #endregion
        #region Read QR Code
        /// <summary>
        /// Reads QR code data for a DataRequest and returns only the DataList of CUtility's result.
        /// </summary>
        public DataResponse ReadQRCode(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CUtility oUtility = null;
            List<string> loObject = null;
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            string lsToken = string.Empty;
            bool lbNewToken = false;
            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                oDataResponse.Token = oDataRequest.Token;

                if (ACCESS_CONTROL.ManageLogin(oDataResponse.Token, ref lbNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    if (lbNewToken)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                oUtility = new CUtility(ref moBaton);
                moBaton.Messages.ProcessId = (int)CEnumerator.MessageProcess.SEMANTIC;
                // Only DataList is copied, so the echoed Token stays on this method's own response
                // object.
                oDataResponse.DataList = oUtility.ReadQRCode(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                loObject = new List<string>();
                loObject.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.SEMANTICQUERY, CEnumerator.FunctionName.SEMANTIC_QUERY_GATEWAY, loObject));
            }
            finally
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);
                oDataResponse.ProcessDetails = loProcessDetails;
                MY_DIAGNOSTICS = null;
                oDataRequest = null;
                ACCESS_CONTROL = null;
                loProcessDetails = null;
                oUtility = null;
            }
            return oDataResponse;
        }
        #endregion
        #endregion


        #region Convert To Project Time Zone
        /// <summary>
        /// Converts each requested date into the project time zone and returns the converted
        /// strings keyed by PROCESS_ID.
        /// </summary>
        public ProcessResponse ConvertDateToProjectTimeZone(ConvertToProjectTimeZoneRequest oConvertToProjectTimeZoneRequest)
        {
            moBaton = new CBaton();
            bool boNewToken = false;
            string lsGuestToken = string.Empty;
            string lsToken = string.Empty;
            string lsUserPool = string.Empty;
            CAccessControl ACCESS_CONTROL = new CAccessControl(ref this.moBaton);
            CDiagnostics MY_DIAGNOSTICS = new CDiagnostics(ref moBaton);
            CUtility oUtility = new CUtility(ref moBaton);
            List<ProcessDetail> loProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode leReturnCode = CEnumerator.ReturnCode.Failure;
            List<string> loObject = new List<string>();
            ProcessResponse oProcessResponse = new ProcessResponse();
            string lsConvertedDateTime = string.Empty;
            int liCntr = 0;

            try
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Enter);
                oProcessResponse.Token = oConvertToProjectTimeZoneRequest.Token;

                if (ACCESS_CONTROL.ManageLogin(oProcessResponse.Token, ref boNewToken, true, CEnumerator.Modules.BASE, CEnumerator.SubModules.NONE) == CEnumerator.ReturnCode.Failure)
                {
                    if (boNewToken)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                    return oProcessResponse;
                }


                // Items run in request order with the same per-item ProcessId handling as
                // RegisterDevice.
                for (liCntr = 0; liCntr < oConvertToProjectTimeZoneRequest.convertToProjectTimeZone.Count; liCntr++)
                {
                    moBaton.Messages.ProcessId = oConvertToProjectTimeZoneRequest.convertToProjectTimeZone[liCntr].PROCESS_ID.Value;
                    // The call returns the converted string rather than a code, so the status is
                    // set to Success for every item whose call returns. A throw is the only
                    // failure signal, and it ends the loop in the catch.
                    lsConvertedDateTime = oUtility.ConvertDateToProjectTimeZone(oConvertToProjectTimeZoneRequest.convertToProjectTimeZone[liCntr]);
                    leReturnCode = CEnumerator.ReturnCode.Success;

                    if (oProcessResponse.ObjectInfo == null)
                    {
                        oProcessResponse.ObjectInfo = new List<ObjectInfo>();
                    }
                    // An entry is added for every item, with Info set to the string exactly as
                    // returned. Example: items 3 and 4 give entries {3, first result} and {4,
                    // second result}.
                    oProcessResponse.ObjectInfo.Add(new ObjectInfo { ProcessId = Convert.ToInt32(oConvertToProjectTimeZoneRequest.convertToProjectTimeZone[liCntr].PROCESS_ID), Info = lsConvertedDateTime });

                    moBaton.Messages.ProcessStatus = (int)leReturnCode;
                }
            }
            catch (Exception LoEx)
            {
                moBaton.Messages.Add(LoEx.Message);
            }
            finally
            {
                MY_DIAGNOSTICS.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools MY_TOOLS = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                MY_TOOLS.ExitHandler(null, ref loProcessDetails);

                oProcessResponse.ProcessDetails = loProcessDetails;
                ACCESS_CONTROL = null;
                MY_DIAGNOSTICS = null;
                loProcessDetails = null;
            }
            return oProcessResponse;
        }
        #endregion
        #endregion
    }
}
