using System;
using System.Collections.Generic;
using Wrench_Shared;
using Wrench_BizLogic;
using Wrench_DataContract.Utilities;
using Wrench_Utilities;
using Wrench_DataContract.Tender;
using Wrench_MessageBank;

namespace Wrench_Gateway
{
    /// <summary>
    /// The public methods are independent entry points. The only state they share is moBaton, which
    /// each call replaces before it does anything else, so no value is carried from one call into
    /// the next through this class.
    /// </summary>
    public class Tender
    {
        /// <summary>
        /// The baton for the call in progress. It is passed by ref to every helper constructed in
        /// the same call. The null starting value is never used, because each public method assigns
        /// a new CBaton on its first statement.
        /// </summary>
        private CBaton moBaton = null;

        /*Description: Service to draft tender information*/

        public ProcessResponse DraftTender(TenderRequest oTenderRequest)
        {
            // The baton must be assigned before any helper is constructed. Each constructor below
            // takes moBaton by ref, and building a helper first would hand it the baton left
            // behind by a previous call.
            moBaton = new CBaton();
            // ManageLogin writes this flag through its ref parameter. It is read only when the
            // login check fails, to decide whether the token sent back to the caller is blanked.
            bool pbLogSession = false;

            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            // The response is created before the try block so that the finally block and the
            // closing return can always reach it, even when reading the request throws straight
            // away.
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // The code starts at Fail. The login-failure branch runs before any business call and
            // stores this value as the process status, so a rejected caller is reported as Fail
            // and not as the enum's default.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                // Entry diagnostics run inside the try block. If they throw, the catch records the
                // message, and the Exit diagnostics in the finally block still run.
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                // The token is copied first so the caller gets it back even when a later step
                // fails. A null request throws a NullReferenceException here; the catch turns it
                // into a baton message and the response goes back with a null token.
                poResponse.Token = oTenderRequest.Token;

                // Access is checked for the TENDER submodule under all modules. Both enums are
                // compared as ints, and only an exact Fail stops the call, so any other result
                // lets drafting go on.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        // The token is blanked only when ManageLogin both fails and sets
                        // pbLogSession. When the flag stays false, the caller's own token is
                        // echoed back unchanged despite the refusal.
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    // A return inside try still passes through finally. A rejected login therefore
                    // still gets exit diagnostics, the ManageScheduledProcess call and
                    // ProcessDetails on its response.
                    return poResponse;
                }

                // Items are handled strictly in list order. An empty tender list skips the loop
                // entirely, so ObjectInfo stays null and ProcessStatus keeps whatever value the
                // new baton started with.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    // ProcessId is set before the business call, so the baton carries this item's
                    // PROCESS_ID while CTender works on it and also when its status is stored at
                    // the end of the iteration.
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;
                    var liOperationId = oTenderRequest.tender[processIndex].tenderDetails.OPERATION_ID.Value;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.DraftTender(oTenderRequest.tender[processIndex]);

