using System;
using System.Collections.Generic;
using System.Linq;
using Wrench_DataContract.RiskManagement;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// The risk register: risks of projects, each rated by probability and impact and owned by a
    /// user, and the action items taken against each risk (rows that runs insert).
    /// </summary>
    public class CRiskManagement
    {
        private const string COLUMNS = "PROJECT_ID,RISK_TITLE,DESCRIPTION,CATEGORY,PROBABILITY,IMPACT,OWNER_ID,STATUS,MITIGATION";

        private const string RISK_SQL = "SELECT R.*, P.PROJECT_NAME, U.USER_NAME AS OWNER_NAME FROM RISKS R LEFT JOIN PROJECTS P ON P.PROJECT_ID = R.PROJECT_ID " +
            "LEFT JOIN USERS U ON U.USER_ID = R.OWNER_ID";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        public CRiskManagement(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Risks
        /// <summary>Writes a new risk (OPEN unless the item gives a status) and puts its id in RISK_ID.</summary>
        public CEnumerator.ReturnCode CreateRisk(RiskItem oItem)
        {
            try
            {
                RiskDetails oRisk = oItem?.risk;
                string sProblem = oRisk == null ? "The risk is missing." : Problem(oRisk, true);
                if (sProblem != null) return moTools.Refuse(sProblem);
                oRisk.STATUS = oRisk.STATUS ?? "OPEN";
                oRisk.RISK_ID = Convert.ToInt64(moData.GetValue("INSERT INTO RISKS (" + COLUMNS + ", CREATED_BY, CREATED_ON) VALUES (@" + COLUMNS.Replace(",", ", @") +
                    ", @USER, datetime('now')) RETURNING RISK_ID", Values(oRisk)));
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Changes the risk RISK_ID: each value the item gives replaces the stored one.</summary>
        public CEnumerator.ReturnCode UpdateRisk(RiskItem oItem)
        {
            try
            {
                RiskDetails oRisk = oItem?.risk;
                string sProblem = oRisk?.RISK_ID == null ? "The risk (RISK_ID) is required." : moData.GetValue("SELECT 1 FROM RISKS WHERE RISK_ID = @ID",
                    new Dictionary<string, object> { { "@ID", oRisk.RISK_ID } }) == null ? "Risk " + oRisk.RISK_ID + " does not exist." : Problem(oRisk, false);
                if (sProblem != null) return moTools.Refuse(sProblem);
                moData.Execute("UPDATE RISKS SET " + string.Join(", ", COLUMNS.Split(',').Select(x => x + " = COALESCE(@" + x + ", " + x + ")")) +
                    ", UPDATED_BY = @USER, UPDATED_ON = datetime('now') WHERE RISK_ID = @RISK_ID", Values(oRisk));
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// What is wrong with the risk's values: a title or project that a new risk lacks or that is
        /// given empty, an unknown project or owner. Null when nothing is.
        /// </summary>
        private string Problem(RiskDetails oRisk, bool bNew)
        {
            if ((bNew || oRisk.RISK_TITLE != null) && string.IsNullOrWhiteSpace(oRisk.RISK_TITLE)) return "The title (RISK_TITLE) is required.";
            if (bNew && oRisk.PROJECT_ID == null) return "The project (PROJECT_ID) is required.";
            if (oRisk.PROJECT_ID != null && moData.GetValue("SELECT 1 FROM PROJECTS WHERE PROJECT_ID = @ID", new Dictionary<string, object> { { "@ID", oRisk.PROJECT_ID } }) == null)
                return "Project " + oRisk.PROJECT_ID + " does not exist.";
            if (oRisk.OWNER_ID != null && moData.GetValue("SELECT 1 FROM USERS WHERE USER_ID = @ID AND IS_ACTIVE = 1", new Dictionary<string, object> { { "@ID", oRisk.OWNER_ID } }) == null)
                return "The owner (OWNER_ID) " + oRisk.OWNER_ID + " is no active user.";
            return null;
        }

        /// <summary>The parameters @RISK_ID, @USER and one for each column, from the risk.</summary>
        private Dictionary<string, object> Values(RiskDetails oRisk)
        {
            Dictionary<string, object> dicValues = COLUMNS.Split(',').ToDictionary(x => "@" + x, x => typeof(RiskDetails).GetProperty(x).GetValue(oRisk));
            dicValues["@RISK_ID"] = oRisk.RISK_ID;
            dicValues["@USER"] = moBaton.Session.UserId;
            return dicValues;
        }
        #endregion

        #region Reads
        /// <summary>The one risk that the request's filters name (RISK), with its action items (RISK_ACTION_ITEMS).</summary>
        public DataResponse GetRiskDetails(DataRequest oRequest)
        {
            DataResponse oResponse = Risks(RISK_SQL, "RISK", oRequest, true);
            if (oResponse.DataList?["RISK"].Count == 1)
            {
                object oRiskId = oResponse.DataList["RISK"][0].First(x => x.FieldName == "RISK_ID").Value;
                oResponse.DataList["RISK_ACTION_ITEMS"] = moTools.DataSetToList(moData.GetDataSet("SELECT A.*, U.USER_NAME AS ASSIGNED_TO_NAME FROM RISK_ACTION_ITEMS A " +
                    "LEFT JOIN USERS U ON U.USER_ID = A.ASSIGNED_TO WHERE A.RISK_ID = @ID ORDER BY A.ACTION_ITEM_ID", new Dictionary<string, object> { { "@ID", oRiskId } })).Values.Single();
            }
            return oResponse;
        }

        /// <summary>
        /// The action items of each risk that the request's filters select (RISK_ID, PROJECT_ID, ...):
        /// all of them, the open and closed ones, and the open ones past their due date.
        /// </summary>
        public DataResponse GetRiskActionItemsCount(DataRequest oRequest)
        {
            return Risks("SELECT R.RISK_ID, R.PROJECT_ID, R.RISK_TITLE, COUNT(A.ACTION_ITEM_ID) AS TOTAL_COUNT, COUNT(CASE A.STATUS WHEN 'OPEN' THEN 1 END) AS OPEN_COUNT, " +
                "COUNT(CASE A.STATUS WHEN 'CLOSED' THEN 1 END) AS CLOSED_COUNT, COUNT(CASE WHEN A.STATUS = 'OPEN' AND A.DUE_DATE < date('now') THEN 1 END) AS OVERDUE_COUNT " +
                "FROM RISKS R LEFT JOIN RISK_ACTION_ITEMS A ON A.RISK_ID = R.RISK_ID GROUP BY R.RISK_ID", "RISK_ACTION_ITEMS_COUNT", oRequest, false);
        }

        /// <summary>Reads sSql by the request's filters as table sTable; refuses when no risk matches, or with bOne, several.</summary>
        private DataResponse Risks(string sSql, string sTable, DataRequest oRequest, bool bOne)
        {
            DataResponse oResponse = moTools.Read(sSql, sTable, oRequest);
            int iRows = oResponse.DataList?[sTable].Count ?? 1;
            if (iRows == 0 || bOne && iRows > 1) moTools.Refuse(iRows == 0 ? "No risk matches the request." : "The request matches " + iRows + " risks; name one by its RISK_ID.");
            return oResponse;
        }
        #endregion
    }
}
