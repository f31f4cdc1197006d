using System;
using System.Collections.Generic;

using Wrench_Shared;
using Wrench_Shared.Security;
using Wrench_MessageBank;

using Wrench_DataContract;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.Notifications ;

using Wrench_BizLogic;
using Wrench_Utilities;

using Wrench_Shared.Notification;
using static Wrench_Shared.CEnumerator;

using static Wrench_Shared.CEnumerator.Notification;
using static Wrench_Utilities.CTools;
using static Wrench_Shared.CPublic;

namespace Wrench_Gateway
{
    /// <summary>
    /// Gateway entry points for notification features. Every public method follows the same shape:
    /// build a fresh baton, check the caller's session, hand each item to CNotifications, then copy
    /// the baton's messages into ProcessDetails in the finally block.
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// Every public method replaces this field at entry, and the helper objects are built
        /// around it by ref. One instance should therefore serve one call at a time, or the calls
        /// would share messages and status.
        /// </summary>
        CBaton moBaton; //Wrench standard

        /// <summary>
        /// Constructor
        /// </summary>
        public Notification()
        {

        }

        /// <summary>
        /// Applies a batch of create, update and remove operations. The operation for each item is
        /// read from notificationSettings.OPERATION_ID.
        /// </summary>
        public ProcessResponse ManageNotificationConfiguration(NotificationConfigurationRequest oNotificationConfiguration)
        {
            moBaton = new CBaton(); //Wrench standard
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            // This stays Undefined when login fails, so that is the status reported for a rejected
            // session.
            ReturnCode nReturnCode = ReturnCode.Undefined;
            int numInt = 0;
            List<string> lstArgs = null;
            CNotifications oNotification = new CNotifications(ref moBaton);
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            ProcessResponse response = new ProcessResponse();
            bool bTokenRefreshed = false;     //no need to refresh til every single call is refactored
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();


            try //as of 20200312 moved catch and finally to gateway level
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                // The request token is copied to the response before it is checked. The caller
                // then gets it back unless the check below clears it.
                response.Token = oNotificationConfiguration.Token;
                // This branch is taken only for GeneralFailure. Any other return code from
                // ManageLogin lets the batch run.
                if (oAccessControl.ManageLogin(response.Token, ref bTokenRefreshed, true, Modules.UIACCESSCONTROL, SubModules.LOGIN) == ReturnCode.GeneralFailure)
                {
                    // The token is blanked only when ManageLogin refreshed it during a failed
                    // check. An unrefreshed token is echoed back unchanged.
                    if (bTokenRefreshed) response.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                }
                else
                {
                    //Wrench standard - brings defaulted moBaton values to the bizlogic object level
                    CTools oTools = new CTools(ref moBaton);

                    if (oNotificationConfiguration != null)
                    {
                        // Items run in request order, each under its own PROCESS_ID.
                        for (numInt = 0; numInt < oNotificationConfiguration.notificationConfiguration.Count; numInt++)
                        {
                            moBaton.Messages.ProcessId = Convert.ToInt32(oNotificationConfiguration.notificationConfiguration[numInt].PROCESS_ID);
                            // OPERATION_ID is a nullable value, and .Value throws when it is
                            // empty. The catch below would then end the whole batch, and later
                            // items would not run.
                            switch ((CEnumerator.Notification.Operations)oNotificationConfiguration.notificationConfiguration[numInt].notificationSettings.OPERATION_ID.Value)
                            {
                                // An OPERATION_ID that matches none of the three cases is skipped
                                // silently and leaves ProcessStatus as it was.
                                case CEnumerator.Notification.Operations.Create:
                                    
                                    nReturnCode = oNotification.CreateNotificationConfiguration(oNotificationConfiguration.notificationConfiguration[numInt]);

                                    if (nReturnCode == ReturnCode.OK)
                                    {
                                        // ObjectInfo is created only on the first successful
                                        // create. It stays null when no create succeeds, including
                                        // for update-only or remove-only batches.
                                        if (response.ObjectInfo == null)
                                            response.ObjectInfo = new List<ObjectInfo>();

                                        // NOTIFICATION_ID and PROCESS_ID are read after the create
                                        // call returns. Convert.ToInt32 gives 0 for a null value,
                                        // so an item without ids is reported with 0.
                                        response.ObjectInfo.Add(new ObjectInfo
                                            {
                                                ObjectId = Convert.ToInt32(oNotificationConfiguration.notificationConfiguration[numInt].notificationSettings.NOTIFICATION_ID),
                                                ProcessId = Convert.ToInt32(oNotificationConfiguration.notificationConfiguration[numInt].PROCESS_ID)
                                            });
                                    }

                                    moBaton.Messages.ProcessStatus = (int)nReturnCode;

                                    break;

                                case CEnumerator.Notification.Operations.Update:

                                    nReturnCode = oNotification.UpdateNotificationConfiguration(oNotificationConfiguration.notificationConfiguration[numInt]);
                                    moBaton.Messages.ProcessStatus = (int)nReturnCode;

                                    break;

                                case CEnumerator.Notification.Operations.Remove:

                            
                                    nReturnCode = oNotification.RemoveNotificationConfiguration(oNotificationConfiguration.notificationConfiguration[numInt]);
                                    moBaton.Messages.ProcessStatus = (int)nReturnCode;

                                    break;
                            }

                        }
                    }

                    //Wrench standard - moBaton can be populated at the biz level no need to catch their exception as the inner func will catch this
                }
            }
            catch (Exception oEx)
            {
                // Any exception ends the remaining items. Its text is turned into a NOTIFICATION
                // message with message id 1 on the baton, and the response is still returned
                // normally.
                lstArgs = new List<string>();
                lstArgs.Add(oEx.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.NOTIFICATION, 1, lstArgs));
            }
            finally
            {
                //will not apply Error handling here as the main process is still the main focus.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Finish);

                //transferring moBaton details (ex: message) to the response object
                CTools oTools = new CTools(ref moBaton);

                //Set scheduled behind the scenes process flag to false after work is done
                CUtility oUtility = new CUtility(ref moBaton);
                // This runs on every exit path, including a failed login and an exception, so the
                // scheduled-process flag is always cleared.
                oUtility.ManageScheduledProcess(false);

                //Wrench standard final details transfer
                oTools.ExitHandler(null, ref lstProcessDetail);
                response.ProcessDetails = lstProcessDetail;

                oAccessControl = null;
                oDiagnostics = null;
                oNotification = null;
                lstProcessDetail = null;
            }

            return response;
        }

        /// <summary>
        /// Returns notification configuration rows for the given settings filter. The early return
        /// on a failed login still passes through finally, so ProcessDetails is filled.
        /// </summary>
        public DataResponse GetNotificationConfiguration(NotificationSettingsRequest oGetNotificationSettingsRequest)
        {
            moBaton = new CBaton();     //Wrench standard
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);

            //declare response object to be returned
            DataResponse response = new DataResponse();

            //declare also other cs objects declared in Get called
            CNotifications oNotification = null;
            List<string> lstArgs = null;
            List<ProcessDetail> lstProcessDetails = new List<ProcessDetail>();
            bool bTokenRefreshed = false;     //no need to refresh til every single call is refactored

            try //as of 20200312 moved catch and finally to gateway level
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                //check if the user is logged in
                response.Token = oGetNotificationSettingsRequest.Token;
                //process the token
                if (oAccessControl.ManageLogin(response.Token, ref bTokenRefreshed, true, CEnumerator.Modules.UIACCESSCONTROL, CEnumerator.SubModules.LOGIN) == ReturnCode.GeneralFailure)
                {
                    if (bTokenRefreshed) response.Token = string.Empty;
                    // Returning here leaves DataList unset. The finally block still attaches the
                    // process details.
                    return response;
                }

                // initalize object for business logic
                oNotification = new CNotifications(ref moBaton);

                // This read is reported as a single process with id 1.
                moBaton.Messages.ProcessId = 1;

                // retrieve the data through the business logic
                response.DataList = oNotification.GetNotificationConfiguration(oGetNotificationSettingsRequest.notificationSettings).DataList;

                // The status is set to 1 only after the data call returns. An exception thrown by
                // that call skips this line.
                moBaton.Messages.ProcessStatus = 1;

                //Wrench standard - moBaton can be populated at the biz level no need to catch their exception as the inner func will catch this
            }
            catch (Exception oEx)
            {
                lstArgs = new List<string>();
                lstArgs.Add(oEx.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.NOTIFICATION, 1, lstArgs));
            }
            finally
            {
                //will not apply Error handling here as the main process is still the main focus.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Finish);

                //transferring moBaton details (ex: message) to the response object
                CTools oTools = new CTools(ref moBaton);

                //Set scheduled behind the scenes process flag to false after work is done
                CUtility oUtility = new CUtility(ref moBaton);
                oUtility.ManageScheduledProcess(false);

                //Wrench standard final details transfer
                oTools.ExitHandler(null, ref lstProcessDetails);
                response.ProcessDetails = lstProcessDetails;

                oAccessControl = null;
                oDiagnostics = null;
                lstProcessDetails = null;
            }
            return response;
        }

        /// <summary>
        /// Returns notification details for a generic data request. The login, reporting and
        /// cleanup rules are the same as in GetNotificationConfiguration.
        /// </summary>
        public DataResponse GetNotificationDetails(DataRequest oGetNotificationDetailsRequest)
        {
            moBaton = new CBaton();     //Wrench standard
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);

            //declare response object to be returned
            DataResponse response = new DataResponse();

            //declare also other cs objects declared in Get called
            CNotifications oNotification = null;
            List<string> lstArgs = null;
            List<ProcessDetail> lstProcessDetails = new List<ProcessDetail>();
            bool bTokenRefreshed = false;     //no need to refresh til every single call is refactored

            try //as of 20200312 moved catch and finally to gateway level
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                //check if the user is logged in
                response.Token = oGetNotificationDetailsRequest.Token;
                //process the token
                if (oAccessControl.ManageLogin(response.Token, ref bTokenRefreshed, true, CEnumerator.Modules.UIACCESSCONTROL, CEnumerator.SubModules.LOGIN) == ReturnCode.GeneralFailure)
                {
                    if (bTokenRefreshed) response.Token = string.Empty;
                    // Returning here leaves DataList unset. The finally block still attaches the
                    // process details.
                    return response;
                }

                // initalize object for business logic
                oNotification = new CNotifications(ref moBaton);

                // This read is reported as a single process with id 1.
                moBaton.Messages.ProcessId = 1;

                // retrieve the data through the business logic
                response.DataList = oNotification.GetNotificationDetails(oGetNotificationDetailsRequest).DataList;

                // The status is set to 1 only after the data call returns. An exception thrown by
                // that call skips this line.
                moBaton.Messages.ProcessStatus = 1;

                //Wrench standard - moBaton can be populated at the biz level no need to catch their exception as the inner func will catch this
            }
            catch (Exception oEx)
            {
                lstArgs = new List<string>();
                lstArgs.Add(oEx.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.NOTIFICATION, 1, lstArgs));
            }
            finally
            {
                //will not apply Error handling here as the main process is still the main focus.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Finish);

                //transferring moBaton details (ex: message) to the response object
                CTools oTools = new CTools(ref moBaton);

                //Set scheduled behind the scenes process flag to false after work is done
                CUtility oUtility = new CUtility(ref moBaton);
                oUtility.ManageScheduledProcess(false);

                //Wrench standard final details transfer
                oTools.ExitHandler(null, ref lstProcessDetails);
                response.ProcessDetails = lstProcessDetails;

                oAccessControl = null;
                oDiagnostics = null;
                lstProcessDetails = null;
            }
            return response;
        }

        /// <summary>
        /// Triggers each configured notification in the request. The response object is replaced by
        /// whatever the business layer returns for each item.
        /// </summary>
        public ProcessResponse ProcessConfiguredNotification(ProcessNotificationRequest oProcessNotificationRequest)
        {
            ReturnCode nReturnCode = ReturnCode.Undefined;

            moBaton = new CBaton(); //Wrench standard
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CNotifications oNotification = new CNotifications(ref moBaton);

            //declare response object to be returned
            List<ProcessDetail> lstProcessDetails = new List<ProcessDetail>();
            ProcessResponse response = new ProcessResponse();
            List<string> lstArgs = null;
            bool bTokenRefreshed = false;     //no need to refresh til every single call is refactored
            int i = 0;

            try //as of 20200312 moved catch and finally to gateway level
            {
                //Wrench standard - require comment
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                //check if the user is logged in
                response.Token = oProcessNotificationRequest.Token;
                //process the token
                if (oAccessControl.ManageLogin(response.Token, ref bTokenRefreshed, true, CEnumerator.Modules.UIACCESSCONTROL, CEnumerator.SubModules.LOGIN) == ReturnCode.GeneralFailure)
                {
                    if (bTokenRefreshed) response.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                }
                else
                {
                    //Wrench standard - brings defaulted moBaton values to the bizlogic object level
                    CTools oTools = new CTools(ref moBaton);

                    // The response is reassigned on every pass, so only the last item's
                    // ProcessResponse is returned, with its token. An empty list leaves the
                    // original response, which carries the request token.
                    for (i = 0; i < oProcessNotificationRequest.notification.Count; i++)
                    {
                        // PROCESS_ID.Value throws when it is empty, so every item must carry a
                        // process id.
                        moBaton.Messages.ProcessId = oProcessNotificationRequest.notification[i].PROCESS_ID.Value;

                        response = oNotification.ProcessConfiguredNotification(oProcessNotificationRequest.notification[i].notificationSettings);
                    }

                    //moBaton can be populated at the biz level
                }
            }
            catch (Exception oEx)
            {
                lstArgs = new List<string>();
                lstArgs.Add(oEx.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.NOTIFICATION, 1, lstArgs));
            }
            finally
            {
                //will not apply Error handling here as the main process is still the main focus.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Finish);

                //transferring moBaton details (ex: message) to the response object
                CTools oTools = new CTools(ref moBaton);

                //Set scheduled behind the scenes process flag to false after work is done
                CUtility oUtility = new CUtility(ref moBaton);
                oUtility.ManageScheduledProcess(false);

                //Wrench standard final details transfer
                oTools.ExitHandler(null, ref lstProcessDetails);
                // The details are attached to whichever response object is current at this point.
                // After the loop, that is the last one returned by the business layer.
                response.ProcessDetails = lstProcessDetails;

                oAccessControl = null;
                oDiagnostics = null;
                oNotification = null;
                lstProcessDetails = null;
            }

            return response;
        }

        /// <summary>
        /// Sends timesheet approver alerts using the request's objectProperties. Unlike the batch
        /// methods, this one handles a single call and returns early on a failed login.
        /// </summary>
        public ProcessResponse TimesheetApproversNotification(DataRequest oDataRequest)
        {
            ReturnCode nReturnCode = ReturnCode.Undefined;

            moBaton = new CBaton(); //Wrench standard
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CNotifications oNotification = new CNotifications(ref moBaton);

            //declare response object to be returned
            List<ProcessDetail> lstProcessDetails = new List<ProcessDetail>();
            ProcessResponse response = new ProcessResponse();
            List<string> lstArgs = null;
            bool bTokenRefreshed = false;     //no need to refresh til every single call is refactored

            try //as of 20200312 moved catch and finally to gateway level
            {
                //Wrench standard - require comment
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                //check if the user is logged in
                response.Token = oDataRequest.Token;
                //process the token
                if (oAccessControl.ManageLogin(response.Token, ref bTokenRefreshed, true, CEnumerator.Modules.UIACCESSCONTROL, CEnumerator.SubModules.LOGIN) == ReturnCode.GeneralFailure)
                {
                    if (bTokenRefreshed) response.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    // This early return still runs finally, which fills ProcessDetails on the
                    // response.
                    return response;
                }

                //Wrench standard - brings defaulted moBaton values to the bizlogic object level
                CTools oTools = new CTools(ref moBaton);

                // The response is replaced by the business layer's result, so the token set above
                // survives only if that result carries it.
                response = oNotification.TimesheetApproversNotification(oDataRequest.objectProperties);
                

                // moBaton can be populated at the biz level
            }
            catch (Exception oEx)
            {
                lstArgs = new List<string>();
                lstArgs.Add(oEx.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.LEAVE, 1, lstArgs));
            }
            finally
            {
                //will not apply Error handling here as the main process is still the main focus.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Finish);

                //transferring moBaton details (ex: message) to the response object
                CTools oTools = new CTools(ref moBaton);

                //Set scheduled behind the scenes process flag to false after work is done
                CUtility oUtility = new CUtility(ref moBaton);
                oUtility.ManageScheduledProcess(false);

                //Wrench standard final details transfer
                oTools.ExitHandler(null, ref lstProcessDetails);
                // The details are attached to the response returned by the business layer, or to
                // the original response if that call threw.
                response.ProcessDetails = lstProcessDetails;

                oAccessControl = null;
                oDiagnostics = null;
                oNotification = null;
                lstProcessDetails = null;
            }

            return response;
        }
        /// <summary>
        /// Registers devices for push messages. Each entry is processed in order under its own
        /// PROCESS_ID.
        /// </summary>
        public ProcessResponse ManagePushNotificationRegister(PushNotificationRegisterRequest oPushNotificationRegisterRequest)
        {
            moBaton = new CBaton(); //Wrench standard
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            ReturnCode nReturnCode = ReturnCode.Undefined;
            int numInt = 0;
            List<string> lstArgs = null;
            CNotifications oNotification = new CNotifications(ref moBaton);
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            ProcessResponse response = new ProcessResponse();
            bool bTokenRefreshed = false;     //no need to refresh til every single call is refactored
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();


            try //as of 20200312 moved catch and finally to gateway level
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                response.Token = oPushNotificationRegisterRequest.Token;
                if (oAccessControl.ManageLogin(response.Token, ref bTokenRefreshed, true, Modules.UIACCESSCONTROL, SubModules.LOGIN) == ReturnCode.GeneralFailure)
                {
                    if (bTokenRefreshed) response.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                }
                else
                {
                    //Wrench Standard - brings defaulted moBaton values to the bizlogic object level
                    CTools oTools = new CTools(ref moBaton);

                    if (oPushNotificationRegisterRequest != null)
                    {
                        for (numInt = 0; numInt < oPushNotificationRegisterRequest.pushNotificationRegister.Count; numInt++)
                        {
                            // PROCESS_ID.Value throws when it is empty, and the catch then stops
                            // the remaining entries.
                            moBaton.Messages.ProcessId = oPushNotificationRegisterRequest.pushNotificationRegister[numInt].PROCESS_ID.Value;

                            // The switch has only a default branch, so every OPERATION_ID goes to
                            // the same call. The value must still be present, because .Value is
                            // evaluated first.
                            switch ((CEnumerator.Notification.Operations)oPushNotificationRegisterRequest.pushNotificationRegister[numInt].OPERATION_ID.Value)
                            {

                                default:
                                    nReturnCode = oNotification.ManagePushNotificationRegister(oPushNotificationRegisterRequest.pushNotificationRegister[numInt]);

                                    // Each entry overwrites the status, so the last entry decides
                                    // the final ProcessStatus.
                                    moBaton.Messages.ProcessStatus = (int)nReturnCode;

                                    break;
                            }
                        }
                    }

                    //Wrench standard - moBaton can be populated at the biz level no need to catch their exception as the inner func will catch this
                }
            }
            catch (Exception oEx)
            {
                lstArgs = new List<string>();
                lstArgs.Add(oEx.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.NOTIFICATION, 1, lstArgs));
            }
            finally
            {
                //will not apply Error handling here as the main process is still the main focus.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Finish);

                //transferring moBaton details (ex: message) to the response object
                CTools oTools = new CTools(ref moBaton);

                //Set scheduled behind the scenes process flag to false after work is done
                CUtility oUtility = new CUtility(ref moBaton);
                oUtility.ManageScheduledProcess(false);

                //Wrench standard final details transfer
                oTools.ExitHandler(null, ref lstProcessDetail);
                response.ProcessDetails = lstProcessDetail;

                oAccessControl = null;
                oDiagnostics = null;
                oNotification = null;
                lstProcessDetail = null;
            }

            return response;
        }
        /// <summary>
        /// Sends mobile push notifications for each item in iotNotification.
        /// </summary>
        public ProcessResponse PushNotification(SendIOTNotificationRequest oSendIOTNotificationRequest)
        {
            moBaton = new CBaton(); //Wrench standard
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            ReturnCode nReturnCode = ReturnCode.Undefined;
            int numInt = 0;
            List<string> lstArgs = null;
            CNotifications oNotification = new CNotifications(ref moBaton);
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            ProcessResponse response = new ProcessResponse();
            bool bTokenRefreshed = false;     //no need to refresh til every single call is refactored
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();


            try //as of 20200312 moved catch and finally to gateway level
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                response.Token = oSendIOTNotificationRequest.Token;
                if (oAccessControl.ManageLogin(response.Token, ref bTokenRefreshed, true, Modules.UIACCESSCONTROL, SubModules.LOGIN) == ReturnCode.GeneralFailure)
                {
                    if (bTokenRefreshed) response.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                }
                else
                {
                    //Wrench Standard - brings defaulted moBaton values to the bizlogic object level
                    CTools oTools = new CTools(ref moBaton);

                    if (oSendIOTNotificationRequest != null)
                    {
                        for (numInt = 0; numInt < oSendIOTNotificationRequest.iotNotification.Count; numInt++)
                        {
                            // Items carry no process id here, so a 1-based position is used
                            // instead. For example, the third item gets ProcessId 3.
                            moBaton.Messages.ProcessId = numInt + 1;
                            nReturnCode = oNotification.SendMobileNotification(oSendIOTNotificationRequest.iotNotification[numInt]);
                            // Each item overwrites the status, so the last send decides the final
                            // ProcessStatus.
                            moBaton.Messages.ProcessStatus = (int)nReturnCode;
                            
                        }
                    }

                    //Wrench standard - moBaton can be populated at the biz level no need to catch their exception as the inner func will catch this
                }
            }
            catch (Exception oEx)
            {
                lstArgs = new List<string>();
                lstArgs.Add(oEx.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.NOTIFICATION, 1, lstArgs));
            }
            finally
            {
                //will not apply Error handling here as the main process is still the main focus.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Finish);

                //transferring moBaton details (ex: message) to the response object
                CTools oTools = new CTools(ref moBaton);

                //Set scheduled behind the scenes process flag to false after work is done
                CUtility oUtility = new CUtility(ref moBaton);
                oUtility.ManageScheduledProcess(false);

                //Wrench standard final details transfer
                oTools.ExitHandler(null, ref lstProcessDetail);
                response.ProcessDetails = lstProcessDetail;

                oAccessControl = null;
                oDiagnostics = null;
                oNotification = null;
                lstProcessDetail = null;
            }

            return response;
        }

        /// <summary>
        /// Sends text messages for each item in sms.
        /// </summary>
        public ProcessResponse SendSMS(SmsRequest oSmsRequest)
        {
            moBaton = new CBaton(); //Wrench standard
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            ReturnCode nReturnCode = ReturnCode.Undefined;
            int numInt = 0;
            List<string> lstArgs = null;
            CNotifications oNotification = new CNotifications(ref moBaton);
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            ProcessResponse response = new ProcessResponse();
            bool bTokenRefreshed = false;     //no need to refresh til every single call is refactored
            List<ProcessDetail> lstProcessDetail = new List<ProcessDetail>();


            try //as of 20200312 moved catch and finally to gateway level
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                response.Token = oSmsRequest.Token;
                if (oAccessControl.ManageLogin(response.Token, ref bTokenRefreshed, true, Modules.UIACCESSCONTROL, SubModules.LOGIN) == ReturnCode.GeneralFailure)
                {
                    if (bTokenRefreshed) response.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                }
                else
                {
                    //Wrench Standard - brings defaulted moBaton values to the bizlogic object level
                    CTools oTools = new CTools(ref moBaton);

                    if (oSmsRequest != null)
                    {
                        for (numInt = 0; numInt < oSmsRequest.sms.Count; numInt++)
                        {
                            // The item's PROCESS_ID is used when present. Otherwise its 1-based
                            // position is used, so an item at index 0 with no id is reported as
                            // process 1.
                            moBaton.Messages.ProcessId = oSmsRequest.sms[numInt].PROCESS_ID != null ? oSmsRequest.sms[numInt].PROCESS_ID.Value : numInt + 1;
                            nReturnCode = oNotification.SendSMS(oSmsRequest.sms[numInt]);
                            // Each message overwrites the status, so the last send decides the
                            // final ProcessStatus.
                            moBaton.Messages.ProcessStatus = (int)nReturnCode;
                            
                        }
                    }

                    //Wrench standard - moBaton can be populated at the biz level no need to catch their exception as the inner func will catch this
                }
            }
            catch (Exception oEx)
            {
                lstArgs = new List<string>();
                lstArgs.Add(oEx.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.NOTIFICATION, 1, lstArgs));
            }
            finally
            {
                //will not apply Error handling here as the main process is still the main focus.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Finish);

                //transferring moBaton details (ex: message) to the response object
                CTools oTools = new CTools(ref moBaton);

                //Set scheduled behind the scenes process flag to false after work is done
                CUtility oUtility = new CUtility(ref moBaton);
                oUtility.ManageScheduledProcess(false);

                //Wrench standard final details transfer
                oTools.ExitHandler(null, ref lstProcessDetail);
                // The details are attached after ExitHandler runs, on every path, including a
                // failed login and an exception.
                response.ProcessDetails = lstProcessDetail;

                oAccessControl = null;
                oDiagnostics = null;
                oNotification = null;
                lstProcessDetail = null;
            }

            return response;
        }


    }
}
