/*
 * Exposes the access-control operations as service entry points, each wrapping one CAccessControl
 * business call between start and end diagnostics and returning a response whose ProcessDetails
 * come from CTools.ExitHandler. Login, SAMLLogin, WindowsLogin, GuestLogin, AcceptPrivacyPolicy
 * and Logout pass the request straight to the business layer. GenerateOTP, GetOTP and
 * GetLoginPrerequisites first open a guest session and validate it, while
 * GetAccessibleServerDetails validates the caller's own token instead. Every helper in a call is
 * built over the same baton, so the messages, ProcessId and ProcessStatus written during the call
 * are what the finally block turns into process details.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Wrench_BizLogic;
using Wrench_MessageBank;
using Wrench_Shared;
using Wrench_Utilities;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.AccessControl;

namespace Wrench_Gateway
{
    public class AccessControl
    {
        /// <summary>
        /// Per-call context handed by reference to every helper a method creates; each public
        /// method replaces it with a new CBaton as its first step, so a call starts without the
        /// messages or status left by the previous one.
        /// </summary>
        private CBaton moBaton;

        /// <summary>
        /// Issues a guest token, validates it, then asks the business layer for an OTP; the
        /// encrypted random number is returned in ObjectInfo only when generation succeeds and the
        /// request's OTP ends up non-blank.
        /// </summary>
        public ProcessResponse GenerateOTP(WrenchOTP oGenerateOTP)
        {
            moBaton = new CBaton();
            Boolean blnNewLogin = false;
            String astrToken = String.Empty;
            String strUserName = string.Empty; String strLanguage = string.Empty; String strClientTimeZone = string.Empty; String strClientDateFormat = string.Empty;
            CAccessControl objCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objCDiagnostics = new CDiagnostics(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            CEnumerator.ReturnCode rcRet = CEnumerator.ReturnCode.NotOkay;
            List<String> p_lstParamList = new List<String>();
            string astrEncryptedRandomNumber = String.Empty;
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                // Paired with the EndTransaction call in finally, which runs on every exit path,
                // including the early returns below.
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.StartTransaction);
                // Opens a guest session for the IPv6 loopback literal and receives its token
                // through astrToken; the int result is compared with the numeric value of NotOkay.
                if (objCAccessControl.ManageGuestLogin(ref astrToken, "::1") == (int)CEnumerator.ReturnCode.NotOkay)
                {
                    // rcRet still holds its initial NotOkay, so this records failure. The return
                    // still passes through finally, which sets ProcessDetails on this same
                    // response object before the caller receives it.
                    moBaton.Messages.ProcessStatus = (int)rcRet;
                    return oProcessResponse;
                }
                oProcessResponse.Token = astrToken;
                // Validates the guest token for the LOC module and LOC_LOCATION_REFRESH submodule;
                // ManageLogin also reports through blnNewLogin whether it treated this as a new
                // login.
                if (objCAccessControl.ManageLogin(oProcessResponse.Token, ref blnNewLogin, true,
                    CEnumerator.Modules.LOC, CEnumerator.SubModules.LOC_LOCATION_REFRESH, false) ==
                    CEnumerator.ReturnCode.NotOkay)
                {
                    // On a failed check that was a new login, the token is blanked so the response
                    // carries no token.
                    if (blnNewLogin)
                    {
                        oProcessResponse.Token = String.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)rcRet;
                    return oProcessResponse;                    
                }
                moBaton.Messages.ProcessId = (int)CEnumerator.Processes.ClientSiteApp;
                // The encrypted random number comes back through the out parameter; the condition
                // below reads oGenerateOTP.OTP only after this call returns.
                rcRet = objCAccessControl.GenerateOTP(oGenerateOTP,out astrEncryptedRandomNumber);
                // Example: Okay with OTP "4821" adds one ObjectInfo; Okay with OTP null or "   "
                // (trimmed length 0) adds nothing, although the status is still recorded as Okay.
                if (rcRet == CEnumerator.ReturnCode.Okay && oGenerateOTP.OTP != null && oGenerateOTP.OTP.Trim().Length > 0)
                {
                    // A new ProcessResponse may have no ObjectInfo list yet, so it is created
                    // before the first Add.
                    if (oProcessResponse.ObjectInfo == null)
                    {
                        oProcessResponse.ObjectInfo = new List<ObjectInfo>();
                    }
                    oProcessResponse.ObjectInfo.Add(new ObjectInfo() { Info =astrEncryptedRandomNumber, ProcessId = (int)CEnumerator.Processes.ClientSiteApp });
                }
                // Records the business result whether it is Okay or NotOkay.
                moBaton.Messages.ProcessStatus = (int)rcRet;                
            }
            catch (Exception ex)
            {
                // Only the exception text is added to the baton; ProcessStatus is not changed
                // here, so it keeps the last value written before the throw.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EndTransaction);
                CTools ctools = new CTools(ref moBaton);
                CUtility objCUtility = new CUtility(ref moBaton);
                // Called with false on every exit, after the end-of-transaction diagnosis and
                // before the process details are collected.
                objCUtility.ManageScheduledProcess(false);
                // ExitHandler works from the shared baton and fills lstProcessDetail through the
                // ref argument; whatever it leaves there becomes the response's ProcessDetails.
                ctools.ExitHandler(null, ref lstProcessDetail);
                oProcessResponse.ProcessDetails = lstProcessDetail;
                objCAccessControl = null;
                objCDiagnostics = null;
                lstProcessDetail = null;
            }
            return oProcessResponse;
        }
        /// <summary>
        /// Hands the credentials to the business layer without any token check and returns its
        /// DataResponse. If that call throws, the empty response created above is returned with
        /// only ProcessDetails filled.
        /// </summary>
        public DataResponse Login(LoginRequest oLoginRequest)
        {
            moBaton = new CBaton();
            CAccessControl objCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objCDiagnostics = new CDiagnostics(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            List<String> p_lstParamList = new List<String>();
            DataResponse oDataResponse = new DataResponse();
            try
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.StartTransaction);
                moBaton.Messages.ProcessId = (int)CEnumerator.Processes.ClientSiteApp;
                // The whole response object is replaced, so token, data and anything else come
                // from the business layer; ProcessDetails is then set on this replacement in
                // finally.
                oDataResponse = objCAccessControl.Login(oLoginRequest);
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EndTransaction);
                CTools ctools = new CTools(ref moBaton);
                CUtility objCUtility = new CUtility(ref moBaton);
                objCUtility.ManageScheduledProcess(false);
                ctools.ExitHandler(null, ref lstProcessDetail);
                oDataResponse.ProcessDetails = lstProcessDetail;
                objCAccessControl = null;
                objCDiagnostics = null;
                lstProcessDetail = null;
            }
            return oDataResponse;
        }
        /// <summary>
        /// Opens and validates a guest session as GenerateOTP does, then returns the OTP data from
        /// the business layer under the guest token.
        /// </summary>
        public DataResponse GetOTP(DataRequest ogetOTPRequest)
        {
            moBaton = new CBaton();
            Boolean blnNewLogin = false;
            String astrToken = String.Empty;
            String strUserName = string.Empty; String strLanguage = string.Empty; String strClientTimeZone = string.Empty; String strClientDateFormat = string.Empty;
            CAccessControl objCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objCDiagnostics = new CDiagnostics(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            CEnumerator.ReturnCode rcRet = CEnumerator.ReturnCode.NotOkay;
            List<String> p_lstParamList = new List<String>();
            DataResponse oDataResponse = new DataResponse();
            try
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.StartTransaction);
                // Same guest session for the loopback literal; on failure the empty response goes
                // back with status NotOkay.
                if (objCAccessControl.ManageGuestLogin(ref astrToken, "::1") == (int)CEnumerator.ReturnCode.NotOkay)
                {
                    moBaton.Messages.ProcessStatus = (int)rcRet;
                    return oDataResponse;
                }
                oDataResponse.Token = astrToken;
                // Checked against LOC / LOC_LOCATION_REFRESH, the same module pair the other
                // guest-session methods use.
                if (objCAccessControl.ManageLogin(oDataResponse.Token, ref blnNewLogin, true,
                    CEnumerator.Modules.LOC, CEnumerator.SubModules.LOC_LOCATION_REFRESH, false) ==
                    CEnumerator.ReturnCode.NotOkay)
                {
                    if (blnNewLogin)
                    {
                        oDataResponse.Token = String.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)rcRet;
                    return oDataResponse;
                }
                moBaton.Messages.ProcessId = (int)CEnumerator.Processes.ClientSiteApp;
                // Only DataList is taken from the business response; the Token on oDataResponse
                // stays the guest token set above.
                oDataResponse.DataList = objCAccessControl.GetOTP(ogetOTPRequest).DataList;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EndTransaction);
                CTools ctools = new CTools(ref moBaton);
                CUtility objCUtility = new CUtility(ref moBaton);
                objCUtility.ManageScheduledProcess(false);
                ctools.ExitHandler(null, ref lstProcessDetail);
                oDataResponse.ProcessDetails = lstProcessDetail;
                objCAccessControl = null;
                objCDiagnostics = null;
                lstProcessDetail = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// Records the policy acceptance result only as ProcessStatus on the baton; the returned
        /// DataResponse carries no data beyond ProcessDetails.
        /// </summary>
        public DataResponse AcceptPrivacyPolicy(SAMLLoginRequest oLoginRequest)
        {
            moBaton = new CBaton();
            CAccessControl objCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objCDiagnostics = new CDiagnostics(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            List<String> p_lstParamList = new List<String>();
            DataResponse oDataResponse = new DataResponse();
            CEnumerator.ReturnCode rcRet = CEnumerator.ReturnCode.NotOkay;
            try
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.StartTransaction);
                moBaton.Messages.ProcessId = (int)CEnumerator.Processes.ClientSiteApp;
                rcRet = objCAccessControl.AcceptPrivacyPolicy(oLoginRequest);
                moBaton.Messages.ProcessStatus = (int)rcRet;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EndTransaction);
                CTools ctools = new CTools(ref moBaton);
                CUtility objCUtility = new CUtility(ref moBaton);
                objCUtility.ManageScheduledProcess(false);
                ctools.ExitHandler(null, ref lstProcessDetail);
                oDataResponse.ProcessDetails = lstProcessDetail;
                objCAccessControl = null;
                objCDiagnostics = null;
                lstProcessDetail = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// SAML sign-in passed straight to the business layer with no token check; the business
        /// response replaces oDataResponse, and on an exception the empty one is returned instead.
        /// </summary>
        public DataResponse SAMLLogin(SAMLLoginRequest oLoginRequest)
        {
            moBaton = new CBaton();
            CAccessControl objCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objCDiagnostics = new CDiagnostics(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            List<String> p_lstParamList = new List<String>();
            DataResponse oDataResponse = new DataResponse();
            try
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.StartTransaction);
                moBaton.Messages.ProcessId = (int)CEnumerator.Processes.ClientSiteApp;
                oDataResponse = objCAccessControl.SAMLLogin(oLoginRequest);
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EndTransaction);
                CTools ctools = new CTools(ref moBaton);
                CUtility objCUtility = new CUtility(ref moBaton);
                objCUtility.ManageScheduledProcess(false);
                ctools.ExitHandler(null, ref lstProcessDetail);
                oDataResponse.ProcessDetails = lstProcessDetail;
                objCAccessControl = null;
                objCDiagnostics = null;
                lstProcessDetail = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// Windows sign-in handled the same way as Login and SAMLLogin: no token check, and the
        /// business layer's DataResponse is returned with ProcessDetails added.
        /// </summary>
        public DataResponse WindowsLogin(WindowsLoginRequest oLoginRequest)
        {
            moBaton = new CBaton();
            CAccessControl objCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objCDiagnostics = new CDiagnostics(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            List<String> p_lstParamList = new List<String>();
            DataResponse oDataResponse = new DataResponse();
            try
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.StartTransaction);
                moBaton.Messages.ProcessId = (int)CEnumerator.Processes.ClientSiteApp;
                oDataResponse = objCAccessControl.WindowsLogin(oLoginRequest);
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EndTransaction);
                CTools ctools = new CTools(ref moBaton);
                CUtility objCUtility = new CUtility(ref moBaton);
                objCUtility.ManageScheduledProcess(false);
                ctools.ExitHandler(null, ref lstProcessDetail);
                oDataResponse.ProcessDetails = lstProcessDetail;
                objCAccessControl = null;
                objCDiagnostics = null;
                lstProcessDetail = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// Ends the session described by the request; the outcome is visible only as ProcessStatus,
        /// and the ProcessResponse returned holds just ProcessDetails.
        /// </summary>
        public ProcessResponse Logout(LogoutRequest oLogoutRequest)
        {
            moBaton = new CBaton();
            CAccessControl objCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse oProcessResponse=new ProcessResponse();
            CDiagnostics objCDiagnostics = new CDiagnostics(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            CEnumerator.ReturnCode rcRet = CEnumerator.ReturnCode.NotOkay;
            List<String> p_lstParamList = new List<String>();
            try
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.StartTransaction);
                moBaton.Messages.ProcessId = (int)CEnumerator.Processes.ClientSiteApp;
                rcRet = objCAccessControl.Logout(oLogoutRequest);
                moBaton.Messages.ProcessStatus = (int)rcRet;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EndTransaction);
                CTools ctools = new CTools(ref moBaton);
                CUtility objCUtility = new CUtility(ref moBaton);
                objCUtility.ManageScheduledProcess(false);
                ctools.ExitHandler(null, ref lstProcessDetail);
                oProcessResponse.ProcessDetails = lstProcessDetail;
                objCAccessControl = null;
                objCDiagnostics = null;
                lstProcessDetail = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// Unlike the guest-session methods, this validates the token supplied by the caller rather
        /// than opening a guest session.
        /// </summary>
        public DataResponse GetAccessibleServerDetails(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            Boolean blnNewLogin = false;
            String astrToken = String.Empty;
            String strUserName = string.Empty; String strLanguage = string.Empty; String strClientTimeZone = string.Empty; String strClientDateFormat = string.Empty;
            CAccessControl objCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objCDiagnostics = new CDiagnostics(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            CEnumerator.ReturnCode rcRet = CEnumerator.ReturnCode.NotOkay;
            List<String> p_lstParamList = new List<String>();
            DataResponse oDataResponse = new DataResponse();
            try
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.StartTransaction);
                // The request token is echoed into the response so it can be cleared below if the
                // check starts a new login.
                oDataResponse.Token = oDataRequest.Token;
                if (objCAccessControl.ManageLogin(oDataResponse.Token, ref blnNewLogin, true,
                    CEnumerator.Modules.LOC, CEnumerator.SubModules.LOC_LOCATION_REFRESH, false) ==
                    CEnumerator.ReturnCode.NotOkay)
                {
                    if (blnNewLogin)
                    {
                        oDataResponse.Token = String.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)rcRet;
                    return oDataResponse;
                }
                moBaton.Messages.ProcessId = (int)CEnumerator.Processes.ClientSiteApp;
                // Only DataList is copied from the business response; this method does not assign
                // ProcessStatus when the check passes.
                oDataResponse.DataList = objCAccessControl.GetAccessibleServerDetails(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EndTransaction);
                CTools ctools = new CTools(ref moBaton);
                CUtility objCUtility = new CUtility(ref moBaton);
                objCUtility.ManageScheduledProcess(false);
                ctools.ExitHandler(null, ref lstProcessDetail);
                oDataResponse.ProcessDetails = lstProcessDetail;
                objCAccessControl = null;
                objCDiagnostics = null;
                lstProcessDetail = null;
            }
            return oDataResponse;
        }
        /// <summary>
        /// Runs before a user has signed in, so it opens its own guest session and validates it
        /// against LOC / LOC_LOCATION_REFRESH before fetching the prerequisites.
        /// </summary>
        public DataResponse GetLoginPrerequisites(DataRequest ogetLoginRequest)
        {
            moBaton = new CBaton();
            Boolean blnNewLogin = false;
            String astrToken = String.Empty;
            String strUserName = string.Empty; String strLanguage = string.Empty; String strClientTimeZone = string.Empty; String strClientDateFormat = string.Empty;
            CAccessControl objCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objCDiagnostics = new CDiagnostics(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            CEnumerator.ReturnCode rcRet = CEnumerator.ReturnCode.NotOkay;
            List<String> p_lstParamList = new List<String>();
            DataResponse oDataResponse = new DataResponse();
            try
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.StartTransaction);
                if (objCAccessControl.ManageGuestLogin(ref astrToken, "::1") == (int)CEnumerator.ReturnCode.NotOkay)
                {
                    moBaton.Messages.ProcessStatus = (int)rcRet;
                    return oDataResponse;
                }
                oDataResponse.Token = astrToken;
                if (objCAccessControl.ManageLogin(oDataResponse.Token, ref blnNewLogin, true,
                    CEnumerator.Modules.LOC, CEnumerator.SubModules.LOC_LOCATION_REFRESH, false) ==
                    CEnumerator.ReturnCode.NotOkay)
                {
                    if (blnNewLogin)
                    {
                        oDataResponse.Token = String.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)rcRet;
                    return oDataResponse;
                }
                moBaton.Messages.ProcessId = (int)CEnumerator.Processes.ClientSiteApp;
                // Copies just DataList; the response keeps the guest token assigned above.
                oDataResponse.DataList = objCAccessControl.GetLoginPrerequisites(ogetLoginRequest).DataList;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EndTransaction);
                CTools ctools = new CTools(ref moBaton);
                CUtility objCUtility = new CUtility(ref moBaton);
                objCUtility.ManageScheduledProcess(false);
                ctools.ExitHandler(null, ref lstProcessDetail);
                oDataResponse.ProcessDetails = lstProcessDetail;
                objCAccessControl = null;
                objCDiagnostics = null;
                lstProcessDetail = null;
            }
            return oDataResponse;
        }        
        /// <summary>
        /// Guest sign-in passed straight to the business layer; its DataResponse replaces the local
        /// one, and on an exception the empty one is returned.
        /// </summary>
        public DataResponse GuestLogin(GuestLoginRequest guestLogin)
        {
            moBaton = new CBaton();
            CAccessControl objCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objCDiagnostics = new CDiagnostics(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            List<String> p_lstParamList = new List<String>();
            DataResponse oDataResponse = new DataResponse();
            try
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.StartTransaction);
                moBaton.Messages.ProcessId = (int)CEnumerator.Processes.ClientSiteApp;
                oDataResponse = objCAccessControl.GuestLogin(guestLogin);
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EndTransaction);
                CTools ctools = new CTools(ref moBaton);
                CUtility objCUtility = new CUtility(ref moBaton);
                objCUtility.ManageScheduledProcess(false);
                ctools.ExitHandler(null, ref lstProcessDetail);
                oDataResponse.ProcessDetails = lstProcessDetail;
                objCAccessControl = null;
                objCDiagnostics = null;
                lstProcessDetail = null;
            }
            return oDataResponse;
        }
    }
}
