using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using Wrench_DataContract.JointMeasurementSheet;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Joint measurement sheets of orders: the quantities of the items of the bill of quantities
    /// measured on a day, saved as drafts, submitted and approved, and summed per order and item.
    /// </summary>
    public class CJointMeasurementSheet
    {
        private const string DRAFT = "DRAFT", SUBMITTED = "SUBMITTED", APPROVED = "APPROVED";

        private const string JMS_SQL = "SELECT J.JMS_ID, J.ORDER_ID, O.ORDER_NAME, O.PROJECT_ID, J.MEASURED_ON, J.REMARKS, J.STATUS, " +
            "(SELECT COUNT(*) FROM JMS_LINE L WHERE L.JMS_ID = J.JMS_ID) AS LINE_COUNT, J.CREATED_BY, J.CREATED_ON, J.UPDATED_ON, " +
            "J.SUBMITTED_BY, J.SUBMITTED_ON, J.APPROVED_BY, J.APPROVED_ON FROM JMS J JOIN ORDERS O ON O.ORDER_ID = J.ORDER_ID";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        public CJointMeasurementSheet(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Sheets
        /// <summary>
        /// Writes a new draft sheet with its lines and puts its id back into JMS_ID, or, when the
        /// item names a sheet (JMS_ID), changes that draft: values left empty stay as stored, and
        /// lines given replace its lines.
        /// </summary>
        public CEnumerator.ReturnCode ManageJMS(JMSItem oItem)
        {
            try
            {
                JMSDetails oDetails = oItem.jmsDetails;
                if (!Checked(oDetails)) return CEnumerator.ReturnCode.ERROR;
                Dictionary<string, object> dicParameters = new Dictionary<string, object> { { "@ID", oDetails.JMS_ID }, { "@ORDER_ID", oDetails.ORDER_ID },
                    { "@DAY", oDetails.MEASURED_ON }, { "@REMARKS", oDetails.REMARKS }, { "@USER", moBaton.Session.UserId },
                    { "@LINES", oDetails.jmsLines == null ? null : JsonSerializer.Serialize(oDetails.jmsLines) } };
                if (oDetails.JMS_ID == null)
                {
                    oDetails.JMS_ID = Convert.ToInt64(moData.GetValue("INSERT INTO JMS (ORDER_ID, MEASURED_ON, REMARKS, STATUS, CREATED_BY, CREATED_ON) " +
                        "VALUES (@ORDER_ID, @DAY, @REMARKS, 'DRAFT', @USER, datetime('now')) RETURNING JMS_ID", dicParameters));
                    dicParameters["@ID"] = oDetails.JMS_ID;
                }
                else
                {
                    moData.Execute("UPDATE JMS SET ORDER_ID = @ORDER_ID, MEASURED_ON = @DAY, REMARKS = @REMARKS, UPDATED_ON = datetime('now') WHERE JMS_ID = @ID", dicParameters);
                }
                moData.Execute("DELETE FROM JMS_LINE WHERE JMS_ID = @ID AND @LINES IS NOT NULL; INSERT INTO JMS_LINE (JMS_ID, BOQ_ITEM_ID, QUANTITY) " +
                    "SELECT @ID, value ->> 'BOQ_ITEM_ID', value ->> 'QUANTITY' FROM json_each(@LINES)", dicParameters);
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Runs the checks of ManageJMS on the item and stores nothing.</summary>
        public CEnumerator.ReturnCode ValidateManageJMS(JMSItem oItem)
        {
            try
            {
                return Checked(oItem.jmsDetails) ? CEnumerator.ReturnCode.SUCCESS : CEnumerator.ReturnCode.ERROR;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Hands a draft sheet in for approval.</summary>
        public CEnumerator.ReturnCode SubmitJMS(JMSItem oItem)
        {
            return Move(oItem, DRAFT, SUBMITTED);
        }

        /// <summary>Approves a submitted sheet; its quantities then count as approved.</summary>
        public CEnumerator.ReturnCode ApproveJMS(JMSItem oItem)
        {
            return Move(oItem, SUBMITTED, APPROVED);
        }

        /// <summary>Moves the sheet from sFrom to sTo and records who did it and when (columns sTo_BY, sTo_ON).</summary>
        private CEnumerator.ReturnCode Move(JMSItem oItem, string sFrom, string sTo)
        {
            try
            {
                if (Sheet(oItem.jmsDetails?.JMS_ID, sFrom, sTo) == null) return CEnumerator.ReturnCode.ERROR;
                moData.Execute("UPDATE JMS SET STATUS = @STATUS, " + sTo + "_BY = @USER, " + sTo + "_ON = datetime('now') WHERE JMS_ID = @ID",
                    new Dictionary<string, object> { { "@STATUS", sTo }, { "@USER", moBaton.Session.UserId }, { "@ID", oItem.jmsDetails.JMS_ID } });
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Reads
        /// <summary>The sheets with their number of lines, by the request's filters (ORDER_ID, STATUS, ...).</summary>
        public CEnumerator.ReturnCode GetJMSList(DataRequest oDataRequest, out DataResponse oDataResponse)
        {
            oDataResponse = moTools.Read(JMS_SQL, "JMS", oDataRequest);
            return Answer(oDataRequest, oDataResponse);
        }

        /// <summary>The sheets that the request's filters name (JMS_ID, ...) and their lines (table JMS_LINE).</summary>
        public CEnumerator.ReturnCode GetJMSDetails(DataRequest oDataRequest, out DataResponse oDataResponse)
        {
            oDataResponse = moTools.Read(JMS_SQL, "JMS", oDataRequest);
            if (oDataResponse.DataList?["JMS"].Count == 0)
            {
                moTools.Refuse("No measurement sheet matches the request.");
            }
            else if (oDataResponse.DataList != null)
            {
                string sIds = JsonSerializer.Serialize(oDataResponse.DataList["JMS"].Select(x => x.First(y => y.FieldName == "JMS_ID").Value));
                oDataResponse.DataList["JMS_LINE"] = moTools.DataSetToList(moData.GetDataSet("SELECT LINE_ID, JMS_ID, BOQ_ITEM_ID, QUANTITY FROM JMS_LINE " +
                    "WHERE JMS_ID IN (SELECT value FROM json_each(@IDS)) ORDER BY JMS_ID, LINE_ID", new Dictionary<string, object> { { "@IDS", sIds } }, "JMS_LINE"))["JMS_LINE"];
            }
            return Answer(oDataRequest, oDataResponse);
        }

        /// <summary>
        /// The quantities measured per order and item, by the request's filters (ORDER_ID, BOQ_ITEM_ID,
        /// ...): the number of sheets, the quantity on all of them and the approved quantity.
        /// </summary>
        public CEnumerator.ReturnCode GetJMSSummary(DataRequest oDataRequest, out DataResponse oDataResponse)
        {
            oDataResponse = moTools.Read("SELECT O.PROJECT_ID, J.ORDER_ID, L.BOQ_ITEM_ID, COUNT(DISTINCT J.JMS_ID) AS SHEET_COUNT, SUM(L.QUANTITY) AS MEASURED_QUANTITY, " +
                "TOTAL(CASE WHEN J.STATUS = 'APPROVED' THEN L.QUANTITY END) AS APPROVED_QUANTITY FROM JMS J JOIN ORDERS O ON O.ORDER_ID = J.ORDER_ID " +
                "JOIN JMS_LINE L ON L.JMS_ID = J.JMS_ID GROUP BY O.PROJECT_ID, J.ORDER_ID, L.BOQ_ITEM_ID ORDER BY J.ORDER_ID, L.BOQ_ITEM_ID", "JMS_SUMMARY", oDataRequest);
            return Answer(oDataRequest, oDataResponse);
        }

        /// <summary>Hands the caller's token on with the read, and tells whether the read succeeded.</summary>
        private CEnumerator.ReturnCode Answer(DataRequest oDataRequest, DataResponse oDataResponse)
        {
            oDataResponse.Token = oDataRequest.Token;
            return moBaton.Messages.ProcessStatus == (int)CEnumerator.ReturnCode.SUCCESS ? CEnumerator.ReturnCode.SUCCESS : CEnumerator.ReturnCode.ERROR;
        }
        #endregion

        #region Checks
        /// <summary>
        /// Checks a sheet before it is saved: with JMS_ID, it must name a draft, whose stored values
        /// fill what the item leaves empty. The order must exist, the day must be a date, and a new
        /// sheet, or lines given, need at least one line, each with its item and a quantity above 0.
        /// </summary>
        private bool Checked(JMSDetails oDetails)
        {
            if (oDetails?.JMS_ID != null)
            {
                DataRow oRow = Sheet(oDetails.JMS_ID, DRAFT, "changed");
                if (oRow == null) return false;
                oDetails.ORDER_ID ??= Convert.ToInt64(oRow["ORDER_ID"]);
                oDetails.MEASURED_ON ??= Convert.ToString(oRow["MEASURED_ON"]);
                oDetails.REMARKS ??= oRow["REMARKS"] as string;
            }
            string sProblem = null;
            if (oDetails == null) sProblem = "The sheet (jmsDetails) is required.";
            else if (oDetails.ORDER_ID == null) sProblem = "The order (ORDER_ID) is required.";
            else if (moData.GetValue("SELECT 1 FROM ORDERS WHERE ORDER_ID = @ID", new Dictionary<string, object> { { "@ID", oDetails.ORDER_ID } }) == null) sProblem = "Order " + oDetails.ORDER_ID + " does not exist.";
            else if (!CCertificateOfPayment.IsDay(oDetails.MEASURED_ON)) sProblem = "The day of measurement (MEASURED_ON) must be a date as yyyy-MM-dd.";
            else if ((oDetails.JMS_ID == null || oDetails.jmsLines != null) && !(oDetails.jmsLines?.Count > 0)) sProblem = "A sheet needs at least one line (jmsLines).";
            else if (oDetails.jmsLines?.Any(x => x == null || x.BOQ_ITEM_ID == null || !(x.QUANTITY > 0)) == true) sProblem = "Every line needs its item (BOQ_ITEM_ID) and a quantity (QUANTITY) above 0.";
            if (sProblem != null) moTools.Refuse(sProblem);
            return sProblem == null;
        }

        /// <summary>The sheet lId, or null after a refusal when it is unknown or not sStatus (the refused step named by sDone).</summary>
        private DataRow Sheet(long? lId, string sStatus, string sDone)
        {
            DataRow oRow = moData.GetDataSet("SELECT ORDER_ID, MEASURED_ON, REMARKS, STATUS FROM JMS WHERE JMS_ID = @ID",
                new Dictionary<string, object> { { "@ID", lId } }).Tables[0].Rows.Cast<DataRow>().FirstOrDefault();
            if (oRow == null) moTools.Refuse(lId == null ? "The sheet (JMS_ID) is required." : "Measurement sheet " + lId + " does not exist.");
            else if (!sStatus.Equals(oRow["STATUS"])) moTools.Refuse("Measurement sheet " + lId + " is " + oRow["STATUS"] + ", not " + sStatus + ": it cannot be " + sDone.ToLowerInvariant() + ".");
            else return oRow;
            return null;
        }
        #endregion
    }
}