                    // Success and ValidationFault both add the tender to ObjectInfo; any other
                    // code leaves it out. Example: three drafts returning Success, Fail and
                    // ValidationFault give ObjectInfo entries for the first and third items only.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        // ObjectInfo is created lazily, so it stays null unless at least one item
                        // returns Success or ValidationFault. Callers must handle a null list as
                        // well as an empty one.
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // Convert.ToInt32 throws an OverflowException for ids outside the int
                        // range. That exception jumps to the catch block and ends the loop, so the
                        // items after it are never drafted.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oTenderRequest.tender[processIndex].tenderDetails.TENDER_ID),
                            ProcessId = Convert.ToInt32(oTenderRequest.tender[processIndex].PROCESS_ID)
                        });
                    }

                    // The status is written after every item, each time while the ProcessId of the
                    // current iteration is set. For two items returning Success then Fail, the
                    // last write carries Fail.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is kept. The loop is abandoned at the item that
                // threw, and ObjectInfo entries already added for earlier items stay in the
                // response.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                // Exit diagnostics pair with the Entry call at the top. They run on every path,
                // including the early login return and a caught exception.
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                // CTools and CUtility are created only here, after all business work, so they
                // receive the same baton that the earlier steps wrote their messages and status
                // into.
                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                // ManageScheduledProcess is called with false on every exit from this method,
                // before ExitHandler runs.
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler takes the list by ref, so it can fill the existing list or replace
                // it with another one. The response gets whatever the variable holds after the
                // call.
                oCTools.ExitHandler(null, ref processDetails);

                // This assignment comes after ExitHandler so that the response carries the list in
                // its final state.
                poResponse.ProcessDetails = processDetails;


                // Clearing these locals does not affect the returned response. None of the helpers
                // is used again after this point.
                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                // Nulling the local variable does not clear poResponse.ProcessDetails, which still
                // refers to the list assigned just above.
                processDetails = null;
            }
            // This return is reached after the try or catch block completes. The early login
            // return has already left through the finally block with the same response object.
            return poResponse;
        }



        /*Description:To update tender information*/

        public ProcessResponse UpdateTender(TenderRequest oTenderRequest)
        {
            // Updates each tender in the request. A new baton is created first so that the access,
            // diagnostics and business helpers below all share it.
            moBaton = new CBaton();
            bool pbLogSession = false;


            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is the only status this method can report without calling CTender, and it is
            // used when the login check refuses the token.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                // A request with a null tender list passes this point, then throws when the loop
                // reads its Count. The catch block records that message and the response still
                // comes back.
                poResponse.Token = oTenderRequest.Token;

                // The update is gated by the TENDER submodule check. A Fail result stops the call
                // before any tender is updated.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }


                // Items are updated one after another. Unlike DraftTender, no ObjectInfo is built
                // here, so the response carries no ids, only the token and ProcessDetails.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    // The cast to int happens before CTender.UpdateTender runs, so the baton's
                    // ProcessId already names the item being updated.
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.UpdateTender(oTenderRequest.tender[processIndex]);

                    // With four items where the second returns ValidationFault, all four are still
                    // attempted, because the loop never looks at the code; only an exception stops
                    // it.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception from one update ends the loop. Tenders updated before it are not
                // rolled back by this method.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                // These exit diagnostics also run when the login check returned from inside the
                // try block.
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives processDetails by ref after all updates, and whatever it
                // leaves in the variable becomes the response's ProcessDetails.
                oCTools.ExitHandler(null, ref processDetails);

                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // The response holds the token (possibly blanked) and ProcessDetails; ObjectInfo is
            // never set by this method.
            return poResponse;
        }


        /*Description: Service to submit tender information*/


        public ProcessResponse SubmitTender(TenderRequest oTenderRequest)
        {
            // Submits each tender in the request through CTender.SubmitTender and reports the
            // submitted tender ids in ObjectInfo.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // This Fail value reaches ProcessStatus only on the login-refusal path. Inside the
            // loop it is overwritten by each submission's own result.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // A Fail from the TENDER access check leaves every item unsubmitted, and the
                // response has no ObjectInfo.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Each item is submitted on its own. A ValidationFault on one item does not stop
                // the next item from being submitted.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.SubmitTender(oTenderRequest.tender[processIndex]);

                    // ValidationFault still counts as reportable. A submission that failed
                    // validation is listed in ObjectInfo next to successful ones, and the entry
                    // does not say which of the two it was.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // ObjectId is the item's TENDER_ID and ProcessId echoes its PROCESS_ID, so
                        // the caller can match each entry back to the request item it came from.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oTenderRequest.tender[processIndex].tenderDetails.TENDER_ID),
                            ProcessId = Convert.ToInt32(oTenderRequest.tender[processIndex].PROCESS_ID)
                        });
                    }

                    // The status comes from SubmitTender for this item. With five items, it is
                    // written five times, and the fifth write carries the last item's result.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // If the third of five submissions throws, the first two may already be listed in
                // ObjectInfo, and the fourth and fifth are never attempted.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs after ManageScheduledProcess, in the same order as every other
                // method here.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // The response carries the token, the ObjectInfo built in the loop (null if no item
            // qualified) and ProcessDetails.
            return poResponse;
        }

        /*Description: Service to invite tender information*/


        public ProcessResponse InviteTender(TenderRequest oTenderRequest)
        {
            // Sends invitations for each tender through CTender.InviteTender. The response shape
            // matches SubmitTender.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // Invitations need the TENDER submodule. A refused token ends the call with
                // ProcessStatus Fail and no invitation sent.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Invitations go out in list order. The loop has no early exit on a failure code,
                // so a Fail for one tender does not stop the others.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;
                    var liOperationId = oTenderRequest.tender[processIndex].tenderDetails.OPERATION_ID.Value;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.InviteTender(oTenderRequest.tender[processIndex]);

                    // Only Success and ValidationFault give an ObjectInfo entry. For two tenders
                    // returning Fail and Success, ObjectInfo holds just the second tender's id.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // The entry's ids pass through Convert.ToInt32. A TENDER_ID too large for
                        // int throws, which ends the loop at this tender.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oTenderRequest.tender[processIndex].tenderDetails.TENDER_ID),
                            ProcessId = Convert.ToInt32(oTenderRequest.tender[processIndex].PROCESS_ID)
                        });
                    }

                    // The invitation result is recorded while this tender's PROCESS_ID is still
                    // the baton's ProcessId.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // The exception is recorded as a plain message. The catch does not change
                // ProcessStatus, so the last status written before the throw remains.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs only after all invitations, so it sees the baton as the whole
                // loop left it.
                oCTools.ExitHandler(null, ref processDetails);

                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the invite results, with a null ObjectInfo when no tender was invited with
            // Success or ValidationFault.
            return poResponse;
        }

        /*Description: Service to publish tender information*/

        public ProcessResponse PublishTender(TenderRequest oTenderRequest)
        {
            // Publishes each tender through CTender.PublishTender and lists the published tender
            // ids in ObjectInfo.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is the default outcome and is reported only when the login check refuses the
            // caller.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // Publishing uses the TENDER submodule. Compare PublishReverseBid, which runs the
                // same business call under REVERSE_BID.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Tenders are published one by one in request order. Nothing here checks that two
                // items name the same tender, so a duplicate is passed to PublishTender twice.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.PublishTender(oTenderRequest.tender[processIndex]);

                    // Example: for three tenders where PublishTender returns ValidationFault,
                    // Success and Fail, ObjectInfo gets two entries, for the first and second
                    // tenders, in that order.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // The entries are appended in loop order, so ObjectInfo keeps the order of
                        // the request items that qualified.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oTenderRequest.tender[processIndex].tenderDetails.TENDER_ID),
                            ProcessId = Convert.ToInt32(oTenderRequest.tender[processIndex].PROCESS_ID)
                        });
                    }

                    // The baton's status is written once per published item, after its ProcessId
                    // was set.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // If the second of four items throws, the third and fourth are never published.
                // The first may already appear in ObjectInfo.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler receives the list by ref. The response takes the list only after
                // this call has returned.
                oCTools.ExitHandler(null, ref processDetails);

                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // The response carries the token, ObjectInfo and ProcessDetails for this publish
            // request.
            return poResponse;
        }

        /*Description: Service to republish tender information*/

        public ProcessResponse RePublishTender(TenderRequest oTenderRequest)
        {
            // Republishes each tender through CTender.RePublishTender, using the same loop and
            // ObjectInfo rules as PublishTender.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // A caller refused for the TENDER submodule cannot republish, and the method
                // returns before the loop.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Each item's republish is independent. A Fail result only changes which ids are
                // reported; it does not stop the loop.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.RePublishTender(oTenderRequest.tender[processIndex]);

                    // Success and ValidationFault both yield an entry, so ObjectInfo can list a
                    // tender whose republish did not pass validation.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // ObjectId holds the tender's TENDER_ID and ProcessId its PROCESS_ID, both
                        // converted to int.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oTenderRequest.tender[processIndex].tenderDetails.TENDER_ID),
                            ProcessId = Convert.ToInt32(oTenderRequest.tender[processIndex].PROCESS_ID)
                        });
                    }

                    // The last item's RePublishTender result is the final status written in the
                    // loop.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // The loop stops at the item that threw. Earlier republished tenders stay as
                // CTender left them.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // Exit handling runs last, after diagnostics and ManageScheduledProcess, whatever
                // path led here.
                oCTools.ExitHandler(null, ref processDetails);

                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // The republish response goes back to the caller with ObjectInfo null when no item
            // qualified.
            return poResponse;
        }

        /*Description: Service to revise tender information*/

        public ProcessResponse ReviseTender(TenderRequest oTenderRequest)
        {
            // Revises each tender through CTender.ReviseTender and reports the revised tender ids
            // in ObjectInfo.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // Revision is gated by the TENDER submodule check, like DraftTender and
                // InviteTender.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Revisions run in list order. An empty list returns a response with null
                // ObjectInfo and no business call made.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;
                    var liOperationId = oTenderRequest.tender[processIndex].tenderDetails.OPERATION_ID.Value;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.ReviseTender(oTenderRequest.tender[processIndex]);

                    // The same two codes qualify as in the other tender writes. Example: Fail,
                    // Fail, Success yields a single ObjectInfo entry, for the third tender.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // The TENDER_ID reported is read from the request item after ReviseTender
                        // returns, so it shows the item's value at that moment.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oTenderRequest.tender[processIndex].tenderDetails.TENDER_ID),
                            ProcessId = Convert.ToInt32(oTenderRequest.tender[processIndex].PROCESS_ID)
                        });
                    }

                    // The status is written after each revision, while this item's ProcessId is
                    // current.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // A thrown exception ends the revisions. Its message is the only trace of the
                // failure that the catch adds to the baton.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler sees the baton after every revision attempted in this call.
                oCTools.ExitHandler(null, ref processDetails);

                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the revision response with token, ObjectInfo and ProcessDetails.
            return poResponse;
        }

        /*Description: Service to Obsolete tender information*/

        public ProcessResponse ObsoleteTender(TenderRequest oTenderRequest)
        {
            // Marks each tender obsolete through CTender.ObsoleteTender and lists the affected
            // tender ids in ObjectInfo.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // A Fail from the TENDER access check returns before any tender is marked.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Each tender is processed in order. A Fail for one tender is recorded as status
                // but does not end the loop.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.ObsoleteTender(oTenderRequest.tender[processIndex]);

                    // With two tenders returning Success and ValidationFault, both appear in
                    // ObjectInfo, even though only the first returned Success.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // ObjectId is the converted TENDER_ID. A value outside the int range
                        // throws and stops the loop here.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oTenderRequest.tender[processIndex].tenderDetails.TENDER_ID),
                            ProcessId = Convert.ToInt32(oTenderRequest.tender[processIndex].PROCESS_ID)
                        });
                    }

                    // The status recorded here is this tender's ObsoleteTender result.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // After an exception, ProcessStatus keeps the value of the last completed item, or
                // the baton's starting value if none completed.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler receives the list by ref, after ManageScheduledProcess(false).
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the response of the obsolete request.
            return poResponse;
        }

        /*Description: Service to remove tender information*/

        public ProcessResponse RemoveTender(TenderRequest oTenderRequest)
        {
            // Removes each tender through CTender.RemoveTender. Like UpdateTender, it builds no
            // ObjectInfo.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // Removal needs the TENDER submodule. A refused caller gets ProcessStatus Fail and
                // nothing is removed.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Tenders are removed in list order. A tender that appears twice in the request is
                // passed to RemoveTender twice.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.RemoveTender(oTenderRequest.tender[processIndex]);

                    // No code is checked before the next removal, so one Fail does not prevent
                    // later tenders from being removed.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop. Tenders removed before it stay removed as far as
                // this method is concerned.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler runs once, after all removals, on the shared baton.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // The response carries only the token and ProcessDetails, since no ObjectInfo is built
            // for removals.
            return poResponse;
        }

        /*Description: Service to process tender reminder notification*/

        public ProcessResponse ProcessTenderReminderNotification(DataRequest oTenderReminderNotificationRequest)
        {
            // Runs the tender reminder notification pass. Only the request's token is used; no
            // item list or other field is read from it.
            moBaton = new CBaton();

            bool pbLogSession = false;
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            // This stays null unless an exception occurs. In that case it holds the exception
            // message as the single argument of the gateway message.
            List<string> soMessageArgs = null;
            List<ProcessDetail> processDetails = new List<ProcessDetail>();

            string lsWHERE_CLAUSE = string.Empty;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            // The code is initialised to Fail in one step. Unlike most methods here, this value is
            // not written to ProcessStatus when the login check fails.
            CEnumerator.ReturnCode loReturnCode = CEnumerator.ReturnCode.Fail;
            ProcessResponse poResponse = new ProcessResponse();
            try
            {
                //Diagnostics
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);


                //Access Control
                poResponse.Token = oTenderReminderNotificationRequest.Token;
                // The reminder run is gated by the TENDER submodule.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }

                    // This early return sets no ProcessStatus; the finally block still adds exit
                    // diagnostics and ProcessDetails.
                    return poResponse;
                }

                // There is no item list, so the single reminder run uses the fixed ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // The business call takes no arguments, so the request contributes nothing beyond
                // the token checked above.
                loReturnCode = oCTender.ProcessTenderReminderNotification();
                moBaton.Messages.ProcessStatus = (int)loReturnCode;
            }
            catch (Exception ex)
            {

                soMessageArgs = new List<string>();
                soMessageArgs.Add(ex.Message);
                // The exception text is wrapped as the argument of the GATEWAY message with id 1
                // through CMsgManager, instead of being added raw as most methods here do.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.GATEWAY, (1), soMessageArgs));
            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives processDetails by ref, after diagnostics exit and
                // ManageScheduledProcess.
                oCTools.ExitHandler(null, ref processDetails);

                poResponse.ProcessDetails = processDetails;


                loWrenchDiagnostics = null;
                oCTender = null;
                oCAccessControl = null;
                processDetails = null;

            }
            // Returns a ProcessResponse with no ObjectInfo; the outcome of the reminder run is in
            // the baton status and ProcessDetails.
            return poResponse;
        }

        /*Description: Service to get administrative privileges for tender module.*/

        public DataResponse IsTenderAdministrativeUser(DataRequest oGetTenderRequest)
        {
            // Passes the whole request to CTender.IsTenderAdministrativeUser and returns only the
            // DataList of its result.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // This Fail is used only if the login check refuses the caller; the query below does
            // not assign it.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            // The response is created before try, so it is always returned, with a null DataList
            // after a refused login or an exception.
            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oGetTenderRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        // Blanking happens only when pbLogSession was set by the failed check.
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // A single query uses the fixed ProcessId 1 instead of a per-item PROCESS_ID.
                this.moBaton.Messages.ProcessId = 1;

                // Only DataList is copied from the business result. Any other members of the
                // returned object are dropped, and ProcessDetails are set later in the finally
                // block.
                poDataResponse.DataList = oCTender.IsTenderAdministrativeUser(oGetTenderRequest).DataList;
            }
            catch (Exception ex)
            {
                // A failure inside the business call leaves DataList unset and adds the exception
                // message to the baton.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs after the query, so the ProcessDetails it provides belong to
                // this call's baton.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the data response with token, DataList and ProcessDetails.
            return poDataResponse;
        }


        /*Description: Service to draft reverse bid information*/

        public ProcessResponse DraftReverseBid(TenderRequest oTenderRequest)
        {
            // Drafts reverse bids through the same CTender.DraftTender that DraftTender calls. The
            // only difference from DraftTender in this class is the REVERSE_BID submodule passed
            // to the login check.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is stored as ProcessStatus only if the REVERSE_BID access check refuses the
            // token.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // The submodule argument is the only thing separating this path from DraftTender;
                // the same business call follows.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Each reverse bid is drafted as a tender item in list order, with its own
                // PROCESS_ID on the baton.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;
                    var liOperationId = oTenderRequest.tender[processIndex].tenderDetails.OPERATION_ID.Value;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.DraftTender(oTenderRequest.tender[processIndex]);

                    // A reverse-bid draft that ends in ValidationFault is still reported in
                    // ObjectInfo, as in DraftTender.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // The reported ObjectId is TENDER_ID, because reverse bids come in the
                        // same tender item shape.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oTenderRequest.tender[processIndex].tenderDetails.TENDER_ID),
                            ProcessId = Convert.ToInt32(oTenderRequest.tender[processIndex].PROCESS_ID)
                        });
                    }

                    // The draft status is written per item, so two items give two writes, and the
                    // second write carries the second result.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // A throw ends the drafting. ObjectInfo keeps any entries added before it.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives processDetails by ref, as in every method of this class.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the draft response for the reverse-bid request.
            return poResponse;
        }



        /*Description: To update reverse bid information*/

        public ProcessResponse UpdateReverseBid(TenderRequest oTenderRequest)
        {
            // Updates reverse bids through CTender.UpdateTender, the same call UpdateTender uses,
            // with access checked for REVERSE_BID.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // A refused REVERSE_BID check ends the call with ProcessStatus Fail before any
                // update.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }


                // Items are updated in order. As in UpdateTender, no ObjectInfo is produced, so
                // the caller gets no ids back.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.UpdateTender(oTenderRequest.tender[processIndex]);

                    // Example: three items returning Success, Success and Fail give three status
                    // writes, and the last one carries Fail.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception stops further updates. The message is added without any gateway
                // wrapping.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler is the last step that touches the baton in this call.
                oCTools.ExitHandler(null, ref processDetails);

                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns token and ProcessDetails only.
            return poResponse;
        }


        /*Description: Service to submit reverse bid information*/


        public ProcessResponse SubmitReverseBid(TenderRequest oTenderRequest)
        {
            // Submits reverse bids through CTender.SubmitTender, under the REVERSE_BID access
            // check.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // Only the REVERSE_BID submodule is checked here, not TENDER, even though the
                // tender submission call is reused.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Each reverse bid is submitted in request order, and a failing code does not stop
                // the loop.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.SubmitTender(oTenderRequest.tender[processIndex]);

                    // Successful and validation-faulted submissions are both listed. For a single
                    // item returning Fail, ObjectInfo stays null.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // ObjectId and ProcessId are both converted with Convert.ToInt32, so an
                        // oversized id ends the loop through the catch.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oTenderRequest.tender[processIndex].tenderDetails.TENDER_ID),
                            ProcessId = Convert.ToInt32(oTenderRequest.tender[processIndex].PROCESS_ID)
                        });
                    }

                    // The status write follows the ObjectInfo step for the same item.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // The exception message is added raw to the baton.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler runs after ManageScheduledProcess(false).
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the reverse-bid submission response.
            return poResponse;
        }


        /// <summary>
        /// Creates reverse bids through the dedicated CTender.CreateReverseBid, whereas
        /// DraftReverseBid, UpdateReverseBid and SubmitReverseBid reuse the tender methods. The
        /// results are collected in ObjectInfo by TENDER_ID.
        /// </summary>
        public ProcessResponse CreateReverseBid(TenderRequest oTenderRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is the status used when the REVERSE_BID check refuses the caller.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // Creation is gated by REVERSE_BID.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Reverse bids are created in list order; a duplicate item is sent to
                // CreateReverseBid twice.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;
                    var liOperationId = oTenderRequest.tender[processIndex].tenderDetails.OPERATION_ID.Value;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.CreateReverseBid(oTenderRequest.tender[processIndex]);

                    // Success and ValidationFault both give an ObjectInfo entry for the created
                    // reverse bid.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // The TENDER_ID reported is read from the request item after
                        // CreateReverseBid returns, so it shows the item's value at that point.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oTenderRequest.tender[processIndex].tenderDetails.TENDER_ID),
                            ProcessId = Convert.ToInt32(oTenderRequest.tender[processIndex].PROCESS_ID)
                        });
                    }

                    // The per-item status is written with this item's ProcessId on the baton.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // A throw ends creation. Reverse bids created earlier in the loop are not undone
                // here.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives the list by ref after all items.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns token, ObjectInfo and ProcessDetails for the creation request.
            return poResponse;
        }

        /*Description: Service to publish reverse bid information*/

        public ProcessResponse PublishReverseBid(TenderRequest oTenderRequest)
        {
            // Publishes reverse bids through CTender.PublishTender, the same business call as
            // PublishTender, under the REVERSE_BID access check.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // The REVERSE_BID submodule is the only difference from PublishTender before the
                // loop.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Items are published in order, and each gets its own ProcessId before the call.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.PublishTender(oTenderRequest.tender[processIndex]);

                    // Example: two reverse bids returning Success and Fail give a single
                    // ObjectInfo entry, for the first.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // ObjectId is TENDER_ID, the same field used when publishing ordinary
                        // tenders.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oTenderRequest.tender[processIndex].tenderDetails.TENDER_ID),
                            ProcessId = Convert.ToInt32(oTenderRequest.tender[processIndex].PROCESS_ID)
                        });
                    }

                    // The status is stored after each publish.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // A thrown exception stops publishing, and only its message is kept.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs after ManageScheduledProcess(false), on every path.
                oCTools.ExitHandler(null, ref processDetails);

                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the publish response for reverse bids.
            return poResponse;
        }

        /// <summary>
        /// Marks reverse bids obsolete through CTender.ObsoleteTender, under the REVERSE_BID access
        /// check, and lists them in ObjectInfo by TENDER_ID.
        /// </summary>
        public ProcessResponse ObsoleteReverseBid(TenderRequest oTenderRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // The call returns before the loop if the REVERSE_BID check reports Fail.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Each reverse bid is processed in order, and a failure code does not interrupt
                // the loop.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.ObsoleteTender(oTenderRequest.tender[processIndex]);

                    // ObjectInfo is created only when the first qualifying result arrives.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // Both ids are converted to int before they are stored in the entry.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oTenderRequest.tender[processIndex].tenderDetails.TENDER_ID),
                            ProcessId = Convert.ToInt32(oTenderRequest.tender[processIndex].PROCESS_ID)
                        });
                    }

                    // The status is written once per reverse bid.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception leaves later items untouched.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs after all items that were attempted.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the obsolete response for reverse bids.
            return poResponse;
        }
        /*Description: Service to remove reverse bid information*/

        public ProcessResponse RemoveReverseBid(TenderRequest oTenderRequest)
        {
            // Removes reverse bids through CTender.RemoveTender under the REVERSE_BID access
            // check; no ObjectInfo is built.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // A refused REVERSE_BID check means nothing is removed.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Removals run in request order and ignore the codes they return.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.RemoveTender(oTenderRequest.tender[processIndex]);

                    // The status of each removal is written to the baton while that item's
                    // ProcessId is current.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // The message of a thrown exception is added and the remaining removals are
                // skipped.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler runs once after the loop.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns token and ProcessDetails for the removal request.
            return poResponse;
        }

        /*Description: Service to get reverse bid tender list*/

        public DataResponse GetReverseBidList(DataRequest oGetTenderRequest)
        {
            // Lists reverse bids by sending the caller's request, with a category filter added, to
            // the shared CTender.GetTenderList query.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // This value is used only as the status of a refused login; the list query never
            // assigns it.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oGetTenderRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // A single query runs under the fixed ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // A CATEGORY filter holding the REVERSE_BID category (as a long) is appended, so
                // the shared list query returns reverse bids. The caller's request is changed in
                // place: reusing it adds a second CATEGORY entry, and a null objectProperties
                // throws into the catch.
                oGetTenderRequest.objectProperties.Add(new ObjectProperty() { PROPERTY = "CATEGORY", PROPERTY_VALUE = (long)CEnumerator.TenderCategory.REVERSE_BID });
                // Only the DataList of the query result is copied into the response.
                poDataResponse.DataList = oCTender.GetTenderList(oGetTenderRequest).DataList;
            }
            catch (Exception ex)
            {
                // If adding the filter or the query throws, DataList stays unset and only the
                // message is kept.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs after the query, with processDetails passed by ref.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the reverse-bid list response.
            return poDataResponse;
        }

        /*Description: Service to get reverse bid tender details*/

        public DataResponse GetReverseBidDetails(DataRequest oGetTenderRequest)
        {
            // Passes the caller's request unchanged to CTender.GetTenderDetails, the same query
            // GetTenderDetails uses; only the REVERSE_BID access check differs.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // The Fail value is used only when the login check refuses the token.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oGetTenderRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The single query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // No category filter is added here, unlike GetReverseBidList, so the query works
                // on whatever the caller put in the request.
                poDataResponse.DataList = oCTender.GetTenderDetails(oGetTenderRequest).DataList;
            }
            catch (Exception ex)
            {
                // An exception leaves DataList unset and records the message.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler receives processDetails by ref after the query.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the details response with token, DataList and ProcessDetails.
            return poDataResponse;
        }


        /*Description: Service to get tender mail message*/
        public DataResponse GetTenderMailMessage(DataRequest getTenderMailMessageRequest)
        {
            // Fetches tender mail message data through CTender.GetTenderMailMessage, checking
            // access for TENDER.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);
            // The response is created before try so that the finally block can always attach
            // ProcessDetails to it.
            DataResponse oDataResponse = new DataResponse();

            CTender oCTender = new CTender(ref moBaton);

            // This stays null unless the catch block needs it to carry the exception message.
            List<string> soMessageArgs = null;
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            string lsWHERE_CLAUSE = string.Empty;
            // Here the access-control helper is created after the business helper, but both
            // receive the same baton by ref.
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            try
            {
                //Diagnostics
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);


                //Access Control
                oDataResponse.Token = getTenderMailMessageRequest.Token;
                // Access is checked against the TENDER submodule.
                if ((int)oCAccessControl.ManageLogin(oDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        oDataResponse.Token = string.Empty;
                    }

                    // This refusal path returns without setting ProcessStatus, unlike the other
                    // query methods that store Fail.
                    return oDataResponse;
                }

                // The single query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;


                // Only the DataList of the result is kept.
                oDataResponse.DataList = oCTender.GetTenderMailMessage(getTenderMailMessageRequest).DataList;
            }
            catch (Exception ex)
            {

                soMessageArgs = new List<string>();
                soMessageArgs.Add(ex.Message);
                // The exception message becomes the single argument of the GATEWAY message with id
                // 1 looked up through CMsgManager, and that message is added to the baton.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.GATEWAY, (1), soMessageArgs));
            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler runs after ManageScheduledProcess(false), as in the other methods.
                oCTools.ExitHandler(null, ref processDetails);


                oDataResponse.ProcessDetails = processDetails;


                loWrenchDiagnostics = null;
                oCTender = null;
                oCAccessControl = null;
                processDetails = null;

            }
            // Returns the mail message response.
            return oDataResponse;
        }



        /*Description: Service to get reverse bid mail message*/

        public DataResponse GetReverseBidMailMessage(DataRequest getReverseBidMailMessageRequest)
        {
            // Fetches mail message data for reverse bids through the same
            // CTender.GetTenderMailMessage, under the REVERSE_BID access check.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();

            CTender oCTender = new CTender(ref moBaton);

            // This list is used only in the catch block, where it carries the exception text into
            // the gateway message.
            List<string> soMessageArgs = null;
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            string lsWHERE_CLAUSE = string.Empty;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            try
            {
                //Diagnostics
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);


                //Access Control
                oDataResponse.Token = getReverseBidMailMessageRequest.Token;
                // The REVERSE_BID submodule is the only difference from GetTenderMailMessage
                // before the query.
                if ((int)oCAccessControl.ManageLogin(oDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        oDataResponse.Token = string.Empty;
                    }

                    // The refusal path returns without a ProcessStatus; the finally block still
                    // runs.
                    return oDataResponse;
                }

                this.moBaton.Messages.ProcessId = 1;


                // The request is passed unchanged, so any filtering depends entirely on what the
                // caller supplies.
                oDataResponse.DataList = oCTender.GetTenderMailMessage(getReverseBidMailMessageRequest).DataList;
            }
            catch (Exception ex)
            {

                soMessageArgs = new List<string>();
                soMessageArgs.Add(ex.Message);
                // The exception is wrapped through CMsgManager in the same way as
                // GetTenderMailMessage does.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.GATEWAY, (1), soMessageArgs));
            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);


                oDataResponse.ProcessDetails = processDetails;


                loWrenchDiagnostics = null;
                oCTender = null;
                oCAccessControl = null;
                processDetails = null;

            }
            // Returns the reverse-bid mail message response.
            return oDataResponse;
        }

        /*Description: Service to get tender revision information*/

        public DataResponse GetTenderRevisions(DataRequest oGetTenderRevisionsRequest)
        {
            // Returns the DataList from CTender.GetTenderRevisions for the caller's request, under
            // the TENDER access check.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // The code stays Fail and is used only for a refused login.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oGetTenderRevisionsRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under the fixed ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // The request is passed as received, and only DataList is copied back.
                poDataResponse.DataList = oCTender.GetTenderRevisions(oGetTenderRevisionsRequest).DataList;
            }
            catch (Exception ex)
            {
                // A failure leaves DataList null and adds the message to the baton.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs after the query on every path.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the revisions response.
            return poDataResponse;
        }


        /*Description: Service to get tender list*/

        public DataResponse GetTenderList(DataRequest oGetTenderRequest)
        {
            // Lists tenders by adding a TENDER category filter to the caller's request before
            // calling CTender.GetTenderList.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // This Fail is reported only if access is refused.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oGetTenderRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // A CATEGORY filter holding the TENDER category (as a long) is appended. This is
                // the counterpart of GetReverseBidList, so the two methods differ only in this
                // value and the submodule. Each call adds one more entry to the caller's
                // objectProperties.
                oGetTenderRequest.objectProperties.Add(new ObjectProperty() { PROPERTY = "CATEGORY", PROPERTY_VALUE = (long)CEnumerator.TenderCategory.TENDER });
                // The filtered request goes to the shared list query, and its DataList becomes the
                // response data.
                poDataResponse.DataList = oCTender.GetTenderList(oGetTenderRequest).DataList;
            }
            catch (Exception ex)
            {
                // A null objectProperties or a failing query ends up here, and DataList stays
                // unset.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler receives the list by ref after the query.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the tender list response.
            return poDataResponse;
        }

        /*Description: Service to get tender details*/

        public DataResponse GetTenderDetails(DataRequest oGetTenderRequest)
        {
            // Returns the DataList from CTender.GetTenderDetails for the caller's request, under
            // the TENDER access check.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // The Fail status applies only to a refused login.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oGetTenderRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under the fixed ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // The request is not modified, and only DataList is copied back.
                poDataResponse.DataList = oCTender.GetTenderDetails(oGetTenderRequest).DataList;
            }
            catch (Exception ex)
            {
                // An exception leaves DataList unset.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs after diagnostics exit and ManageScheduledProcess(false).
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the tender details response.
            return poDataResponse;
        }


        /*Description:Tender Bid Summary*/
        public DataResponse GetTenderBidSummary(DataRequest oGetTenderRequest)
        {
            // Returns the DataList from CTender.GetTenderBidSummary, under the TENDER access
            // check.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // This Fail status is used only on the refusal path.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oGetTenderRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // The caller's request goes through unchanged.
                poDataResponse.DataList = oCTender.GetTenderBidSummary(oGetTenderRequest).DataList;
            }
            catch (Exception ex)
            {
                // Only the exception message is kept; DataList stays null.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the bid summary response.
            return poDataResponse;
        }

        /// <summary>
        /// Returns the DataList from CTender.GetTenderComparisonDetails for the caller's request,
        /// under the TENDER access check.
        /// </summary>
        public DataResponse GetTenderComparisonDetails(DataRequest oGetTenderRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // The Fail value applies only to a refused login.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oGetTenderRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // A single query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // Any other part of the business result besides DataList is dropped.
                poDataResponse.DataList = oCTender.GetTenderComparisonDetails(oGetTenderRequest).DataList;
            }
            catch (Exception ex)
            {
                // The exception message is added raw to the baton.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs after the query.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the comparison response.
            return poDataResponse;
        }

        /*Description: Service to get recommendation details*/
        public DataResponse GetRecommendationDetails(DataRequest oGetRecommendationDetailsRequest)
        {
            // Returns the DataList from CTender.GetRecommendationDetails, under the TENDER access
            // check.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is reported only if access is refused.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oGetRecommendationDetailsRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // The request is passed through unchanged.
                poDataResponse.DataList = oCTender.GetRecommendationDetails(oGetRecommendationDetailsRequest).DataList;
            }
            catch (Exception ex)
            {
                // A failure leaves DataList unset.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler receives processDetails by ref after the query.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the recommendation details response.
            return poDataResponse;
        }


        /// <summary>
        /// Returns the DataList from CTender.GetPOList for the caller's request, under the TENDER
        /// access check.
        /// </summary>
        public DataResponse GetPOList(DataRequest oGetPOListRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // The Fail status is used only for a refused login.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oGetPOListRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The single query uses ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // Only DataList is taken from the business result.
                poDataResponse.DataList = oCTender.GetPOList(oGetPOListRequest).DataList;
            }
            catch (Exception ex)
            {
                // An exception leaves DataList null and records the message.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs last on the shared baton.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the list response.
            return poDataResponse;
        }



        /*Description: Service to get tender bid details*/

        public DataResponse GetTenderBidDetails(DataRequest oGetTenderBidDetailsRequest)
        {
            // Returns the DataList from CTender.GetTenderBidDetails, under the TENDER access
            // check.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is the status only for the refusal path.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oGetTenderBidDetailsRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under the fixed ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // The request is passed as received.
                poDataResponse.DataList = oCTender.GetTenderBidDetails(oGetTenderBidDetailsRequest).DataList;
            }
            catch (Exception ex)
            {
                // The exception message is kept, and DataList stays unset.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the bid details response.
            return poDataResponse;
        }

        /// <summary>
        /// Returns the DataList from CTender.GetBidRevisionDetails, under the TENDER access check.
        /// </summary>
        public DataResponse GetBidRevisionDetails(DataRequest oGetBidRevisionDetailsRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // This Fail value is used only if access is refused.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oGetBidRevisionDetailsRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // Only DataList is copied into the response.
                poDataResponse.DataList = oCTender.GetBidRevisionDetails(oGetBidRevisionDetailsRequest).DataList;
            }
            catch (Exception ex)
            {
                // A failure adds its message and leaves DataList null.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs after the query on every path.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the bid revision response.
            return poDataResponse;
        }

        /*Description: Service to get tender vendors*/

        public DataResponse GetTenderVendors(DataRequest oGetTenderVendorsRequest)
        {
            // Returns the DataList from CTender.GetTenderVendors, under the TENDER access check.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is the status for a refused login only.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oGetTenderVendorsRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // The caller's request is passed unchanged.
                poDataResponse.DataList = oCTender.GetTenderVendors(oGetTenderVendorsRequest).DataList;
            }
            catch (Exception ex)
            {
                // The exception message is recorded and DataList is left unset.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the vendors response.
            return poDataResponse;
        }

        #region TenderRecommendation
        /*Description: Service to manage recommendation for the tender*/

        public ProcessResponse ManageRecommendation(TenderRecommendationRequest oTenderRecommendationRequest)
        {
            // Passes each recommendation in the request to CTender.ManageRecommendation. The
            // results are not collected in ObjectInfo.
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is the status only when the TENDER check refuses the token.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                // This method reads the list from tenderRecommendations, not from a tender list; a
                // null list throws when the loop reads its Count, and the catch records it.
                poResponse.Token = oTenderRecommendationRequest.Token;

                // Managing recommendations needs the TENDER submodule.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Recommendations are handled in request order, and the loop never checks the
                // codes returned.
                for (processIndex = 0; processIndex < oTenderRecommendationRequest.tenderRecommendations.Count; processIndex++)
                {
                    // Each recommendation's own PROCESS_ID is put on the baton before it is
                    // handled.
                    this.moBaton.Messages.ProcessId = (int)oTenderRecommendationRequest.tenderRecommendations[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.ManageRecommendation(oTenderRecommendationRequest.tenderRecommendations[processIndex]);

                    // Example: for recommendations returning Success and then ValidationFault, the
                    // last status written is ValidationFault.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining recommendations.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler runs after all recommendations that were attempted.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;

                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns token and ProcessDetails only.
            return poResponse;
        }
        #endregion

        #region Tender Bid

        /// <summary>
        /// Accepts each bid item through CTender.AcceptTender and lists the tender each bid belongs
        /// to in ObjectInfo.
        /// </summary>
        public ProcessResponse AcceptTender(BidRequest oBidRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is reported only if the login check refuses the caller.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                // The bid list is read from the bid property of the BidRequest.
                poResponse.Token = oBidRequest.Token;

                // Accepting is gated by the TENDER submodule.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Bids are accepted in request order, and a failure code does not stop the loop.
                for (processIndex = 0; processIndex < oBidRequest.bid.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oBidRequest.bid[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.AcceptTender(oBidRequest.bid[processIndex]);

                    // Success and ValidationFault both produce an entry.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // ObjectId is taken from bidHeader.TENDER_ID, not BID_ID, so two accepted
                        // bids on the same tender give two entries with the same ObjectId and
                        // different ProcessIds.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oBidRequest.bid[processIndex].bidHeader.TENDER_ID),
                            ProcessId = Convert.ToInt32(oBidRequest.bid[processIndex].PROCESS_ID)
                        });
                    }

                    // The status write for each bid comes after its ObjectInfo step.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, and earlier entries remain.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs after ManageScheduledProcess(false).
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the accept response.
            return poResponse;
        }

        /// <summary>
        /// Rejects each bid item through CTender.RejectTender and reports the tender ids, following
        /// the same rules as AcceptTender.
        /// </summary>
        public ProcessResponse RejectTender(BidRequest oBidRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // The Fail status is used only for a refused login.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oBidRequest.Token;

                // Rejection needs the TENDER submodule.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Bids are rejected in order, each under its own ProcessId.
                for (processIndex = 0; processIndex < oBidRequest.bid.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oBidRequest.bid[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.RejectTender(oBidRequest.bid[processIndex]);

                    // Example: rejections returning Fail, Success and Success give two ObjectInfo
                    // entries, for the second and third bids.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // The ObjectId is the bid's TENDER_ID, as in AcceptTender.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oBidRequest.bid[processIndex].bidHeader.TENDER_ID),
                            ProcessId = Convert.ToInt32(oBidRequest.bid[processIndex].PROCESS_ID)
                        });
                    }

                    // The status is stored after each rejection.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // A throw stops further rejections.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the reject response.
            return poResponse;
        }

        /// <summary>
        /// Creates each bid through CTender.CreateBid and reports the new bids in ObjectInfo by
        /// BID_ID.
        /// </summary>
        public ProcessResponse CreateBid(BidRequest oBidRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // This Fail status belongs only to a refused login.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oBidRequest.Token;

                // Creating bids is gated by TENDER, while SubmitVendorReverseBid runs the same
                // CreateBid under REVERSE_BID.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }

                // Bids are created in request order.
                for (processIndex = 0; processIndex < oBidRequest.bid.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oBidRequest.bid[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.CreateBid(oBidRequest.bid[processIndex]);

                    // A bid that returns ValidationFault is still listed.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // BID_ID is read after CreateBid returns, so the entry shows whatever
                        // BID_ID the request item holds at that point.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oBidRequest.bid[processIndex].bidHeader.BID_ID),
                            ProcessId = Convert.ToInt32(oBidRequest.bid[processIndex].PROCESS_ID)
                        });
                    }

                    // The status is written per bid.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, and bids created earlier are not undone here.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler runs after all bids that were attempted.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the create response.
            return poResponse;
        }

        /// <summary>
        /// Updates each bid through CTender.UpdateBid and reports the bids in ObjectInfo by BID_ID.
        /// </summary>
        public ProcessResponse UpdateBid(BidRequest oBidRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is used only when access is refused.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oBidRequest.Token;

                // Bid updates need the TENDER submodule.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }


                // Bids are updated in order, and a failing code does not stop the loop.
                for (processIndex = 0; processIndex < oBidRequest.bid.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oBidRequest.bid[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.UpdateBid(oBidRequest.bid[processIndex]);

                    // Unlike UpdateTender, this update collects ObjectInfo for Success and
                    // ValidationFault results.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // ObjectId is BID_ID, converted to int.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oBidRequest.bid[processIndex].bidHeader.BID_ID),
                            ProcessId = Convert.ToInt32(oBidRequest.bid[processIndex].PROCESS_ID)
                        });
                    }

                    // Each update's result is written to the baton.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // A throw leaves the later bids unprocessed.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the bid update response.
            return poResponse;
        }

        /// <summary>
        /// Revises each bid through CTender.ReviseBid and lists the revised bids by BID_ID.
        /// </summary>
        public ProcessResponse ReviseBid(BidRequest oBidRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // This Fail status applies only to the refusal path.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oBidRequest.Token;

                // Revision is gated by TENDER.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }


                // Bids are revised in request order.
                for (processIndex = 0; processIndex < oBidRequest.bid.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oBidRequest.bid[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.ReviseBid(oBidRequest.bid[processIndex]);

                    // For a single revision returning Fail, ObjectInfo stays null.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // The entry pairs BID_ID with the item's PROCESS_ID.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oBidRequest.bid[processIndex].bidHeader.BID_ID),
                            ProcessId = Convert.ToInt32(oBidRequest.bid[processIndex].PROCESS_ID)
                        });
                    }

                    // The status is stored per revision.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // The exception message is added raw.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler runs after the loop.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the revision response.
            return poResponse;
        }

        /// <summary>
        /// Submits each bid through CTender.SubmitBid and lists the submitted bids by BID_ID.
        /// </summary>
        public ProcessResponse SubmitBid(BidRequest oBidRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is reported only if the login check refuses the token.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oBidRequest.Token;

                // Bid submission needs the TENDER submodule.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }


                // Bids are submitted in order, and each result is recorded before the next bid is
                // handled.
                for (processIndex = 0; processIndex < oBidRequest.bid.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oBidRequest.bid[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.SubmitBid(oBidRequest.bid[processIndex]);

                    // Example: four bids returning Success, ValidationFault, Fail and Success give
                    // three ObjectInfo entries.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // The ids are converted with Convert.ToInt32, so an out-of-range BID_ID
                        // throws and ends the loop.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oBidRequest.bid[processIndex].bidHeader.BID_ID),
                            ProcessId = Convert.ToInt32(oBidRequest.bid[processIndex].PROCESS_ID)
                        });
                    }

                    // The status write uses this bid's ProcessId.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // A thrown exception stops the remaining submissions.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives the list by ref.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the submit response.
            return poResponse;
        }

        /// <summary>
        /// Returns the DataList from CTender.GetTenderVendorDetails, under the TENDER access check.
        /// </summary>
        public DataResponse GetTenderVendorDetails(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // The Fail status is used only for a refused login.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oDataRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // The request is passed unchanged, and only DataList is copied.
                poDataResponse.DataList = oCTender.GetTenderVendorDetails(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                // A failure leaves DataList null.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs after the query.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the vendor details response.
            return poDataResponse;
        }

        /// <summary>
        /// Returns the DataList from CTender.GetTenderVendorList, under the TENDER access check.
        /// </summary>
        public DataResponse GetTenderVendorList(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail applies only if access is refused.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oDataRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The single query uses ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // Only DataList is kept from the result.
                poDataResponse.DataList = oCTender.GetTenderVendorList(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                // The exception message is recorded.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the vendor list response.
            return poDataResponse;
        }

        /// <summary>
        /// Returns the DataList from CTender.GetBidDetails, under the TENDER access check.
        /// </summary>
        public DataResponse GetBidDetails(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // The Fail status is reserved for a refused login.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oDataRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // The caller's request is passed as received.
                poDataResponse.DataList = oCTender.GetBidDetails(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                // An exception leaves DataList unset.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs after the query.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the bid details response.
            return poDataResponse;
        }

        /// <summary>
        /// Returns the DataList from CTender.GetLiveBidSessionDetail, under the REVERSE_BID access
        /// check.
        /// </summary>
        public DataResponse GetLiveBidSessionDetails(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is used only when access is refused.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oDataRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // The gateway method calls the singular GetLiveBidSessionDetail on CTender and
                // copies its DataList.
                poDataResponse.DataList = oCTender.GetLiveBidSessionDetail(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                // A failure records its message, and DataList stays null.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);


                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the live session response.
            return poDataResponse;
        }

        /// <summary>
        /// Updates the session status of each tender item through CTender.UpdateSessionStatus. It
        /// echoes each item's CATEGORY in ObjectInfo whatever the call returned.
        /// </summary>
        public ProcessResponse UpdateSessionStatus(TenderRequest oTenderRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is reported only for a refused login.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // Session updates need the REVERSE_BID submodule.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }


                // Items are processed in order, and each gets its own ProcessId.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.UpdateSessionStatus(oTenderRequest.tender[processIndex]);

                    // ObjectInfo is created after the first business call, whatever its result, so
                    // any request that reaches the loop with at least one item returns a non-null
                    // list, possibly empty.
                    if (poResponse.ObjectInfo == null)
                    {
                        poResponse.ObjectInfo = new List<ObjectInfo>();
                    }
                    // An entry is added only when the item's CATEGORY is not null. Example: items
                    // with CATEGORY set, unset and set give two entries.
                    if (oTenderRequest.tender[processIndex].tenderDetails.CATEGORY != null)
                    {
                        // The entry carries the CATEGORY text in Info and the item's PROCESS_ID.
                        // ObjectId is not set, and PROCESS_ID uses a plain cast here instead of
                        // Convert.ToInt32.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            Info = oTenderRequest.tender[processIndex].tenderDetails.CATEGORY.ToString(),
                            ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID,

                        });
                    }

                    // The status is written after the ObjectInfo step for each item.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, and earlier entries are kept.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler runs after all items.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the session status response.
            return poResponse;
        }

        /// <summary>
        /// Returns the DataList from CTender.GetVendorBidRoomDetails, under the REVERSE_BID access
        /// check.
        /// </summary>
        public DataResponse GetVendorBidRoomDetails(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // The Fail status is used only for the refusal path.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oDataRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // The request is passed unchanged.
                poDataResponse.DataList = oCTender.GetVendorBidRoomDetails(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                // An exception leaves DataList null.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);


                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the bid room response.
            return poDataResponse;
        }

        /// <summary>
        /// Returns the DataList from CTender.GetReverseBidLog, under the REVERSE_BID access check.
        /// </summary>
        public DataResponse GetReverseBidLog(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail applies only to a refused login.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oDataRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // Only DataList is copied from the result.
                poDataResponse.DataList = oCTender.GetReverseBidLog(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                // The exception message is added raw.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler runs after the query.
                oCTools.ExitHandler(null, ref processDetails);


                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the log response.
            return poDataResponse;
        }

        /// <summary>
        /// Passes each tender item to CTender.ProcessVendorNotification under the REVERSE_BID
        /// access check. No ObjectInfo is built.
        /// </summary>
        public ProcessResponse ProcessVendorNotification(TenderRequest oTenderRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // The Fail status is used only if access is refused.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // Vendor notification is gated by REVERSE_BID.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }


                // Notifications are processed in request order, and the returned codes do not stop
                // the loop.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.ProcessVendorNotification(oTenderRequest.tender[processIndex]);

                    // The status is written per item. For two items returning Fail then Success,
                    // the last write carries Success.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // A throw stops the remaining notifications.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns token and ProcessDetails only.
            return poResponse;
        }

        /// <summary>
        /// Closes each reverse bid through CTender.CloseReverseBid under the REVERSE_BID access
        /// check, without building ObjectInfo.
        /// </summary>
        public ProcessResponse CloseReverseBid(TenderRequest oTenderRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is reported only for a refused login.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oTenderRequest.Token;

                // Closing needs the REVERSE_BID submodule.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }


                // Reverse bids are closed in order, and a duplicate item is passed to
                // CloseReverseBid again.
                for (processIndex = 0; processIndex < oTenderRequest.tender.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oTenderRequest.tender[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.CloseReverseBid(oTenderRequest.tender[processIndex]);

                    // The status of each close is written while its ProcessId is current.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler runs after all closes that were attempted.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the close response.
            return poResponse;
        }

        /// <summary>
        /// Submits vendor reverse bids through CTender.CreateBid, the same call CreateBid uses, but
        /// under the REVERSE_BID access check.
        /// </summary>
        public ProcessResponse SubmitVendorReverseBid(BidRequest oBidRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse poResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // The Fail status belongs to the refusal path only.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            int processIndex = 0;
            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poResponse.Token = oBidRequest.Token;

                // REVERSE_BID is checked here, while CreateBid checks TENDER for the same business
                // call.
                if ((int)oCAccessControl.ManageLogin(poResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poResponse;
                }


                // Bid items are processed in order.
                for (processIndex = 0; processIndex < oBidRequest.bid.Count; processIndex++)
                {
                    this.moBaton.Messages.ProcessId = (int)oBidRequest.bid[processIndex].PROCESS_ID;

                    //Invoke the BizLogic method
                    loReturnCode = oCTender.CreateBid(oBidRequest.bid[processIndex]);

                    // Success and ValidationFault both produce an entry.
                    if (loReturnCode == CEnumerator.ReturnCode.Success || loReturnCode == CEnumerator.ReturnCode.ValidationFault)
                    {
                        if (poResponse.ObjectInfo == null)
                        {
                            poResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // ObjectId is the bid's BID_ID, as in CreateBid.
                        poResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oBidRequest.bid[processIndex].bidHeader.BID_ID),
                            ProcessId = Convert.ToInt32(oBidRequest.bid[processIndex].PROCESS_ID)
                        });
                    }

                    // The status is stored after each bid.
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                }
            }
            catch (Exception ex)
            {
                // A throw stops the loop at that bid.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);


                poResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the vendor reverse-bid response.
            return poResponse;
        }

        /// <summary>
        /// Returns the DataList from CTender.GetVendorReverseBidList, under the REVERSE_BID access
        /// check.
        /// </summary>
        public DataResponse GetVendorReverseBidList(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is used only when access is refused.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oDataRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The query runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // The request is passed unchanged.
                poDataResponse.DataList = oCTender.GetVendorReverseBidList(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                // An exception leaves DataList null.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler runs after the query.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the vendor reverse-bid list.
            return poDataResponse;
        }

        /// <summary>
        /// Calls CTender.EnterBidRoom with the caller's request and returns its DataList, under the
        /// REVERSE_BID access check.
        /// </summary>
        public DataResponse EnterBidRoom(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // The Fail status is used only for the refusal path.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oDataRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The single action runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // Only DataList is taken from the result; a failure inside EnterBidRoom reaches
                // the caller through the baton and ProcessDetails.
                poDataResponse.DataList = oCTender.EnterBidRoom(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                // The exception message is recorded, and DataList stays unset.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);

                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the enter response.
            return poDataResponse;
        }

        /// <summary>
        /// Calls CTender.ExitBidRoom with the caller's request and returns its DataList, under the
        /// REVERSE_BID access check.
        /// </summary>
        public DataResponse ExitBidRoom(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail applies only to a refused login.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oDataRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The action runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // Only DataList is copied from the result.
                poDataResponse.DataList = oCTender.ExitBidRoom(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                // An exception leaves DataList null.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler runs after the action.
                oCTools.ExitHandler(null, ref processDetails);


                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }

            // Returns the exit response.
            return poDataResponse;
        }

        /// <summary>
        /// Runs CTender.ProcessReverseBidAutoClose under the REVERSE_BID access check. The response
        /// carries only the token and ProcessDetails.
        /// </summary>
        public DataResponse ProcessReverseBidAutoClose(DataRequest oDataRequest)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is the status only for a refused login; the auto-close call does not assign it.
            loReturnCode = CEnumerator.ReturnCode.Fail;

            DataResponse poDataResponse = new DataResponse();

            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                poDataResponse.Token = oDataRequest.Token;

                //Access Control
                if ((int)oCAccessControl.ManageLogin(poDataResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.REVERSE_BID) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        poDataResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return poDataResponse;
                }

                // The single run uses ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;
                // The call takes no arguments and its result is not stored, so DataList is never
                // set and ProcessStatus is not written on this path.
                oCTender.ProcessReverseBidAutoClose();
            }
            catch (Exception ex)
            {
                // An exception from the auto-close run is recorded as a message.
                moBaton.Messages.Add(ex.Message);

            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);

                CTools oCTools = new CTools(ref moBaton);

                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);


                poDataResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns a DataResponse whose DataList stays unset.
            return poDataResponse;
        }

        /// <summary>
        /// Asks CTender.GenerateBidEvaluatorsOTP for a one-time code using the WrenchOTP request,
        /// and reports only a status through the baton.
        /// </summary>
        public ProcessResponse GenerateBidEvaluatorsOTP(WrenchOTP oWrenchOTP)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            // This method names its response oProcessResponse, but it plays the same role as
            // poResponse elsewhere.
            ProcessResponse oProcessResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is stored as the status when the TENDER check refuses the token.
            loReturnCode = CEnumerator.ReturnCode.Fail;


            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                oProcessResponse.Token = oWrenchOTP.Token;

                // OTP generation is gated by the TENDER submodule.
                if ((int)oCAccessControl.ManageLogin(oProcessResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return oProcessResponse;
                }

                // The single request runs under ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;

                // The business result is cast to ReturnCode before it is stored as an int status;
                // a value outside the enum's named members still passes through the cast
                // unchanged.
                loReturnCode = (CEnumerator.ReturnCode)oCTender.GenerateBidEvaluatorsOTP(oWrenchOTP);
                moBaton.Messages.ProcessStatus = (int)loReturnCode;
            }
            catch (Exception ex)
            {
                // An exception is recorded, and ProcessStatus keeps any value set before it.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oCTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler receives processDetails by ref.
                oCTools.ExitHandler(null, ref processDetails);


                oProcessResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns token and ProcessDetails; no code value is placed in the response itself.
            return oProcessResponse;
        }

        /// <summary>
        /// Passes the OTPVerification request to CTender.ValidateBidEvaluatorsOTP and reports its
        /// result as the baton status.
        /// </summary>
        public ProcessResponse ValidateBidEvaluatorsOTP(OTPVerification oOTPVerification)
        {
            moBaton = new CBaton();
            bool pbLogSession = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            ProcessResponse oProcessResponse = new ProcessResponse();
            CDiagnostics loWrenchDiagnostics = new CDiagnostics(ref moBaton);

            //Create BizLogic Object
            CTender oCTender = new CTender(ref moBaton);

            //Default value
            List<ProcessDetail> processDetails = new List<ProcessDetail>();
            CEnumerator.ReturnCode loReturnCode = new CEnumerator.ReturnCode();

            // Fail is the status for a refused login.
            loReturnCode = CEnumerator.ReturnCode.Fail;


            try
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Entry);
                oProcessResponse.Token = oOTPVerification.Token;

                // Validation is gated by TENDER, like GenerateBidEvaluatorsOTP.
                if ((int)oCAccessControl.ManageLogin(oProcessResponse.Token, ref pbLogSession, true, CEnumerator.Modules.ALL, CEnumerator.SubModules.TENDER) == (int)CEnumerator.ReturnCode.Fail)
                {
                    if (pbLogSession)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)loReturnCode;
                    return oProcessResponse;
                }

                // The single request uses ProcessId 1.
                this.moBaton.Messages.ProcessId = 1;

                // The result is cast to ReturnCode, so a rejected code would show up as that
                // returned value, not as an exception.
                loReturnCode = (CEnumerator.ReturnCode)oCTender.ValidateBidEvaluatorsOTP(oOTPVerification);
                moBaton.Messages.ProcessStatus = (int)loReturnCode;
            }
            catch (Exception ex)
            {
                // A thrown exception adds its message and skips the status write.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                loWrenchDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                CTools oCTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);

                // ExitHandler runs after ManageScheduledProcess(false).
                oCTools.ExitHandler(null, ref processDetails);


                oProcessResponse.ProcessDetails = processDetails;


                oCAccessControl = null;
                loWrenchDiagnostics = null;
                oCTender = null;


                processDetails = null;
            }
            // Returns the validation response with token and ProcessDetails.
            return oProcessResponse;
        }
        #endregion
    }
}
