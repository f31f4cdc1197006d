/*
 * Exposes joint measurement sheet operations as request/response entry points that each wrap a
 * call into CJointMeasurementSheet with the same sequence of steps. Every public method first
 * replaces the shared baton field and builds its helpers on it. It then starts diagnostics, checks
 * the request token through ManageLogin, does its work, and in a finally block completes
 * diagnostics, runs the scheduled-process and exit handlers, and attaches the collected process
 * details to the response. The write methods (manage, validate, submit, approve) loop over the
 * batch in oJMSRequest.jms and record a status per item on the baton. The read methods hand the
 * DataRequest to the manager and return the DataResponse it produces.
 */
#region References
using System;
using System.Collections.Generic;
using Wrench_Shared;
using Wrench_MessageBank;
using Wrench_Utilities;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.JointMeasurementSheet;
using Wrench_BizLogic;
#endregion

namespace Wrench_Gateway
{
    /// <summary>
    /// Every public method reassigns moBaton before using it, so no state carries over from one
    /// call to the next on the same instance.
    /// </summary>
    public class JointMeasurementSheet
    {
        #region Local Variables
        
        /// <summary>
        /// Carries messages, process id and process status between this class and the helpers built
        /// on it; each helper gets it by ref, so a helper may replace the baton this field points
        /// to.
        /// </summary>
        private CBaton moBaton;
        
        #endregion
     
        #region Public Methods
        /// <summary>
        /// Handles a batch of sheets one by one and reports, per item, the sheet id and process id
        /// in ObjectInfo. If the login check fails, the method returns early, but the finally block
        /// still runs, so ProcessDetails is filled in even then.
        /// </summary>
        public ProcessResponse ManageJMS(JMSRequest oJMSRequest)
        {
            #region Local Variables

            // The baton must be replaced before the helpers below are constructed, because each
            // helper receives it by ref at construction.
            moBaton = new CBaton();
            bool isReLogged = false;
            String sError = String.Empty, sToken = String.Empty, sServer = String.Empty;
            CAccessControl accessControl = new CAccessControl(ref moBaton);
            CDiagnostics diagnostics = new CDiagnostics(ref moBaton);
            CJointMeasurementSheet jmsMgr = new CJointMeasurementSheet(ref moBaton);
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode returnCode = CEnumerator.ReturnCode.ERROR;
            List<String> Params = new List<String>();
            int index;
            ProcessResponse oResponse = new ProcessResponse();
            #endregion

            try
            {
                #region access checks
                // START is paired with the COMPLETE trigger in the finally block; because that
                // block runs on every exit path, each START is matched.
                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oResponse.Token = oJMSRequest.Token;
                // The returned token starts out as the caller's token and is only cleared when the
                // check fails and isReLogged was set.
                if (accessControl.ManageLogin(oResponse.Token, ref isReLogged, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL, false) == CEnumerator.ReturnCode.ERROR)
                {
                    if (isReLogged)
                        oResponse.Token = String.Empty;
                    // returnCode still holds its initial ERROR here, so a failed login is recorded
                    // on the baton as an error status.
                    moBaton.Messages.ProcessStatus = (int)returnCode;
                    return oResponse;
                }

                #endregion
                // An empty jms list skips the loop, leaves ObjectInfo null and sets no per-item
                // status. A null list throws inside the try, and the catch below records the
                // message.
                for (index = 0; index < oJMSRequest.jms.Count; index++)
                {
                    // PROCESS_ID is read through .Value, so an item with no process id throws here
                    // and the catch stops the batch at that item.
                    moBaton.Messages.ProcessId = oJMSRequest.jms[index].PROCESS_ID.Value;

                    returnCode = jmsMgr.ManageJMS(oJMSRequest.jms[index]);

                    if (oResponse.ObjectInfo == null)
                        oResponse.ObjectInfo = new List<ObjectInfo>();

                    // ObjectId is -1 when the item carries no JMS_ID; otherwise its value is
                    // converted to int, e.g. a JMS_ID of 42 yields ObjectId 42.
                    oResponse.ObjectInfo.Add(new ObjectInfo
                    {
                        ObjectId = oJMSRequest.jms[index].jmsDetails.JMS_ID == null ? -1 : Convert.ToInt32(oJMSRequest.jms[index].jmsDetails.JMS_ID.Value),
                        ProcessId = Convert.ToInt32(oJMSRequest.jms[index].PROCESS_ID)
                    });
                    // The status is overwritten on each pass, so after the loop it holds the last
                    // item's result: items returning SUCCESS, ERROR, SUCCESS leave SUCCESS.
                    moBaton.Messages.ProcessStatus = (int)returnCode;

                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop; ObjectInfo keeps only the entries for items that
                // finished before it, and only the exception message is kept.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                #region diagnosis completion
                // Runs whether the method returned early, completed the loop or caught an
                // exception.
                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.COMPLETE);
                #endregion
                #region General Cleanup and Return
                CTools l_utilInfo = new CTools(ref moBaton);
                CUtility l_ScheduleMgr = new CUtility(ref moBaton);
                // Scheduled-process handling and the exit handler run on the same baton that the
                // work above wrote to, so they see its messages and status.
                l_ScheduleMgr.ManageScheduledProcess(false);
                // ExitHandler fills processDetails by ref, so it must run before the list is
                // attached to the response on the next line.
                l_utilInfo.ExitHandler(null, ref processDetails);
                #endregion
                // A return inside the try has already chosen oResponse, but because it is a
                // reference, this assignment still reaches the object the caller receives.
                oResponse.ProcessDetails = processDetails;
            }

            return oResponse;
        }

