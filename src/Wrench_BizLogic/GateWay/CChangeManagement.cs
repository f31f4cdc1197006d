/*
 * Exposes change-request operations as entry points that check a session token, work through each
 * batch entry and hand it to the business-layer Wrench_BizLogic.CChangeManagement, then collect
 * the resulting messages into the response. Every public method creates a new CBaton, stores it in
 * moBaton and passes it by ref to the access, diagnostics and business objects, so they all share
 * one message store for the call. Write operations set Messages.ProcessId before each entry and
 * ProcessStatus after it. Read operations set one status. A finally block closes diagnostics and
 * turns baton messages into ProcessDetails, including on early returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Wrench_BizLogic;
using Wrench_DataContract;
using Wrench_Shared;
using Wrench_Utilities;
using System.Data;
using Wrench_MessageBank;
using DataContract = Wrench_DataContract;

namespace Wrench_BizLogic.GateWay
{
    /// <summary>
    /// CChangeManagement class containing CR.
    /// </summary>
    public class CChangeManagement
    {
        /// <summary>
        /// Class variable for baton
        /// </summary>
        CBaton moBaton;

        //------------------------------------------------------ CR ---------------------------------------------------

        /// <summary>
        /// To Create CR
        /// </summary>
        /// <param name="oCRRequest">CRRequest</param>
        /// <returns>ProcessResponse</returns>
        public DataContract.Utilities.ProcessResponse CreateCR(DataContract.ChangeManagement.CRRequest oCRRequest)
        {
            // Starts as OperationFailed and is overwritten by each entry's business call. With an
            // empty changeRequest list the loop never runs, and no ProcessStatus is written after
            // the login check.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            // A new baton is created for every call and replaces the field. The access, business
            // and diagnostics objects below all receive it by ref. Messages from login,
            // diagnostics and the create step therefore end up in the one store that ExitHandler
            // reads in the finally block.
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            // This is the business-layer class of the same name in the Wrench_BizLogic namespace,
            // not this gateway. It supplies the input schema through GetSchemaCreateCR and
            // performs the create on the filled DataSet.
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);
            // Shares the call's baton, so the start and end diagnosis triggers below are tied to
            // this request's messages.
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);

            DataContract.Utilities.ProcessResponse oProcessResponse = new DataContract.Utilities.ProcessResponse();

            // Stays empty until the finally block. There ExitHandler fills it from the baton's
            // messages, and it is then attached to the response as ProcessDetails.
            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();
            List<string> strParam = null;

            bool isTokenDestroyed = false;
            // j walks the batch entries, iHead the CR objects of one entry, i the change requests
            // of one object, and iProp the entry's custom properties. Each count variable is reset
            // to zero before its own loop, so a count left over from an earlier entry or object is
            // never reused.
            int i, j, intReqCount = 0, intObjCount = 0, iHead, iProp, int_cust_data_count = 0, intProcessId;

            DataSet oValDS = null;
            DataRow nRow = null;

            try
            {
                // Marks the start of the interface call. The matching end trigger runs in finally,
                // so the two are paired even when login fails and the method returns early.
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                // The incoming token is copied back by default. It changes only when login reports
                // that it was destroyed.
                oProcessResponse.Token = oCRRequest.Token;

                // The token is validated before any batch work, so on OperationFailed nothing is
                // created. isTokenDestroyed comes back through ref and decides whether the
                // returned token is blanked.
                if (oCommonBizLogic.ManageLogin(oProcessResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    // A destroyed token goes back to the caller as an empty string instead of the
                    // one that was sent.
                    if (isTokenDestroyed)
                        oProcessResponse.Token = string.Empty;


                    // Recorded before any entry's PROCESS_ID has been set. The return still passes
                    // through finally, so ProcessDetails is filled with the login messages before
                    // the caller gets the response.
                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oProcessResponse;
                }

                // One schema DataSet is fetched per call, emptied and filled for every batch entry. All
                // input tables (INPUT_MAIN, INPUT_CR_OBJECTS, INPUT_CR_REQUESTS,
                // CR_CUSTOM_PROPERTY) are reached by name, so the schema must contain those table
                // names.
                oValDS = oCRMgmt.GetSchemaCreateCR();

                //For Batch Purpose
                for (j = 0; j < oCRRequest.changeRequest.Count; j++)
                {
                    // Convert.ToInt32 turns the entry's PROCESS_ID into the integer that is
                    // written to the baton and to every row built for this entry. That gives
                    // INPUT_MAIN, object, request and custom-property rows one shared key per
                    // entry.
                    intProcessId = Convert.ToInt32(oCRRequest.changeRequest[j].PROCESS_ID);
                    // Set before the entry's rows are built and before the business call. The
                    // status written at the end of this pass then belongs to the same entry.
                    moBaton.Messages.ProcessId = intProcessId;

                    // Rows are built only when the schema came back with at least one table.
                    // Otherwise no rows are filled, and the business call below still receives
                    // oValDS as it is.
                    if (oValDS != null && oValDS.Tables.Count > 0)
                    {
                        // DataSet.Clear removes every row from all tables but keeps the columns,
                        // so rows from the previous entry never reach this entry's create.
                        // Example: entry PROCESS_ID 10 leaves one INPUT_MAIN row and two object
                        // rows, and Clear empties both tables before entry 11 is filled.
                        oValDS.Clear();
                        //To set main values
                        nRow = oValDS.Tables["INPUT_MAIN"].NewRow();

                        // INPUT_MAIN gets exactly one row per entry. After a successful create the
                        // generated CR_ID is read back from Rows[0] of this table, which relies on
                        // this row being the only one.
                        nRow["PROCESS_ID"] = intProcessId;
                        nRow["CR_REF_NO"] = oCRRequest.changeRequest[j].cRHeader.CR_REF_NO;
                        nRow["CR_MODE"] = oCRRequest.changeRequest[j].cRHeader.CR_MODE;

                        // Optional header fields are written only when supplied. Otherwise the
                        // column keeps the value NewRow gave it, which is the column's
                        // DefaultValue, DBNull unless the schema sets another.
                        if (oCRRequest.changeRequest[j].cRHeader.CR_CATEGORY != null)
                        {
                            nRow["CR_CATEGORY"] = oCRRequest.changeRequest[j].cRHeader.CR_CATEGORY;
                        }

                        // ORDER_ID follows the same rule as CR_CATEGORY: it is left at the column
                        // default when the header omits it.
                        if (oCRRequest.changeRequest[j].cRHeader.ORDER_ID != null)
                        {
                            nRow["ORDER_ID"] = oCRRequest.changeRequest[j].cRHeader.ORDER_ID;
                        }

                        nRow["REMARKS"] = oCRRequest.changeRequest[j].cRHeader.REMARKS;

                        // AcceptChanges commits every pending row in the DataSet. Rows therefore
                        // reach the business layer in the Unchanged state rather than Added. The
                        // same call follows every Add in this method.
                        oValDS.Tables["INPUT_MAIN"].Rows.Add(nRow);
                        oValDS.AcceptChanges();

                        //To set cr object(s)
                        intObjCount = 0;
                        // A null cRObjects list counts as zero objects. An entry with only a
                        // header still sends its INPUT_MAIN row and any custom properties.
                        if (oCRRequest.changeRequest[j].cRObjects != null)
                        {
                            intObjCount = oCRRequest.changeRequest[j].cRObjects.Count;
                        }

                        // Each object gets one INPUT_CR_OBJECTS row. The nested loop then adds
                        // that object's change requests before the next object is processed, so
                        // request rows for one object are grouped together.
                        for (iHead = 0; iHead < intObjCount; iHead++)
                        {
                            nRow = oValDS.Tables["INPUT_CR_OBJECTS"].NewRow();

                            nRow["PROCESS_ID"] = intProcessId;
                            nRow["OBJECT_ID"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.OBJECT_ID;
                            nRow["OBJECT_TYPE"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.OBJECT_TYPE;
                            // INT_REV_NO is nullable and is read with .Value, so every object must
                            // supply it. A null throws InvalidOperationException, which the catch
                            // turns into an interface message; that ends the remaining entries of
                            // the batch.
                            nRow["INT_REV_NO"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.INT_REV_NO.Value;

                            // NEXT_USER_REV_NO_VALUE and, below, NEXT_LCS_CODE are copied as
                            // given. The index, override flag, revision series and team fields are
                            // written only when present.
                            nRow["NEXT_USER_REV_NO_VALUE"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.NEXT_USER_REV_NO_VALUE;

                            // Each nullable field below follows the same pattern: an absent value
                            // leaves the column at its NewRow default rather than writing a value.
                            if (oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.NEXT_USER_REV_NO_INDEX != null)
                            {
                                nRow["NEXT_USER_REV_NO_INDEX"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.NEXT_USER_REV_NO_INDEX;
                            }

                            nRow["NEXT_LCS_CODE"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.NEXT_LCS_CODE;

                            if (oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.NEXT_REV_NO_INDEX != null)
                            {
                                nRow["NEXT_REV_NO_INDEX"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.NEXT_REV_NO_INDEX;
                            }

                            if (oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.IS_LCS_USER_REV_NO_OVERRIDEN != null)
                            {
                                nRow["IS_LCS_USER_REV_NO_OVERRIDEN"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.IS_LCS_USER_REV_NO_OVERRIDEN;
                            }

                            if (oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.NEXT_LCS_REV_SERIES_ID != null)
                            {
                                nRow["NEXT_LCS_REV_SERIES_ID"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.NEXT_LCS_REV_SERIES_ID;
                            }

                            // WF_TEAM_ID is the last optional object field. Like the others, it is
                            // skipped when null.
                            if (oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.WF_TEAM_ID != null)
                            {
                                nRow["WF_TEAM_ID"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.WF_TEAM_ID;
                            }

                            oValDS.Tables["INPUT_CR_OBJECTS"].Rows.Add(nRow);
                            oValDS.AcceptChanges();

                            //To set cr request(s)
                            intReqCount = 0;
                            // A null cRObjectChangeRequests list means the object has no requests.
                            // intReqCount is reset for each object, so the previous object's count
                            // never carries over.
                            if (oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectChangeRequests != null)
                            {
                                intReqCount = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectChangeRequests.Count;
                            }

                            for (i = 0; i < intReqCount; i++)
                            {
                                // Each change request of the object becomes one row in
                                // INPUT_CR_REQUESTS.
                                nRow = oValDS.Tables["INPUT_CR_REQUESTS"].NewRow();

                                // Request rows have no key of their own here. They are tied to
                                // their object by repeating PROCESS_ID, OBJECT_ID and OBJECT_TYPE
                                // from the parent. Example: object 7 with two requests gives two
                                // request rows that both hold OBJECT_ID 7.
                                nRow["PROCESS_ID"] = intProcessId;
                                nRow["OBJECT_ID"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.OBJECT_ID;
                                nRow["OBJECT_TYPE"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectDetails.OBJECT_TYPE;
                                nRow["CHANGE_DESCRIPTION"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectChangeRequests[i].cRRequestDetails.CHANGE_DESCRIPTION;
                                nRow["REASON_FOR_CHANGE"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectChangeRequests[i].cRRequestDetails.REASON_FOR_CHANGE;

                                // The contract's CAUSE_CODE_ID goes into the CAUSE_CODE column,
                                // and only when supplied. PRIORITY below is handled the same way.
                                if (oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectChangeRequests[i].cRRequestDetails.CAUSE_CODE_ID != null)
                                {
                                    nRow["CAUSE_CODE"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectChangeRequests[i].cRRequestDetails.CAUSE_CODE_ID;
                                }

                                if (oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectChangeRequests[i].cRRequestDetails.PRIORITY != null)
                                {
                                    nRow["PRIORITY"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectChangeRequests[i].cRRequestDetails.PRIORITY;
                                }

                                // CHANGE_DESCRIPTION, REASON_FOR_CHANGE and REQUEST_REMARKS are
                                // copied as given. Only cause code and priority are optional.
                                nRow["REQUEST_REMARKS"] = oCRRequest.changeRequest[j].cRObjects[iHead].cRObjectChangeRequests[i].cRRequestDetails.REQUEST_REMARKS;

                                oValDS.Tables["INPUT_CR_REQUESTS"].Rows.Add(nRow);
                                oValDS.AcceptChanges();
                            }

                        }


                        //To set cr custom properties
                        int_cust_data_count = 0;
                        // Custom properties belong to the entry rather than to an object, so their
                        // rows carry only PROCESS_ID as a link. A null list gives zero rows.
                        // Count() here is the LINQ extension over the list.
                        if (oCRRequest.changeRequest[j].cRCustomProperty != null)
                        {
                            int_cust_data_count = oCRRequest.changeRequest[j].cRCustomProperty.Count();
                        }

                        for (iProp = 0; iProp < int_cust_data_count; iProp++)
                        {
                            // One CR_CUSTOM_PROPERTY row per property. CHAR_FIELD and CHAR_VALUE
                            // are always written, and LOV_ID only when present.
                            nRow = oValDS.Tables["CR_CUSTOM_PROPERTY"].NewRow();

                            nRow["PROCESS_ID"] = intProcessId;
                            nRow["CHAR_FIELD"] = oCRRequest.changeRequest[j].cRCustomProperty[iProp].CHAR_FIELD;
                            nRow["CHAR_VALUE"] = oCRRequest.changeRequest[j].cRCustomProperty[iProp].CHAR_VALUE;
                            if (oCRRequest.changeRequest[j].cRCustomProperty[iProp].LOV_ID != null)
                            {
                                nRow["LOV_ID"] = oCRRequest.changeRequest[j].cRCustomProperty[iProp].LOV_ID;
                            }

                            oValDS.Tables["CR_CUSTOM_PROPERTY"].Rows.Add(nRow);
                            oValDS.AcceptChanges();
                        }

                    }

                    //Function Calling
                    status = oCRMgmt.CreateCR(oValDS);

                    //To fill Out properties
                    if (status == CEnumerator.ReturnCode.Success)
                    {

                        // On success, the CR_ID column of the single INPUT_MAIN row holds the new
                        // id. It is converted through ToString and Convert.ToInt32 and stored on
                        // the request's header, so the caller's request object also carries it. A
                        // failed entry leaves the header's CR_ID unchanged.
                        oCRRequest.changeRequest[j].cRHeader.CR_ID = Convert.ToInt32(oValDS.Tables["INPUT_MAIN"].Rows[0]["CR_ID"].ToString());

                        // ObjectInfo is created only on the first success, so it stays null when
                        // no entry succeeds. Example: entries 10 and 11 where only 10 succeeds
                        // with CR_ID 500 give one item with ObjectId 500 and ProcessId 10.
                        if (oProcessResponse.ObjectInfo == null)
                        {
                            oProcessResponse.ObjectInfo = new List<DataContract.Utilities.ObjectInfo>();
                        }

                        oProcessResponse.ObjectInfo.Add(new DataContract.Utilities.ObjectInfo
                        {
                            ObjectId = Convert.ToInt32(oCRRequest.changeRequest[j].cRHeader.CR_ID.ToString()),
                            ProcessId = intProcessId
                        });


                    }

                    // Each entry's status is recorded under its own PROCESS_ID.
                    moBaton.Messages.ProcessStatus = (int)status;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the batch at the current entry, and later entries are never
                // built or sent. The exception text becomes the only parameter of an
                // interface-module message, which is added with OperationFailed.
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                // Runs on every exit path, including the early login return, so the end diagnosis
                // and message collection happen once per call.
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                // The scheduled-process step runs before ExitHandler. Any messages it adds to the
                // baton are therefore part of the response details.
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // ExitHandler receives the details list by ref and may replace it. The response is
                // assigned from moRespDetails only after this call, so it gets the final list.
                oTools.ExitHandler(null, ref moRespDetails);
                // The response is a reference type, so setting ProcessDetails here also changes a
                // response already chosen by a return inside the try block.
                oProcessResponse.ProcessDetails = moRespDetails;
                // Setting these locals to null only drops references held by this method; the
                // finally block has no other effect on them.
                oCommonBizLogic = null;
                oDiagnostic = null;
                oValDS = null;
                nRow = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// To Update CR
        /// </summary>
        /// <param name="oCRRequest">CRRequest</param>
        /// <returns>ProcessResponse</returns>
        public DataContract.Utilities.ProcessResponse UpdateCR(DataContract.ChangeManagement.CRRequest oCRRequest)
        {
            // Same token check, per-entry loop and finally sequence as CreateCR. Here each change
            // request goes to the business UpdateCR as the contract object itself, with no DataSet
            // staging.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.ProcessResponse oProcessResponse = new DataContract.Utilities.ProcessResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;
            // iIndex walks the changeRequest list. There is no DataSet or row state in this
            // method.
            int iIndex = 0;


            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                oProcessResponse.Token = oCRRequest.Token;

                // A failed login returns before any entry is sent. The response then has no
                // ObjectInfo, and its ProcessDetails hold only what the baton gathered so far.
                if (oCommonBizLogic.ManageLogin(oProcessResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oProcessResponse;
                }

                for (iIndex = 0; iIndex < oCRRequest.changeRequest.Count; iIndex++)
                {
                    // The (int) cast sets the baton's current process before the update, so this
                    // entry's status is written under its own id.
                    moBaton.Messages.ProcessId = (int)oCRRequest.changeRequest[iIndex].PROCESS_ID;
                    //calling function for updating cr
                    status = oCRMgmt.UpdateCR(oCRRequest.changeRequest[iIndex]);

                    // A failed update does not stop the loop. The next entry is still sent and
                    // gets its own status.
                    moBaton.Messages.ProcessStatus = (int)status;
                }
            }

            catch (Exception ex)
            {
                // Only an exception ends the loop early. The text of the exception becomes the
                // message parameter, as in CreateCR.
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // Collects all messages from login, the updates and the scheduled step into
                // moRespDetails before they are attached to the response.
                oTools.ExitHandler(null, ref moRespDetails);
                oProcessResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// To Remove CR
        /// </summary>
        /// <param name="oCRRequest">CRRequest</param>
        /// <returns>ProcessResponse</returns>
        public DataContract.Utilities.ProcessResponse RemoveCR(DataContract.ChangeManagement.CRRequest oCRRequest)
        {
            // Follows the UpdateCR pattern. After the token check, each change request is passed
            // unchanged to the business RemoveCR, with its PROCESS_ID set on the baton first.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.ProcessResponse oProcessResponse = new DataContract.Utilities.ProcessResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;
            int iIndex = 0;


            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                oProcessResponse.Token = oCRRequest.Token;

                // The login check uses the same arguments as every other method in this class. A
                // failed or destroyed token stops the whole batch before any removal.
                if (oCommonBizLogic.ManageLogin(oProcessResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oProcessResponse;
                }

                for (iIndex = 0; iIndex < oCRRequest.changeRequest.Count; iIndex++)
                {
                    // Each removal runs under its own ProcessId, so removal messages and status
                    // are separated per entry.
                    moBaton.Messages.ProcessId = (int)oCRRequest.changeRequest[iIndex].PROCESS_ID;
                    //calling function for removing cr
                    status = oCRMgmt.RemoveCR(oCRRequest.changeRequest[iIndex]);

                    // A failed removal leaves the loop running for the remaining entries.
                    moBaton.Messages.ProcessStatus = (int)status;
                }
            }

            catch (Exception ex)
            {
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // ExitHandler turns the baton's messages into details after every removal has run
                // or the loop has stopped on an exception.
                oTools.ExitHandler(null, ref moRespDetails);
                oProcessResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
                // Setting the parameter to null only clears this method's copy of the reference.
                // The caller's request object is not affected.
                oCRRequest = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// To Submit CR
        /// </summary>
        /// <param name="oSubmitCRRequest">SubmitCRRequest</param>
        /// <returns>ProcessResponse</returns>
        public DataContract.Utilities.ProcessResponse SubmitCR(DataContract.ChangeManagement.SubmitCRRequest oSubmitCRRequest)
        {
            // Takes a SubmitCRRequest, whose entries are in submitCR rather than changeRequest.
            // The flow is otherwise the same as UpdateCR: token check, then one business call per
            // entry.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.ProcessResponse oProcessResponse = new DataContract.Utilities.ProcessResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;
            int iIndex = 0;


            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                // The token is read from the submit request. It is checked exactly as for the
                // CRRequest-based methods.
                oProcessResponse.Token = oSubmitCRRequest.Token;

                if (oCommonBizLogic.ManageLogin(oProcessResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oProcessResponse;
                }

                for (iIndex = 0; iIndex < oSubmitCRRequest.submitCR.Count; iIndex++)
                {
                    // The ProcessId comes from the submit entry itself and is set before that
                    // entry is submitted.
                    moBaton.Messages.ProcessId =  (int)oSubmitCRRequest.submitCR[iIndex].PROCESS_ID;                    
                    status = oCRMgmt.SubmitCR(oSubmitCRRequest.submitCR[iIndex]);
                    // Written after each submit, so every entry gets a status even when an earlier
                    // one failed.
                    moBaton.Messages.ProcessStatus = (int)status;
                }
            }

            catch (Exception ex)
            {
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // Every message from the submits and the scheduled step is gathered here into the
                // response details.
                oTools.ExitHandler(null, ref moRespDetails);
                oProcessResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// To Approve CR
        /// </summary>
        /// <param name="oCRRequest">CRRequest</param>
        /// <returns>ProcessResponse</returns>
        public DataContract.Utilities.ProcessResponse ApproveCR(DataContract.ChangeManagement.CRRequest oCRRequest)
        {
            // Approval, unlike the other status changes, stages each entry into a schema DataSet
            // from GetSchemaApproveCR. That DataSet has one INPUT_MAIN row, and optional flags are
            // given defaults.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.ProcessResponse oProcessResponse = new DataContract.Utilities.ProcessResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;
            int iIndex = 0;

            // The schema DataSet is reused for every entry and refilled on each pass.
            DataSet oDS = null;
            DataRow nRow = null;

            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                oProcessResponse.Token = oCRRequest.Token;

                if (oCommonBizLogic.ManageLogin(oProcessResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oProcessResponse;
                }

                // The schema is fetched once per call. A null schema fails the whole call before
                // any entry is processed, and finally still builds ProcessDetails.
                oDS = oCRMgmt.GetSchemaApproveCR();
                if (oDS == null)
                {
                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oProcessResponse;
                }

                for (iIndex = 0; iIndex < oCRRequest.changeRequest.Count; iIndex++)
                {
                    // Set before the row is staged, so any failure during this entry's approval is
                    // counted against it.
                    moBaton.Messages.ProcessId = (int)oCRRequest.changeRequest[iIndex].PROCESS_ID;

                    // Clear empties all tables before each entry. No AcceptChanges is called in
                    // this method, unlike CreateCR, so the staged row is still in the Added state
                    // when ApproveCR receives it.
                    oDS.Clear();
                    nRow = oDS.Tables["INPUT_MAIN"].NewRow();

                    // PROCESS_ID and CR_ID are copied from the contract as they are. The CR to
                    // approve is identified only by the header's CR_ID.
                    nRow["PROCESS_ID"] = oCRRequest.changeRequest[iIndex].PROCESS_ID;
                    nRow["CR_ID"] = oCRRequest.changeRequest[iIndex].cRHeader.CR_ID;
                    // IS_FASTTRACK is always 0 on this path, and no field of the request can
                    // change it.
                    nRow["IS_FASTTRACK"] = 0;

                    // A missing flag is sent as 1. Example: OBJECT_REVISE_REQUIRED null and
                    // TASK_AUTO_SCHEDULE_REQUIRED 0 give a row with OBJECT_REVISE_REQUIRED 1 and
                    // TASK_AUTO_SCHEDULE_REQUIRED 0.
                    if (oCRRequest.changeRequest[iIndex].cRHeader.OBJECT_REVISE_REQUIRED != null)
                        nRow["OBJECT_REVISE_REQUIRED"] = oCRRequest.changeRequest[iIndex].cRHeader.OBJECT_REVISE_REQUIRED;
                    else
                        nRow["OBJECT_REVISE_REQUIRED"] = 1;

                    // Same defaulting rule as the previous flag: only an explicit value overrides
                    // 1.
                    if (oCRRequest.changeRequest[iIndex].cRHeader.TASK_AUTO_SCHEDULE_REQUIRED != null)
                        nRow["TASK_AUTO_SCHEDULE_REQUIRED"] = oCRRequest.changeRequest[iIndex].cRHeader.TASK_AUTO_SCHEDULE_REQUIRED;
                    else
                        nRow["TASK_AUTO_SCHEDULE_REQUIRED"] = 1;

                    // INPUT_MAIN is emptied on every pass, so the DataSet passed holds this entry's row only.
                    oDS.Tables["INPUT_MAIN"].Rows.Add(nRow);

                    //calling function for approving cr
                    status = oCRMgmt.ApproveCR(oDS);

                    // Recorded per entry after the approve call, so one failed approval does not
                    // stop the remaining entries.
                    moBaton.Messages.ProcessStatus = (int)status;
                }
            }

            catch (Exception ex)
            {
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                // Runs after the loop, after a schema failure or after an exception. Diagnostics
                // end and message collection happen in each case.
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref moRespDetails);
                oProcessResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
                nRow = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// To Reject CR
        /// </summary>
        /// <param name="oCRRequest">CRRequest</param>
        /// <returns>ProcessResponse</returns>
        public DataContract.Utilities.ProcessResponse RejectCR(DataContract.ChangeManagement.CRRequest oCRRequest)
        {
            // Rejection passes each change request entry straight to the business RejectCR, with
            // the same token check and per-entry status as UpdateCR.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.ProcessResponse oProcessResponse = new DataContract.Utilities.ProcessResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;
            int iIndex = 0;


            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                oProcessResponse.Token = oCRRequest.Token;

                // Token validation comes before any rejection. On failure the batch is not touched
                // and only the login outcome is reported.
                if (oCommonBizLogic.ManageLogin(oProcessResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oProcessResponse;
                }

                for (iIndex = 0; iIndex < oCRRequest.changeRequest.Count; iIndex++)
                {
                    // Set before each rejection so the status written after it belongs to the same
                    // entry.
                    moBaton.Messages.ProcessId = (int)oCRRequest.changeRequest[iIndex].PROCESS_ID;

                    //calling function for rejecting cr
                    status = oCRMgmt.RejectCR(oCRRequest.changeRequest[iIndex]);

                    // A failed rejection leaves the loop running. Each entry is judged on its own.
                    moBaton.Messages.ProcessStatus = (int)status;
                }
            }

            catch (Exception ex)
            {
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // Message collection runs after all rejections, so the details list covers the
                // whole batch.
                oTools.ExitHandler(null, ref moRespDetails);
                oProcessResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
                // Clears only the local parameter reference, as in RemoveCR.
                oCRRequest = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// To Close CR
        /// </summary>
        /// <param name="oCRRequest">CRRequest</param>
        /// <returns>ProcessResponse</returns>
        public DataContract.Utilities.ProcessResponse CloseCR(DataContract.ChangeManagement.CRRequest oCRRequest)
        {
            // Closing follows the same pattern: token check, then each change request is passed
            // unchanged to the business CloseCR under its own ProcessId.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.ProcessResponse oProcessResponse = new DataContract.Utilities.ProcessResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;
            int iIndex = 0;

            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                oProcessResponse.Token = oCRRequest.Token;

                // A failed login ends the call before any CR is closed.
                if (oCommonBizLogic.ManageLogin(oProcessResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oProcessResponse;
                }

                for (iIndex = 0; iIndex < oCRRequest.changeRequest.Count; iIndex++)
                {
                    // Set per entry before the close call, so the status written after it applies
                    // to this entry.
                    moBaton.Messages.ProcessId = (int)oCRRequest.changeRequest[iIndex].PROCESS_ID;

                    //calling function for closing cr
                    status = oCRMgmt.CloseCR(oCRRequest.changeRequest[iIndex]);

                    // The loop continues after a failed close, and only an exception ends it
                    // early.
                    moBaton.Messages.ProcessStatus = (int)status;
                }
            }

            catch (Exception ex)
            {
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // Collects messages from every close attempt into the response details.
                oTools.ExitHandler(null, ref moRespDetails);
                oProcessResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
                // Only this method's reference to the request is cleared. The caller's object is
                // unchanged.
                oCRRequest = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// To Flush CR Workflow
        /// </summary>
        /// <param name="oFlushCRWFRequest">FlushCRWFRequest</param>
        /// <returns>ProcessResponse</returns>
        public DataContract.Utilities.ProcessResponse FlushCRWorkflow(DataContract.ChangeManagement.FlushCRWFRequest oFlushCRWFRequest)
        {
            // Works on the flushCRWF entries of a FlushCRWFRequest and hands each one to the
            // business FlushCRWorkflow. The token and status handling match UpdateCR.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.ProcessResponse oProcessResponse = new DataContract.Utilities.ProcessResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;
            int iIndex;

            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                // The token comes from the flush request and is checked once for the whole batch.
                oProcessResponse.Token = oFlushCRWFRequest.Token;

                if (oCommonBizLogic.ManageLogin(oProcessResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oProcessResponse;
                }

                for (iIndex = 0; iIndex < oFlushCRWFRequest.flushCRWF.Count; iIndex++)
                {
                    // Each flush runs under the PROCESS_ID of its own entry.
                    moBaton.Messages.ProcessId = (int)oFlushCRWFRequest.flushCRWF[iIndex].PROCESS_ID;
                    status = oCRMgmt.FlushCRWorkflow(oFlushCRWFRequest.flushCRWF[iIndex]);
                    // Written after each flush, so a failed flush does not stop later entries.
                    moBaton.Messages.ProcessStatus = (int)status;
                }
            }

            catch (Exception ex)
            {
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // Turns every message from the flushes into response details.
                oTools.ExitHandler(null, ref moRespDetails);
                oProcessResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// To Reject CR Request
        /// </summary>
        /// <param name="oCRRequestProcessRequest">CRRequestRequest</param>
        /// <returns>ProcessResponse</returns>
        public DataContract.Utilities.ProcessResponse RejectRequest(DataContract.ChangeManagement.CRRequestRequest oCRRequestProcessRequest)
        {
            // Acts on individual requests within a CR. Entries come from cRRequestProcess and go
            // unchanged to the business RejectRequest.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.ProcessResponse oProcessResponse = new DataContract.Utilities.ProcessResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;
            int iIndex = 0;

            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                oProcessResponse.Token = oCRRequestProcessRequest.Token;

                // The same login check as the CR-level methods. A failure rejects nothing.
                if (oCommonBizLogic.ManageLogin(oProcessResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oProcessResponse;
                }

                for (iIndex = 0; iIndex < oCRRequestProcessRequest.cRRequestProcess.Count; iIndex++)
                {
                    // Set before each request rejection so that entry's outcome is recorded under
                    // its own id.
                    moBaton.Messages.ProcessId = (int)oCRRequestProcessRequest.cRRequestProcess[iIndex].PROCESS_ID;

                    //calling function for rejecting cr request
                    status = oCRMgmt.RejectRequest(oCRRequestProcessRequest.cRRequestProcess[iIndex]);

                    // A failing entry does not stop the rest of the batch.
                    moBaton.Messages.ProcessStatus = (int)status;
                }
            }

            catch (Exception ex)
            {
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // Messages from all request rejections end up in the response details.
                oTools.ExitHandler(null, ref moRespDetails);
                oProcessResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// To Revoke CR Request
        /// </summary>
        /// <param name="oCRRequestProcessRequest">CRRequestRequest</param>
        /// <returns>ProcessResponse</returns>
        public DataContract.Utilities.ProcessResponse RevokeRequest(DataContract.ChangeManagement.CRRequestRequest oCRRequestProcessRequest)
        {
            // Revoking requests mirrors RejectRequest: each cRRequestProcess entry is passed
            // unchanged to the business RevokeRequest under its own ProcessId.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.ProcessResponse oProcessResponse = new DataContract.Utilities.ProcessResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;
            int iIndex = 0;

            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                oProcessResponse.Token = oCRRequestProcessRequest.Token;

                // Token validation happens once, before any revocation.
                if (oCommonBizLogic.ManageLogin(oProcessResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oProcessResponse;
                }

                for (iIndex = 0; iIndex < oCRRequestProcessRequest.cRRequestProcess.Count; iIndex++)
                {
                    // Set before the revoke call, so the status that follows applies to this
                    // entry.
                    moBaton.Messages.ProcessId = (int)oCRRequestProcessRequest.cRRequestProcess[iIndex].PROCESS_ID;

                    //calling function for revoking cr request
                    status = oCRMgmt.RevokeRequest(oCRRequestProcessRequest.cRRequestProcess[iIndex]);

                    // The loop keeps going after a failed revocation. Only an exception cuts it
                    // short.
                    moBaton.Messages.ProcessStatus = (int)status;
                }
            }

            catch (Exception ex)
            {
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // Collects messages from every revocation into the details list.
                oTools.ExitHandler(null, ref moRespDetails);
                oProcessResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// To Accept CR Request
        /// </summary>
        /// <param name="oCRRequestProcessRequest">CRRequestRequest</param>
        /// <returns>ProcessResponse</returns>
        public DataContract.Utilities.ProcessResponse AcceptRequest(DataContract.ChangeManagement.CRRequestRequest oCRRequestProcessRequest)
        {
            // Accepting requests stages each cRRequestProcess entry into the schema from
            // GetSchemaAcceptRequest. That gives one INPUT_MAIN row for the CR and one
            // INPUT_CR_REQUESTS row per listed request.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.ProcessResponse oProcessResponse = new DataContract.Utilities.ProcessResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;
            int iIndex = 0;

            DataSet oDS = null;
            DataRow nRow = null;

            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                oProcessResponse.Token = oCRRequestProcessRequest.Token;

                if (oCommonBizLogic.ManageLogin(oProcessResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oProcessResponse.Token = string.Empty;

                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oProcessResponse;
                }

                // The schema is fetched once and reused across the batch. A null schema fails the
                // call before any entry is processed.
                oDS = oCRMgmt.GetSchemaAcceptRequest();
                if (oDS == null)
                {
                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oProcessResponse;
                }

                for (iIndex = 0; iIndex < oCRRequestProcessRequest.cRRequestProcess.Count; iIndex++)
                {
                    // Set before staging, so an exception while building rows happens with this
                    // entry's ProcessId current.
                    moBaton.Messages.ProcessId = (int)oCRRequestProcessRequest.cRRequestProcess[iIndex].PROCESS_ID;

                    // All tables are emptied for each entry, so request rows from an earlier entry
                    // never reach this acceptance. As in ApproveCR, rows are not committed with
                    // AcceptChanges.
                    oDS.Clear();
                    nRow = oDS.Tables["INPUT_MAIN"].NewRow();
                    nRow["PROCESS_ID"] = oCRRequestProcessRequest.cRRequestProcess[iIndex].PROCESS_ID;
                    // INPUT_MAIN holds only PROCESS_ID and the CR_ID that the requests belong to.
                    nRow["CR_ID"] = oCRRequestProcessRequest.cRRequestProcess[iIndex].CR_ID;
                    oDS.Tables["INPUT_MAIN"].Rows.Add(nRow);

                    // cRRequestList is read without a null check, so each entry must supply a
                    // list. An empty list sends only the INPUT_MAIN row. Example: three listed
                    // requests give one INPUT_MAIN row and three request rows, all with the
                    // entry's PROCESS_ID.
                    for (int i = 0; i < oCRRequestProcessRequest.cRRequestProcess[iIndex].cRRequestList.Count; i++)
                    {
                        nRow = oDS.Tables["INPUT_CR_REQUESTS"].NewRow();
                        nRow["PROCESS_ID"] = oCRRequestProcessRequest.cRRequestProcess[iIndex].PROCESS_ID;
                        // Request rows here are identified by REQUEST_ID, unlike CreateCR, which
                        // links them through object id and type.
                        nRow["REQUEST_ID"] = oCRRequestProcessRequest.cRRequestProcess[iIndex].cRRequestList[i].REQUEST_ID;
                        // The contract's COMMENTS field is stored in the ACCEPT_COMMENTS column.
                        nRow["ACCEPT_COMMENTS"] = oCRRequestProcessRequest.cRRequestProcess[iIndex].cRRequestList[i].COMMENTS;                        
                        oDS.Tables["INPUT_CR_REQUESTS"].Rows.Add(nRow);
                    }

                    //calling function for accepting cr request
                    status = oCRMgmt.AcceptRequest(oDS);

                    // Written per entry after AcceptRequest, so one failed acceptance does not
                    // stop the others.
                    moBaton.Messages.ProcessStatus = (int)status;
                }

            }

            catch (Exception ex)
            {
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // Builds the response details from all acceptance messages after the loop ends or
                // an exception stops it.
                oTools.ExitHandler(null, ref moRespDetails);
                oProcessResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
                oDS = null;
                nRow = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// To Get CR details
        /// </summary>
        /// <param name="oDataRequest">DataRequest</param>
        /// <returns>DataResponse</returns>
        public DataContract.Utilities.DataResponse GetCRDetails(DataContract.Utilities.DataRequest oDataRequest)
        {
            // Read operations take a generic DataRequest and let the business layer fill the
            // DataResponse passed by ref. There is no batch, so one ProcessStatus covers the whole
            // call.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.DataResponse oDataResponse = new DataContract.Utilities.DataResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;
            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                // The token round-trips on the data response in the same way as on process
                // responses.
                oDataResponse.Token = oDataRequest.Token;

                // A failed login returns the response with no data filled and only the login
                // outcome in ProcessDetails.
                if (oCommonBizLogic.ManageLogin(oDataResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oDataResponse.Token = string.Empty;


                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oDataResponse;
                }

                // Preset to OperationFailed, so a failed read or an exception leaves the call
                // marked failed. Only a Success return from the business layer raises it.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;

                // The response is passed by ref, so the business layer fills it directly and could
                // replace the object. The finally block then attaches ProcessDetails to whichever
                // object the variable holds.
                status = oCRMgmt.GetCRDetails(oDataRequest, ref oDataResponse);



                // On failure the response is returned as the business layer left it. It still
                // passes through finally, so ProcessDetails is set.
                if (status != CEnumerator.ReturnCode.Success)
                    return oDataResponse;

                // Reached only when the read returned Success.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;


            }

            catch (Exception ex)
            {
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // Turns baton messages from login and the read into details on the data response.
                oTools.ExitHandler(null, ref moRespDetails);
                oDataResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
            }

            return oDataResponse;
        }

        /// <summary>
        /// To Get CR List
        /// </summary>
        /// <param name="oDataRequest">DataRequest</param>
        /// <returns>DataResponse</returns>
        public DataContract.Utilities.DataResponse GetCRList(DataContract.Utilities.DataRequest oDataRequest)
        {
            // Same read pattern as GetCRDetails, using the business GetCRList to fill the
            // response.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.DataResponse oDataResponse = new DataContract.Utilities.DataResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;

            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                oDataResponse.Token = oDataRequest.Token;

                // The login check must pass before the list is read. On failure the response
                // carries no list.
                if (oCommonBizLogic.ManageLogin(oDataResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oDataResponse.Token = string.Empty;


                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oDataResponse;
                }

                // The failed preset stays in place unless the list read returns Success.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;

                // The list is written into oDataResponse by the business layer through the ref
                // parameter.
                status = oCRMgmt.GetCRList(oDataRequest, ref oDataResponse);



                if (status != CEnumerator.ReturnCode.Success)
                    return oDataResponse;

                // Success is recorded only after the list read reported it.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;


            }

            catch (Exception ex)
            {
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // Messages from the list read become the response's ProcessDetails.
                oTools.ExitHandler(null, ref moRespDetails);
                oDataResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
            }

            return oDataResponse;
        }

        /// <summary>
        /// To Get CR Workspace Count
        /// </summary>
        /// <param name="oDataRequest">DataRequest</param>
        /// <returns>DataResponse</returns>
        public DataContract.Utilities.DataResponse GetCRWorkspaceCount(DataContract.Utilities.DataRequest oDataRequest)
        {
            // Same read pattern again, with the business GetCRWorkspaceCount filling the response.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.DataResponse oDataResponse = new DataContract.Utilities.DataResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;

            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                oDataResponse.Token = oDataRequest.Token;

                // The token is validated before the count is fetched.
                if (oCommonBizLogic.ManageLogin(oDataResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oDataResponse.Token = string.Empty;


                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oDataResponse;
                }

                // Preset to failure so that any outcome other than Success leaves the call marked
                // failed.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;

                // The count result is placed into the response through the ref parameter, not
                // returned directly.
                status = oCRMgmt.GetCRWorkspaceCount(oDataRequest, ref oDataResponse);



                if (status != CEnumerator.ReturnCode.Success)
                    return oDataResponse;

                // Only a Success return from the count read changes the status to Success.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;


            }

            catch (Exception ex)
            {
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // Collects messages from the count read into the details list.
                oTools.ExitHandler(null, ref moRespDetails);
                oDataResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
            }

            return oDataResponse;
        }

        /// <summary>
        /// To Get CR Notification Details
        /// </summary>
        /// <param name="oDataRequest">DataRequest</param>
        /// <returns>DataResponse</returns>
        public DataContract.Utilities.DataResponse GetCRNotificationDetails(DataContract.Utilities.DataRequest oDataRequest)
        {
            // Same read pattern, with the business GetCRNotificationDetails filling the response.
            CEnumerator.ReturnCode status = CEnumerator.ReturnCode.OperationFailed;
            moBaton = new CBaton();
            CAccessControl oCommonBizLogic = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostic = new CDiagnostics(ref moBaton);
            Wrench_BizLogic.CChangeManagement oCRMgmt = new Wrench_BizLogic.CChangeManagement(ref moBaton);

            DataContract.Utilities.DataResponse oDataResponse = new DataContract.Utilities.DataResponse();

            List<DataContract.Utilities.ProcessDetail> moRespDetails = new List<DataContract.Utilities.ProcessDetail>();

            List<string> strParam = null;

            bool isTokenDestroyed = false;

            try
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceStart);

                oDataResponse.Token = oDataRequest.Token;

                // Notification details are read only after a successful token check.
                if (oCommonBizLogic.ManageLogin(oDataResponse.Token, ref isTokenDestroyed, true, CEnumerator.Modules.NONE, CEnumerator.SubModules.NONE, false) == CEnumerator.ReturnCode.OperationFailed)
                {
                    if (isTokenDestroyed)
                        oDataResponse.Token = string.Empty;


                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;
                    return oDataResponse;
                }

                // The status starts as failed and only a Success return changes it.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OperationFailed;

                // The notification details are written into oDataResponse through the ref
                // parameter.
                status = oCRMgmt.GetCRNotificationDetails(oDataRequest, ref oDataResponse);

                if (status != CEnumerator.ReturnCode.Success)
                    return oDataResponse;

                // Reached only when the notification read succeeded.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;
            }

            catch (Exception ex)
            {
                strParam = new List<string>();
                strParam.Add(ex.Message);

                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.INTERFACE, 1, strParam, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Logical, null, CEnumerator.ReturnCode.OperationFailed);
            }
            finally
            {
                oDiagnostic.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.ExpInterfaceEnd);
                CTools oTools = new CTools(ref moBaton);
                new Wrench_BizLogic.CUtility(ref moBaton).ManageScheduledProcess(false);
                // Turns the messages from this read into the response's ProcessDetails.
                oTools.ExitHandler(null, ref moRespDetails);
                oDataResponse.ProcessDetails = moRespDetails;
                oCommonBizLogic = null;
                oDiagnostic = null;
            }

            // Returned with ProcessDetails already set by the finally block.
            return oDataResponse;
        }
    }
}
