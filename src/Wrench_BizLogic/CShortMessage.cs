using System;
using System.Collections.Generic;
using Wrench_DataContract.ShortMessage;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Text-message (SMS) settings and templates. The setting saved last names the provider that
    /// CNotifications.SendSMS sends through.
    /// </summary>
    public class CShortMessage
    {
        private CTools moTools;

        public CShortMessage(ref CBaton oBaton)
        {
            moTools = new CTools(ref oBaton);
        }

        #region Settings
        /// <summary>
        /// Saves a new SMS setting and writes its id back, or changes the one that
        /// SMS_CONFIGURATION_ID names. The provider's address is required.
        /// </summary>
        public CEnumerator.ReturnCode ManageSMSConfiguration(SMSConfiguration oConfiguration)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(oConfiguration.PROVIDER_URL))
                {
                    return moTools.Refuse("The address of the SMS provider (PROVIDER_URL) is empty.");
                }
                Dictionary<string, object> dicParameters = new Dictionary<string, object> { { "@ID", oConfiguration.SMS_CONFIGURATION_ID },
                    { "@NAME", oConfiguration.PROVIDER_NAME }, { "@URL", oConfiguration.PROVIDER_URL.Trim() }, { "@SENDER", oConfiguration.SENDER_ID } };
                if (oConfiguration.SMS_CONFIGURATION_ID == null)
                {
                    oConfiguration.SMS_CONFIGURATION_ID = Convert.ToInt32(new CDataAccess().GetValue("INSERT INTO SMS_CONFIGURATION (PROVIDER_NAME, PROVIDER_URL, SENDER_ID, UPDATED_ON, SAVE_NO) " +
                        "VALUES (@NAME, @URL, @SENDER, datetime('now'), (SELECT IFNULL(MAX(SAVE_NO), 0) + 1 FROM SMS_CONFIGURATION)) RETURNING SMS_CONFIGURATION_ID", dicParameters));
                }
                else if (new CDataAccess().Execute("UPDATE SMS_CONFIGURATION SET PROVIDER_NAME = @NAME, PROVIDER_URL = @URL, SENDER_ID = @SENDER, UPDATED_ON = datetime('now'), " +
                    "SAVE_NO = (SELECT IFNULL(MAX(SAVE_NO), 0) + 1 FROM SMS_CONFIGURATION) WHERE SMS_CONFIGURATION_ID = @ID", dicParameters) == 0)
                {
                    return moTools.Refuse("No SMS configuration has the id " + oConfiguration.SMS_CONFIGURATION_ID + ".");
                }
                return CEnumerator.ReturnCode.Okay;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Reads
        /// <summary>Runs the read and hands back its response with the request's token.</summary>
        private CEnumerator.ReturnCode Read(string sSql, string sTableName, DataRequest oRequest, out DataResponse oResponse)
        {
            oResponse = moTools.Read(sSql, sTableName, oRequest);
            oResponse.Token = oRequest.Token;
            return oResponse.DataList == null ? CEnumerator.ReturnCode.NotOkay : CEnumerator.ReturnCode.Okay;
        }

        /// <summary>The SMS settings, latest first, by the request's filters.</summary>
        public CEnumerator.ReturnCode GetSMSConfigurations(DataRequest oRequest, out DataResponse oResponse)
        {
            return Read("SELECT SMS_CONFIGURATION_ID, PROVIDER_NAME, PROVIDER_URL, SENDER_ID, UPDATED_ON FROM SMS_CONFIGURATION ORDER BY SAVE_NO DESC, SMS_CONFIGURATION_ID DESC",
                "SMS_CONFIGURATION", oRequest, out oResponse);
        }

        /// <summary>The SMS templates by the request's filters.</summary>
        public CEnumerator.ReturnCode GetSMSTemplates(DataRequest oRequest, out DataResponse oResponse)
        {
            return Read("SELECT TEMPLATE_ID, TEMPLATE_NAME, TEMPLATE_TEXT FROM SMS_TEMPLATE", "SMS_TEMPLATE", oRequest, out oResponse);
        }
        #endregion
    }
}
