/*
 * Exposes project operations as gateway calls, each wrapping one CProjects business call in the
 * same sequence: build a fresh CBaton, check the session token through CAccessControl for the
 * PROJECTS module and a submodule, run the business work, then close diagnostics and collect
 * process details for the response. The baton is the shared state. Every helper created in a call
 * receives it by reference, so the access check, business layer, diagnostics and exit handling all
 * read and write the same messages and session. The Manage methods process a list of items one at
 * a time under each item's PROCESS_ID, while the Get methods make a single query and copy its
 * DataList into the response. Cleanup sits in finally blocks, so it runs on success, on a failed
 * login and after an exception alike.
 */
using System;
using System.Collections.Generic;

using Wrench_Shared;
using Wrench_BizLogic;
using Wrench_Utilities;
using Wrench_MessageBank;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.Projects;

namespace Wrench_Gateway
{
    /// <summary>
    /// Holds no state beyond the baton field. Each public method is a self-contained request
    /// handler: the write methods return a ProcessResponse and the read methods return a
    /// DataResponse.
    /// </summary>
    public class Project
    {
        #region Variable
        /// <summary>
        /// Replaced at the start of every public method, so it holds only the baton of the most
        /// recent call. Helpers are handed this field by reference, and during a call they all
        /// operate on that one instance.
        /// </summary>
        private CBaton moBaton;
        #endregion

        /// <summary>
        /// Saves each prequalification template in the request through CProjects, after the session
        /// passes the ORDER_PREQUALIFICATION_TEMPLATE check. The response carries the token and
        /// process details. Unlike the specialisation and RFI type writers, it builds no ObjectInfo
        /// list.
        /// </summary>
        public ProcessResponse ManageOrderPrequalificationTemplate(OrderPrequalificationTemplateRequest orderPrequalificationTemplateRequest)
        {
            // The baton must exist before the helpers below are constructed, because each one is
            // handed this field by reference.
            this.moBaton = new CBaton();

            bool bTokenRenew = false;
            string strTokenId = string.Empty;
            string strUserName = string.Empty;
            string strAction = string.Empty;

            // All three helpers receive the same baton. Status and messages that the business
            // layer records are therefore visible to the exit handling in finally.
            CAccessControl bizAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objDiagnostics = new CDiagnostics(ref moBaton);
            CProjects bizProjects = new CProjects(ref moBaton);
            List<ProcessDetail> listProcessDetail = new List<ProcessDetail>();
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.FAILURE;
            int iCounter = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                // START is logged before the login check, and the matching END is in finally, so
                // every exit path closes the pair.
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                // The submitted token is copied into the response first, so it is returned even
                // when the session check fails.
                oProcessResponse.Token = orderPrequalificationTemplateRequest.Token;

                // Check if session is valid.
                if ((int)bizAccessControl.ManageLogin(oProcessResponse.Token, ref bTokenRenew, true, CEnumerator.Modules.PROJECTS,
                                                 CEnumerator.SubModules.ORDER_PREQUALIFICATION_TEMPLATE, false) == (int)CEnumerator.ReturnCode.FAILURE)
                {
                    // A failed check clears the returned token only when ManageLogin has set
                    // bTokenRenew. Otherwise the caller gets its own token back unchanged.
                    if (bTokenRenew)
                    {
                        oProcessResponse.Token = string.Empty;
                    }

                    // eReturnCode still holds its initial FAILURE here. Returning from inside try
                    // does not skip finally, which still sets ProcessDetails on this same response
                    // object before the caller receives it.
                    this.moBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }

                // Items are processed in request order. A non-success code from one item does not
                // stop the loop, but an exception jumps to catch and leaves the remaining items
                // unprocessed. With an empty list the body never runs, and this method writes no
                // ProcessStatus.
                for (iCounter = 0; iCounter < orderPrequalificationTemplateRequest.orderPrequalificationTemplate.Count; iCounter++)
                {
                    // ProcessId is set before the business call, so anything that call records in
                    // the baton's messages is tied to the current item.
                    this.moBaton.Messages.ProcessId = (Int32)orderPrequalificationTemplateRequest.orderPrequalificationTemplate[iCounter].PROCESS_ID;
                    eReturnCode = bizProjects.ManageOrderPrequalificationTemplate(orderPrequalificationTemplateRequest.orderPrequalificationTemplate[iCounter]);
                    // Overwritten on every pass, so the last item decides the final status. For
                    // example, item codes SUCCESS, FAILURE, SUCCESS leave the status as SUCCESS.
                    this.moBaton.Messages.ProcessStatus = (int)eReturnCode;
                }

            }
            
