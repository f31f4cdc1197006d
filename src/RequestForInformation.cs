/*
 * Exposes RFI operations as gateway entry points. Each one checks the caller's token and then
 * hands the work to the CRequestForInformation business layer. Each public method builds a fresh
 * CBaton, stores it in moBaton and passes it by reference to every helper it creates, so access
 * control, diagnostics, business logic, tools and utility share one per-call baton. The process
 * methods loop over the request's rFIs and tag the baton's Messages with each item's process id
 * and status. The three Get methods instead make one data call that fills a DataResponse. Login
 * rejection, early returns and caught exceptions all pass through a finally block that records the
 * finish diagnosis, runs scheduled-process and exit handling, and copies the collected process
 * details onto the response.
 */
using System;
using System.Collections.Generic;
using Wrench_BizLogic;
using Wrench_DataContract.RequestForInformation;
using Wrench_DataContract.Utilities;
using Wrench_MessageBank;
using Wrench_Shared;
using Wrench_Utilities;
using static Wrench_Shared.CEnumerator;

namespace Wrench_Gateway;

/// <summary>
/// Its only field is moBaton, which every public method replaces on entry, so no call reuses the
/// baton of an earlier call on this instance.
/// </summary>
public class RequestForInformation
{
    /// <summary>
    /// Baton for the current call, whose Messages carry the ProcessId and ProcessStatus set below.
    /// It reflects only the most recent call, because each method assigns a new one before anything
    /// else.
    /// </summary>
    private CBaton moBaton;
    
    /// <summary>
    /// Creates each RFI in the request through the business layer. Unlike the other process
    /// methods, it also returns one ObjectInfo entry per RFI, so the caller can match created ids
    /// to process ids.
    /// </summary>
    public ProcessResponse CreateRFI(RFIRequest oRfiRequest)
    {
        // The baton must exist before the helpers below, which receive it by ref. A new one per
        // call keeps messages and status from an earlier call out of this one.
        moBaton = new CBaton();
        var bIsExpired = false;

        // Access control, diagnostics and business logic are all constructed on this same baton,
        // as are the CTools and CUtility built later in finally.
        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var bizLogic = new CRequestForInformation(ref moBaton);
        // Passed by ref to the exit handler in finally, which may fill or replace it. Whatever it
        // holds afterwards becomes response.ProcessDetails.
        var processList = new List<ProcessDetail>();

        // Stays Default until the first RFI is processed, so a rejected login reports Default as
        // the process status.
        var responseCode = ReturnCode.Default;
        var i = 0;
        var response = new ProcessResponse();

        try
        {
            // Marks the start of the business method. The matching FinishBLMethod call sits in
            // finally, so it runs after the early return and after a caught exception as well.
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            // The caller's token is echoed back by default; the login branch below blanks it only
            // for an expired session.
            response.Token = oRfiRequest.Token;

            // verify the login credentials and set the culture.
            if ((int)oAccess.ManageLogin(response.Token, ref bIsExpired, true) == -1)
            {
                // ManageLogin sets bIsExpired through its ref argument. A -1 result with
                // bIsExpired false leaves the token in place, so an empty token signals an expired
                // session specifically.
                if (bIsExpired)
                    response.Token = string.Empty;
                // Returning from inside try still runs finally, so a rejected login still gets the
                // finish diagnosis, the exit handling and a ProcessDetails list.
                moBaton.Messages.ProcessStatus = (int)responseCode;
                return response;
            }

            // An empty rFIs list skips the loop, leaving ObjectInfo null and ProcessStatus as the
            // new baton left it. A null list throws on Count and goes to the catch block.
            for (i = 0; i < oRfiRequest.rFIs.Count; i++)
            { 
                // The ! only silences the compiler's null warning and performs no check. An entry
                // without a process id throws here, and the catch block ends the whole batch at
                // that item.
                moBaton.Messages.ProcessId = oRfiRequest.rFIs[i].PROCESS_ID!.Value;
                // A non-success code from the business layer does not stop the loop; only an
                // exception does. Later RFIs are therefore still attempted after one fails.
                responseCode = bizLogic.CreateRFI(oRfiRequest.rFIs[i]);

                // Created on the first pass and reused afterwards, so each RFI that reaches this
                // point adds exactly one entry, in request order.
                if (response.ObjectInfo == null)
                    response.ObjectInfo = new List<ObjectInfo>();
                // Read after CreateRFI returns and added whatever responseCode was. Example:
                // RFI_ID 42 with PROCESS_ID 7 gives ObjectId 42 and ProcessId 7; a null RFI_ID
                // gives ObjectId -1 with the same ProcessId.
                response.ObjectInfo.Add(new ObjectInfo()
                {
                    ObjectId = oRfiRequest.rFIs[i].rfiDetails.RFI_ID == null
                        ? -1
                        : Convert.ToInt32(oRfiRequest.rFIs[i].rfiDetails.RFI_ID!.Value),
                    ProcessId = Convert.ToInt32(oRfiRequest.rFIs[i].PROCESS_ID)
                });
                // Each pass overwrites the baton's status, so after the loop it holds the code of
                // the last RFI processed.
                moBaton.Messages.ProcessStatus = (int)responseCode;
            }//for
        }
        catch (Exception oException)
        {
            // Adds the raw exception text with no message-bank wrapping. RFIs before the failing
            // one were already handed to the business layer; those after it are not attempted.
            moBaton.Messages.Add(oException.Message);
        }
        finally
        {
            // Runs whether the try returned early, finished or threw, closing the StartBLMethod
            // call made at the top of the try.
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            // Built only here, on the same baton the rest of the call used, after diagnostics have
            // been closed.
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            // processList goes by ref because the handler may fill or replace it. The next line
            // must come after this call so the response receives the final list.
            oTools.ExitHandler(null, ref processList);
            response.ProcessDetails = processList;
            // Clearing these locals does not touch the response, whose ProcessDetails still refers
            // to the list assigned just above.
            oAccess = null;
            oDiagnostics = null;
            bizLogic = null;
            processList = null;
        }
        // Reached after the loop or after a caught exception. The response then carries the echoed
        // token, any ObjectInfo added before a failure, and the process details set in finally.
        return response;
    }
    