        /// <summary>
        /// Runs the same login and batch loop as ManageJMS but calls the validating operation and
        /// adds no ObjectInfo, so the response carries only the token and process details.
        /// </summary>
        public ProcessResponse ValidateJMS(JMSRequest oJMSRequest)
        {
            #region Local Variables

            moBaton = new CBaton();
            bool isReLogged = false;
            String sError = String.Empty, sToken = String.Empty, sServer = String.Empty;
            CAccessControl accessControl = new CAccessControl(ref moBaton);
            CDiagnostics diagnostics = new CDiagnostics(ref moBaton);
            CJointMeasurementSheet jmsMgr = new CJointMeasurementSheet(ref moBaton);
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode returnCode = CEnumerator.ReturnCode.ERROR;
            List<String> Params = new List<String>();
            int index;
            ProcessResponse oResponse = new ProcessResponse();
            #endregion

            try
            {
                #region access checks
                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oResponse.Token = oJMSRequest.Token;
                if (accessControl.ManageLogin(oResponse.Token, ref isReLogged, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL, false) == CEnumerator.ReturnCode.ERROR)
                {
                    if (isReLogged)
                        oResponse.Token = String.Empty;
                    moBaton.Messages.ProcessStatus = (int)returnCode;
                    return oResponse;
                }

                #endregion
                for (index = 0; index < oJMSRequest.jms.Count; index++)
                {
                    moBaton.Messages.ProcessId = oJMSRequest.jms[index].PROCESS_ID.Value;

                    // Each item's result overwrites the previous one on the baton, so the final
                    // status reflects the last item validated.
                    returnCode = jmsMgr.ValidateManageJMS(oJMSRequest.jms[index]);
                    moBaton.Messages.ProcessStatus = (int)returnCode;
                }
            }
            catch (Exception ex)
            {
                // A thrown exception stops validation at the current item and records only its
                // message.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                #region diagnosis completion
                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.COMPLETE);
                #endregion
                #region General Cleanup and Return
                CTools l_utilInfo = new CTools(ref moBaton);
                CUtility l_ScheduleMgr = new CUtility(ref moBaton);
                l_ScheduleMgr.ManageScheduledProcess(false);
                l_utilInfo.ExitHandler(null, ref processDetails);
                #endregion
                oResponse.ProcessDetails = processDetails;
            }

