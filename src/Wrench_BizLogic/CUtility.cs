using System;
using System.Collections.Generic;
using System.Data;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Shared business services: the scheduled housekeeping every gateway call runs at its end,
    /// bulk-operation progress, and turning read rows into a response.
    /// </summary>
    public partial class CUtility
    {
        private CBaton moBaton;
        private static DateTime mdtLastScheduledRun = DateTime.MinValue;
        private static readonly object moScheduleLock = new object();

        public CUtility(ref CBaton oBaton)
        {
            moBaton = oBaton;
        }

        #region Scheduled process
        /// <summary>
        /// Ends expired sessions and removes one-time codes that expired unused. It runs at most
        /// once a minute unless forced.
        /// </summary>
        public void ManageScheduledProcess(bool bForce = false)
        {
            lock (moScheduleLock)
            {
                if (!bForce && DateTime.UtcNow - mdtLastScheduledRun < TimeSpan.FromMinutes(1)) return;
                mdtLastScheduledRun = DateTime.UtcNow;
            }
            try
            {
                CDataAccess oData = new CDataAccess();
                oData.Execute("UPDATE SESSIONS SET ENDED_ON = EXPIRES_ON WHERE ENDED_ON IS NULL AND EXPIRES_ON <= datetime('now')");
                oData.Execute("DELETE FROM OTP WHERE USED_ON IS NULL AND EXPIRES_ON <= datetime('now')");
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
            }
        }
        #endregion

        #region Bulk operation
        /// <summary>The empty input of UpdateBulkOperation.</summary>
        public DataSet GetSchemaBulkOperation()
        {
            DataSet dsSchema = new DataSet();
            DataTable dtMain = dsSchema.Tables.Add("INPUT_MAIN");
            foreach (string sColumn in new[] { "PROCESS_ID", "BULK_OPERATION_ID", "TOTAL_COUNT", "PROCESS_COUNT", "PROCESS_STATUS" })
            {
                dtMain.Columns.Add(sColumn, typeof(long));
            }
            return dsSchema;
        }

        /// <summary>
        /// Writes each INPUT_MAIN row into its bulk-operation record; a column left empty keeps
        /// the value stored before.
        /// </summary>
        public CEnumerator.ReturnCode UpdateBulkOperation(DataSet dsBulkOperation)
        {
            try
            {
                foreach (DataRow oRow in dsBulkOperation.Tables["INPUT_MAIN"].Rows)
                {
                    new CDataAccess().Execute(
                        "INSERT INTO BULK_OPERATION (BULK_OPERATION_ID, TOTAL_COUNT, PROCESS_COUNT, PROCESS_STATUS, UPDATED_ON) VALUES (@ID, @TOTAL, @COUNT, @STATUS, datetime('now')) " +
                        "ON CONFLICT (BULK_OPERATION_ID) DO UPDATE SET TOTAL_COUNT = COALESCE(@TOTAL, TOTAL_COUNT), PROCESS_COUNT = COALESCE(@COUNT, PROCESS_COUNT), " +
                        "PROCESS_STATUS = COALESCE(@STATUS, PROCESS_STATUS), UPDATED_ON = datetime('now')",
                        new Dictionary<string, object> { { "@ID", oRow["BULK_OPERATION_ID"] }, { "@TOTAL", oRow["TOTAL_COUNT"] }, { "@COUNT", oRow["PROCESS_COUNT"] }, { "@STATUS", oRow["PROCESS_STATUS"] } });
                }
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
                return CEnumerator.ReturnCode.Failure;
            }
        }
        #endregion

        /// <summary>Puts the tables of a DataSet into a response's DataList.</summary>
        public DataResponse ConvertDataSetToDataResponse(DataSet dsInput)
        {
            return new DataResponse() { DataList = new CTools(ref moBaton).DataSetToList(dsInput) };
        }
    }
}
