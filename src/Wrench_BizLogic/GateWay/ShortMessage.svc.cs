/*
 * Gateway over Wrench_BizLogic.CShortMessage for SMS settings: one method applies a batch of
 * configuration entries, two read configurations or templates. Each call creates a fresh baton,
 * checks the request token against the SHM module's SHM_SMS_CONFIGURATION submodule through
 * CAccessControl, and runs the business call. A finally block then closes diagnostics and builds
 * ProcessDetails with CTools.ExitHandler. The business class is written with its full namespace
 * because this gateway class has the same short name.
 */
using System;
using System.Collections.Generic;
using Wrench_BizLogic;
using Wrench_DataContract.Utilities;
using Wrench_MessageBank;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic.GateWay
{
    public class CShortMessage
    {
        private CBaton moBaton;

        /// <summary>
        /// The baton created here is replaced by every public method before use.
        /// </summary>
        public CShortMessage()
        {
            moBaton = new CBaton();
        }

        /// <summary>
        /// Applies each configuration entry in the request in list order, after a single token
        /// check covering the whole batch.
        /// </summary>
        public ProcessResponse ManageSMSConfiguration(Wrench_DataContract.ShortMessage.SMSConfigurationRequest oSMSConfigurationRequest)
        {
            moBaton = new CBaton();
            Boolean blnNewLogin = false;
            String strUserName = string.Empty; String strLanguage = string.Empty; String strClientTimeZone = string.Empty; String strClientDateFormat = string.Empty;
            int iScPrID = -1;
            CAccessControl objCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objCDiagnostics = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CShortMessage objCSMSConfiguration = new Wrench_BizLogic.CShortMessage(ref moBaton);
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            CEnumerator.ReturnCode rcRet = CEnumerator.ReturnCode.NotOkay;
            List<String> p_lstParamList = new List<String>();
            Int32 i = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.StartTransaction);
                oProcessResponse.Token = oSMSConfigurationRequest.Token;
                
                // The ManageLogin result is cast to int and compared with NotOkay's numeric value;
                // on failure nothing in the batch is applied.
                if (((int)objCAccessControl.ManageLogin(oProcessResponse.Token, ref blnNewLogin, true,
                    CEnumerator.Modules.SHM, CEnumerator.SubModules.SHM_SMS_CONFIGURATION, false)) ==
                    (int)CEnumerator.ReturnCode.NotOkay)
                {
                    if (blnNewLogin)
                    {
                        oProcessResponse.Token = String.Empty;
                    }
                    // rcRet is still its initial NotOkay here, so the early return records
                    // failure; finally still attaches ProcessDetails.
                    moBaton.Messages.ProcessStatus = (int)rcRet;
                    return oProcessResponse;
                }
                CTools objTools = new CTools(ref moBaton);
                
                // A failing entry does not stop the loop. ProcessStatus is overwritten on each
                // pass, so results Okay, NotOkay, Okay leave the status Okay.
                for (i = 0; i < oSMSConfigurationRequest.sMSConfigurations.Count; i++)
                {
                    // Each entry supplies its own process id; PROCESS_ID is read through .Value,
                    // so an entry without one throws and ends the loop in the catch below.
                    moBaton.Messages.ProcessId = oSMSConfigurationRequest.sMSConfigurations[i].PROCESS_ID.Value;
                    rcRet = objCSMSConfiguration.ManageSMSConfiguration(oSMSConfigurationRequest.sMSConfigurations[i]);
                    moBaton.Messages.ProcessStatus = (int)rcRet;
                }
            }
            catch (Exception ex)
            {
                // Only the exception text is recorded; entries already applied before the throw
                // are not undone here.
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
                objCSMSConfiguration = null;
                lstProcessDetail = null;
            }
            return oProcessResponse;
        }
        /// <summary>
        /// Validates the token, then returns the SMS configurations produced by the business layer
        /// through its out parameter.
        /// </summary>
        public DataResponse GetSMSConfigurations(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            CAccessControl objCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objCDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            List<String> p_lstParamList = null;
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            string astrUserId = string.Empty; Boolean blnNewLogin = false;
            try
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.StartTransaction);
                oDataResponse.Token = oDataRequest.Token;
                if (((int)objCAccessControl.ManageLogin(oDataResponse.Token, ref blnNewLogin,
                    true, CEnumerator.Modules.SHM, CEnumerator.SubModules.SHM_SMS_CONFIGURATION, false)) == (int)CEnumerator.ReturnCode.NotOkay)
                {
                    if (blnNewLogin)
                    {
                        oDataResponse.Token = String.Empty;
                    }
                    // Unlike ManageSMSConfiguration, this early return does not set ProcessStatus
                    // on the baton.
                    return oDataResponse;
                }
                Wrench_BizLogic.CShortMessage objCSMSConfiguration = new Wrench_BizLogic.CShortMessage(ref moBaton);
                moBaton.Messages.ProcessId = (int)CEnumerator.Processes.ClientSiteApp;
                // Status is set to NotOkay before the business call runs.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.NotOkay;
                // The out parameter replaces oDataResponse, so the Token assigned above is not
                // carried into the returned object by this method.
                if (objCSMSConfiguration.GetSMSConfigurations(oDataRequest, out oDataResponse)
                    == CEnumerator.ReturnCode.Okay)
                {
                    // Returning here still runs finally, which sets ProcessDetails on the object
                    // the business layer produced.
                    return oDataResponse;
                }
            }
            catch (Exception ex)
            {
                // The exception text is passed as the single parameter of the SHORTMESSAGE /
                // COMMON_FUNCTIONS error message, which is then added to the baton as an Error
                // with return code NotOkay.
                p_lstParamList = new List<string>();
                p_lstParamList.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.SHORTMESSAGE, (int)CEnumerator.SubModules.COMMON_FUNCTIONS, p_lstParamList,
                    (int)CEnumerator.MessageType.Error), "", -1, -1, "", (int)CEnumerator.Processes.ClientSiteApp, null,
                    CEnumerator.MessageType.Error, null, CEnumerator.ReturnCode.NotOkay, null);
            }
            finally
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EndTransaction);
                CTools ctools = new CTools(ref moBaton);
                CUtility objCUtility = new CUtility(ref moBaton);
                objCUtility.ManageScheduledProcess(false);
                ctools.ExitHandler(null, ref lstProcessDetail);
                oDataResponse.ProcessDetails = lstProcessDetail;
                objCDiagnostics = null;
                oDataRequest = null;
                objCAccessControl = null;
                lstProcessDetail = null;
            }
            return oDataResponse;
        }
        /// <summary>
        /// Works like GetSMSConfigurations, token check and message handling included, but fetches
        /// SMS templates; access is checked against the same SHM_SMS_CONFIGURATION submodule.
        /// </summary>
        public DataResponse GetSMSTemplates(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            CAccessControl objCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objCDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            List<String> p_lstParamList = null;
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();
            string astrUserId = string.Empty; Boolean blnNewLogin = false;
            try
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.StartTransaction);
                oDataResponse.Token = oDataRequest.Token;
                if (((int)objCAccessControl.ManageLogin(oDataResponse.Token, ref blnNewLogin,
                    true, CEnumerator.Modules.SHM, CEnumerator.SubModules.SHM_SMS_CONFIGURATION, false)) == (int)CEnumerator.ReturnCode.NotOkay)
                {
                    if (blnNewLogin)
                    {
                        oDataResponse.Token = String.Empty;
                    }
                    return oDataResponse;
                }
                Wrench_BizLogic.CShortMessage objCSMSConfiguration = new Wrench_BizLogic.CShortMessage(ref moBaton);
                moBaton.Messages.ProcessId = (int)CEnumerator.Processes.ClientSiteApp;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.NotOkay;
                // As with configurations, the out argument replaces oDataResponse, and the early
                // return on Okay still passes through finally.
                if (objCSMSConfiguration.GetSMSTemplates(oDataRequest, out oDataResponse)
                    == CEnumerator.ReturnCode.Okay)
                {
                    return oDataResponse;
                }
            }
            catch (Exception ex)
            {
                p_lstParamList = new List<string>();
                p_lstParamList.Add(ex.Message);
                // On an exception the response returned is whatever oDataResponse holds at that
                // moment, with ProcessDetails added in finally.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.SHORTMESSAGE, (int)CEnumerator.SubModules.COMMON_FUNCTIONS, p_lstParamList,
                    (int)CEnumerator.MessageType.Error), "", -1, -1, "", (int)CEnumerator.Processes.ClientSiteApp, null,
                    CEnumerator.MessageType.Error, null, CEnumerator.ReturnCode.NotOkay, null);
            }
            finally
            {
                objCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EndTransaction);
                CTools ctools = new CTools(ref moBaton);
                CUtility objCUtility = new CUtility(ref moBaton);
                objCUtility.ManageScheduledProcess(false);
                ctools.ExitHandler(null, ref lstProcessDetail);
                oDataResponse.ProcessDetails = lstProcessDetail;
                objCDiagnostics = null;
                oDataRequest = null;
                objCAccessControl = null;
                lstProcessDetail = null;
            }
            return oDataResponse;
        }
    }
}
