/*
 * Routes master-data requests (users and user profiles, meeting types, sub-origins, RFI types,
 * sheet-size standards, predefined lists and activities) from the gateway to CMaster after
 * checking the caller's token. Every public method follows one sequence: it creates a CBaton and
 * passes it by ref to CAccessControl, CDiagnostics and CMaster so they share it. It then writes a
 * start trace, validates the token with ManageLogin and returns early on Failure, and calls
 * CMaster once per item for write requests or once for read requests. In finally it writes an end
 * trace, runs CUtility.ManageScheduledProcess and lets CTools.ExitHandler produce the list stored
 * in ProcessDetails. Exceptions thrown in the try body are recorded on the baton rather than
 * rethrown, so a response object is returned even when a step fails. Write methods return a
 * ProcessResponse, and read methods return a DataResponse whose data comes from CMaster.
 */
using System.Collections.Generic;
using System;
using Wrench_Shared;
using Wrench_DataContract;
using Wrench_Utilities;
using Wrench_BizLogic;
using Wrench_MessageBank;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.Master;

namespace Wrench_Gateway
{
    /// <summary>
    /// The class is used to direct the service operations to the corresponding business logic.
    /// </summary>
    public class Master
    {
        /// <summary>
        /// Baton for the current call. Every public method except ManageSubOrigin and
        /// ManagePredefinedLov replaces it with a new CBaton at entry, so the field always holds
        /// the baton of the most recent such call on this instance, not a value carried between
        /// requests.
        /// </summary>
        private CBaton moBaton;
        /// <summary>
        /// DisableUser
        /// </summary>
        /// <param name="oDisableUserRequest"></param>
        public ProcessResponse DisableUser(DisableUserRequest oDisableUserRequest)
        {
            // A fresh baton per call. Each helper created below receives it by ref, so access
            // control, diagnostics, the business object and the later CTools and CUtility all read
            // and write the same messages, process id and process status.
            moBaton = new CBaton();
            bool bAccessValid = false;
            String sMessage = string.Empty;
            String sModule = string.Empty;
            String sScreen = string.Empty;
            // The three helpers are built before the try, so they already exist when the finally
            // block runs, even if the try body fails on its first statement.
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            CMaster oMasterBiz = new CMaster(ref moBaton);
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            // Starts as Failure and is overwritten first by ManageLogin and then by each item's
            // result, so after the loop it holds the last item's result.
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.Failure;
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                // The start trace is written before the request is touched. A null request throws
                // on the next line, lands in the catch, and is still bracketed by this start trace
                // and the end trace in finally.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);
                // The token is copied into the response first, so the caller gets its own token
                // back on every path except the one that blanks it below.
                oProcessResponse.Token = oDisableUserRequest.Token;
                // Only a result of exactly Failure stops the request. Any other return code lets
                // processing continue to the item loop.
                eReturnCode = oAccessControl.ManageLogin(oProcessResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false);
                if (eReturnCode == CEnumerator.ReturnCode.Failure)
                {
                    // When the check fails but reports bAccessValid as true, the response is
                    // returned with an empty token instead of the one the caller sent.
                    if (bAccessValid)
                        oProcessResponse.Token = String.Empty;
                    // The failed check's code is stored as the baton status before leaving. The
                    // finally block still runs on this return, so the end trace, scheduled
                    // processing and ExitHandler happen on this path too.
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }
                // Items are handled one at a time in list order. A non-success result does not
                // stop the loop; only an exception does, which skips the remaining items and sends
                // the message to the catch. An empty list skips the loop, and a null list throws
                // on Count and ends in the catch.
                for (Int32 iInc = 0; iInc < oDisableUserRequest.disableUser.Count; iInc++)
                {
                    // ProcessId is set before the business call, so for the whole of that call the
                    // shared baton carries this item's PROCESS_ID.
                    moBaton.Messages.ProcessId = (int)oDisableUserRequest.disableUser[iInc].PROCESS_ID;
                    eReturnCode = oMasterBiz.DisableUser(oDisableUserRequest.disableUser[iInc]);
                    // Overwritten per item. For two items with PROCESS_ID 5 and 6 whose results
                    // are Success and then Failure, the baton ends with process id 6 and the
                    // Failure code.
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                }
            }
            catch (Exception oEx)
            {
                // Only the raw exception text is added here. The read methods instead format it
                // through CMsgManager and attach an Exception severity.
                moBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                // Runs on every exit from the try: normal completion, the early return after a
                // failed login check, or a caught exception.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                // CTools and CUtility are created only now, on the same baton, so they see
                // everything recorded during the call.
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                // Scheduled processing runs before ExitHandler, so anything it records on the
                // baton is already present when ExitHandler runs.
                oCUtility.ManageScheduledProcess();
                // The list is passed by ref, so ExitHandler may replace it. Whatever list the
                // variable holds afterwards is the one stored in the response.
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                oProcessResponse.ProcessDetails = colProcessDetails;

                // Clearing these locals does not change the response. ProcessDetails was given its
                // own reference to the list above, so setting colProcessDetails to null leaves
                // that list attached.
                oAccessControl = null;
                oCDiagnostics = null;
                oMasterBiz = null;
                colProcessDetails = null;
            }
            // Reached after normal completion or a caught exception. The failed-login path leaves
            // earlier, from inside the try.
            return oProcessResponse;
        }

