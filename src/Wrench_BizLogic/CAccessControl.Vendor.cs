using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using Wrench_Shared;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Vendors' credentials (VendorManagement): a password per authentication id (the vendor's mail
    /// address) and type (83 registration, 85 prequalification), and the sign-in with them.
    /// </summary>
    public partial class CAccessControl
    {
        #region Vendor credentials
        /// <summary>
        /// Signs a vendor in with its credentials of type iSourceModule: a right password opens a
        /// guest session that names the vendor, for the client address sSourceId, and hands out its
        /// token and the credential's type. A wrong one leaves the token empty, so the session check
        /// that follows refuses.
        /// </summary>
        public int ManageGuestLogin(string sAuthenticationId, string sPassword, int iSourceModule, out int iSourceType, out string sToken, string sSourceId)
        {
            iSourceType = -1;
            sToken = string.Empty;
            try
            {
                if (!CheckVendorCredential(sAuthenticationId, sPassword, iSourceModule))
                {
                    moBaton.Messages.Add("The authentication id or password is wrong.");
                    return (int)CEnumerator.ReturnCode.NotOkay;
                }
                sToken = OpenSession(null, sSourceId, sAuthenticationId);
                iSourceType = iSourceModule;
                return (int)CEnumerator.ReturnCode.Okay;
            }
            catch (Exception ex)
            {
                moBaton.Messages.Add(ex.Message);
                return (int)CEnumerator.ReturnCode.NotOkay;
            }
        }

        /// <summary>Whether sPassword is the stored password of the vendor's credentials of type iType.</summary>
        internal bool CheckVendorCredential(string sAuthenticationId, string sPassword, int iType)
        {
            DataRow oCredential = moData.GetDataSet("SELECT PASSWORD_HASH, PASSWORD_SALT FROM VENDOR_CREDENTIAL WHERE AUTHENTICATION_ID = @ID AND CREDENTIAL_TYPE = @TYPE",
                new Dictionary<string, object> { { "@ID", sAuthenticationId ?? string.Empty }, { "@TYPE", iType } }).Tables[0].Rows.Cast<DataRow>().FirstOrDefault();
            return oCredential != null && PasswordMatches(sPassword, oCredential);
        }

        /// <summary>Stores the vendor's password for credentials of type iType, replacing the one before.</summary>
        internal void SetVendorCredential(string sAuthenticationId, string sPassword, int iType)
        {
            byte[] arrSalt = RandomNumberGenerator.GetBytes(16);
            moData.Execute("INSERT INTO VENDOR_CREDENTIAL (AUTHENTICATION_ID, CREDENTIAL_TYPE, PASSWORD_HASH, PASSWORD_SALT, UPDATED_ON) VALUES (@ID, @TYPE, @HASH, @SALT, datetime('now')) " +
                "ON CONFLICT (AUTHENTICATION_ID, CREDENTIAL_TYPE) DO UPDATE SET PASSWORD_HASH = excluded.PASSWORD_HASH, PASSWORD_SALT = excluded.PASSWORD_SALT, UPDATED_ON = excluded.UPDATED_ON",
                new Dictionary<string, object> { { "@ID", sAuthenticationId }, { "@TYPE", iType }, { "@HASH", Convert.ToHexString(HashPassword(sPassword, arrSalt)) },
                    { "@SALT", Convert.ToHexString(arrSalt) } });
        }
        #endregion
    }
}
