using System;
using System.Collections.Generic;
using Wrench_DataContract.Master;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Master data that the other modules read: user accounts and profiles, meeting and RFI types,
    /// origins and their sub-origins, predefined lists of values, sheet-size standards and activities.
    /// </summary>
    public class CMaster
    {
        private const string USER_PROFILE = "SELECT USER_ID, USER_NAME, FIRST_NAME, LAST_NAME, EMAIL, MOBILE_NUMBER, DESIGNATION, IS_ACTIVE FROM USERS";
        private const string ACTIVITY = "SELECT ACTIVITY_ID, ACTIVITY_CODE, ACTIVITY_NAME, DESCRIPTION FROM ACTIVITY_MASTER";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        public CMaster(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Users
        /// <summary>Makes an active user inactive, so that it can no longer sign in, and ends its open sessions.</summary>
        public CEnumerator.ReturnCode DisableUser(DisableUserItem oItem)
        {
            try
            {
                if (Deactivate("USER", oItem.USER_ID) != CEnumerator.ReturnCode.Success) return CEnumerator.ReturnCode.Failure;
                moData.Execute("UPDATE SESSIONS SET ENDED_ON = datetime('now') WHERE USER_ID = @ID AND ENDED_ON IS NULL",
                    new Dictionary<string, object> { { "@ID", oItem.USER_ID } });
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Stores the profile fields given on the user (the session's user when no id is given).</summary>
        public CEnumerator.ReturnCode ManageUserProfile(UserProfileItem oItem)
        {
            try
            {
                long? lUserId = oItem.USER_ID ?? moBaton.Session.UserId;
                if (moData.Execute("UPDATE USERS SET FIRST_NAME = COALESCE(@FIRST_NAME, FIRST_NAME), LAST_NAME = COALESCE(@LAST_NAME, LAST_NAME), " +
                    "EMAIL = COALESCE(@EMAIL, EMAIL), MOBILE_NUMBER = COALESCE(@MOBILE_NUMBER, MOBILE_NUMBER), DESIGNATION = COALESCE(@DESIGNATION, DESIGNATION) WHERE USER_ID = @USER_ID",
                    new Dictionary<string, object> { { "@FIRST_NAME", oItem.FIRST_NAME }, { "@LAST_NAME", oItem.LAST_NAME }, { "@EMAIL", oItem.EMAIL },
                        { "@MOBILE_NUMBER", oItem.MOBILE_NUMBER }, { "@DESIGNATION", oItem.DESIGNATION }, { "@USER_ID", lUserId } }) == 0)
                {
                    return moTools.Refuse("No user with the id '" + lUserId + "' exists.");
                }
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The profile of the users that the request's filters select; without filters, the session's user.</summary>
        public DataResponse GetUserProfile(DataRequest oRequest)
        {
            return Details(USER_PROFILE + (oRequest.objectProperties?.Count > 0 ? "" : " WHERE USER_ID = @SESSION_USER"), "USER_PROFILE", oRequest, "user",
                new Dictionary<string, object> { { "@SESSION_USER", moBaton.Session.UserId } });
        }
        #endregion

        #region Meeting types
        /// <summary>Writes a new meeting type and puts its id on the item.</summary>
        public CEnumerator.ReturnCode CreateMeetingType(MeetingTypeMasterItem oItem)
        {
            try
            {
                oItem.MEETING_TYPE_ID = CreateType("MEETING_TYPE", oItem.MEETING_TYPE_NAME, oItem.DESCRIPTION);
                return oItem.MEETING_TYPE_ID == null ? CEnumerator.ReturnCode.Failure : CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Changes the name and description of an active meeting type.</summary>
        public CEnumerator.ReturnCode UpdateMeetingType(MeetingTypeMasterItem oItem)
        {
            try
            {
                return UpdateType("MEETING_TYPE", oItem.MEETING_TYPE_ID, oItem.MEETING_TYPE_NAME, oItem.DESCRIPTION);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Marks an active meeting type removed (inactive); meetings that use it keep it.</summary>
        public CEnumerator.ReturnCode RemoveMeetingType(MeetingTypeMasterItem oItem)
        {
            try
            {
                return Deactivate("MEETING_TYPE", oItem.MEETING_TYPE_ID);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The meeting types that the request's filters select.</summary>
        public DataResponse GetMeetingTypeList(DataRequest oRequest)
        {
            return moTools.Read(TypeSql("MEETING_TYPE"), "MEETING_TYPE", oRequest);
        }

        /// <summary>The meeting type(s) that the request's filters select; refused when none matches.</summary>
        public DataResponse GetMeetingTypeDetails(DataRequest oRequest)
        {
            return Details(TypeSql("MEETING_TYPE"), "MEETING_TYPE", oRequest, "meeting type");
        }
        #endregion

        #region Origins
        /// <summary>Replaces the set of sub-origins linked to an origin by the ids given (an empty list unlinks all).</summary>
        public CEnumerator.ReturnCode ManageSubOrigin(OriginItem oItem)
        {
            try
            {
                if (moData.GetValue("SELECT ORIGIN_ID FROM ORIGINS WHERE ORIGIN_ID = @ORIGIN_ID", new Dictionary<string, object> { { "@ORIGIN_ID", oItem.ORIGIN_ID } }) == null)
                {
                    return moTools.Refuse("No origin with the id '" + oItem.ORIGIN_ID + "' exists.");
                }
                if (oItem.SUB_ORIGIN_IDS == null)
                {
                    return moTools.Refuse("SUB_ORIGIN_IDS is required.");
                }
                Dictionary<string, object> dicParameters = new Dictionary<string, object> { { "@ORIGIN_ID", oItem.ORIGIN_ID }, { "@IDS", "[" + string.Join(",", oItem.SUB_ORIGIN_IDS) + "]" } };
                object oUnknown = moData.GetValue("SELECT group_concat(value) FROM json_each(@IDS) WHERE value NOT IN (SELECT SUB_ORIGIN_ID FROM SUB_ORIGINS)", dicParameters);
                if (oUnknown != null)
                {
                    return moTools.Refuse("No sub-origin has the id(s) " + oUnknown + ".");
                }
                moData.Execute("DELETE FROM ORIGIN_SUB_ORIGIN WHERE ORIGIN_ID = @ORIGIN_ID; " +
                    "INSERT OR IGNORE INTO ORIGIN_SUB_ORIGIN (ORIGIN_ID, SUB_ORIGIN_ID) SELECT @ORIGIN_ID, value FROM json_each(@IDS)", dicParameters);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The sub-origins linked to the origins that the request's filters select; refused when none matches.</summary>
        public DataResponse GetSubOriginDetails(DataRequest oRequest)
        {
            return Details("SELECT O.ORIGIN_ID, O.ORIGIN_NAME, S.SUB_ORIGIN_ID, S.SUB_ORIGIN_NAME FROM ORIGIN_SUB_ORIGIN L " +
                "JOIN ORIGINS O ON O.ORIGIN_ID = L.ORIGIN_ID JOIN SUB_ORIGINS S ON S.SUB_ORIGIN_ID = L.SUB_ORIGIN_ID", "SUB_ORIGIN", oRequest, "sub-origin");
        }
        #endregion

        #region RFI types
        /// <summary>Writes a new RFI type and puts its id on the item's details.</summary>
        public CEnumerator.ReturnCode CreateRFIType(RFITypeItem oItem)
        {
            try
            {
                oItem.rfiTypeDetails.RFI_TYPE_ID = CreateType("RFI_TYPE", oItem.rfiTypeDetails.RFI_TYPE_NAME, oItem.rfiTypeDetails.DESCRIPTION);
                return oItem.rfiTypeDetails.RFI_TYPE_ID == null ? CEnumerator.ReturnCode.Failure : CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Changes the name and description of an active RFI type.</summary>
        public CEnumerator.ReturnCode UpdateRFIType(RFITypeItem oItem)
        {
            try
            {
                return UpdateType("RFI_TYPE", oItem.rfiTypeDetails.RFI_TYPE_ID, oItem.rfiTypeDetails.RFI_TYPE_NAME, oItem.rfiTypeDetails.DESCRIPTION);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Marks an active RFI type removed (inactive); RFIs that use it keep it.</summary>
        public CEnumerator.ReturnCode RemoveRFIType(RFITypeItem oItem)
        {
            try
            {
                return Deactivate("RFI_TYPE", oItem.rfiTypeDetails.RFI_TYPE_ID);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The RFI type(s) that the request's filters select into the response; refused when none matches.</summary>
        public CEnumerator.ReturnCode GetRFITypeDetails(DataRequest oRequest, ref DataResponse oDataResponse)
        {
            return Fill(Details(TypeSql("RFI_TYPE"), "RFI_TYPE", oRequest, "RFI type"), ref oDataResponse);
        }

        /// <summary>The RFI types that the request's filters select into the response.</summary>
        public CEnumerator.ReturnCode GetRFITypeList(DataRequest oRequest, ref DataResponse oDataResponse)
        {
            return Fill(moTools.Read(TypeSql("RFI_TYPE"), "RFI_TYPE", oRequest), ref oDataResponse);
        }
        #endregion

        #region Lists of values
        /// <summary>
        /// Adds, changes or removes entries of one predefined list, each as its OPERATION_ID says.
        /// Every entry is checked before any is written, so a refused list is left as it was.
        /// </summary>
        public CEnumerator.ReturnCode ManagePredefinedLov(BlockMasterItem oItem)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(oItem.LIST_NAME))
                {
                    return moTools.Refuse("LIST_NAME is required.");
                }
                List<PredefinedLovItem> lstEntries = oItem.predefinedLov ?? new List<PredefinedLovItem>();
                foreach (PredefinedLovItem oEntry in lstEntries)
                {
                    CEnumerator.Operation eOperation = (CEnumerator.Operation)(oEntry.OPERATION_ID ?? 0);
                    if (!Enum.IsDefined(eOperation))
                    {
                        return moTools.Refuse("OPERATION_ID must be 1 (create), 2 (update) or 3 (remove).");
                    }
                    if (eOperation != CEnumerator.Operation.Remove && string.IsNullOrWhiteSpace(oEntry.LOV_VALUE))
                    {
                        return moTools.Refuse("LOV_VALUE is required.");
                    }
                    if (eOperation != CEnumerator.Operation.Create && moData.GetValue("SELECT LOV_ID FROM PREDEFINED_LOV WHERE LOV_ID = @LOV_ID AND LIST_NAME = @LIST_NAME",
                        new Dictionary<string, object> { { "@LOV_ID", oEntry.LOV_ID }, { "@LIST_NAME", oItem.LIST_NAME } }) == null)
                    {
                        return moTools.Refuse("The list " + oItem.LIST_NAME + " has no entry with the id '" + oEntry.LOV_ID + "'.");
                    }
                }
                foreach (PredefinedLovItem oEntry in lstEntries)
                {
                    moData.Execute((CEnumerator.Operation)oEntry.OPERATION_ID switch
                    {
                        CEnumerator.Operation.Create => "INSERT INTO PREDEFINED_LOV (LIST_NAME, LOV_VALUE) VALUES (@LIST_NAME, @LOV_VALUE)",
                        CEnumerator.Operation.Update => "UPDATE PREDEFINED_LOV SET LOV_VALUE = @LOV_VALUE WHERE LOV_ID = @LOV_ID",
                        _ => "DELETE FROM PREDEFINED_LOV WHERE LOV_ID = @LOV_ID"
                    }, new Dictionary<string, object> { { "@LIST_NAME", oItem.LIST_NAME }, { "@LOV_VALUE", oEntry.LOV_VALUE }, { "@LOV_ID", oEntry.LOV_ID } });
                }
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Sheet sizes and activities
        /// <summary>The document sheet-size standards that the request's filters select into the response.</summary>
        public CEnumerator.ReturnCode GetDocSheetSizeStandardList(DataRequest oRequest, ref DataResponse oDataResponse)
        {
            return Fill(moTools.Read("SELECT SHEET_SIZE_ID, STANDARD_NAME, SHEET_SIZE_CODE, WIDTH_MM, HEIGHT_MM FROM DOC_SHEET_SIZE_STANDARD",
                "DOC_SHEET_SIZE_STANDARD", oRequest), ref oDataResponse);
        }

        /// <summary>The activities that the request's filters select into the response.</summary>
        public CEnumerator.ReturnCode GetActivityMasterList(DataRequest oRequest, ref DataResponse oDataResponse)
        {
            return Fill(moTools.Read(ACTIVITY, "ACTIVITY_MASTER", oRequest), ref oDataResponse);
        }

        /// <summary>The activity (or activities) that the request's filters select; refused when none matches.</summary>
        public CEnumerator.ReturnCode GetActivityMasterDetails(DataRequest oRequest, ref DataResponse oDataResponse)
        {
            return Fill(Details(ACTIVITY, "ACTIVITY_MASTER", oRequest, "activity"), ref oDataResponse);
        }
        #endregion

        #region Helpers
        /// <summary>The columns of a table of named, active-flagged rows (MEETING_TYPES, RFI_TYPES), by its row name.</summary>
        private static string TypeSql(string sType)
        {
            return "SELECT " + sType + "_ID, " + sType + "_NAME, DESCRIPTION, IS_ACTIVE FROM " + sType + "S";
        }

        /// <summary>Writes a new active row of the table sType + S and gives its id, or refuses (null) when the name is empty.</summary>
        private long? CreateType(string sType, string sName, string sDescription)
        {
            if (string.IsNullOrWhiteSpace(sName))
            {
                moTools.Refuse(sType + "_NAME is required.");
                return null;
            }
            return Convert.ToInt64(moData.GetValue("INSERT INTO " + sType + "S (" + sType + "_NAME, DESCRIPTION) VALUES (@NAME, @DESCRIPTION) RETURNING " + sType + "_ID",
                new Dictionary<string, object> { { "@NAME", sName }, { "@DESCRIPTION", sDescription } }));
        }

        /// <summary>Changes the name and description of an active row of the table sType + S.</summary>
        private CEnumerator.ReturnCode UpdateType(string sType, long? lId, string sName, string sDescription)
        {
            if (string.IsNullOrWhiteSpace(sName))
            {
                return moTools.Refuse(sType + "_NAME is required.");
            }
            if (CheckActive(sType, lId) != CEnumerator.ReturnCode.Success) return CEnumerator.ReturnCode.Failure;
            moData.Execute("UPDATE " + sType + "S SET " + sType + "_NAME = @NAME, DESCRIPTION = @DESCRIPTION WHERE " + sType + "_ID = @ID",
                new Dictionary<string, object> { { "@NAME", sName }, { "@DESCRIPTION", sDescription }, { "@ID", lId } });
            return CEnumerator.ReturnCode.Success;
        }

        /// <summary>Marks an active row of the table sType + S inactive.</summary>
        private CEnumerator.ReturnCode Deactivate(string sType, long? lId)
        {
            if (CheckActive(sType, lId) != CEnumerator.ReturnCode.Success) return CEnumerator.ReturnCode.Failure;
            moData.Execute("UPDATE " + sType + "S SET IS_ACTIVE = 0 WHERE " + sType + "_ID = @ID", new Dictionary<string, object> { { "@ID", lId } });
            return CEnumerator.ReturnCode.Success;
        }

        /// <summary>Refuses unless the row of the table sType + S with the id exists and is active.</summary>
        private CEnumerator.ReturnCode CheckActive(string sType, long? lId)
        {
            string sWhat = sType.Replace('_', ' ').ToLowerInvariant().Replace("rfi", "RFI");
            object oActive = moData.GetValue("SELECT IS_ACTIVE FROM " + sType + "S WHERE " + sType + "_ID = @ID", new Dictionary<string, object> { { "@ID", lId } });
            if (oActive == null)
            {
                return moTools.Refuse("No " + sWhat + " with the id '" + lId + "' exists.");
            }
            if (Convert.ToInt64(oActive) == 0)
            {
                return moTools.Refuse("The " + sWhat + " " + lId + " is no longer active.");
            }
            return CEnumerator.ReturnCode.Success;
        }

        /// <summary>A read that must find something: refuses when no row matches the request.</summary>
        private DataResponse Details(string sSql, string sTableName, DataRequest oRequest, string sWhat, Dictionary<string, object> dicParameters = null)
        {
            DataResponse oResponse = moTools.Read(sSql, sTableName, oRequest, dicParameters);
            if (oResponse.DataList != null && oResponse.DataList[sTableName].Count == 0)
            {
                moTools.Refuse("No " + sWhat + " matches the request.");
            }
            return oResponse;
        }

        /// <summary>Puts a read's rows into the gateway's response (keeping its token) and gives the read's status.</summary>
        private CEnumerator.ReturnCode Fill(DataResponse oRead, ref DataResponse oDataResponse)
        {
            oDataResponse.DataList = oRead.DataList;
            return (CEnumerator.ReturnCode)moBaton.Messages.ProcessStatus;
        }
        #endregion
    }
}