        /// <summary>
        /// ManageUserProfile
        /// </summary>
        /// <param name="oUserProfileRequest"></param>
        /// <returns></returns> 
        public ProcessResponse ManageUserProfile(UserProfileRequest oUserProfileRequest)
        {
            // Same sequence as DisableUser. Only the list that is iterated (oUserProfile) and the
            // business call differ.
            moBaton = new CBaton();
            bool bAccessValid = false;
            String sMessage = string.Empty;
            String sModule = string.Empty;
            String sScreen = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            CMaster oMasterBiz = new CMaster(ref moBaton);
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.Failure;
            // Declared here and reset to 0 right before the loop, so iteration always starts at
            // the first profile.
            Int32 iInc = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oProcessResponse.Token = oUserProfileRequest.Token;

                // Same token check as the other methods: the request continues unless ManageLogin
                // returns exactly Failure.
                eReturnCode = oAccessControl.ManageLogin(oProcessResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false);
                if (eReturnCode == CEnumerator.ReturnCode.Failure)
                {
                    // An empty token goes back to the caller when the check fails with
                    // bAccessValid set to true.
                    if (bAccessValid)
                        oProcessResponse.Token = String.Empty;
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }
                iInc = 0;
                // Profiles are processed in order. A profile whose call does not succeed does not
                // stop the later ones, but an exception does.
                for (; iInc < oUserProfileRequest.oUserProfile.Count; iInc++)
                {
                    // The shared baton carries this profile's PROCESS_ID while ManageUserProfile
                    // runs for it.
                    moBaton.Messages.ProcessId = (int)oUserProfileRequest.oUserProfile[iInc].PROCESS_ID;
                    eReturnCode = oMasterBiz.ManageUserProfile(oUserProfileRequest.oUserProfile[iInc]);
                    // Only the most recent profile's result remains in ProcessStatus once the loop
                    // ends.
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;

                }
            }
            catch (Exception oEx)
            {
                // Any exception, including a null request or a null oUserProfile list, is reduced
                // to its message on the baton, and the finally block still builds the response
                // details.
                moBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                // End trace, scheduled processing and ExitHandler run in this order on every exit,
                // as in DisableUser.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                // The detail list is attached to the response before the local reference is
                // cleared below.
                oProcessResponse.ProcessDetails = colProcessDetails;

                oAccessControl = null;
                oCDiagnostics = null;
                oMasterBiz = null;
                colProcessDetails = null;
            }
            return oProcessResponse;
        }


        /// <summary>
        /// GetUserProfileDetails
        /// </summary>
        /// <param name="oDataRequest"></param>
        /// <returns>DataRespnse</returns>
        public DataResponse GetUserProfile(DataRequest oDataRequest)
        {
            // Read path: a single business call replaces the item loop, and the result goes into
            // DataList instead of per-item status.
            moBaton = new CBaton();
            bool bAccessValid = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CMaster oCMaster = new CMaster(ref moBaton);
            // Created only in the catch, to hold the exception text as the parameter of a
            // formatted message.
            List<String> omess = null;
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            String sStatus = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                // The token is echoed into the response before validation, in the same way as the
                // write methods.
                oDataResponse.Token = oDataRequest.Token;
                // Unlike the write methods, a failed check here returns without recording a
                // ProcessStatus on the baton.
                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false) == CEnumerator.ReturnCode.Failure)
                {
                    // An empty token is returned when the check fails with bAccessValid set to
                    // true.
                    if (bAccessValid)
                        oDataResponse.Token = String.Empty;
                    return oDataResponse;
                }
                // There is no per-item list in a read, so the process id is fixed at 1 for the
                // single request.
                moBaton.Messages.ProcessId = 1;
                // Only DataList is copied from CMaster's result. If the call returns null, reading
                // DataList throws, and the catch records the error while DataList keeps its
                // initial value.
                oDataResponse.DataList = oCMaster.GetUserProfile(oDataRequest).DataList;
            }

            catch (Exception oEx)
            {
                // The exception text becomes the only parameter of a message that CMsgManager
                // builds for the UTILITY module. The remaining arguments to Add are fixed values,
                // with the severity set to Exception.
                omess = new List<string>();
                omess.Add(oEx.Message.ToString());
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.UTILITY, 1, omess, 1),
                    "", -1, -1, "", (int)CEnumerator.ErrorSeverity.Exception);
            }
            finally
            {
                // The end trace and the exit handling run here whether the read succeeded, was
                // refused, or threw.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                // ProcessDetails is set after ExitHandler, so it holds the list that ExitHandler
                // left in colProcessDetails.
                oDataResponse.ProcessDetails = colProcessDetails;

                oCDiagnostics = null;
                oCMaster = null;
                oAccessControl = null;
                colProcessDetails = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// CreateMeetingType
        /// </summary>
        /// <param name="oMeetingType"></param>
        /// <returns></returns>
        public ProcessResponse CreateMeetingType(MeetingTypeRequest oMeetingType)
        {
            // Creation follows the DisableUser sequence, adding an ObjectInfo entry for each item
            // that was created successfully.
            moBaton = new CBaton();
            bool bAccessValid = false;
            String sMessage = string.Empty;
            String sModule = string.Empty;
            String sScreen = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            CMaster oMasterBiz = new CMaster(ref moBaton);
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.Failure;
            Int32 iInc = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oProcessResponse.Token = oMeetingType.Token;

                // The token is validated once for the whole batch, not once per meeting type.
                eReturnCode = oAccessControl.ManageLogin(oProcessResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false);
                if (eReturnCode == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oProcessResponse.Token = String.Empty;
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                    // Returning here skips every item in meetingTypeMaster; the finally block
                    // still runs.
                    return oProcessResponse;
                }

                iInc = 0;

                // Each meeting type is created in list order. A later item is still attempted
                // after an earlier one returns a non-success code.
                for (; iInc < oMeetingType.meetingTypeMaster.Count; iInc++)
                {
                    // The item's PROCESS_ID is set on the baton before CreateMeetingType runs for
                    // it.
                    moBaton.Messages.ProcessId = (int)oMeetingType.meetingTypeMaster[iInc].PROCESS_ID;
                    eReturnCode = oMasterBiz.CreateMeetingType(oMeetingType.meetingTypeMaster[iInc]);
                    // ObjectInfo entries are added only when the call returned Success, so failed
                    // items appear only through the baton status and the process details.
                    if (eReturnCode == CEnumerator.ReturnCode.Success)
                    {

                        // The list is created on the first success only. If no item succeeds, this
                        // method never assigns ObjectInfo.
                        if (oProcessResponse.ObjectInfo == null)
                            oProcessResponse.ObjectInfo = new List<ObjectInfo>();
                        // MEETING_TYPE_ID is read from the request item after CreateMeetingType
                        // has returned, so it is whatever value the item holds at that moment,
                        // paired with the item's PROCESS_ID. For example, PROCESS_IDs 1, 2 and 3
                        // with results Success, Failure and Success give two entries, for
                        // processes 1 and 3.
                        oProcessResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oMeetingType.meetingTypeMaster[iInc].MEETING_TYPE_ID),
                            ProcessId = Convert.ToInt32(oMeetingType.meetingTypeMaster[iInc].PROCESS_ID)
                        });

                    }
                    // The status is written after the ObjectInfo step, so it reflects this item's
                    // result even when no entry was added.
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                }
            }
            catch (Exception oEx)
            {
                // An exception part-way through leaves ObjectInfo holding the entries added for
                // earlier successes, and later items are not attempted.
                moBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                // The detail list from ExitHandler is attached alongside any ObjectInfo entries
                // gathered in the loop.
                oProcessResponse.ProcessDetails = colProcessDetails;

                oAccessControl = null;
                oCDiagnostics = null;
                oMasterBiz = null;
                colProcessDetails = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// UpdateMeetingType
        /// </summary>
        /// <param name="oMeetingType"></param>
        /// <returns></returns>
        public ProcessResponse UpdateMeetingType(MeetingTypeRequest oMeetingType)
        {
            // Update follows the same sequence as creation but returns no ObjectInfo; the results
            // appear only through the baton and ProcessDetails.
            moBaton = new CBaton();
            bool bAccessValid = false;
            String sMessage = string.Empty;
            String sModule = string.Empty;
            String sScreen = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            CMaster oMasterBiz = new CMaster(ref moBaton);
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.Failure;
            Int32 iInc = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oProcessResponse.Token = oMeetingType.Token;

                // The batch is refused as a whole if this check returns Failure.
                eReturnCode = oAccessControl.ManageLogin(oProcessResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false);
                if (eReturnCode == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oProcessResponse.Token = String.Empty;
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }
                iInc = 0;
                // Items are updated in order, and a non-success result on one does not stop the
                // rest.
                for (; iInc < oMeetingType.meetingTypeMaster.Count; iInc++)
                {
                    moBaton.Messages.ProcessId = (int)oMeetingType.meetingTypeMaster[iInc].PROCESS_ID;
                    // The business layer receives the item and the shared baton, which carries the
                    // item's PROCESS_ID while the call runs.
                    eReturnCode = oMasterBiz.UpdateMeetingType(oMeetingType.meetingTypeMaster[iInc]);

                    // Only the last item's result remains in ProcessStatus after the loop.
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;

                }
            }
            catch (Exception oEx)
            {
                // The raw exception message is recorded, and any items after the failing one are
                // left unprocessed.
                moBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                // The end trace, scheduled processing and ExitHandler run on every path out of the
                // try.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                oProcessResponse.ProcessDetails = colProcessDetails;

                oAccessControl = null;
                oCDiagnostics = null;
                oMasterBiz = null;
                colProcessDetails = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// RemoveMeetingType
        /// </summary>
        /// <param name="oMeetingType"></param>
        /// <returns></returns>
        public ProcessResponse RemoveMeetingType(MeetingTypeRequest oMeetingType)
        {
            // Removal follows the same pattern as UpdateMeetingType, differing only in the
            // business call.
            moBaton = new CBaton();
            bool bAccessValid = false;
            String sMessage = string.Empty;
            String sModule = string.Empty;
            String sScreen = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            CMaster oMasterBiz = new CMaster(ref moBaton);
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.Failure;
            Int32 iInc = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oProcessResponse.Token = oMeetingType.Token;

                // Same token gate: only an exact Failure ends the request here.
                eReturnCode = oAccessControl.ManageLogin(oProcessResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false);
                if (eReturnCode == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oProcessResponse.Token = String.Empty;
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }
                iInc = 0;
                // Each meeting type in the request is passed to RemoveMeetingType in list order.
                // An empty list means nothing is removed.
                for (; iInc < oMeetingType.meetingTypeMaster.Count; iInc++)
                {
                    moBaton.Messages.ProcessId = (int)oMeetingType.meetingTypeMaster[iInc].PROCESS_ID;
                    // The result of each removal is stored as the baton status straight after the
                    // call, overwriting the previous item's status.
                    eReturnCode = oMasterBiz.RemoveMeetingType(oMeetingType.meetingTypeMaster[iInc]);
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                }
            }
            catch (Exception oEx)
            {
                // A thrown exception stops the loop, and its message is recorded on the baton.
                moBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                // ProcessDetails receives whatever ExitHandler produced from the shared baton
                // state.
                oProcessResponse.ProcessDetails = colProcessDetails;

                oAccessControl = null;
                oCDiagnostics = null;
                oMasterBiz = null;
                colProcessDetails = null;
            }
            return oProcessResponse;
        }


        /// <summary>
        /// GetMeetingTypeDetails
        /// </summary>
        /// <param name="oGetMeetingTypeDetails"></param>
        /// <returns></returns>
        public DataResponse GetMeetingTypeDetails(DataRequest oGetMeetingTypeDetails)
        {
            // Read path like GetUserProfile, returning CMaster's meeting type details in DataList.
            moBaton = new CBaton();
            bool bAccessValid = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CMaster oCMaster = new CMaster(ref moBaton);
            List<String> omess = null;
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            String sStatus = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oDataResponse.Token = oGetMeetingTypeDetails.Token;
                // The request is refused if ManageLogin returns Failure; no baton status is set on
                // this path.
                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false) == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oDataResponse.Token = String.Empty;
                    return oDataResponse;
                }
                // The process id is fixed at 1 because the read is a single operation.
                moBaton.Messages.ProcessId = 1;
                // Only DataList is copied from the business result. A null result makes this line
                // throw, and the catch handles it.
                oDataResponse.DataList = oCMaster.GetMeetingTypeDetails(oGetMeetingTypeDetails).DataList;
            }
            catch (Exception oEx)
            {
                // The exception message is wrapped through CMsgManager for the UTILITY module with
                // Exception severity, rather than added as raw text.
                omess = new List<string>();
                omess.Add(oEx.Message.ToString());
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.UTILITY, 1, omess, 1),
                    "", -1, -1, "", (int)CEnumerator.ErrorSeverity.Exception);
            }
            finally
            {
                // The finally block mirrors the other read methods: end trace, scheduled
                // processing, then ExitHandler.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                oDataResponse.ProcessDetails = colProcessDetails;

                oCDiagnostics = null;
                oCMaster = null;
                oAccessControl = null;
                colProcessDetails = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// GetMeetingTypeList
        /// </summary>
        /// <param name="oGetMeetingTypeListRequest"></param>
        /// <returns></returns>
        public DataResponse GetMeetingTypeList(DataRequest oGetMeetingTypeListRequest)
        {
            // Returns the meeting type list by copying DataList from CMaster.GetMeetingTypeList,
            // using the same gate and exit handling as GetMeetingTypeDetails.
            moBaton = new CBaton();
            bool bAccessValid = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CMaster oCMaster = new CMaster(ref moBaton);
            List<String> omess = null;
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oDataResponse.Token = oGetMeetingTypeListRequest.Token;
                // A Failure from the token check returns the response with only its token set, or
                // blanked when bAccessValid is true.
                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false) == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oDataResponse.Token = String.Empty;
                    return oDataResponse;
                }
                // A single read uses process id 1.
                moBaton.Messages.ProcessId = 1;
                // A null business result throws here, and the catch turns the exception into a
                // formatted message.
                oDataResponse.DataList = oCMaster.GetMeetingTypeList(oGetMeetingTypeListRequest).DataList;
            }
            catch (Exception oEx)
            {
                omess = new List<string>();
                omess.Add(oEx.Message.ToString());
                // The message is built for the UTILITY module with the exception text as its
                // parameter.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.UTILITY, 1, omess, 1),
                    "", -1, -1, "", (int)CEnumerator.ErrorSeverity.Exception);
            }
            finally
            {
                // The end-of-call steps run on every path.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                oDataResponse.ProcessDetails = colProcessDetails;

                oCDiagnostics = null;
                oCMaster = null;
                oAccessControl = null;
                colProcessDetails = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// ManageSubOrigin
        /// </summary>
        /// <param name="oOriginSubOriginLinkRequest"></param>
        /// <returns></returns>
        public ProcessResponse ManageSubOrigin(OriginSubOriginLinkRequest oOriginSubOriginLinkRequest)
        {
            // Starts as Failure and is overwritten by the token check and then by each origin's
            // result.
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.Failure;
            // Uses a local baton instead of the moBaton field, so this call leaves the field as
            // the previous call set it. Every helper here shares this local baton by ref instead.
            CBaton oBaton = new CBaton();
            CAccessControl oCAccessControl = new CAccessControl(ref oBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            ProcessResponse oProcessResponse = new ProcessResponse();
            CMaster oCMaster = new CMaster(ref oBaton);
            List<ProcessDetail> colProcessdet = new List<ProcessDetail>();
            List<String> oMessage = new List<string>();
            int iIndex = 0;
            Boolean bAccessValid = false;
            String sMessage = string.Empty;

            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);
                oProcessResponse.Token = oOriginSubOriginLinkRequest.Token;
                // The token check uses the same arguments as every other method in this class.
                eReturnCode = oCAccessControl.ManageLogin(oProcessResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false);
                if (eReturnCode == CEnumerator.ReturnCode.Failure)
                {
                    // An empty token is returned when the check fails with bAccessValid set to
                    // true.
                    if (bAccessValid)
                        oProcessResponse.Token = String.Empty;
                    // The failed check's code is recorded on the local baton before the early
                    // return; finally still runs.
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }

                iIndex = 0;
                // Each entry in origin is passed to ManageSubOrigin in order. A non-success result
                // on one entry does not stop the next, but an exception does.
                for (; iIndex < oOriginSubOriginLinkRequest.origin.Count; iIndex++)
                {
                    // The local baton carries this entry's PROCESS_ID while ManageSubOrigin runs.
                    oBaton.Messages.ProcessId = (int)oOriginSubOriginLinkRequest.origin[iIndex].PROCESS_ID;
                    eReturnCode = oCMaster.ManageSubOrigin(oOriginSubOriginLinkRequest.origin[iIndex]);
                    // Overwritten for each entry, so only the last entry's result remains
                    // afterwards.
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                }
            }
            catch (Exception oEx)
            {
                // Only the raw exception text is recorded, on the local baton.
                oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                // CTools and CUtility are built on the local baton, so they see what this call
                // recorded rather than the field's baton.
                CTools oToolsHandler = new CTools(ref oBaton);
                CUtility oCUtility = new CUtility(ref oBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessdet);
                // colProcessdet, as left by ExitHandler, becomes the response's ProcessDetails.
                oProcessResponse.ProcessDetails = colProcessdet;

                oCAccessControl = null;
                oCDiagnostics = null;
                oCMaster = null;
                colProcessdet = null;
            }
            return oProcessResponse;
        }


        /// <summary>
        /// GetSubOriginDetails
        /// </summary>
        /// <param name="oDataRequest"></param>
        /// <returns></returns>
        public DataResponse GetSubOriginDetails(DataRequest oDataRequest)
        {
            // Read path returning sub-origin details through DataList, with the same gate and exit
            // steps as the other reads.
            moBaton = new CBaton();
            bool bAccessValid = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CMaster oCMaster = new CMaster(ref moBaton);
            List<String> lststrMessages = null;
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            String sStatus = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oDataResponse.Token = oDataRequest.Token;
                // A Failure from ManageLogin ends the read with only the token handled.
                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false) == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oDataResponse.Token = String.Empty;
                    return oDataResponse;
                }
                // The process id is fixed at 1 for this single read.
                moBaton.Messages.ProcessId = 1;
                // DataList is taken from CMaster's result; a null result throws and is caught
                // below.
                oDataResponse.DataList = oCMaster.GetSubOriginDetails(oDataRequest).DataList;
            }

            catch (Exception oEx)
            {
                lststrMessages = new List<string>();
                lststrMessages.Add(oEx.Message.ToString());
                // This read formats the error for the MASTER module, whereas the other read
                // methods here use UTILITY, so the message text can differ.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.MASTER, 1, lststrMessages, 1),
                    "", -1, -1, "", (int)CEnumerator.ErrorSeverity.Exception);
            }
            finally
            {
                // End trace, scheduled processing and ExitHandler run regardless of the outcome.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                oDataResponse.ProcessDetails = colProcessDetails;

                oCDiagnostics = null;
                oCMaster = null;
                oAccessControl = null;
                colProcessDetails = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// CreateRFITypeMaster
        /// </summary>
        /// <param name="oRFITypeMasterRequest"></param>
        /// <returns></returns>
        public ProcessResponse CreateRFIType(RFITypeMasterRequest oRFITypeMasterRequest)
        {
            // Creation of RFI types follows CreateMeetingType, including the ObjectInfo entry for
            // each success.
            moBaton = new CBaton();
            bool bAccessValid = false;
            String sMessage = string.Empty;
            String sModule = string.Empty;
            String sScreen = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            CMaster oMasterBiz = new CMaster(ref moBaton);
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.Failure;
            Int32 iInc = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oProcessResponse.Token = oRFITypeMasterRequest.Token;

                // One token check guards the whole rfiTypes batch.
                eReturnCode = oAccessControl.ManageLogin(oProcessResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false);
                if (eReturnCode == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oProcessResponse.Token = String.Empty;
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }

                iInc = 0;

                // RFI types are created in list order, and a non-success result does not stop the
                // remaining ones.
                for (; iInc < oRFITypeMasterRequest.rfiTypes.Count; iInc++)
                {
                    // The baton carries this item's PROCESS_ID while CreateRFIType runs.
                    moBaton.Messages.ProcessId = (int)oRFITypeMasterRequest.rfiTypes[iInc].PROCESS_ID;
                    eReturnCode = oMasterBiz.CreateRFIType(oRFITypeMasterRequest.rfiTypes[iInc]);
                    // Only successful creations produce an ObjectInfo entry.
                    if (eReturnCode == CEnumerator.ReturnCode.Success)
                    {

                        // ObjectInfo is created on the first success only, so with no successes it
                        // is never assigned here.
                        if (oProcessResponse.ObjectInfo == null)
                            oProcessResponse.ObjectInfo = new List<ObjectInfo>();
                        // The id is read from the nested rfiTypeDetails.RFI_TYPE_ID after the call
                        // returns. If that property is a nullable with no value, Value throws, the
                        // catch records the message, and later items are not attempted. For
                        // example, items with PROCESS_ID 4 and 9 that both succeed yield two
                        // entries, one with ProcessId 4 and one with ProcessId 9.
                        oProcessResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oRFITypeMasterRequest.rfiTypes[iInc].rfiTypeDetails.RFI_TYPE_ID.Value),
                            ProcessId = Convert.ToInt32(oRFITypeMasterRequest.rfiTypes[iInc].PROCESS_ID)
                        });

                    }
                    // The status is written after ObjectInfo handling, so it always reflects this
                    // item's result.
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                }
            }
            catch (Exception oEx)
            {
                // An exception keeps the ObjectInfo entries added before it and abandons the rest
                // of the batch.
                moBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                // ProcessDetails is attached after ExitHandler, alongside any ObjectInfo collected
                // above.
                oProcessResponse.ProcessDetails = colProcessDetails;

                oAccessControl = null;
                oCDiagnostics = null;
                oMasterBiz = null;
                colProcessDetails = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// UpdateRFITypeMaster
        /// </summary>
        /// <param name="oRFITypeMasterRequest"></param>
        /// <returns></returns>
        public ProcessResponse UpdateRFIType(RFITypeMasterRequest oRFITypeMasterRequest)
        {
            // Updates RFI types with the same sequence as UpdateMeetingType; no ObjectInfo is
            // produced.
            moBaton = new CBaton();
            bool bAccessValid = false;
            String sMessage = string.Empty;
            String sModule = string.Empty;
            String sScreen = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            CMaster oMasterBiz = new CMaster(ref moBaton);
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.Failure;
            Int32 iInc = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oProcessResponse.Token = oRFITypeMasterRequest.Token;

                // The batch proceeds unless this check returns exactly Failure.
                eReturnCode = oAccessControl.ManageLogin(oProcessResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false);
                if (eReturnCode == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oProcessResponse.Token = String.Empty;
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }
                iInc = 0;
                // Items are updated in order, each getting its own business call.
                for (; iInc < oRFITypeMasterRequest.rfiTypes.Count; iInc++)
                {
                    moBaton.Messages.ProcessId = (int)oRFITypeMasterRequest.rfiTypes[iInc].PROCESS_ID;
                    // The shared baton carries this item's PROCESS_ID during the call.
                    eReturnCode = oMasterBiz.UpdateRFIType(oRFITypeMasterRequest.rfiTypes[iInc]);

                    // Only the last item's result remains in ProcessStatus after the loop.
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;

                }
            }
            catch (Exception oEx)
            {
                // The raw exception message is recorded, and later items are skipped.
                moBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                // The end-of-call steps run on every path, including the early return.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                oProcessResponse.ProcessDetails = colProcessDetails;

                oAccessControl = null;
                oCDiagnostics = null;
                oMasterBiz = null;
                colProcessDetails = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// RemoveRFITypeMaster
        /// </summary>
        /// <param name="oRFITypeMasterRequest"></param>
        /// <returns></returns>
        public ProcessResponse RemoveRFIType(RFITypeMasterRequest oRFITypeMasterRequest)
        {
            // Removes RFI types item by item, using the same structure as RemoveMeetingType.
            moBaton = new CBaton();
            bool bAccessValid = false;
            String sMessage = string.Empty;
            String sModule = string.Empty;
            String sScreen = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            CMaster oMasterBiz = new CMaster(ref moBaton);
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.Failure;
            Int32 iInc = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oProcessResponse.Token = oRFITypeMasterRequest.Token;

                // A Failure result refuses the whole batch before any removal is attempted.
                eReturnCode = oAccessControl.ManageLogin(oProcessResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false);
                if (eReturnCode == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oProcessResponse.Token = String.Empty;
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }
                iInc = 0;
                // Each RFI type is removed in list order. An empty list results in no business
                // calls.
                for (; iInc < oRFITypeMasterRequest.rfiTypes.Count; iInc++)
                {
                    moBaton.Messages.ProcessId = (int)oRFITypeMasterRequest.rfiTypes[iInc].PROCESS_ID;
                    // The result of each removal is recorded right after the call, overwriting the
                    // previous item's status.
                    eReturnCode = oMasterBiz.RemoveRFIType(oRFITypeMasterRequest.rfiTypes[iInc]);
                    moBaton.Messages.ProcessStatus = (int)eReturnCode;
                }
            }
            catch (Exception oEx)
            {
                // A thrown exception ends the loop and is recorded as raw text.
                moBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                // ProcessDetails holds the list left by ExitHandler.
                oProcessResponse.ProcessDetails = colProcessDetails;

                oAccessControl = null;
                oCDiagnostics = null;
                oMasterBiz = null;
                colProcessDetails = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// GetRFITypeDetails
        /// </summary>
        /// <param name="oDataRequest"></param>
        /// <returns></returns>
        public DataResponse GetRFITypeDetails(DataRequest oDataRequest)
        {
            // Read path where CMaster fills the response itself through a ref parameter, instead
            // of the gateway copying DataList from a returned object.
            moBaton = new CBaton();
            bool bAccessValid = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CMaster oCMaster = new CMaster(ref moBaton);
            List<String> lststrMessages = null;
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            String sStatus = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oDataResponse.Token = oDataRequest.Token;
                // If ManageLogin returns Failure, the response returns without calling the
                // business layer.
                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false) == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oDataResponse.Token = String.Empty;
                    return oDataResponse;
                }
                // The process id is fixed at 1 for the single read.
                moBaton.Messages.ProcessId = 1;
                // The status is set to Failure before the call, so unless the business call
                // changes it through the shared baton, Failure is what stays recorded.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Failure;
                // CMaster receives the response by ref and may replace the object. Both this early
                // return and the normal path return whatever oDataResponse refers to after the
                // call, and finally attaches ProcessDetails to that same object.
                if (oCMaster.GetRFITypeDetails(oDataRequest, ref oDataResponse) != CEnumerator.ReturnCode.Success)
                    return oDataResponse;



            }
            catch (Exception oEx)
            {
                lststrMessages = new List<string>();
                lststrMessages.Add(oEx.Message.ToString());
                // The exception text is formatted through CMsgManager for the UTILITY module with
                // Exception severity.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.UTILITY, 1, lststrMessages, 1),
                    "", -1, -1, "", (int)CEnumerator.ErrorSeverity.Exception);
            }
            finally
            {
                // The end trace, scheduled processing and ExitHandler run on every exit.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                // ProcessDetails is set on the object oDataResponse refers to at this point, which
                // may be the one the business call put there.
                oDataResponse.ProcessDetails = colProcessDetails;

                oCDiagnostics = null;
                oCMaster = null;
                oAccessControl = null;
                colProcessDetails = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// GetRFITypeList
        /// </summary>
        /// <param name="odataRequest"></param>
        /// <returns></returns>
        public DataResponse GetRFITypeList(DataRequest odataRequest)
        {
            // Returns the RFI type list through the same ref-filled pattern as GetRFITypeDetails.
            moBaton = new CBaton();
            bool bAccessValid = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CMaster oCMaster = new CMaster(ref moBaton);
            List<String> lststrMessages = null;
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oDataResponse.Token = odataRequest.Token;
                // The business layer is never reached when the token check returns Failure.
                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false) == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oDataResponse.Token = String.Empty;
                    return oDataResponse;
                }
                moBaton.Messages.ProcessId = 1;
                // Failure is recorded before the business call and stays unless that call updates
                // the shared baton.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Failure;
                // A non-success code returns early, but finally still runs, so the result is the
                // same response object either way.
                if (oCMaster.GetRFITypeList(odataRequest, ref oDataResponse) != CEnumerator.ReturnCode.Success)
                    return oDataResponse;


            }
            catch (Exception oEx)
            {
                lststrMessages = new List<string>();
                lststrMessages.Add(oEx.Message.ToString());
                // The exception is recorded as a formatted UTILITY message with Exception
                // severity.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.UTILITY, 1, lststrMessages, 1),
                    "", -1, -1, "", (int)CEnumerator.ErrorSeverity.Exception);
            }
            finally
            {
                // The finally sequence matches the other reads.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                oDataResponse.ProcessDetails = colProcessDetails;

                oCDiagnostics = null;
                oCMaster = null;
                oAccessControl = null;
                colProcessDetails = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// GetDocSheetSizeStandardList
        /// </summary>
        /// <param name="odataRequest"></param>
        /// <returns></returns>
        public DataResponse GetDocSheetSizeStandardList(DataRequest odataRequest)
        {
            // Returns the sheet-size standards list, using the same ref-filled read pattern as
            // GetRFITypeList.
            moBaton = new CBaton();
            bool bAccessValid = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CMaster oCMaster = new CMaster(ref moBaton);
            List<String> lststrMessages = null;
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oDataResponse.Token = odataRequest.Token;
                // The business layer is skipped when ManageLogin returns Failure.
                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false) == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oDataResponse.Token = String.Empty;
                    return oDataResponse;
                }
                // A single read uses process id 1.
                moBaton.Messages.ProcessId = 1;
                // The status is preset to Failure before CMaster runs and is left to the business
                // layer to change.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Failure;
                // CMaster fills the response by ref, and the early return on a non-success code
                // still passes through finally.
                if (oCMaster.GetDocSheetSizeStandardList(odataRequest, ref oDataResponse) != CEnumerator.ReturnCode.Success)
                    return oDataResponse;


            }
            catch (Exception oEx)
            {
                lststrMessages = new List<string>();
                lststrMessages.Add(oEx.Message.ToString());
                // The exception message goes through CMsgManager for the UTILITY module.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.UTILITY, 1, lststrMessages, 1),
                    "", -1, -1, "", (int)CEnumerator.ErrorSeverity.Exception);
            }
            finally
            {
                // The end-of-call steps run here on every path.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                oDataResponse.ProcessDetails = colProcessDetails;

                oCDiagnostics = null;
                oCMaster = null;
                oAccessControl = null;
                colProcessDetails = null;
            }
            return oDataResponse;
        }


        /// <summary>
        ///  Manage Predefined Lov
        /// </summary>
        /// <param name="oBlockMasterRequest"></param>
        /// <returns></returns>
        public ProcessResponse ManagePredefinedLov(BlockMasterRequest oBlockMasterRequest)
        {
            // Starts as Failure and is overwritten by the token check and then by each block's
            // result.
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.Failure;
            // Like ManageSubOrigin, this method uses a local baton and leaves the moBaton field
            // untouched. Every helper below shares the local baton by ref.
            CBaton oBaton = new CBaton();
            CAccessControl oCAccessControl = new CAccessControl(ref oBaton);
            CDiagnostics oCDiagnostics = new CDiagnostics(ref oBaton);
            ProcessResponse oProcessResponse = new ProcessResponse();
            CMaster oMasterBiz = new CMaster(ref oBaton);
            List<ProcessDetail> colProcessdet = new List<ProcessDetail>();
            List<String> oMessage = new List<string>();
            int iIndex = 0;
            Boolean bAccessValid = false;
            String sMessage = string.Empty;
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);
                oProcessResponse.Token = oBlockMasterRequest.Token;
                // One token check covers the whole blockMaster list.
                eReturnCode = oCAccessControl.ManageLogin(oProcessResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false);
                if (eReturnCode == CEnumerator.ReturnCode.Failure)
                {
                    // An empty token is returned when the check fails with bAccessValid set to
                    // true.
                    if (bAccessValid)
                        oProcessResponse.Token = String.Empty;
                    // The failed check's code is stored on the local baton before returning
                    // through finally.
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }

                iIndex = 0;
                // Each block entry is passed to ManagePredefinedLov in order. A non-success result
                // does not stop the loop, an exception does, and a null list throws on Count.
                for (; iIndex < oBlockMasterRequest.blockMaster.Count; iIndex++)
                {
                    // The local baton carries this block's PROCESS_ID during the business call.
                    oBaton.Messages.ProcessId = (int)oBlockMasterRequest.blockMaster[iIndex].PROCESS_ID;
                    eReturnCode = oMasterBiz.ManagePredefinedLov(oBlockMasterRequest.blockMaster[iIndex]);
                    // Only the last block's result remains in ProcessStatus after the loop.
                    oBaton.Messages.ProcessStatus = (int)eReturnCode;
                }
            }
            catch (Exception oEx)
            {
                // The raw exception message is recorded on the local baton.
                oBaton.Messages.Add(oEx.Message);
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                // CTools and CUtility are built on the local baton so they see this call's
                // records.
                CTools oToolsHandler = new CTools(ref oBaton);
                CUtility oCUtility = new CUtility(ref oBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessdet);
                // ProcessDetails receives the list produced by ExitHandler.
                oProcessResponse.ProcessDetails = colProcessdet;

                oCAccessControl = null;
                oCDiagnostics = null;
                oMasterBiz = null;
                colProcessdet = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// GetActivityMasterList
        /// </summary>
        /// <param name="odataRequest"></param>
        /// <returns></returns>
        public DataResponse GetActivityMasterList(DataRequest odataRequest)
        {
            // Returns the activity master list, with CMaster filling the response through a ref
            // parameter.
            moBaton = new CBaton();
            bool bAccessValid = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CMaster oCMaster = new CMaster(ref moBaton);
            List<String> lststrMessages = null;
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oDataResponse.Token = odataRequest.Token;
                // A Failure from the token check ends the call before the business layer runs.
                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false) == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oDataResponse.Token = String.Empty;
                    return oDataResponse;
                }
                // The process id is fixed at 1 for the single read.
                moBaton.Messages.ProcessId = 1;
                // Failure is recorded up front and remains unless the business call changes it
                // through the shared baton.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Failure;
                // The business call may replace oDataResponse, and the early return still goes
                // through finally.
                if (oCMaster.GetActivityMasterList(odataRequest, ref oDataResponse) != CEnumerator.ReturnCode.Success)
                    return oDataResponse;


            }
            catch (Exception oEx)
            {
                lststrMessages = new List<string>();
                lststrMessages.Add(oEx.Message.ToString());
                // The exception text is formatted as a UTILITY message with Exception severity.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.UTILITY, 1, lststrMessages, 1),
                    "", -1, -1, "", (int)CEnumerator.ErrorSeverity.Exception);
            }
            finally
            {
                // End trace, scheduled processing and ExitHandler run on every exit.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                oDataResponse.ProcessDetails = colProcessDetails;

                oCDiagnostics = null;
                oCMaster = null;
                oAccessControl = null;
                colProcessDetails = null;
            }
            return oDataResponse;
        }


        /// <summary>
        /// GetActivityMasterDetails
        /// </summary>
        /// <param name="odataRequest"></param>
        /// <returns></returns>
        public DataResponse GetActivityMasterDetails(DataRequest odataRequest)
        {
            // Returns activity master details through the same ref-filled pattern as
            // GetActivityMasterList.
            moBaton = new CBaton();
            bool bAccessValid = false;
            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CMaster oCMaster = new CMaster(ref moBaton);
            List<String> lststrMessages = null;
            List<ProcessDetail> colProcessDetails = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionStart);

                oDataResponse.Token = odataRequest.Token;
                // The details are not fetched when ManageLogin returns Failure.
                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bAccessValid, true, CEnumerator.Modules.ANY, CEnumerator.SubModules.ANY, false) == CEnumerator.ReturnCode.Failure)
                {
                    if (bAccessValid)
                        oDataResponse.Token = String.Empty;
                    return oDataResponse;
                }
                // A single read uses process id 1.
                moBaton.Messages.ProcessId = 1;
                // The status starts as Failure and is left for the business call to change through
                // the shared baton.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Failure;
                // Both this early return and falling through return the same response object,
                // after finally has attached ProcessDetails.
                if (oCMaster.GetActivityMasterDetails(odataRequest, ref oDataResponse) != CEnumerator.ReturnCode.Success)
                    return oDataResponse;


            }
            catch (Exception oEx)
            {
                lststrMessages = new List<string>();
                lststrMessages.Add(oEx.Message.ToString());
                // The exception message is wrapped through CMsgManager for the UTILITY module.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.UTILITY, 1, lststrMessages, 1),
                    "", -1, -1, "", (int)CEnumerator.ErrorSeverity.Exception);
            }
            finally
            {
                // The end trace runs before scheduled processing, and both run before ExitHandler
                // builds the details.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExecutionEnd);
                CTools oToolsHandler = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess();
                oToolsHandler.ExitHandler(null, ref colProcessDetails);
                oDataResponse.ProcessDetails = colProcessDetails;

                oCDiagnostics = null;
                oCMaster = null;
                oAccessControl = null;
                colProcessDetails = null;
            }
            // Reached after success or a caught exception; every earlier return passed through the
            // same finally block.
            return oDataResponse;
        }
    }
}
