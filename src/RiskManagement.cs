/*
 * Exposes risk create, update, detail and action-item-count operations as gateway calls. Each call
 * checks the caller's token, hands the work to CRiskManagement and wraps the result in a response.
 * Each call builds a fresh CBaton and passes it by ref to every helper, so login, diagnostics,
 * business logic and the exit handler all read and write the same messages and statuses. Create
 * and update handle the request's risks one at a time and, when a positive bulk operation id is
 * given, write progress rows for it through CUtility. Every call ends in a finally block that
 * stops diagnostics, runs the exit handler and copies its process details onto the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Wrench_Shared;
using Wrench_Utilities;
using Wrench_BizLogic;
using Wrench_MessageBank;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.RiskManagement;
using static Wrench_Shared.CEnumerator;

namespace Wrench_Gateway
{
    public class RiskManagement
    {
        #region Global Declarations
        /// <summary>
        /// Replaced with a new baton at the start of every public method. The helpers built in that
        /// method hold it by ref, so it carries that call's messages, ProcessId and ProcessStatus.
        /// The exit handler later turns these into ProcessDetails.
        /// </summary>
        private CBaton moBaton;
        #endregion


        #region Create Risk
        /// <summary>
        /// This method creates the risks passed in the request
        /// </summary>
        public ProcessResponse CreateRisk(RiskRequest oCreateRiskRequest)
        {
            moBaton = new CBaton();
            bool blnExpireToken = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CRiskManagement oRiskManagement = new CRiskManagement(ref moBaton);
            List<ProcessDetail> oUIProcessDetails = new List<ProcessDetail>();
            ReturnCode returnCode = ReturnCode.Failure;
            // Declared outside the loop because its value after the loop, which equals risk.Count,
            // is compared with the failure count below.
            int i = 0;
            // Stays -1 when the request has no BULK_OPERATION_ID. Every bulk progress write checks
            // for a value above zero, so a null, zero or negative id turns progress tracking off.
            int iBulkOperationId = -1;
            DataSet dataSet = null;
            DataRow dataRow = null;
            CUtility cUtility = null;
            // Final outcome written to the bulk operation: 1 when no recorded status is -1, -3
            // when some risks failed, and -1 when all of them did.
            var process_Status = -1;
            int failureproccesscount = 0;
            ProcessResponse processResponse = new ProcessResponse();
            try
            {
                oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.Start);
                processResponse.Token = oCreateRiskRequest.Token;
                // ManageLogin validates the token. On Failure, the out flag says whether the token
                // has expired; if it has, the response carries an empty token instead of the one
                // that was sent.
                if (oCAccessControl.ManageLogin(processResponse.Token, out blnExpireToken, expirettl: true, Modules.All, SubModules.All) == ReturnCode.Failure)
                {
                    if (blnExpireToken)
                    {
                        processResponse.Token = string.Empty;
                    }
                    // returnCode is still its initial Failure here. The early return still passes
                    // through finally, so the response gets ProcessDetails from the exit handler.
                    moBaton.Messages.ProcessStatus = (int)returnCode;
                    return processResponse;
                }

                cUtility = new CUtility(ref moBaton);
                if (oCreateRiskRequest.BULK_OPERATION_ID != null)
                    iBulkOperationId = oCreateRiskRequest.BULK_OPERATION_ID.Value;
                for (i = 0; i < oCreateRiskRequest.risk.Count; i++)
                {
                    // Sets the baton's current ProcessId for this risk before the business call
                    // and status update. A null PROCESS_ID makes .Value throw; the catch below
                    // then records the message and the remaining risks are not processed.
                    moBaton.Messages.ProcessId = oCreateRiskRequest.risk[i].PROCESS_ID.Value;
                    #region BULK OPERATION STATUS
                    // Writes a TOTAL_COUNT row on every iteration, before the risk is processed.
                    // Each update builds a fresh schema DataSet holding a single INPUT_MAIN row.
                    if (iBulkOperationId > 0)
                    {
                        dataSet = cUtility.GetSchemaBulkOperation();
                        dataRow = dataSet.Tables["INPUT_MAIN"].NewRow();
                        dataRow["PROCESS_ID"] = 1;
                        dataRow["BULK_OPERATION_ID"] = iBulkOperationId;
                        dataRow["TOTAL_COUNT"] = oCreateRiskRequest.risk.Count;
                        dataSet.Tables["INPUT_MAIN"].Rows.Add(dataRow);
                        cUtility.UpdateBulkOperation(dataSet);
                    }
                    #endregion
                    // Creates one risk through the business layer. A Failure result does not stop
                    // the loop, so later risks are still attempted.
                    returnCode = oRiskManagement.CreateRisk(oCreateRiskRequest.risk[i]);
                    if (processResponse.ObjectInfo == null)
                    {
                        processResponse.ObjectInfo = new List<ObjectInfo>();
                    }
                    // RISK_ID is read after the create call, so it reflects whatever value the
                    // risk object holds at that point. A null id is reported as -1, and ProcessId
                    // echoes the request's PROCESS_ID.
                    processResponse.ObjectInfo.Add(new ObjectInfo
                    {
                        ObjectId = (int?)oCreateRiskRequest.risk[i].risk.RISK_ID ?? -1,
                        ProcessId = Convert.ToInt32(oCreateRiskRequest.risk[i].PROCESS_ID)
                    });
                    // Overwritten for each risk, so after the loop it holds the last risk's
                    // result.
                    moBaton.Messages.ProcessStatus = (int)returnCode;
                    #region BULK OPERATION STATUS
                    if (iBulkOperationId > 0)
                    {
                        dataSet = cUtility.GetSchemaBulkOperation();
                        dataRow = dataSet.Tables["INPUT_MAIN"].NewRow();
                        dataRow["PROCESS_ID"] = 1;
                        dataRow["BULK_OPERATION_ID"] = iBulkOperationId;
                        // i + 1 is the number of risks handled so far; for example, it is 3 after
                        // the third risk of 10.
                        dataRow["PROCESS_COUNT"] = i + 1;
                        dataSet.Tables["INPUT_MAIN"].Rows.Add(dataRow);
                        cUtility.UpdateBulkOperation(dataSet);
                    }
                    #endregion
                }
                // Counts recorded process statuses equal to -1. Example: 5 risks with 2 failures
                // gives 2, which differs from i (5), so the status is -3; 5 failures gives -1, and
                // none gives 1. With an empty risk list the loop never runs and i is 0, so the
                // result is 1 unless a -1 was already recorded.
                failureproccesscount = moBaton.Messages.ResponseProcessStatus.Where(x => x.Value == -1).Count();
                if (failureproccesscount > 0)
                {
                    if (failureproccesscount == i) // when all the process is failed
                        process_Status = -1;
                    else
                        process_Status = -3; // when some of the process is failed
                }
                else
                    process_Status = 1;//on sucess

                #region BULK OPERATION STATUS
                // The closing bulk write carries only PROCESS_STATUS. If an exception leaves the
                // loop early, this write is skipped.
                if (iBulkOperationId > 0)
                {
                    dataSet = cUtility.GetSchemaBulkOperation();
                    dataRow = dataSet.Tables["INPUT_MAIN"].NewRow();
                    dataRow["PROCESS_ID"] = 1;
                    dataRow["BULK_OPERATION_ID"] = iBulkOperationId;
                    dataRow["PROCESS_STATUS"] = process_Status;
                    dataSet.Tables["INPUT_MAIN"].Rows.Add(dataRow);
                    cUtility.UpdateBulkOperation(dataSet);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Stores the raw exception text on the baton, whereas the read methods below
                // format it through CMsgManager. The response still goes out through finally, with
                // whatever ObjectInfo was added before the failure.
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                // Diagnostics are stopped first, and then ManageScheduledProcess(false) and
                // ExitHandler run on the same baton. ExitHandler fills oUIProcessDetails by ref,
                // so it must run before the list is attached to the response.
                oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.Stop);
                CTools cTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                cTools.ExitHandler(null, ref oUIProcessDetails);
                processResponse.ProcessDetails = oUIProcessDetails;
                oCAccessControl = null;
                oDiagnostics = null;
                oRiskManagement = null;
                // Clearing the local does not affect the response, which keeps its own reference
                // to the list.
                oUIProcessDetails = null;
            }
            return processResponse;
        }
        #endregion

        #region Update Risk
        /// <summary>
        /// This method updates the risks passed in the request
        /// </summary>
        public ProcessResponse UpdateRisk(RiskRequest oUpdateRiskRequest)
        {
            // Follows the same flow as CreateRisk but builds no ObjectInfo, so the response
            // carries only the token and ProcessDetails.
            moBaton = new CBaton();
            bool blnExpireToken = false;
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CRiskManagement oRiskManagement = new CRiskManagement(ref moBaton);
            List<ProcessDetail> oUIProcessDetails = new List<ProcessDetail>();
            ReturnCode returnCode = ReturnCode.Failure;
            int i = 0;
            ProcessResponse processResponse = new ProcessResponse();
            int iBulkOperationId = -1;
            DataSet dataSet = null;
            DataRow dataRow = null;
            CUtility cUtility = null;
            var process_Status = -1;
            int failureproccesscount = 0;
            try
            {
                oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.Start);
                processResponse.Token = oUpdateRiskRequest.Token;
                if (oCAccessControl.ManageLogin(processResponse.Token, out blnExpireToken, expirettl: true, Modules.All, SubModules.All) == ReturnCode.Failure)
                {
                    if (blnExpireToken)
                    {
                        processResponse.Token = string.Empty;
                    }
                    moBaton.Messages.ProcessStatus = (int)returnCode;
                    return processResponse;
                }

                cUtility = new CUtility(ref moBaton);
                if (oUpdateRiskRequest.BULK_OPERATION_ID != null)
                    iBulkOperationId = oUpdateRiskRequest.BULK_OPERATION_ID.Value;
                for (i = 0; i < oUpdateRiskRequest.risk.Count; i++)
                {
                    // As in CreateRisk, a null PROCESS_ID throws here and the remaining risks are
                    // skipped.
                    moBaton.Messages.ProcessId = oUpdateRiskRequest.risk[i].PROCESS_ID.Value;
                    #region BULK OPERATION STATUS
                    if (iBulkOperationId > 0)
                    {
                        dataSet = cUtility.GetSchemaBulkOperation();
                        dataRow = dataSet.Tables["INPUT_MAIN"].NewRow();
                        dataRow["PROCESS_ID"] = 1;
                        dataRow["BULK_OPERATION_ID"] = iBulkOperationId;
                        dataRow["TOTAL_COUNT"] = oUpdateRiskRequest.risk.Count;
                        dataSet.Tables["INPUT_MAIN"].Rows.Add(dataRow);
                        cUtility.UpdateBulkOperation(dataSet);
                    }
                    #endregion
                    // A failed update does not stop the loop; its code is only kept as the current
                    // ProcessStatus.
                    returnCode = oRiskManagement.UpdateRisk(oUpdateRiskRequest.risk[i]);
                    moBaton.Messages.ProcessStatus = (int)returnCode;
                    #region BULK OPERATION STATUS
                    if (iBulkOperationId > 0)
                    {
                        dataSet = cUtility.GetSchemaBulkOperation();
                        dataRow = dataSet.Tables["INPUT_MAIN"].NewRow();
                        dataRow["PROCESS_ID"] = 1;
                        dataRow["BULK_OPERATION_ID"] = iBulkOperationId;
                        dataRow["PROCESS_COUNT"] = i + 1;
                        dataSet.Tables["INPUT_MAIN"].Rows.Add(dataRow);
                        cUtility.UpdateBulkOperation(dataSet);
                    }
                    #endregion
                }
                // Same classification as CreateRisk: i equals risk.Count here, so -1 means every
                // update failed and -3 means only some did.
                failureproccesscount = moBaton.Messages.ResponseProcessStatus.Where(x => x.Value == -1).Count();
                if (failureproccesscount > 0)
                {
                    if (failureproccesscount == i) // when all the process is failed
                        process_Status = -1;
                    else
                        process_Status = -3; // when some of the process is failed
                }
                else
                    process_Status = 1;//on sucess

                #region BULK OPERATION STATUS
                if (iBulkOperationId > 0)
                {
                    dataSet = cUtility.GetSchemaBulkOperation();
                    dataRow = dataSet.Tables["INPUT_MAIN"].NewRow();
                    dataRow["PROCESS_ID"] = 1;
                    dataRow["BULK_OPERATION_ID"] = iBulkOperationId;
                    dataRow["PROCESS_STATUS"] = process_Status;
                    dataSet.Tables["INPUT_MAIN"].Rows.Add(dataRow);
                    cUtility.UpdateBulkOperation(dataSet);
                }
                #endregion
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.Stop);
                CTools cTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                cTools.ExitHandler(null, ref oUIProcessDetails);
                processResponse.ProcessDetails = oUIProcessDetails;
                oCAccessControl = null;
                oDiagnostics = null;
                oRiskManagement = null;
                oUIProcessDetails = null;
            }
            return processResponse;
        }
        #endregion
        #region Get Risk Details
        /// <summary>
        /// Gets the Risk Details for the selected Risk Id
        /// </summary>
        public DataResponse GetRiskDetails(DataRequest oGetRiskDetails)
        {
            // Single-request read. After login, it asks CRiskManagement for details and copies
            // only the DataList of that result onto the response.
            moBaton = new CBaton();
            bool blnExpireToken = false;
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oGetRiskDetailsResponse = new DataResponse();
            CRiskManagement oRiskManagement = new CRiskManagement(ref moBaton);
            List<string> lstParam = null;
            List<ProcessDetail> oUIProcessDetails = new List<ProcessDetail>();
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            try
            {
                oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.Start);
                oGetRiskDetailsResponse.Token = oGetRiskDetails.Token;
                if (oCAccessControl.ManageLogin(oGetRiskDetailsResponse.Token, out blnExpireToken, expirettl: true, Modules.All, SubModules.All) == ReturnCode.Failure)
                {
                    // Unlike Create and Update, this method sets no ProcessStatus before the early
                    // return.
                    if (blnExpireToken == true)
                    {
                        oGetRiskDetailsResponse.Token = string.Empty;
                    }
                    return oGetRiskDetailsResponse;
                }

                // A single process with id 1 covers the whole request.
                moBaton.Messages.ProcessId = 1;
                oGetRiskDetailsResponse.DataList = oRiskManagement.GetRiskDetails(oGetRiskDetails).DataList;
            }
            catch (Exception ex)
            {
                lstParam = new List<string>();
                lstParam.Add(ex.Message);
                // The exception text becomes the parameter of message 1 from the Modules.Account
                // bank, in the user's language. DataList is left unset by this call because the
                // exception came before or during its assignment.
                moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Account, 1, lstParam, UserInfo.Language), "", -1, -1);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.Stop);
                CTools cTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                cTools.ExitHandler(null, ref oUIProcessDetails);
                // Assigned after ExitHandler has filled the list, both on the normal path and on
                // the early-return path.
                oGetRiskDetailsResponse.ProcessDetails = oUIProcessDetails;
                oDiagnostics = null;
                oRiskManagement = null;
                oCAccessControl = null;
                oUIProcessDetails = null;
            }
            return oGetRiskDetailsResponse;
        }
        #endregion
        #region Get Risk Action Items Count
        /// <summary>
        /// Gets the Risk Action Items Count for the selected Risk Id
        /// </summary>
        public DataResponse GetRiskActionItemsCount(DataRequest oRequest)
        {
            // Same structure as GetRiskDetails, but the DataList comes from
            // CRiskManagement.GetRiskActionItemsCount.
            moBaton = new CBaton();
            bool blnExpireToken = false;
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oGetRiskDetailsResponse = new DataResponse();
            CRiskManagement oRiskManagement = new CRiskManagement(ref moBaton);
            List<string> lstParam = null;
            List<ProcessDetail> oUIProcessDetails = new List<ProcessDetail>();
            CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
            try
            {
                oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.Start);
                oGetRiskDetailsResponse.Token = oRequest.Token;
                if (oCAccessControl.ManageLogin(oGetRiskDetailsResponse.Token, out blnExpireToken, expirettl: true, Modules.All, SubModules.All) == ReturnCode.Failure)
                {
                    if (blnExpireToken == true)
                    {
                        oGetRiskDetailsResponse.Token = string.Empty;
                    }
                    return oGetRiskDetailsResponse;
                }

                // As in GetRiskDetails, one process with id 1 stands for the whole request.
                moBaton.Messages.ProcessId = 1;
                oGetRiskDetailsResponse.DataList = oRiskManagement.GetRiskActionItemsCount(oRequest).DataList;
            }
            catch (Exception ex)
            {
                lstParam = new List<string>();
                lstParam.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Account, 1, lstParam, UserInfo.Language), "", -1, -1);
            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.Stop);
                CTools cTools = new CTools(ref moBaton);
                new CUtility(ref moBaton).ManageScheduledProcess(false);
                cTools.ExitHandler(null, ref oUIProcessDetails);
                oGetRiskDetailsResponse.ProcessDetails = oUIProcessDetails;
                oDiagnostics = null;
                oRiskManagement = null;
                oCAccessControl = null;
                oUIProcessDetails = null;
            }
            return oGetRiskDetailsResponse;
        }
        #endregion
    }
}
