using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Wrench_DataContract.Genealogy;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Genealogy keys of facilities: keys made by a facility's settings for a format or imported as
    /// given, their changes, removal and copies to other facilities, and the settings themselves.
    /// </summary>
    public class CGenealogy
    {
        private const string GENEALOGY_SQL = "SELECT G.GENO_KEY, G.FACILITY_ID, F.FACILITY_NAME, G.GENEALOGY_FORMAT, G.SEQUENCE_NO, G.GENEALOGY_KEY, " +
            "G.COPIED_FROM, G.CREATED_ON, G.UPDATED_ON, G.REMOVED_ON FROM GENEALOGY G JOIN FACILITY F ON F.FACILITY_ID = G.FACILITY_ID";

        /// <summary>The settings with the number that the next key of each format takes: past every number used, and not below the start.</summary>
        private const string SETTINGS_SQL = "SELECT S.FACILITY_ID, F.FACILITY_NAME, S.GENEALOGY_FORMAT, S.PREFIX, S.SEQUENCE_LENGTH, S.START_NUMBER, " +
            "MAX(S.START_NUMBER, COALESCE((SELECT MAX(G.SEQUENCE_NO) + 1 FROM GENEALOGY G WHERE G.FACILITY_ID = S.FACILITY_ID AND G.GENEALOGY_FORMAT = S.GENEALOGY_FORMAT), 0)) AS NEXT_NUMBER, " +
            "S.UPDATED_ON FROM GENEALOGY_SETTINGS S JOIN FACILITY F ON F.FACILITY_ID = S.FACILITY_ID";

        /// <summary>Writes @QUANTITY keys numbered from @NEXT on (PREFIX and the zero-padded number), passing the numbers whose key the facility holds, or the one key @KEY as given.</summary>
        private const string INSERT_SQL = "WITH RECURSIVE N(I) AS (SELECT 0 UNION ALL SELECT I + 1 FROM N WHERE I < @QUANTITY + (SELECT COUNT(*) FROM GENEALOGY WHERE FACILITY_ID = @FACILITY_ID)) " +
            "INSERT INTO GENEALOGY (FACILITY_ID, GENEALOGY_FORMAT, SEQUENCE_NO, GENEALOGY_KEY, CREATED_ON) SELECT @FACILITY_ID, @FORMAT, SEQ, GKEY, datetime('now') " +
            "FROM (SELECT @NEXT + I AS SEQ, COALESCE(TRIM(@KEY), @PREFIX || printf('%0' || @LENGTH || 'd', @NEXT + I)) AS GKEY FROM N) " +
            "WHERE GKEY NOT IN (SELECT GENEALOGY_KEY FROM GENEALOGY WHERE FACILITY_ID = @FACILITY_ID) ORDER BY SEQ LIMIT @QUANTITY RETURNING GENO_KEY, GENEALOGY_KEY";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        /// <summary>The id and text of each key that the last CreateGenealogy wrote.</summary>
        private List<KeyValuePair<long, string>> mlstNewKeys = new List<KeyValuePair<long, string>>();

        public CGenealogy(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Keys
        /// <summary>
        /// Creates genealogy keys at the item's facility. With bMakeKeys, QUANTITY keys are made by
        /// the facility's settings for GENEALOGY_FORMAT; without, the item's GENEALOGY_KEY is
        /// imported as given. The id of the first new key is written back into GENO_KEY.
        /// </summary>
        public CEnumerator.ReturnCode CreateGenealogy(GenealogyInfo oGenealogy, bool bMakeKeys)
        {
            try
            {
                mlstNewKeys.Clear();
                if (FacilityUnknown(oGenealogy.FACILITY_ID)) return CEnumerator.ReturnCode.FAILED;
                if (string.IsNullOrWhiteSpace(oGenealogy.GENEALOGY_FORMAT)) return moTools.Refuse("The genealogy format is required.");
                Dictionary<string, object> dicParameters = new Dictionary<string, object> { { "@FACILITY_ID", oGenealogy.FACILITY_ID }, { "@FORMAT", oGenealogy.GENEALOGY_FORMAT },
                    { "@QUANTITY", 1 }, { "@NEXT", null }, { "@PREFIX", null }, { "@LENGTH", null }, { "@KEY", null } };
                if (bMakeKeys)
                {
                    if (!(oGenealogy.QUANTITY >= 1)) return moTools.Refuse("The quantity of keys must be at least 1.");
                    DataTable dtSettings = moData.GetDataSet("SELECT PREFIX, SEQUENCE_LENGTH, NEXT_NUMBER FROM (" + SETTINGS_SQL + ") WHERE FACILITY_ID = @FACILITY_ID AND GENEALOGY_FORMAT = @FORMAT",
                        dicParameters).Tables[0];
                    if (dtSettings.Rows.Count == 0)
                    {
                        return moTools.Refuse("Facility " + oGenealogy.FACILITY_ID + " has no genealogy settings for the format " + oGenealogy.GENEALOGY_FORMAT + ".");
                    }
                    dicParameters["@QUANTITY"] = oGenealogy.QUANTITY;
                    dicParameters["@NEXT"] = dtSettings.Rows[0]["NEXT_NUMBER"];
                    dicParameters["@PREFIX"] = dtSettings.Rows[0]["PREFIX"];
                    dicParameters["@LENGTH"] = dtSettings.Rows[0]["SEQUENCE_LENGTH"];
                }
                else if (KeyTaken(oGenealogy.FACILITY_ID, oGenealogy.GENEALOGY_KEY, null)) return CEnumerator.ReturnCode.FAILED;
                else dicParameters["@KEY"] = oGenealogy.GENEALOGY_KEY;
                foreach (DataRow oRow in moData.GetDataSet(INSERT_SQL, dicParameters).Tables[0].Rows)
                {
                    mlstNewKeys.Add(new KeyValuePair<long, string>(Convert.ToInt64(oRow["GENO_KEY"]), Convert.ToString(oRow["GENEALOGY_KEY"])));
                }
                oGenealogy.GENO_KEY = mlstNewKeys.Min(x => x.Key);
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Creates the keys of every item in one pass: an item that carries its GENEALOGY_KEY is
        /// imported as given, the others get QUANTITY keys made. Each item is a process of its own
        /// (PROCESS_ID, else its position), and every new key comes back in ObjectInfo.
        /// </summary>
        public ProcessResponse BulkImportGenealogy(GenealogyRequest oGenealogyRequest)
        {
            ProcessResponse oProcessResponse = new ProcessResponse();
            for (int iCount = 0; iCount < oGenealogyRequest.genealogy.Count; iCount++)
            {
                GenealogyInfo oGenealogy = oGenealogyRequest.genealogy[iCount];
                moBaton.Messages.ProcessId = oGenealogy.PROCESS_ID ?? iCount + 1;
                moBaton.Messages.ProcessStatus = (int)CreateGenealogy(oGenealogy, string.IsNullOrWhiteSpace(oGenealogy.GENEALOGY_KEY));
                if (moBaton.Messages.ProcessStatus == (int)CEnumerator.ReturnCode.SUCCESS)
                {
                    (oProcessResponse.ObjectInfo ??= new List<ObjectInfo>()).AddRange(mlstNewKeys.Select(x => new ObjectInfo()
                    {
                        ObjectId = (int)x.Key,
                        ProcessId = moBaton.Messages.ProcessId,
                        Info = x.Value
                    }));
                }
            }
            return oProcessResponse;
        }

        /// <summary>Sets the key text (GENEALOGY_KEY) and the format of a live genealogy, where given.</summary>
        public CEnumerator.ReturnCode UpdateGenealogy(GenealogyInfo oGenealogy)
        {
            try
            {
                DataRow oGenealogyRow = LiveGenealogy(oGenealogy.GENO_KEY);
                if (oGenealogyRow == null) return CEnumerator.ReturnCode.FAILED;
                if (string.IsNullOrWhiteSpace(oGenealogy.GENEALOGY_KEY) && string.IsNullOrWhiteSpace(oGenealogy.GENEALOGY_FORMAT))
                {
                    return moTools.Refuse("Give the new GENEALOGY_KEY or GENEALOGY_FORMAT.");
                }
                if (!string.IsNullOrWhiteSpace(oGenealogy.GENEALOGY_KEY) && KeyTaken(oGenealogyRow["FACILITY_ID"], oGenealogy.GENEALOGY_KEY, oGenealogy.GENO_KEY))
                {
                    return CEnumerator.ReturnCode.FAILED;
                }
                moData.Execute("UPDATE GENEALOGY SET GENEALOGY_KEY = COALESCE(NULLIF(TRIM(@KEY), ''), GENEALOGY_KEY), GENEALOGY_FORMAT = COALESCE(NULLIF(TRIM(@FORMAT), ''), GENEALOGY_FORMAT), " +
                    "UPDATED_ON = datetime('now') WHERE GENO_KEY = @ID",
                    new Dictionary<string, object> { { "@KEY", oGenealogy.GENEALOGY_KEY }, { "@FORMAT", oGenealogy.GENEALOGY_FORMAT }, { "@ID", oGenealogy.GENO_KEY } });
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Marks a live genealogy removed; its key text stays taken at its facility.</summary>
        public CEnumerator.ReturnCode RemoveGenealogy(GenealogyInfo oGenealogy)
        {
            try
            {
                if (LiveGenealogy(oGenealogy.GENO_KEY) == null) return CEnumerator.ReturnCode.FAILED;
                moData.Execute("UPDATE GENEALOGY SET REMOVED_ON = datetime('now') WHERE GENO_KEY = @ID", new Dictionary<string, object> { { "@ID", oGenealogy.GENO_KEY } });
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Copies a live genealogy, its key text, format and number, to another facility; the copy names its origin (COPIED_FROM).</summary>
        public CEnumerator.ReturnCode CopyGenealogy(GenealogyCopyInfo oGenealogyCopy)
        {
            try
            {
                DataRow oSource = LiveGenealogy(oGenealogyCopy.GENO_KEY);
                if (oSource == null || FacilityUnknown(oGenealogyCopy.FACILITY_ID) || KeyTaken(oGenealogyCopy.FACILITY_ID, Convert.ToString(oSource["GENEALOGY_KEY"]), null))
                {
                    return CEnumerator.ReturnCode.FAILED;
                }
                moData.Execute("INSERT INTO GENEALOGY (FACILITY_ID, GENEALOGY_FORMAT, SEQUENCE_NO, GENEALOGY_KEY, COPIED_FROM, CREATED_ON) " +
                    "SELECT @FACILITY_ID, GENEALOGY_FORMAT, SEQUENCE_NO, GENEALOGY_KEY, GENO_KEY, datetime('now') FROM GENEALOGY WHERE GENO_KEY = @ID",
                    new Dictionary<string, object> { { "@FACILITY_ID", oGenealogyCopy.FACILITY_ID }, { "@ID", oGenealogyCopy.GENO_KEY } });
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Settings
        /// <summary>Writes how the facility makes the keys of a format, replacing what it held for that format.</summary>
        public CEnumerator.ReturnCode SaveGenealogySettings(GenealogySettingsInfo oSettings)
        {
            try
            {
                if (FacilityUnknown(oSettings.FACILITY_ID)) return CEnumerator.ReturnCode.FAILED;
                if (string.IsNullOrWhiteSpace(oSettings.GENEALOGY_FORMAT)) return moTools.Refuse("The genealogy format is required.");
                if (oSettings.SEQUENCE_LENGTH < 1 || oSettings.START_NUMBER < 0)
                {
                    return moTools.Refuse("The sequence length must be at least 1 and the start number may not be negative.");
                }
                moData.Execute("INSERT INTO GENEALOGY_SETTINGS (FACILITY_ID, GENEALOGY_FORMAT, PREFIX, SEQUENCE_LENGTH, START_NUMBER, UPDATED_ON) " +
                    "VALUES (@FACILITY_ID, @FORMAT, @PREFIX, @LENGTH, @START, datetime('now')) ON CONFLICT (FACILITY_ID, GENEALOGY_FORMAT) DO UPDATE SET " +
                    "PREFIX = excluded.PREFIX, SEQUENCE_LENGTH = excluded.SEQUENCE_LENGTH, START_NUMBER = excluded.START_NUMBER, UPDATED_ON = excluded.UPDATED_ON",
                    new Dictionary<string, object> { { "@FACILITY_ID", oSettings.FACILITY_ID }, { "@FORMAT", oSettings.GENEALOGY_FORMAT }, { "@PREFIX", oSettings.PREFIX ?? string.Empty },
                        { "@LENGTH", oSettings.SEQUENCE_LENGTH ?? 1 }, { "@START", oSettings.START_NUMBER ?? 1 } });
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Hands the settings of SOURCE_FACILITY_ID on to FACILITY_ID: inherited, they replace the
        /// target's; extended (IS_EXTEND), only the formats that the target lacks are added.
        /// </summary>
        public CEnumerator.ReturnCode InheritOrExtendGenealogySettings(GenealogyInheritOrExtendSettingsInfo oInheritOrExtend)
        {
            try
            {
                if (FacilityUnknown(oInheritOrExtend.SOURCE_FACILITY_ID) || FacilityUnknown(oInheritOrExtend.FACILITY_ID)) return CEnumerator.ReturnCode.FAILED;
                if (oInheritOrExtend.SOURCE_FACILITY_ID == oInheritOrExtend.FACILITY_ID) return moTools.Refuse("A facility cannot take the genealogy settings of itself.");
                Dictionary<string, object> dicParameters = new Dictionary<string, object> { { "@SOURCE", oInheritOrExtend.SOURCE_FACILITY_ID },
                    { "@TARGET", oInheritOrExtend.FACILITY_ID }, { "@EXTEND", oInheritOrExtend.IS_EXTEND == true ? 1 : 0 } };
                if (moData.GetValue("SELECT 1 FROM GENEALOGY_SETTINGS WHERE FACILITY_ID = @SOURCE", dicParameters) == null)
                {
                    return moTools.Refuse("Facility " + oInheritOrExtend.SOURCE_FACILITY_ID + " has no genealogy settings to hand on.");
                }
                moData.Execute("DELETE FROM GENEALOGY_SETTINGS WHERE FACILITY_ID = @TARGET AND @EXTEND = 0; " +
                    "INSERT OR IGNORE INTO GENEALOGY_SETTINGS (FACILITY_ID, GENEALOGY_FORMAT, PREFIX, SEQUENCE_LENGTH, START_NUMBER, UPDATED_ON) " +
                    "SELECT @TARGET, GENEALOGY_FORMAT, PREFIX, SEQUENCE_LENGTH, START_NUMBER, datetime('now') FROM GENEALOGY_SETTINGS WHERE FACILITY_ID = @SOURCE", dicParameters);
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Reads
        /// <summary>The live genealogies, by the request's filters (FACILITY_ID for those of a facility).</summary>
        public CEnumerator.ReturnCode GetGenealogyList(DataRequest oDataRequest, out DataResponse oDataResponse)
        {
            oDataResponse = moTools.Read(GENEALOGY_SQL + " WHERE G.REMOVED_ON IS NULL", "GENEALOGY", oDataRequest);
            return Answer(oDataRequest, oDataResponse);
        }

        /// <summary>The one genealogy that the request's filters name (GENO_KEY), removed ones included.</summary>
        public CEnumerator.ReturnCode GetGenealogyDetails(DataRequest oDataRequest, out DataResponse oDataResponse)
        {
            oDataResponse = moTools.Read(GENEALOGY_SQL, "GENEALOGY", oDataRequest);
            int iRows = oDataResponse.DataList?["GENEALOGY"].Count ?? 1;
            if (iRows != 1)
            {
                moTools.Refuse(iRows == 0 ? "No genealogy matches the request." : "The request matches " + iRows + " genealogies; name one by its GENO_KEY.");
            }
            return Answer(oDataRequest, oDataResponse);
        }

        /// <summary>The genealogy settings, with the number of each format's next key, by the request's filters (FACILITY_ID).</summary>
        public CEnumerator.ReturnCode GetGenealogySettings(DataRequest oDataRequest, out DataResponse oDataResponse)
        {
            oDataResponse = moTools.Read(SETTINGS_SQL, "GENEALOGY_SETTINGS", oDataRequest);
            return Answer(oDataRequest, oDataResponse);
        }

        /// <summary>Hands the caller's token on with the read, and tells whether the read succeeded.</summary>
        private CEnumerator.ReturnCode Answer(DataRequest oDataRequest, DataResponse oDataResponse)
        {
            oDataResponse.Token = oDataRequest.Token;
            return moBaton.Messages.ProcessStatus == (int)CEnumerator.ReturnCode.SUCCESS ? CEnumerator.ReturnCode.SUCCESS : CEnumerator.ReturnCode.FAILED;
        }
        #endregion

        #region Checks
        /// <summary>Refuses a facility id that is empty or names no facility.</summary>
        private bool FacilityUnknown(long? lFacilityId)
        {
            if (moData.GetValue("SELECT 1 FROM FACILITY WHERE FACILITY_ID = @ID", new Dictionary<string, object> { { "@ID", lFacilityId } }) != null) return false;
            moTools.Refuse(lFacilityId == null ? "The facility (FACILITY_ID) is required." : "Facility " + lFacilityId + " does not exist.");
            return true;
        }

        /// <summary>Refuses a key text that another genealogy of the facility holds, a removed one included.</summary>
        private bool KeyTaken(object oFacilityId, string sKey, long? lExceptGenoKey)
        {
            if (moData.GetValue("SELECT 1 FROM GENEALOGY WHERE FACILITY_ID = @FACILITY_ID AND GENEALOGY_KEY = TRIM(@KEY) AND GENO_KEY IS NOT @ID",
                new Dictionary<string, object> { { "@FACILITY_ID", oFacilityId }, { "@KEY", sKey }, { "@ID", lExceptGenoKey } }) == null) return false;
            moTools.Refuse("Facility " + oFacilityId + " already holds the genealogy key " + sKey + ".");
            return true;
        }

        /// <summary>The genealogy that lGenoKey names, or null after a refusal when it is unknown or removed.</summary>
        private DataRow LiveGenealogy(long? lGenoKey)
        {
            DataTable dtGenealogy = moData.GetDataSet("SELECT FACILITY_ID, GENEALOGY_KEY, REMOVED_ON FROM GENEALOGY WHERE GENO_KEY = @ID",
                new Dictionary<string, object> { { "@ID", lGenoKey } }).Tables[0];
            if (dtGenealogy.Rows.Count == 0) moTools.Refuse(lGenoKey == null ? "The genealogy (GENO_KEY) is required." : "Genealogy " + lGenoKey + " does not exist.");
            else if (dtGenealogy.Rows[0]["REMOVED_ON"] != DBNull.Value) moTools.Refuse("Genealogy " + lGenoKey + " was removed on " + dtGenealogy.Rows[0]["REMOVED_ON"] + ".");
            else return dtGenealogy.Rows[0];
            return null;
        }
        #endregion
    }
}
