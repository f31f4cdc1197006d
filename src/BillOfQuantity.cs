/*
 * Gateway entry points for bill-of-quantity reads and writes. Each one wraps a single
 * CBillOfQuantity call in the same envelope: a fresh CBaton is shared by ref with the access,
 * diagnostics, business and tool objects, the request token is checked with ManageLogin, and the
 * business result is copied into a DataResponse or ProcessResponse. Read methods tag the baton
 * with process id 1 and return the business layer's DataList, or a response it fills by ref. Write
 * methods tag it with a PROCESS_ID from the request, or a fixed bulk-import id. Exceptions become
 * baton messages instead of being rethrown, and every finally block has ExitHandler fill the
 * ProcessDetails returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Wrench_DataContract.Utilities;
using Wrench_BizLogic.Services;
using Wrench_BizLogic;
using Wrench_Utilities;
using Wrench_MessageBank;
using Wrench_Shared;
using Wrench_DataContract.BillOfQuantity;
namespace Wrench_Gateway
{
    /// <summary>
    /// To get the GateWay  for Bill of Quantity Management
    /// </summary>
    public class BillOfQuantity
    {
        /// <summary>
        /// Per-call context for every helper of one request. Each public method replaces it with a
        /// new CBaton before building anything, and the helpers are constructed on that same baton
        /// by ref. Messages, ProcessId and ProcessStatus set during the call are therefore on it
        /// when ExitHandler runs in the finally block. Between calls it holds whatever the most
        /// recent call on this instance left.
        /// </summary>
        CBaton moBaton;

        /// <summary>
        /// Function to get BOQ Details
        /// </summary>
        /// <param name="oDataRequest">contains information regarding BOQ Id</param>
        /// <returns>Details of the BOQ.</returns>
        public Wrench_DataContract.Utilities.DataResponse GetBOQDetails(DataRequest oDataRequest)
        {
            // The baton is created first because every helper below is constructed from it. Moving
            // a helper's construction above this line would hand it the previous call's baton
            // instead.
            moBaton = new CBaton();
            var oAccessControl = new CAccessControl(ref moBaton);
            var oDiagnostics = new CDiagnostics(ref moBaton);
            var oDataResponse = new Wrench_DataContract.Utilities.DataResponse();
            // Left null until access is granted, so a denied request never constructs the business
            // object.
            CBillOfQuantity oBOQ = null;
            List<string> lsParam = null;
            var oProcessDetails = new List<Wrench_DataContract.Utilities.ProcessDetail>();
            String sLoggedInName = string.Empty;
            // Set by ManageLogin through ref. When it is true on denial, the response token is
            // blanked instead of echoed back.
            bool bNewToken = false;
            try
            {
                // Pairs with the End call in finally, which runs on every exit path, including the
                // early return and a caught exception.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // Copied before the check so the login call and the response use the same value.
                // On success the token goes back unchanged, because only DataList is taken from
                // the business result.
                oDataResponse.Token = oDataRequest.Token;

                //Verify access rights of the user

                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bNewToken, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL) == CEnumerator.ReturnCode.AccessDenied)
                {
                    // Only an AccessDenied result stops the call; any other code from ManageLogin
                    // proceeds. The check asks for ALL modules and ALL submodules.
                    if (bNewToken == true)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    // Returning here still runs the finally block. The denied response therefore
                    // still gets ProcessDetails from ExitHandler, but DataList is never assigned
                    // on this path.
                    return oDataResponse;
                }

                // Built only after access is granted, on the same baton, so messages it raises
                // land where ExitHandler will read them.
                oBOQ = new CBillOfQuantity(ref moBaton);
                // ProcessId 1 and the MetaData status are put on the baton before the query, so
                // they are already in place for anything the query records and for ExitHandler
                // afterwards.
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.MetaData;

                // Only DataList is copied from the business result; any other members of the
                // returned object are dropped, since the gateway sets token and process details
                // itself.
                oDataResponse.DataList = oBOQ.GetBOQDetails(oDataRequest).DataList;

            }
            catch (Exception ex)
            {
                // The exception is swallowed. Its message becomes the single parameter of common
                // message 1, which is added to the baton so ExitHandler can report it, and the
                // response goes back with whatever DataList was assigned, normally none.
                lsParam = new List<string>(1);
                lsParam.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.COMMON, 1, lsParam), "", -1, -1);
            }
            finally
            {
                // Diagnosis End runs first, then scheduled processing, then ExitHandler.
                // ExitHandler fills oProcessDetails, which has to be attached to the response
                // before the local is cleared below.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                var oTools = new CTools(ref moBaton);
                // A throwaway CUtility on the same baton; ManageScheduledProcess(false) is always
                // called before ExitHandler.
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                // ExitHandler gets a null first argument and the list by ref. Whatever it leaves
                // in oProcessDetails becomes the response's ProcessDetails.
                oTools.ExitHandler(null, ref oProcessDetails);
                oDataResponse.ProcessDetails = oProcessDetails;

                // Clearing these locals leaves the response intact, because it already holds the
                // list reference. Nulling the parameter oDataRequest changes only this method's
                // copy, not the caller's object.
                oDiagnostics = null;
                oDataRequest = null;
                oAccessControl = null;
                oProcessDetails = null;
                oBOQ = null;
            }
            // Reached after a normal run or a caught exception; the denied path returned the same
            // object earlier.
            return oDataResponse;
        }

        /// <summary>
        /// Function to Manage Bill of Quantity
        /// </summary>
        /// <param name="oBOQItemRequest">Information regarding upsert of BOQ items.</param>
        /// <returns>ProcessResponse object which provides the process details</returns>
        public ProcessResponse ManageBOQ(BOQItemRequest oBOQItemRequest)
        {
            moBaton = new CBaton();
            bool bNewToken = false;
            var DebugData = string.Empty;
            var sLogName = string.Empty;
            var sLoggedInName = string.Empty;
            var oAccessControl = new CAccessControl(ref moBaton);
            var oDiagnostics = new CDiagnostics(ref moBaton);
            // Unlike the read methods, the business object is created before the access check, on
            // this call's fresh baton.
            var oBOQ = new CBillOfQuantity(ref moBaton);
            var oProcessDetails = new List<ProcessDetail>();
            // Holds UnHandledException until the loop overwrites it, so that is the status
            // recorded if access is denied.
            var enReturnCode = CEnumerator.ReturnCode.UnHandledException;
            List<string> lsParam = new List<string>();
            var iNotificationTypeId = 0;
            var oProcessResponse = new ProcessResponse();
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The response echoes the request token; the login check below reads it from here.
                oProcessResponse.Token = oBOQItemRequest.Token; ;

                if (oAccessControl.ManageLogin(oProcessResponse.Token, ref bNewToken, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL) == CEnumerator.ReturnCode.AccessDenied)
                {
                    if (bNewToken == true)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    // Denial here also writes a status to the baton, which the read methods do not
                    // do. enReturnCode is still UnHandledException at this point.
                    moBaton.Messages.ProcessStatus = (int)enReturnCode;
                    return oProcessResponse;
                }

                // If at least one item is marked Remove, the whole list goes through
                // ReOrderBOQItems and the request's list is replaced with the returned order
                // before any item is processed. Lists with no removals are processed in the order
                // sent.
                if ((oBOQItemRequest.boqItem.Where(x => x.boqItemDetails.OPERATION_ID == (int)CEnumerator.Operation.Remove).ToList()).Count > 0)
                {
                    oBOQItemRequest.boqItem = oBOQ.ReOrderBOQItems(oBOQItemRequest.boqItem);
                }

                // Each item is its own business call, in list order. A caught exception stops the
                // remaining items, while entries already added to ObjectInfo stay in the response.
                for (int i = 0; i < oBOQItemRequest.boqItem.Count; i++)
                {
                    // ProcessId is switched to the current item's PROCESS_ID before its call, so
                    // anything recorded for that item carries its id.
                    moBaton.Messages.ProcessId = (int)oBOQItemRequest.boqItem[i].PROCESS_ID;
                    enReturnCode = oBOQ.ManageBOQ(oBOQItemRequest.boqItem[i]);
                    // Created lazily on the first item. With an empty item list it stays as a new
                    // ProcessResponse has it, and ProcessStatus is never set in the loop.
                    if (oProcessResponse.ObjectInfo == null)
                        oProcessResponse.ObjectInfo = new List<ObjectInfo>();

                    // An entry is added for every item, whatever its return code. BOQ_ITEM_ID is
                    // read after ManageBOQ returns, and a null id becomes -1. Example: items with
                    // ids null and 42 and PROCESS_IDs 7 and 8 yield {-1, 7} and {42, 8}.
                    oProcessResponse.ObjectInfo.Add(new ObjectInfo()
                    {
                        ObjectId = (oBOQItemRequest.boqItem[i].boqItemDetails.BOQ_ITEM_ID == null) ? -1 : Convert.ToInt32(oBOQItemRequest.boqItem[i].boqItemDetails.BOQ_ITEM_ID),
                        ProcessId = Convert.ToInt32(oBOQItemRequest.boqItem[i].PROCESS_ID)
                    });
                    // Overwritten on every pass, so the baton ends with the last item's code.
                    // Example: a failure for item 1 followed by SUCCESS for item 2 leaves SUCCESS.
                    moBaton.Messages.ProcessStatus = (int)enReturnCode;
                }

            }
            catch (Exception ex)
            {
                // Write methods add the raw exception message, instead of wrapping it in common
                // message 1 as the read methods do.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                var oTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref oProcessDetails);
                // Attached before the local is nulled; the response keeps the list reference
                // afterwards.
                oProcessResponse.ProcessDetails = oProcessDetails;
                oAccessControl = null;
                oDiagnostics = null;
                oBOQ = null;
                oProcessDetails = null;
            }
            // The per-item outcomes are in ObjectInfo, and the baton's final state is in
            // ProcessDetails.
            return oProcessResponse;
        }

        /// <summary>
        /// Function to bulk import Bill of Quantity
        /// </summary>
        /// <param name="oBOQItemRequest">Information regarding the BOQ items to import.</param>
        /// <returns>ProcessResponse object which provides the process details</returns>
        public ProcessResponse BulkImportBOQ(BOQItemRequest oBOQItemRequest)
        {
            moBaton = new CBaton();
            bool bNewToken = false;
            var DebugData = string.Empty;
            var sLogName = string.Empty;
            var sLoggedInName = string.Empty;
            var oAccessControl = new CAccessControl(ref moBaton);
            var oDiagnostics = new CDiagnostics(ref moBaton);
            var oBOQ = new CBillOfQuantity(ref moBaton);
            var oProcessDetails = new List<ProcessDetail>();
            var enReturnCode = CEnumerator.ReturnCode.UnHandledException;
            List<string> lsParam = new List<string>();
            // The bulk import is tagged with one fixed functionality id, not with PROCESS_IDs from
            // the items.
            var iProcessId = (int)CEnumerator.Functionality.BillOfQuantity_BulkImport;
            var oProcessResponse = new ProcessResponse();
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The token is checked straight from the request, and no token is put on the
                // response beforehand. On denial it is blanked when bNewToken is true, and
                // otherwise left as a new ProcessResponse has it.
                if (oAccessControl.ManageLogin(oBOQItemRequest.Token, ref bNewToken, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL) == CEnumerator.ReturnCode.AccessDenied)
                {
                    if (bNewToken == true)
                    {
                        oProcessResponse.Token = String.Empty;
                    }
                    // As in ManageBOQ, a denial records the untouched UnHandledException code as
                    // the status.
                    moBaton.Messages.ProcessStatus = (int)enReturnCode;
                    return oProcessResponse;
                }
                // Set only after access is granted.
                moBaton.Messages.ProcessId = iProcessId;

                // The business layer builds the whole response, so the object created above is
                // replaced, and the token is added afterwards. If this call throws, the original
                // empty response is the one returned.
                oProcessResponse = oBOQ.BulkImportBOQ(oBOQItemRequest);
                oProcessResponse.Token = oBOQItemRequest.Token;
            }
            catch (Exception ex)
            {
                // Raw message, as in the other write methods.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                var oTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref oProcessDetails);
                // This overwrites any ProcessDetails the business layer's response carried with
                // the list from ExitHandler.
                oProcessResponse.ProcessDetails = oProcessDetails;
                oAccessControl = null;
                oDiagnostics = null;
                oBOQ = null;
                oProcessDetails = null;
            }
            // Returns the business layer's response, or the empty one if the import never
            // completed.
            return oProcessResponse;
        }

        /// <summary>
        /// Function to get BOQ List
        /// </summary>
        /// <param name="oDataRequest">contains information regarding BOQ Id</param>
        /// <returns>List of the BOQs.</returns>
        public Wrench_DataContract.Utilities.DataResponse GetBOQList(DataRequest oDataRequest)
        {
            // Same envelope as GetBOQDetails; only the business call differs.
            moBaton = new CBaton();
            var oAccessControl = new CAccessControl(ref moBaton);
            var oDiagnostics = new CDiagnostics(ref moBaton);
            var oDataResponse = new Wrench_DataContract.Utilities.DataResponse();
            CBillOfQuantity oBOQ = null;
            List<string> lsParam = null;
            var oProcessDetails = new List<Wrench_DataContract.Utilities.ProcessDetail>();
            String sLoggedInName = string.Empty;
            bool bNewToken = false;
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                oDataResponse.Token = oDataRequest.Token;

                //Verify access rights of the user

                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bNewToken, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL) == CEnumerator.ReturnCode.AccessDenied)
                {
                    // On denial the token is blanked only for a new token, and no DataList is set.
                    if (bNewToken == true)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                oBOQ = new CBillOfQuantity(ref moBaton);
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.MetaData;

                // Only DataList of the GetBOQList result is copied onto the response.
                oDataResponse.DataList = oBOQ.GetBOQList(oDataRequest).DataList;

            }
            catch (Exception ex)
            {
                // Wrapped in common message 1 as in GetBOQDetails; the caller gets the response
                // without an exception.
                lsParam = new List<string>(1);
                lsParam.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.COMMON, 1, lsParam), "", -1, -1);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                var oTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref oProcessDetails);
                // Attached before the local is nulled below.
                oDataResponse.ProcessDetails = oProcessDetails;

                oDiagnostics = null;
                oDataRequest = null;
                oAccessControl = null;
                oProcessDetails = null;
                oBOQ = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// Function to Get BOQ Item Details
        /// </summary>
        /// <param name="oDataRequest">Information regarding the BOQ item</param>
        /// <returns>BOQ item details</returns>
        public Wrench_DataContract.Utilities.DataResponse GetBOQItemDetails(DataRequest oDataRequest)
        {
            // Unlike GetBOQDetails, the business object is a local inside try, and the response is
            // filled by ref instead of copied from a DataList.
            moBaton = new CBaton();
            var oAccessControl = new CAccessControl(ref moBaton);
            var oDiagnostics = new CDiagnostics(ref moBaton);
            var oDataResponse = new Wrench_DataContract.Utilities.DataResponse();
            List<string> lsParam = null;
            var oProcessDetails = new List<Wrench_DataContract.Utilities.ProcessDetail>();
            String sLoggedInName = string.Empty;
            bool bNewToken = false;
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                oDataResponse.Token = oDataRequest.Token;

                //Verify access rights of the user

                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bNewToken, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL) == CEnumerator.ReturnCode.AccessDenied)
                {
                    // The denied path returns before any business object exists.
                    if (bNewToken == true)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                var oBOQ = new CBillOfQuantity(ref moBaton);
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.MetaData;
                // The response is passed by ref, so the business layer can write into it, or
                // replace it, after the token was set. A non-SUCCESS result returns at once;
                // finally still runs, and the same variable is returned either way.
                if (oBOQ.GetBOQItemDetails(oDataRequest, ref oDataResponse) != CEnumerator.ReturnCode.SUCCESS)
                    return oDataResponse;

            }
            catch (Exception ex)
            {
                lsParam = new List<string>(1);
                lsParam.Add(ex.Message);
                // Added to the baton, so ExitHandler can report it in ProcessDetails.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.COMMON, 1, lsParam), "", -1, -1);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                var oTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref oProcessDetails);
                // Applied to whichever object oDataResponse refers to after the by-ref call.
                oDataResponse.ProcessDetails = oProcessDetails;

                // There is no oBOQ to clear here, because it is scoped inside the try block.
                oDiagnostics = null;
                oDataRequest = null;
                oAccessControl = null;
                oProcessDetails = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// Function to Get BOQ Header List
        /// </summary>
        /// <param name="oDataRequest">Info regarding the BOQ headers</param>
        /// <returns>BOQ header list</returns>
        public Wrench_DataContract.Utilities.DataResponse GetBOQHeaderList(DataRequest oDataRequest)
        {
            // Same envelope as GetBOQDetails, calling GetBOQHeaderList.
            moBaton = new CBaton();
            var oAccessControl = new CAccessControl(ref moBaton);
            var oDiagnostics = new CDiagnostics(ref moBaton);
            var oDataResponse = new Wrench_DataContract.Utilities.DataResponse();
            CBillOfQuantity oBOQ = null;
            List<string> lsParam = null;
            var oProcessDetails = new List<Wrench_DataContract.Utilities.ProcessDetail>();
            string sLoggedInName = string.Empty;
            bool bNewToken = false;
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                oDataResponse.Token = oDataRequest.Token;

                //Verify access rights of the user

                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bNewToken, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL) == CEnumerator.ReturnCode.AccessDenied)
                {
                    if (bNewToken == true)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                oBOQ = new CBillOfQuantity(ref moBaton);
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.MetaData;

                // Only the DataList of the header list result is kept.
                oDataResponse.DataList = oBOQ.GetBOQHeaderList(oDataRequest).DataList;

            }
            catch (Exception ex)
            {
                lsParam = new List<string>(1);
                lsParam.Add(ex.Message);
                // Swallowed as in the other read methods.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.COMMON, 1, lsParam), "", -1, -1);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                var oTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref oProcessDetails);
                // ProcessDetails come from ExitHandler, not from the business result.
                oDataResponse.ProcessDetails = oProcessDetails;

                oDiagnostics = null;
                oDataRequest = null;
                oAccessControl = null;
                oProcessDetails = null;
                oBOQ = null;
            }
            return oDataResponse;
        }


        /// <summary>
        /// Function to Get BOQ Header Details
        /// </summary>
        /// <param name="oDataRequest">Info regarding the BOQ header</param>
        /// <returns>BOQ header details</returns>
        public Wrench_DataContract.Utilities.DataResponse GetBOQHeaderDetails(DataRequest oDataRequest)
        {
            // Same envelope as GetBOQDetails, calling GetBOQHeaderDetails.
            moBaton = new CBaton();
            var oAccessControl = new CAccessControl(ref moBaton);
            var oDiagnostics = new CDiagnostics(ref moBaton);
            var oDataResponse = new Wrench_DataContract.Utilities.DataResponse();
            CBillOfQuantity oBOQ = null;
            List<string> lsParam = null;
            var oProcessDetails = new List<Wrench_DataContract.Utilities.ProcessDetail>();
            string sLoggedInName = string.Empty;
            bool bNewToken = false;
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                oDataResponse.Token = oDataRequest.Token;

                //Verify access rights of the user

                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bNewToken, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL) == CEnumerator.ReturnCode.AccessDenied)
                {
                    if (bNewToken == true)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                oBOQ = new CBillOfQuantity(ref moBaton);
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.MetaData;

                // Only the DataList of the header details result is kept.
                oDataResponse.DataList = oBOQ.GetBOQHeaderDetails(oDataRequest).DataList;

            }
            catch (Exception ex)
            {
                lsParam = new List<string>(1);
                lsParam.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.COMMON, 1, lsParam), "", -1, -1);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                var oTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref oProcessDetails);
                // Attached before the local is nulled below.
                oDataResponse.ProcessDetails = oProcessDetails;

                oDiagnostics = null;
                oDataRequest = null;
                oAccessControl = null;
                oProcessDetails = null;
                oBOQ = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// Function to Revise BOQ
        /// </summary>
        /// <param name="oBOQRevisionRequest">Information regarding BOQ ID, PROCESS ID </param>
        /// <returns>ProcessResponse object which provides the process details</returns>
        public ProcessResponse ReviseBOQ(BOQRevisionRequest oBOQRevisionRequest)
        {
            // Writes one revision. Unlike ManageBOQ, object info is reported only on success.
            moBaton = new CBaton();
            bool bNewToken = false;
            var DebugData = string.Empty;
            var sLogName = string.Empty;
            var sLoggedInName = string.Empty;
            var oAccessControl = new CAccessControl(ref moBaton);
            var oDiagnostics = new CDiagnostics(ref moBaton);
            var oBOQ = new CBillOfQuantity(ref moBaton);
            var oProcessDetails = new List<ProcessDetail>();
            var enReturnCode = CEnumerator.ReturnCode.UnHandledException;
            List<string> lsParam = new List<string>();
            var iNotificationTypeId = 0;
            var oProcessResponse = new ProcessResponse();
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The response echoes the request token; the login check below reads it from here.
                oProcessResponse.Token = oBOQRevisionRequest.Token; ;

                if (oAccessControl.ManageLogin(oProcessResponse.Token, ref bNewToken, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL) == CEnumerator.ReturnCode.AccessDenied)
                {
                    if (bNewToken == true)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    // Records the initial UnHandledException code as the status of a denied
                    // request.
                    moBaton.Messages.ProcessStatus = (int)enReturnCode;
                    return oProcessResponse;
                }

                // Tagged with the revision's own PROCESS_ID before the business call.
                moBaton.Messages.ProcessId = (int)oBOQRevisionRequest.boQRevision.PROCESS_ID;
                enReturnCode = oBOQ.ReviseBOQ(oBOQRevisionRequest.boQRevision);
                // Failures add no ObjectInfo entry; their code is still recorded as the status
                // below.
                if (enReturnCode == CEnumerator.ReturnCode.SUCCESS)
                {
                    if (oProcessResponse.ObjectInfo == null)
                        oProcessResponse.ObjectInfo = new List<ObjectInfo>();

                    // BOQ_ID.Value throws InvalidOperationException if BOQ_ID has no value. That
                    // exception would land in the catch below and drop the entry, so a successful
                    // revision needs BOQ_ID set.
                    oProcessResponse.ObjectInfo.Add(new ObjectInfo()
                    {
                        ObjectId = Convert.ToInt32(oBOQRevisionRequest.boQRevision.BOQ_ID.Value),
                        ProcessId = Convert.ToInt32(oBOQRevisionRequest.boQRevision.PROCESS_ID)
                    });
                }
                // Set for both success and failure, after the ObjectInfo step.
                moBaton.Messages.ProcessStatus = (int)enReturnCode;


            }
            catch (Exception ex)
            {
                // Raw message, as in ManageBOQ.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                var oTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref oProcessDetails);
                oProcessResponse.ProcessDetails = oProcessDetails;
                oAccessControl = null;
                oDiagnostics = null;
                oBOQ = null;
                oProcessDetails = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// Function to remove BOQ Revision.
        /// </summary>
        /// <param name="oBOQRevisionRequest">Information regarding Remove BOQ</param>
        /// <returns>ProcessResponse object which provides the process details</returns>
        public ProcessResponse RemoveBOQRevision(BOQRevisionRequest oBOQRevisionRequest)
        {
            // Same flow as ReviseBOQ, but for removing a revision.
            moBaton = new CBaton();
            bool bNewToken = false;
            var DebugData = string.Empty;
            var sLogName = string.Empty;
            var sLoggedInName = string.Empty;
            var oAccessControl = new CAccessControl(ref moBaton);
            var oDiagnostics = new CDiagnostics(ref moBaton);
            var oBOQ = new CBillOfQuantity(ref moBaton);
            var oProcessDetails = new List<ProcessDetail>();
            var enReturnCode = CEnumerator.ReturnCode.UnHandledException;
            List<string> lsParam = new List<string>();
            var iNotificationTypeId = 0;
            var oProcessResponse = new ProcessResponse();
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                oProcessResponse.Token = oBOQRevisionRequest.Token; ;

                if (oAccessControl.ManageLogin(oProcessResponse.Token, ref bNewToken, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL) == CEnumerator.ReturnCode.AccessDenied)
                {
                    if (bNewToken == true)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)enReturnCode;
                    return oProcessResponse;
                }

                // Tagged with the revision's PROCESS_ID before the business call.
                moBaton.Messages.ProcessId = (int)oBOQRevisionRequest.boQRevision.PROCESS_ID;
                enReturnCode = oBOQ.RemoveBOQRevision(oBOQRevisionRequest.boQRevision);
                // Only success adds an ObjectInfo entry.
                if (enReturnCode == CEnumerator.ReturnCode.SUCCESS)
                {
                    if (oProcessResponse.ObjectInfo == null)
                        oProcessResponse.ObjectInfo = new List<ObjectInfo>();

                    // Reports BOQ_REV_ID, not BOQ_ID as ReviseBOQ does; .Value needs it to be set.
                    oProcessResponse.ObjectInfo.Add(new ObjectInfo()
                    {
                        ObjectId = Convert.ToInt32(oBOQRevisionRequest.boQRevision.BOQ_REV_ID.Value),
                        ProcessId = Convert.ToInt32(oBOQRevisionRequest.boQRevision.PROCESS_ID)
                    });
                }
                // The business result is recorded whatever it was.
                moBaton.Messages.ProcessStatus = (int)enReturnCode;


            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                var oTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref oProcessDetails);
                oProcessResponse.ProcessDetails = oProcessDetails;
                oAccessControl = null;
                oDiagnostics = null;
                oBOQ = null;
                oProcessDetails = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// Function to Get BOQ Revision List.
        /// </summary>
        /// <param name="oDataRequest">Info regarding the BOQ</param>
        /// <returns>BOQ revision list</returns>
        public Wrench_DataContract.Utilities.DataResponse GetBOQRevisionList(DataRequest oDataRequest)
        {
            // Same envelope as GetBOQDetails, calling GetBOQRevisionList.
            moBaton = new CBaton();
            var oAccessControl = new CAccessControl(ref moBaton);
            var oDiagnostics = new CDiagnostics(ref moBaton);
            var oDataResponse = new Wrench_DataContract.Utilities.DataResponse();
            CBillOfQuantity oBOQ = null;
            List<string> lsParam = null;
            var oProcessDetails = new List<Wrench_DataContract.Utilities.ProcessDetail>();
            string sLoggedInName = string.Empty;
            bool bNewToken = false;
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                oDataResponse.Token = oDataRequest.Token;

                //Verify access rights of the user

                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bNewToken, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL) == CEnumerator.ReturnCode.AccessDenied)
                {
                    if (bNewToken == true)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                oBOQ = new CBillOfQuantity(ref moBaton);
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.MetaData;

                // Only DataList of the revision list result is copied.
                oDataResponse.DataList = oBOQ.GetBOQRevisionList(oDataRequest).DataList;

            }
            catch (Exception ex)
            {
                lsParam = new List<string>(1);
                lsParam.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.COMMON, 1, lsParam), "", -1, -1);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                var oTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref oProcessDetails);
                // Attached before the local is nulled.
                oDataResponse.ProcessDetails = oProcessDetails;

                oDiagnostics = null;
                oDataRequest = null;
                oAccessControl = null;
                oProcessDetails = null;
                oBOQ = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// Function to Get BOQ Revision BOQ Item Details.
        /// </summary>
        /// <param name="oDataRequest">Info regarding the BOQ revision</param>
        /// <returns>BOQ revision item details</returns>
        public Wrench_DataContract.Utilities.DataResponse GetBOQRevisionItemDetails(DataRequest oDataRequest)
        {
            // Same envelope as GetBOQDetails, calling GetBOQRevisionItemDetails.
            moBaton = new CBaton();
            var oAccessControl = new CAccessControl(ref moBaton);
            var oDiagnostics = new CDiagnostics(ref moBaton);
            var oDataResponse = new Wrench_DataContract.Utilities.DataResponse();
            CBillOfQuantity oBOQ = null;
            List<string> lsParam = null;
            var oProcessDetails = new List<Wrench_DataContract.Utilities.ProcessDetail>();
            string sLoggedInName = string.Empty;
            bool bNewToken = false;
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                oDataResponse.Token = oDataRequest.Token;

                //Verify access rights of the user

                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bNewToken, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL) == CEnumerator.ReturnCode.AccessDenied)
                {
                    if (bNewToken == true)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                oBOQ = new CBillOfQuantity(ref moBaton);
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.MetaData;

                // Only the DataList of the revision item details result is copied.
                oDataResponse.DataList = oBOQ.GetBOQRevisionItemDetails(oDataRequest).DataList;

            }
            catch (Exception ex)
            {
                lsParam = new List<string>(1);
                lsParam.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.COMMON, 1, lsParam), "", -1, -1);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                var oTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref oProcessDetails);
                // Attached before the local is nulled.
                oDataResponse.ProcessDetails = oProcessDetails;

                oDiagnostics = null;
                oDataRequest = null;
                oAccessControl = null;
                oProcessDetails = null;
                oBOQ = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// Function to Get BOQ Item List For Process Order.
        /// </summary>
        /// <param name="oDataRequest">Info regarding the process order</param>
        /// <returns>BOQ item list</returns>
        public Wrench_DataContract.Utilities.DataResponse GetOrderBOQItemList(DataRequest oDataRequest)
        {
            // Same envelope as GetBOQDetails, calling GetOrderBOQItemList.
            moBaton = new CBaton();
            var oAccessControl = new CAccessControl(ref moBaton);
            var oDiagnostics = new CDiagnostics(ref moBaton);
            var oDataResponse = new Wrench_DataContract.Utilities.DataResponse();
            CBillOfQuantity oBOQ = null;
            List<string> lsParam = null;
            var oProcessDetails = new List<Wrench_DataContract.Utilities.ProcessDetail>();
            string sLoggedInName = string.Empty;
            bool bNewToken = false;
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                oDataResponse.Token = oDataRequest.Token;

                //Verify access rights of the user

                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bNewToken, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL) == CEnumerator.ReturnCode.AccessDenied)
                {
                    if (bNewToken == true)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                oBOQ = new CBillOfQuantity(ref moBaton);
                // Only ProcessId is set before this query; ProcessStatus stays as the new baton
                // has it, unlike the other read methods.
                moBaton.Messages.ProcessId = 1;

                // Only DataList of the order item list result is copied.
                oDataResponse.DataList = oBOQ.GetOrderBOQItemList(oDataRequest).DataList;

            }
            catch (Exception ex)
            {
                lsParam = new List<string>(1);
                lsParam.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.COMMON, 1, lsParam), "", -1, -1);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                var oTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref oProcessDetails);
                // Attached before the local is nulled.
                oDataResponse.ProcessDetails = oProcessDetails;

                oDiagnostics = null;
                oDataRequest = null;
                oAccessControl = null;
                oProcessDetails = null;
                oBOQ = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// Function to Get BOQ Hierarchy
        /// </summary>
        /// <param name="oDataRequest">Info regarding the BOQ</param>
        /// <returns>BOQ item hierarchy</returns>
        public Wrench_DataContract.Utilities.DataResponse GetBOQItemHierarchy(DataRequest oDataRequest)
        {
            // Same by-ref pattern as GetBOQItemDetails, calling GetBOQItemHierarchy.
            moBaton = new CBaton();
            var oAccessControl = new CAccessControl(ref moBaton);
            var oDiagnostics = new CDiagnostics(ref moBaton);
            var oDataResponse = new Wrench_DataContract.Utilities.DataResponse();
            List<string> lsParam = null;
            var oProcessDetails = new List<Wrench_DataContract.Utilities.ProcessDetail>();
            String sLoggedInName = string.Empty;
            bool bNewToken = false;
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                oDataResponse.Token = oDataRequest.Token;

                //Verify access rights of the user

                if (oAccessControl.ManageLogin(oDataResponse.Token, ref bNewToken, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.ALL) == CEnumerator.ReturnCode.AccessDenied)
                {
                    if (bNewToken == true)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                var oBOQ = new CBillOfQuantity(ref moBaton);
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.MetaData;
                // The hierarchy is written into the response by ref. A non-SUCCESS result returns
                // early, but finally still attaches ProcessDetails to the same object.
                if (oBOQ.GetBOQItemHierarchy(oDataRequest, ref oDataResponse) != CEnumerator.ReturnCode.SUCCESS)
                    return oDataResponse;

            }
            catch (Exception ex)
            {
                lsParam = new List<string>(1);
                lsParam.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.COMMON, 1, lsParam), "", -1, -1);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                var oTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref oProcessDetails);
                // Applies to the object oDataResponse refers to after the by-ref call.
                oDataResponse.ProcessDetails = oProcessDetails;

                oDiagnostics = null;
                oDataRequest = null;
                oAccessControl = null;
                oProcessDetails = null;
            }
            // The response carries whatever the hierarchy call wrote, plus token and
            // ProcessDetails.
            return oDataResponse;
        }

    }
}
