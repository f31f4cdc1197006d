using System;
using System.Collections.Generic;
using Wrench_BizLogic;
using Wrench_DataContract;
using Wrench_Shared;
using Wrench_Utilities;
using Wrench_MessageBank;
using Wrench_DataContract.Genealogy;
using Wrench_DataContract.Utilities;

namespace Wrench_Gateway
{
    /// <summary>
    /// Service entry class: each public method creates a fresh baton, authenticates the token, runs
    /// the business call per record and returns messages as process details.
    /// </summary>
    public class Genealogy
    {
        #region private vars

        /// <summary>
        /// Reassigned at the start of every public method, so a baton passed to the constructor is
        /// replaced by the first call; one instance should not serve overlapping calls.
        /// </summary>
        CBaton moBaton;

        #endregion
        #region constructors

        /// <summary>
        /// Initializes a new instance of the Genealogy Service.
        /// </summary>
        public Genealogy()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Genealogy Service with CBaton reference.
        /// </summary>
        /// <param name="roBaton">Baton</param>
        public Genealogy(ref CBaton roBaton)
        {
            moBaton = roBaton;
        }

        #endregion constructors

        #region public methods

        /// <summary>
        /// Create Genealogy .
        /// </summary>
        /// <param name="oGenealogyRequest">GENEALOGY_KEY.
        /// oGenealogyInfo object holds below fields
        ///     GENEALOGY_FORMAT,QUANTITY</param>
        /// <returns>ProcessResponse - on error returns Error info
        ///         Returns Newly Created Genealogy Keys.</returns>
        public ProcessResponse CreateGenealogy(GenealogyRequest oGenealogyRequest)
        {
            // Intilize Important Variables
            moBaton = new CBaton();
            CEnumerator.ReturnCode enRetCode = CEnumerator.ReturnCode.FAILED;

            //create accesscontrol object
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);

            //process response to be returned
            ProcessResponse oProcessResponse = new ProcessResponse();
            //create biz logic layer object
            CGenealogy oGenealogy = null;

            //create it to log error in log file
            List<string> lstData = null;
            List<ProcessDetail> Process_Details = new List<ProcessDetail>();
            string sToken = string.Empty;
            bool bOpen = false;

            int iCount = -1;
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.MANAGE);
                //Assign Client Token to local variable to send authentication
                oProcessResponse.Token = oGenealogyRequest.Token;
                //Checking Authentication Process
                if (oAccessControl.ManageLogin(
                    oProcessResponse.Token,
                    ref bOpen,
                    true,
                    CEnumerator.Modules.NONE,
                    CEnumerator.SubModules.NONE,
                    false) == CEnumerator.ReturnCode.FAILED)
                {
                    //Clear the token if it is a new connection
                    if (bOpen) oProcessResponse.Token = string.Empty;
                    return oProcessResponse;
                }