    /// <summary>
    /// Runs ValidateEditRFI on each RFI using the same login, loop and finally flow as CreateRFI,
    /// but adds no ObjectInfo. The response carries just the token and the process details.
    /// </summary>
    public ProcessResponse ValidateEditRFI(RFIRequest oRfiRequest)
    {
        moBaton = new CBaton();
        var bIsExpired = false;

        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var bizLogic = new CRequestForInformation(ref moBaton);
        var processList = new List<ProcessDetail>();

        var responseCode = ReturnCode.Default;
        var i = 0;
        var response = new ProcessResponse();

        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            response.Token = oRfiRequest.Token;

            // verify the login credentials and set the culture.
            if ((int)oAccess.ManageLogin(response.Token, ref bIsExpired, true) == -1)
            {
                if (bIsExpired)
                    response.Token = string.Empty;
                // As in every process method, responseCode is still Default here because no RFI
                // has been touched.
                moBaton.Messages.ProcessStatus = (int)responseCode;
                return response;
            }

            for (i = 0; i < oRfiRequest.rFIs.Count; i++)
            {
                moBaton.Messages.ProcessId = oRfiRequest.rFIs[i].PROCESS_ID!.Value;
                // The validation result for this item replaces the status of the previous item
                // instead of combining with it.
                responseCode = bizLogic.ValidateEditRFI(oRfiRequest.rFIs[i]);
                moBaton.Messages.ProcessStatus = (int)responseCode;
            }//for
        }
        catch (Exception oException)
        {
            // An exception, including the one raised by a missing PROCESS_ID, stops validation of
            // the remaining items.
            moBaton.Messages.Add(oException.Message);
        }
        finally
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            response.ProcessDetails = processList;
            oAccess = null;
            oDiagnostics = null;
            bizLogic = null;
            processList = null;
        }
        return response;
    }

    /// <summary>
    /// Applies EditRFI to each RFI in order. It does not call ValidateEditRFI itself.
    /// </summary>
    public ProcessResponse EditRFI(RFIRequest oRfiRequest)
    {
        moBaton = new CBaton();
        var bIsExpired = false;

        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var bizLogic = new CRequestForInformation(ref moBaton);
        var processList = new List<ProcessDetail>();

        var responseCode = ReturnCode.Default;
        var i = 0;
        var response = new ProcessResponse();

        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            response.Token = oRfiRequest.Token;

            // verify the login credentials and set the culture.
            if ((int)oAccess.ManageLogin(response.Token, ref bIsExpired, true) == -1)
            {
                // Any -1 result other than an expired session returns the caller's token
                // unchanged, with no item processed.
                if (bIsExpired)
                    response.Token = string.Empty;
                moBaton.Messages.ProcessStatus = (int)responseCode;
                return response;
            }

            for (i = 0; i < oRfiRequest.rFIs.Count; i++)
            {
                // ProcessId is set before the business call, so while EditRFI runs the baton
                // already names this RFI's process.
                moBaton.Messages.ProcessId = oRfiRequest.rFIs[i].PROCESS_ID!.Value;
                responseCode = bizLogic.EditRFI(oRfiRequest.rFIs[i]);
                moBaton.Messages.ProcessStatus = (int)responseCode;
            }//for
        }
        catch (Exception oException)
        {
            moBaton.Messages.Add(oException.Message);
        }
        finally
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            response.ProcessDetails = processList;
            oAccess = null;
            oDiagnostics = null;
            bizLogic = null;
            processList = null;
        }
        return response;
    }

    /// <summary>
    /// Removes RFIs through the business layer one item at a time, in list order.
    /// </summary>
    public ProcessResponse RemoveRFI(RFIRequest oRfiRequest)
    {
        moBaton = new CBaton();
        var bIsExpired = false;

        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var bizLogic = new CRequestForInformation(ref moBaton);
        var processList = new List<ProcessDetail>();

        var responseCode = ReturnCode.Default;
        var i = 0;
        var response = new ProcessResponse();

        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            response.Token = oRfiRequest.Token;

            // verify the login credentials and set the culture.
            if ((int)oAccess.ManageLogin(response.Token, ref bIsExpired, true) == -1)
            {
                if (bIsExpired)
                    response.Token = string.Empty;
                moBaton.Messages.ProcessStatus = (int)responseCode;
                return response;
            }

            for (i = 0; i < oRfiRequest.rFIs.Count; i++)
            {
                moBaton.Messages.ProcessId = oRfiRequest.rFIs[i].PROCESS_ID!.Value;
                // Items go to RemoveRFI one at a time. An exception partway through leaves the
                // earlier items already passed on and the later ones untouched.
                responseCode = bizLogic.RemoveRFI(oRfiRequest.rFIs[i]);
                moBaton.Messages.ProcessStatus = (int)responseCode;
            }//for
        }
        catch (Exception oException)
        {
            moBaton.Messages.Add(oException.Message);
        }
        finally
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            response.ProcessDetails = processList;
            // Nulling the helpers has no effect on the returned response, which already holds the
            // token and the process details list.
            oAccess = null;
            oDiagnostics = null;
            bizLogic = null;
            processList = null;
        }
        return response;
    }

    /// <summary>
    /// Submits each RFI through the business layer under the shared login, loop and finally flow.
    /// Per-item codes are not returned individually; only the last one remains on the baton as
    /// ProcessStatus.
    /// </summary>
    public ProcessResponse SubmitRFI(RFIRequest oRfiRequest)
    {
        moBaton = new CBaton();
        var bIsExpired = false;

        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var bizLogic = new CRequestForInformation(ref moBaton);
        var processList = new List<ProcessDetail>();

        var responseCode = ReturnCode.Default;
        var i = 0;
        var response = new ProcessResponse();

        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            response.Token = oRfiRequest.Token;

            // verify the login credentials and set the culture.
            if ((int)oAccess.ManageLogin(response.Token, ref bIsExpired, true) == -1)
            {
                if (bIsExpired)
                    response.Token = string.Empty;
                moBaton.Messages.ProcessStatus = (int)responseCode;
                return response;
            }

            for (i = 0; i < oRfiRequest.rFIs.Count; i++)
            {
                moBaton.Messages.ProcessId = oRfiRequest.rFIs[i].PROCESS_ID!.Value;
                responseCode = bizLogic.SubmitRFI(oRfiRequest.rFIs[i]);
                moBaton.Messages.ProcessStatus = (int)responseCode;
            }//for
        }
        catch (Exception oException)
        {
            moBaton.Messages.Add(oException.Message);
        }
        finally
        {
            // Placed in finally, so a rejected login still triggers the finish diagnosis after the
            // start one.
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            response.ProcessDetails = processList;
            oAccess = null;
            oDiagnostics = null;
            bizLogic = null;
            processList = null;
        }
        return response;
    }

    /// <summary>
    /// Sends each RFI in the request through the business layer's SendRFI, one per loop pass.
    /// </summary>
    public ProcessResponse SendRFI(RFIRequest oRfiRequest)
    {
        moBaton = new CBaton();
        var bIsExpired = false;

        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var bizLogic = new CRequestForInformation(ref moBaton);
        var processList = new List<ProcessDetail>();

        var responseCode = ReturnCode.Default;
        var i = 0;
        var response = new ProcessResponse();

        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            response.Token = oRfiRequest.Token;

            // verify the login credentials and set the culture.
            if ((int)oAccess.ManageLogin(response.Token, ref bIsExpired, true) == -1)
            {
                if (bIsExpired)
                    response.Token = string.Empty;
                moBaton.Messages.ProcessStatus = (int)responseCode;
                return response;
            }

            for (i = 0; i < oRfiRequest.rFIs.Count; i++)
            {
                moBaton.Messages.ProcessId = oRfiRequest.rFIs[i].PROCESS_ID!.Value;
                responseCode = bizLogic.SendRFI(oRfiRequest.rFIs[i]);
                moBaton.Messages.ProcessStatus = (int)responseCode;
            }//for
        }
        catch (Exception oException)
        {
            // Any exception ends sending for the rest of the list; the catch keeps only its
            // message text on the baton.
            moBaton.Messages.Add(oException.Message);
        }
        finally
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            response.ProcessDetails = processList;
            oAccess = null;
            oDiagnostics = null;
            bizLogic = null;
            processList = null;
        }
        return response;
    }

    /// <summary>
    /// Passes each RFI to the business layer's UpdateRFIResponse. Beyond reading PROCESS_ID, the
    /// gateway forwards the items untouched.
    /// </summary>
    public ProcessResponse UpdateRFIResponse(RFIRequest oRfiRequest)
    {
        moBaton = new CBaton();
        var bIsExpired = false;

        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var bizLogic = new CRequestForInformation(ref moBaton);
        var processList = new List<ProcessDetail>();

        var responseCode = ReturnCode.Default;
        var i = 0;
        var response = new ProcessResponse();

        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            response.Token = oRfiRequest.Token;

            // verify the login credentials and set the culture.
            if ((int)oAccess.ManageLogin(response.Token, ref bIsExpired, true) == -1)
            {
                if (bIsExpired)
                    response.Token = string.Empty;
                moBaton.Messages.ProcessStatus = (int)responseCode;
                return response;
            }

            for (i = 0; i < oRfiRequest.rFIs.Count; i++)
            {
                moBaton.Messages.ProcessId = oRfiRequest.rFIs[i].PROCESS_ID!.Value;
                responseCode = bizLogic.UpdateRFIResponse(oRfiRequest.rFIs[i]);
                moBaton.Messages.ProcessStatus = (int)responseCode;
            }//for
        }
        catch (Exception oException)
        {
            moBaton.Messages.Add(oException.Message);
        }
        finally
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            response.ProcessDetails = processList;
            oAccess = null;
            oDiagnostics = null;
            bizLogic = null;
            processList = null;
        }
        return response;
    }

    /// <summary>
    /// Forwards each RFI item to the business layer's AddRFIClarification, with the same token
    /// check and per-item status tagging as the other process methods.
    /// </summary>
    public ProcessResponse AddRFIClarification(RFIRequest oRfiRequest)
    {
        moBaton = new CBaton();
        var bIsExpired = false;

        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var bizLogic = new CRequestForInformation(ref moBaton);
        var processList = new List<ProcessDetail>();

        var responseCode = ReturnCode.Default;
        var i = 0;
        var response = new ProcessResponse();

        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            response.Token = oRfiRequest.Token;

            // verify the login credentials and set the culture.
            if ((int)oAccess.ManageLogin(response.Token, ref bIsExpired, true) == -1)
            {
                if (bIsExpired)
                    response.Token = string.Empty;
                moBaton.Messages.ProcessStatus = (int)responseCode;
                return response;
            }

            for (i = 0; i < oRfiRequest.rFIs.Count; i++)
            {
                moBaton.Messages.ProcessId = oRfiRequest.rFIs[i].PROCESS_ID!.Value;
                responseCode = bizLogic.AddRFIClarification(oRfiRequest.rFIs[i]);
                moBaton.Messages.ProcessStatus = (int)responseCode;
            }//for
        }
        catch (Exception oException)
        {
            moBaton.Messages.Add(oException.Message);
        }
        finally
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            response.ProcessDetails = processList;
            oAccess = null;
            oDiagnostics = null;
            bizLogic = null;
            processList = null;
        }
        return response;
    }

    /// <summary>
    /// Reopens RFIs one item at a time through the business layer and, like CloseRFI, leaves only
    /// the last item's status on the baton.
    /// </summary>
    public ProcessResponse ReOpenRFI(RFIRequest oRfiRequest)
    {
        moBaton = new CBaton();
        var bIsExpired = false;

        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var bizLogic = new CRequestForInformation(ref moBaton);
        var processList = new List<ProcessDetail>();

        var responseCode = ReturnCode.Default;
        var i = 0;
        var response = new ProcessResponse();

        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            response.Token = oRfiRequest.Token;

            // verify the login credentials and set the culture.
            if ((int)oAccess.ManageLogin(response.Token, ref bIsExpired, true) == -1)
            {
                if (bIsExpired)
                    response.Token = string.Empty;
                moBaton.Messages.ProcessStatus = (int)responseCode;
                return response;
            }

            for (i = 0; i < oRfiRequest.rFIs.Count; i++)
            {
                moBaton.Messages.ProcessId = oRfiRequest.rFIs[i].PROCESS_ID!.Value;
                responseCode = bizLogic.ReOpenRFI(oRfiRequest.rFIs[i]);
                moBaton.Messages.ProcessStatus = (int)responseCode;
            }//for
        }
        catch (Exception oException)
        {
            moBaton.Messages.Add(oException.Message);
        }
        finally
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            response.ProcessDetails = processList;
            oAccess = null;
            oDiagnostics = null;
            bizLogic = null;
            processList = null;
        }
        return response;
    }

    /// <summary>
    /// Closes each RFI in the request through the business layer's CloseRFI, in list order.
    /// </summary>
    public ProcessResponse CloseRFI(RFIRequest oRfiRequest)
    {
        moBaton = new CBaton();
        var bIsExpired = false;

        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var bizLogic = new CRequestForInformation(ref moBaton);
        var processList = new List<ProcessDetail>();

        var responseCode = ReturnCode.Default;
        var i = 0;
        var response = new ProcessResponse();

        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            response.Token = oRfiRequest.Token;

            // verify the login credentials and set the culture.
            if ((int)oAccess.ManageLogin(response.Token, ref bIsExpired, true) == -1)
            {
                if (bIsExpired)
                    response.Token = string.Empty;
                moBaton.Messages.ProcessStatus = (int)responseCode;
                return response;
            }

            for (i = 0; i < oRfiRequest.rFIs.Count; i++)
            {
                moBaton.Messages.ProcessId = oRfiRequest.rFIs[i].PROCESS_ID!.Value;
                responseCode = bizLogic.CloseRFI(oRfiRequest.rFIs[i]);
                moBaton.Messages.ProcessStatus = (int)responseCode;
            }//for
        }
        catch (Exception oException)
        {
            moBaton.Messages.Add(oException.Message);
        }
        finally
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            response.ProcessDetails = processList;
            oAccess = null;
            oDiagnostics = null;
            bizLogic = null;
            processList = null;
        }
        return response;
    }

    /// <summary>
    /// Forwards each RFI through the business layer's ForwardRFI. ReplyForwardedRFI below follows
    /// the identical flow for replies.
    /// </summary>
    public ProcessResponse ForwardRFI(RFIRequest oRfiRequest)
    {
        moBaton = new CBaton();
        var bIsExpired = false;

        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var bizLogic = new CRequestForInformation(ref moBaton);
        var processList = new List<ProcessDetail>();

        var responseCode = ReturnCode.Default;
        var i = 0;
        var response = new ProcessResponse();

        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            response.Token = oRfiRequest.Token;

            // verify the login credentials and set the culture.
            if ((int)oAccess.ManageLogin(response.Token, ref bIsExpired, true) == -1)
            {
                if (bIsExpired)
                    response.Token = string.Empty;
                moBaton.Messages.ProcessStatus = (int)responseCode;
                return response;
            }

            for (i = 0; i < oRfiRequest.rFIs.Count; i++)
            {
                moBaton.Messages.ProcessId = oRfiRequest.rFIs[i].PROCESS_ID!.Value;
                responseCode = bizLogic.ForwardRFI(oRfiRequest.rFIs[i]);
                moBaton.Messages.ProcessStatus = (int)responseCode;
            }//for
        }
        catch (Exception oException)
        {
            moBaton.Messages.Add(oException.Message);
        }
        finally
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            response.ProcessDetails = processList;
            oAccess = null;
            oDiagnostics = null;
            bizLogic = null;
            processList = null;
        }
        return response;
    }

    /// <summary>
    /// Passes each RFI to ReplyForwardedRFI. A login failure here, as elsewhere, still runs the
    /// full finally block.
    /// </summary>
    public ProcessResponse ReplyForwardedRFI(RFIRequest oRfiRequest)
    {
        moBaton = new CBaton();
        var bIsExpired = false;

        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var bizLogic = new CRequestForInformation(ref moBaton);
        var processList = new List<ProcessDetail>();

        var responseCode = ReturnCode.Default;
        var i = 0;
        var response = new ProcessResponse();

        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            response.Token = oRfiRequest.Token;

            // verify the login credentials and set the culture.
            if ((int)oAccess.ManageLogin(response.Token, ref bIsExpired, true) == -1)
            {
                if (bIsExpired)
                    response.Token = string.Empty;
                moBaton.Messages.ProcessStatus = (int)responseCode;
                return response;
            }

            for (i = 0; i < oRfiRequest.rFIs.Count; i++)
            {
                moBaton.Messages.ProcessId = oRfiRequest.rFIs[i].PROCESS_ID!.Value;
                responseCode = bizLogic.ReplyForwardedRFI(oRfiRequest.rFIs[i]);
                moBaton.Messages.ProcessStatus = (int)responseCode;
            }//for
        }
        catch (Exception oException)
        {
            moBaton.Messages.Add(oException.Message);
        }
        finally
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            response.ProcessDetails = processList;
            oAccess = null;
            oDiagnostics = null;
            bizLogic = null;
            processList = null;
        }
        return response;
    }
    
    /// <summary>
    /// Returns a list of RFIs as a DataResponse. After the token check it makes one GetRFIList
    /// call, which fills the response passed to it by ref, instead of looping over items.
    /// </summary>
    public DataResponse GetRFIList(DataRequest oDataRequest)
    {
        moBaton = new CBaton();
        // Allocated only when an exception occurs. It carries the exception text as the
        // substitution token for the system-error message.
        List<string> Tokens = null;
        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var dataResponse = new DataResponse();
        var processList = new List<ProcessDetail>();
        var bIsExpired = false;
        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            dataResponse.Token = oDataRequest.Token;

            // Unlike the process methods, a rejected login here sets no ProcessStatus. The
            // response returns with only the token, blank if expired, plus the process details
            // from finally.
            if ((int)oAccess.ManageLogin(dataResponse.Token, ref bIsExpired, true) == -1)
            {
                if (bIsExpired)
                    dataResponse.Token = string.Empty;
                return dataResponse;
            }
            // The business object is built only after the token check passes, so a rejected login
            // never constructs it.
            var rfiManagement = new CRequestForInformation(ref moBaton);

            // The whole query is treated as one process with id 1 and a Default status, since
            // there is no per-item PROCESS_ID to use.
            moBaton.Messages.ProcessId = 1;
            moBaton.Messages.ProcessStatus = (int)ReturnCode.Default;
            // dataResponse goes by ref, so GetRFIList may fill it or swap in a new object. Both
            // the early return and the fall-through run finally and return that same variable.
            if (rfiManagement.GetRFIList(oDataRequest, ref dataResponse) != ReturnCode.Success)
                return dataResponse;
        }
        catch (Exception oException)
        {
            // The exception message is wrapped in the message bank's SystemError message under
            // Modules.Reports before being added to the baton, rather than stored as raw text as
            // in the process methods.
            Tokens = new List<string>();
            Tokens.Add(oException.Message);
            moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Reports, (int)Message.SystemError, Tokens, 1));
        }
        finally
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            // dataResponse is a reference, so this assignment also reaches the object already
            // chosen by an early return inside try.
            dataResponse.ProcessDetails = processList;
            oAccess = null;
            // Setting the parameter to null affects only this method's copy; the caller's request
            // object is unchanged.
            oDataRequest = null;
            oDiagnostics = null;
            processList = null;
        }
        return dataResponse;
    }
    
    /// <summary>
    /// Fetches RFI details with the same single-call pattern as GetRFIList, handing the whole
    /// oDataRequest to the business layer.
    /// </summary>
    public DataResponse GetRFIDetails(DataRequest oDataRequest)
    {
        moBaton = new CBaton();
        List<string> Tokens = null;
        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var dataResponse = new DataResponse();
        var processList = new List<ProcessDetail>();
        var bIsExpired = false;

        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            dataResponse.Token = oDataRequest.Token;

            // A -1 from ManageLogin returns at once with no business call. The token is cleared
            // only if the session expired.
            if ((int)oAccess.ManageLogin(dataResponse.Token, ref bIsExpired, true) == -1)
            {
                if (bIsExpired)
                    dataResponse.Token = string.Empty;
                return dataResponse;
            }
            var rfiManagement = new CRequestForInformation(ref moBaton);

            // Fixed process id 1 with a Default status is set before the call, so the baton is
            // tagged even if GetRFIDetails throws.
            moBaton.Messages.ProcessId = 1;
            moBaton.Messages.ProcessStatus = (int)ReturnCode.Default;
            // Success and failure both end in finally. The difference is only whether the business
            // layer filled dataResponse.
            if (rfiManagement.GetRFIDetails(oDataRequest, ref dataResponse) != ReturnCode.Success)
                return dataResponse;

        }
        catch (Exception oException)
        {
            Tokens = new List<string>();
            Tokens.Add(oException.Message);
            // The message bank builds the system-error text from Tokens, whose single entry is the
            // exception message.
            moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Reports, (int)Message.SystemError, Tokens, 1));
        }
        finally
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            dataResponse.ProcessDetails = processList;
            oAccess = null;
            oDataRequest = null;
            oDiagnostics = null;
            processList = null;
        }
        return dataResponse;
    }
    
    /// <summary>
    /// Loads RFI conversations through one business call after the token check, following the same
    /// flow as the other two Get methods.
    /// </summary>
    public DataResponse GetRFIConversations(DataRequest oDataRequest)
    {
        moBaton = new CBaton();
        List<string> Tokens = null;
        var oAccess = new CAccessControl(ref moBaton);
        var oDiagnostics = new CDiagnostics(ref moBaton);
        var dataResponse = new DataResponse();
        var processList = new List<ProcessDetail>();
        var bIsExpired = false;

        try
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.StartBLMethod);
            dataResponse.Token = oDataRequest.Token;

            if ((int)oAccess.ManageLogin(dataResponse.Token, ref bIsExpired, true) == -1)
            {
                if (bIsExpired)
                    dataResponse.Token = string.Empty;
                return dataResponse;
            }
            var rfiManagement = new CRequestForInformation(ref moBaton);

            moBaton.Messages.ProcessId = 1;
            moBaton.Messages.ProcessStatus = (int)ReturnCode.Default;
            // The ref lets GetRFIConversations populate or replace dataResponse. A non-success
            // code returns it as it stands after that call.
            if (rfiManagement.GetRFIConversations(oDataRequest, ref dataResponse) != ReturnCode.Success)
                return dataResponse;

        }
        catch (Exception oException)
        {
            Tokens = new List<string>();
            Tokens.Add(oException.Message);
            // Wrapped as a SystemError message under Modules.Reports, the same way as in the other
            // Get methods.
            moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Reports, (int)Message.SystemError, Tokens, 1));
        }
        finally
        {
            oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.FinishBLMethod);
            var oTools = new CTools(ref moBaton);
            var utility = new CUtility(ref moBaton);
            utility.ManageScheduledProcess(false);
            oTools.ExitHandler(null, ref processList);
            dataResponse.ProcessDetails = processList;
            oAccess = null;
            oDataRequest = null;
            oDiagnostics = null;
            processList = null;
        }
        // Returns the response after finally has attached the process details and released the
        // local helpers.
        return dataResponse;
    }
}