            catch (Exception ex)
            {
                // The raw exception text goes straight into the messages, without the CMsgManager
                // lookup and LogThis call that the Get methods use.
                this.moBaton.Messages.Add(ex.Message);
                this.moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILURE;
            }
            finally
            {
                // Reached after success, after the early login return and after the catch.
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                // These helpers are built with the same baton, so the exit handling sees the
                // ProcessId, status and messages collected during this call.
                CTools oCommonUtilities = new CTools(ref moBaton);
                CUtility bizUtility = new CUtility(ref moBaton);
                bizUtility.ManageScheduledProcess(false);
                // listProcessDetail is passed by reference, so ExitHandler may fill the list or
                // replace it. The response takes whatever the variable holds after the call.
                oCommonUtilities.ExitHandler(null, ref listProcessDetail);
                oProcessResponse.ProcessDetails = listProcessDetail;

                // Clearing these locals does not change what the response already holds.
                bizAccessControl = null;
                objDiagnostics = null;
                bizProjects = null;
                listProcessDetail = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// Reads the prequalification template list after an ORDER_PREQUALIFICATION_TEMPLATE
        /// session check. Only the DataList of the business result is copied into the response.
        /// </summary>
        public DataResponse GetPrequalificationTemplateList(DataRequest getPrequalificationTemplateListRequest)
        {
            this.moBaton = new CBaton();

            CAccessControl bizAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();

            // Left null until the session check passes, so a rejected token never constructs the
            // business object.
            CProjects bizProjects = null;
            List<String> listMessageParameters = null;

            List<ProcessDetail> listProcessDetail = new List<ProcessDetail>();
            string strAction = string.Empty;
            bool bTokenRenew = false;

            try
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                // The request token feeds the session check and is also echoed in the response.
                oDataResponse.Token = getPrequalificationTemplateListRequest.Token;

                // Check if session is valid.
                if ((int)bizAccessControl.ManageLogin(oDataResponse.Token, ref bTokenRenew,
                    true, CEnumerator.Modules.PROJECTS, CEnumerator.SubModules.ORDER_PREQUALIFICATION_TEMPLATE, false) == (int)CEnumerator.ReturnCode.FAILURE)
                {
                    if (bTokenRenew)
                    {
                        oDataResponse.Token = string.Empty;
                    }

                    // Unlike the Manage methods, this path writes no ProcessStatus on a failed
                    // login. The response still receives ProcessDetails from finally.
                    return oDataResponse;
                }

                bizProjects = new CProjects(ref moBaton);

                // The read is reported as a single process with id 1.
                this.moBaton.Messages.ProcessId = 1;
                // Status is preset to FAILURE before the call, so an exception leaves it failed.
                // This method never sets SUCCESS itself, so any change to the status has to come
                // from the business call through the shared baton.
                this.moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILURE;
                // If the business call returns null, reading DataList throws a
                // NullReferenceException, which the catch below reports like any other error.
                oDataResponse.DataList = bizProjects.GetPrequalificationTemplateList(getPrequalificationTemplateListRequest).DataList;

            }
            catch (Exception ex)
            {
                // The exception text becomes the single parameter of the module message looked up
                // next.
                listMessageParameters = new List<string>();
                listMessageParameters.Add(ex.Message);

                this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.PROJECTS, 1, listMessageParameters));

