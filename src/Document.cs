/*
 * Exposes document, file, revision and live-comment operations as request/response methods that
 * check the caller's token and then hand the work to CDocument, with CUtility also used for bulk
 * progress records. Every public method creates a fresh CBaton in moBaton, builds its helpers
 * around that baton by reference, logs an entry diagnosis and stops early when ManageLogin returns
 * -1. Most then pass each request item, or the single request, to a matching CDocument method,
 * setting Messages.ProcessId before the call and Messages.ProcessStatus from its return code.
 * Results come back as ObjectInfo entries on a ProcessResponse or as a DataList on a DataResponse.
 * A finally block always logs the exit diagnosis, calls ManageScheduledProcess(false) and attaches
 * the ProcessDetails that ExitHandler produces.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Wrench_BizLogic;
using Wrench_DataContract.Document;
using Wrench_DataContract.Utilities;
using Wrench_MessageBank;
using Wrench_Shared;
using Wrench_Utilities;

#endregion

namespace Wrench_Gateway
{
    /// <summary>
    /// Keeps no state between calls other than moBaton, and every public method overwrites that
    /// field before reading it, so the methods do not depend on each other and can be called in any
    /// order.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Shared by every helper built during one call: CAccessControl, CDiagnostics, CDocument,
        /// CTools and CUtility all receive it by reference, so they read and write the same
        /// Messages collection.
        /// </summary>
        private CBaton moBaton;

        /// <summary>
        /// Decodes each header in decodeFromBase64Header through CDocument and returns one
        /// ObjectInfo for each header that comes back Success or Warning, carrying that header's
        /// PROCESS_ID and FILE_URL.
        /// </summary>
        public ProcessResponse DecodeFromBase64String (DecodeFromBase64Request oDecodeFromBase64Request)
        {
            // The baton is assigned before any helper is constructed, because each helper binds to
            // moBaton at construction; building one earlier would tie it to the previous call's
            // baton.
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            ProcessResponse processResponse = new ProcessResponse ();
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            // Starts as Error so that a rejected login reports Error rather than an unset value.
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            string empty = string.Empty;
            try
            {
                // Entry here and Exit in the finally block bracket the whole operation, and Exit
                // runs on every path, including the early return.
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = oDecodeFromBase64Request.Token;
                // ManageLogin's result is cast to int, and -1 means the session
                // was rejected. Nothing below runs in that case, although the finally block still
                // does.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    // When the token has expired, it is blanked so the client can see its
                    // session is gone. Otherwise the token is echoed back.
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    // Records Error on the baton before leaving. The return still passes through
                    // finally, which calls ExitHandler and attaches procDetails to this same
                    // response object.
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // Headers are handled strictly in list order. An exception from any header ends
                // the loop there; the catch records its message and the headers after it are not
                // processed.
                for (index = 0; index < oDecodeFromBase64Request.decodeFromBase64Header.Count; ++index)
                {
                    Error = string.Empty;
                    // ProcessId is set before the CDocument call and ProcessStatus after it, so
                    // both refer to the same header while the shared baton moves through the loop.
                    // .Value needs PROCESS_ID to be present.
                    moBaton.Messages.ProcessId = oDecodeFromBase64Request.decodeFromBase64Header[index].PROCESS_ID.Value;
                    // The header object itself is passed in, and its FILE_URL is read only after
                    // this call returns, so Info carries whatever FILE_URL the header holds at
                    // that point.
                    ReturnCode = oDocument.DecodeFromBase64String (oDecodeFromBase64Request.decodeFromBase64Header[index]);
                    // Warning counts as a usable result just as Success does. Any other code adds
                    // no ObjectInfo but is still written to ProcessStatus below.
                    if (ReturnCode == CEnumerator.ReturnCode.Success || ReturnCode == CEnumerator.ReturnCode.Warning)
                    {
                        // Created lazily, so ObjectInfo stays null in the response when no header
                        // succeeds or the list is empty.
                        if (processResponse.ObjectInfo == null)
                            processResponse.ObjectInfo = new List<ObjectInfo> ();
                        // Example: headers with PROCESS_ID 3 and 4, where only 4 returns Success,
                        // produce a single ObjectInfo with ProcessId 4 and that header's FILE_URL.
                        processResponse.ObjectInfo.Add (new ObjectInfo ()
                        {
                            ProcessId = Convert.ToInt32 (oDecodeFromBase64Request.decodeFromBase64Header[index].PROCESS_ID),
                            Info = oDecodeFromBase64Request.decodeFromBase64Header[index].FILE_URL
                        });
                    }
                    // Written on every iteration after the ObjectInfo decision, so after the loop
                    // it holds the code of the last header processed.
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // Only the raw exception message is added here; the DataResponse methods in this
                // class pass it through CMsgManager instead.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                // This block runs after normal completion, after the early login return and after
                // a caught exception, so the exit diagnosis and process details are produced on
                // all three paths.
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                // A new CTools is built here because the one in the try block is out of scope, and
                // it was never created at all if login failed.
                CTools cTools = new CTools (ref moBaton);
                // ManageScheduledProcess(false) runs on every path, after the exit diagnosis and
                // before ExitHandler collects the details.
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler gets procDetails by reference, so it may fill the list or replace
                // it. The response is assigned only after it returns, so it receives the final
                // list.
                cTools.ExitHandler (null, ref procDetails);
                // processResponse is a reference type, so this assignment is visible to the caller
                // even when the try block has already executed its return.
                processResponse.ProcessDetails = procDetails;
                // Nulling the locals does not affect the response, which keeps its own reference
                // to whatever was assigned to ProcessDetails.
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Runs CDocument.ManageFile for each entry in manageFiles. For each entry that returns
        /// Success or Warning, it reports FILE_ID as ObjectId, PROCESS_ID as ProcessId and the
        /// entry's BASE64_STRING, or an empty string, as Info.
        /// </summary>
        public ProcessResponse ManageFile(ManageFileRequest oManageFileRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl objCAccessControl = new CAccessControl (ref moBaton);
            ProcessResponse processResponse = new ProcessResponse ();
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            // Holds the Info value for the current entry and is reset on every iteration.
            string BASE64String = string.Empty;
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = oManageFileRequest.Token;
                // On a -1 result no entry is touched, ObjectInfo stays null and ProcessStatus is
                // written as the initial Error.
                if ((int)objCAccessControl.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // Entries run one at a time in list order, one CDocument.ManageFile call each; an
                // exception ends the loop at the failing entry.
                for (index = 0; index < oManageFileRequest.manageFiles.Count; ++index)
                {
                    // Reset at the top of each iteration so that an entry with a null
                    // BASE64_STRING yields an empty Info instead of the previous entry's string.
                    // Example: entry 1 carries "abc" and entry 2 carries null, so entry 2's Info
                    // is "".
                    BASE64String = string.Empty;
                    moBaton.Messages.ProcessId = oManageFileRequest.manageFiles[index].PROCESS_ID.Value;
                    // BASE64_STRING is read after this call, so Info reflects the entry's value as
                    // it stands once ManageFile has returned.
                    ReturnCode = oDocument.ManageFile (oManageFileRequest.manageFiles[index]);
                    if (oManageFileRequest.manageFiles[index].BASE64_STRING != null)
                        BASE64String = oManageFileRequest.manageFiles[index].BASE64_STRING;
                    if (ReturnCode == CEnumerator.ReturnCode.Success || ReturnCode == CEnumerator.ReturnCode.Warning)
                    {
                        if (processResponse.ObjectInfo == null)
                            processResponse.ObjectInfo = new List<ObjectInfo> ();
                        // Convert.ToInt32 turns a null FILE_ID or PROCESS_ID into 0 and throws on
                        // a value it cannot convert; a throw here ends the loop through the catch
                        // below.
                        processResponse.ObjectInfo.Add (new ObjectInfo ()
                        {
                            ObjectId = Convert.ToInt32 (oManageFileRequest.manageFiles[index].FILE_ID),
                            ProcessId = Convert.ToInt32 (oManageFileRequest.manageFiles[index].PROCESS_ID),
                            Info = BASE64String
                        });
                    }
                    // Written once per entry, after the ObjectInfo decision, so the last entry's
                    // code is what remains on the baton when the loop ends.
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // The message text is added unformatted, and the finally block still attaches
                // process details for the entries handled so far.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                // Runs on the login-failure, exception and normal paths alike.
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // The details list is assigned to the response only after ExitHandler has run, so
                // anything it adds or swaps in is included.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                // Clearing the locals leaves processResponse and its ProcessDetails untouched.
                objCAccessControl = null;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Returns revision data for a single RevisionInfoRequest as a DataResponse, taking its
        /// DataList from CDocument.GetRevisionInfo.
        /// </summary>
        public DataResponse GetRevisionInfo (RevisionInfoRequest oDataRequest)
        {
            moBaton = new CBaton ();
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            DataResponse dataResponse = new DataResponse ();
            // CDocument and CUtility are left null until login succeeds, so a rejected token never
            // constructs them.
            CDocument cdocument = null;
            CUtility cut = null;
            List<string> stringList = null;
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            string Error = string.Empty;
            bool tokenExpired = false;
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                dataResponse.Token = oDataRequest.Token;
                // On a rejected token this method returns without writing ProcessId or
                // ProcessStatus; the ProcessResponse methods write Error at this point instead.
                if ((int)c.ManageLogin (dataResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        dataResponse.Token = string.Empty;
                    return dataResponse;
                }
                cdocument = new CDocument (ref moBaton);
                cut = new CUtility (ref moBaton);
                // The single request is always reported under ProcessId 1.
                moBaton.Messages.ProcessId = 1;
                // Only DataList is taken from the CDocument result; the token set above and the
                // details attached in finally stay on this response.
                dataResponse.DataList = cdocument.GetRevisionInfo (oDataRequest).DataList;
                // Status 1 is written only when the data call returns without throwing. An
                // exception skips it, and the catch adds a formatted message instead.
                moBaton.Messages.ProcessStatus = 1;
            }
            catch (Exception ex)
            {
                // The exception text is wrapped in a one-element list and passed to
                // CMsgManager.GetMessage under the DOCUMENT module with arguments 1 and 1; the
                // message it returns is what the baton receives.
                stringList = new List<string> (); stringList.Add (ex.Message);
                moBaton.Messages.Add (CMsgManager.GetMessage (CEnumerator.Modules.DOCUMENT, 1, stringList, 1));
            }
            finally
            {
                // Exit diagnosis, scheduled-process handling and ExitHandler run here whether the
                // data call succeeded, threw or was never reached.
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                cTools.ExitHandler (null, ref procDetails);
                // Attached after ExitHandler so the response carries the list as ExitHandler left
                // it.
                dataResponse.ProcessDetails = procDetails;
                diag = null;
                c = null;
                procDetails = null;
            }
            return dataResponse;
        }

        /// <summary>
        /// Walks the RevisionInfo items and writes a ProcessId and ProcessStatus for each one,
        /// without requesting any revision data itself.
        /// </summary>
        public DataResponse GetRevisionInfoBulkOboleted (RevisionInfoBulkRequest oRevisionInfoBulkRequest)
        {
            moBaton = new CBaton ();
            CAccessControl objCAccessControl = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            DataResponse dataResponse = new DataResponse();
            CUtility cut = null;
            List<string> stringList = null;
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            string Error = string.Empty;
            bool tokenExpired = false;
            DataSet ds = new DataSet ();
            int index = 0;
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                dataResponse.Token = oRevisionInfoBulkRequest.Token;
                // A rejected token returns dataResponse with only the token set or blanked, plus
                // the details attached in finally.
                if ((int)objCAccessControl.ManageLogin (dataResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        dataResponse.Token = string.Empty;
                    return dataResponse;
                }
                CDocument cdocument = new CDocument (ref moBaton);
                cut = new CUtility (ref moBaton);
                // The loop makes no CDocument call, so each iteration only updates the baton's
                // ProcessId and ProcessStatus.
                for (index = 0; index < oRevisionInfoBulkRequest.RevisionInfo.Count; ++index)
                {
                    // A missing PROCESS_ID falls back to the item's 1-based position: the third
                    // item (index 2) with no PROCESS_ID is reported as ProcessId 3.
                    moBaton.Messages.ProcessId = oRevisionInfoBulkRequest.RevisionInfo[index].PROCESS_ID ?? index + 1;
                    // ReturnCode is never reassigned from its initial Error, so every item is
                    // recorded with the Error status.
                    moBaton.Messages.ProcessStatus = (int) ReturnCode;
                }
                // ds has no tables at this point, so Tables.Count is 0, the conversion is skipped
                // and DataList keeps its constructed value.
                if (ds != null && ds.Tables.Count > 0)
                    dataResponse.DataList = cut.ConvertDataSetToDataResponse (ds).DataList;
            }
            catch (Exception ex)
            {
                stringList = new List<string> (); stringList.Add (ex.Message);
                // Failures are formatted under the DOCUMENT module, the same as GetRevisionInfo.
                moBaton.Messages.Add (CMsgManager.GetMessage (CEnumerator.Modules.DOCUMENT, 1, stringList, 1));
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                cTools.ExitHandler (null, ref procDetails);
                // The details list is attached after ExitHandler, on every path.
                dataResponse.ProcessDetails = procDetails;
                diag = null;
                objCAccessControl = null;
                procDetails = null;
            }
            return dataResponse;
        }

        /// <summary>
        /// Passes each entry of LiveCommentSessions to CDocument.CreateLiveCommentSession and
        /// reports only per-entry statuses; no ObjectInfo is added to the response.
        /// </summary>
        public ProcessResponse CreateLiveCommentSession (LiveCommentSessionsRequest liveCommentSessionRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            ProcessResponse processResponse = new ProcessResponse();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = liveCommentSessionRequest.Token;
                // When the token is rejected, Error is written to the baton and the method returns
                // before any session entry is read.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // Entries run in list order. If LiveCommentSessions is empty, neither ProcessId
                // nor ProcessStatus is written after login.
                for (index = 0; index < liveCommentSessionRequest.LiveCommentSessions.Count; ++index)
                {
                    // ProcessId must be set before the CDocument call so the status written after
                    // it belongs to the same entry.
                    moBaton.Messages.ProcessId = liveCommentSessionRequest.LiveCommentSessions[index].PROCESS_ID.Value;
                    ReturnCode = oDocument.CreateLiveCommentSession (liveCommentSessionRequest.LiveCommentSessions[index]);
                    // The caller learns each entry's outcome only through the process details
                    // built from the baton in finally, since no ObjectInfo is produced.
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception from one entry stops the loop; entries after it are not sent to
                // CDocument.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler fills procDetails by reference before the list is attached to the
                // response.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Same per-entry flow as CreateLiveCommentSession, but each entry goes to
        /// CDocument.UpdateLiveCommentSession.
        /// </summary>
        public ProcessResponse UpdateLiveCommentSession (LiveCommentSessionsRequest liveCommentSessionRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            ProcessResponse processResponse = new ProcessResponse();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = liveCommentSessionRequest.Token;
                // Login failure leaves the baton at Error and returns before the loop, with the
                // details still attached by finally.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // Each iteration sets ProcessId, calls the update and then writes that entry's
                // ProcessStatus, in that order.
                for (index = 0; index < liveCommentSessionRequest.LiveCommentSessions.Count; ++index)
                {
                    moBaton.Messages.ProcessId = liveCommentSessionRequest.LiveCommentSessions[index].PROCESS_ID.Value;
                    ReturnCode = oDocument.UpdateLiveCommentSession (liveCommentSessionRequest.LiveCommentSessions[index]);
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // The raw message is recorded, and entries after the one that threw are not
                // updated.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // Process details are produced on the exception path as well as the normal one.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Same per-entry flow, with each entry of LiveCommentSessions passed to
        /// CDocument.CloseLiveCommentSession.
        /// </summary>
        public ProcessResponse CloseLiveCommentSession (LiveCommentSessionsRequest liveCommentSessionRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            ProcessResponse processResponse = new ProcessResponse();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = liveCommentSessionRequest.Token;
                // A rejected token means no session is closed and the response carries only the
                // token state and process details.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // Entries are closed in list order; the status of each is written right after its
                // own call.
                for (index = 0; index < liveCommentSessionRequest.LiveCommentSessions.Count; ++index)
                {
                    moBaton.Messages.ProcessId = liveCommentSessionRequest.LiveCommentSessions[index].PROCESS_ID.Value;
                    ReturnCode = oDocument.CloseLiveCommentSession (liveCommentSessionRequest.LiveCommentSessions[index]);
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception leaves later entries unclosed and adds its message to the baton.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // Runs after the exit diagnosis and the scheduled-process call, as in every method
                // of this class.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Same per-entry flow, with each entry passed to CDocument.RemoveLiveCommentSession.
        /// </summary>
        public ProcessResponse RemoveLiveCommentSession (LiveCommentSessionsRequest liveCommentSessionRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            ProcessResponse processResponse = new ProcessResponse();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = liveCommentSessionRequest.Token;
                // On rejection, Error is written and the method returns before any removal is
                // attempted.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // Removals run in list order; an empty list produces no per-entry status.
                for (index = 0; index < liveCommentSessionRequest.LiveCommentSessions.Count; ++index)
                {
                    moBaton.Messages.ProcessId = liveCommentSessionRequest.LiveCommentSessions[index].PROCESS_ID.Value;
                    ReturnCode = oDocument.RemoveLiveCommentSession (liveCommentSessionRequest.LiveCommentSessions[index]);
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // Entries after a throwing one are not removed, and only the raw message is added.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // The details are gathered here on every path, including the early return.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Same per-entry flow, with each entry passed to CDocument.ReviseLiveCommentSession.
        /// </summary>
        public ProcessResponse ReviseLiveCommentSession (LiveCommentSessionsRequest liveCommentSessionRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            ProcessResponse processResponse = new ProcessResponse();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = liveCommentSessionRequest.Token;
                // On rejection no revision is attempted and the baton holds Error.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // Each entry is revised in turn, with ProcessId set before and ProcessStatus after
                // its call.
                for (index = 0; index < liveCommentSessionRequest.LiveCommentSessions.Count; ++index)
                {
                    moBaton.Messages.ProcessId = liveCommentSessionRequest.LiveCommentSessions[index].PROCESS_ID.Value;
                    ReturnCode = oDocument.ReviseLiveCommentSession (liveCommentSessionRequest.LiveCommentSessions[index]);
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop at the current entry and adds its message.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // procDetails is filled by ExitHandler before it is attached to the response.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Fetches detail data for one live comment session request and returns it as a
        /// DataResponse DataList.
        /// </summary>
        public DataResponse GetLiveCommentSessionDetails (GetLiveCommentSession getLiveCommentSessionRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            DataResponse dataResponse = new DataResponse();
            // CDocument is built before the login check here, unlike GetRevisionInfo, but it is
            // only called after login succeeds.
            CDocument cdocument = new CDocument (ref moBaton);
            List<string> stringList = null;
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                dataResponse.Token = getLiveCommentSessionRequest.Token;
                // A rejected token returns before ProcessId is set; the DataList stays as
                // DataResponse constructs it.
                if ((int)c.ManageLogin (dataResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        dataResponse.Token = string.Empty;
                    return dataResponse;
                }
                // Only ProcessId 1 is set for the single request; this method writes no
                // ProcessStatus on success.
                moBaton.Messages.ProcessId = 1;
                dataResponse.DataList = cdocument.GetLiveCommentSessionDetails (getLiveCommentSessionRequest).DataList;
            }
            catch (Exception ex)
            {
                stringList = new List<string> (); stringList.Add (ex.Message);
                // Failures are formatted under the COMMENTINGINFO module rather than DOCUMENT.
                moBaton.Messages.Add (CMsgManager.GetMessage (CEnumerator.Modules.COMMENTINGINFO, 1, stringList, 1));
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                // ExitHandler runs here on every path, and its list becomes the response's
                // ProcessDetails.
                cTools.ExitHandler(null, ref procDetails);
                dataResponse.ProcessDetails = procDetails;
                diag = null;
                cdocument = null;
                c = null;
                procDetails = null;
            }
            return dataResponse;
        }

        /// <summary>
        /// Returns the live comment session list for a DataRequest, using the same single-request
        /// DataResponse flow as GetLiveCommentSessionDetails.
        /// </summary>
        public DataResponse GetLiveCommentSessionList (DataRequest getLiveCommentSessionRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            DataResponse dataResponse = new DataResponse();
            CDocument cdocument = new CDocument (ref moBaton);
            List<string> stringList = null;
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CAccessControl c = new CAccessControl (ref moBaton);
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                dataResponse.Token = getLiveCommentSessionRequest.Token;
                // Rejection returns the response with only the token handling applied plus the
                // details attached by finally.
                if ((int)c.ManageLogin (dataResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        dataResponse.Token = string.Empty;
                    return dataResponse;
                }
                moBaton.Messages.ProcessId = 1;
                // The DataList is copied from the CDocument result; an exception leaves it as
                // constructed.
                dataResponse.DataList = cdocument.GetLiveCommentSessionList (getLiveCommentSessionRequest).DataList;
            }
            catch (Exception ex)
            {
                stringList = new List<string> ();
                stringList.Add (ex.Message);
                // The COMMENTINGINFO module is used for the formatted failure message.
                moBaton.Messages.Add (CMsgManager.GetMessage (CEnumerator.Modules.COMMENTINGINFO, 1, stringList, 1));
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // Process details are gathered after the exit diagnosis and the scheduled-process
                // call.
                cTools.ExitHandler (null, ref procDetails);
                dataResponse.ProcessDetails = procDetails;
                diag = null;
                cdocument = null;
                c = null;
                procDetails = null;
            }
            return dataResponse;
        }

        /// <summary>
        /// Sends each entry of LiveCommentConfig to CDocument.CreateLiveCommentConfiguration and
        /// reports per-entry statuses only.
        /// </summary>
        public ProcessResponse CreateLiveCommentConfiguration (LiveCommentConfigRequests liveCommentConfigRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            ProcessResponse processResponse = new ProcessResponse();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = liveCommentConfigRequest.Token;
                // A rejected token writes Error and returns before any configuration is created.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // Configurations are created in list order, with each entry's ProcessId set before
                // its call.
                for (index = 0; index < liveCommentConfigRequest.LiveCommentConfig.Count; ++index)
                {
                    moBaton.Messages.ProcessId = liveCommentConfigRequest.LiveCommentConfig[index].PROCESS_ID.Value;
                    ReturnCode = oDocument.CreateLiveCommentConfiguration (liveCommentConfigRequest.LiveCommentConfig[index]);
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop; later configurations are not created.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler collects the details on every path before they are attached.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Same per-entry flow, with each LiveCommentConfig entry passed to
        /// CDocument.UpdateLiveCommentConfiguration.
        /// </summary>
        public ProcessResponse UpdateLiveCommentConfiguration (LiveCommentConfigRequests liveCommentConfigRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            ProcessResponse processResponse = new ProcessResponse();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = liveCommentConfigRequest.Token;
                // Rejection returns before any configuration is updated, leaving Error on the
                // baton.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // Each entry is updated in turn, and its return code becomes the current
                // ProcessStatus.
                for (index = 0; index < liveCommentConfigRequest.LiveCommentConfig.Count; ++index)
                {
                    moBaton.Messages.ProcessId = liveCommentConfigRequest.LiveCommentConfig[index].PROCESS_ID.Value;
                    ReturnCode = oDocument.UpdateLiveCommentConfiguration (liveCommentConfigRequest.LiveCommentConfig[index]);
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // Entries after the one that threw are not updated.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // Details are collected and attached on the normal, rejected and exception paths.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Same per-entry flow, with each LiveCommentConfig entry passed to
        /// CDocument.RemoveLiveCommentConfiguration.
        /// </summary>
        public ProcessResponse RemoveLiveCommentConfiguration (LiveCommentConfigRequests liveCommentConfigRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            ProcessResponse processResponse = new ProcessResponse();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = liveCommentConfigRequest.Token;
                // On rejection no configuration is removed and the baton records Error.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // Removals happen in list order; an empty list leaves no per-entry status after
                // login.
                for (index = 0; index < liveCommentConfigRequest.LiveCommentConfig.Count; ++index)
                {
                    moBaton.Messages.ProcessId = liveCommentConfigRequest.LiveCommentConfig[index].PROCESS_ID.Value;
                    ReturnCode = oDocument.RemoveLiveCommentConfiguration (liveCommentConfigRequest.LiveCommentConfig[index]);
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // The raw message is added, and the remaining entries are skipped.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler's list is attached after the exit diagnosis on every path.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Returns configuration details for one live comment session as a DataResponse, reporting
        /// the request under ProcessId 1.
        /// </summary>
        public DataResponse GetLiveCommentSessionConfigDetails (GetLiveCommentSessionConfig getLiveCommentSessionConfig)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            DataResponse dataResponse = new DataResponse();
            CDocument cdocument = new CDocument (ref moBaton);
            List<string> stringList = null;
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                dataResponse.Token = getLiveCommentSessionConfig.Token;
                // A rejected token returns the response without calling CDocument.
                if ((int)c.ManageLogin (dataResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        dataResponse.Token = string.Empty;
                    return dataResponse;
                }
                moBaton.Messages.ProcessId = 1;
                // Only DataList is copied from the CDocument result; no ProcessStatus is written
                // on success.
                dataResponse.DataList = cdocument.GetLiveCommentSessionConfigDetails (getLiveCommentSessionConfig).DataList;
            }
            catch (Exception ex)
            {
                stringList = new List<string> (); stringList.Add (ex.Message);
                // The failure message is built under the COMMENTINGINFO module.
                moBaton.Messages.Add (CMsgManager.GetMessage (CEnumerator.Modules.COMMENTINGINFO, 1, stringList, 1));
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // Details are produced here whether the fetch succeeded, threw or was skipped.
                cTools.ExitHandler (null, ref procDetails);
                dataResponse.ProcessDetails = procDetails;
                diag = null;
                cdocument = null;
                c = null;
                procDetails = null;
            }
            return dataResponse;
        }

        /// <summary>
        /// Returns the list of live comment session configurations for the request, using the same
        /// single-request DataResponse flow.
        /// </summary>
        public DataResponse GetLiveCommentSessionConfigList (GetLiveCommentSessionConfig getLiveCommentSessionConfig)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            DataResponse dataResponse = new DataResponse();
            CDocument cdocument = new CDocument (ref moBaton);
            List<string> stringList = null;
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CAccessControl c = new CAccessControl (ref moBaton);
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                dataResponse.Token = getLiveCommentSessionConfig.Token;
                // Rejection skips the CDocument call and returns the response with the details
                // attached by finally.
                if ((int)c.ManageLogin (dataResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        dataResponse.Token = string.Empty;
                    return dataResponse;
                }
                moBaton.Messages.ProcessId = 1;
                // The DataList comes straight from CDocument.GetLiveCommentSessionConfigList.
                dataResponse.DataList = cdocument.GetLiveCommentSessionConfigList (getLiveCommentSessionConfig).DataList;
            }
            catch (Exception ex)
            {
                stringList = new List<string> ();
                stringList.Add (ex.Message);
                // Failures are formatted under COMMENTINGINFO and added to the baton.
                moBaton.Messages.Add (CMsgManager.GetMessage (CEnumerator.Modules.COMMENTINGINFO, 1, stringList, 1));
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler runs after ManageScheduledProcess(false) on every path.
                cTools.ExitHandler (null, ref procDetails);
                dataResponse.ProcessDetails = procDetails;
                diag = null;
                cdocument = null;
                c = null;
                procDetails = null;
            }
            return dataResponse;
        }

        /// <summary>
        /// Returns the live comment viewer types for a DataRequest as a DataResponse DataList.
        /// </summary>
        public DataResponse GetLiveCommentViewerType (DataRequest oDataRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            DataResponse dataResponse = new DataResponse();
            CDocument cdocument = new CDocument (ref moBaton);
            List<string> stringList = null;
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CAccessControl c = new CAccessControl (ref moBaton);
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                dataResponse.Token = oDataRequest.Token;
                // A rejected token returns before ProcessId is set or CDocument is called.
                if ((int)c.ManageLogin (dataResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        dataResponse.Token = string.Empty;
                    return dataResponse;
                }
                moBaton.Messages.ProcessId = 1;
                // Only DataList is taken from the CDocument result.
                dataResponse.DataList = cdocument.GetLiveCommentViewerType (oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                stringList = new List<string> ();
                stringList.Add (ex.Message);
                // The COMMENTINGINFO module is used for the failure message.
                moBaton.Messages.Add (CMsgManager.GetMessage (CEnumerator.Modules.COMMENTINGINFO, 1, stringList, 1));
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // Details are gathered and attached on every path.
                cTools.ExitHandler (null, ref procDetails);
                dataResponse.ProcessDetails = procDetails;
                diag = null;
                cdocument = null;
                c = null;
                procDetails = null;
            }
            return dataResponse;
        }

        /// <summary>
        /// Runs a single pre-validation of a live comment session request through CDocument and
        /// reports its return code; no ObjectInfo is produced.
        /// </summary>
        public ProcessResponse PreValidateLiveCommentSession (DataRequest oDataRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            ProcessResponse processResponse = new ProcessResponse();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = oDataRequest.Token;
                // On rejection the baton records Error and pre-validation is not attempted.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // There is no item list here, so the request is always reported under ProcessId 1.
                moBaton.Messages.ProcessId = 1;
                // The validation result reaches the caller only as this ProcessStatus, through the
                // details built in finally.
                ReturnCode = oDocument.PreValidateLiveCommentSession (oDataRequest);
                moBaton.Messages.ProcessStatus = (int)ReturnCode;
            }
            catch (Exception ex)
            {
                // An exception leaves ProcessStatus at whatever was last written and adds the raw
                // message.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler collects the details after the exit diagnosis.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Passes each entry of LiveCommentSessions to CDocument.ManageLiveCommentSessionActvites
        /// and reports per-entry statuses.
        /// </summary>
        public ProcessResponse ManageLiveCommentSessionActvites (LiveCommentSessionsRequest liveCommentSessionRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            ProcessResponse processResponse = new ProcessResponse();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = liveCommentSessionRequest.Token;
                // A rejected token writes Error and returns before any activity is handled.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // Entries are handled in list order, with each entry's ProcessId set before its
                // call.
                for (index = 0; index < liveCommentSessionRequest.LiveCommentSessions.Count; ++index)
                {
                    moBaton.Messages.ProcessId = liveCommentSessionRequest.LiveCommentSessions[index].PROCESS_ID.Value;
                    ReturnCode = oDocument.ManageLiveCommentSessionActvites (liveCommentSessionRequest.LiveCommentSessions[index]);
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop at the current entry.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // The details are attached on every path after ExitHandler fills them.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Sends one live commenting notification request to CDocument and reports its return code
        /// under ProcessId 1.
        /// </summary>
        public ProcessResponse LiveCommentingNotification (LiveCommentingNotificationRequest oLiveCommentingNotification)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            ProcessResponse processResponse = new ProcessResponse ();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = oLiveCommentingNotification.Token;
                // On rejection no notification is sent and the baton records Error.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                moBaton.Messages.ProcessId = 1;
                // The whole request object is passed at once; there is no per-item loop.
                ReturnCode = oDocument.LiveCommentingNotification (oLiveCommentingNotification);
                moBaton.Messages.ProcessStatus = (int)ReturnCode;
            }
            catch (Exception ex)
            {
                // The raw exception message is added to the baton.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler runs here on every path.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Renames each entry of FileRenameList through CDocument.RenameFile and reports per-entry
        /// statuses only.
        /// </summary>
        public ProcessResponse RenameFile (FileRenameRequest fileRenameRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            ProcessResponse processResponse = new ProcessResponse();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = fileRenameRequest.Token;
                // Rejection returns before any file is renamed, leaving Error on the baton.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // Renames run in list order; an entry that throws stops the rest.
                for (index = 0; index < fileRenameRequest.FileRenameList.Count; ++index)
                {
                    moBaton.Messages.ProcessId = fileRenameRequest.FileRenameList[index].PROCESS_ID.Value;
                    ReturnCode = oDocument.RenameFile (fileRenameRequest.FileRenameList[index]);
                    // The status is written after each rename, so it always belongs to the
                    // ProcessId set just before.
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
            }
            catch (Exception ex)
            {
                // Only the raw message is recorded, and entries after the failing one are not
                // renamed.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // Details are gathered by ExitHandler before they are attached.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Copies each document listed in copyFile by building a one-row INPUT_MAIN table per entry
        /// and passing the dataset to CDocument.CopyDocument. For each entry that returns Success
        /// or Warning, it returns the FILE_URL found in that table.
        /// </summary>
        public ProcessResponse CopyDocument (CopyRequest copyRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            string Error = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            ProcessResponse processResponse = new ProcessResponse();
            DataSet inputSchema = new DataSet ();
            DataRow row = null;
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = copyRequest.Token;
                // A rejected token writes Error and returns before any schema is built.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                for (index = 0; index < copyRequest.copyFile.Count; ++index)
                {
                    // A fresh schema is fetched for every entry so INPUT_MAIN holds only this
                    // entry's row, which keeps Rows[0] pointing at it.
                    inputSchema = new DataSet ();
                    inputSchema = oDocument.GetSchemaCopyDocument();
                    // The row comes from the schema's own INPUT_MAIN table, so PROCESS_ID and
                    // FILE_ID must exist as columns there.
                    row = inputSchema.Tables["INPUT_MAIN"].NewRow();
                    row["PROCESS_ID"] = copyRequest.copyFile[index].PROCESS_ID.Value;
                    row["FILE_ID"] = copyRequest.copyFile[index].FILE_ID;
                    inputSchema.Tables["INPUT_MAIN"].Rows.Add(row);
                    moBaton.Messages.ProcessId = copyRequest.copyFile[index].PROCESS_ID.Value;
                    // Passed by reference, so CopyDocument may replace inputSchema; the FILE_URL
                    // read below comes from whatever dataset the variable holds after the call.
                    ReturnCode = oDocument.CopyDocument(ref inputSchema);
                    // Unlike the other ObjectInfo methods here, the status is written before the
                    // ObjectInfo decision.
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    // Only Success and Warning produce an ObjectInfo, which needs an INPUT_MAIN
                    // table with a first row and a FILE_URL column after the call.
                    if (ReturnCode == CEnumerator.ReturnCode.Success || ReturnCode == CEnumerator.ReturnCode.Warning)
                    {
                        if (processResponse.ObjectInfo == null)
                            processResponse.ObjectInfo = new List<ObjectInfo> ();
                        // ProcessId is the item's own PROCESS_ID, so each copy is matched to its item.
                        processResponse.ObjectInfo.Add (new ObjectInfo ()
                        {
                            Info = inputSchema.Tables["INPUT_MAIN"].Rows[0]["FILE_URL"].ToString(),
                            ProcessId = copyRequest.copyFile[index].PROCESS_ID.Value
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception, including a missing table or column, ends the loop and adds the
                // raw message.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler fills procDetails on every path before it is attached.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Returns template file data for a DataRequest as a DataResponse, reporting the request
        /// under ProcessId 1.
        /// </summary>
        public DataResponse GetTemplateFile(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            bool tokenExpired = false;
            CDiagnostics diag = new CDiagnostics(ref moBaton);
            DataResponse dataResponse = new DataResponse();
            CDocument cdocument = new CDocument(ref moBaton);
            List<string> stringList = null;
            List<ProcessDetail> procDetails = new List<ProcessDetail>();
            CAccessControl c = new CAccessControl(ref moBaton);
            try
            {
                diag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                dataResponse.Token = oDataRequest.Token;
                // This call uses the longer ManageLogin overload with the extra arguments shown; a
                // -1 result still ends the request before CDocument is called.
                if ((int)c.ManageLogin(dataResponse.Token, ref tokenExpired, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, true) == -1)
                {
                    if (tokenExpired)
                        dataResponse.Token = string.Empty;
                    return dataResponse;
                }
                moBaton.Messages.ProcessId = 1;
                // Only DataList is copied from the CDocument result.
                dataResponse.DataList = cdocument.GetTemplateFile(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                stringList = new List<string>(); stringList.Add(ex.Message);
                // Failures are formatted under the VIEWINIT module.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.VIEWINIT, 1, stringList, 1));
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                // Details are collected after the exit diagnosis on every path.
                cTools.ExitHandler(null, ref procDetails);
                dataResponse.ProcessDetails = procDetails;
                diag = null;
                cdocument = null;
                c = null;
                procDetails = null;
            }
            return dataResponse;
        }

        /// <summary>
        /// Merges the files described by one mergeFiles entry through CDocument and, on Success or
        /// Warning, returns the path CDocument wrote into folderPath as Info.
        /// </summary>
        public ProcessResponse MergeFiles (MergeFileRequest oMergeFileRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            ProcessResponse processResponse = new ProcessResponse();
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            string BASE64String = string.Empty;
            List<string> stringList = new List<string> ();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = oMergeFileRequest.Token;
                // On rejection no merge is attempted and the baton holds Error.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // There is a single merge item, so its PROCESS_ID is set once; .Value needs it to
                // be present.
                moBaton.Messages.ProcessId = oMergeFileRequest.mergeFiles.PROCESS_ID.Value;
                // folderPath starts empty and is passed by reference, so the Info returned is
                // whatever MergeFiles leaves in it.
                ReturnCode = oDocument.MergeFiles(oMergeFileRequest.mergeFiles, ref folderPath);
                if (ReturnCode == CEnumerator.ReturnCode.Success || ReturnCode == CEnumerator.ReturnCode.Warning)
                {
                    if (processResponse.ObjectInfo == null)
                        processResponse.ObjectInfo = new List<ObjectInfo> ();
                    // ObjectId is fixed at -1 because the merge yields a path, not an object id.
                    processResponse.ObjectInfo.Add (new ObjectInfo ()
                    {
                        ObjectId = -1,
                        ProcessId = oMergeFileRequest.mergeFiles.PROCESS_ID.Value,
                        Info = folderPath
                    });
                }
                // Written after the ObjectInfo decision so the baton ends with the merge's own
                // code.
                moBaton.Messages.ProcessStatus = (int)ReturnCode;
            }
            catch (Exception ex)
            {
                // An exception leaves ObjectInfo null and adds the raw message.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler's list becomes the response's ProcessDetails on every path.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                c = null;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Uploads each entry of bulkFileUpload through CDocument and, when a positive
        /// BULK_OPERATION_ID is supplied, records progress through CUtility.UpdateBulkOperation
        /// before and after each entry and once more with an overall status.
        /// </summary>
        public ProcessResponse BulkFileUpload (BulkFileUploadRequest bulkFileUploadRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string Error = string.Empty;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            CAccessControl objCAccessControl = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            ProcessResponse processResponse = new ProcessResponse();
            // Stays -1 when the request has no BULK_OPERATION_ID; since only values above 0 enable
            // the progress updates, 0 or a negative id also disables them.
            int BulkOperationID = -1;
            DataSet inputSchema = null;
            DataRow row = null;
            CUtility oUtility = null;
            int status = -1;
            int count = 0;
            try
            {
                diag.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = bulkFileUploadRequest.Token;
                // A rejected token writes Error and returns before any upload or progress update.
                if ((int)objCAccessControl.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                oUtility = new CUtility (ref moBaton);
                if (bulkFileUploadRequest.BULK_OPERATION_ID.HasValue)
                    BulkOperationID = bulkFileUploadRequest.BULK_OPERATION_ID.Value;
                // Entries are uploaded in list order. After a normal finish, index equals the
                // entry count, which the overall status below relies on.
                for (index = 0; index < bulkFileUploadRequest.bulkFileUpload.Count; ++index)
                {
                    moBaton.Messages.ProcessId = bulkFileUploadRequest.bulkFileUpload[index].PROCESS_ID.Value;
                    // Sent before every entry with the same TOTAL_COUNT. Example: three entries
                    // send three TOTAL_COUNT updates of 3.
                    if (BulkOperationID > 0)
                    {
                        inputSchema = new DataSet ();
                        // Each update uses a fresh schema with one INPUT_MAIN row, so only the
                        // fields set on that row are supplied to UpdateBulkOperation.
                        inputSchema = oUtility.GetSchemaBulkOperation();
                        row = inputSchema.Tables["INPUT_MAIN"].NewRow();
                        // The row's PROCESS_ID is always 1, independent of the entry's own
                        // PROCESS_ID.
                        row["PROCESS_ID"] = 1;
                        row["BULK_OPERATION_ID"] = BulkOperationID;
                        row["TOTAL_COUNT"] = bulkFileUploadRequest.bulkFileUpload.Count;
                        inputSchema.Tables["INPUT_MAIN"].Rows.Add(row);
                        oUtility.UpdateBulkOperation(inputSchema);
                    }
                    // The upload's code becomes the baton's status for the ProcessId set just
                    // above.
                    ReturnCode = oDocument.BulkFileUpload(bulkFileUploadRequest.bulkFileUpload[index]);
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    // Sent whatever the upload returned, so PROCESS_COUNT counts entries
                    // attempted, not entries that succeeded.
                    if (BulkOperationID > 0)
                    {
                        inputSchema = new DataSet ();
                        inputSchema = oUtility.GetSchemaBulkOperation();
                        row = inputSchema.Tables["INPUT_MAIN"].NewRow();
                        row["PROCESS_ID"] = 1;
                        row["BULK_OPERATION_ID"] = BulkOperationID;
                        // One-based progress: after the first entry 1 is sent, after the third
                        // entry 3.
                        row["PROCESS_COUNT"] = index + 1;
                        inputSchema.Tables["INPUT_MAIN"].Rows.Add(row);
                        oUtility.UpdateBulkOperation(inputSchema);
                    }
                }
                // Counts ResponseProcessStatus entries whose Value equals Error.
                count = moBaton.Messages.ResponseProcessStatus.Where(x => x.Value == (int)CEnumerator.ReturnCode.Error).Count();
                // Compares the error count with index, the number of entries processed. Example: 4
                // entries with 1 error gives -3; 4 errors gives Error; no errors gives 1.
                if (count > 0)
                    status = count == index ? (int)CEnumerator.ReturnCode.Error : -3;
                else
                    status = 1;
                // Sent once after the loop. An exception inside the loop skips it, so the bulk
                // record then ends with whatever PROCESS_COUNT was last sent.
                if (BulkOperationID > 0)
                {
                    inputSchema = new DataSet ();
                    inputSchema = oUtility.GetSchemaBulkOperation();
                    row = inputSchema.Tables["INPUT_MAIN"].NewRow();
                    row["PROCESS_ID"] = 1;
                    row["BULK_OPERATION_ID"] = BulkOperationID;
                    row["PROCESS_STATUS"] = status;
                    inputSchema.Tables["INPUT_MAIN"].Rows.Add(row);
                    oUtility.UpdateBulkOperation(inputSchema);
                }
            }
            catch (Exception ex)
            {
                // The raw message is added; later entries and the final status update are skipped.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler fills procDetails on every path before it is attached.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Registers each entry of bulkFileRegister through CDocument, with the same optional
        /// bulk-progress updates as BulkFileUpload when a positive BULK_OPERATION_ID is supplied.
        /// </summary>
        public ProcessResponse BulkFileRegister (BulkFileRegisterRequest bulkFileRegisterRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string Error = string.Empty;
            string folderPath = string.Empty;
            string filePath1 = string.Empty;
            CAccessControl objCAccessControl = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            List<string> stringList = new List<string> ();
            int index = 0;
            ProcessResponse processResponse = new ProcessResponse();
            // Remains -1 without a BULK_OPERATION_ID, and values of 0 or below also skip every
            // progress update.
            int BulkOperationID = -1;
            DataSet inputSchema = null;
            DataRow row = null;
            CUtility oUtility = null;
            int status = -1;
            int count = 0;
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = bulkFileRegisterRequest.Token;
                // On rejection no entry is registered and no progress is recorded.
                if ((int)objCAccessControl.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                oUtility = new CUtility (ref moBaton);
                if (bulkFileRegisterRequest.BULK_OPERATION_ID.HasValue)
                    BulkOperationID = bulkFileRegisterRequest.BULK_OPERATION_ID.Value;
                // After a normal finish, index equals the number of entries, which the overall
                // status calculation uses.
                for (index = 0; index < bulkFileRegisterRequest.bulkFileRegister.Count; ++index)
                {
                    moBaton.Messages.ProcessId = bulkFileRegisterRequest.bulkFileRegister[index].PROCESS_ID.Value;
                    // TOTAL_COUNT is re-sent before every entry with the same value.
                    if (BulkOperationID > 0)
                    {
                        inputSchema = new DataSet ();
                        inputSchema = oUtility.GetSchemaBulkOperation();
                        row = inputSchema.Tables["INPUT_MAIN"].NewRow();
                        row["PROCESS_ID"] = 1;
                        row["BULK_OPERATION_ID"] = BulkOperationID;
                        row["TOTAL_COUNT"] = bulkFileRegisterRequest.bulkFileRegister.Count;
                        inputSchema.Tables["INPUT_MAIN"].Rows.Add(row);
                        oUtility.UpdateBulkOperation(inputSchema);
                    }
                    // Each registration's code becomes the baton's current status for that entry's
                    // ProcessId.
                    ReturnCode = oDocument.BulkFileRegister(bulkFileRegisterRequest.bulkFileRegister[index]);
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    // Sent regardless of the return code, so the count tracks entries attempted.
                    if (BulkOperationID > 0)
                    {
                        inputSchema = new DataSet ();
                        inputSchema = oUtility.GetSchemaBulkOperation();
                        row = inputSchema.Tables["INPUT_MAIN"].NewRow();
                        row["PROCESS_ID"] = 1;
                        row["BULK_OPERATION_ID"] = BulkOperationID;
                        // One-based count: the second entry sends PROCESS_COUNT 2.
                        row["PROCESS_COUNT"] = index + 1;
                        inputSchema.Tables["INPUT_MAIN"].Rows.Add(row);
                        oUtility.UpdateBulkOperation(inputSchema);
                    }
                }
                // Counts the ResponseProcessStatus entries whose Value equals Error.
                count = moBaton.Messages.ResponseProcessStatus.Where(x => x.Value == (int)CEnumerator.ReturnCode.Error).Count();
                // All entries failing gives Error, some failing gives -3, and none failing gives
                // 1. Example: 5 entries with 2 errors gives -3.
                if (count > 0)
                    status = count == index ? (int)CEnumerator.ReturnCode.Error : -3;
                else
                    status = 1;
                // The overall status is sent once, only after the loop completes without an
                // exception.
                if (BulkOperationID > 0)
                {
                    inputSchema = new DataSet ();
                    inputSchema = oUtility.GetSchemaBulkOperation();
                    row = inputSchema.Tables["INPUT_MAIN"].NewRow();
                    row["PROCESS_ID"] = 1;
                    row["BULK_OPERATION_ID"] = BulkOperationID;
                    row["PROCESS_STATUS"] = status;
                    inputSchema.Tables["INPUT_MAIN"].Rows.Add(row);
                    oUtility.UpdateBulkOperation(inputSchema);
                }
            }
            catch (Exception ex)
            {
                // An exception skips the remaining entries and the final status update.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler runs on every path, and its list is attached afterwards.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Passes each entry of fileNameTemplateRequest to CDocument.ManageFileNameTemplate and
        /// returns one ObjectInfo per entry, whatever its return code.
        /// </summary>
        public ProcessResponse ManageFileNameTemplate(FileNameTemplateRequest oFileNameTemplate)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            ProcessResponse processResponse = new ProcessResponse();
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            string BASE64String = string.Empty;
            List<string> stringList = new List<string> ();
            int index = 0;
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = oFileNameTemplate.Token;
                // A rejected token writes Error and returns before any template is handled.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                // Entries run in list order; an exception stops the loop with ObjectInfo holding
                // only the entries before it.
                for (index = 0; index < oFileNameTemplate.fileNameTemplateRequest.Count; ++index)
                {
                    moBaton.Messages.ProcessId = oFileNameTemplate.fileNameTemplateRequest[index].PROCESS_ID.Value;
                    ReturnCode = oDocument.ManageFileNameTemplate(oFileNameTemplate.fileNameTemplateRequest[index]);
                    // An ObjectInfo is added for every processed entry, so with items present
                    // ObjectInfo is never left null after the loop.
                    if (processResponse.ObjectInfo == null)
                        processResponse.ObjectInfo = new List<ObjectInfo> ();
                    ObjectInfo objectInfo = new ObjectInfo();
                    int objectId;
                    // The template id is read from the entry after the CDocument call; when it is
                    // absent, ObjectId is -1. Example: an entry with FILE_NAME_TEMPLATE_ID 12
                    // gives ObjectId 12, and one without gives -1.
                    if (!oFileNameTemplate.fileNameTemplateRequest[index].fileTemplateHeader.FILE_NAME_TEMPLATE_ID.HasValue)
                    {
                        objectId = -1;
                    }
                    else
                    {
                        objectId = oFileNameTemplate.fileNameTemplateRequest[index].fileTemplateHeader.FILE_NAME_TEMPLATE_ID.Value;
                    }
                    objectInfo.ObjectId = objectId;
                    // Convert.ToInt32 gives 0 when PROCESS_ID is null, even though .Value above
                    // needs it to be present.
                    objectInfo.ProcessId = Convert.ToInt32(oFileNameTemplate.fileNameTemplateRequest[index].PROCESS_ID);
                    processResponse.ObjectInfo.Add(objectInfo);
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                }
                // Rewrites the last entry's code after the loop; with an empty list this is the
                // initial Error.
                moBaton.Messages.ProcessStatus = (int)ReturnCode;
            }
            catch (Exception ex)
            {
                // The raw message is added to the baton.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // Details are gathered by ExitHandler before they are attached.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                c = null;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Returns file name template details for a DataRequest as a DataResponse under ProcessId
        /// 1.
        /// </summary>
        public DataResponse GetFilenameTemplateDetails (DataRequest oDataRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            DataResponse dataResponse = new DataResponse();
            CDocument cdocument = new CDocument (ref moBaton);
            List<string> stringList = null;
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CAccessControl c = new CAccessControl (ref moBaton);
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                dataResponse.Token = oDataRequest.Token;
                // Uses the same longer ManageLogin overload as GetTemplateFile; -1 ends the
                // request early.
                if ((int)c.ManageLogin (dataResponse.Token, ref tokenExpired, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, true) == -1)
                {
                    if (tokenExpired)
                        dataResponse.Token = string.Empty;
                    return dataResponse;
                }
                moBaton.Messages.ProcessId = 1;
                // Only DataList is copied from the CDocument result.
                dataResponse.DataList = cdocument.GetFilenameTemplateDetails (oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                stringList = new List<string> (); stringList.Add (ex.Message);
                // Failures are formatted under the VIEWINIT module.
                moBaton.Messages.Add (CMsgManager.GetMessage (CEnumerator.Modules.VIEWINIT, 1, stringList, 1));
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler runs after the scheduled-process call on every path.
                cTools.ExitHandler (null, ref procDetails);
                dataResponse.ProcessDetails = procDetails;
                diag = null;
                cdocument = null;
                c = null;
                procDetails = null;
            }
            return dataResponse;
        }

        /// <summary>
        /// Returns generated file name data for a DataRequest as a DataResponse under ProcessId 1.
        /// </summary>
        public DataResponse GenerateFileName (DataRequest oDataRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            DataResponse dataResponse = new DataResponse();
            CDocument cdocument = new CDocument (ref moBaton);
            List<string> stringList = null;
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CAccessControl c = new CAccessControl (ref moBaton);
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                dataResponse.Token = oDataRequest.Token;
                // Shares the longer ManageLogin overload; a -1 result returns before CDocument is
                // called.
                if ((int)c.ManageLogin (dataResponse.Token, ref tokenExpired, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, true) == -1)
                {
                    if (tokenExpired)
                        dataResponse.Token = string.Empty;
                    return dataResponse;
                }
                moBaton.Messages.ProcessId = 1;
                // DataList comes from CDocument.GenerateFileName; an exception leaves it as
                // constructed.
                dataResponse.DataList = cdocument.GenerateFileName (oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                stringList = new List<string> (); stringList.Add (ex.Message);
                // The VIEWINIT module is used for the formatted failure message.
                moBaton.Messages.Add (CMsgManager.GetMessage (CEnumerator.Modules.VIEWINIT, 1, stringList, 1));
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // Details are collected and attached on every path.
                cTools.ExitHandler (null, ref procDetails);
                dataResponse.ProcessDetails = procDetails;
                diag = null;
                cdocument = null;
                c = null;
                procDetails = null;
            }
            return dataResponse;
        }

        /// <summary>
        /// Creates one temporary file through CDocument and returns the text CDocument wrote into
        /// info, but only when the result is Success.
        /// </summary>
        public ProcessResponse CreateTempFile (CreateTempFileRequest oCreateTempFileRequest)
        {
            moBaton = new CBaton ();
            bool tokenExpired = false;
            string folderPath = string.Empty;
            CAccessControl c = new CAccessControl (ref moBaton);
            ProcessResponse processResponse = new ProcessResponse();
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            CDocument oDocument = new CDocument (ref moBaton);
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            CEnumerator.ReturnCode ReturnCode = CEnumerator.ReturnCode.Error;
            string info = string.Empty;
            List<string> stringList = new List<string> ();
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                processResponse.Token = oCreateTempFileRequest.Token;
                // On rejection no file is created and the baton holds Error.
                if ((int)c.ManageLogin (processResponse.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        processResponse.Token = string.Empty;
                    moBaton.Messages.ProcessStatus = (int)ReturnCode;
                    return processResponse;
                }
                CTools cTools = new CTools (ref moBaton);
                moBaton.Messages.ProcessId = oCreateTempFileRequest.createTempFile.PROCESS_ID.Value;
                // info starts empty and is passed by reference, so Info carries whatever
                // CreateTempFile leaves in it.
                ReturnCode = oDocument.CreateTempFile(oCreateTempFileRequest.createTempFile, ref info);
                // Only Success adds an ObjectInfo here; a Warning, which other methods accept,
                // returns none.
                if (ReturnCode == CEnumerator.ReturnCode.Success)
                {
                    if (processResponse.ObjectInfo == null)
                        processResponse.ObjectInfo = new List<ObjectInfo> ();
                    processResponse.ObjectInfo.Add (new ObjectInfo ()
                    {
                        ObjectId = -1,
                        ProcessId = oCreateTempFileRequest.createTempFile.PROCESS_ID.Value,
                        Info = info
                    });
                }
                // Written after the ObjectInfo decision, so the baton ends with this call's code.
                moBaton.Messages.ProcessStatus = (int)ReturnCode;
            }
            catch (Exception ex)
            {
                // An exception leaves ObjectInfo null and adds the raw message.
                moBaton.Messages.Add (ex.Message);
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler fills procDetails on every path before it is attached.
                cTools.ExitHandler (null, ref procDetails);
                processResponse.ProcessDetails = procDetails;
                c = null;
                diag = null;
                oDocument = null;
                procDetails = null;
            }
            return processResponse;
        }

        /// <summary>
        /// Runs GetRevisionInfo for each RevisionInfo item and merges every returned table into one
        /// DataList keyed by table name, tagging the first row of each table with a PROCESS_ID
        /// field so rows can be matched to their item.
        /// </summary>
        public DataResponse GetRevisionInfoBulk (RevisionInfoBulkRequest oRevisionInfoBulkRequest)
        {
            moBaton = new CBaton ();
            CAccessControl objCAccessControl = new CAccessControl (ref moBaton);
            CDiagnostics diag = new CDiagnostics (ref moBaton);
            // DataList starts as an empty dictionary, so even a rejected token returns an empty
            // DataList rather than the value DataResponse would construct.
            DataResponse dataResponse1 = new DataResponse() { DataList = new Dictionary<string, List<List<BaseDataType>>> () };
            DataResponse dataResponse2 = new DataResponse();
            CDocument cdocument = null;
            List<string> stringList = null;
            List<ProcessDetail> procDetails = new List<ProcessDetail> ();
            string Error = string.Empty;
            bool tokenExpired = false;
            DataSet dataSet = new DataSet ();
            int index1 = 0;
            CEnumerator.ReturnCode returnCode = CEnumerator.ReturnCode.Error;
            int num = 0;
            List<BaseDataType> objBaseDataList = new List<BaseDataType> ();
            BaseDataType baseDataType = new BaseDataType ();
            int processId = 1;
            RevisionInfoRequest oDataRequest;
            try
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Entry);
                dataResponse1.Token = oRevisionInfoBulkRequest.Token;
                // A rejected token returns dataResponse1 with its empty DataList and the details
                // attached by finally.
                if ((int)objCAccessControl.ManageLogin (dataResponse1.Token, ref tokenExpired) == -1)
                {
                    if (tokenExpired)
                        dataResponse1.Token = string.Empty;
                    return dataResponse1;
                }
                cdocument = new CDocument (ref moBaton);
                CUtility cut = new CUtility (ref moBaton);
                // One request object is reused for every item; each iteration overwrites all seven
                // fields it sets before calling GetRevisionInfo.
                oDataRequest = new RevisionInfoRequest();
                for (index1 = 0; index1 < oRevisionInfoBulkRequest.RevisionInfo.Count; ++index1)
                {
                    // num and returnCode are reset per item so one item's tables or success do not
                    // carry over to the next.
                    num = 0;
                    returnCode = CEnumerator.ReturnCode.Error;
                    // A missing PROCESS_ID falls back to the item's 1-based position: the second
                    // item (index 1) without one becomes 2.
                    processId = oRevisionInfoBulkRequest.RevisionInfo[index1].PROCESS_ID ?? index1 + 1;
                    moBaton.Messages.ProcessId = processId;
                    // A new field object per item keeps earlier items' tags from changing; within
                    // one item, the same object is appended to each table's first row.
                    baseDataType = new BaseDataType ();
                    baseDataType.FieldName = "PROCESS_ID";
                    baseDataType.ValueType = 0;
                    baseDataType.Value = processId;
                    oDataRequest.OBJECT_ID = oRevisionInfoBulkRequest.RevisionInfo[index1].OBJECT_ID;
                    oDataRequest.OBJECT_TYPE_ID = oRevisionInfoBulkRequest.RevisionInfo[index1].OBJECT_TYPE_ID;
                    oDataRequest.ORDER_ID = oRevisionInfoBulkRequest.RevisionInfo[index1].ORDER_ID;
                    oDataRequest.DOC_PROPERTY_ID = oRevisionInfoBulkRequest.RevisionInfo[index1].DOC_PROPERTY_ID;
                    oDataRequest.DOC_PROPERTY_TYPE = oRevisionInfoBulkRequest.RevisionInfo[index1].DOC_PROPERTY_TYPE;
                    oDataRequest.CONSIDER_CURRENT_DOC_ORDER = oRevisionInfoBulkRequest.RevisionInfo[index1].CONSIDER_CURRENT_DOC_ORDER;
                    oDataRequest.CONSIDER_CURRENT_DOC_PROPERTY = oRevisionInfoBulkRequest.RevisionInfo[index1].CONSIDER_CURRENT_DOC_PROPERTY;

                    // The previous item's DataList is replaced here, so dataResponse2 only ever
                    // holds the current item's tables.
                    dataResponse2.DataList = cdocument.GetRevisionInfo (oDataRequest).DataList;
                    // num stays 0 when GetRevisionInfo returns null or no tables, so the item
                    // keeps Error.
                    if (dataResponse2.DataList != null && dataResponse2.DataList.Count > 0)
                        num = dataResponse2.DataList.Count;
                    if (num > 0)
                    {
                        // Tables are visited in the dictionary's key order, ElementAt(index2)
                        // picking the key at each position.
                        for (int index2 = 0; index2 < num; ++index2)
                        {
                            // Empty tables are skipped entirely: they get no tag, are not merged
                            // and do not turn the item into Success.
                            if (dataResponse2.DataList[dataResponse2.DataList.Keys.ElementAt(index2)].Count > 0)
                            {
                                // Only row 0 receives the PROCESS_ID field, so later rows of the
                                // same table carry no tag.
                                dataResponse2.DataList[dataResponse2.DataList.Keys.ElementAt(index2)][0].Add(baseDataType);
                                // An existing key means an earlier item returned a table of the
                                // same name. Example: item 1 returns "A" with rows r1 and r2, item
                                // 2 returns "A" with r3, and the merged "A" becomes r1, r2, r3.
                                if (dataResponse1 != null && dataResponse1.DataList != null && dataResponse1.DataList.ContainsKey(dataResponse2.DataList.Keys.ElementAt(index2).ToString()))
                                {
                                    dataResponse1.DataList[dataResponse2.DataList.Keys.ElementAt(index2)].AddRange(dataResponse2.DataList[dataResponse2.DataList.Keys.ElementAt(index2)]);
                                    returnCode = CEnumerator.ReturnCode.Success;
                                }
                                else
                                {
                                    // The first time a table name appears, the returned row list
                                    // itself is stored under that key, and later items append to
                                    // it.
                                    dataResponse1.DataList.Add(dataResponse2.DataList.Keys.ElementAt(index2).ToString(), dataResponse2.DataList[dataResponse2.DataList.Keys.ElementAt(index2)]);
                                    returnCode = CEnumerator.ReturnCode.Success;
                                }
                            }
                        }
                    }
                    // Success when at least one non-empty table came back for the item, otherwise
                    // the Error set at the top of the iteration.
                    moBaton.Messages.ProcessStatus = (int)returnCode;
                }
            }
            catch (Exception ex)
            {
                stringList = new List<string> (); stringList.Add (ex.Message);
                // Failures are formatted under the DOCUMENT module; items after the one that threw
                // are not queried.
                moBaton.Messages.Add (CMsgManager.GetMessage (CEnumerator.Modules.DOCUMENT, 1, stringList, 1));
            }
            finally
            {
                diag.WrenchDiagnosis (CEnumerator.DiagnosisTrigger.Exit);
                CTools cTools = new CTools (ref moBaton);
                new CUtility (ref moBaton).ManageScheduledProcess (false);
                // ExitHandler runs on every path, and its list is attached to the merged response.
                cTools.ExitHandler (null, ref procDetails);
                dataResponse1.ProcessDetails = procDetails;
                diag = null;
                objCAccessControl = null;
                procDetails = null;
            }
            return dataResponse1;
        }
    }
}
