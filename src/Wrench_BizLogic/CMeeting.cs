/*
 * Keeps the table that links meeting types to mail operations, and serves participants who sign in
 * by a one-time code. ManageMeetingTypeOperationLink writes rows of MEETING_TYPE_MAIL_OPERATION,
 * which the link reads fetch through LINK_SQL; ManageMinuteForExternalResource later joins on
 * those rows to pick the MINUTES mail. GenerateExternalResourceOTP issues a code to an outside
 * participant's address. Each later call on that session first goes through OpenMeeting, which
 * checks the session's AuthenticationId against the meeting's participant list before anything is
 * read or written. Most failures go through moTools.Refuse, but the meeting details read throws
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Wrench_DataContract.Meeting;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Meetings: the mail that each mail operation sends for meetings of a type, and what outside
    /// participants do with a session opened by a one-time code: they see their meeting, record its
    /// minutes and read them. Such a session names the participant's address (CSession.AuthenticationId)
    /// and opens only the meetings that list that address.
    /// </summary>
    public class CMeeting
    {
        /// <summary>
        /// Value of MAIL_OPERATION that selects a meeting type's minutes mail in
        /// ManageMinuteForExternalResource; a link stored under any other spelling is not found.
        /// </summary>
        private const string MINUTES_OPERATION = "MINUTES";

        /// <summary>
        /// Shared by the link list and details reads, so both return the same columns, with the
        /// meeting type's name joined in.
        /// </summary>
        private const string LINK_SQL = "SELECT L.LINK_ID, L.MEETING_TYPE_ID, T.MEETING_TYPE_NAME, L.MAIL_OPERATION, L.MAIL_SUBJECT, L.MAIL_BODY, L.UPDATED_ON " +
            "FROM MEETING_TYPE_MAIL_OPERATION L JOIN MEETING_TYPES T ON T.MEETING_TYPE_ID = L.MEETING_TYPE_ID";

        private const string MINUTES_SQL = "SELECT MINUTE_ID, MEETING_ID, MINUTE_TEXT, ACTION_BY, DUE_DATE, RECORDED_BY, RECORDED_ON, UPDATED_ON FROM MEETING_MINUTES " +
            "WHERE MEETING_ID = @MEETING_ID ORDER BY MINUTE_ID";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        public CMeeting(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Mail operations of meeting types
        /// <summary>Creates (OPERATION_ID 1), changes (2, the values left empty stay) or removes (3) a link of a meeting type to a mail operation.</summary>
        public CEnumerator.ReturnCode ManageMeetingTypeOperationLink(MeetingTypeMailOperationlink oLink)
        {
            try
            {
                // A null link or a missing OPERATION_ID becomes 0, which takes the non-Create
                // branch and is refused there before oLink is dereferenced.
                CEnumerator.Operation eOperation = (CEnumerator.Operation)(oLink?.OPERATION_ID ?? 0);
                if (eOperation != CEnumerator.Operation.Create)
                {
                    // The row is fetched before the operation is checked, because both Update and
                    // Remove need it; a null LINK_ID finds no row.
                    DataRow oRow = moData.GetDataSet("SELECT * FROM MEETING_TYPE_MAIL_OPERATION WHERE LINK_ID = @ID", new Dictionary<string, object> { { "@ID", oLink?.LINK_ID } })
                        .Tables[0].Rows.Cast<DataRow>().FirstOrDefault();
                    if (eOperation != CEnumerator.Operation.Update && eOperation != CEnumerator.Operation.Remove)
                        return moTools.Refuse("OPERATION_ID must be 1 (create), 2 (update) or 3 (remove).");
                    if (oRow == null)
                        return moTools.Refuse(oLink.LINK_ID == null ? "The link (LINK_ID) is required." : "Link " + oLink.LINK_ID + " does not exist.");
                    if (eOperation == CEnumerator.Operation.Remove)
                    {
                        moData.Execute("DELETE FROM MEETING_TYPE_MAIL_OPERATION WHERE LINK_ID = @ID", new Dictionary<string, object> { { "@ID", oLink.LINK_ID } });
                        return CEnumerator.ReturnCode.Success;
                    }
                    // On update each empty value takes the stored one; `as string` turns a
                    // database null into null, so an empty subject or body stays empty.
                    oLink.MEETING_TYPE_ID ??= Convert.ToInt64(oRow["MEETING_TYPE_ID"]);
                    oLink.MAIL_OPERATION ??= (string)oRow["MAIL_OPERATION"];
                    oLink.MAIL_SUBJECT ??= oRow["MAIL_SUBJECT"] as string;
                    oLink.MAIL_BODY ??= oRow["MAIL_BODY"] as string;
                }
                // Runs for Update as well as Create, so a link whose meeting type has since been
                // deactivated can no longer be changed, only removed. A null MEETING_TYPE_ID finds
                // no row and is refused.
                object oActive = moData.GetValue("SELECT IS_ACTIVE FROM MEETING_TYPES WHERE MEETING_TYPE_ID = @ID", new Dictionary<string, object> { { "@ID", oLink.MEETING_TYPE_ID } });
                if (oActive == null || Convert.ToInt64(oActive) == 0)
                    return moTools.Refuse("The meeting type (MEETING_TYPE_ID) must be an active meeting type.");
                if (string.IsNullOrWhiteSpace(oLink.MAIL_OPERATION))
                    return moTools.Refuse("The mail operation (MAIL_OPERATION) is required.");
                // The operation name is stored trimmed, so " MINUTES " is saved as "MINUTES" and
                // matches MINUTES_OPERATION.
                Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@ID", oLink.LINK_ID }, { "@TYPE", oLink.MEETING_TYPE_ID },
                    { "@OPERATION", oLink.MAIL_OPERATION.Trim() }, { "@SUBJECT", oLink.MAIL_SUBJECT }, { "@BODY", oLink.MAIL_BODY } };
                if (eOperation == CEnumerator.Operation.Create)
                {
                    // The new id from RETURNING is written back into the caller's object.
                    oLink.LINK_ID = Convert.ToInt64(moData.GetValue("INSERT INTO MEETING_TYPE_MAIL_OPERATION (MEETING_TYPE_ID, MAIL_OPERATION, MAIL_SUBJECT, MAIL_BODY, UPDATED_ON) " +
                        "VALUES (@TYPE, @OPERATION, @SUBJECT, @BODY, datetime('now')) RETURNING LINK_ID", dicValues));
                }
                else
                {
                    moData.Execute("UPDATE MEETING_TYPE_MAIL_OPERATION SET MEETING_TYPE_ID = @TYPE, MAIL_OPERATION = @OPERATION, MAIL_SUBJECT = @SUBJECT, MAIL_BODY = @BODY, " +
                        "UPDATED_ON = datetime('now') WHERE LINK_ID = @ID", dicValues);
                }
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                // Any database or conversion error becomes a refusal carrying the exception's
                // message, not an exception.
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The link that the request's filters name (LINK_ID); refused when none matches.</summary>
        public DataResponse GetMeetingTypeOperationLinkDetails(DataRequest oRequest)
        {
            DataResponse oResponse = moTools.Read(LINK_SQL, "MEETING_TYPE_MAIL_OPERATION", oRequest);
            // The refusal is added but the empty response is still returned. If DataList is null,
            // the lifted comparison is false and nothing is refused.
            if (oResponse.DataList?["MEETING_TYPE_MAIL_OPERATION"].Count == 0)
            {
                moTools.Refuse("No link of a meeting type to a mail operation matches the request.");
            }
            return oResponse;
        }

        /// <summary>The links by the request's filters (MEETING_TYPE_ID, MAIL_OPERATION, ...).</summary>
        public DataResponse GetMeetingTypeOperationLinkList(DataRequest oRequest)
        {
            return moTools.Read(LINK_SQL, "MEETING_TYPE_MAIL_OPERATION", oRequest);
        }
        #endregion

        #region Outside participants
        /// <summary>Mails a one-time code to EMAIL, which must be an outside participant of a meeting.</summary>
        public CEnumerator.ReturnCode GenerateExternalResourceOTP(WrenchOTP oGenerateOTP)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(oGenerateOTP?.EMAIL))
                    return moTools.Refuse("The participant's mail address (EMAIL) is required.");
                // Only a participant row without a USER_ID counts as outside; the trimmed address
                // is used both for this check and for the code.
                if (moData.GetValue("SELECT 1 FROM MEETING_PARTICIPANTS WHERE EMAIL = @EMAIL AND USER_ID IS NULL", new Dictionary<string, object> { { "@EMAIL", oGenerateOTP.EMAIL.Trim() } }) == null)
                    return moTools.Refuse(oGenerateOTP.EMAIL + " is no outside participant of a meeting.");
                new CAccessControl(ref moBaton).IssueOTP(null, oGenerateOTP.EMAIL.Trim());
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// The meeting (with its type) and its participants, for a participant's session. A meeting
        /// that does not list the session's address throws, which the gateway reports as a failure.
        /// </summary>
        public DataResponse GetMeetingDetailsForExternalResource(GetMeetingDeatils oRequest)
        {
            // Passes bThrow true, so a meeting the session may not open raises
            // UnauthorizedAccessException before either query runs.
            OpenMeeting(oRequest.MEETING_ID, true);
            // Two statements in one call fill the tables MEETING and MEETING_PARTICIPANTS.
            // IS_OUTSIDE is 1 for a row without USER_ID and 0 otherwise.
            return new DataResponse() { DataList = moTools.DataSetToList(moData.GetDataSet(
                "SELECT M.MEETING_ID, M.MEETING_TYPE_ID, T.MEETING_TYPE_NAME, M.TITLE, M.AGENDA, M.VENUE, M.START_ON, M.END_ON FROM MEETINGS M " +
                "LEFT JOIN MEETING_TYPES T ON T.MEETING_TYPE_ID = M.MEETING_TYPE_ID WHERE M.MEETING_ID = @MEETING_ID; " +
                "SELECT PARTICIPANT_NAME, EMAIL, USER_ID IS NULL AS IS_OUTSIDE FROM MEETING_PARTICIPANTS WHERE MEETING_ID = @MEETING_ID ORDER BY PARTICIPANT_NAME",
                new Dictionary<string, object> { { "@MEETING_ID", oRequest.MEETING_ID } }, "MEETING", "MEETING_PARTICIPANTS")) };
        }

        /// <summary>
        /// Records a minute of the participant's meeting (or changes the minute MINUTE_ID of it; the
        /// values left empty stay) and hands back the mails that the meeting type's MINUTES operation
        /// sends to the participants (MAIL_DETAILS) with the meeting's minutes (MINUTES).
        /// </summary>
        public CEnumerator.ReturnCode ManageMinuteForExternalResource(Minutes oMinutes, out DataSet dsMailDetails)
        {
            // Stays null on every refusal, so callers get mail details only on Success.
            dsMailDetails = null;
            try
            {
                // OpenMeeting has already recorded the refusal when it returns false.
                if (!OpenMeeting(oMinutes.MEETING_ID, false)) return CEnumerator.ReturnCode.Failure;
                // One dictionary serves the update or insert and then the mail query; @BY is the
                // participant's address from the session, not a user id.
                Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@MEETING_ID", oMinutes.MEETING_ID }, { "@ID", oMinutes.MINUTE_ID },
                    { "@TEXT", oMinutes.MINUTE_TEXT }, { "@ACTION_BY", oMinutes.ACTION_BY }, { "@DUE_DATE", oMinutes.DUE_DATE }, { "@BY", moBaton.Session.AuthenticationId },
                    { "@OPERATION", MINUTES_OPERATION } };
                if (oMinutes.MINUTE_ID != null)
                {
                    // COALESCE keeps the stored value for each null input. Matching MEETING_ID as
                    // well means a minute of another meeting counts as not found (0 rows) rather
                    // than being changed.
                    if (moData.Execute("UPDATE MEETING_MINUTES SET MINUTE_TEXT = COALESCE(@TEXT, MINUTE_TEXT), ACTION_BY = COALESCE(@ACTION_BY, ACTION_BY), " +
                        "DUE_DATE = COALESCE(@DUE_DATE, DUE_DATE), UPDATED_ON = datetime('now') WHERE MINUTE_ID = @ID AND MEETING_ID = @MEETING_ID", dicValues) == 0)
                        return moTools.Refuse("Meeting " + oMinutes.MEETING_ID + " has no minute " + oMinutes.MINUTE_ID + ".");
                }
                else if (string.IsNullOrWhiteSpace(oMinutes.MINUTE_TEXT))
                {
                    return moTools.Refuse("The minute (MINUTE_TEXT) is required.");
                }
                else
                {
                    oMinutes.MINUTE_ID = Convert.ToInt64(moData.GetValue("INSERT INTO MEETING_MINUTES (MEETING_ID, MINUTE_TEXT, ACTION_BY, DUE_DATE, RECORDED_BY, RECORDED_ON) " +
                        "VALUES (@MEETING_ID, @TEXT, @ACTION_BY, @DUE_DATE, @BY, datetime('now')) RETURNING MINUTE_ID", dicValues));
                }
                // MAIL_TO joins every participant's address with ';', the recorder's included. A
                // meeting type without a MINUTES link gives MAIL_DETAILS no rows, while MINUTES is
                // still filled with all minutes of the meeting.
                dsMailDetails = moData.GetDataSet("SELECT M.MEETING_ID, M.TITLE, L.MAIL_OPERATION, " +
                    "(SELECT group_concat(P.EMAIL, ';') FROM MEETING_PARTICIPANTS P WHERE P.MEETING_ID = M.MEETING_ID) AS MAIL_TO, L.MAIL_SUBJECT, L.MAIL_BODY " +
                    "FROM MEETINGS M JOIN MEETING_TYPE_MAIL_OPERATION L ON L.MEETING_TYPE_ID = M.MEETING_TYPE_ID WHERE M.MEETING_ID = @MEETING_ID AND L.MAIL_OPERATION = @OPERATION; " +
                    MINUTES_SQL, dicValues, "MAIL_DETAILS", "MINUTES");
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The minutes of the participant's meeting (the one MINUTE_ID when given), oldest first.</summary>
        public DataResponse GetMinuteDetailsForExternalResource(GetMinute oRequest)
        {
            // The refusal is recorded by OpenMeeting; the caller gets an empty response.
            if (!OpenMeeting(oRequest.MEETING_ID, false)) return new DataResponse();
            DataRequest oFilter = new DataRequest();
            // Only MINUTE_ID is taken from the request as a filter; the meeting is bound by
            // @MEETING_ID.
            if (oRequest.MINUTE_ID != null) oFilter.objectProperties.Add(new ObjectProperty() { PROPERTY = "MINUTE_ID", PROPERTY_VALUE = oRequest.MINUTE_ID });
            return moTools.Read(MINUTES_SQL, "MINUTES", oFilter, new Dictionary<string, object> { { "@MEETING_ID", oRequest.MEETING_ID } });
        }

        /// <summary>
        /// Tells whether the meeting lists the session's address as a participant; else refuses, or
        /// with bThrow throws (for the caller whose failures are exceptions).
        /// </summary>
        private bool OpenMeeting(long? lMeetingId, bool bThrow)
        {
            // Any listed participant whose EMAIL equals the session's AuthenticationId passes,
            // whether or not the participant has a USER_ID; the address is compared as it stands,
            // without trimming.
            string sProblem = null;
            if (lMeetingId == null) sProblem = "The meeting (MEETING_ID) is required.";
            else if (moData.GetValue("SELECT 1 FROM MEETING_PARTICIPANTS WHERE MEETING_ID = @ID AND EMAIL = @EMAIL",
                new Dictionary<string, object> { { "@ID", lMeetingId }, { "@EMAIL", moBaton.Session.AuthenticationId } }) == null) sProblem = "Meeting " + lMeetingId + " is not open to this session.";
            // With bThrow the refusal is not recorded; the exception carries the message instead.
            if (sProblem != null && bThrow) throw new UnauthorizedAccessException(sProblem);
            if (sProblem != null) moTools.Refuse(sProblem);
            return sProblem == null;
        }
        #endregion
    }
}
