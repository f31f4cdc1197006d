using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// The internal mail: each user's mailbox of the mails the back end sent to the user's address
    /// (kept by CTools.SendMail), read only by that user, and the codes that verify a mail address.
    /// </summary>
    public class CMail
    {
        private const string MAIL_COLUMNS = "SELECT MAIL_ID, SENDER, RECIPIENT, SUBJECT, SENT_ON, READ_ON FROM MAILBOX WHERE USER_ID = @USER_ID";

        private CBaton moBaton;
        private CTools moTools;

        public CMail(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        /// <summary>The session user's id as the parameter of every mailbox read.</summary>
        private Dictionary<string, object> Caller()
        {
            return new Dictionary<string, object> { { "@USER_ID", moBaton.Session.UserId } };
        }

        #region Mailbox
        /// <summary>The caller's mailbox in one row: address, mails, unread mails and the last one's date.</summary>
        public DataResponse GetMyMailInfo(DataRequest oRequest)
        {
            return moTools.Read("SELECT U.USER_NAME, U.EMAIL, COUNT(M.MAIL_ID) AS TOTAL_COUNT, COUNT(M.MAIL_ID) - COUNT(M.READ_ON) AS UNREAD_COUNT, " +
                "MAX(M.SENT_ON) AS LAST_SENT_ON FROM USERS U LEFT JOIN MAILBOX M ON M.USER_ID = U.USER_ID WHERE U.USER_ID = @USER_ID GROUP BY U.USER_ID",
                "MAIL_INFO", oRequest, Caller());
        }

        /// <summary>The caller's mails, newest first, by the request's filters.</summary>
        public DataResponse GetMailList(DataRequest oRequest)
        {
            return moTools.Read(MAIL_COLUMNS + " ORDER BY SENT_ON DESC, MAIL_ID DESC", "MAILS", oRequest, Caller());
        }

        /// <summary>One of the caller's mails with its body, named by the filter MAIL_ID; it is marked read.</summary>
        public DataResponse GetMailDetails(DataRequest oRequest)
        {
            try
            {
                ObjectProperty oMailId = oRequest.objectProperties?.FirstOrDefault(x => string.Equals(x.PROPERTY, "MAIL_ID", StringComparison.OrdinalIgnoreCase));
                if (oMailId == null)
                {
                    moTools.Refuse("Name the mail by the filter MAIL_ID.");
                    return new DataResponse();
                }
                Dictionary<string, object> dicParameters = Caller();
                dicParameters["@MAIL_ID"] = oMailId.PROPERTY_VALUE;
                if (new CDataAccess().Execute("UPDATE MAILBOX SET READ_ON = COALESCE(READ_ON, datetime('now')) WHERE MAIL_ID = @MAIL_ID AND USER_ID = @USER_ID", dicParameters) == 0)
                {
                    moTools.Refuse("You have no mail with the id " + oMailId.PROPERTY_VALUE + ".");
                    return new DataResponse();
                }
                return moTools.Read("SELECT MAIL_ID, SENDER, RECIPIENT, SUBJECT, BODY, SENT_ON, READ_ON FROM MAILBOX WHERE USER_ID = @USER_ID", "MAIL", oRequest, Caller());
            }
            catch (Exception ex)
            {
                moTools.Refuse(ex.Message);
                return new DataResponse();
            }
        }

        /// <summary>How many of the caller's mails are unread.</summary>
        public DataResponse GetUnreadMailNotificationCount(DataRequest oRequest)
        {
            return moTools.Read("SELECT COUNT(*) AS UNREAD_COUNT FROM MAILBOX WHERE USER_ID = @USER_ID AND READ_ON IS NULL", "UNREAD_MAIL", oRequest, Caller());
        }
        #endregion

        #region Verification
        /// <summary>
        /// Mails a one-time code to the address EMAIL and keeps it with the other one-time codes,
        /// where a check of the address and code finds it.
        /// </summary>
        public CEnumerator.ReturnCode GenerateEmailVerificationOTP(WrenchOTP oGenerateOTP)
        {
            try
            {
                if (!MailAddress.TryCreate(oGenerateOTP?.EMAIL?.Trim(), out MailAddress oAddress))
                {
                    return moTools.Refuse("The mail address to verify (EMAIL) is empty or not a mail address.");
                }
                new CAccessControl(ref moBaton).IssueOTP(null, oAddress.Address);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion
    }
}