            return oResponse;
        }
        /// <summary>
        /// Same flow as ManageJMS but calls SubmitJMS for each item; ObjectInfo gets one entry per
        /// item that finished before any exception.
        /// </summary>
        public ProcessResponse SubmitJMS(JMSRequest oJMSRequest)
        {
            #region Local Variables

            moBaton = new CBaton();
            bool isReLogged = false;
            String sError = String.Empty, sToken = String.Empty, sServer = String.Empty;
            CAccessControl accessControl = new CAccessControl(ref moBaton);
            CDiagnostics diagnostics = new CDiagnostics(ref moBaton);
            CJointMeasurementSheet jmsMgr = new CJointMeasurementSheet(ref moBaton);
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode returnCode = CEnumerator.ReturnCode.ERROR;
            List<String> Params = new List<String>();
            int index;
            ProcessResponse oResponse = new ProcessResponse();
            #endregion

            try
            {
                #region access checks
                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oResponse.Token = oJMSRequest.Token;
                if (accessControl.ManageLogin(oResponse.Token, ref isReLogged, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL, false) == CEnumerator.ReturnCode.ERROR)
                {
                    if (isReLogged)
                        oResponse.Token = String.Empty;
                    moBaton.Messages.ProcessStatus = (int)returnCode;
                    return oResponse;
                }

                #endregion
                for (index = 0; index < oJMSRequest.jms.Count; index++)
                {
                    moBaton.Messages.ProcessId = oJMSRequest.jms[index].PROCESS_ID.Value;

                    // The submit result is stored on the baton only after the item's ObjectInfo
                    // entry is added, so an exception thrown while building that entry leaves the
                    // item without a stored status.
                    returnCode = jmsMgr.SubmitJMS(oJMSRequest.jms[index]);

                    if (oResponse.ObjectInfo == null)
                        oResponse.ObjectInfo = new List<ObjectInfo>();

                    oResponse.ObjectInfo.Add(new ObjectInfo
                    {
                        ObjectId = oJMSRequest.jms[index].jmsDetails.JMS_ID == null ? -1 : Convert.ToInt32(oJMSRequest.jms[index].jmsDetails.JMS_ID.Value),
                        ProcessId = Convert.ToInt32(oJMSRequest.jms[index].PROCESS_ID)
                    });
                    // As in ManageJMS, the batch status left on the baton is that of the last item
                    // processed.
                    moBaton.Messages.ProcessStatus = (int)returnCode;

                }
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                #region diagnosis completion
                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.COMPLETE);
                #endregion
                #region General Cleanup and Return
                CTools l_utilInfo = new CTools(ref moBaton);
                CUtility l_ScheduleMgr = new CUtility(ref moBaton);
                l_ScheduleMgr.ManageScheduledProcess(false);
                l_utilInfo.ExitHandler(null, ref processDetails);
                #endregion
                oResponse.ProcessDetails = processDetails;
            }

