/*
 * Runs one exchange operation per public method on behalf of a caller token and returns the
 * outcome as a ProcessResponse or DataResponse. Each method creates a new CBaton in moBaton,
 * builds CDiagnostics, CAccessControl and CWrenchXchange around it by ref, starts diagnostics and
 * checks the token with ManageLogin. Only after a successful login does it pass the request on to
 * the CWrenchXchange method of the same name. Every exit path, including the early return after a
 * failed login and a caught exception, ends in the same finally block. That block stops
 * diagnostics, calls ManageScheduledProcess(false) and attaches the list filled by
 * CTools.ExitHandler as the response's ProcessDetails. Exceptions raised inside the try blocks are
 * stored as baton messages, so callers get the response object back instead of the exception.
 */
using System;
using System.Collections.Generic;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_BizLogic;
using Wrench_DataContract.WrenchXchange;

namespace Wrench_Gateway
{
    /// <summary>
    ///  Handles Wrench's integration request
    /// </summary>
    public class WrenchXchange
    {
        /// <summary>
        /// Per-call context that the helpers of one call share. Each public method assigns a new
        /// CBaton here before it constructs its helpers, so those helpers start from a fresh baton
        /// rather than the previous call's. The finally blocks read this field again after the
        /// business work, so it has to stay assigned for the whole call.
        /// </summary>
        CBaton moBaton;

        /// <summary>
        /// Constructor
        /// </summary>
        public WrenchXchange()
        {
            
        }

        /// <summary>
        /// Creates a  WrenchXchange request
        /// </summary>
        public ProcessResponse CreateXchangeRequest(XchangeRequest xchangeRequest)
        {
            // Starts as Failure so the login-rejection path can report a failure status without
            // ever calling the business layer. The enum is cast to int when stored in the baton.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            ProcessResponse loProcessResponse = new ProcessResponse();
            // Starts empty and is filled by ExitHandler in the finally block; it becomes the
            // response's ProcessDetails however the method ends.
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            // The baton must be assigned before the helpers are built, because each helper
            // constructor takes the field by ref. Building a helper before this line would give it
            // the previous call's baton, or null on the first call.
            moBaton = new CBaton();
            // These constructors run outside the try block, so an exception from any of them
            // reaches the caller directly and the finally block does not run.
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);
            int lnI = 0;
            bool bTokenReset = false;

            try
            {
                // Start is the first statement inside the try, so the Stop in finally runs
                // whenever Start was reached, including after the early return on a failed login.
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                // The token is copied to the response before the check, and ManageLogin reads this
                // copy. It is returned unchanged unless the login reports a reset. A null request
                // throws here, and the catch block turns that into a baton message.
                loProcessResponse.Token = xchangeRequest.Token;

                // ManageLogin can set bTokenReset through its ref argument. Any result other than
                // Success ends the call before CWrenchXchange is used.
                if (loAccessControl.ManageLogin(loProcessResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        // When the login layer flags a reset, the caller gets an empty token back
                        // instead of the one it sent.
                        loProcessResponse.Token = string.Empty;
                    }
                    // Stores the Failure default as the process status. The return below still
                    // runs the finally block, so on this path diagnostics also stop and
                    // ExitHandler also fills ProcessDetails.
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loProcessResponse;
                }

                // Details are processed in list order. An empty list skips the loop, so this
                // method sets no ProcessId or ProcessStatus. An exception on one item jumps to the
                // catch block, and the items after it are not processed.
                for (lnI = 0; lnI < xchangeRequest.xchangeDetails.Count; lnI++)
                {
                    // Ids are 1-based positions: with three details the baton sees ProcessId 1, 2
                    // and 3 in turn. The id is set before the call and the status after it, so
                    // each pair describes the same item.
                    moBaton.Messages.ProcessId = lnI + 1;
                    // Each detail goes to the business layer on its own with the same false second
                    // argument. A failure code on one item does not stop the loop; it is only
                    // stored as that item's status.
                    nReturnCode = loWrenchXchange.CreateXchangeRequest(xchangeRequest.xchangeDetails[lnI], false);
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                }
            }
            catch (Exception ex)
            {
                // Only the exception's message is kept, added to the baton's messages. The
                // exception is not rethrown, so the caller receives the response as it stood.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Matches the Start call at the top of the try block.
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                // In every method here this call runs before ExitHandler. Keep that order when
                // editing, so the exit handler always sees the baton after this call.
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                // ExitHandler gets a null first argument and the list by ref. The list it leaves
                // in the variable is attached to the response on the next line.
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                loProcessResponse.ProcessDetails = oProcessDetailsExitHandler;
                // The response keeps its own reference to the list, so setting the local to null
                // below does not clear ProcessDetails. These null assignments only drop the
                // method's local references.
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }

