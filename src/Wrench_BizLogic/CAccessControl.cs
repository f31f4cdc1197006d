using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Wrench_DataContract.AccessControl;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Users, sessions and their tokens, guest sessions and one-time codes. Every gateway call
    /// checks its token here (ManageLogin) before it does its work.
    /// </summary>
    public partial class CAccessControl
    {
        private const string USER_SESSION_TTL = "+30 minutes";
        private const string GUEST_SESSION_TTL = "+10 minutes";
        private const string OTP_TTL = "+10 minutes";
        private const string USER_COLUMNS = "SELECT USER_ID, USER_NAME, EMAIL, PRIVACY_ACCEPTED_ON FROM USERS";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        public CAccessControl(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Session check
        /// <summary>
        /// Passes a token that names a live session and puts that session on the baton, extending
        /// it when expirettl is set. An unknown, ended or expired token is refused, and bNewToken
        /// tells the caller to drop it.
        /// </summary>
        public CEnumerator.ReturnCode ManageLogin(string sToken, ref bool bNewToken, bool expirettl = true,
            CEnumerator.Modules eModule = CEnumerator.Modules.NONE, CEnumerator.SubModules eSubModule = CEnumerator.SubModules.NONE, bool screenLoad = false)
        {
            DataTable dtSession = moData.GetDataSet(
                "SELECT S.USER_ID, S.IS_GUEST, S.AUTHENTICATION_ID FROM SESSIONS S LEFT JOIN USERS U ON U.USER_ID = S.USER_ID " +
                "WHERE S.TOKEN = @TOKEN AND S.ENDED_ON IS NULL AND S.EXPIRES_ON > datetime('now') AND (S.IS_GUEST = 1 OR U.IS_ACTIVE = 1)",
                new Dictionary<string, object> { { "@TOKEN", sToken ?? string.Empty } }).Tables[0];
            if (dtSession.Rows.Count == 0)
            {
                bNewToken = true;
                moBaton.Messages.Add("The session is unknown or has ended. Please sign in again.");
                return CEnumerator.ReturnCode.NotOkay;
            }
            bNewToken = false;
            DataRow oSession = dtSession.Rows[0];
            bool bGuest = Convert.ToInt64(oSession["IS_GUEST"]) == 1;
            moBaton.Session = new CSession()
            {
                UserId = oSession["USER_ID"] == DBNull.Value ? null : Convert.ToInt64(oSession["USER_ID"]),
                IsGuest = bGuest,
                AuthenticationId = oSession["AUTHENTICATION_ID"] as string,
                Token = sToken,
                ModuleId = eModule
            };
            if (expirettl)
            {
                moData.Execute("UPDATE SESSIONS SET EXPIRES_ON = datetime('now', @TTL) WHERE TOKEN = @TOKEN",
                    new Dictionary<string, object> { { "@TTL", bGuest ? GUEST_SESSION_TTL : USER_SESSION_TTL }, { "@TOKEN", sToken } });
            }
            return CEnumerator.ReturnCode.Okay;
        }

        /// <summary>The session check for callers that take the token state as an out value.</summary>
        public CEnumerator.ReturnCode ManageLogin(string sToken, out bool bNewToken, bool expirettl, CEnumerator.Modules eModule, CEnumerator.SubModules eSubModule)
        {
            bNewToken = false;
            return ManageLogin(sToken, ref bNewToken, expirettl, eModule, eSubModule, false);
        }

        /// <summary>Opens a guest session for the client address and hands out its token.</summary>
        public int ManageGuestLogin(ref string sToken, string sUserIp)
        {
            try
            {
                sToken = OpenSession(null, sUserIp);
                return (int)CEnumerator.ReturnCode.Okay;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
                return (int)CEnumerator.ReturnCode.NotOkay;
            }
        }

        /// <summary>
        /// Writes a new session for the user (a guest session when there is none, naming the vendor
        /// sAuthenticationId if given) and gives its token.
        /// </summary>
        private string OpenSession(long? lUserId, string sClientIp, string sAuthenticationId = null)
        {
            string sToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            moData.Execute("INSERT INTO SESSIONS (TOKEN, USER_ID, IS_GUEST, CLIENT_IP, CREATED_ON, EXPIRES_ON, AUTHENTICATION_ID) VALUES (@TOKEN, @USER_ID, @GUEST, @IP, datetime('now'), datetime('now', @TTL), @AUTH)",
                new Dictionary<string, object> { { "@TOKEN", sToken }, { "@USER_ID", lUserId }, { "@GUEST", lUserId == null ? 1 : 0 }, { "@IP", sClientIp }, { "@AUTH", sAuthenticationId },
                    { "@TTL", lUserId == null ? GUEST_SESSION_TTL : USER_SESSION_TTL } });
            return sToken;
        }

        /// <summary>
        /// Opens a session for the user row read by USER_COLUMNS and answers with its token and the
        /// user's data.
        /// </summary>
        private DataResponse SignIn(DataSet dsUser)
        {
            DataResponse oResponse = new DataResponse();
            oResponse.Token = OpenSession(Convert.ToInt64(dsUser.Tables[0].Rows[0]["USER_ID"]), null);
            oResponse.DataList = new CTools(ref moBaton).DataSetToList(dsUser);
            moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Okay;
            return oResponse;
        }

        /// <summary>Reads the active user whose column sColumn holds sValue, as the table USER.</summary>
        private DataSet ReadUser(string sColumn, string sValue)
        {
            return moData.GetDataSet(USER_COLUMNS + " WHERE " + sColumn + " = @VALUE AND IS_ACTIVE = 1",
                new Dictionary<string, object> { { "@VALUE", sValue ?? string.Empty } }, "USER");
        }

        #endregion

        #region Sign-in and sign-out
        /// <summary>The stored form of a password: PBKDF2 over the salt.</summary>
        private static byte[] HashPassword(string sPassword, byte[] arrSalt) =>
            Rfc2898DeriveBytes.Pbkdf2(sPassword ?? string.Empty, arrSalt, 100000, HashAlgorithmName.SHA256, 32);

        /// <summary>Whether sPassword hashes to the row's PASSWORD_HASH with its PASSWORD_SALT.</summary>
        private static bool PasswordMatches(string sPassword, DataRow oRow) =>
            CryptographicOperations.FixedTimeEquals(HashPassword(sPassword, Convert.FromHexString((string)oRow["PASSWORD_SALT"])), Convert.FromHexString((string)oRow["PASSWORD_HASH"]));

        /// <summary>Checks the user name and password against the stored hash and opens a session.</summary>
        public DataResponse Login(LoginRequest oLoginRequest)
        {
            try
            {
                DataRow oUser = moData.GetDataSet("SELECT USER_NAME, PASSWORD_HASH, PASSWORD_SALT FROM USERS WHERE USER_NAME = @NAME AND IS_ACTIVE = 1",
                    new Dictionary<string, object> { { "@NAME", oLoginRequest.UserName ?? string.Empty } }).Tables[0].Rows.Cast<DataRow>().FirstOrDefault();
                if (oUser == null || oUser["PASSWORD_HASH"] == DBNull.Value || !PasswordMatches(oLoginRequest.Password, oUser))
                {
                    moTools.Refuse("The user name or password is wrong.");
                    return new DataResponse();
                }
                return SignIn(ReadUser("USER_NAME", (string)oUser["USER_NAME"]));
            }
            catch (Exception ex)
            {
                moTools.Refuse(ex.Message);
                return new DataResponse();
            }
        }

        /// <summary>Ends the session that the request's token names.</summary>
        public CEnumerator.ReturnCode Logout(LogoutRequest oLogoutRequest)
        {
            try
            {
                if (moData.Execute("UPDATE SESSIONS SET ENDED_ON = datetime('now') WHERE TOKEN = @TOKEN AND ENDED_ON IS NULL AND EXPIRES_ON > datetime('now')",
                    new Dictionary<string, object> { { "@TOKEN", oLogoutRequest.Token ?? string.Empty } }) == 0)
                {
                    return moTools.Refuse("The session is unknown or has already ended.");
                }
                return CEnumerator.ReturnCode.Okay;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Opens a guest session on the client's request.</summary>
        public DataResponse GuestLogin(GuestLoginRequest oGuestLogin)
        {
            DataResponse oResponse = new DataResponse();
            string sToken = string.Empty;
            if (ManageGuestLogin(ref sToken, oGuestLogin?.ClientIP) == (int)CEnumerator.ReturnCode.NotOkay)
            {
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.NotOkay;
                return oResponse;
            }
            oResponse.Token = sToken;
            moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Okay;
            return oResponse;
        }
        #endregion

        #region Single sign-on and Windows sign-in
        /// <summary>
        /// Reads the user that the identity provider's assertion names. The assertion must be the
        /// only one, signed by the certificate in the setting WRENCH_SAML_CERT, and not expired.
        /// </summary>
        private DataSet ReadAssertionUser(SAMLLoginRequest oLoginRequest)
        {
            XmlDocument oDocument = new XmlDocument() { PreserveWhitespace = true, XmlResolver = null };
            oDocument.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(oLoginRequest.SAMLResponse ?? string.Empty)));
            XmlNamespaceManager oNamespaces = new XmlNamespaceManager(oDocument.NameTable);
            oNamespaces.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            XmlNodeList lstAssertions = oDocument.SelectNodes("//saml:Assertion", oNamespaces);
            XmlElement oAssertion = lstAssertions.Count == 1 ? (XmlElement)lstAssertions[0] : null;
            XmlElement oSignature = oAssertion?["Signature", SignedXml.XmlDsigNamespaceUrl];
            if (oSignature == null)
            {
                throw new CryptographicException("The SAML response holds no single signed assertion.");
            }
            SignedXml oSignedXml = new SignedXml(oAssertion);
            oSignedXml.LoadXml(oSignature);
            X509Certificate2 oCertificate = X509Certificate2.CreateFromPem(File.ReadAllText(Environment.GetEnvironmentVariable("WRENCH_SAML_CERT") ?? "saml-idp.pem"));
            if (!oSignedXml.CheckSignature(oCertificate, true) || oSignedXml.SignedInfo.References.Count != 1 ||
                ((Reference)oSignedXml.SignedInfo.References[0]).Uri != "#" + oAssertion.GetAttribute("ID"))
            {
                throw new CryptographicException("The SAML assertion's signature is not valid.");
            }
            XmlElement oConditions = (XmlElement)oAssertion.SelectSingleNode("saml:Conditions", oNamespaces);
            if (oConditions == null || XmlConvert.ToDateTime(oConditions.GetAttribute("NotOnOrAfter"), XmlDateTimeSerializationMode.Utc) <= DateTime.UtcNow)
            {
                throw new CryptographicException("The SAML assertion has expired.");
            }
            return ReadUser("USER_NAME", oAssertion.SelectSingleNode("saml:Subject/saml:NameID", oNamespaces)?.InnerText);
        }

        /// <summary>
        /// Signs in the user of a valid assertion. A user who has not accepted the privacy policy
        /// is refused until AcceptPrivacyPolicy is called with the same assertion.
        /// </summary>
        public DataResponse SAMLLogin(SAMLLoginRequest oLoginRequest)
        {
            try
            {
                DataSet dsUser = ReadAssertionUser(oLoginRequest);
                if (dsUser.Tables[0].Rows.Count == 0)
                {
                    moTools.Refuse("The signed-in identity has no active user here.");
                }
                else if (dsUser.Tables[0].Rows[0]["PRIVACY_ACCEPTED_ON"] == DBNull.Value)
                {
                    moTools.Refuse("The privacy policy must be accepted before signing in.");
                }
                else
                {
                    return SignIn(dsUser);
                }
            }
            catch (Exception ex)
            {
                moTools.Refuse(ex.Message);
            }
            return new DataResponse();
        }

        /// <summary>Records that the user of a valid assertion accepted the privacy policy.</summary>
        public CEnumerator.ReturnCode AcceptPrivacyPolicy(SAMLLoginRequest oLoginRequest)
        {
            try
            {
                DataSet dsUser = ReadAssertionUser(oLoginRequest);
                if (dsUser.Tables[0].Rows.Count == 0)
                {
                    return moTools.Refuse("The signed-in identity has no active user here.");
                }
                moData.Execute("UPDATE USERS SET PRIVACY_ACCEPTED_ON = datetime('now') WHERE USER_ID = @USER_ID",
                    new Dictionary<string, object> { { "@USER_ID", dsUser.Tables[0].Rows[0]["USER_ID"] } });
                return CEnumerator.ReturnCode.Okay;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Has the Windows domain (setting WRENCH_WINDOWS_DOMAIN) check the account's password,
        /// then signs in the user whose DOMAIN_ACCOUNT is DOMAIN\name.
        /// </summary>
        public DataResponse WindowsLogin(WindowsLoginRequest oLoginRequest)
        {
            try
            {
                using HttpClient oClient = new HttpClient();
                HttpResponseMessage oAnswer = oClient.PostAsJsonAsync((Environment.GetEnvironmentVariable("WRENCH_WINDOWS_DOMAIN") ?? "http://127.0.0.1:5090") + "/domain/authenticate",
                    oLoginRequest).GetAwaiter().GetResult();
                if (!oAnswer.IsSuccessStatusCode)
                {
                    moTools.Refuse("The domain refused the account or its password.");
                    return new DataResponse();
                }
                DataSet dsUser = ReadUser("DOMAIN_ACCOUNT", oLoginRequest.Domain + "\\" + oLoginRequest.UserName);
                if (dsUser.Tables[0].Rows.Count == 0)
                {
                    moTools.Refuse("The domain account has no active user here.");
                    return new DataResponse();
                }
                return SignIn(dsUser);
            }
            catch (Exception ex)
            {
                moTools.Refuse(ex.Message);
                return new DataResponse();
            }
        }
        #endregion

        #region One-time codes
        /// <summary>
        /// Makes a six-digit code for the user, keeps its hash for checking and mails it to the
        /// user's address. The hash is handed back as the code's encrypted form.
        /// </summary>
        public CEnumerator.ReturnCode GenerateOTP(WrenchOTP oGenerateOTP, out string sEncryptedOTP)
        {
            sEncryptedOTP = string.Empty;
            try
            {
                DataSet dsUser = ReadUser("USER_NAME", oGenerateOTP.UserName);
                if (dsUser.Tables[0].Rows.Count == 0 || dsUser.Tables[0].Rows[0]["EMAIL"] == DBNull.Value)
                {
                    return moTools.Refuse("No active user with a mail address has this user name.");
                }
                DataRow oUser = dsUser.Tables[0].Rows[0];
                sEncryptedOTP = IssueOTP(Convert.ToInt64(oUser["USER_ID"]), (string)oUser["EMAIL"]);
                return CEnumerator.ReturnCode.Okay;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Makes a six-digit code, keeps its hash for CheckOTP and mails the code to sSentTo, for
        /// the user given or for an address alone. Every code-making job goes through here; the
        /// hash is handed back as the code's encrypted form.
        /// </summary>
        internal string IssueOTP(long? lUserId, string sSentTo)
        {
            string sCode = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            string sHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sCode)));
            moData.Execute("INSERT INTO OTP (USER_ID, SENT_TO, CODE_HASH, CREATED_ON, EXPIRES_ON) VALUES (@USER_ID, @SENT_TO, @HASH, datetime('now'), datetime('now', @TTL))",
                new Dictionary<string, object> { { "@USER_ID", lUserId }, { "@SENT_TO", sSentTo }, { "@HASH", sHash }, { "@TTL", OTP_TTL } });
            moTools.SendMail(sSentTo, "Your one-time code", "Your one-time code is " + sCode + ". It is valid for 10 minutes.");
            return sHash;
        }

        /// <summary>
        /// Checks a code against those sent to sIdentity (the address, or the user name of the user
        /// it was sent to): it must match one that is neither used nor expired, which is then
        /// marked used. A refusal is put on the baton.
        /// </summary>
        internal bool CheckOTP(string sIdentity, string sCode)
        {
            if (moData.Execute("UPDATE OTP SET USED_ON = datetime('now') WHERE OTP_ID = (SELECT O.OTP_ID FROM OTP O LEFT JOIN USERS U ON U.USER_ID = O.USER_ID " +
                "WHERE (O.SENT_TO = @ID COLLATE NOCASE OR U.USER_NAME = @ID) AND O.CODE_HASH = @HASH AND O.USED_ON IS NULL AND O.EXPIRES_ON > datetime('now') LIMIT 1)",
                new Dictionary<string, object> { { "@ID", sIdentity ?? string.Empty }, { "@HASH", Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sCode ?? string.Empty))) } }) == 0)
            {
                moTools.Refuse("The one-time code is wrong, used or expired.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Names the address (or user name) whose code the call has just checked on the call's guest
        /// session, which then stands for it (CSession.AuthenticationId). A session that names one keeps it.
        /// </summary>
        internal void NameGuestSession(string sAuthenticationId)
        {
            moData.Execute("UPDATE SESSIONS SET AUTHENTICATION_ID = @ID WHERE TOKEN = @TOKEN AND IS_GUEST = 1 AND AUTHENTICATION_ID IS NULL",
                new Dictionary<string, object> { { "@ID", sAuthenticationId }, { "@TOKEN", moBaton.Session.Token } });
        }
        #endregion

        #region Reads
        /// <summary>The one-time codes sent, without the codes, by the request's filters.</summary>
        public DataResponse GetOTP(DataRequest oRequest)
        {
            return moTools.Read("SELECT O.OTP_ID, U.USER_NAME, O.CREATED_ON, O.EXPIRES_ON, O.USED_ON FROM OTP O JOIN USERS U ON U.USER_ID = O.USER_ID", "OTP", oRequest);
        }

        /// <summary>What the login screen needs before sign-in, by the request's filters.</summary>
        public DataResponse GetLoginPrerequisites(DataRequest oRequest)
        {
            return moTools.Read("SELECT NAME, VALUE FROM LOGIN_PREREQUISITE", "LOGIN_PREREQUISITE", oRequest);
        }

        /// <summary>The servers open to the session's user, by the request's filters.</summary>
        public DataResponse GetAccessibleServerDetails(DataRequest oRequest)
        {
            return moTools.Read("SELECT S.SERVER_ID, S.SERVER_NAME, S.SERVER_URL FROM SERVERS S JOIN USER_SERVER US ON US.SERVER_ID = S.SERVER_ID WHERE US.USER_ID = @USER_ID",
                "SERVERS", oRequest, new Dictionary<string, object> { { "@USER_ID", moBaton.Session.UserId } });
        }
        #endregion
    }
}