            return oResponse;
        }

        /// <summary>
        /// Same flow as SubmitJMS but calls ApproveJMS on each item; a failed login returns with
        /// ERROR status and no ObjectInfo.
        /// </summary>
        public ProcessResponse ApproveJMS(JMSRequest oJMSRequest)
        {
            #region Local Variables

            moBaton = new CBaton();
            bool isReLogged = false;
            String sError = String.Empty, sToken = String.Empty, sServer = String.Empty;
            CAccessControl accessControl = new CAccessControl(ref moBaton);
            CDiagnostics diagnostics = new CDiagnostics(ref moBaton);
            CJointMeasurementSheet jmsMgr = new CJointMeasurementSheet(ref moBaton);
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode returnCode = CEnumerator.ReturnCode.ERROR;
            List<String> Params = new List<String>();
            int index;
            ProcessResponse oResponse = new ProcessResponse();
            #endregion

            try
            {
                #region access checks
                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oResponse.Token = oJMSRequest.Token;
                if (accessControl.ManageLogin(oResponse.Token, ref isReLogged, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL, false) == CEnumerator.ReturnCode.ERROR)
                {
                    if (isReLogged)
                        oResponse.Token = String.Empty;
                    moBaton.Messages.ProcessStatus = (int)returnCode;
                    return oResponse;
                }

                #endregion
                for (index = 0; index < oJMSRequest.jms.Count; index++)
                {
                    moBaton.Messages.ProcessId = oJMSRequest.jms[index].PROCESS_ID.Value;

                    // The approval result is recorded per item, with ObjectId -1 for an item that
                    // has no JMS_ID.
                    returnCode = jmsMgr.ApproveJMS(oJMSRequest.jms[index]);

                    if (oResponse.ObjectInfo == null)
                        oResponse.ObjectInfo = new List<ObjectInfo>();

                    oResponse.ObjectInfo.Add(new ObjectInfo
                    {
                        ObjectId = oJMSRequest.jms[index].jmsDetails.JMS_ID == null ? -1 : Convert.ToInt32(oJMSRequest.jms[index].jmsDetails.JMS_ID.Value),
                        ProcessId = Convert.ToInt32(oJMSRequest.jms[index].PROCESS_ID)
                    });
                    moBaton.Messages.ProcessStatus = (int)returnCode;

                }
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                #region diagnosis completion
                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.COMPLETE);
                #endregion
                #region General Cleanup and Return
                CTools l_utilInfo = new CTools(ref moBaton);
                CUtility l_ScheduleMgr = new CUtility(ref moBaton);
                l_ScheduleMgr.ManageScheduledProcess(false);
                l_utilInfo.ExitHandler(null, ref processDetails);
                #endregion
                oResponse.ProcessDetails = processDetails;
            }

            return oResponse;
        }

        /// <summary>
        /// Returns the list produced by the manager. Unlike the write methods, a failed login here
        /// returns without setting a process status on the baton.
        /// </summary>
        public DataResponse GetJMSList(DataRequest oDataRequest)
        {
            #region Local Variables

            moBaton = new CBaton();
            CAccessControl accessControl = new CAccessControl(ref moBaton);
            CDiagnostics diagnostics = new CDiagnostics(ref moBaton);
            DataResponse oResponse = new DataResponse();
            // Params stays null unless an exception occurs, when it holds the exception message
            // for the error text.
            List<String> Params = null;
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            String sError = String.Empty;

            #endregion

            try
            {
                #region Access control check and initialize variable

                Boolean bIsReLogged = false;

                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oResponse.Token = oDataRequest.Token;
                if (accessControl.ManageLogin(oResponse.Token, ref bIsReLogged, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL, false) == CEnumerator.ReturnCode.ERROR)
                {
                    if (bIsReLogged)
                        oResponse.Token = String.Empty;

                    // The finally block still runs on this return and attaches the process details
                    // to the response that carries the token.
                    return oResponse;
                }

                #endregion

                #region Main body

                CJointMeasurementSheet measurementSheet = new CJointMeasurementSheet(ref moBaton);
                // A fixed process id of 1 and a preset ERROR status mean a failed retrieval is
                // already recorded as an error unless the manager changes the status.
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.ERROR;
                // The out parameter replaces the response built above, token included, so the
                // caller gets whatever DataResponse the manager produced. On a non-success result
                // the method returns it at once, and finally still adds the process details.
                if (measurementSheet.GetJMSList(oDataRequest, out oResponse) != CEnumerator.ReturnCode.SUCCESS)
                    return oResponse;

                #endregion
            }
            catch (Exception ex)
            {
                Params = new List<String>();
                Params.Add(ex.Message);
                // The exception message is passed as the parameter of message 1 from the QHSE
                // module's message set and stored with ERROR type and return code.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.QHSE, 1, Params, (int)CEnumerator.MessageType.ERROR), String.Empty, -1, -1, String.Empty, 1, null, CEnumerator.MessageType.ERROR, null, CEnumerator.ReturnCode.ERROR, null);

            }
            finally
            {
                #region diagnosis completion
                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.COMPLETE);
                #endregion
                #region General Cleanup and Return
                CTools tools = new CTools(ref moBaton);
                CUtility scheduleMgr = new CUtility(ref moBaton);
                scheduleMgr.ManageScheduledProcess(false);
                tools.ExitHandler(null, ref processDetails);

                // Attaches the details to whichever response object oResponse refers to at this
                // point, which after a successful call is the manager's.
                oResponse.ProcessDetails = processDetails;
                #endregion
            }

            return oResponse;
        }

        /// <summary>
        /// Same flow as GetJMSList but asks the manager for sheet details; the manager's
        /// DataResponse replaces the one holding the caller's token.
        /// </summary>
        public DataResponse GetJMSDetails(DataRequest oDataRequest)
        {
            #region Local Variables

            moBaton = new CBaton();
            CAccessControl accessControl = new CAccessControl(ref moBaton);
            CDiagnostics diagnostics = new CDiagnostics(ref moBaton);
            DataResponse oResponse = new DataResponse();
            List<String> Params = null;
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            String sError = String.Empty;

            #endregion

            try
            {
                #region Access control check and initialize variable

                Boolean bIsReLogged = false;

                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oResponse.Token = oDataRequest.Token;
                if (accessControl.ManageLogin(oResponse.Token, ref bIsReLogged, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL, false) == CEnumerator.ReturnCode.ERROR)
                {
                    if (bIsReLogged)
                        oResponse.Token = String.Empty;

                    return oResponse;
                }

                #endregion

                #region Main body

                CJointMeasurementSheet measurementSheet = new CJointMeasurementSheet(ref moBaton);
                // The same preset as in GetJMSList: process id 1 with ERROR status until the
                // manager reports otherwise.
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.ERROR;
                // A non-success result returns the manager's response immediately; a success falls
                // through to the same final return.
                if (measurementSheet.GetJMSDetails(oDataRequest, out oResponse) != CEnumerator.ReturnCode.SUCCESS)
                    return oResponse;

                #endregion
            }
            catch (Exception ex)
            {
                Params = new List<String>();
                Params.Add(ex.Message);
                // Records the exception under the same QHSE message 1 used by the other read
                // methods.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.QHSE, 1, Params, (int)CEnumerator.MessageType.ERROR), String.Empty, -1, -1, String.Empty, 1, null, CEnumerator.MessageType.ERROR, null, CEnumerator.ReturnCode.ERROR, null);

            }
            finally
            {
                #region diagnosis completion
                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.COMPLETE);
                #endregion
                #region General Cleanup and Return
                CTools tools = new CTools(ref moBaton);
                CUtility scheduleMgr = new CUtility(ref moBaton);
                scheduleMgr.ManageScheduledProcess(false);
                tools.ExitHandler(null, ref processDetails);

                // The details gathered by ExitHandler are attached on every exit path, including
                // an early return after a failed login.
                oResponse.ProcessDetails = processDetails;
                #endregion
            }

            return oResponse;
        }

        /// <summary>
        /// Same flow as GetJMSList but requests the summary; login, diagnostics and cleanup steps
        /// are identical.
        /// </summary>
        public DataResponse GetJMSSummary(DataRequest oDataRequest)
        {
            #region Local Variables

            moBaton = new CBaton();
            CAccessControl accessControl = new CAccessControl(ref moBaton);
            CDiagnostics diagnostics = new CDiagnostics(ref moBaton);
            DataResponse oResponse = new DataResponse();
            List<String> Params = null;
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            String sError = String.Empty;

            #endregion

            try
            {
                #region Access control check and initialize variable

                Boolean bIsReLogged = false;

                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oResponse.Token = oDataRequest.Token;
                if (accessControl.ManageLogin(oResponse.Token, ref bIsReLogged, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL, false) == CEnumerator.ReturnCode.ERROR)
                {
                    if (bIsReLogged)
                        oResponse.Token = String.Empty;

                    return oResponse;
                }

                #endregion

                #region Main body

                CJointMeasurementSheet measurementSheet = new CJointMeasurementSheet(ref moBaton);
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.ERROR;
                // The summary response from the manager replaces oResponse, so later steps act on
                // that object.
                if (measurementSheet.GetJMSSummary(oDataRequest, out oResponse) != CEnumerator.ReturnCode.SUCCESS)
                    return oResponse;

                #endregion
            }
            catch (Exception ex)
            {
                Params = new List<String>();
                Params.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.QHSE, 1, Params, (int)CEnumerator.MessageType.ERROR), String.Empty, -1, -1, String.Empty, 1, null, CEnumerator.MessageType.ERROR, null, CEnumerator.ReturnCode.ERROR, null);

            }
            finally
            {
                #region diagnosis completion
                diagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.COMPLETE);
                #endregion
                #region General Cleanup and Return
                CTools tools = new CTools(ref moBaton);
                CUtility scheduleMgr = new CUtility(ref moBaton);
                scheduleMgr.ManageScheduledProcess(false);
                tools.ExitHandler(null, ref processDetails);

                // Set after ExitHandler has filled processDetails, so the returned summary carries
                // the final details collected on the baton.
                oResponse.ProcessDetails = processDetails;
                #endregion
            }

            return oResponse;
        }
        #endregion
    }
}