            // Reached after a normal finish or a caught exception; the login-failure path has
            // already returned inside the try block.
            return loProcessResponse;
        }

        /// <summary>
        /// Get Wrench Xchange OTP
        /// </summary>
        public ProcessResponse GetEnrollWrenchXchangeOTP(BaseRequest obaseRequest)
        {
            // Here the Failure default is reported only when login fails; otherwise it is replaced
            // by the result of the OTP call.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            ProcessResponse loProcessResponse = new ProcessResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);

            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // Only the token is read from this request, because the OTP call below takes no
                // arguments.
                loProcessResponse.Token = obaseRequest.Token;

                if (loAccessControl.ManageLogin(loProcessResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loProcessResponse;
                }

                // A single operation per request, so the id is fixed at 1 instead of being
                // numbered per item.
                moBaton.Messages.ProcessId = 1;
                // The business call returns only a status code. Apart from the token and
                // ProcessDetails, this method puts nothing else into the response.
                nReturnCode = loWrenchXchange.GetEnrollWrenchXchangeOTP();
                moBaton.Messages.ProcessStatus = (int)nReturnCode;
            }
            catch (Exception ex)
            {
                // As in the other methods, the exception text becomes a baton message and the
                // response is still returned.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Same cleanup sequence as CreateXchangeRequest: stop diagnostics, run the
                // scheduled-process handling, then attach the ExitHandler list.
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                loProcessResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }
            // Returns the token, possibly blanked by a reset, and the process details gathered in
            // finally.
            return loProcessResponse;
        }

        /// <summary>
        /// Enroll Wrench Xchange 
        /// </summary>
        public ProcessResponse EnrollWrenchXchange(EnrollWrenchXchangeRequest enrollWrenchXchangeRequest)
        {
            // Reported only when login fails; otherwise it is replaced by the enrollment result.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            ProcessResponse loProcessResponse = new ProcessResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);

            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The token travels on the enrollment request itself; login handling matches the
                // other methods.
                loProcessResponse.Token = enrollWrenchXchangeRequest.Token;

                if (loAccessControl.ManageLogin(loProcessResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loProcessResponse;
                }

                // Only one enrollment is made per call, so the id is fixed at 1.
                moBaton.Messages.ProcessId = 1;
                // Only the first entry of lenrollWrenchXchange is passed on, and any further
                // entries are not read. If no first entry can be read, the resulting exception is
                // handled by the catch block as a message.
                nReturnCode = loWrenchXchange.EnrollWrenchXchange(enrollWrenchXchangeRequest.lenrollWrenchXchange[0]);
                moBaton.Messages.ProcessStatus = (int)nReturnCode;
            }
            catch (Exception ex)
            {
                // Covers failures from the indexing above as well as from the enrollment itself.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Same cleanup order as the other methods; ProcessDetails is attached even when
                // the enrollment threw.
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                loProcessResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }
            return loProcessResponse;
        }

