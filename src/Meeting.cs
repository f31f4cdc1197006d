/*
 * Exposes meeting operations as service entry points that each run the same sequence on a fresh
 * CBaton. Each one logs WEBSERVICE_START through CDiagnostics, checks a token through
 * CAccessControl, passes the request to the CMeeting business layer, and records a process id or
 * status on the baton's Messages. Exceptions are caught and added to those messages rather than
 * thrown to the caller. A finally block logs WEBSERVICE_END, calls ManageScheduledProcess(false)
 * and lets CTools.ExitHandler fill the ProcessDetails placed on the response. Because of that
 * finally block, even an early return after a failed login carries process details.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Wrench_MessageBank;
using Wrench_Shared;
using Wrench_BizLogic;
using Wrench_DataContract.Meeting;
using Wrench_DataContract.Utilities;
using Wrench_Utilities;

namespace Wrench_Gateway
{
    /// <summary>
    /// Keeps no state between calls except moBaton, which every public method replaces on entry.
    /// </summary>
    public class Meeting
    {
        /// <summary>
        /// Baton of the call in progress. Each public method assigns a new CBaton here before
        /// building any helper, and each helper takes it by ref, so all of them report into the
        /// same Messages object. As an instance field it holds the baton of whichever call assigned
        /// it last.
        /// </summary>
        Wrench_Shared.CBaton moBaton;

        public Meeting()
        {
            // Need this constructor for a gateway to expose itself as a webservice.
            // Do Nothing
        }

        public ProcessResponse ManageMeetingTypeOperationLink(MeetingTypeMailOperationlinkRequest oMeetingTypeMailOperationlink)
        {
            // This must come first: the helpers below receive moBaton at construction, so building
            // them earlier would hand them the previous call's baton, or null on a new instance.
            moBaton = new CBaton();
            bool bNewToken = false;
            string sToken = string.Empty;
            string sLastLoginDate = string.Empty;
            string sLastLoginTime = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiag = new CDiagnostics(ref moBaton);
            CMeeting oMeeting = new CMeeting(ref moBaton);
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            // Starts as IS_NOT_SAVED, and that is the status written to the baton when login
            // fails, because no business call has run yet to change it.
            CEnumerator.ReturnCode functionReturnCode = CEnumerator.ReturnCode.IS_NOT_SAVED;
            List<string> arrParm = new List<string>(); int i = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_START);
                //GateWay Login         
                oProcessResponse.Token = oMeetingTypeMailOperationlink.Token;
                // The token is copied into the response before the check. When login fails and
                // bNewToken comes back true, the token is blanked so the caller does not get it
                // back.
                if (oAccessControl.ManageLogin(oProcessResponse.Token, out bNewToken, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY) == CEnumerator.ReturnCode.IS_NOT_OK)
                {
                    if (bNewToken)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (Int32)functionReturnCode;
                    // Returning from inside try still runs the finally block, so WEBSERVICE_END is
                    // logged and ProcessDetails are filled even after a failed login.
                    return oProcessResponse;
                }

                // Each entry sets ProcessId, runs CMeeting and then overwrites ProcessStatus, so
                // after the loop the baton holds only the last entry's status. For example, with
                // two entries returning a failure and then a success, the success is what remains.
                // With an empty list the loop never runs and no status is set inside try.
                for (i = 0; i < oMeetingTypeMailOperationlink.meetingTypeMailOperationlinks.Count; i++)
                {
                    // Any exception from an entry ends the loop at that point. Entries before it
                    // have already gone to CMeeting, and later ones are not processed.
                    moBaton.Messages.ProcessId = oMeetingTypeMailOperationlink.meetingTypeMailOperationlinks[i].PROCESS_ID.Value;
                    functionReturnCode = oMeeting.ManageMeetingTypeOperationLink(oMeetingTypeMailOperationlink.meetingTypeMailOperationlinks[i].meetingTypeMailOperationlinks);
                    moBaton.Messages.ProcessStatus = (Int32)functionReturnCode;
                    
                }
            }
            catch (Exception ex)
            {
                // Only the raw exception text is added here, whereas the read methods wrap it in
                // the MSG_SYSTEM_ERROR message from CMsgManager.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_END);
                CTools oTools = new CTools(ref moBaton);

                CUtility oUtility = new CUtility(ref moBaton);
                // This runs on every exit path, including failed logins and caught exceptions.
                oUtility.ManageScheduledProcess(false);

                // ExitHandler takes processDetails by ref, so whichever list it leaves in the
                // variable is what the response carries. It has to run before the variable is set
                // to null below.
                oTools.ExitHandler(null, ref processDetails);
                oProcessResponse.ProcessDetails = processDetails;

                oAccessControl = null;
                oDiag = null;
                oMeeting = null;
                processDetails = null;
            }
            return oProcessResponse;
        }
        public DataResponse GetMeetingTypeOperationLinkDetails(DataRequest oGetMeetingTypeOperationLinkDetails)
        {
            moBaton = new CBaton();
            bool bNewToken = false;
            CDiagnostics oDiag = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CMeeting oMeetingTypeBL = new CMeeting(ref moBaton);
            List<string> arrParm = null;
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            try
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_START);
                // The request token is copied to the response before the login check. It is
                // returned to the caller unless login fails with bNewToken true.
                oDataResponse.Token = oGetMeetingTypeOperationLinkDetails.Token;
                if (oAccessControl.ManageLogin(oDataResponse.Token, out bNewToken, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY) == CEnumerator.ReturnCode.IS_NOT_OK)
                {
                    if (bNewToken)
                        oDataResponse.Token = string.Empty;
                    return oDataResponse;
                }
                // The read is tagged PROCESS_ID_1, and no ProcessStatus is assigned on success.
                moBaton.Messages.ProcessId = (Int32)CEnumerator.ProcessID.PROCESS_ID_1;
                // Only DataList is taken from the business-layer response. Its other members are
                // dropped, and ProcessDetails come from ExitHandler instead.
                oDataResponse.DataList = oMeetingTypeBL.GetMeetingTypeOperationLinkDetails(oGetMeetingTypeOperationLinkDetails).DataList;

            }
            catch (Exception ex)
            {
                arrParm = new List<string>();
                arrParm.Add(ex.Message);
                // The exception text becomes the parameter of the MEETING module's
                // MSG_SYSTEM_ERROR message, tagged IS_ERROR.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.MEETING, (Int32)CEnumerator.MSG.MSG_SYSTEM_ERROR, arrParm, (Int32)CEnumerator.MessageType.IS_ERROR));
            }
            finally
            {

                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_END);
                CTools oTools = new CTools(ref moBaton);

                CUtility oUtility = new CUtility(ref moBaton);
                oUtility.ManageScheduledProcess(false);

                oTools.ExitHandler(null, ref processDetails);
                oDataResponse.ProcessDetails = processDetails;

                oDiag = null;
                oMeetingTypeBL = null;
                oAccessControl = null;
                processDetails = null;
            }


            return oDataResponse;
        }

        public DataResponse GetMeetingTypeOperationLinkList(DataRequest oGetMeetingTypeOperationLinkList)
        {
            moBaton = new CBaton();
            bool bNewToken = false;
            CDiagnostics oDiag = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CMeeting oMeetingTypeBL = new CMeeting(ref moBaton);
            List<string> arrParm = null;
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            try
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_START);
                oDataResponse.Token = oGetMeetingTypeOperationLinkList.Token;
                // Same login rules as the details read: blank the token only when bNewToken is true,
                // then return through the finally block.
                if (oAccessControl.ManageLogin(oDataResponse.Token, out bNewToken, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY) == CEnumerator.ReturnCode.IS_NOT_OK)
                {
                    if (bNewToken)
                        oDataResponse.Token = string.Empty;
                    return oDataResponse;
                }
                // Same PROCESS_ID_1 tagging and DataList copy as the details read, but against the
                // list query of CMeeting.
                moBaton.Messages.ProcessId = (Int32)CEnumerator.ProcessID.PROCESS_ID_1;
                oDataResponse.DataList = oMeetingTypeBL.GetMeetingTypeOperationLinkList(oGetMeetingTypeOperationLinkList).DataList;

            }
            catch (Exception ex)
            {
                arrParm = new List<string>();
                arrParm.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.MEETING, (Int32)CEnumerator.MSG.MSG_SYSTEM_ERROR, arrParm, (Int32)CEnumerator.MessageType.IS_ERROR));
            }
            finally
            {

                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_END);
                CTools oTools = new CTools(ref moBaton);

                CUtility oUtility = new CUtility(ref moBaton);
                oUtility.ManageScheduledProcess(false);

                oTools.ExitHandler(null, ref processDetails);
                oDataResponse.ProcessDetails = processDetails;

                oDiag = null;
                oMeetingTypeBL = null;
                oAccessControl = null;
                processDetails = null;
            }


            return oDataResponse;

        }

        public ProcessResponse GenerateExternalResourceOTP(WrenchOTP oGenerateOTP)
        {
            moBaton = new CBaton();
            bool bNewToken = false;
            string sToken = string.Empty;
            string sLastLoginDate = string.Empty;
            string sLastLoginTime = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiag = new CDiagnostics(ref moBaton);
            CMeeting oMeeting = new CMeeting(ref moBaton);
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode functionReturnCode = CEnumerator.ReturnCode.IS_NOT_SAVED;
            List<string> arrParm = null;
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                // No token is read from the request. ManageGuestLogin fills sToken by ref for the
                // loopback address ::1, and that token then passes through the usual ManageLogin
                // check below.
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_START);
                //GateWay Login         

                if (oAccessControl.ManageGuestLogin(ref sToken, "::1") == ((int)CEnumerator.ReturnCode.IS_NOT_OK))
                {
                    // ManageGuestLogin returns an int, which is why IS_NOT_OK is cast for the
                    // comparison. A failure here returns with status IS_NOT_SAVED.
                    moBaton.Messages.ProcessStatus = (Int32)functionReturnCode;
                    return oProcessResponse;
                }

                // sToken is never copied to the response, so the response Token is not taken from
                // the guest login.
                if (oAccessControl.ManageLogin(sToken, out bNewToken, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY) == CEnumerator.ReturnCode.IS_NOT_OK)
                {
                    if (bNewToken)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (Int32)functionReturnCode;
                    return oProcessResponse;
                }

                // The whole WrenchOTP request goes to CMeeting, and its return code becomes the
                // process status. No ProcessId is set in this method.
                functionReturnCode = oMeeting.GenerateExternalResourceOTP(oGenerateOTP);
                moBaton.Messages.ProcessStatus = (Int32)functionReturnCode;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_END);
                CTools oTools = new CTools(ref moBaton);

                CUtility oUtility = new CUtility(ref moBaton);
                oUtility.ManageScheduledProcess(false);

                oTools.ExitHandler(null, ref processDetails);
                oProcessResponse.ProcessDetails = processDetails;

                oAccessControl = null;
                oDiag = null;
                oMeeting = null;
                processDetails = null;
            }
            return oProcessResponse;
        }



        public DataResponse GetMeetingDetailsForExternalResource(GetMeetingDeatils getMeeting)
        {
            moBaton = new CBaton();
            bool bNewToken = false;
            CDiagnostics oDiag = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CMeeting oMeetingBL = new CMeeting(ref moBaton);
            List<string> arrParm = null;
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            string sToken = string.Empty;
            CEnumerator.ReturnCode functionReturnCode = CEnumerator.ReturnCode.IS_NOT_SAVED;
            try
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_START);
                // This overload takes bNewToken by ref plus an extra true flag, the form used by
                // the external-resource operations that read a token from the request. The token
                // is copied to the response only after the check passes.
                if (oAccessControl.ManageLogin(getMeeting.Token, ref bNewToken, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, true) == CEnumerator.ReturnCode.IS_NOT_OK)
                {
                    // bNewToken is passed by ref, so its false starting value stands unless
                    // ManageLogin assigns it.
                    if (bNewToken)
                        oDataResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (Int32)functionReturnCode;
                    return oDataResponse;
                }
                oDataResponse.Token = getMeeting.Token;
                moBaton.Messages.ProcessId = (Int32)CEnumerator.ProcessID.PROCESS_ID_1;
                oDataResponse.DataList = oMeetingBL.GetMeetingDetailsForExternalResource(getMeeting).DataList;
                // Unlike the other reads, success is marked COMPLETED explicitly.
                moBaton.Messages.ProcessStatus = (Int32)CEnumerator.ProcessStatus.COMPLETED;
            }
            catch (Exception ex)
            {
                arrParm = new List<string>();
                arrParm.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.MEETING, (Int32)CEnumerator.MSG.MSG_SYSTEM_ERROR, arrParm, (Int32)CEnumerator.MessageType.IS_ERROR));
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_END);
                CTools oTools = new CTools(ref moBaton);

                CUtility oUtility = new CUtility(ref moBaton);
                oUtility.ManageScheduledProcess(false);

                oTools.ExitHandler(null, ref processDetails);
                oDataResponse.ProcessDetails = processDetails;

                oDiag = null;
                oMeetingBL = null;
                oAccessControl = null;
                processDetails = null;
            }
            return oDataResponse;
        }


        public MeetingReponse ManageMinuteForExternalResource(Minutes oMinutes)
        {
            moBaton = new CBaton();
            bool bNewToken = false;
            string sToken = string.Empty;
            string sLastLoginDate = string.Empty;
            string sLastLoginTime = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            // Created at the start rather than in finally, because DataSetToList is needed inside
            // try. The same instance later runs ExitHandler.
            CTools oTools = new CTools(ref moBaton);
            CDiagnostics oDiag = new CDiagnostics(ref moBaton);
            CMeeting oMeetingBL = new CMeeting(ref moBaton);
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode functionReturnCode = CEnumerator.ReturnCode.IS_NOT_SAVED;
            List<string> arrParm = null;
            MeetingReponse oMeetingReponse = new MeetingReponse();

            try
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_START);
                //GateWay Login         
                if (oAccessControl.ManageLogin(oMinutes.Token, ref bNewToken, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, true) == CEnumerator.ReturnCode.IS_NOT_OK)
                {
                    if (bNewToken)
                        oMeetingReponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (Int32)functionReturnCode;
                    return oMeetingReponse;
                }
                oMeetingReponse.Token = oMinutes.Token;

                // ds is an out argument, so CMeeting must assign it before returning normally, and
                // this empty DataSet is always replaced.
                DataSet ds = new DataSet();
                functionReturnCode = oMeetingBL.ManageMinuteForExternalResource(oMinutes, out ds);
                // meetingMailDetails is filled only when a data set with at least one table comes
                // back. A null or table-less result leaves it unset, while the status is still
                // recorded below.
                if (ds != null && ds.Tables.Count > 0)
                {
                    oMeetingReponse.meetingMailDetails = oTools.DataSetToList(ds);
                }
                moBaton.Messages.ProcessStatus = (Int32)functionReturnCode;

            }
            catch (Exception ex)
            {
                // Raw exception text, as in the other write operations.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_END);
                CUtility oUtility = new CUtility(ref moBaton);
                oUtility.ManageScheduledProcess(false);

                oTools.ExitHandler(null, ref processDetails);
                oMeetingReponse.ProcessDetails = processDetails;

                oAccessControl = null;
                oDiag = null;
                oTools = null;
                oMeetingBL = null;
                processDetails = null;
            }
            return oMeetingReponse;
        }

        public DataResponse GetMinuteDetailsForExternalResource(GetMinute getMinute)
        {
            moBaton = new CBaton();
            bool bNewToken = false;
            CDiagnostics oDiag = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CMeeting oMeetingBL = new CMeeting(ref moBaton);
            List<string> arrParm = null;
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CEnumerator.ReturnCode functionReturnCode = CEnumerator.ReturnCode.IS_NOT_SAVED;
            try
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_START);
                // Same external login overload as the meeting-details read, with Token set on the
                // response only after success.
                if (oAccessControl.ManageLogin(getMinute.Token, ref bNewToken, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, true) == CEnumerator.ReturnCode.IS_NOT_OK)
                {
                    if (bNewToken)
                        oDataResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (Int32)functionReturnCode;
                    return oDataResponse;
                }
                oDataResponse.Token = getMinute.Token;
                moBaton.Messages.ProcessId = (Int32)CEnumerator.ProcessID.PROCESS_ID_1;
                // Tagged PROCESS_ID_1 like the other reads. Only DataList is kept, and no success
                // status is written.
                oDataResponse.DataList = oMeetingBL.GetMinuteDetailsForExternalResource(getMinute).DataList;

            }
            catch (Exception ex)
            {
                arrParm = new List<string>();
                arrParm.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.MEETING, (Int32)CEnumerator.MSG.MSG_SYSTEM_ERROR, arrParm, (Int32)CEnumerator.MessageType.IS_ERROR));
            }
            finally
            {
                oDiag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.WEBSERVICE_END);
                CTools oTools = new CTools(ref moBaton);

                CUtility oUtility = new CUtility(ref moBaton);
                oUtility.ManageScheduledProcess(false);

                oTools.ExitHandler(null, ref processDetails);
                oDataResponse.ProcessDetails = processDetails;

                oDiag = null;
                oMeetingBL = null;
                oAccessControl = null;
                processDetails = null;
            }
            return oDataResponse;
        }


    }
}
