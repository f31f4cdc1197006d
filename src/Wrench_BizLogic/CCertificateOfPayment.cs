using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Wrench_DataContract.CertificateOfPayment;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Certificates of payment for orders: made and changed as drafts, then submitted, certified
    /// and approved, or rejected back to be corrected. Every operation is logged with the status it
    /// left and the user who did it.
    /// </summary>
    public class CCertificateOfPayment
    {
        private const string DRAFT = "DRAFT", SUBMITTED = "SUBMITTED", CERTIFIED = "CERTIFIED", APPROVED = "APPROVED", REJECTED = "REJECTED", REMOVED = "REMOVED";

        private const string COP_SQL = "SELECT C.COP_ID, C.ORDER_ID, O.ORDER_NAME, O.PROJECT_ID, C.PERIOD_FROM, C.PERIOD_TO, C.AMOUNT, C.REMARKS, C.STATUS, " +
            "C.CREATED_BY, C.CREATED_ON, C.UPDATED_ON FROM COP C JOIN ORDERS O ON O.ORDER_ID = C.ORDER_ID";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        public CCertificateOfPayment(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Drafts
        /// <summary>Writes a new draft certificate and puts its id back into COP_ID.</summary>
        public CEnumerator.ReturnCode CreateCOP(COPItem oItem)
        {
            try
            {
                COPDetails oDetails = oItem.copDetails;
                if (!Checked(oDetails, false)) return CEnumerator.ReturnCode.Error;
                oDetails.COP_ID = Convert.ToInt64(moData.GetValue("INSERT INTO COP (ORDER_ID, PERIOD_FROM, PERIOD_TO, AMOUNT, REMARKS, STATUS, CREATED_BY, CREATED_ON) " +
                    "VALUES (@ORDER_ID, @FROM, @TO, @AMOUNT, @REMARKS, @STATUS, @USER, datetime('now')) RETURNING COP_ID", Parameters(oDetails, DRAFT)));
                Log(oDetails, "CREATE");
                return CEnumerator.ReturnCode.Completed;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Changes a draft or rejected certificate; the values the item leaves empty stay as stored.</summary>
        public CEnumerator.ReturnCode UpdateCOP(COPItem oItem)
        {
            try
            {
                COPDetails oDetails = oItem.copDetails;
                if (!Checked(oDetails, true)) return CEnumerator.ReturnCode.Error;
                moData.Execute("UPDATE COP SET ORDER_ID = @ORDER_ID, PERIOD_FROM = @FROM, PERIOD_TO = @TO, AMOUNT = @AMOUNT, REMARKS = @REMARKS, " +
                    "UPDATED_ON = datetime('now') WHERE COP_ID = @ID", Parameters(oDetails, null));
                Log(oDetails, "UPDATE");
                return CEnumerator.ReturnCode.Completed;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Runs the checks of CreateCOP, or of UpdateCOP when the item names a certificate
        /// (COP_ID), and stores nothing.
        /// </summary>
        public CEnumerator.ReturnCode ValidateManageCOP(COPItem oItem)
        {
            try
            {
                return Checked(oItem.copDetails, oItem.copDetails?.COP_ID != null) ? CEnumerator.ReturnCode.Completed : CEnumerator.ReturnCode.Error;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Removes a draft or rejected certificate; it leaves the lists, and its log stays.</summary>
        public CEnumerator.ReturnCode RemoveCOP(COPItem oItem)
        {
            return Move(oItem, "REMOVE", REMOVED, DRAFT, REJECTED);
        }
        #endregion

        #region Approval
        /// <summary>Hands a draft or corrected rejected certificate in for certification.</summary>
        public CEnumerator.ReturnCode SubmitCOP(COPItem oItem)
        {
            return Move(oItem, "SUBMIT", SUBMITTED, DRAFT, REJECTED);
        }

        /// <summary>Certifies a submitted certificate.</summary>
        public CEnumerator.ReturnCode CertifyCOP(COPItem oItem)
        {
            return Move(oItem, "CERTIFY", CERTIFIED, SUBMITTED);
        }

        /// <summary>Approves a certified certificate for payment.</summary>
        public CEnumerator.ReturnCode ApproveCOP(COPItem oItem)
        {
            return Move(oItem, "APPROVE", APPROVED, CERTIFIED);
        }

        /// <summary>Rejects a submitted or certified certificate back to be corrected.</summary>
        public CEnumerator.ReturnCode RejectCOP(COPItem oItem)
        {
            return Move(oItem, "REJECT", REJECTED, SUBMITTED, CERTIFIED);
        }

        /// <summary>Moves the certificate from one of the states arrFrom to sStatus and logs the operation with the item's remarks.</summary>
        private CEnumerator.ReturnCode Move(COPItem oItem, string sOperation, string sStatus, params string[] arrFrom)
        {
            try
            {
                if (Certificate(oItem.copDetails, sOperation, arrFrom) == null) return CEnumerator.ReturnCode.Error;
                moData.Execute("UPDATE COP SET STATUS = @STATUS, UPDATED_ON = datetime('now') WHERE COP_ID = @ID",
                    new Dictionary<string, object> { { "@STATUS", sStatus }, { "@ID", oItem.copDetails.COP_ID } });
                Log(oItem.copDetails, sOperation);
                return CEnumerator.ReturnCode.Completed;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Reads
        /// <summary>The certificates that are not removed, by the request's filters (ORDER_ID, STATUS, ...).</summary>
        public CEnumerator.ReturnCode GetCOPList(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            oDataResponse.DataList = moTools.Read(COP_SQL + " WHERE C.STATUS <> 'REMOVED'", "COP", oDataRequest).DataList;
            return Answer();
        }

        /// <summary>The one certificate that the request's filters name (COP_ID).</summary>
        public CEnumerator.ReturnCode GetCOPDetails(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            oDataResponse.DataList = moTools.Read(COP_SQL, "COP", oDataRequest).DataList;
            int iRows = oDataResponse.DataList?["COP"].Count ?? 1;
            if (iRows != 1)
            {
                moTools.Refuse(iRows == 0 ? "No certificate matches the request." : "The request matches " + iRows + " certificates; name one by its COP_ID.");
            }
            return Answer();
        }

        /// <summary>The logged operations, with their user, by the request's filters (COP_ID), oldest first.</summary>
        public CEnumerator.ReturnCode GetCOPOperationLog(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            oDataResponse.DataList = moTools.Read("SELECT L.LOG_ID, L.COP_ID, L.OPERATION, L.STATUS, L.USER_ID, U.USER_NAME, L.REMARKS, L.LOGGED_ON " +
                "FROM COP_OPERATION_LOG L LEFT JOIN USERS U ON U.USER_ID = L.USER_ID ORDER BY L.LOG_ID", "COP_OPERATION_LOG", oDataRequest).DataList;
            if (oDataResponse.DataList?["COP_OPERATION_LOG"].Count == 0)
            {
                moTools.Refuse("No operation on a certificate matches the request.");
            }
            return Answer();
        }

        /// <summary>Tells whether the read succeeded.</summary>
        private CEnumerator.ReturnCode Answer()
        {
            return moBaton.Messages.ProcessStatus == (int)CEnumerator.ReturnCode.Completed ? CEnumerator.ReturnCode.Completed : CEnumerator.ReturnCode.Error;
        }
        #endregion

        #region Checks
        /// <summary>
        /// Checks a certificate before it is saved: with bStored, COP_ID must name a draft or
        /// rejected certificate, whose stored values fill what the item leaves empty. The order must
        /// exist, the period must run between two dates forwards, the amount may not be negative.
        /// </summary>
        private bool Checked(COPDetails oDetails, bool bStored)
        {
            if (bStored)
            {
                DataRow oRow = Certificate(oDetails, "UPDATE", DRAFT, REJECTED);
                if (oRow == null) return false;
                oDetails.ORDER_ID ??= Convert.ToInt64(oRow["ORDER_ID"]);
                oDetails.PERIOD_FROM ??= Convert.ToString(oRow["PERIOD_FROM"]);
                oDetails.PERIOD_TO ??= Convert.ToString(oRow["PERIOD_TO"]);
                oDetails.AMOUNT ??= Convert.ToDouble(oRow["AMOUNT"]);
                oDetails.REMARKS ??= oRow["REMARKS"] as string;
            }
            string sProblem = null;
            if (oDetails == null) sProblem = "The certificate (copDetails) is required.";
            else if (oDetails.ORDER_ID == null) sProblem = "The order (ORDER_ID) is required.";
            else if (moData.GetValue("SELECT 1 FROM ORDERS WHERE ORDER_ID = @ID", new Dictionary<string, object> { { "@ID", oDetails.ORDER_ID } }) == null) sProblem = "Order " + oDetails.ORDER_ID + " does not exist.";
            else if (!IsDay(oDetails.PERIOD_FROM) || !IsDay(oDetails.PERIOD_TO)) sProblem = "PERIOD_FROM and PERIOD_TO must be dates as yyyy-MM-dd.";
            else if (string.CompareOrdinal(oDetails.PERIOD_FROM, oDetails.PERIOD_TO) > 0) sProblem = "The period ends (PERIOD_TO) before it starts (PERIOD_FROM).";
            else if (!(oDetails.AMOUNT >= 0)) sProblem = "The amount (AMOUNT) is required and may not be negative.";
            if (sProblem != null) moTools.Refuse(sProblem);
            return sProblem == null;
        }

        /// <summary>Tells whether sDay is a date written as yyyy-MM-dd.</summary>
        internal static bool IsDay(string sDay)
        {
            return DateTime.TryParseExact(sDay, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtDay);
        }

        /// <summary>The certificate that the item names, or null after a refusal when it is unknown or in none of the states arrFrom.</summary>
        private DataRow Certificate(COPDetails oDetails, string sOperation, params string[] arrFrom)
        {
            DataRow oRow = moData.GetDataSet("SELECT ORDER_ID, PERIOD_FROM, PERIOD_TO, AMOUNT, REMARKS, STATUS FROM COP WHERE COP_ID = @ID",
                new Dictionary<string, object> { { "@ID", oDetails?.COP_ID } }).Tables[0].Rows.Cast<DataRow>().FirstOrDefault();
            if (oRow == null) moTools.Refuse(oDetails?.COP_ID == null ? "The certificate (COP_ID) is required." : "Certificate " + oDetails.COP_ID + " does not exist.");
            else if (!arrFrom.Contains(oRow["STATUS"])) moTools.Refuse("Certificate " + oDetails.COP_ID + " is " + oRow["STATUS"] + ": " + sOperation + " takes a certificate that is " + string.Join(" or ", arrFrom) + ".");
            else return oRow;
            return null;
        }

        /// <summary>The values of a certificate to write, with the status sStatus and the caller as its maker.</summary>
        private Dictionary<string, object> Parameters(COPDetails oDetails, string sStatus)
        {
            return new Dictionary<string, object> { { "@ID", oDetails.COP_ID }, { "@ORDER_ID", oDetails.ORDER_ID }, { "@FROM", oDetails.PERIOD_FROM }, { "@TO", oDetails.PERIOD_TO },
                { "@AMOUNT", oDetails.AMOUNT }, { "@REMARKS", oDetails.REMARKS }, { "@STATUS", sStatus }, { "@USER", moBaton.Session.UserId } };
        }

        /// <summary>Logs an operation on the certificate with the status it left, the caller and the item's remarks.</summary>
        private void Log(COPDetails oDetails, string sOperation)
        {
            moData.Execute("INSERT INTO COP_OPERATION_LOG (COP_ID, OPERATION, STATUS, USER_ID, REMARKS, LOGGED_ON) " +
                "SELECT COP_ID, @OPERATION, STATUS, @USER, @REMARKS, datetime('now') FROM COP WHERE COP_ID = @ID",
                new Dictionary<string, object> { { "@ID", oDetails.COP_ID }, { "@OPERATION", sOperation }, { "@USER", moBaton.Session.UserId }, { "@REMARKS", oDetails.REMARKS } });
        }
        #endregion
    }
}
