/*
 * Exposes vendor registration and prequalification operations as a gateway over CVendorManagement.
 * Each public method replaces the shared baton, builds access-control, diagnostics and business
 * helpers on it, authenticates, delegates to the business method of the same name and packs the
 * outcome into a ProcessResponse or DataResponse. Authentication takes one of three routes: a
 * guest session opened with no caller credentials, a guest session built from an authentication
 * id, password and optional source id, or a token carried in the request. In all but
 * GetAuthenticationStatus, the resulting token is then checked by ManageLogin. Methods that take
 * item lists loop over them and tag the baton with each item's process id. Every method ends in a
 * finally block that closes the diagnosis, runs the scheduled-process and exit handlers on the
 * baton and copies the resulting process details into the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Wrench_BizLogic;
using Wrench_DataContract;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.VendorManagement;
using Wrench_MessageBank;
using Wrench_Shared;
using Wrench_Utilities;
using static Wrench_Shared.CEnumerator;

namespace Wrench_Gateway
{
    /// <summary>
    /// Its only state is the baton field, and every public method rebuilds all its helpers from a
    /// fresh baton. One instance can therefore serve consecutive requests without carrying data
    /// from one to the next.
    /// </summary>
    public class VendorManagement
    {
        /// <summary>
        /// Per-request context, replaced at the top of every public method. Each helper constructor
        /// takes this field by ref, so every helper built in one call is handed the same baton. The
        /// process id, status and messages the gateway writes here are on the baton that the
        /// finally-block handlers are built with.
        /// </summary>
        private CBaton moBaton;

        /// <summary>
        /// Nothing to initialise, because every public method creates its own baton and helpers at
        /// the start of the call.
        /// </summary>
        public VendorManagement()
        {
        }

        /// <summary>
        /// Generate Vendor Registration OTP.
        /// </summary>
        /// <param name="oGenerateOTP">Represent Vendor Registration OTP.</param>
        /// <returns>Returns success or failure.</returns>
        public ProcessResponse GenerateVendorRegistrationOTP(WrenchOTP oGenerateOTP)
        {
            // The baton must be replaced before the helpers below are built. Each constructor
            // receives the field's value at construction time, so building them first would bind
            // them to the previous call's baton.
            moBaton = new CBaton();
            // Written by ManageLogin through ref. It matters only when ManageLogin fails: true
            // then blanks the token in the response, and false leaves the token in place.
            bool bIsRollback = false;
            // Filled by ManageGuestLogin through ref and then copied into the response as its
            // token.
            string lsGeneratedKey = string.Empty;

            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            // Passed by ref to ExitHandler in the finally block, so the list attached to the
            // response is whatever ExitHandler leaves in this variable.
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // Starts as ProcessFailure so that both early returns below report failure. It changes
            // only once the business call has run.
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;
            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                // Start is paired with the End call in the finally block. That block also runs on
                // the early returns, so every Start gets its End.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // A guest session is opened against a fixed source string, with no credentials
                // from the request. A result of -1 ends the call with ProcessFailure, and no token
                // is assigned to the response.
                if (oAccessControl.ManageGuestLogin(ref lsGeneratedKey, "::1") == -1)
                {
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }
                // The key is stored in the response before validation because ManageLogin is given
                // the response's Token. The caller therefore gets the key back even if validation
                // fails, unless a rollback clears it.
                oProcessResponse.Token = lsGeneratedKey;
                // No module or submodule is named in this check. The int cast lets the result be
                // compared with -1, and any other value lets the request proceed.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    // Only a rollback signal clears the token. A plain validation failure still
                    // returns the guest key.
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }
                // The whole OTP request goes to the business layer in one call, and its return
                // code becomes the baton's process status.
                lnResult = oCVendorManagement.GenerateVendorRegistrationOTP(oGenerateOTP);
                moBaton.Messages.ProcessStatus = (int)lnResult;
            }
            catch (Exception ex)
            {
                // Only the raw exception text is recorded. ProcessStatus keeps the last value
                // written to it, so an exception thrown before the business call leaves the status
                // unset by this method.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // This block runs on normal completion, on the early returns and after the catch
                // block. Because the response is a reference type, the ProcessDetails assignment
                // below still reaches the caller after an early return inside try.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                // The order is fixed: scheduled-process handling with false, then ExitHandler,
                // then copying the details list. The list is attached only after ExitHandler has
                // had its chance to fill or replace it.
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                // The first argument is always null in this class, and the details list travels by
                // ref.
                oCTools.ExitHandler(null, ref loProcessDetail);
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                // Nulling the local variable does not affect the response, which keeps its own
                // reference to the list assigned above.
                loProcessDetail = null;
            }
            // Returns the same response object that the early-return paths would have returned,
            // now carrying the token, status outcome and process details.
            return oProcessResponse;
        }

        /// <summary>
        /// Create the Vendor Registration Password.
        /// </summary>
        /// <param name="oOtpAuthentication">Represents the Vendor Registration OTP Authentication.</param>
        /// <returns>Returns success or failure.</returns>
        public ProcessResponse CreateVendorRegistrationPassword(OTPAuthentication oOtpAuthentication)
        {
            // Follows the same guest-session flow as GenerateVendorRegistrationOTP. Here the
            // business step receives the OTPAuthentication and creates the registration password;
            // no token is read from the request.
            moBaton = new CBaton();
            bool bIsRollback = false;
            string lsGeneratedKey = string.Empty;

            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            // Passed by ref to ExitHandler later, so it may be replaced before it is attached to
            // the response.
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // ProcessFailure is the default reported by every exit that happens before the
            // business call.
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;

            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                // The diagnosis window opened here is closed in the finally block on every path.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The guest session opened here, not any token from the caller, is what the
                // password call runs under. A result of -1 stops the call before validation.
                if (oAccessControl.ManageGuestLogin(ref lsGeneratedKey, "::1") == -1)
                {
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }
                // The key must be in the response before ManageLogin, which reads it from there.
                oProcessResponse.Token = lsGeneratedKey;

                // If validation fails after a successful guest login, the guest key stays in the
                // response unless bIsRollback came back true.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }
                // The OTPAuthentication is forwarded untouched, and its return code is the only
                // status this method sets.
                lnResult = oCVendorManagement.CreateVendorRegistrationPassword(oOtpAuthentication);
                moBaton.Messages.ProcessStatus = (int)lnResult;
            }
            catch (Exception ex)
            {
                // The raw message is recorded, as in the other process-style methods; the status
                // is not reset to failure here.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Closes the diagnosis before the exit handlers run, whether the try block
                // finished, returned early or threw.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Assigned after ExitHandler so the response carries the handler's final list.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// Create Vendor Registration.
        /// </summary>
        /// <param name="oCreateVendorRegistration">Represent Vendor Registration.</param>
        /// <returns>Returns success or failure.</returns>
        public ProcessResponse CreateVendorRegistration(VendorRegistrationRequest oCreateVendorRegistration)
        {
            // Registers every item of the request under one guest session. The first item's
            // SOURCE_ID, when present, selects the guest-login source. Items are then created in
            // order, and each success is reported back with its registration id and process id.
            moBaton = new CBaton();
            bool bIsRollback = false;
            string lsGeneratedKey = string.Empty;

            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // Remains ProcessFailure if the loop never runs a business call, so the early exits
            // report failure.
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;
            // Loop index declared ahead of the try block and used only by the for loop below.
            int i = 0;
            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                // Starts the diagnosis before any branching on the request.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // Only item 0 is consulted for the source. Because of the null-conditional
                // operator, a missing vendorAuthentication yields null and falls to the fixed
                // source. For example, with two items where only item 1 has a SOURCE_ID, the fixed
                // source is used.
                if (oCreateVendorRegistration.VendorRegistrations != null && oCreateVendorRegistration.VendorRegistrations.Count > 0
                    && oCreateVendorRegistration.VendorRegistrations[0].vendorAuthentication?.SOURCE_ID != null)
                {
                    // Item 0's SOURCE_ID is passed to the two-argument guest login in place of the
                    // fixed string. A result of -1 ends the call before any item is touched.
                    if (oAccessControl.ManageGuestLogin(ref lsGeneratedKey, oCreateVendorRegistration.VendorRegistrations[0].vendorAuthentication.SOURCE_ID) == -1)
                    {
                        moBaton.Messages.ProcessStatus = (int)lnResult;
                        return oProcessResponse;
                    }
                }
                else
                {
                    // This fallback uses the same fixed source as the OTP methods, with the same
                    // -1 failure exit.
                    if (oAccessControl.ManageGuestLogin(ref lsGeneratedKey, "::1") == -1)
                    {
                        moBaton.Messages.ProcessStatus = (int)lnResult;
                        return oProcessResponse;
                    }
                }

                // Whichever branch produced the key, it becomes the response token before
                // validation.
                oProcessResponse.Token = lsGeneratedKey;

                // The guest token is validated with no module or submodule named. Failure returns
                // before the loop, so no item is created.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }

                // Items are processed in list order, and a failed item does not stop the loop.
                // ProcessStatus is overwritten on each pass, so for items returning failure,
                // success, success, the final status is success.
                for (i = 0; i < oCreateVendorRegistration.VendorRegistrations.Count; i++)
                {
                    // The process id is set before the business call so the baton is tagged with
                    // the current item while that item is handled.
                    moBaton.Messages.ProcessId = (int)oCreateVendorRegistration.VendorRegistrations[i].PROCESS_ID;
                    lnResult = oCVendorManagement.CreateVendorRegistration(oCreateVendorRegistration.VendorRegistrations[i]);
                    // Only a ProcessSuccess result adds an entry; any other code leaves ObjectInfo
                    // unchanged for that item.
                    if (lnResult == CEnumerator.ReturnCode.ProcessSuccess)
                    {
                        // ObjectInfo is created only on the first success, so it stays null when
                        // no item succeeds.
                        if (oProcessResponse.ObjectInfo == null)
                        {
                            oProcessResponse.ObjectInfo = new List<ObjectInfo>();
                        }

                        // VENDOR_REGISTRATION_ID is read from the item's header after the create
                        // call returns. Convert.ToInt32 throws for a numeric value outside int
                        // range, which would end the loop through the catch block. With three
                        // items where the first and third succeed, two entries are added in that
                        // order.
                        oProcessResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oCreateVendorRegistration.VendorRegistrations[i].vendorRegistrationHeader.VENDOR_REGISTRATION_ID),
                            ProcessId = Convert.ToInt32(oCreateVendorRegistration.VendorRegistrations[i].PROCESS_ID),
                        });
                    }
                    // Records this item's result as the current status, which the next item
                    // overwrites.
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                }
            }
            catch (Exception ex)
            {
                // An exception mid-loop skips the remaining items, but entries already added to
                // ObjectInfo stay in the response.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Runs on every exit, including the guest-login and validation early returns.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Attached after ExitHandler so that the handler's final list is what the caller
                // sees.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }

            // The caller receives the token, any ObjectInfo entries for successful items and the
            // process details.
            return oProcessResponse;
        }


        /// <summary>
        /// Manage Vendor Registration.
        /// </summary>
        /// <param name="oManageVendorRegistration">Represents the Vendor Registration.</param>
        /// <returns>Returns success or failure.</returns>
        public ProcessResponse ManageVendorRegistration(VendorRegistrationRequest oManageVendorRegistration)
        {
            // Authenticates with credentials carried on the first registration item, then passes
            // every item to the business layer in order. Unlike the create method, no ObjectInfo
            // is built and only the baton status reflects the results.
            moBaton = new CBaton();
            bool bIsRollback = false;
            string lsGeneratedKey = string.Empty;

            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // ProcessFailure is reported if validation fails before any item is processed.
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;
            int i = 0;
            int lnSourceType = 0;

            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                // Opens the diagnosis window that the finally block closes.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                // Item 0's vendorAuthentication supplies the credentials for the whole request. A
                // SOURCE_ID is forwarded only when it is non-null and has at least one character;
                // otherwise the empty literal is passed.
                if (oManageVendorRegistration.VendorRegistrations != null && oManageVendorRegistration.VendorRegistrations[0].vendorAuthentication != null
                    && oManageVendorRegistration.VendorRegistrations[0].vendorAuthentication.SOURCE_ID != null && oManageVendorRegistration.VendorRegistrations[0].vendorAuthentication.SOURCE_ID.Length > 0)
                {
                    // This overload takes the authentication id, the password, the numeric
                    // argument 83 and a source. It returns a source type and the key through out
                    // parameters. The login outcome is judged by the ManageLogin check on the key
                    // it produces.
                    oAccessControl.ManageGuestLogin(oManageVendorRegistration.VendorRegistrations[0].vendorAuthentication.AUTHENTICATION_ID, oManageVendorRegistration.VendorRegistrations[0].vendorAuthentication.PASSWORD, 83,
                                                                        out lnSourceType, out lsGeneratedKey, oManageVendorRegistration.VendorRegistrations[0].vendorAuthentication.SOURCE_ID);
                }
                else
                {
                    // Uses the same credentials and the same argument 83 as the branch above; only
                    // the source differs.
                    oAccessControl.ManageGuestLogin(oManageVendorRegistration.VendorRegistrations[0].vendorAuthentication.AUTHENTICATION_ID, oManageVendorRegistration.VendorRegistrations[0].vendorAuthentication.PASSWORD, 83,
                                                                            out lnSourceType, out lsGeneratedKey, "");
                }

                // The out key goes into the response before validation, so the caller gets it back
                // even when ManageLogin rejects it without a rollback.
                oProcessResponse.Token = lsGeneratedKey;

                // This check is the gate for the request. A key that does not validate returns
                // ProcessFailure before any item is processed.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }

                // Each registration is handled separately and in list order, with no early stop
                // when an item fails.
                for (i = 0; i < oManageVendorRegistration.VendorRegistrations.Count; i++)
                {
                    // Tags the baton with the current item's process id before the business call.
                    moBaton.Messages.ProcessId = (int)oManageVendorRegistration.VendorRegistrations[i].PROCESS_ID;
                    lnResult = oCVendorManagement.ManageVendorRegistration(oManageVendorRegistration.VendorRegistrations[i]);

                    // The status ends as the last item's return code.
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                }
            }
            catch (Exception ex)
            {
                // An exception leaves later items unprocessed and records only its message.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Also reached from the validation early return above.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Set after ExitHandler so the handler's final list is attached.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }
            // The response carries the key from the credential login, unless it was cleared on
            // rollback.
            return oProcessResponse;
        }

        /// <summary>
        /// Reject Vendor Registration.
        /// </summary>
        /// <param name="oRejectVendorRegistrationRequest">Represent reject vendor registration.</param>
        /// <returns>Returns success or failure process details</returns> 
        public ProcessResponse RejectVendorRegistration(RejectVendorRegistrationRequest oRejectVendorRegistrationRequest)
        {
            // Token-based: the caller's token from the request is validated directly, so no guest
            // login or generated key is involved.
            moBaton = new CBaton();
            bool bIsRollback = false;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // Reported as the status if token validation fails.
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;
            int i = 0;

            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                // Diagnosis starts before the token is read from the request.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The request token is echoed into the response before validation. A rejected
                // token is returned as sent unless ManageLogin signals a rollback.
                oProcessResponse.Token = oRejectVendorRegistrationRequest.Token;
                // No module or submodule is named, matching the other methods of this class.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }

                // Rejections are applied one at a time in list order, and this method never sets
                // ObjectInfo. The final status is the last item's code.
                for (i = 0; i < oRejectVendorRegistrationRequest.rejectVendorRegistrations.Count; i++)
                {
                    // The current item's process id is placed on the baton before its rejection
                    // runs.
                    moBaton.Messages.ProcessId = (int)oRejectVendorRegistrationRequest.rejectVendorRegistrations[i].PROCESS_ID;
                    lnResult = oCVendorManagement.RejectVendorRegistration(oRejectVendorRegistrationRequest.rejectVendorRegistrations[i]);

                    moBaton.Messages.ProcessStatus = (int)lnResult;
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the loop at the current item and records its message.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Runs on every path, including the failed-validation return.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // ExitHandler runs before this assignment so the response gets its final list.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }
            // Returns the echoed token and process details; item outcomes reach the caller only
            // through those details.
            return oProcessResponse;
        }

        /// <summary>
        /// Get Vendor Registration Details.
        /// </summary>
        /// <param name="oGetVendorRegistrationDetails">Represents the data request.</param>
        /// <returns>Returns the Vendor Registration Details.</returns>
        public DataResponse GetVendorRegistrationDetails(DataRequest oGetVendorRegistrationDetails)
        {
            // Read path: validates the request token, sets the baton's process id to 1 and returns
            // only the DataList of the business result.
            moBaton = new CBaton();
            // Written by ManageLogin; only a true value on failure clears the response token.
            bool bIsRollback = false;

            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);
            // Stays null unless an exception occurs; it then carries the exception text into the
            // message lookup.
            List<string> loKPIList = null;
            // Filled through ExitHandler in the finally block and attached to the response.
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            try
            {
                // Marks the start of the diagnosis that the finally block ends.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The token is copied into the response first, so a failed check still returns it
                // unless a rollback clears it.
                oDataResponse.Token = oGetVendorRegistrationDetails.Token;
                // On failure the response goes back with no DataList, and, unlike the
                // process-style methods, no ProcessStatus is set here.
                if ((int)oAccessControl.ManageLogin(oDataResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }
                // Reads carry no item list, so the baton gets the fixed process id 1 before the
                // business call.
                moBaton.Messages.ProcessId = 1;
                // Only DataList is copied; other fields of the business response are not carried
                // over.
                oDataResponse.DataList = oCVendorManagement.GetVendorRegistrationDetails(oGetVendorRegistrationDetails).DataList;
            }
            catch (Exception ex)
            {
                // Data methods handle exceptions differently from process methods: the message is
                // wrapped in a list before it is recorded.
                loKPIList = new List<string>();
                loKPIList.Add(ex.Message);
                // The baton receives the message that GetMessage builds from the VendorManagement
                // module, its numeric arguments and the one-item list.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.VendorManagement, 1, loKPIList, 1));
            }
            finally
            {
                // Closes the diagnosis on success, on the validation return and after an
                // exception.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // ExitHandler runs first so the attached list is final.
                oDataResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oDiagnostics = null;
                oCVendorManagement = null;
                oAccessControl = null;
                loProcessDetail = null;
            }
            // The DataList is set only when the business call completed without an exception.
            return oDataResponse;
        }

        /// <summary>
        /// Get Vendor Registration List.
        /// </summary>
        /// <param name="oGetVendorRegistrationList">Represents the vendor registration list.</param>
        /// <returns>Returns the vendor registration list.</returns>
        public DataResponse GetVendorRegistrationList(DataRequest oGetVendorRegistrationList)
        {
            // Has the same shape as GetVendorRegistrationDetails; only the business query differs,
            // so a change to the shared steps must be made in both.
            moBaton = new CBaton();
            bool bIsRollback = false;

            // Built on the baton created just above so it reports against this request.
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);
            List<string> loKPIList = null;
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The token echoed into the response is also the one ManageLogin validates.
                oDataResponse.Token = oGetVendorRegistrationList.Token;
                if ((int)oAccessControl.ManageLogin(oDataResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    // Returns with no data and no status set when the token does not validate.
                    return oDataResponse;
                }
                // The fixed process id 1 is applied to the single list query.
                moBaton.Messages.ProcessId = 1;
                // The whole DataRequest, token included, is forwarded to the list query.
                oDataResponse.DataList = oCVendorManagement.GetVendorRegistrationList(oGetVendorRegistrationList).DataList;
            }
            catch (Exception ex)
            {
                loKPIList = new List<string>();
                loKPIList.Add(ex.Message);
                // The exception text is passed through GetMessage with the same arguments as the
                // other read methods.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.VendorManagement, 1, loKPIList, 1));
            }
            finally
            {
                // Runs on every exit path of this method.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Attached after ExitHandler has produced the final list.
                oDataResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oDiagnostics = null;
                oCVendorManagement = null;
                oAccessControl = null;
                loProcessDetail = null;
            }
            // A caller can tell whether a list was produced from DataList, and can read errors
            // from the process details.
            return oDataResponse;
        }

        #region VendorRegistrationNotificationPool

        /// <summary>
        /// Manage Vendor Registration Notification Pool.
        /// </summary>
        /// <param name="oManageVendorRegistrationNotificationPool">Represents the Vendor Registration Notification Pool.</param>
        /// <returns>Returns success or failure.</returns>
        public ProcessResponse ManageVendorRegistrationNotificationPool(VendorRegistrationNotificationPoolRequest oManageVendorRegistrationNotificationPool)
        {
            // Token-validated batch over vendorRegistrationNotificationPools. Each entry is passed
            // to the business layer in order, and the response reports only the token and process
            // details.
            moBaton = new CBaton();
            bool bIsRollback = false;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // Stays ProcessFailure if validation fails before the loop runs.
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;
            int i = 0;

            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                // Diagnosis starts before the token is read.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The caller's token is copied so it is returned even if validation fails without
                // a rollback.
                oProcessResponse.Token = oManageVendorRegistrationNotificationPool.Token;
                // A token that does not validate ends the call before any pool entry is handled.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }

                // The bound is read from Count on each pass; the list is not modified in the loop,
                // so each entry is handled exactly once.
                for (i = 0; i < oManageVendorRegistrationNotificationPool.vendorRegistrationNotificationPools.Count; i++)
                {
                    // The entry's PROCESS_ID is cast to int and set on the baton before the entry
                    // is handled.
                    moBaton.Messages.ProcessId = (int)oManageVendorRegistrationNotificationPool.vendorRegistrationNotificationPools[i].PROCESS_ID;
                    lnResult = oCVendorManagement.ManageVendorRegistrationNotificationPool(oManageVendorRegistrationNotificationPool.vendorRegistrationNotificationPools[i]);

                    // The status ends as the last entry's code; nothing is added to ObjectInfo.
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                }
            }
            catch (Exception ex)
            {
                // The raw exception text is recorded, and the remaining entries are skipped.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Closes the diagnosis for all paths.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Assigned after the exit handler so that the final list is attached.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }
            // Returns the token and process details for the whole batch.
            return oProcessResponse;
        }

        /// <summary>
        /// Get Vendor Registration Notification Pool.
        /// </summary>
        /// <param name="oGetVendorRegistrationNotificationPoolRequest">Represents the data request.</param>
        /// <returns>Returns the Vendor Registration Notification Pool.</returns>
        public DataResponse GetVendorRegistrationNotificationPool(DataRequest oGetVendorRegistrationNotificationPoolRequest)
        {
            // Token-validated read of the notification pool. It follows
            // GetVendorRegistrationDetails step for step.
            moBaton = new CBaton();
            bool bIsRollback = false;

            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);
            List<string> loKPIList = null;
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The token is echoed before validation, as in the other token-based reads.
                oDataResponse.Token = oGetVendorRegistrationNotificationPoolRequest.Token;
                if ((int)oAccessControl.ManageLogin(oDataResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    // No DataList and no status are set on this failure path.
                    return oDataResponse;
                }
                // The single query runs with process id 1 on the baton.
                moBaton.Messages.ProcessId = 1;
                // Only DataList from the business result reaches the caller.
                oDataResponse.DataList = oCVendorManagement.GetVendorRegistrationNotificationPool(oGetVendorRegistrationNotificationPoolRequest).DataList;
            }
            catch (Exception ex)
            {
                loKPIList = new List<string>();
                loKPIList.Add(ex.Message);
                // The wrapped exception message is added to the baton in place of raw text.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.VendorManagement, 1, loKPIList, 1));
            }
            finally
            {
                // Runs on all exits, including the validation return.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                oDataResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oDiagnostics = null;
                oCVendorManagement = null;
                oAccessControl = null;
                loProcessDetail = null;
            }
            // Returns the pool data, or no DataList if validation failed or an exception occurred.
            return oDataResponse;
        }

        #endregion

        /// <summary>
        /// Certify Vendor Registration.
        /// </summary>
        /// <param name="oManageCertifyVendorRegistration">Represents the certify vendor registration request.</param>
        /// <returns>Returns success or failure.</returns>
        public ProcessResponse CertifyVendorRegistration(CertifyVendorRegistrationRequest oManageCertifyVendorRegistration)
        {
            // Token-validated batch over certifyVendorRegistrations, each certified in order with
            // its own process id on the baton.
            moBaton = new CBaton();
            bool bIsRollback = false;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // ProcessFailure is the status if the token check fails.
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;
            int i = 0;

            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                // Diagnosis start, closed by the finally block.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                // The response token is set from the request before validation.
                oProcessResponse.Token = oManageCertifyVendorRegistration.Token;

                // Validation reads the token from the request rather than from the response copy;
                // the two hold the same value at this point.
                if ((int)oAccessControl.ManageLogin(oManageCertifyVendorRegistration.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    // Only a rollback blanks the echoed token.
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }

                // Certification results are not collected per item. The final status is the last
                // item's code, and the loop does not stop on a failure.
                for (i = 0; i < oManageCertifyVendorRegistration.certifyVendorRegistrations.Count; i++)
                {
                    // Tags the baton with the item's process id for the duration of its
                    // certification.
                    moBaton.Messages.ProcessId = (int)oManageCertifyVendorRegistration.certifyVendorRegistrations[i].PROCESS_ID;
                    lnResult = oCVendorManagement.CertifyVendorRegistration(oManageCertifyVendorRegistration.certifyVendorRegistrations[i]);

                    moBaton.Messages.ProcessStatus = (int)lnResult;
                }
            }
            catch (Exception ex)
            {
                // Records the exception text; items after the failing one are not certified.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Closes diagnosis on every exit.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Attached after ExitHandler so the final list is returned.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }
            // The caller gets the echoed token and the process details.
            return oProcessResponse;
        }

        /// <summary>
        /// Get Vendor Details.
        /// </summary>
        /// <returns>Returns the vendor details list.</returns>
        public DataResponse GetRegistrationDetailsVendor(DataAuthenticationRequest oGetVendorRegistrationVendorDetails)
        {
            // Authenticates from credentials carried in the DataAuthenticationRequest itself
            // (AUTHENTICATION_ID, PASSWORD, optional SOURCE_ID) rather than from a token, then
            // returns the registration details for that session.
            moBaton = new CBaton();
            bool bIsRollback = false;
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);
            List<string> loKPIList = null;
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // Receives the key from the credential login through an out parameter.
            string lsKey = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            // Receives the source type from the credential login.
            int lnSourceType = 0;
            try
            {
                // Diagnosis starts before the credentials are read.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // A source id is forwarded only when it is non-null and non-empty; otherwise the
                // empty literal is sent, as in ManageVendorRegistration.
                if (oGetVendorRegistrationVendorDetails != null && oGetVendorRegistrationVendorDetails.SOURCE_ID != null && oGetVendorRegistrationVendorDetails.SOURCE_ID.Length > 0)
                {
                    // Uses the same numeric argument 83 as ManageVendorRegistration; the
                    // prequalification credential logins use 85.
                    oAccessControl.ManageGuestLogin(oGetVendorRegistrationVendorDetails.AUTHENTICATION_ID, oGetVendorRegistrationVendorDetails.PASSWORD, 83,
                                                                        out lnSourceType, out lsKey, oGetVendorRegistrationVendorDetails.SOURCE_ID);
                }
                else
                {
                    // Same credentials and argument as above, with an empty source.
                    oAccessControl.ManageGuestLogin(oGetVendorRegistrationVendorDetails.AUTHENTICATION_ID, oGetVendorRegistrationVendorDetails.PASSWORD, 83,
                                                                            out lnSourceType, out lsKey, "");
                }
                // The key from the credential login is returned to the caller as its token.
                oDataResponse.Token = lsKey;
                // The key is validated like a caller-supplied token. On failure the method returns
                // without data and without setting a status.
                if ((int)oAccessControl.ManageLogin(oDataResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }
                // Fixed process id 1 for the single read.
                moBaton.Messages.ProcessId = 1;
                // The original request, credentials included, is passed on to the business query.
                oDataResponse.DataList = oCVendorManagement.GetRegistrationDetailsVendor(oGetVendorRegistrationVendorDetails).DataList;
            }
            catch (Exception ex)
            {
                loKPIList = new List<string>();
                loKPIList.Add(ex.Message);
                // The wrapped exception message is added to the baton.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.VendorManagement, 1, loKPIList, 1));
            }
            finally
            {
                // Runs after the guest login and validation regardless of outcome.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Attached after ExitHandler.
                oDataResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oDiagnostics = null;
                oCVendorManagement = null;
                oAccessControl = null;
                loProcessDetail = null;
            }
            // Returns the generated token with the details, or without them if validation failed.
            return oDataResponse;
        }


        /// <summary>
        /// Get Vendor Register Index Information.
        /// </summary>
        /// <returns>Returns the vendor register index list.</returns>
        public DataResponse GetVendorRegisterIndexInfo(DataRequest oGetVendorRegistrIndex)
        {
            // Token-validated read of the vendor register index, following the same steps as the
            // other DataRequest reads.
            moBaton = new CBaton();
            bool bIsRollback = false;

            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);
            List<string> loKPIList = null;
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The caller's token is echoed into the response before the check.
                oDataResponse.Token = oGetVendorRegistrIndex.Token;
                // A failed check returns before the process id is set or the query runs.
                if ((int)oAccessControl.ManageLogin(oDataResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }
                // Process id 1 is placed on the baton for the query.
                moBaton.Messages.ProcessId = 1;
                // Only the DataList of the index result is copied.
                oDataResponse.DataList = oCVendorManagement.GetVendorRegisterIndexInfo(oGetVendorRegistrIndex).DataList;
            }
            catch (Exception ex)
            {
                loKPIList = new List<string>();
                loKPIList.Add(ex.Message);
                // The exception text is recorded through GetMessage in the same way as the other
                // reads.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.VendorManagement, 1, loKPIList, 1));
            }
            finally
            {
                // Closes the diagnosis whether or not the query ran.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                oDataResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oDiagnostics = null;
                oCVendorManagement = null;
                oAccessControl = null;
                loProcessDetail = null;
            }
            // DataList stays unset if validation failed or the query threw.
            return oDataResponse;
        }

        #region Prequalification

        /// <summary>
        /// Get Prequalification Details.
        /// </summary>
        /// <param name="getPrequalificationDetailsRequest">Represents the data request.</param>
        /// <returns>Returns the prequalification details.</returns>
        public DataResponse GetPrequalificationDetails(DataRequest getPrequalificationDetailsRequest)
        {
            // Token-validated read of prequalification details; it mirrors the registration detail
            // read.
            moBaton = new CBaton();
            bool bIsRollback = false;

            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);
            List<string> loKPIList = null;
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The token is returned to the caller even on failure, unless a rollback clears
                // it.
                oDataResponse.Token = getPrequalificationDetailsRequest.Token;
                if ((int)oAccessControl.ManageLogin(oDataResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    // No status is written on this failure return.
                    return oDataResponse;
                }
                // Single read, so the process id is fixed at 1.
                moBaton.Messages.ProcessId = 1;
                // The request is forwarded unchanged, and only its DataList result is kept.
                oDataResponse.DataList = oCVendorManagement.GetPrequalificationDetails(getPrequalificationDetailsRequest).DataList;
            }
            catch (Exception ex)
            {
                loKPIList = new List<string>();
                loKPIList.Add(ex.Message);
                // The message for the exception is built by GetMessage, not taken raw.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.VendorManagement, 1, loKPIList, 1));
            }
            finally
            {
                // Reached on every exit.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                oDataResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oDiagnostics = null;
                oCVendorManagement = null;
                oAccessControl = null;
                loProcessDetail = null;
            }
            // Returns the prequalification details under the caller's token.
            return oDataResponse;
        }

        /// <summary>
        /// Get Prequalification List.
        /// </summary>
        /// <param name="getPrequalificationListRequest">Represents the data request.</param>
        /// <returns>Returns the Prequalification list.</returns>
        public DataResponse GetPrequalificationList(DataRequest getPrequalificationListRequest)
        {
            // Token-validated read of the prequalification list, the same shape as
            // GetPrequalificationDetails.
            moBaton = new CBaton();
            bool bIsRollback = false;

            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);
            List<string> loKPIList = null;
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The token is echoed before validation.
                oDataResponse.Token = getPrequalificationListRequest.Token;
                if ((int)oAccessControl.ManageLogin(oDataResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    // Returns early with no DataList.
                    return oDataResponse;
                }
                // Process id 1 is used for the query.
                moBaton.Messages.ProcessId = 1;
                // Only DataList is taken from the list query.
                oDataResponse.DataList = oCVendorManagement.GetPrequalificationList(getPrequalificationListRequest).DataList;
            }
            catch (Exception ex)
            {
                loKPIList = new List<string>();
                loKPIList.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.VendorManagement, 1, loKPIList, 1));
            }
            finally
            {
                // Closes the diagnosis on every path.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                oDataResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oDiagnostics = null;
                oCVendorManagement = null;
                oAccessControl = null;
                loProcessDetail = null;
            }
            // The caller inspects DataList and the process details for the outcome.
            return oDataResponse;
        }

        /// <summary>
        /// Returns Vendor List.
        /// </summary>
        /// <param name="getVendorListRequest">Represents the data request.</param>
        /// <returns>Returns the vendor list.</returns>
        public DataResponse GetVendorList(DataRequest getVendorListRequest)
        {
            // Token-validated read of the vendor list, following the shared read pattern.
            moBaton = new CBaton();
            bool bIsRollback = false;

            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);
            List<string> loKPIList = null;
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The caller's token becomes the response token before the check.
                oDataResponse.Token = getVendorListRequest.Token;
                if ((int)oAccessControl.ManageLogin(oDataResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    // Validation failure returns with no data.
                    return oDataResponse;
                }
                // The baton is tagged with process id 1 for the query.
                moBaton.Messages.ProcessId = 1;
                // Only the DataList portion of the vendor list result is returned.
                oDataResponse.DataList = oCVendorManagement.GetVendorList(getVendorListRequest).DataList;
            }
            catch (Exception ex)
            {
                loKPIList = new List<string>();
                loKPIList.Add(ex.Message);
                // The exception is recorded as a GetMessage-built message.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.VendorManagement, 1, loKPIList, 1));
            }
            finally
            {
                // Runs for success, validation failure and exceptions alike.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                oDataResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oDiagnostics = null;
                oCVendorManagement = null;
                oAccessControl = null;
                loProcessDetail = null;
            }
            // Returns the vendor list or an empty-handed response with process details.
            return oDataResponse;
        }

        /// <summary>
        /// Create Prequalification Details.
        /// </summary>
        /// <param name="oCreateVendorPrequalificationInfoRequest">Represents the entity of VendorPrequalificationInfoRequest.</param>
        /// <returns>Returns the response</returns>
        public ProcessResponse CreatePrequalificationDetails(VendorPrequalificationInfoRequest oCreateVendorPrequalificationInfoRequest)
        {
            // Batch create over vendorPrequalificationInfos. Successes are reported as in
            // CreateVendorRegistration, but keyed by the header's PREQUALIFICATION_ID.
            moBaton = new CBaton();
            bool bIsRollback = false;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // ProcessFailure is kept if the token check fails.
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;
            int i = 0;

            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                // Diagnosis start for this request.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The request token is copied into the response before it is checked.
                oProcessResponse.Token = oCreateVendorPrequalificationInfoRequest.Token;
                // No prequalification is created unless the token validates.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }

                // Items are created in list order, with no stop on failure; the last item's code
                // becomes the status.
                for (i = 0; i < oCreateVendorPrequalificationInfoRequest.vendorPrequalificationInfos.Count; i++)
                {
                    // Tags the baton with the current item's process id before the create.
                    moBaton.Messages.ProcessId = (int)oCreateVendorPrequalificationInfoRequest.vendorPrequalificationInfos[i].PROCESS_ID;
                    lnResult = oCVendorManagement.CreatePrequalificationDetails(oCreateVendorPrequalificationInfoRequest.vendorPrequalificationInfos[i]);
                    // Only ProcessSuccess adds an ObjectInfo entry.
                    if (lnResult == CEnumerator.ReturnCode.ProcessSuccess)
                    {
                        // Created on first success, so ObjectInfo stays null if every item fails.
                        if (oProcessResponse.ObjectInfo == null)
                        {
                            oProcessResponse.ObjectInfo = new List<ObjectInfo>();
                        }
                        // PREQUALIFICATION_ID is read from the item's header after the create
                        // returns. With items A and B where only B succeeds, one entry with B's id
                        // and process id is added.
                        oProcessResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oCreateVendorPrequalificationInfoRequest.vendorPrequalificationInfos[i].vendorPrequalificationHeader.PREQUALIFICATION_ID),
                            ProcessId = Convert.ToInt32(oCreateVendorPrequalificationInfoRequest.vendorPrequalificationInfos[i].PROCESS_ID),
                        });
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop; entries already in ObjectInfo remain.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Closes diagnosis for every exit.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Attached after ExitHandler.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }

            // Returns the token, ObjectInfo for successful creates, and the process details.
            return oProcessResponse;
        }

        /// <summary>
        /// Update the Prequalification Details.
        /// </summary>
        /// <param name="oUpdateVendorPrequalificationInfoRequest">Represents the entity of VendorPrequalificationInfoRequest.</param>
        /// <returns>Returns the response</returns>
        public ProcessResponse UpdatePrequalificationDetails(VendorPrequalificationInfoRequest oUpdateVendorPrequalificationInfoRequest)
        {
            // Uses the same loop and ObjectInfo reporting as CreatePrequalificationDetails; only
            // the business call differs.
            moBaton = new CBaton();
            bool bIsRollback = false;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;
            int i = 0;

            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The token is echoed before validation.
                oProcessResponse.Token = oUpdateVendorPrequalificationInfoRequest.Token;
                // Updates proceed only for a validated token.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }

                // Each item is updated in list order; failures do not stop later items.
                for (i = 0; i < oUpdateVendorPrequalificationInfoRequest.vendorPrequalificationInfos.Count; i++)
                {
                    // The baton is tagged with each item's process id before its update.
                    moBaton.Messages.ProcessId = (int)oUpdateVendorPrequalificationInfoRequest.vendorPrequalificationInfos[i].PROCESS_ID;
                    lnResult = oCVendorManagement.UpdatePrequalificationDetails(oUpdateVendorPrequalificationInfoRequest.vendorPrequalificationInfos[i]);
                    // Successful updates are reported back with their ids; failed ones are not.
                    if (lnResult == CEnumerator.ReturnCode.ProcessSuccess)
                    {
                        if (oProcessResponse.ObjectInfo == null)
                        {
                            // Lazy creation: no list exists until the first successful update.
                            oProcessResponse.ObjectInfo = new List<ObjectInfo>();
                        }
                        // The header's PREQUALIFICATION_ID and the item's PROCESS_ID are converted
                        // to int; a numeric value outside int range throws into the catch block.
                        oProcessResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oUpdateVendorPrequalificationInfoRequest.vendorPrequalificationInfos[i].vendorPrequalificationHeader.PREQUALIFICATION_ID),
                            ProcessId = Convert.ToInt32(oUpdateVendorPrequalificationInfoRequest.vendorPrequalificationInfos[i].PROCESS_ID),
                        });
                    }
                    // Overwritten on each pass, so the final value is the last item's code.
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                }
            }
            catch (Exception ex)
            {
                // The raw exception message is recorded and the remaining items are skipped.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Runs on every exit path.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Set after ExitHandler has produced the final list.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }

            // Returns the updated-item ObjectInfo, if any, and the process details.
            return oProcessResponse;
        }

        /// <summary>
        /// Remove the Prequalification Details.
        /// </summary>
        /// <param name="oRemoveVendorPrequalificationInfoRequest">Represents the entity of VendorPrequalificationInfoRequest.</param>
        /// <returns>Returns the response</returns>
        public ProcessResponse RemovePrequalificationDetails(VendorPrequalificationInfoRequest oRemoveVendorPrequalificationInfoRequest)
        {
            // Batch removal with the same reporting as the create and update methods, so removed
            // items also appear in ObjectInfo.
            moBaton = new CBaton();
            bool bIsRollback = false;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;
            int i = 0;

            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The caller's token is copied before validation.
                oProcessResponse.Token = oRemoveVendorPrequalificationInfoRequest.Token;
                // Nothing is removed unless the token validates.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }

                // Items are removed in list order, and the loop continues past failures.
                for (i = 0; i < oRemoveVendorPrequalificationInfoRequest.vendorPrequalificationInfos.Count; i++)
                {
                    // Tags the baton with the item's process id before removal.
                    moBaton.Messages.ProcessId = (int)oRemoveVendorPrequalificationInfoRequest.vendorPrequalificationInfos[i].PROCESS_ID;
                    lnResult = oCVendorManagement.RemovePrequalificationDetails(oRemoveVendorPrequalificationInfoRequest.vendorPrequalificationInfos[i]);
                    // Only successful removals are reported in ObjectInfo.
                    if (lnResult == CEnumerator.ReturnCode.ProcessSuccess)
                    {
                        if (oProcessResponse.ObjectInfo == null)
                        {
                            oProcessResponse.ObjectInfo = new List<ObjectInfo>();
                        }
                        // The id is read from the item's header after the removal call returns.
                        oProcessResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oRemoveVendorPrequalificationInfoRequest.vendorPrequalificationInfos[i].vendorPrequalificationHeader.PREQUALIFICATION_ID),
                            ProcessId = Convert.ToInt32(oRemoveVendorPrequalificationInfoRequest.vendorPrequalificationInfos[i].PROCESS_ID),
                        });
                    }
                    // The final status is the last item's code.
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                }
            }
            catch (Exception ex)
            {
                // The exception message is recorded, and items after the failing one are not
                // removed.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Closes the diagnosis on every exit.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Attached after ExitHandler.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }

            // The caller gets the token, ObjectInfo for the removed items and the process details.
            return oProcessResponse;
        }

        /// <summary>
        /// Generate Vendor Prequalification OTP.
        /// </summary>
        /// <param name="oWrenchOTP">Represent Vendor Prequalification OTP.</param>
        /// <returns>Returns success or failure.</returns>
        public ProcessResponse GenerateVendorPrequalificationOTP(WrenchOTP oWrenchOTP)
        {
            // Uses the same guest-session flow as GenerateVendorRegistrationOTP; only the business
            // call differs.
            moBaton = new CBaton();
            bool bIsRollback = false;
            string lsGeneratedKey = string.Empty;

            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // Reported on both early exits below.
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;
            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                // Diagnosis start, closed in the finally block.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // Guest session against the fixed source; -1 ends the call before validation.
                if (oAccessControl.ManageGuestLogin(ref lsGeneratedKey, "::1") == -1)
                {
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }
                // The guest key must be in the response before ManageLogin reads it.
                oProcessResponse.Token = lsGeneratedKey;
                // Validates the freshly generated guest key with no module named.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }
                // The OTP request is handled in one call, and its code becomes the status.
                lnResult = oCVendorManagement.GenerateVendorPrequalificationOTP(oWrenchOTP);
                moBaton.Messages.ProcessStatus = (int)lnResult;
            }
            catch (Exception ex)
            {
                // Records the raw exception text only.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Runs on all exits, including both early returns.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Attached after ExitHandler.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }
            // Returns the guest token with the process details.
            return oProcessResponse;
        }

        /// <summary>
        ///  Create the Vendor Prequalification Password.
        /// </summary>
        /// <param name="oOTPAuthentication">Represents the Vendor Prequalification OTP Authentication.</param>
        /// <returns>Returns success or failure.</returns>
        public ProcessResponse CreateVendorPrequalificationPassword(OTPAuthentication oOTPAuthentication)
        {
            // Uses the same guest-session flow as CreateVendorRegistrationPassword; the
            // prequalification variant of the business call sets the password.
            moBaton = new CBaton();
            bool bIsRollback = false;
            string lsGeneratedKey = string.Empty;

            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // ProcessFailure unless the business call runs.
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;

            ProcessResponse oProcessResponse = new ProcessResponse();
            try
            {
                // Opens the diagnosis window.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The guest session authorises the call; -1 means no session was opened.
                if (oAccessControl.ManageGuestLogin(ref lsGeneratedKey, "::1") == -1)
                {
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }
                // The key is stored for validation and for return to the caller.
                oProcessResponse.Token = lsGeneratedKey;
                // A rejected guest key returns ProcessFailure; rollback also clears the token.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }
                // The OTPAuthentication is passed through unchanged.
                lnResult = oCVendorManagement.CreateVendorPrequalificationPassword(oOTPAuthentication);
                moBaton.Messages.ProcessStatus = (int)lnResult;
            }
            catch (Exception ex)
            {
                // Only the exception message is recorded.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Closes the diagnosis on every exit.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Assigned after ExitHandler so the final list is returned.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }
            // Returns the guest token with the process details.
            return oProcessResponse;
        }

        /// <summary>
        /// Get Vendor Prequalification Details.
        /// </summary>
        /// <returns>Returns the vendor prequalification details list.</returns>
        public DataResponse GetVendorPrequalificationDetails(DataAuthenticationRequest oGetVendorPrequalificationDetails)
        {
            // Credential-based read like GetRegistrationDetailsVendor, but it passes 85 to the
            // guest login and acts on its result: -1 ends the call with ProcessFailure before any
            // token check.
            moBaton = new CBaton();
            bool bIsRollback = false;
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);
            List<string> loKPIList = null;
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // Receives the key from the credential login.
            string lsKey = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            int lnSourceType = -1;

            try
            {
                // Diagnosis starts before the request is inspected.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                lnSourceType = (int)oGetVendorPrequalificationDetails.objectProperties.Where(x => x.PROPERTY.ToUpper().Equals("PREQUALIFICATION_DTL_ID") && x.PROPERTY_VALUE is long).Select(x => Convert.ToInt64(x.PROPERTY_VALUE)).FirstOrDefault();
                // A source id is forwarded only if it is non-null and non-empty; otherwise the
                // empty literal is passed.
                if (oGetVendorPrequalificationDetails != null && oGetVendorPrequalificationDetails.SOURCE_ID != null && oGetVendorPrequalificationDetails.SOURCE_ID.Length > 0)
                {
                    // Unlike the logins that pass 83 in this class, -1 here stops the call
                    // immediately with ProcessFailure, and no token is assigned.
                    if (oAccessControl.ManageGuestLogin(oGetVendorPrequalificationDetails.AUTHENTICATION_ID, oGetVendorPrequalificationDetails.PASSWORD, 85,
                                                                        out lnSourceType, out lsKey, oGetVendorPrequalificationDetails.SOURCE_ID) == -1)
                    {
                        moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.ProcessFailure;
                        return oDataResponse;
                    }
                }
                else
                {
                    // Same credentials and argument 85 with an empty source, and the same -1 exit.
                    if (oAccessControl.ManageGuestLogin(oGetVendorPrequalificationDetails.AUTHENTICATION_ID, oGetVendorPrequalificationDetails.PASSWORD, 85,
                                                                            out lnSourceType, out lsKey, "") == -1)
                    {
                        moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.ProcessFailure;
                        return oDataResponse;
                    }
                }

                // The credential key becomes the response token before validation.
                oDataResponse.Token = lsKey;
                // Validation failure returns with no data and no status written.
                if ((int)oAccessControl.ManageLogin(oDataResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }
                // Process id 1 for the single read.
                moBaton.Messages.ProcessId = 1;
                // The request, credentials included, is forwarded, and only DataList is kept.
                oDataResponse.DataList = oCVendorManagement.GetVendorPrequalificationDetails(oGetVendorPrequalificationDetails).DataList;
            }
            catch (Exception ex)
            {
                loKPIList = new List<string>();
                loKPIList.Add(ex.Message);
                // The wrapped exception message is added to the baton.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.VendorManagement, 1, loKPIList, 1));
            }
            finally
            {
                // Runs after any of the three early returns or the catch block.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                oDataResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oDiagnostics = null;
                oCVendorManagement = null;
                oAccessControl = null;
                loProcessDetail = null;
            }
            // Returns the generated token with the prequalification details.
            return oDataResponse;
        }

        /// <summary>
        /// Get Authentication Status
        /// </summary>
        /// <returns>Returns the authentication status.</returns>
        public DataResponse GetAuthenticationStatus(DataAuthenticationRequest oGetAuthenticationStatus)
        {
            // Opens a guest session against the fixed source, returns its key as the token and
            // queries the authentication status for the supplied request. No ManageLogin check
            // follows, so there is no rollback flag in this method.
            moBaton = new CBaton();
            string lsKey = string.Empty;
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);
            List<string> loKPIList = null;
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            // Used only to report ProcessFailure when guest login fails.
            ReturnCode lnOutcome = CEnumerator.ReturnCode.ProcessFailure;

            try
            {
                // Diagnosis start, ended in the finally block.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The only gate before the query: -1 returns with ProcessFailure and no token.
                if (oAccessControl.ManageGuestLogin(ref lsKey, "::1") == -1)
                {
                    moBaton.Messages.ProcessStatus = (int)lnOutcome;
                    return oDataResponse;
                }
                // The guest key is handed back to the caller as the token.
                oDataResponse.Token = lsKey;

                // The single query runs with process id 1.
                moBaton.Messages.ProcessId = 1;

                // The request is passed on as received, and only DataList is returned.
                oDataResponse.DataList = oCVendorManagement.GetAuthenticationStatus(oGetAuthenticationStatus).DataList;

            }
            catch (Exception ex)
            {
                loKPIList = new List<string>();
                loKPIList.Add(ex.Message);
                // The exception text goes through GetMessage, as in the other reads.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.VendorManagement, 1, loKPIList, 1));
            }
            finally
            {
                // Closes diagnosis on every path.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                oDataResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oDiagnostics = null;
                oCVendorManagement = null;
                oAccessControl = null;
                loProcessDetail = null;
            }
            // Returns the guest token and the status data.
            return oDataResponse;
        }

        /// <summary>
        /// Publish Prequalification Details.
        /// </summary>
        /// <param name="oVendorPrequalificationInfo">Represents the entity of VendorPrequalificationInfoRequest.</param>
        /// <returns>Returns the response</returns>
        public ProcessResponse PublishPrequalificationDetails(VendorPrequalificationInfoRequest oVendorPrequalificationInfo)
        {
            // Token-validated batch that publishes each prequalification in order.
            moBaton = new CBaton();
            bool bIsRollback = false;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // ProcessFailure is reported if validation fails.
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;
            int i = 0;

            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                // Diagnosis start for the publish batch.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The caller's token is echoed before it is validated.
                oProcessResponse.Token = oVendorPrequalificationInfo.Token;
                // Nothing is published unless the token validates.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }

                // Publishes item by item; a failure does not stop later items.
                for (i = 0; i < oVendorPrequalificationInfo.vendorPrequalificationInfos.Count; i++)
                {
                    // The baton is tagged with each item's process id.
                    moBaton.Messages.ProcessId = (int)oVendorPrequalificationInfo.vendorPrequalificationInfos[i].PROCESS_ID;
                    // Only the item's header is passed to the business layer, not the whole item,
                    // and no ObjectInfo is produced.
                    lnResult = oCVendorManagement.PublishPrequalificationDetails(oVendorPrequalificationInfo.vendorPrequalificationInfos[i].vendorPrequalificationHeader);
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining publishes and records its message.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Runs on every exit.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Attached after ExitHandler.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }

            // Outcome per item is visible only through the status and process details.
            return oProcessResponse;
        }

        /// <summary>
        /// This method is used for manage Prequalification request.
        /// </summary>
        /// <param name="oVendorPrequalificationRequest">Represents the entity of ManagePrequalificationRequest.</param>
        /// <returns>Returns the process response.</returns>
        public ProcessResponse ManagePrequalificationRequest(VendorPrequalificationRequest oVendorPrequalificationRequest)
        {
            // Handles exactly one prequalification. Credentials come from guestAuthentication and
            // are sent with argument 85, and only item 0 of vendorPrequalifications is processed.
            moBaton = new CBaton();
            bool bIsRollback = false;
            string lsGeneratedKey = string.Empty;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // ProcessFailure stands unless the business call runs.
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;
            ProcessResponse oProcessResponse = new ProcessResponse();
            int lnSourceType = -1;

            try
            {
                // Diagnosis start for this request.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                lnSourceType = (int)oVendorPrequalificationRequest.vendorPrequalifications[0].vendorPrequalificationDetail.PREQUALIFICATION_DTL_ID;
                // A source id is forwarded only when guestAuthentication exists and its SOURCE_ID
                // is non-empty; otherwise the empty literal is passed.
                if (oVendorPrequalificationRequest.guestAuthentication != null && oVendorPrequalificationRequest.guestAuthentication.SOURCE_ID != null && oVendorPrequalificationRequest.guestAuthentication.SOURCE_ID.Length > 0)
                {
                    // Credential login with argument 85; the key it returns is validated below
                    // rather than checking the login's own result.
                    oAccessControl.ManageGuestLogin(oVendorPrequalificationRequest.guestAuthentication.AUTHENTICATION_ID, oVendorPrequalificationRequest.guestAuthentication.PASSWORD, 85,
                                                                        out lnSourceType, out lsGeneratedKey, oVendorPrequalificationRequest.guestAuthentication.SOURCE_ID);
                }
                else
                {
                    // Same credentials and argument with an empty source.
                    oAccessControl.ManageGuestLogin(oVendorPrequalificationRequest.guestAuthentication.AUTHENTICATION_ID, oVendorPrequalificationRequest.guestAuthentication.PASSWORD, 85,
                                                                            out lnSourceType, out lsGeneratedKey, "");
                }
                // The key is placed in the response before validation.
                oProcessResponse.Token = lsGeneratedKey;
                // A failed check returns ProcessFailure before item 0 is handled.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }

                // Both the process id and the business call come from item 0.
                moBaton.Messages.ProcessId = (int)oVendorPrequalificationRequest.vendorPrequalifications[0].PROCESS_ID;
                lnResult = oCVendorManagement.ManagePrequalificationRequest(oVendorPrequalificationRequest.vendorPrequalifications[0]);
                // The single item's code becomes the status.
                moBaton.Messages.ProcessStatus = (int)lnResult;
            }
            catch (Exception ex)
            {
                // Records the raw exception text.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Closes diagnosis on every exit.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Attached after ExitHandler.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }
            // Returns the credential-login token with the process details.
            return oProcessResponse;
        }

        /// <summary>
        /// This method is used to get the Prequalification process details.
        /// </summary>
        /// <param name="oDataRequest">Represents the data request.</param>
        /// <returns>Returns the prequalification process details.</returns>
        public DataResponse GetPrequalificationProcessDetails(DataRequest oDataRequest)
        {
            // Token-validated read of prequalification process details, following the shared read
            // pattern.
            moBaton = new CBaton();
            bool bIsRollback = false;
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);
            List<string> loKPIList = null;
            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);

                // The token is echoed before the check.
                oDataResponse.Token = oDataRequest.Token;
                // A rejected token returns with no data and no status set.
                if ((int)oAccessControl.ManageLogin(oDataResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oDataResponse.Token = string.Empty;
                    }
                    return oDataResponse;
                }

                // Fixed process id 1 for the query.
                moBaton.Messages.ProcessId = 1;

                // Only DataList from the business result is returned.
                oDataResponse.DataList = oCVendorManagement.GetPrequalificationProcessDetails(oDataRequest).DataList;
            }
            catch (Exception ex)
            {
                loKPIList = new List<string>();
                loKPIList.Add(ex.Message);
                // The exception message is wrapped through GetMessage.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.VendorManagement, 1, loKPIList, 1));
            }
            finally
            {
                // Runs on every exit.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Attached after ExitHandler.
                oDataResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oDiagnostics = null;
                oCVendorManagement = null;
                oAccessControl = null;
                loProcessDetail = null;
            }
            // The caller checks DataList and the process details.
            return oDataResponse;
        }

        /// <summary>
        /// This method is used for process Prequalification request.
        /// </summary>
        /// <param name="oProcessPrequalificationRequest">Represents the entity of ProcessPrequalificationRequest.</param>
        /// <returns>Returns the process response.</returns>
        public ProcessResponse ProcessPrequalificationRequest(ProcessPrequalificationRequest oProcessPrequalificationRequest)
        {
            // Token-validated batch over processPrequalification. Each item is processed in order,
            // and successes are reported in ObjectInfo with the header's PREQUALIFICATION_ID.
            moBaton = new CBaton();
            bool bIsRollback = false;
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CVendorManagement oCVendorManagement = new CVendorManagement(ref moBaton);

            List<ProcessDetail> loProcessDetail = new List<ProcessDetail>();
            // ProcessFailure if validation fails.
            CEnumerator.ReturnCode lnResult = CEnumerator.ReturnCode.ProcessFailure;
            int i = 0;

            ProcessResponse oProcessResponse = new ProcessResponse();

            try
            {
                // Diagnosis start for the batch.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Start);
                // The request token is echoed before validation.
                oProcessResponse.Token = oProcessPrequalificationRequest.Token;
                // Nothing is processed unless the token validates.
                if ((int)oAccessControl.ManageLogin(oProcessResponse.Token, ref bIsRollback, true, CEnumerator.Modules.None, CEnumerator.SubModules.None, false) == -1)
                {
                    if (bIsRollback)
                    {
                        oProcessResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                    return oProcessResponse;
                }

                // Items are handled in list order, and the loop continues past failures; the final
                // status is the last item's code.
                for (i = 0; i < oProcessPrequalificationRequest.processPrequalification.Count; i++)
                {
                    // Tags the baton with the current item's process id.
                    moBaton.Messages.ProcessId = (int)oProcessPrequalificationRequest.processPrequalification[i].PROCESS_ID;
                    lnResult = oCVendorManagement.ProcessPrequalificationRequest(oProcessPrequalificationRequest.processPrequalification[i]);
                    // Only ProcessSuccess adds an ObjectInfo entry.
                    if (lnResult == CEnumerator.ReturnCode.ProcessSuccess)
                    {
                        if (oProcessResponse.ObjectInfo == null)
                        {
                            // Created on first success, so ObjectInfo stays null if every item
                            // fails.
                            oProcessResponse.ObjectInfo = new List<ObjectInfo>();
                        }
                        // The id is taken from the item's header after processing. With two items
                        // where only the first succeeds, one entry is added, carrying the first
                        // item's ids.
                        oProcessResponse.ObjectInfo.Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oProcessPrequalificationRequest.processPrequalification[i].vendorPrequalificationHeader.PREQUALIFICATION_ID),
                            ProcessId = Convert.ToInt32(oProcessPrequalificationRequest.processPrequalification[i].PROCESS_ID),
                        });
                    }
                    // Overwritten each pass.
                    moBaton.Messages.ProcessStatus = (int)lnResult;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop; earlier entries in ObjectInfo remain.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Closes diagnosis on every exit.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.End);
                CTools oCTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                oCTools.ExitHandler(null, ref loProcessDetail);
                // Attached after ExitHandler.
                oProcessResponse.ProcessDetails = loProcessDetail;

                // Dereference
                oAccessControl = null;
                oDiagnostics = null;
                oCVendorManagement = null;
                loProcessDetail = null;
            }

            // Returns the token, ObjectInfo for the processed items and the process details.
            return oProcessResponse;
        }

        #endregion

    }
}