                // Data.Count cannot be negative, so exactly one of these two calls runs.
                // Exceptions with entries in their Data dictionary are logged with first argument
                // 0, and all others with 1.
                if (ex.Data.Count == 0)
                {
                    // The module id given to LogThis is read from the Session of this call's
                    // baton, the same baton the access check worked on.
                    objDiagnostics.LogThis(1, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
                else if (ex.Data.Count > 0)
                {
                    objDiagnostics.LogThis(0, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
            }
            finally
            {
                // Closes the START logged at the top of try, whichever way the method exits.
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                CTools oCommonUtilities = new CTools(ref moBaton);
                CUtility bizUtility = new CUtility(ref moBaton);
                bizUtility.ManageScheduledProcess(false);
                oCommonUtilities.ExitHandler(null, ref listProcessDetail);
                oDataResponse.ProcessDetails = listProcessDetail;

                objDiagnostics = null;
                // Only the local parameter is cleared. The caller's reference to its request is
                // unaffected.
                getPrequalificationTemplateListRequest = null;
                bizAccessControl = null;
                listProcessDetail = null;
            }

            return oDataResponse;
        }

        /// <summary>
        /// Follows the same steps as GetPrequalificationTemplateList, but checks the
        /// ORDER_PREQUALIFICATION_TEMPLATE_LIST submodule and calls
        /// CProjects.GetOrderPrequalificationTemplates.
        /// </summary>
        public DataResponse GetOrderPrequalificationTemplates(DataRequest getOrderPrequalificationTemplates)
        {
            this.moBaton = new CBaton();

            CAccessControl bizAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();

            CProjects bizProjects = null;
            List<String> listMessageParameters = null;

            List<ProcessDetail> listProcessDetail = new List<ProcessDetail>();
            string strAction = string.Empty;
            bool bTokenRenew = false;

            try
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oDataResponse.Token = getOrderPrequalificationTemplates.Token;

                // Check if session is valid.
                if ((int)bizAccessControl.ManageLogin(oDataResponse.Token, ref bTokenRenew,
                    true, CEnumerator.Modules.PROJECTS, CEnumerator.SubModules.ORDER_PREQUALIFICATION_TEMPLATE_LIST, false) == (int)CEnumerator.ReturnCode.FAILURE)
                {
                    if (bTokenRenew)
                    {
                        oDataResponse.Token = string.Empty;
                    }

                    // Returning here still runs finally, which sets ProcessDetails on this
                    // response.
                    return oDataResponse;
                }

                bizProjects = new CProjects(ref moBaton);

                // As in every read here, ProcessId 1 and a FAILURE status are written just before
                // the business call.
                this.moBaton.Messages.ProcessId = 1;
                this.moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILURE;
                // Only DataList is taken from the business result; its other members are not
                // passed on.
                oDataResponse.DataList = bizProjects.GetOrderPrequalificationTemplates(getOrderPrequalificationTemplates).DataList;

            }
            catch (Exception ex)
            {
                listMessageParameters = new List<string>();
                listMessageParameters.Add(ex.Message);

                this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.PROJECTS, 1, listMessageParameters));

                // Same logging split as the other reads: first argument 1 when the exception's
                // Data is empty, 0 otherwise.
                if (ex.Data.Count == 0)
                {
                    objDiagnostics.LogThis(1, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
                else if (ex.Data.Count > 0)
                {
                    objDiagnostics.LogThis(0, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
            }
            finally
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                CTools oCommonUtilities = new CTools(ref moBaton);
                CUtility bizUtility = new CUtility(ref moBaton);
                bizUtility.ManageScheduledProcess(false);
                // As in every method here, ExitHandler receives null as its first argument. The
                // details come back through the list reference.
                oCommonUtilities.ExitHandler(null, ref listProcessDetail);
                oDataResponse.ProcessDetails = listProcessDetail;

                objDiagnostics = null;
                getOrderPrequalificationTemplates = null;
                bizAccessControl = null;
                listProcessDetail = null;
            }

            return oDataResponse;
        }

        /// <summary>
        /// Saves each specialisation in the request after a MAINTAIN_SPECIALISATION session check.
        /// For each item that succeeds, it reports the item's ORDER_SPECIALISATION_ID and
        /// PROCESS_ID in ObjectInfo.
        /// </summary>
        public ProcessResponse ManageOrderSpecialisation(SpecialisationRequest oSpecialisationRequest)
        {
            this.moBaton = new CBaton();

            bool bTokenRenew = false;
            string strTokenId = string.Empty;
            string strUserName = string.Empty;
            string strAction = string.Empty;

            CAccessControl bizAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objDiagnostics = new CDiagnostics(ref moBaton);
            // Created before the session check, unlike in the Get methods, so it exists even when
            // the login fails.
            CProjects bizProjects = new CProjects(ref moBaton);
            List<ProcessDetail> listProcessDetail = new List<ProcessDetail>();
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.FAILURE;
            int iCounter = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oProcessResponse.Token = oSpecialisationRequest.Token;

                // Check if session is valid.
                if ((int)bizAccessControl.ManageLogin(oProcessResponse.Token, ref bTokenRenew, true, CEnumerator.Modules.PROJECTS,
                                                 CEnumerator.SubModules.MAINTAIN_SPECIALISATION, false) == (int)CEnumerator.ReturnCode.FAILURE)
                {
                    if (bTokenRenew)
                    {
                        oProcessResponse.Token = string.Empty;
                    }

                    this.moBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }

                // Items run in order. Only an exception ends the loop early, and later items are
                // then not attempted.
                for (iCounter = 0; iCounter < oSpecialisationRequest.specialisations.Count; iCounter++)
                {
                    this.moBaton.Messages.ProcessId = (Int32)oSpecialisationRequest.specialisations[iCounter].PROCESS_ID;
                    eReturnCode = bizProjects.ManageOrderSpecialisation(oSpecialisationRequest.specialisations[iCounter]);
                    // Only SUCCESS adds an ObjectInfo entry. Any other code only becomes the
                    // current status.
                    if (eReturnCode == CEnumerator.ReturnCode.SUCCESS)
                    {
                        // The list is created on first success, so ObjectInfo stays null when no
                        // item succeeds, including for an empty request.
                        if (oProcessResponse.ObjectInfo == null) { oProcessResponse.ObjectInfo = new List<ObjectInfo>(); }
                        // The id is read from the request item after the business call, so any
                        // value that call writes into the item is the one reported. If
                        // Convert.ToInt32 throws on the id, the catch marks the call failed and
                        // the loop stops.
                        oProcessResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oSpecialisationRequest.specialisations[iCounter].specialisationDetails.ORDER_SPECIALISATION_ID),
                            ProcessId = Convert.ToInt32(oSpecialisationRequest.specialisations[iCounter].PROCESS_ID)
                        });
                    }
                    // Example: three items returning SUCCESS, FAILURE, SUCCESS give ObjectInfo
                    // entries for the first and third items and a final status of SUCCESS, because
                    // each pass overwrites the status.
                    this.moBaton.Messages.ProcessStatus = (int)eReturnCode;
                }

            }

