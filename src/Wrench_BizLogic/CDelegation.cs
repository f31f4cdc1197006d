using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Wrench_DataContract.Delegation;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Delegations of articles, packages and personnel from one user to another for a period: made
    /// and changed while ACTIVE, cancelled, or completed once their period has ended. Every change
    /// is kept in the delegation's history.
    /// </summary>
    public class CDelegation
    {
        private const string ACTIVE = "ACTIVE", CANCELLED = "CANCELLED", COMPLETED = "COMPLETED";

        private const string DELEGATION_SQL = "SELECT D.DELEGATION_ID, D.DELEGATION_TYPE, D.OBJECT_ID, I.ITEM_NAME, D.DELEGATED_BY, B.USER_NAME AS DELEGATED_BY_NAME, " +
            "D.DELEGATED_TO, T.USER_NAME AS DELEGATED_TO_NAME, D.FROM_DATE, D.TO_DATE, D.REMARKS, D.STATUS, D.CREATED_ON, D.UPDATED_ON FROM DELEGATION D " +
            "LEFT JOIN DELEGATION_ITEMS I ON I.ITEM_TYPE = D.DELEGATION_TYPE AND I.ITEM_ID = D.OBJECT_ID " +
            "LEFT JOIN USERS B ON B.USER_ID = D.DELEGATED_BY LEFT JOIN USERS T ON T.USER_ID = D.DELEGATED_TO";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        public CDelegation(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Changes
        /// <summary>
        /// Writes a new active delegation and puts its id back into DELEGATION_ID, or changes the
        /// active delegation that DELEGATION_ID names (the values the item leaves empty stay).
        /// </summary>
        public CEnumerator.ReturnCode ManageDelegation(DelegationItem oItem)
        {
            try
            {
                DelegationDetails oDetails = oItem.delegationDetails;
                bool bStored = oDetails?.DELEGATION_ID != null;
                if (!Checked(oDetails, bStored)) return CEnumerator.ReturnCode.FAILED;
                Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@ID", oDetails.DELEGATION_ID }, { "@TYPE", oDetails.DELEGATION_TYPE },
                    { "@OBJECT", oDetails.OBJECT_ID }, { "@BY", oDetails.DELEGATED_BY }, { "@TO", oDetails.DELEGATED_TO }, { "@FROM_DATE", oDetails.FROM_DATE },
                    { "@TO_DATE", oDetails.TO_DATE }, { "@REMARKS", oDetails.REMARKS } };
                if (bStored)
                {
                    moData.Execute("UPDATE DELEGATION SET DELEGATION_TYPE = @TYPE, OBJECT_ID = @OBJECT, DELEGATED_BY = @BY, DELEGATED_TO = @TO, FROM_DATE = @FROM_DATE, " +
                        "TO_DATE = @TO_DATE, REMARKS = @REMARKS, UPDATED_ON = datetime('now') WHERE DELEGATION_ID = @ID", dicValues);
                }
                else
                {
                    oDetails.DELEGATION_ID = Convert.ToInt32(moData.GetValue("INSERT INTO DELEGATION (DELEGATION_TYPE, OBJECT_ID, DELEGATED_BY, DELEGATED_TO, FROM_DATE, TO_DATE, " +
                        "REMARKS, STATUS, CREATED_ON) VALUES (@TYPE, @OBJECT, @BY, @TO, @FROM_DATE, @TO_DATE, @REMARKS, 'ACTIVE', datetime('now')) RETURNING DELEGATION_ID", dicValues));
                }
                Log(bStored ? "UPDATE" : "CREATE", "DELEGATION_ID = @ID", oDetails.DELEGATION_ID);
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Cancels the active delegation that DELEGATION_ID names; the item goes back to the delegator.</summary>
        public CEnumerator.ReturnCode CancelDelegation(DelegationItem oItem)
        {
            try
            {
                if (Delegation(oItem.delegationDetails?.DELEGATION_ID, "CANCEL") == null) return CEnumerator.ReturnCode.FAILED;
                moData.Execute("UPDATE DELEGATION SET STATUS = @STATUS, UPDATED_ON = datetime('now') WHERE DELEGATION_ID = @ID",
                    new Dictionary<string, object> { { "@STATUS", CANCELLED }, { "@ID", oItem.delegationDetails.DELEGATION_ID } });
                Log("CANCEL", "DELEGATION_ID = @ID", oItem.delegationDetails.DELEGATION_ID);
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Completes every active delegation whose period ended before today, and tells how many.</summary>
        public CEnumerator.ReturnCode CompleteDelegation()
        {
            try
            {
                const string ENDED = "STATUS = 'ACTIVE' AND TO_DATE < @ID";
                string sToday = DateTime.Today.ToString("yyyy-MM-dd");
                Log("COMPLETE", ENDED, sToday, COMPLETED);
                int iCompleted = moData.Execute("UPDATE DELEGATION SET STATUS = 'COMPLETED', UPDATED_ON = datetime('now') WHERE " + ENDED,
                    new Dictionary<string, object> { { "@ID", sToday } });
                moBaton.Messages.Add(iCompleted + " delegation(s) completed.");
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Reads
        /// <summary>What can be delegated (ITEM_TYPE ARTICLE, PACKAGE) and to whom (PERSONNEL: the active users), by the request's filters.</summary>
        public CEnumerator.ReturnCode GetDelegationItemList(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            return Fill(moTools.Read("SELECT ITEM_TYPE, ITEM_ID, ITEM_NAME FROM DELEGATION_ITEMS", "DELEGATION_ITEMS", oDataRequest), ref oDataResponse, null);
        }

        /// <summary>The delegations by the request's filters (DELEGATED_BY, DELEGATED_TO, STATUS, ...).</summary>
        public CEnumerator.ReturnCode GetDelegationList(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            return Fill(moTools.Read(DELEGATION_SQL, "DELEGATION", oDataRequest), ref oDataResponse, null);
        }

        /// <summary>The one delegation that the request's filters name (DELEGATION_ID).</summary>
        public CEnumerator.ReturnCode GetDelegationDetails(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            return Fill(moTools.Read(DELEGATION_SQL, "DELEGATION", oDataRequest), ref oDataResponse, "delegation");
        }

        /// <summary>The changes of the delegations that the request's filters select (DELEGATION_ID), oldest first.</summary>
        public CEnumerator.ReturnCode GetDelegationHistory(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            return Fill(moTools.Read("SELECT H.HISTORY_ID, H.DELEGATION_ID, H.ACTION, H.STATUS, H.DELEGATED_TO, H.FROM_DATE, H.TO_DATE, H.REMARKS, H.ACTED_BY, " +
                "U.USER_NAME AS ACTED_BY_NAME, H.ACTED_ON FROM DELEGATION_HISTORY H LEFT JOIN USERS U ON U.USER_ID = H.ACTED_BY ORDER BY H.HISTORY_ID",
                "DELEGATION_HISTORY", oDataRequest), ref oDataResponse, "history of a delegation");
        }

        /// <summary>
        /// Puts a read's rows into the gateway's response (keeping its token) and gives the read's
        /// status; with sWhat, a read that finds nothing is refused.
        /// </summary>
        private CEnumerator.ReturnCode Fill(DataResponse oRead, ref DataResponse oDataResponse, string sWhat)
        {
            oDataResponse.DataList = oRead.DataList;
            if (sWhat != null && oRead.DataList?.Values.Single().Count == 0)
            {
                return moTools.Refuse("No " + sWhat + " matches the request.");
            }
            return (CEnumerator.ReturnCode)moBaton.Messages.ProcessStatus;
        }
        #endregion

        #region Checks
        /// <summary>
        /// Checks a delegation before it is saved: with bStored, DELEGATION_ID must name an active
        /// delegation, whose stored values fill what the item leaves empty. The item must be one
        /// that can be delegated, the delegate an active user other than the delegator, and the
        /// period must not end before it starts.
        /// </summary>
        private bool Checked(DelegationDetails oDetails, bool bStored)
        {
            if (bStored)
            {
                DataRow oRow = Delegation(oDetails.DELEGATION_ID, "UPDATE");
                if (oRow == null) return false;
                oDetails.DELEGATION_TYPE ??= (string)oRow["DELEGATION_TYPE"];
                oDetails.OBJECT_ID ??= Convert.ToInt64(oRow["OBJECT_ID"]);
                oDetails.DELEGATED_BY ??= Convert.ToInt64(oRow["DELEGATED_BY"]);
                oDetails.DELEGATED_TO ??= Convert.ToInt64(oRow["DELEGATED_TO"]);
                oDetails.FROM_DATE ??= (string)oRow["FROM_DATE"];
                oDetails.TO_DATE ??= (string)oRow["TO_DATE"];
                oDetails.REMARKS ??= oRow["REMARKS"] as string;
            }
            string sProblem = null;
            if (oDetails == null) sProblem = "The delegation (delegationDetails) is required.";
            else if ((oDetails.DELEGATED_BY ??= moBaton.Session.UserId) == null || !IsItem("PERSONNEL", oDetails.DELEGATED_BY)) sProblem = "The delegator (DELEGATED_BY) must be an active user.";
            else if (!IsItem("PERSONNEL", oDetails.DELEGATED_TO)) sProblem = "The delegate (DELEGATED_TO) must be an active user.";
            else if (oDetails.DELEGATED_TO == oDetails.DELEGATED_BY) sProblem = "A user cannot delegate to himself: DELEGATED_TO must be another user than DELEGATED_BY.";
            else if (!IsItem(oDetails.DELEGATION_TYPE, oDetails.OBJECT_ID)) sProblem = "No " + oDetails.DELEGATION_TYPE + " " + oDetails.OBJECT_ID + " can be delegated (DELEGATION_TYPE ARTICLE, PACKAGE or PERSONNEL with its OBJECT_ID).";
            else if (!CCertificateOfPayment.IsDay(oDetails.FROM_DATE) || !CCertificateOfPayment.IsDay(oDetails.TO_DATE)) sProblem = "FROM_DATE and TO_DATE must be dates as yyyy-MM-dd.";
            else if (string.CompareOrdinal(oDetails.FROM_DATE, oDetails.TO_DATE) > 0) sProblem = "The period ends (TO_DATE) before it starts (FROM_DATE).";
            if (sProblem != null) moTools.Refuse(sProblem);
            return sProblem == null;
        }

        /// <summary>Tells whether the item of type sType with the id lId can be delegated.</summary>
        private bool IsItem(string sType, long? lId)
        {
            return moData.GetValue("SELECT 1 FROM DELEGATION_ITEMS WHERE ITEM_TYPE = @TYPE AND ITEM_ID = @ID", new Dictionary<string, object> { { "@TYPE", sType }, { "@ID", lId } }) != null;
        }

        /// <summary>The delegation iId, or null after a refusal when it is unknown or no longer active.</summary>
        private DataRow Delegation(int? iId, string sOperation)
        {
            DataRow oRow = moData.GetDataSet("SELECT * FROM DELEGATION WHERE DELEGATION_ID = @ID", new Dictionary<string, object> { { "@ID", iId } }).Tables[0].Rows.Cast<DataRow>().FirstOrDefault();
            if (oRow == null) moTools.Refuse(iId == null ? "The delegation (DELEGATION_ID) is required." : "Delegation " + iId + " does not exist.");
            else if ((string)oRow["STATUS"] != ACTIVE) moTools.Refuse("Delegation " + iId + " is " + oRow["STATUS"] + ": " + sOperation + " takes a delegation that is ACTIVE.");
            else return oRow;
            return null;
        }

        /// <summary>Keeps, in the history, the values of the delegations that sWhere selects (its parameter @ID is oId) after the action sAction.</summary>
        private void Log(string sAction, string sWhere, object oId, string sStatus = null)
        {
            moData.Execute("INSERT INTO DELEGATION_HISTORY (DELEGATION_ID, ACTION, STATUS, DELEGATED_TO, FROM_DATE, TO_DATE, REMARKS, ACTED_BY, ACTED_ON) " +
                "SELECT DELEGATION_ID, @ACTION, COALESCE(@STATUS, STATUS), DELEGATED_TO, FROM_DATE, TO_DATE, REMARKS, @USER, datetime('now') FROM DELEGATION WHERE " + sWhere,
                new Dictionary<string, object> { { "@ACTION", sAction }, { "@STATUS", sStatus }, { "@USER", moBaton.Session.UserId }, { "@ID", oId } });
        }
        #endregion
    }
}