                //Initialize BizLogic Object
                oGenealogy = new CGenealogy(ref moBaton);
                // Records are processed one after another; an exception in one stops the rest,
                // while a failed return code only marks that record and the loop continues.
                for (iCount = 0; iCount < oGenealogyRequest.genealogy.Count; iCount++)
                {
                    // PROCESS_ID is read with .Value, so a record without a process id throws
                    // here; the catch below records one unhandled error and the remaining records
                    // in the request are not processed.
                    moBaton.Messages.ProcessId = oGenealogyRequest.genealogy[iCount].PROCESS_ID.Value;
                    enRetCode = oGenealogy.CreateGenealogy(oGenealogyRequest.genealogy[iCount], true);
                    // The status is written for the current process id so messages raised by this
                    // record are grouped under it in the details returned by the exit handler.
                    moBaton.Messages.ProcessStatus = (int)enRetCode;

                    //handler has to be placed to accomodate the partial errors
                    //if the process is a success the results will be appended to the 
                    //process response, error will be appended automatically since
                    //the same messages object is used for the process.
                    if (enRetCode == CEnumerator.ReturnCode.SUCCESS)
                    {
                        // Only successful records are echoed back as object info; failed ones
                        // appear only through the messages collected on the shared baton.
                        (oProcessResponse.ObjectInfo ??= new List<ObjectInfo>()).Add(new ObjectInfo()
                        {
                            ObjectId = Convert.ToInt32(oGenealogyRequest.genealogy[iCount].GENO_KEY),
                            ProcessId = Convert.ToInt32(oGenealogyRequest.genealogy[iCount].PROCESS_ID)
                        });
                    }
                }

            }
            catch (Exception e)
            {
                lstData = new List<string>();
                lstData.Add(e.Message);
                // The exception text is stored as an unhandled-error message on the baton so it
                // reaches the client through the process details instead of escaping the service.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WRQUBIC, CEnumerator.UtilityErrors.UNHANDLED, lstData, CEnumerator.MSG_TYPE_ERROR));
            }
            finally
            {
                // Every exit path, including the early return after a failed login, passes through
                // this block, so diagnostics are closed and process details are gathered even when
                // authentication fails.
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                CTools oTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                // Scheduled process handling is run before the exit handler so that its messages,
                // if any, are included in the process details collected next.
                oCUtility.ManageScheduledProcess(false);
                // The exit handler turns the messages gathered on the baton during this call into
                // the process details list handed back to the client.
                oTools.ExitHandler(null, ref Process_Details);
              
                //populating process details object with message table data
                oProcessResponse.ProcessDetails = Process_Details;
                //removing objects from memory
                oCDiagnostics = null;
                oGenealogyRequest = null;
                oAccessControl = null;
                Process_Details = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// Update Genealogy .       
        /// </summary>
        /// <param name="oGenealogyRequest">
        /// oGenealogyInfo object holds below fields
        /// GENOLOGY_KEY,GENEALOGY_FORMAT
        /// </param>
        /// <returns>ProcessResponse - on error returns Error info.</returns>
        public ProcessResponse UpdateGenealogy(GenealogyRequest oGenealogyRequest)
        {
            // Intilize Important Variables
            moBaton = new CBaton();
            CEnumerator.ReturnCode enRetCode = CEnumerator.ReturnCode.FAILED;

            //create accesscontrol object
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);

            //process response to be returned
            ProcessResponse oProcessResponse = new ProcessResponse();

            //create biz logic layer object
            CGenealogy oGenealogy = null;

            //create it to log error in log file
            List<string> lstData = null;
            List<ProcessDetail> Process_Details = new List<ProcessDetail>();
            string sToken = string.Empty;
            bool bOpen = false;

            int iCount = -1;
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.MANAGE);
                //Assign Client Token to local variable to send authentication
                oProcessResponse.Token = oGenealogyRequest.Token;
                //Checking Authentication Process
                if (oAccessControl.ManageLogin(
                    oProcessResponse.Token,
                    ref bOpen,
                    true,
                    CEnumerator.Modules.NONE,
                    CEnumerator.SubModules.NONE,
                    false) == CEnumerator.ReturnCode.FAILED)
                {
                    //Clear the token if it is a new connection
                    if (bOpen) oProcessResponse.Token = string.Empty;
                    return oProcessResponse;
                }

                //Initialize BizLogic Object
                oGenealogy = new CGenealogy(ref moBaton);
                for (iCount = 0; iCount < oGenealogyRequest.genealogy.Count; iCount++)
                {
                    // A missing PROCESS_ID throws here and stops the remaining updates through the
                    // catch block.
                    moBaton.Messages.ProcessId = oGenealogyRequest.genealogy[iCount].PROCESS_ID.Value;
                    enRetCode = oGenealogy.UpdateGenealogy(oGenealogyRequest.genealogy[iCount]);
                    // Unlike create, update returns no object info; the outcome of each record is
                    // known only from the messages tagged with its process id.
                    moBaton.Messages.ProcessStatus = (int)enRetCode;
                }
            }
            catch (Exception e)
            {
                lstData = new List<string>();
                lstData.Add(e.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WRQUBIC, CEnumerator.UtilityErrors.UNHANDLED, lstData, CEnumerator.MSG_TYPE_ERROR));
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                CTools oTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref Process_Details);
               
                //populating process details object with message table data
                oProcessResponse.ProcessDetails = Process_Details;
                //removing objects from memory
                oCDiagnostics = null;
                oGenealogyRequest = null;
                oAccessControl = null;
                Process_Details = null;
            }
            return oProcessResponse;
        }

       /// <summary>
       /// Remove the genealogy
       /// </summary>
       /// <param name="oGenealogyRequest"></param>
       /// <returns></returns>
        public ProcessResponse RemoveGenealogy(GenealogyRequest oGenealogyRequest)
        {
            // Intilize Important Variables
            moBaton = new CBaton();
            CEnumerator.ReturnCode enRetCode = CEnumerator.ReturnCode.FAILED;

            //create accesscontrol object
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            //process response to be returned
            ProcessResponse oProcessResponse = new ProcessResponse();
            //create biz logic layer object
            CGenealogy oGenealogy = null;

            List<string> lstData = null;
            List<ProcessDetail> Process_Details = new List<ProcessDetail>();
            string sToken = string.Empty;
            bool bOpen = false;

            int iCount = -1;
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.MANAGE);
                oProcessResponse.Token = oGenealogyRequest.Token;
                if (oAccessControl.ManageLogin(
                    oProcessResponse.Token,
                    ref bOpen,
                    true,
                    CEnumerator.Modules.NONE,
                    CEnumerator.SubModules.NONE,
                    false) == CEnumerator.ReturnCode.FAILED)
                {
                    //Clear the token if it is a new connection
                    if (bOpen) oProcessResponse.Token = string.Empty;
                    return oProcessResponse;
                }

                oGenealogy = new CGenealogy(ref moBaton);
                for (iCount = 0; iCount < oGenealogyRequest.genealogy.Count; iCount++)
                {
                    // A missing PROCESS_ID throws here and stops the remaining removals through
                    // the catch block.
                    moBaton.Messages.ProcessId = oGenealogyRequest.genealogy[iCount].PROCESS_ID.Value;
                    enRetCode = oGenealogy.RemoveGenealogy(oGenealogyRequest.genealogy[iCount]);
                    // Removal reports per-record results only through messages tagged with the
                    // current process id.
                    moBaton.Messages.ProcessStatus = (int)enRetCode;
                }
            }
            catch (Exception e)
            {
                lstData = new List<string>();
                lstData.Add(e.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WRQUBIC, CEnumerator.UtilityErrors.UNHANDLED, lstData, CEnumerator.MSG_TYPE_ERROR));
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);
                CTools oTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref Process_Details);
              
                //populating process details object with message table data
                oProcessResponse.ProcessDetails = Process_Details;
                //removing objects from memory
                oCDiagnostics = null;
                oGenealogyRequest = null;
                oAccessControl = null;
                Process_Details = null;
            }
            return oProcessResponse;
        }


        /// <summary>
        /// This Method will Execute the Bizlogic of copy Genealogy.
        /// </summary>
        /// <param name="oGenealogyCopyRequest">Genealogy copy request.</param>
        /// <returns>ProcessResponse - on error returns Error info.</returns>
        public ProcessResponse CopyGenealogy(GenealogyCopyRequest oGenealogyCopyRequest)
        {
            // Intilize Important Variables
            moBaton = new CBaton();
            CEnumerator.ReturnCode enRetCode = CEnumerator.ReturnCode.FAILED;

            //create accesscontrol object
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);

            //process response to be returned
            ProcessResponse oProcessResponse = new ProcessResponse();

            //create biz logic layer object
            CGenealogy oGenealogy = null;

            //create it to log error in log file
            List<string> lstData = null;
            List<ProcessDetail> Process_Details = new List<ProcessDetail>();
            string sToken = string.Empty;
            bool bOpen = false;

            int iCount = -1;
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.MANAGE);
                //Assign Client Token to local variable to send authentication
                oProcessResponse.Token = oGenealogyCopyRequest.Token;
                //Checking Authentication Process
                if (oAccessControl.ManageLogin(
                    oProcessResponse.Token,
                    ref bOpen,
                    true,
                    CEnumerator.Modules.NONE,
                    CEnumerator.SubModules.NONE,
                    false) == CEnumerator.ReturnCode.FAILED)
                {
                    //Clear the token if it is a new connection
                    if (bOpen) oProcessResponse.Token = string.Empty;
                    return oProcessResponse;
                }

                //Initialize BizLogic Object
                oGenealogy = new CGenealogy(ref moBaton);
                for (iCount = 0; iCount < oGenealogyCopyRequest.genealogyCopy.Count; iCount++)
                {
                    // A missing PROCESS_ID throws here and stops the remaining copies through the
                    // catch block.
                    moBaton.Messages.ProcessId = oGenealogyCopyRequest.genealogyCopy[iCount].PROCESS_ID.Value;
                    enRetCode = oGenealogy.CopyGenealogy(oGenealogyCopyRequest.genealogyCopy[iCount]);
                    moBaton.Messages.ProcessStatus = (int)enRetCode;
                }
            }
            catch (Exception e)
            {
                lstData = new List<string>();
                lstData.Add(e.Message);
                // Unhandled errors here are raised under a different module than create, update
                // and remove use, which changes the message text the client sees.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WRSHPMT, CEnumerator.UtilityErrors.UNHANDLED, lstData, CEnumerator.MSG_TYPE_ERROR));
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                CTools oTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref Process_Details);
              
                //populating process details object with message table data
                oProcessResponse.ProcessDetails = Process_Details;
                //removing objects from memory
                oCDiagnostics = null;
                oGenealogyCopyRequest = null;
                oAccessControl = null;
                Process_Details = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// Create Bulk Genealogy.
        /// </summary>
        /// <param name="oGenealogyRequest">GENEALOGY_KEY.
        /// oGenealogyInfo object holds below fields
        ///     GENEALOGY_FORMAT,QUANTITY</param>
        /// <returns>ProcessResponse - on error returns Error info
        ///         Returns Newly Created Genealogy Keys.</returns>
        public ProcessResponse BulkImportGenealogy(Wrench_DataContract.Genealogy.GenealogyRequest oGenealogyRequest)
        {
            // Intilize Important Variables
            moBaton = new CBaton();

            //create accesscontrol object
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);

            //process response to be returned
            ProcessResponse oProcessResponse = new ProcessResponse();

            //create it to log error in log file
            List<string> lstData = null;
            List<ProcessDetail> Process_Details = new List<ProcessDetail>();
            string sToken = string.Empty;
            bool bOpen = false;

            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.MANAGE);

                //Assign Client Token to local variable to send authentication
                oProcessResponse.Token = oGenealogyRequest.Token;
                //Checking Authentication Process
                if (oAccessControl.ManageLogin(
                    oProcessResponse.Token,
                    ref bOpen,
                    true,
                    CEnumerator.Modules.NONE,
                    CEnumerator.SubModules.NONE,
                    false) == CEnumerator.ReturnCode.FAILED)
                {
                    //Clear the token if it is a new connection
                    if (bOpen) oProcessResponse.Token = string.Empty;
                    return oProcessResponse;
                }

                // The business layer builds the whole response here, replacing the one created
                // above, so the token is copied onto it again on the next line; without that the
                // caller would lose its session token on a successful import.
                oProcessResponse = new CGenealogy(ref moBaton).BulkImportGenealogy(oGenealogyRequest);
                // Restores the caller's token on the response returned by the business layer.
                oProcessResponse.Token = oGenealogyRequest.Token;

            }
            catch (Exception e)
            {
                lstData = new List<string>();
                lstData.Add(e.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WRSHPMT, CEnumerator.UtilityErrors.UNHANDLED, lstData, CEnumerator.MSG_TYPE_ERROR));
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                CTools oTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref Process_Details);
              
                //populating process details object with message table data
                oProcessResponse.ProcessDetails = Process_Details;
                //removing objects from memory
                oCDiagnostics = null;
                oGenealogyRequest = null;
                oAccessControl = null;
                Process_Details = null;
            }
            return oProcessResponse;
        }


       /// <summary>
       /// It is used to get the genealogy details
       /// </summary>
       /// <param name="oDataRequest"></param>
       /// <returns></returns>
        public DataResponse GetGenealogyDetails(DataRequest oDataRequest)
        {
            moBaton = new CBaton();

            //create accesscontrol object
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);

            DataResponse oDataResponse = new DataResponse();

            //create it to log error in log file
            List<string> lstData = null;
            List<ProcessDetail> Process_Details = new List<ProcessDetail>();
            string sToken = string.Empty;
            bool bOpen = false;
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.MANAGE);

                //Assign Client Token to local variable to send authentication
                oDataResponse.Token = oDataRequest.Token;

                //Checking Authentication Process
                if (oAccessControl.ManageLogin(
                    oDataResponse.Token,
                    ref bOpen,
                    true,
                    CEnumerator.Modules.NONE,
                    CEnumerator.SubModules.NONE,
                    false) == CEnumerator.ReturnCode.FAILED)
                {
                    //Clear the token if it is a new connection
                    if (bOpen) oDataResponse.Token = string.Empty;
                    return oDataResponse;
                }

                
                CGenealogy oGenealogy = new CGenealogy(ref moBaton);
                // Queries handle a single request, so a fixed process id of 1 is used and the
                // status starts as failed until the business layer changes it.
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILED;
                // On a non-success result the business layer's response is returned directly; the
                // finally block still runs first and attaches the process details to that returned
                // object, because the return value is the reference assigned by the out parameter.
                if (oGenealogy.GetGenealogyDetails(oDataRequest, out oDataResponse) != CEnumerator.ReturnCode.SUCCESS)
                {
                    return oDataResponse;
                }
            }
            catch (Exception e)
            {
                lstData = new List<string>();
                lstData.Add(e.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WRSHPMT, CEnumerator.UtilityErrors.UNHANDLED, lstData, CEnumerator.MSG_TYPE_ERROR));
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                CTools oTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref Process_Details);

                //populating process details object with message table data
                oDataResponse.ProcessDetails = Process_Details;

                //removing objects from memory
                oCDiagnostics = null;
                oAccessControl = null;
                Process_Details = null;
            }
            return oDataResponse;
        }

        /// <summary>
        /// This method is to get the genealogy details based on facility
        /// </summary>
        /// <param name="oDataRequest"></param>
        /// <returns>Genealogy List</returns>
        public DataResponse GetGenealogyList(DataRequest oDataRequest)
        {
            moBaton = new CBaton();

            //create accesscontrol object
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);
            DataResponse oDataResponse = new DataResponse();

            //create it to log error in log file
            List<string> lstData = null;
            List<ProcessDetail> Process_Details = new List<ProcessDetail>();
            string sToken = string.Empty;
            bool bOpen = false;
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.MANAGE);

                //Assign Client Token to local variable to send authentication
                oDataResponse.Token = oDataRequest.Token;

                //Checking Authentication Process
                if (oAccessControl.ManageLogin(
                    oDataResponse.Token,
                    ref bOpen,
                    true,
                    CEnumerator.Modules.NONE,
                    CEnumerator.SubModules.NONE,
                    false) == CEnumerator.ReturnCode.FAILED)
                {
                    //Clear the token if it is a new connection
                    if (bOpen) oDataResponse.Token = string.Empty;
                    return oDataResponse;
                }
                CGenealogy oGenealogy = new CGenealogy(ref moBaton);
                // A fixed process id of 1 with a failed status as the default; the business layer
                // is expected to set success.
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILED;
                // As with the details query, the out parameter replaces the response built above,
                // so the token set earlier is only kept if the business layer copies it; the
                // finally block still attaches process details before the value is returned.
                if (oGenealogy.GetGenealogyList(oDataRequest, out oDataResponse) != CEnumerator.ReturnCode.SUCCESS)
                {
                    return oDataResponse;
                }
             }
            catch (Exception e)
            {
                lstData = new List<string>();
                lstData.Add(e.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WRSHPMT, CEnumerator.UtilityErrors.UNHANDLED, lstData, CEnumerator.MSG_TYPE_ERROR));
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                CTools oTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref Process_Details);
                //populating process details object with message table data
                oDataResponse.ProcessDetails = Process_Details;

                //removing objects from memory
                oCDiagnostics = null;
                oAccessControl = null;
                Process_Details = null;
            }
            return oDataResponse;
            
        }

        /// <summary>
        /// Copy / Extend the Genealogy Settings.
        /// </summary>
        /// <param name="oGenoSettingRequest"></param>
        /// <returns></returns>
        public ProcessResponse InheritOrExtendGenealogySettings(GenealogyInheritOrExtendSettingsRequest oGenoSettingRequest)
        {
            // Intilize Important Variables
            moBaton = new CBaton();
            CEnumerator.ReturnCode enRetCode = CEnumerator.ReturnCode.FAILED;

            ProcessResponse oProcessResponse = new ProcessResponse();
            //create accesscontrol object
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);

            //create biz logic layer object
            CGenealogy oGenealogy = null;

            //create it to log error in log file
            List<string> lstData = null;
            List<ProcessDetail> Process_Details = new List<ProcessDetail>();
            string sToken = string.Empty;
            bool bOpen = false;

            int iCount = -1;
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.MANAGE);

                //Assign Client Token to local variable to send authentication
                oProcessResponse.Token = oGenoSettingRequest.Token;
                //Checking Authentication Process
                if (oAccessControl.ManageLogin(
                    oGenoSettingRequest.Token,
                    ref bOpen,
                    true,
                    CEnumerator.Modules.NONE,
                    CEnumerator.SubModules.NONE,
                    false) == CEnumerator.ReturnCode.FAILED)
                {
                    //Clear the token if it is a new connection
                    if (bOpen) oProcessResponse.Token = string.Empty;
                    return oProcessResponse;
                }

                oGenealogy = new CGenealogy(ref moBaton);
                for (iCount = 0; iCount < oGenoSettingRequest.oGenealogyInheritOrExtendSettings.Count; iCount++)
                {
                    // A missing PROCESS_ID throws here and ends processing of the remaining
                    // settings.
                    moBaton.Messages.ProcessId = oGenoSettingRequest.oGenealogyInheritOrExtendSettings[iCount].PROCESS_ID.Value;
                    enRetCode = oGenealogy.InheritOrExtendGenealogySettings(oGenoSettingRequest.oGenealogyInheritOrExtendSettings[iCount]);
                    moBaton.Messages.ProcessStatus = (int)enRetCode;
                }
            }
            catch (Exception e)
            {
                lstData = new List<string>();
                lstData.Add(e.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WRQUBIC, CEnumerator.UtilityErrors.UNHANDLED, lstData, CEnumerator.MSG_TYPE_ERROR));
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                CTools oTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref Process_Details);
             
                //populating process details object with message table data
                oProcessResponse.ProcessDetails = Process_Details;
                //removing objects from memory
                oCDiagnostics = null;
                oGenoSettingRequest = null;
                oAccessControl = null;
                Process_Details = null;
            }
            return oProcessResponse;
        }

        /// <summary>
        /// This method saves the genealogy settings.
        /// </summary>
        /// <param name="oGenoSettingRequest"></param>
        /// <returns></returns>
        public ProcessResponse SaveGenealogySettings(GenealogySettingsRequest oGenoSettingRequest)
        {
            // Intilize Important Variables
            moBaton = new CBaton();
            CEnumerator.ReturnCode enRetCode = CEnumerator.ReturnCode.FAILED;

            //process response to be returned
            ProcessResponse oProcessResponse = new ProcessResponse();

            //create accesscontrol object
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);

            //create biz logic layer object
            CGenealogy oGenealogy = null;

            //create it to log error in log file
            List<string> lstData = null;
            List<ProcessDetail> Process_Details = new List<ProcessDetail>();
            string sToken = string.Empty;
            bool bOpen = false;

            int iCount = -1;
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.MANAGE);

                //Assign Client Token to local variable to send authentication
                oProcessResponse.Token = oGenoSettingRequest.Token;
                //Checking Authentication Process
                if (oAccessControl.ManageLogin(
                    oGenoSettingRequest.Token,
                    ref bOpen,
                    true,
                    CEnumerator.Modules.NONE,
                    CEnumerator.SubModules.NONE,
                    false) == CEnumerator.ReturnCode.FAILED)
                {
                    //Clear the token if it is a new connection
                    if (bOpen) oProcessResponse.Token = string.Empty;
                    return oProcessResponse;
                }

                oGenealogy = new CGenealogy(ref moBaton);
                for (iCount = 0; iCount < oGenoSettingRequest.oGenoSettings.Count; iCount++)
                {
                    // A missing PROCESS_ID throws here and ends processing of the remaining
                    // settings.
                    moBaton.Messages.ProcessId = oGenoSettingRequest.oGenoSettings[iCount].PROCESS_ID.Value;
                    enRetCode = oGenealogy.SaveGenealogySettings(oGenoSettingRequest.oGenoSettings[iCount]);
                    // Each settings record reports its outcome through the messages tagged with
                    // its process id.
                    moBaton.Messages.ProcessStatus = (int)enRetCode;
                }
            }
            catch (Exception e)
            {
                lstData = new List<string>();
                lstData.Add(e.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WRQUBIC, CEnumerator.UtilityErrors.UNHANDLED, lstData, CEnumerator.MSG_TYPE_ERROR));
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                CTools oTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref Process_Details);
              
                //Populating process details object with message table data.
                oProcessResponse.ProcessDetails = Process_Details;
                //Removing objects from memory.
                oCDiagnostics = null;
                oGenoSettingRequest = null;
                oAccessControl = null;
                Process_Details = null;
            }
            return oProcessResponse;
        }
     
        /// <summary>
        /// This method is used to get the genealogy settings details based on Facility
        /// </summary>
        /// <param name="oDataRequest"></param>
        /// <returns></returns>
        public DataResponse GetGenealogySettings(DataRequest oDataRequest)
        {
            moBaton = new CBaton();

            //create accesscontrol object
            CAccessControl oAccessControl = new CAccessControl(ref moBaton);

            CDiagnostics oCDiagnostics = new CDiagnostics(ref moBaton);

            DataResponse oDataResponse = new DataResponse();

            //create it to log error in log file
            List<string> lstData = null;
            List<ProcessDetail> Process_Details = new List<ProcessDetail>();
            string sToken = string.Empty;
            bool bOpen = false;
            try
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.MANAGE);

                //Assign Client Token to local variable to send authentication.
                oDataResponse.Token = oDataRequest.Token;

                //Checking Authentication Process
                if (oAccessControl.ManageLogin(
                    oDataResponse.Token,
                    ref bOpen,
                    true,
                    CEnumerator.Modules.NONE,
                    CEnumerator.SubModules.NONE,
                    false) == CEnumerator.ReturnCode.FAILED)
                {
                    //Clear the token if it is a new connection
                    if (bOpen) oDataResponse.Token = string.Empty;
                    return oDataResponse;
                }

                CGenealogy oGenealogy = new CGenealogy(ref moBaton);
                // A fixed process id of 1 with a failed status as the default until the settings
                // query succeeds.
                moBaton.Messages.ProcessId = 1;
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FAILED;
                // The out parameter replaces the response created above; on failure that object is
                // returned as is, and the finally block adds the process details to it before the
                // caller receives it.
                if (oGenealogy.GetGenealogySettings(oDataRequest, out oDataResponse) != CEnumerator.ReturnCode.SUCCESS)
                {
                    return oDataResponse;
                }
            }
            catch (Exception e)
            {
                lstData = new List<string>();
                lstData.Add(e.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WRSHPMT, CEnumerator.UtilityErrors.UNHANDLED, lstData, CEnumerator.MSG_TYPE_ERROR));
            }
            finally
            {
                oCDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.EXIT);

                CTools oTools = new CTools(ref moBaton);
                CUtility oCUtility = new CUtility(ref moBaton);
                oCUtility.ManageScheduledProcess(false);
                oTools.ExitHandler(null, ref Process_Details);
              
                //populating process details object with message table data
                oDataResponse.ProcessDetails = Process_Details;

                //removing objects from memory
                oCDiagnostics = null;
                oAccessControl = null;
                Process_Details = null;
            }
            return oDataResponse;

        }

        #endregion public methods
    }
}