            catch (Exception ex)
            {
                // ObjectInfo entries added before the exception stay in the response, while the
                // status becomes FAILURE.
                this.moBaton.Messages.Add(ex.Message);
                this.moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILURE;
            }
            finally
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                CTools oCommonUtilities = new CTools(ref moBaton);
                CUtility bizUtility = new CUtility(ref moBaton);
                bizUtility.ManageScheduledProcess(false);
                // Process details are gathered from the same baton the loop wrote its per-item
                // ProcessId and status into.
                oCommonUtilities.ExitHandler(null, ref listProcessDetail);
                oProcessResponse.ProcessDetails = listProcessDetail;

                bizAccessControl = null;
                objDiagnostics = null;
                bizProjects = null;
                listProcessDetail = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// Lists order specialisations after a MAINTAIN_SPECIALISATION session check, using the
        /// same read sequence as the other Get methods.
        /// </summary>
        public DataResponse GetOrderSpecialisationList(DataRequest oDataRequest)
        {
            this.moBaton = new CBaton();

            CAccessControl bizAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();

            CProjects bizProjects = null;
            List<String> listMessageParameters = null;

            List<ProcessDetail> listProcessDetail = new List<ProcessDetail>();
            string strAction = string.Empty;
            bool bTokenRenew = false;

            try
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oDataResponse.Token = oDataRequest.Token;

                // Check if session is valid.
                if ((int)bizAccessControl.ManageLogin(oDataResponse.Token, ref bTokenRenew,
                    true, CEnumerator.Modules.PROJECTS, CEnumerator.SubModules.MAINTAIN_SPECIALISATION, false) == (int)CEnumerator.ReturnCode.FAILURE)
                {
                    if (bTokenRenew)
                    {
                        oDataResponse.Token = string.Empty;
                    }

                    return oDataResponse;
                }

                bizProjects = new CProjects(ref moBaton);

                this.moBaton.Messages.ProcessId = 1;
                this.moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILURE;
                // The whole request object is passed on to the business layer. The gateway itself
                // reads only its Token.
                oDataResponse.DataList = bizProjects.GetOrderSpecialisationList(oDataRequest).DataList;

            }
            catch (Exception ex)
            {
                listMessageParameters = new List<string>();
                listMessageParameters.Add(ex.Message);

                // Errors here are looked up as message 1 of the PROJECTS module.
                this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.PROJECTS, 1, listMessageParameters));

                // Exceptions with entries in Data are logged with first argument 0; an empty Data
                // dictionary gives 1.
                if (ex.Data.Count == 0)
                {
                    objDiagnostics.LogThis(1, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
                else if (ex.Data.Count > 0)
                {
                    objDiagnostics.LogThis(0, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
            }
            finally
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                CTools oCommonUtilities = new CTools(ref moBaton);
                CUtility bizUtility = new CUtility(ref moBaton);
                bizUtility.ManageScheduledProcess(false);
                oCommonUtilities.ExitHandler(null, ref listProcessDetail);
                oDataResponse.ProcessDetails = listProcessDetail;

                objDiagnostics = null;
                // Clearing the parameter affects only this method's copy of the reference.
                oDataRequest = null;
                bizAccessControl = null;
                listProcessDetail = null;
            }

            return oDataResponse;
        }

        /// <summary>
        /// Returns specialisation details for the request. It is guarded by the
        /// MAINTAIN_SPECIALISATION check that the specialisation, user role, area usage and RFI
        /// calls all share.
        /// </summary>
        public DataResponse GetOrderSpecialisationDetails(DataRequest odataRequest)
        {
            this.moBaton = new CBaton();

            CAccessControl bizAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();

            CProjects bizProjects = null;
            List<String> listMessageParameters = null;

            List<ProcessDetail> listProcessDetail = new List<ProcessDetail>();
            string strAction = string.Empty;
            bool bTokenRenew = false;

            try
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oDataResponse.Token = odataRequest.Token;

                // Check if session is valid.
                if ((int)bizAccessControl.ManageLogin(oDataResponse.Token, ref bTokenRenew,
                    true, CEnumerator.Modules.PROJECTS, CEnumerator.SubModules.MAINTAIN_SPECIALISATION, false) == (int)CEnumerator.ReturnCode.FAILURE)
                {
                    if (bTokenRenew)
                    {
                        oDataResponse.Token = string.Empty;
                    }

                    return oDataResponse;
                }

                bizProjects = new CProjects(ref moBaton);

                this.moBaton.Messages.ProcessId = 1;
                this.moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILURE;
                // Any exception from this call, including a null result, is caught below. The
                // response then returns with its token and process details, but without a DataList
                // assigned by this method.
                oDataResponse.DataList = bizProjects.GetOrderSpecialisationDetails(odataRequest).DataList;

            }
            catch (Exception ex)
            {
                listMessageParameters = new List<string>();
                listMessageParameters.Add(ex.Message);

                this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.PROJECTS, 1, listMessageParameters));

                if (ex.Data.Count == 0)
                {
                    objDiagnostics.LogThis(1, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
                else if (ex.Data.Count > 0)
                {
                    objDiagnostics.LogThis(0, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
            }
            finally
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                CTools oCommonUtilities = new CTools(ref moBaton);
                CUtility bizUtility = new CUtility(ref moBaton);
                bizUtility.ManageScheduledProcess(false);
                oCommonUtilities.ExitHandler(null, ref listProcessDetail);
                oDataResponse.ProcessDetails = listProcessDetail;

                objDiagnostics = null;
                odataRequest = null;
                bizAccessControl = null;
                listProcessDetail = null;
            }

            return oDataResponse;
        }

        /// <summary>
        /// Returns order user roles through CProjects.GetOrderUserRoles, behind the
        /// MAINTAIN_SPECIALISATION session check.
        /// </summary>
        public DataResponse GetOrderUserRoles(DataRequest oDataRequest)
        {
            this.moBaton = new CBaton();

            CAccessControl bizAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();

            CProjects bizProjects = null;
            List<String> listMessageParameters = null;

            List<ProcessDetail> listProcessDetail = new List<ProcessDetail>();
            string strAction = string.Empty;
            bool bTokenRenew = false;

            try
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oDataResponse.Token = oDataRequest.Token;

                // Check if session is valid.
                if ((int)bizAccessControl.ManageLogin(oDataResponse.Token, ref bTokenRenew,
                    true, CEnumerator.Modules.PROJECTS, CEnumerator.SubModules.MAINTAIN_SPECIALISATION, false) == (int)CEnumerator.ReturnCode.FAILURE)
                {
                    if (bTokenRenew)
                    {
                        oDataResponse.Token = string.Empty;
                    }

                    return oDataResponse;
                }

                bizProjects = new CProjects(ref moBaton);

                this.moBaton.Messages.ProcessId = 1;
                this.moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILURE;
                // Messages this call adds to the baton are filed under process id 1 with the
                // preset FAILURE status unless the call changes it.
                oDataResponse.DataList = bizProjects.GetOrderUserRoles(oDataRequest).DataList;

            }
            catch (Exception ex)
            {
                listMessageParameters = new List<string>();
                listMessageParameters.Add(ex.Message);

                this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.PROJECTS, 1, listMessageParameters));

                if (ex.Data.Count == 0)
                {
                    objDiagnostics.LogThis(1, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
                else if (ex.Data.Count > 0)
                {
                    objDiagnostics.LogThis(0, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
            }
            finally
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                CTools oCommonUtilities = new CTools(ref moBaton);
                CUtility bizUtility = new CUtility(ref moBaton);
                bizUtility.ManageScheduledProcess(false);
                oCommonUtilities.ExitHandler(null, ref listProcessDetail);
                oDataResponse.ProcessDetails = listProcessDetail;

                objDiagnostics = null;
                oDataRequest = null;
                bizAccessControl = null;
                listProcessDetail = null;
            }

            return oDataResponse;
        }

        /// <summary>
        /// Returns order area usage through CProjects.GetOrderAreaUsage, behind the
        /// MAINTAIN_SPECIALISATION session check.
        /// </summary>
        public DataResponse GetOrderAreaUsage(DataRequest oDataRequest)
        {
            this.moBaton = new CBaton();

            CAccessControl bizAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();

            CProjects bizProjects = null;
            List<String> listMessageParameters = null;

            List<ProcessDetail> listProcessDetail = new List<ProcessDetail>();
            string strAction = string.Empty;
            bool bTokenRenew = false;

            try
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oDataResponse.Token = oDataRequest.Token;

                // Check if session is valid.
                if ((int)bizAccessControl.ManageLogin(oDataResponse.Token, ref bTokenRenew,
                    true, CEnumerator.Modules.PROJECTS, CEnumerator.SubModules.MAINTAIN_SPECIALISATION, false) == (int)CEnumerator.ReturnCode.FAILURE)
                {
                    if (bTokenRenew)
                    {
                        oDataResponse.Token = string.Empty;
                    }

                    return oDataResponse;
                }

                bizProjects = new CProjects(ref moBaton);

                this.moBaton.Messages.ProcessId = 1;
                this.moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILURE;
                // A null result or a throwing call both end in the catch, which adds the PROJECTS
                // message 1 with the exception text.
                oDataResponse.DataList = bizProjects.GetOrderAreaUsage(oDataRequest).DataList;

            }
            catch (Exception ex)
            {
                listMessageParameters = new List<string>();
                listMessageParameters.Add(ex.Message);

                this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.PROJECTS, 1, listMessageParameters));

                if (ex.Data.Count == 0)
                {
                    objDiagnostics.LogThis(1, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
                else if (ex.Data.Count > 0)
                {
                    objDiagnostics.LogThis(0, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
            }
            finally
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                CTools oCommonUtilities = new CTools(ref moBaton);
                CUtility bizUtility = new CUtility(ref moBaton);
                bizUtility.ManageScheduledProcess(false);
                oCommonUtilities.ExitHandler(null, ref listProcessDetail);
                oDataResponse.ProcessDetails = listProcessDetail;

                objDiagnostics = null;
                oDataRequest = null;
                bizAccessControl = null;
                listProcessDetail = null;
            }

            return oDataResponse;
        }

        /// <summary>
        /// Saves each project RFI type in the request after a MAINTAIN_SPECIALISATION session
        /// check. It uses the same per-item loop and ObjectInfo reporting as
        /// ManageOrderSpecialisation, with RFI_TYPE_ID as the object id.
        /// </summary>
        public ProcessResponse ManageProjectRFITypes(ProjectRFITypeRequest oProjectRFITypeRequest)
        {
            this.moBaton = new CBaton();

            bool bTokenRenew = false;
            string strTokenId = string.Empty;
            string strUserName = string.Empty;
            string strAction = string.Empty;

            CAccessControl bizAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objDiagnostics = new CDiagnostics(ref moBaton);
            // Built before the session check, so it is constructed even when login fails.
            CProjects bizProjects = new CProjects(ref moBaton);
            List<ProcessDetail> listProcessDetail = new List<ProcessDetail>();
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.FAILURE;
            int iCounter = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oProcessResponse.Token = oProjectRFITypeRequest.Token;

                // Check if session is valid.
                if ((int)bizAccessControl.ManageLogin(oProcessResponse.Token, ref bTokenRenew, true, CEnumerator.Modules.PROJECTS,
                                                 CEnumerator.SubModules.MAINTAIN_SPECIALISATION, false) == (int)CEnumerator.ReturnCode.FAILURE)
                {
                    if (bTokenRenew)
                    {
                        oProcessResponse.Token = string.Empty;
                    }

                    this.moBaton.Messages.ProcessStatus = (int)eReturnCode;
                    return oProcessResponse;
                }

                // A failure code from one item does not stop the loop; an exception does.
                for (iCounter = 0; iCounter < oProjectRFITypeRequest.projectRFITypes.Count; iCounter++)
                {
                    this.moBaton.Messages.ProcessId = (Int32)oProjectRFITypeRequest.projectRFITypes[iCounter].PROCESS_ID;
                    eReturnCode = bizProjects.ManageProjectRFITypes(oProjectRFITypeRequest.projectRFITypes[iCounter]);
                    // ObjectInfo stays null unless at least one item returns SUCCESS.
                    if (eReturnCode == CEnumerator.ReturnCode.SUCCESS)
                    {
                        if (oProcessResponse.ObjectInfo == null) { oProcessResponse.ObjectInfo = new List<ObjectInfo>(); }
                        // ObjectId comes from RFITypeDetails.RFI_TYPE_ID of the same item, read
                        // after the business call.
                        oProcessResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oProjectRFITypeRequest.projectRFITypes[iCounter].RFITypeDetails.RFI_TYPE_ID),
                            ProcessId = Convert.ToInt32(oProjectRFITypeRequest.projectRFITypes[iCounter].PROCESS_ID)
                        });
                    }
                    this.moBaton.Messages.ProcessStatus = (int)eReturnCode;
                }

            }

            catch (Exception ex)
            {
                // The raw exception text is recorded and the status forced to FAILURE, even if
                // earlier items succeeded.
                this.moBaton.Messages.Add(ex.Message);
                this.moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILURE;
            }
            finally
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                CTools oCommonUtilities = new CTools(ref moBaton);
                CUtility bizUtility = new CUtility(ref moBaton);
                bizUtility.ManageScheduledProcess(false);
                oCommonUtilities.ExitHandler(null, ref listProcessDetail);
                oProcessResponse.ProcessDetails = listProcessDetail;

                bizAccessControl = null;
                objDiagnostics = null;
                bizProjects = null;
                listProcessDetail = null;
            }

            return oProcessResponse;
        }

        /// <summary>
        /// Returns project RFI coordinator data through CProjects.GetProjectRFICoordinator, behind
        /// the MAINTAIN_SPECIALISATION session check.
        /// </summary>
        public DataResponse GetProjectRFICoordinator(DataRequest oDataRequest)
        {
            this.moBaton = new CBaton();

            CAccessControl bizAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();

            CProjects bizProjects = null;
            List<String> listMessageParameters = null;

            List<ProcessDetail> listProcessDetail = new List<ProcessDetail>();
            string strAction = string.Empty;
            bool bTokenRenew = false;

            try
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oDataResponse.Token = oDataRequest.Token;

                // Check if session is valid.
                if ((int)bizAccessControl.ManageLogin(oDataResponse.Token, ref bTokenRenew,
                    true, CEnumerator.Modules.PROJECTS, CEnumerator.SubModules.MAINTAIN_SPECIALISATION, false) == (int)CEnumerator.ReturnCode.FAILURE)
                {
                    if (bTokenRenew)
                    {
                        oDataResponse.Token = string.Empty;
                    }

                    return oDataResponse;
                }

                bizProjects = new CProjects(ref moBaton);

                this.moBaton.Messages.ProcessId = 1;
                this.moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILURE;
                // Only the DataList member of the business result reaches the response.
                oDataResponse.DataList = bizProjects.GetProjectRFICoordinator(oDataRequest).DataList;

            }
            catch (Exception ex)
            {
                listMessageParameters = new List<string>();
                listMessageParameters.Add(ex.Message);

                this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.PROJECTS, 1, listMessageParameters));

                if (ex.Data.Count == 0)
                {
                    objDiagnostics.LogThis(1, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
                else if (ex.Data.Count > 0)
                {
                    objDiagnostics.LogThis(0, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
            }
            finally
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                CTools oCommonUtilities = new CTools(ref moBaton);
                CUtility bizUtility = new CUtility(ref moBaton);
                bizUtility.ManageScheduledProcess(false);
                oCommonUtilities.ExitHandler(null, ref listProcessDetail);
                oDataResponse.ProcessDetails = listProcessDetail;

                objDiagnostics = null;
                oDataRequest = null;
                bizAccessControl = null;
                listProcessDetail = null;
            }

            return oDataResponse;
        }

        /// <summary>
        /// Returns project RFI types through CProjects.GetProjectRFITypes, behind the
        /// MAINTAIN_SPECIALISATION session check.
        /// </summary>
        public DataResponse GetProjectRFITypes(DataRequest oDataRequest)
        {
            this.moBaton = new CBaton();

            CAccessControl bizAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics objDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();

            CProjects bizProjects = null;
            List<String> listMessageParameters = null;

            List<ProcessDetail> listProcessDetail = new List<ProcessDetail>();
            string strAction = string.Empty;
            bool bTokenRenew = false;

            try
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.START);
                oDataResponse.Token = oDataRequest.Token;

                // Check if session is valid.
                if ((int)bizAccessControl.ManageLogin(oDataResponse.Token, ref bTokenRenew,
                    true, CEnumerator.Modules.PROJECTS, CEnumerator.SubModules.MAINTAIN_SPECIALISATION, false) == (int)CEnumerator.ReturnCode.FAILURE)
                {
                    if (bTokenRenew)
                    {
                        oDataResponse.Token = string.Empty;
                    }

                    return oDataResponse;
                }

                bizProjects = new CProjects(ref moBaton);

                this.moBaton.Messages.ProcessId = 1;
                this.moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILURE;
                // Reported as process 1, with the status preset to FAILURE just above.
                oDataResponse.DataList = bizProjects.GetProjectRFITypes(oDataRequest).DataList;

            }
            catch (Exception ex)
            {
                listMessageParameters = new List<string>();
                listMessageParameters.Add(ex.Message);

                this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.PROJECTS, 1, listMessageParameters));

                if (ex.Data.Count == 0)
                {
                    objDiagnostics.LogThis(1, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
                else if (ex.Data.Count > 0)
                {
                    objDiagnostics.LogThis(0, ex, true, true, (int)this.moBaton.Session.ModuleId);
                }
            }
            finally
            {
                objDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.END);

                CTools oCommonUtilities = new CTools(ref moBaton);
                CUtility bizUtility = new CUtility(ref moBaton);
                bizUtility.ManageScheduledProcess(false);
                // Because the list goes in by reference, the response gets the list ExitHandler
                // leaves in the variable, not necessarily the one created at the top.
                oCommonUtilities.ExitHandler(null, ref listProcessDetail);
                oDataResponse.ProcessDetails = listProcessDetail;

                objDiagnostics = null;
                oDataRequest = null;
                bizAccessControl = null;
                listProcessDetail = null;
            }

            return oDataResponse;
        }

    }
}