        /// <summary>
        /// Get Wrench Xchange Details
        /// </summary>
        public DataResponse GetWrenchXchangeDetails(DataRequest dataRequest)
        {
            // Used only on the login-failure path until the business call below replaces it.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            // A DataResponse rather than a ProcessResponse, so the business layer can return data
            // along with the token and process details.
            DataResponse loDataResponse = new DataResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);

            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The token is copied onto the DataResponse before the business call. That call
                // receives the response by ref, so the token is only kept if the call leaves this
                // instance in place.
                loDataResponse.Token = dataRequest.Token;

                if (loAccessControl.ManageLogin(loDataResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loDataResponse;
                }

                // Single operation, so the id is fixed at 1.
                moBaton.Messages.ProcessId = 1;
                // The response is passed by ref, so the business method can fill this instance or
                // replace it with another. The finally block attaches ProcessDetails to whichever
                // object the variable holds after the call, and that object is the one returned.
                nReturnCode = loWrenchXchange.GetWrenchXchangeDetails(dataRequest, ref loDataResponse);
                moBaton.Messages.ProcessStatus = (int)nReturnCode;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                // Attached to the response object as it stands after the by-ref call above.
                loDataResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }

            return loDataResponse;
        }

        /// <summary>
        /// GetWrenchXchangeSystemDetails
        /// </summary>
        public DataResponse GetWrenchXchangeSystemDetails(DataRequest dataRequest)
        {
            // Reported only if login fails; after that the system-details call supplies the
            // status.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            // Passed by ref below, so the instance returned may not be the one created here.
            DataResponse loDataResponse = new DataResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);

            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                loDataResponse.Token = dataRequest.Token;

                if (loAccessControl.ManageLogin(loDataResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loDataResponse;
                }

                moBaton.Messages.ProcessId = 1;
                // Same by-ref pattern as GetWrenchXchangeDetails: the request is passed unchanged
                // and the business layer fills or replaces the response.
                nReturnCode = loWrenchXchange.GetWrenchXchangeSystemDetails(dataRequest, ref loDataResponse);
                moBaton.Messages.ProcessStatus = (int)nReturnCode;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                // Applied after the business call, so it lands on whichever response object that
                // call left in the variable.
                loDataResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }
            return loDataResponse;
        }

        /// <summary>
        /// Fetch XChange Inbox
        /// </summary>
        public DataResponse FetchXChangeInbox(DataRequest dataRequest)
        {
            // Used only on the login-failure path, because the inbox call below returns an object
            // rather than a status code.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            DataResponse loDataResponse = new DataResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);

            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The token is set on this method's own response; the business call below returns
                // a separate object.
                loDataResponse.Token = dataRequest.Token;

                if (loAccessControl.ManageLogin(loDataResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loDataResponse;
                }

                // Single inbox read, so the id is fixed at 1.
                moBaton.Messages.ProcessId = 1;
                // Only DataList is taken from the object the business layer returns, and its other
                // members are not copied. This method does not set ProcessStatus on this path. If
                // the call returns null, reading DataList throws and the catch block records the
                // message.
                loDataResponse.DataList = loWrenchXchange.FetchXChangeInbox(dataRequest).DataList;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                // The token and ProcessDetails come from this method, while DataList comes from
                // the business call.
                loDataResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }
            return loDataResponse;
        }

        /// <summary>
        /// Fetch XChange InboxItem Details
        /// </summary>
        public DataResponse FetchXChangeInboxItemDetails(DataRequest dataRequest)
        {
            // Only the login-failure path uses this value; the item-details call does not return a
            // status code.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            DataResponse loDataResponse = new DataResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);

            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                loDataResponse.Token = dataRequest.Token;

                if (loAccessControl.ManageLogin(loDataResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loDataResponse;
                }

                // Single lookup, so the id is fixed at 1.
                moBaton.Messages.ProcessId = 1;
                // As in FetchXChangeInbox, only DataList is copied from the returned object and no
                // status code is recorded here. A null result throws into the catch block.
                loDataResponse.DataList = loWrenchXchange.FetchXChangeInboxItemDetails(dataRequest).DataList;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                loDataResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }
            return loDataResponse;
        }

        /// <summary>
        /// Update XChange ReceiptDetails
        /// </summary>
        public ProcessResponse UpdateXChangeReceiptDetails(XchangeObjectLinkRequest xchangeObjectLinkRequest)
        {
            // Kept only if login fails; otherwise it is overwritten by the update result.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            ProcessResponse loProcessResponse = new ProcessResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);

            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The token sits on the link request next to the detail that is passed down.
                loProcessResponse.Token = xchangeObjectLinkRequest.Token;

                if (loAccessControl.ManageLogin(loProcessResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loProcessResponse;
                }

                // One update per request, so the id is fixed at 1.
                moBaton.Messages.ProcessId = 1;
                // Only the XchangeObjectLinkDetail member of the request is passed to the business
                // layer, and its status code becomes the single process status.
                nReturnCode = loWrenchXchange.UpdateXChangeReceiptDetails(xchangeObjectLinkRequest.XchangeObjectLinkDetail);


                moBaton.Messages.ProcessStatus = (int)nReturnCode;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                loProcessResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }
            return loProcessResponse;
        }

        /// <summary>
        /// Show Receipt Details
        /// </summary>
        public DataResponse GetXChangeReceiptDetails(DataRequest dataRequest)
        {
            // Used only when login fails; the receipt lookup below does not return a status code.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            DataResponse loDataResponse = new DataResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);


            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                loDataResponse.Token = dataRequest.Token;

                if (loAccessControl.ManageLogin(loDataResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loDataResponse;
                }

                // Single lookup, so the id is fixed at 1.
                moBaton.Messages.ProcessId = 1;
                // DataList is copied from the returned object and nothing else is. ProcessStatus
                // stays unset by this method on success, and a null result throws into the catch
                // block.
                loDataResponse.DataList = loWrenchXchange.GetXChangeReceiptDetails(dataRequest).DataList;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                loDataResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }
            return loDataResponse;
        }


        /// <summary>
        /// Show XChange Outbox
        /// </summary>
        public DataResponse GetXChangeOutbox(DataRequest dataRequest)
        {
            // Used only when login fails; the outbox call below does not return a status code.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            DataResponse loDataResponse = new DataResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);

            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                loDataResponse.Token = dataRequest.Token;

                if (loAccessControl.ManageLogin(loDataResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loDataResponse;
                }

                // Single lookup, so the id is fixed at 1.
                moBaton.Messages.ProcessId = 1;
                // Only DataList is taken from the outbox result and no process status is recorded
                // here. A null result throws into the catch block.
                loDataResponse.DataList = loWrenchXchange.GetXChangeOutbox(dataRequest).DataList;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                loDataResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }
            return loDataResponse;
        }

        /// <summary>
        /// Show XChange History
        /// </summary>
        public DataResponse GetXChangeHistory(DataRequest dataRequest)
        {
            // Used only when login fails; the history call below does not return a status code.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            DataResponse loDataResponse = new DataResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);


            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                loDataResponse.Token = dataRequest.Token;

                if (loAccessControl.ManageLogin(loDataResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loDataResponse;
                }

                // Single lookup, so the id is fixed at 1.
                moBaton.Messages.ProcessId = 1;
                // Only DataList is copied from the history result and no status code is recorded
                // here. A null result throws into the catch block.
                loDataResponse.DataList = loWrenchXchange.GetXChangeHistory(dataRequest).DataList;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                loDataResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }
            return loDataResponse;
        }

        /// <summary>
        /// Show XChange History Item Details
        /// </summary>
        public DataResponse GetXChangeHistoryItemDetails(DataRequest dataRequest)
        {
            // Used only when login fails; the item lookup below does not return a status code.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            DataResponse loDataResponse = new DataResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);

            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                loDataResponse.Token = dataRequest.Token;

                if (loAccessControl.ManageLogin(loDataResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loDataResponse;
                }

                // Single lookup, so the id is fixed at 1.
                moBaton.Messages.ProcessId = 1;
                // Only DataList is copied from the returned object, and ProcessStatus is not set
                // by this method on this path. A null result throws into the catch block.
                loDataResponse.DataList = loWrenchXchange.GetXChangeHistoryItemDetails(dataRequest).DataList;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                loDataResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }
            return loDataResponse;
        }

        /// <summary>
        /// UploadToFileShare
        /// </summary>
        public ProcessResponse UploadToFileShare(UploadRequest uploadRequest)
        {
            // Reported as the status if login fails. Inside the loop, each upload's result
            // replaces it and decides whether an entry is added.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            ProcessResponse loProcessResponse = new ProcessResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);
            // lnI indexes uploadDetail only; ids come from each item's PROCESS_ID instead.
            int lnI = 0;
            bool bTokenReset = false;
            // Receives the file location from each upload through the ref argument. This one
            // variable is reused for every item and is never cleared between items, so each entry
            // added below holds its value as it stands after that item's call.
            string lcFileUrl = string.Empty;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                loProcessResponse.Token = uploadRequest.Token;

                if (loAccessControl.ManageLogin(loProcessResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loProcessResponse;
                }

                // Items are processed in order. An empty list skips the loop and leaves ObjectInfo
                // null, and an exception stops the remaining uploads.
                for (lnI = 0; lnI < uploadRequest.uploadDetail.Count; lnI++)
                {
                    // The id comes from the item's PROCESS_ID, cast to int, rather than from its
                    // position. For example, PROCESS_ID 42 on the second item gives ProcessId 42,
                    // not 2, and the entry added below carries the same id.
                    moBaton.Messages.ProcessId = (int)uploadRequest.uploadDetail[lnI].PROCESS_ID;
                    // Folder, file name and local path are passed per item. The return code,
                    // together with the URL written to lcFileUrl, decides what is reported.
                    nReturnCode = loWrenchXchange.UploadToFileShare(uploadRequest.uploadDetail[lnI].FOLDER_NAME, uploadRequest.uploadDetail[lnI].FILE_NAME, uploadRequest.uploadDetail[lnI].FILE_PATH, ref lcFileUrl);
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    // Both Success and NoDataFound add an entry. Any other code adds nothing, so
                    // ObjectInfo can hold fewer entries than the request had items.
                    if (nReturnCode == CEnumerator.ReturnCode.Success || nReturnCode == CEnumerator.ReturnCode.NoDataFound)
                    {
                        // The list is created only when the first qualifying item arrives, so
                        // ObjectInfo stays null if no item qualifies.
                        if (loProcessResponse.ObjectInfo == null)
                        {
                            loProcessResponse.ObjectInfo = new List<ObjectInfo>();
                        }
                        // Pairs the URL from lcFileUrl with the baton's current ProcessId, which
                        // is the item's PROCESS_ID set above.
                        loProcessResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            Info = lcFileUrl,
                            ProcessId = moBaton.Messages.ProcessId
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception mid-loop keeps the entries already added, and the message is stored
                // on the baton.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Cleanup matches the other methods; any ObjectInfo entries built before a failure
                // stay on the response.
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                loProcessResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }

            // Carries the token, ObjectInfo with one entry per qualifying upload, and the
            // ExitHandler details.
            return loProcessResponse;
        }

        /// <summary>
        /// DownloadFromFileShare
        /// </summary>
        public ProcessResponse DownloadFromFileShare(DownloadRequest downloadRequest)
        {
            // Reported only if login fails; each download's result replaces it inside the loop.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            ProcessResponse loProcessResponse = new ProcessResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);
            int lnI = 0;
            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                // The token is copied and checked in the same way as in the other methods.
                loProcessResponse.Token = downloadRequest.Token;
                if (loAccessControl.ManageLogin(loProcessResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loProcessResponse;
                }

                // Items run in order. An empty list skips the loop and leaves ObjectInfo null, and
                // an exception stops the remaining downloads.
                for (lnI = 0; lnI < downloadRequest.downloadDetail.Count; lnI++)
                {
                    // As in UploadToFileShare, the id comes from the item's PROCESS_ID rather than
                    // its position.
                    moBaton.Messages.ProcessId = (int)downloadRequest.downloadDetail[lnI].PROCESS_ID;
                    // Takes the file URL and the target path. Nothing comes back through a ref
                    // argument, so only the return code is used.
                    nReturnCode = loWrenchXchange.DownloadFromFileShare(downloadRequest.downloadDetail[lnI].FILE_URL, downloadRequest.downloadDetail[lnI].TARGET_PATH);
                    // Unlike the upload, the list is created on the first iteration whatever the
                    // outcome. Any request with at least one item returns a non-null ObjectInfo,
                    // which is empty if no download succeeded.
                    if (loProcessResponse.ObjectInfo == null)
                    {
                        loProcessResponse.ObjectInfo = new List<ObjectInfo>();
                    }
                    // Only Success adds an entry. NoDataFound, which the upload accepts, is not
                    // reported here.
                    if (nReturnCode == CEnumerator.ReturnCode.Success)
                    {
                        // The entry repeats the requested TARGET_PATH rather than a value from the
                        // download. It converts PROCESS_ID with Convert.ToInt32, where the baton
                        // id above used a cast.
                        loProcessResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            Info = downloadRequest.downloadDetail[lnI].TARGET_PATH,
                            ProcessId = Convert.ToInt32(downloadRequest.downloadDetail[lnI].PROCESS_ID)
                        });
                    }
                    // The status is stored after the ObjectInfo step but within the same
                    // iteration, so it still belongs to this item's id.
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                }
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                loProcessResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }

            return loProcessResponse;
        }

        /// <summary>
        /// Get File Share Info
        /// </summary>
        public DataResponse GetFileShareInfo(DataRequest oGetFileShareInfoRequest)
        {
            // Used only when login fails; otherwise replaced by the file-share lookup result.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            DataResponse loDataResponse = new DataResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);

            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                // The token is copied before the check, as in the other methods.
                loDataResponse.Token = oGetFileShareInfoRequest.Token;
                if (loAccessControl.ManageLogin(loDataResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loDataResponse;
                }

                // Single lookup, so the id is fixed at 1.
                moBaton.Messages.ProcessId = 1;
                // Same by-ref pattern as GetWrenchXchangeDetails. The business method fills or
                // replaces loDataResponse, and its return code is stored as the status.
                nReturnCode = loWrenchXchange.GetFileShareInfo(oGetFileShareInfoRequest, ref loDataResponse);
                moBaton.Messages.ProcessStatus = (int)nReturnCode;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                // Attached to whichever response object the by-ref call left in the variable.
                loDataResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }
            return loDataResponse;
        }

        /// <summary>
        /// UpdateXChange
        /// </summary>
        public ProcessResponse UpdateXChange(XchangeInfoRequest xchangeRequest)
        {
            // Reported only if login fails; each update's result replaces it inside the loop.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            ProcessResponse loProcessResponse = new ProcessResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);
            int lnI = 0;
            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // This request type exposes the token as lower-case token; the rest of the login
                // handling matches the other methods.
                loProcessResponse.Token = xchangeRequest.token;

                if (loAccessControl.ManageLogin(loProcessResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loProcessResponse;
                }

                // Same positional numbering as CreateXchangeRequest: each xchangeInfo entry is
                // updated on its own with ProcessId equal to its index plus one. An empty list
                // sets no status here.
                for (lnI = 0; lnI < xchangeRequest.xchangeInfo.Count; lnI++)
                {
                    moBaton.Messages.ProcessId = lnI + 1;
                    // A failure code on one entry is stored as its status and the loop continues;
                    // only an exception ends it early.
                    nReturnCode = loWrenchXchange.UpdateXChange(xchangeRequest.xchangeInfo[lnI]);
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                }
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                loProcessResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }

            return loProcessResponse;
        }


        /// <summary>
        /// Get XChange Details
        /// </summary>
        public DataResponse GetWrenchXchange(DataRequest dataRequest)
        {
            // Used only when login fails; the lookup below supplies the status otherwise.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            DataResponse loDataResponse = new DataResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);


            bool bTokenReset = false;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The token is set on this instance. The by-ref call below can replace the
                // instance, and the token then depends on what that call returns.
                loDataResponse.Token = dataRequest.Token;

                if (loAccessControl.ManageLogin(loDataResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loDataResponse;
                }

                // Single lookup, so the id is fixed at 1.
                moBaton.Messages.ProcessId = 1;
                // The response is passed by ref and filled or replaced by the business layer, and
                // its return code becomes the process status.
                nReturnCode = loWrenchXchange.GetWrenchXchange(dataRequest, ref loDataResponse);
                moBaton.Messages.ProcessStatus = (int)nReturnCode;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                loDataResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }

            return loDataResponse;
        }

        /// <summary>
        /// Manage XChange File
        /// </summary>
        public ProcessResponse ManageXChangeFiles(XchangeFileManageRequest xchangeFileManageRequest)
        {
            // Reported only if login fails; each file operation's result replaces it inside the
            // loop.
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            ProcessResponse loProcessResponse = new ProcessResponse();
            List<ProcessDetail> oProcessDetailsExitHandler = new List<ProcessDetail>();

            moBaton = new CBaton();
            Wrench_Utilities.CDiagnostics loDiagnostics = new Wrench_Utilities.CDiagnostics(ref moBaton);
            CAccessControl loAccessControl = new CAccessControl(ref moBaton);
            CWrenchXchange loWrenchXchange = new CWrenchXchange(ref moBaton);
            int lnI = 0;
            bool bTokenReset = false;
            // Starts at 1, but TryParse below always writes it, setting 0 whenever parsing fails.
            int lnProcessId = 1;

            try
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                loProcessResponse.Token = xchangeFileManageRequest.Token;

                if (loAccessControl.ManageLogin(loProcessResponse.Token, ref bTokenReset) != CEnumerator.ReturnCode.Success)
                {
                    if (bTokenReset)
                    {
                        loProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                    return loProcessResponse;
                }

                // Entries are handled in order. An empty list sets no status here, and an
                // exception stops the remaining entries.
                for (lnI = 0; lnI < xchangeFileManageRequest.xchangeFileManage.Count; lnI++)
                {
                    // PROCESS_ID is turned to text and parsed back, so only text that is a plain
                    // whole number in int range parses. For example, 7 gives 7, while 2.5 or a
                    // number too large for int fails and gives 0.
                    int.TryParse(xchangeFileManageRequest.xchangeFileManage[lnI].PROCESS_ID.ToString(), out lnProcessId);
                    // A zero, whether parsed or left by a failed parse, becomes 1. Any other
                    // parsed value, negative ones included, is used as it is.
                    moBaton.Messages.ProcessId = lnProcessId == 0 ? 1 : lnProcessId;
                    // Each entry is passed to the business layer on its own, and its return code
                    // becomes the status for the id set above.
                    nReturnCode = loWrenchXchange.ManageXChangeFiles(xchangeFileManageRequest.xchangeFileManage[lnI]);
                    moBaton.Messages.ProcessStatus = (int)nReturnCode;
                }
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Stop);
                Wrench_Utilities.CTools loGeneric = new Wrench_Utilities.CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                loGeneric.ExitHandler(null, ref oProcessDetailsExitHandler);
                // As in every method here, ProcessDetails is attached even when the loop stopped
                // early on an exception.
                loProcessResponse.ProcessDetails = oProcessDetailsExitHandler;
                loAccessControl = null;
                loDiagnostics = null;
                loWrenchXchange = null;
                oProcessDetailsExitHandler = null;
            }
            // Returns the token, possibly blanked by a reset, together with the details gathered
            // by ExitHandler.
            return loProcessResponse;
        }

       
    }
}
