/*
 * Keeps the vendor side of purchasing: self-registration of vendors, staff decisions on it, and
 * prequalification questionnaires with their answers. A vendor first gets a one-time code, sets a
 * password of registration or prequalification type with it, and then submits a registration
 * checked against that password. Each state change runs only after a status check through InState:
 * registrations move from SUBMITTED to CERTIFIED or REJECTED, prequalifications from DRAFT to
 * PUBLISHED, and a vendor's answers from SUBMITTED to APPROVED or REJECTED. Refusals go through
 * moTools and the public methods report ProcessSuccess or ProcessFailure. Vendor calls are keyed
 * by the session's AuthenticationId, staff calls record the session's UserId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.VendorManagement;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Vendor management. Vendors register themselves with a one-time code and a password; staff
    /// certify (which makes the vendor) or reject the registrations, and the users of the
    /// notification pool are told of new ones. Staff publish prequalifications, whose questions
    /// vendors answer with their credentials, and decide the answers. Vendors act through the
    /// session their credentials opened (CSession.AuthenticationId), staff through a user's session.
    /// </summary>
    public class CVendorManagement
    {
        /// <summary>
        /// Credential type stored with a registration password; GetAuthenticationStatus repeats the
        /// literal 83 in its SQL, so both must change together.
        /// </summary>
        private const int REGISTRATION_CREDENTIAL = 83;
        /// <summary>
        /// Credential type stored with a prequalification password; GetAuthenticationStatus repeats
        /// the literal 85 in its SQL.
        /// </summary>
        private const int PREQUALIFICATION_CREDENTIAL = 85;
        /// <summary>
        /// Each prequalification with its questions, a row a question; the LEFT JOIN keeps a
        /// prequalification without questions as one row with null question columns.
        /// GetVendorPrequalificationDetails wraps it as a subquery.
        /// </summary>
        private const string PREQUALIFICATION_QUESTIONS = "SELECT P.*, D.PREQUALIFICATION_DTL_ID, D.QUESTION FROM VENDOR_PREQUALIFICATION P " +
            "LEFT JOIN VENDOR_PREQUALIFICATION_DTL D ON D.PREQUALIFICATION_ID = P.PREQUALIFICATION_ID";

        private CBaton moBaton;
        /// <summary>
        /// One data access object serves every statement of this instance.
        /// </summary>
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;
        private CAccessControl moAccessControl;

        /// <summary>
        /// The tools and the access control get the same baton as this class, so they see the
        /// caller's session.
        /// </summary>
        public CVendorManagement(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
            moAccessControl = new CAccessControl(ref oBaton);
        }

        #region Checks
        /// <summary>
        /// Passes when sSql finds a status equal to sExpected; else refuses with sNotFound, or with
        /// sWrongState filled with the status found.
        /// </summary>
        private bool InState(string sSql, Dictionary<string, object> dicParameters, string sExpected, string sNotFound, string sWrongState)
        {
            // The cast gives null both when no row is found and when the value is not a string,
            // and both take the not-found branch.
            string sStatus = moData.GetValue(sSql, dicParameters) as string;
            // Only one of the two refusals is raised, or none when the status matches.
            if (sStatus == null)
            {
                moTools.Refuse(sNotFound);
            }
            else if (sStatus != sExpected)
            {
                // A found status of CERTIFIED against an expected SUBMITTED reads "The
                // registration is certified already."
                moTools.Refuse(string.Format(sWrongState, sStatus.ToLowerInvariant()));
            }
            // The comparison is exact and case-sensitive, so a stored status must be upper case to
            // match.
            return sStatus == sExpected;
        }

        /// <summary>Passes a registration with this id (the session vendor's own when bOwn) that awaits a decision.</summary>
        private bool IsSubmitted(int? iRegistrationId, bool bOwn)
        {
            // With @OWN = 0 any registration matches, which staff decisions use; with @OWN = 1
            // another vendor's registration reads as not found rather than as a wrong state.
            return InState("SELECT STATUS FROM VENDOR_REGISTRATION WHERE VENDOR_REGISTRATION_ID = @REG AND (@OWN = 0 OR AUTHENTICATION_ID = @AUTH)",
                new Dictionary<string, object> { { "@REG", iRegistrationId }, { "@OWN", bOwn ? 1 : 0 }, { "@AUTH", moBaton.Session.AuthenticationId } },
                "SUBMITTED", "No vendor registration has this id.", "The registration is {0} already.");
        }

        /// <summary>Passes a prequalification that is still a draft.</summary>
        private bool IsDraft(VendorPrequalificationHeader oHeader)
        {
            // A null header gives a null id, which finds no row and refuses with the not-found
            // text.
            return InState("SELECT STATUS FROM VENDOR_PREQUALIFICATION WHERE PREQUALIFICATION_ID = @ID", new Dictionary<string, object> { { "@ID", oHeader?.PREQUALIFICATION_ID } },
                "DRAFT", "No prequalification has this id.", "The prequalification is {0} and can no longer be changed.");
        }

        /// <summary>A read; a detail read (sNotFound given) that finds no row is refused.</summary>
        private DataResponse ReadRows(string sSql, string sTableName, DataRequest oRequest, string sNotFound = null)
        {
            DataResponse oResponse = moTools.Read(sSql, sTableName, oRequest);
            // A null DataList is passed back unchanged; only a read that worked but returned no
            // row in the named table is refused.
            if (sNotFound != null && oResponse.DataList != null && oResponse.DataList[sTableName].Count == 0)
            {
                moTools.Refuse(sNotFound);
            }
            return oResponse;
        }
        #endregion

        #region Codes and passwords
        /// <summary>Mails a one-time code to the address in UserName, for setting a registration password.</summary>
        public CEnumerator.ReturnCode GenerateVendorRegistrationOTP(WrenchOTP oGenerateOTP)
        {
            // Both code requests issue the same kind of code; which password it sets is chosen
            // only when the password is created.
            return IssueCode(oGenerateOTP);
        }

        /// <summary>Mails a one-time code to the address in UserName, for setting a prequalification password.</summary>
        public CEnumerator.ReturnCode GenerateVendorPrequalificationOTP(WrenchOTP oWrenchOTP)
        {
            return IssueCode(oWrenchOTP);
        }

        /// <summary>Sets the registration password (type 83) of the address that the code was sent to.</summary>
        public CEnumerator.ReturnCode CreateVendorRegistrationPassword(OTPAuthentication oOtpAuthentication)
        {
            return SetPassword(oOtpAuthentication, REGISTRATION_CREDENTIAL);
        }

        /// <summary>Sets the prequalification password (type 85) of the address that the code was sent to.</summary>
        public CEnumerator.ReturnCode CreateVendorPrequalificationPassword(OTPAuthentication oOTPAuthentication)
        {
            return SetPassword(oOTPAuthentication, PREQUALIFICATION_CREDENTIAL);
        }

        /// <summary>
        /// Shared by both code requests; it refuses a missing address before asking the access
        /// control to issue and send the code.
        /// </summary>
        private CEnumerator.ReturnCode IssueCode(WrenchOTP oRequest)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(oRequest?.UserName))
                {
                    return moTools.Refuse("The mail address (UserName) is required.");
                }
                // The first argument is passed as null; the address alone identifies who gets the
                // code.
                moAccessControl.IssueOTP(null, oRequest.UserName);
                return CEnumerator.ReturnCode.ProcessSuccess;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Checks the code sent to AUTHENTICATION_ID, then stores the password for credentials of type iType.</summary>
        private CEnumerator.ReturnCode SetPassword(OTPAuthentication oRequest, int iType)
        {
            try
            {
                // The password is only checked for null or empty, so a password of spaces passes.
                if (string.IsNullOrWhiteSpace(oRequest?.AUTHENTICATION_ID) || string.IsNullOrEmpty(oRequest.PASSWORD))
                {
                    return moTools.Refuse("The authentication id and the password are required.");
                }
                // The code is checked before anything is stored, so no password can be set without
                // the mailed code; a wrong code returns ProcessFailure with no refusal of its own
                // here.
                if (!moAccessControl.CheckOTP(oRequest.AUTHENTICATION_ID, oRequest.OTP))
                {
                    return CEnumerator.ReturnCode.ProcessFailure;
                }
                // The same address can hold both types, each set separately through this method.
                moAccessControl.SetVendorCredential(oRequest.AUTHENTICATION_ID, oRequest.PASSWORD, iType);
                return CEnumerator.ReturnCode.ProcessSuccess;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Registration
        /// <summary>
        /// One dictionary serves the lookup, the insert and the update of a registration; each
        /// statement uses only the keys it names.
        /// </summary>
        private static Dictionary<string, object> HeaderValues(VendorRegistrationHeader oHeader, string sAuthenticationId)
        {
            return new Dictionary<string, object> { { "@REG", oHeader.VENDOR_REGISTRATION_ID }, { "@AUTH", sAuthenticationId }, { "@NAME", oHeader.VENDOR_NAME },
                { "@ADDRESS", oHeader.ADDRESS }, { "@CONTACT", oHeader.CONTACT_PERSON }, { "@PHONE", oHeader.PHONE } };
        }

        /// <summary>
        /// Submits a registration for the address whose registration password is given, unless the
        /// address has one that is not rejected. The new id goes back on the header, and the users
        /// of the notification pool are mailed.
        /// </summary>
        public CEnumerator.ReturnCode CreateVendorRegistration(VendorRegistration oRegistration)
        {
            try
            {
                VendorAuthentication oAuthentication = oRegistration.vendorAuthentication;
                VendorRegistrationHeader oHeader = oRegistration.vendorRegistrationHeader;
                // The password must be of registration type; a prequalification password for the
                // same address does not pass.
                if (oAuthentication == null || !moAccessControl.CheckVendorCredential(oAuthentication.AUTHENTICATION_ID, oAuthentication.PASSWORD, REGISTRATION_CREDENTIAL))
                {
                    return moTools.Refuse("The authentication id or password is wrong: set a password with the code mailed to the address first.");
                }
                if (string.IsNullOrWhiteSpace(oHeader?.VENDOR_NAME))
                {
                    return moTools.Refuse("The vendor name is required.");
                }
                Dictionary<string, object> dicValues = HeaderValues(oHeader, oAuthentication.AUTHENTICATION_ID);
                // Only a registration not REJECTED blocks a new one, so after a rejection the
                // address can submit again as a new row.
                if (moData.GetValue("SELECT VENDOR_REGISTRATION_ID FROM VENDOR_REGISTRATION WHERE AUTHENTICATION_ID = @AUTH AND STATUS <> 'REJECTED'", dicValues) != null)
                {
                    return moTools.Refuse("This address has a registration already; edit it with its credentials.");
                }
                // RETURNING hands back the new id, which is written onto the caller's header and
                // used in the mails below.
                oHeader.VENDOR_REGISTRATION_ID = Convert.ToInt32(moData.GetValue(
                    "INSERT INTO VENDOR_REGISTRATION (AUTHENTICATION_ID, VENDOR_NAME, ADDRESS, CONTACT_PERSON, PHONE, STATUS, SUBMITTED_ON) " +
                    "VALUES (@AUTH, @NAME, @ADDRESS, @CONTACT, @PHONE, 'SUBMITTED', datetime('now')) RETURNING VENDOR_REGISTRATION_ID", dicValues));
                // The join filters again for active users with a mail address, since a pool member
                // can change after being added.
                foreach (DataRow oUser in moData.GetDataSet("SELECT U.EMAIL FROM VENDOR_REGISTRATION_NOTIFICATION_POOL P JOIN USERS U ON U.USER_ID = P.USER_ID " +
                    "WHERE U.IS_ACTIVE = 1 AND U.EMAIL IS NOT NULL").Tables[0].Rows)
                {
                    // The registration row is already stored here; an exception from a mail goes
                    // to the catch and is refused, while the row stays.
                    moTools.SendMail((string)oUser["EMAIL"], "New vendor registration", "The vendor " + oHeader.VENDOR_NAME + " (" + oAuthentication.AUTHENTICATION_ID +
                        ") submitted registration " + oHeader.VENDOR_REGISTRATION_ID + " for review.");
                }
                return CEnumerator.ReturnCode.ProcessSuccess;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The signed-in vendor changes its own registration while it awaits a decision.</summary>
        public CEnumerator.ReturnCode ManageVendorRegistration(VendorRegistration oRegistration)
        {
            try
            {
                VendorRegistrationHeader oHeader = oRegistration.vendorRegistrationHeader;
                if (string.IsNullOrWhiteSpace(oHeader?.VENDOR_NAME))
                {
                    return moTools.Refuse("The vendor name is required.");
                }
                // The owner check uses the session's AuthenticationId, so a vendor can only change
                // its own registration and only while SUBMITTED.
                if (!IsSubmitted(oHeader.VENDOR_REGISTRATION_ID, true))
                {
                    return CEnumerator.ReturnCode.ProcessFailure;
                }
                // The update is keyed by id alone; ownership and status were settled by
                // IsSubmitted just before.
                moData.Execute("UPDATE VENDOR_REGISTRATION SET VENDOR_NAME = @NAME, ADDRESS = @ADDRESS, CONTACT_PERSON = @CONTACT, PHONE = @PHONE WHERE VENDOR_REGISTRATION_ID = @REG",
                    HeaderValues(oHeader, moBaton.Session.AuthenticationId));
                return CEnumerator.ReturnCode.ProcessSuccess;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Staff certify a submitted registration, which makes its vendor.</summary>
        public CEnumerator.ReturnCode CertifyVendorRegistration(VendorRegistrationDecision oDecision)
        {
            return Decide(oDecision, "CERTIFIED");
        }

        /// <summary>Staff reject a submitted registration.</summary>
        public CEnumerator.ReturnCode RejectVendorRegistration(VendorRegistrationDecision oDecision)
        {
            return Decide(oDecision, "REJECTED");
        }

        /// <summary>
        /// Both decisions share this path; only a SUBMITTED registration can be decided, so each
        /// registration is decided once.
        /// </summary>
        private CEnumerator.ReturnCode Decide(VendorRegistrationDecision oDecision, string sStatus)
        {
            try
            {
                // Staff decide any registration, so the owner check is off.
                if (!IsSubmitted(oDecision.VENDOR_REGISTRATION_ID, false))
                {
                    return CEnumerator.ReturnCode.ProcessFailure;
                }
                Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@REG", oDecision.VENDOR_REGISTRATION_ID }, { "@STATUS", sStatus },
                    { "@REMARKS", oDecision.REMARKS }, { "@USER", moBaton.Session.UserId } };
                moData.Execute("UPDATE VENDOR_REGISTRATION SET STATUS = @STATUS, REMARKS = @REMARKS, DECIDED_BY = @USER, DECIDED_ON = datetime('now') WHERE VENDOR_REGISTRATION_ID = @REG", dicValues);
                // Since the status check allows one decision, a registration makes at most one
                // VENDORS row by this path.
                if (sStatus == "CERTIFIED")
                {
                    // The vendor's EMAIL is copied from the registration's AUTHENTICATION_ID, the
                    // address the codes were sent to.
                    moData.Execute("INSERT INTO VENDORS (VENDOR_NAME, EMAIL, VENDOR_REGISTRATION_ID, CREATED_ON) " +
                        "SELECT VENDOR_NAME, AUTHENTICATION_ID, VENDOR_REGISTRATION_ID, datetime('now') FROM VENDOR_REGISTRATION WHERE VENDOR_REGISTRATION_ID = @REG", dicValues);
                }
                return CEnumerator.ReturnCode.ProcessSuccess;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Adds (OPERATION_ID 1) an active user with a mail address to the pool told of new registrations, or removes (3) one.</summary>
        public CEnumerator.ReturnCode ManageVendorRegistrationNotificationPool(VendorRegistrationNotificationPool oPool)
        {
            try
            {
                Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@USER", oPool.USER_ID } };
                // The user is checked first so that the pool holds only active users with an
                // address.
                if (oPool.OPERATION_ID == (int)CEnumerator.Operation.Create)
                {
                    if (moData.GetValue("SELECT USER_ID FROM USERS WHERE USER_ID = @USER AND IS_ACTIVE = 1 AND EMAIL IS NOT NULL", dicValues) == null)
                    {
                        return moTools.Refuse("No active user with a mail address has this id.");
                    }
                    // INSERT OR IGNORE lets adding a user already in the pool succeed without a
                    // second row.
                    moData.Execute("INSERT OR IGNORE INTO VENDOR_REGISTRATION_NOTIFICATION_POOL (USER_ID) VALUES (@USER)", dicValues);
                    return CEnumerator.ReturnCode.ProcessSuccess;
                }
                if (oPool.OPERATION_ID == (int)CEnumerator.Operation.Remove)
                {
                    // A delete that removes no row is refused, so removing a user not in the pool
                    // fails.
                    return moData.Execute("DELETE FROM VENDOR_REGISTRATION_NOTIFICATION_POOL WHERE USER_ID = @USER", dicValues) > 0
                        ? CEnumerator.ReturnCode.ProcessSuccess : moTools.Refuse("The user is not in the notification pool.");
                }
                return moTools.Refuse("The operation (OPERATION_ID) must be 1 to add a user or 3 to remove one.");
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Registration reads
        public DataResponse GetVendorRegistrationList(DataRequest oRequest)
        {
            return ReadRows("SELECT VENDOR_REGISTRATION_ID, AUTHENTICATION_ID, VENDOR_NAME, STATUS, SUBMITTED_ON, DECIDED_ON FROM VENDOR_REGISTRATION", "VENDOR_REGISTRATION", oRequest);
        }

        public DataResponse GetVendorRegistrationDetails(DataRequest oRequest)
        {
            // A details read that finds nothing is refused, while the list reads return an empty
            // table.
            return ReadRows("SELECT * FROM VENDOR_REGISTRATION", "VENDOR_REGISTRATION", oRequest, "No vendor registration matches the request.");
        }

        /// <summary>The number of registrations in each status.</summary>
        public DataResponse GetVendorRegisterIndexInfo(DataRequest oRequest)
        {
            // A status with no registration has no row, so callers should treat a missing status
            // as zero.
            return ReadRows("SELECT STATUS, COUNT(*) AS REGISTRATION_COUNT FROM VENDOR_REGISTRATION GROUP BY STATUS", "VENDOR_REGISTER_INDEX", oRequest);
        }

        public DataResponse GetVendorRegistrationNotificationPool(DataRequest oRequest)
        {
            return ReadRows("SELECT P.USER_ID, U.USER_NAME, U.EMAIL FROM VENDOR_REGISTRATION_NOTIFICATION_POOL P JOIN USERS U ON U.USER_ID = P.USER_ID",
                "VENDOR_REGISTRATION_NOTIFICATION_POOL", oRequest);
        }

        /// <summary>The vendors made by certified registrations.</summary>
        public DataResponse GetVendorList(DataRequest oRequest)
        {
            return ReadRows("SELECT * FROM VENDORS", "VENDORS", oRequest);
        }

        /// <summary>The signed-in vendor's own registrations.</summary>
        public DataResponse GetRegistrationDetailsVendor(DataAuthenticationRequest oRequest)
        {
            // The session's AuthenticationId is always applied, so request filters can narrow but
            // never widen to other vendors.
            return moTools.Read("SELECT * FROM VENDOR_REGISTRATION WHERE AUTHENTICATION_ID = @AUTH", "VENDOR_REGISTRATION", oRequest,
                new Dictionary<string, object> { { "@AUTH", moBaton.Session.AuthenticationId } });
        }

        /// <summary>Whether the address has its passwords set, and the status of its latest registration: no sign-in needed.</summary>
        public DataResponse GetAuthenticationStatus(DataAuthenticationRequest oRequest)
        {
            if (string.IsNullOrWhiteSpace(oRequest?.AUTHENTICATION_ID))
            {
                moTools.Refuse("The authentication id is required.");
                return new DataResponse();
            }
            // EXISTS yields 1 or 0; the status comes from the registration with the highest id and
            // is null when the address has none. The address comes from the request, not a
            // session.
            return moTools.Read("SELECT @AUTH AS AUTHENTICATION_ID, " +
                "EXISTS (SELECT 1 FROM VENDOR_CREDENTIAL WHERE AUTHENTICATION_ID = @AUTH AND CREDENTIAL_TYPE = 83) AS REGISTRATION_PASSWORD_SET, " +
                "EXISTS (SELECT 1 FROM VENDOR_CREDENTIAL WHERE AUTHENTICATION_ID = @AUTH AND CREDENTIAL_TYPE = 85) AS PREQUALIFICATION_PASSWORD_SET, " +
                "(SELECT STATUS FROM VENDOR_REGISTRATION WHERE AUTHENTICATION_ID = @AUTH ORDER BY VENDOR_REGISTRATION_ID DESC LIMIT 1) AS REGISTRATION_STATUS",
                "AUTHENTICATION_STATUS", oRequest, new Dictionary<string, object> { { "@AUTH", oRequest.AUTHENTICATION_ID } });
        }
        #endregion

        #region Prequalification
        /// <summary>Refuses a prequalification without a title or with a question without text.</summary>
        private bool IsComplete(VendorPrequalificationInfo oInfo)
        {
            // A null header gives a null title and is refused here, so later steps can use the
            // header.
            if (string.IsNullOrWhiteSpace(oInfo.vendorPrequalificationHeader?.TITLE))
            {
                moTools.Refuse("The prequalification's title is required.");
                return false;
            }
            // Null details count as no questions; a null item in the list has no text and is
            // refused.
            if ((oInfo.vendorPrequalificationDetails ?? new List<VendorPrequalificationDetail>()).Any(x => string.IsNullOrWhiteSpace(x?.QUESTION)))
            {
                moTools.Refuse("Every question needs its text.");
                return false;
            }
            return true;
        }

        /// <summary>Writes the header's title and description and, when questions are given, replaces the questions.</summary>
        private void WritePrequalification(VendorPrequalificationInfo oInfo)
        {
            VendorPrequalificationHeader oHeader = oInfo.vendorPrequalificationHeader;
            // The title is written again after the insert, so create and update share this one
            // writer.
            moData.Execute("UPDATE VENDOR_PREQUALIFICATION SET TITLE = @TITLE, DESCRIPTION = @DESCRIPTION WHERE PREQUALIFICATION_ID = @ID",
                new Dictionary<string, object> { { "@ID", oHeader.PREQUALIFICATION_ID }, { "@TITLE", oHeader.TITLE }, { "@DESCRIPTION", oHeader.DESCRIPTION } });
            // Leaving the questions null keeps the stored ones; an empty list removes all of them.
            if (oInfo.vendorPrequalificationDetails == null)
            {
                return;
            }
            // Replacing deletes and reinserts, so every question gets a new id. Only drafts are
            // written, and answers need a published prequalification, so no answers point to the
            // old ids.
            moData.Execute("DELETE FROM VENDOR_PREQUALIFICATION_DTL WHERE PREQUALIFICATION_ID = @ID", new Dictionary<string, object> { { "@ID", oHeader.PREQUALIFICATION_ID } });
            foreach (VendorPrequalificationDetail oDetail in oInfo.vendorPrequalificationDetails)
            {
                // Each new id is written back on its detail for the caller.
                oDetail.PREQUALIFICATION_DTL_ID = Convert.ToInt32(moData.GetValue("INSERT INTO VENDOR_PREQUALIFICATION_DTL (PREQUALIFICATION_ID, QUESTION) VALUES (@ID, @QUESTION) RETURNING PREQUALIFICATION_DTL_ID",
                    new Dictionary<string, object> { { "@ID", oHeader.PREQUALIFICATION_ID }, { "@QUESTION", oDetail.QUESTION } }));
            }
        }

        /// <summary>Staff create a draft prequalification with its questions; the new id goes back on the header.</summary>
        public CEnumerator.ReturnCode CreatePrequalificationDetails(VendorPrequalificationInfo oInfo)
        {
            try
            {
                if (!IsComplete(oInfo))
                {
                    return CEnumerator.ReturnCode.ProcessFailure;
                }
                // The id must be on the header before WritePrequalification, which keys its update
                // and its questions by it.
                oInfo.vendorPrequalificationHeader.PREQUALIFICATION_ID = Convert.ToInt32(moData.GetValue(
                    "INSERT INTO VENDOR_PREQUALIFICATION (TITLE, STATUS, CREATED_BY, CREATED_ON) VALUES (@TITLE, 'DRAFT', @USER, datetime('now')) RETURNING PREQUALIFICATION_ID",
                    new Dictionary<string, object> { { "@TITLE", oInfo.vendorPrequalificationHeader.TITLE }, { "@USER", moBaton.Session.UserId } }));
                // This fills in the description and the questions of the new draft.
                WritePrequalification(oInfo);
                return CEnumerator.ReturnCode.ProcessSuccess;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Runs a staff change on a prequalification that is still a draft.</summary>
        private CEnumerator.ReturnCode ChangeDraft(VendorPrequalificationHeader oHeader, Action fnChange)
        {
            try
            {
                // A published prequalification fails here with "The prequalification is published
                // and can no longer be changed."
                if (!IsDraft(oHeader))
                {
                    return CEnumerator.ReturnCode.ProcessFailure;
                }
                fnChange();
                return CEnumerator.ReturnCode.ProcessSuccess;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Staff change a draft prequalification.</summary>
        public CEnumerator.ReturnCode UpdatePrequalificationDetails(VendorPrequalificationInfo oInfo)
        {
            // Completeness is checked before the draft state, so an incomplete change is refused
            // without a status read.
            return IsComplete(oInfo) ? ChangeDraft(oInfo.vendorPrequalificationHeader, () => WritePrequalification(oInfo)) : CEnumerator.ReturnCode.ProcessFailure;
        }

        /// <summary>Staff remove a draft prequalification with its questions.</summary>
        public CEnumerator.ReturnCode RemovePrequalificationDetails(VendorPrequalificationInfo oInfo)
        {
            // Questions are deleted before the header they belong to, both in one call.
            return ChangeDraft(oInfo.vendorPrequalificationHeader, () => moData.Execute(
                "DELETE FROM VENDOR_PREQUALIFICATION_DTL WHERE PREQUALIFICATION_ID = @ID; DELETE FROM VENDOR_PREQUALIFICATION WHERE PREQUALIFICATION_ID = @ID",
                new Dictionary<string, object> { { "@ID", oInfo.vendorPrequalificationHeader.PREQUALIFICATION_ID } }));
        }

        /// <summary>Staff publish a draft prequalification: vendors can then see and answer it.</summary>
        public CEnumerator.ReturnCode PublishPrequalificationDetails(VendorPrequalificationHeader oHeader)
        {
            // Publishing is one-way: no method here sets a prequalification back to DRAFT, so
            // after this call every change through ChangeDraft is refused.
            return ChangeDraft(oHeader, () => moData.Execute("UPDATE VENDOR_PREQUALIFICATION SET STATUS = 'PUBLISHED', PUBLISHED_ON = datetime('now') WHERE PREQUALIFICATION_ID = @ID",
                new Dictionary<string, object> { { "@ID", oHeader.PREQUALIFICATION_ID } }));
        }

        public DataResponse GetPrequalificationList(DataRequest oRequest)
        {
            return ReadRows("SELECT * FROM VENDOR_PREQUALIFICATION", "VENDOR_PREQUALIFICATION", oRequest);
        }

        /// <summary>A prequalification with its questions, a row a question.</summary>
        public DataResponse GetPrequalificationDetails(DataRequest oRequest)
        {
            // A prequalification without questions gives one row with a null question, so it still
            // counts as found.
            return ReadRows(PREQUALIFICATION_QUESTIONS, "VENDOR_PREQUALIFICATION", oRequest, "No prequalification matches the request.");
        }
        #endregion

        #region Vendors' answers
        /// <summary>The questions of published prequalifications with the signed-in vendor's answers and their status.</summary>
        public DataResponse GetVendorPrequalificationDetails(DataAuthenticationRequest oRequest)
        {
            // Only published prequalifications are shown; a question the vendor has not answered
            // has a null ANSWER, and REQUEST_STATUS stays null until its first answer.
            return moTools.Read("SELECT Q.*, A.ANSWER, R.STATUS AS REQUEST_STATUS, R.REMARKS FROM (" + PREQUALIFICATION_QUESTIONS + ") Q " +
                "LEFT JOIN VENDOR_PREQUALIFICATION_ANSWER A ON A.PREQUALIFICATION_DTL_ID = Q.PREQUALIFICATION_DTL_ID AND A.AUTHENTICATION_ID = @AUTH " +
                "LEFT JOIN VENDOR_PREQUALIFICATION_REQUEST R ON R.PREQUALIFICATION_ID = Q.PREQUALIFICATION_ID AND R.AUTHENTICATION_ID = @AUTH WHERE Q.STATUS = 'PUBLISHED'",
                "VENDOR_PREQUALIFICATION", oRequest, new Dictionary<string, object> { { "@AUTH", moBaton.Session.AuthenticationId } });
        }

        /// <summary>
        /// The signed-in vendor answers a question of a published prequalification, or changes its
        /// answer, until staff have decided its answers to that prequalification.
        /// </summary>
        public CEnumerator.ReturnCode ManagePrequalificationRequest(VendorPrequalification oPrequalification)
        {
            try
            {
                VendorPrequalificationDetail oDetail = oPrequalification.vendorPrequalificationDetail;
                // An answer of spaces is refused the same as a missing one.
                if (string.IsNullOrWhiteSpace(oDetail?.ANSWER))
                {
                    return moTools.Refuse("The answer is required.");
                }
                Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@DTL", oDetail.PREQUALIFICATION_DTL_ID }, { "@ANSWER", oDetail.ANSWER },
                    { "@AUTH", moBaton.Session.AuthenticationId } };
                // The second check runs only when the first passes. COALESCE turns a missing
                // request into SUBMITTED, so a vendor's first answer passes and the empty
                // not-found text is never reached; APPROVED or REJECTED answers block further
                // changes.
                if (!InState("SELECT P.STATUS FROM VENDOR_PREQUALIFICATION_DTL D JOIN VENDOR_PREQUALIFICATION P ON P.PREQUALIFICATION_ID = D.PREQUALIFICATION_ID WHERE D.PREQUALIFICATION_DTL_ID = @DTL",
                        dicValues, "PUBLISHED", "No prequalification question has this id.", "The prequalification is a {0}, not open for answers.") ||
                    !InState("SELECT COALESCE((SELECT R.STATUS FROM VENDOR_PREQUALIFICATION_REQUEST R JOIN VENDOR_PREQUALIFICATION_DTL D ON D.PREQUALIFICATION_ID = R.PREQUALIFICATION_ID " +
                        "WHERE D.PREQUALIFICATION_DTL_ID = @DTL AND R.AUTHENTICATION_ID = @AUTH), 'SUBMITTED')", dicValues, "SUBMITTED", "", "Your answers are {0} and can no longer be changed."))
                {
                    return CEnumerator.ReturnCode.ProcessFailure;
                }
                // The first answer to a prequalification makes the vendor's request as SUBMITTED;
                // later answers only refresh SUBMITTED_ON and leave the status alone. The answer
                // is inserted, or replaced when the vendor answered that question before.
                // Answering question 7 and then question 8 of the same prequalification keeps one
                // request row and two answers.
                moData.Execute("INSERT INTO VENDOR_PREQUALIFICATION_REQUEST (PREQUALIFICATION_ID, AUTHENTICATION_ID, STATUS, SUBMITTED_ON) " +
                    "SELECT PREQUALIFICATION_ID, @AUTH, 'SUBMITTED', datetime('now') FROM VENDOR_PREQUALIFICATION_DTL WHERE PREQUALIFICATION_DTL_ID = @DTL " +
                    "ON CONFLICT (PREQUALIFICATION_ID, AUTHENTICATION_ID) DO UPDATE SET SUBMITTED_ON = excluded.SUBMITTED_ON; " +
                    "INSERT INTO VENDOR_PREQUALIFICATION_ANSWER (PREQUALIFICATION_DTL_ID, AUTHENTICATION_ID, ANSWER) VALUES (@DTL, @AUTH, @ANSWER) " +
                    "ON CONFLICT (PREQUALIFICATION_DTL_ID, AUTHENTICATION_ID) DO UPDATE SET ANSWER = excluded.ANSWER", dicValues);
                return CEnumerator.ReturnCode.ProcessSuccess;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Vendors' answers, a row a question, with the status of each vendor's request.</summary>
        public DataResponse GetPrequalificationProcessDetails(DataRequest oRequest)
        {
            // Every question of a prequalification is joined to each vendor's request, so
            // unanswered questions show with a null ANSWER.
            return ReadRows("SELECT R.PREQUALIFICATION_ID, R.AUTHENTICATION_ID, R.STATUS, R.REMARKS, R.SUBMITTED_ON, D.PREQUALIFICATION_DTL_ID, D.QUESTION, A.ANSWER " +
                "FROM VENDOR_PREQUALIFICATION_REQUEST R JOIN VENDOR_PREQUALIFICATION_DTL D ON D.PREQUALIFICATION_ID = R.PREQUALIFICATION_ID " +
                "LEFT JOIN VENDOR_PREQUALIFICATION_ANSWER A ON A.PREQUALIFICATION_DTL_ID = D.PREQUALIFICATION_DTL_ID AND A.AUTHENTICATION_ID = R.AUTHENTICATION_ID",
                "PREQUALIFICATION_REQUEST", oRequest);
        }

        /// <summary>Staff approve or reject (STATUS) a vendor's submitted answers to a prequalification.</summary>
        public CEnumerator.ReturnCode ProcessPrequalificationRequest(ProcessPrequalification oProcess)
        {
            try
            {
                // The decision is upper-cased, so "approved" passes and is stored as APPROVED.
                string sStatus = oProcess.STATUS?.ToUpperInvariant();
                if (sStatus != "APPROVED" && sStatus != "REJECTED")
                {
                    return moTools.Refuse("The decision (STATUS) must be APPROVED or REJECTED.");
                }
                // A null header gives a null id, which finds no request and is refused as no
                // answers sent.
                Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@ID", oProcess.vendorPrequalificationHeader?.PREQUALIFICATION_ID },
                    { "@AUTH", oProcess.AUTHENTICATION_ID }, { "@STATUS", sStatus }, { "@REMARKS", oProcess.REMARKS }, { "@USER", moBaton.Session.UserId } };
                // Only SUBMITTED answers can be decided, so a vendor's answers to a
                // prequalification are decided once and then locked against the vendor's changes.
                if (!InState("SELECT STATUS FROM VENDOR_PREQUALIFICATION_REQUEST WHERE PREQUALIFICATION_ID = @ID AND AUTHENTICATION_ID = @AUTH", dicValues,
                    "SUBMITTED", "This vendor has sent no answers to this prequalification.", "The vendor's answers are {0} already."))
                {
                    return CEnumerator.ReturnCode.ProcessFailure;
                }
                // Remarks are stored with the decision and shown to the vendor through
                // GetVendorPrequalificationDetails.
                moData.Execute("UPDATE VENDOR_PREQUALIFICATION_REQUEST SET STATUS = @STATUS, REMARKS = @REMARKS, DECIDED_BY = @USER, DECIDED_ON = datetime('now') " +
                    "WHERE PREQUALIFICATION_ID = @ID AND AUTHENTICATION_ID = @AUTH", dicValues);
                return CEnumerator.ReturnCode.ProcessSuccess;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion
    }
}
