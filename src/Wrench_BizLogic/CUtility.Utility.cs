using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using SkiaSharp;
using Wrench_DataContract.Notifications;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;
using ZXing;

namespace Wrench_BizLogic
{
    /// <summary>
    /// The jobs of the utility gateway: one-time code checks, licence records, devices, the server
    /// date, template links, custom APIs (CUSTOM_API), beta distributions, system ids, external mail
    /// addresses, QR code images in the file store and dates in a project's time zone.
    /// </summary>
    public partial class CUtility
    {
        private CTools Tools => new CTools(ref moBaton);

        /// <summary>One row of the given fields as the table sTable of a response; the process is marked successful.</summary>
        private DataResponse OneRow(string sTable, params (string sName, object oValue)[] arrFields)
        {
            DataSet dsResult = new DataSet();
            DataTable dtRow = dsResult.Tables.Add(sTable);
            foreach ((string sName, object oValue) in arrFields) dtRow.Columns.Add(sName, typeof(object));
            dtRow.Rows.Add(arrFields.Select(x => x.oValue).ToArray());
            moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;
            return ConvertDataSetToDataResponse(dsResult);
        }

        #region One-time code and licences
        /// <summary>
        /// Checks the code OTP sent to AUTHENTICATION_ID (an address or a user name) and marks it used;
        /// the call's guest session then stands for AUTHENTICATION_ID.
        /// </summary>
        public CEnumerator.ReturnCode ValidateOTP(OTPAuthentication oValidateOTP)
        {
            try
            {
                CAccessControl oAccessControl = new CAccessControl(ref moBaton);
                if (!oAccessControl.CheckOTP(oValidateOTP?.AUTHENTICATION_ID, oValidateOTP?.OTP)) return CEnumerator.ReturnCode.Failure;
                oAccessControl.NameGuestSession(oValidateOTP.AUTHENTICATION_ID);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return Tools.Refuse(ex.Message);
            }
        }

        /// <summary>Puts the stored licence records of the modules that the filters select into the response.</summary>
        public CEnumerator.ReturnCode GetModuleLicenseDetails(DataRequest oRequest, ref DataResponse oResponse)
        {
            oResponse.DataList = Tools.Read("SELECT MODULE_ID, MODULE_NAME, LICENSED_USERS, VALID_FROM, VALID_TO FROM MODULE_LICENSE", "MODULE_LICENSE", oRequest).DataList;
            return oResponse.DataList == null ? CEnumerator.ReturnCode.Failure : CEnumerator.ReturnCode.Success;
        }
        #endregion

        #region Devices
        /// <summary>Registers the caller's device for push messages, making its registration code when none is given.</summary>
        public CEnumerator.ReturnCode RegisterDevice(DeviceRegistration oDevice)
        {
            if (string.IsNullOrWhiteSpace(oDevice.REGISTRATION_CODE))
            {
                oDevice.REGISTRATION_CODE = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            }
            return ManageDevice(oDevice, CEnumerator.Notification.Operations.Create);
        }

        /// <summary>Removes the caller's device DEVICE_ID.</summary>
        public CEnumerator.ReturnCode RemoveDevice(DeviceRegistration oDevice)
        {
            return ManageDevice(oDevice, CEnumerator.Notification.Operations.Remove);
        }

        /// <summary>Hands the device to the push registration of the notifications, which keeps DEVICES.</summary>
        private CEnumerator.ReturnCode ManageDevice(DeviceRegistration oDevice, CEnumerator.Notification.Operations eOperation)
        {
            return new CNotifications(ref moBaton).ManagePushNotificationRegister(new PushNotificationRegister()
            {
                OPERATION_ID = (int)eOperation, DEVICE_ID = oDevice.DEVICE_ID, PLATFORM = oDevice.PLATFORM, REGISTRATION_CODE = oDevice.REGISTRATION_CODE
            });
        }
        #endregion

        #region Server date, system ids, beta distribution
        /// <summary>The server's date and time, local and UTC, with its time zone.</summary>
        public DataResponse GetServerDate()
        {
            DateTimeOffset dtNow = DateTimeOffset.Now;
            return OneRow("SERVER_DATE", ("SERVER_DATE", dtNow.ToString("yyyy-MM-dd HH:mm:ss")), ("UTC_DATE", dtNow.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss")),
                ("TIME_ZONE", TimeZoneInfo.Local.Id));
        }

        /// <summary>Hands out the next system-wide id; the ids are kept, so none is given twice.</summary>
        public CEnumerator.ReturnCode GenerateSystemID(ref string sSystemID)
        {
            try
            {
                sSystemID = Convert.ToString(new CDataAccess().GetValue("INSERT INTO SYSTEM_IDS (CREATED_BY, CREATED_ON) VALUES (@USER, datetime('now')) RETURNING SYSTEM_ID",
                    new Dictionary<string, object> { { "@USER", moBaton.Session.UserId } }));
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return Tools.Refuse(ex.Message);
            }
        }

        /// <summary>The mean, standard deviation and variance of the beta (three-point) distribution of the estimates.</summary>
        public DataResponse BetaDistribution(Beta oBeta)
        {
            if (oBeta.OPTIMISTIC == null || oBeta.MOST_LIKELY == null || oBeta.PESSIMISTIC == null)
            {
                Tools.Refuse("Give the three estimates OPTIMISTIC, MOST_LIKELY and PESSIMISTIC.");
                return new DataResponse();
            }
            double dOptimistic = oBeta.OPTIMISTIC.Value, dLikely = oBeta.MOST_LIKELY.Value, dPessimistic = oBeta.PESSIMISTIC.Value;
            if (dOptimistic > dLikely || dLikely > dPessimistic)
            {
                Tools.Refuse("The estimates must hold OPTIMISTIC <= MOST_LIKELY <= PESSIMISTIC.");
                return new DataResponse();
            }
            double dDeviation = (dPessimistic - dOptimistic) / 6;
            return OneRow("BETA_DISTRIBUTION", ("OPTIMISTIC", dOptimistic), ("MOST_LIKELY", dLikely), ("PESSIMISTIC", dPessimistic),
                ("MEAN", (dOptimistic + 4 * dLikely + dPessimistic) / 6), ("STANDARD_DEVIATION", dDeviation), ("VARIANCE", dDeviation * dDeviation));
        }
        #endregion

        #region Template links, external mail addresses
        /// <summary>Links (Create) or unlinks (Remove) a template file and an object.</summary>
        public CEnumerator.ReturnCode ManageTemplateObjectLink(TemplateObjectLink oLink)
        {
            try
            {
                if (oLink.TEMPLATE_ID == null || oLink.OBJECT_TYPE_ID == null || oLink.OBJECT_ID == null)
                {
                    return Tools.Refuse("Give the template (TEMPLATE_ID) and the object (OBJECT_TYPE_ID, OBJECT_ID).");
                }
                Dictionary<string, object> dicParameters = new Dictionary<string, object> { { "@TEMPLATE", oLink.TEMPLATE_ID }, { "@TYPE", oLink.OBJECT_TYPE_ID },
                    { "@OBJECT", oLink.OBJECT_ID }, { "@USER", moBaton.Session.UserId } };
                switch ((CEnumerator.Operation)(oLink.OPERATION_ID ?? 0))
                {
                    case CEnumerator.Operation.Create:
                        if (new CDataAccess().GetValue("SELECT 1 FROM DOCUMENT_FILES WHERE DOCUMENT_ID = @TEMPLATE AND IS_TEMPLATE = 1", dicParameters) == null)
                        {
                            return Tools.Refuse("The template " + oLink.TEMPLATE_ID + " is unknown.");
                        }
                        return new CDataAccess().Execute("INSERT OR IGNORE INTO TEMPLATE_OBJECT_LINK (TEMPLATE_ID, OBJECT_TYPE_ID, OBJECT_ID, LINKED_BY, LINKED_ON) " +
                            "VALUES (@TEMPLATE, @TYPE, @OBJECT, @USER, datetime('now'))", dicParameters) == 0
                            ? Tools.Refuse("The template " + oLink.TEMPLATE_ID + " is linked to this object already.") : CEnumerator.ReturnCode.Success;
                    case CEnumerator.Operation.Remove:
                        return new CDataAccess().Execute("DELETE FROM TEMPLATE_OBJECT_LINK WHERE TEMPLATE_ID = @TEMPLATE AND OBJECT_TYPE_ID = @TYPE AND OBJECT_ID = @OBJECT", dicParameters) == 0
                            ? Tools.Refuse("The template " + oLink.TEMPLATE_ID + " is not linked to this object.") : CEnumerator.ReturnCode.Success;
                }
                return Tools.Refuse("The operation " + oLink.OPERATION_ID + " is neither Create (1) nor Remove (3).");
            }
            catch (Exception ex)
            {
                return Tools.Refuse(ex.Message);
            }
        }

        /// <summary>The links of templates to objects, with the file name of the template's latest revision, by the request's filters.</summary>
        public DataResponse GetTemplateObjectLinks(DataRequest oRequest)
        {
            return Tools.Read("SELECT L.TEMPLATE_ID, F.FILE_NAME AS TEMPLATE_NAME, L.OBJECT_TYPE_ID, L.OBJECT_ID, L.LINKED_BY, L.LINKED_ON " +
                "FROM TEMPLATE_OBJECT_LINK L LEFT JOIN DOCUMENT_FILES F ON F.DOCUMENT_ID = L.TEMPLATE_ID AND F.IS_TEMPLATE = 1 " +
                "AND F.REVISION = (SELECT MAX(REVISION) FROM DOCUMENT_FILES WHERE DOCUMENT_ID = F.DOCUMENT_ID)", "TEMPLATE_OBJECT_LINK", oRequest);
        }

        /// <summary>The external mail addresses, by the request's filters.</summary>
        public DataResponse GetExternalEMailIds(DataRequest oRequest)
        {
            return Tools.Read("SELECT EXTERNAL_EMAIL_ID, EMAIL, CONTACT_NAME, ORGANIZATION FROM EXTERNAL_EMAIL", "EXTERNAL_EMAIL", oRequest);
        }
        #endregion

        #region Custom API
        /// <summary>
        /// Posts PARAMETERS, with the caller's token as Token, to the address stored for the API and
        /// answers with the API's answer (RESPONSE) under the caller's token.
        /// </summary>
        public DataResponse InvokeCustomAPI(CustomAPI oCustomAPI)
        {
            DataResponse oResponse = new DataResponse() { Token = oCustomAPI.TOKEN };
            try
            {
                object oUrl = new CDataAccess().GetValue("SELECT API_URL FROM CUSTOM_API WHERE API_ID = @ID", new Dictionary<string, object> { { "@ID", oCustomAPI.API_ID } });
                if (oUrl == null)
                {
                    Tools.Refuse("The custom API " + oCustomAPI.API_ID + " is unknown.");
                    return oResponse;
                }
                JsonObject oBody = string.IsNullOrWhiteSpace(oCustomAPI.PARAMETERS) ? new JsonObject() : JsonNode.Parse(oCustomAPI.PARAMETERS).AsObject();
                oBody["Token"] = oCustomAPI.TOKEN;
                using HttpClient oClient = new HttpClient();
                HttpResponseMessage oAnswer = oClient.PostAsJsonAsync((string)oUrl, oBody).GetAwaiter().GetResult();
                string sAnswer = oAnswer.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!oAnswer.IsSuccessStatusCode)
                {
                    Tools.Refuse("The custom API answered " + (int)oAnswer.StatusCode + ": " + sAnswer);
                    return oResponse;
                }
                oResponse.DataList = OneRow("CUSTOM_API", ("API_ID", oCustomAPI.API_ID), ("STATUS_CODE", (int)oAnswer.StatusCode), ("RESPONSE", sAnswer)).DataList;
            }
            catch (Exception ex)
            {
                Tools.Refuse(ex.Message);
            }
            return oResponse;
        }
        #endregion

        #region QR codes
        /// <summary>Writes a QR code image of QR_TEXT into the file store and gives its file name.</summary>
        public CEnumerator.ReturnCode GenerateQRCode(QRCode oQRCode, ref string sImageFile)
        {
            sImageFile = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(oQRCode.QR_TEXT))
                {
                    return Tools.Refuse("The text of the QR code (QR_TEXT) is empty.");
                }
                using QRCoder.QRCodeGenerator oGenerator = new QRCoder.QRCodeGenerator();
                byte[] arrImage = new QRCoder.PngByteQRCode(oGenerator.CreateQrCode(oQRCode.QR_TEXT, QRCoder.QRCodeGenerator.ECCLevel.Q)).GetGraphic(10);
                string sFileName = "QR_" + Guid.NewGuid().ToString("N") + ".png";
                File.WriteAllBytes(Path.Combine(CTools.FilesFolder, sFileName), arrImage);
                sImageFile = sFileName;
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return Tools.Refuse(ex.Message);
            }
        }

        /// <summary>The text of the QR code in the image of the file store that the filter FILE_NAME names.</summary>
        public DataResponse ReadQRCode(DataRequest oRequest)
        {
            try
            {
                string sFileName = Path.GetFileName(Convert.ToString(oRequest.objectProperties?.FirstOrDefault(x => "FILE_NAME".Equals(x.PROPERTY, StringComparison.OrdinalIgnoreCase))?.PROPERTY_VALUE) ?? "");
                string sPath = Path.Combine(CTools.FilesFolder, sFileName);
                if (sFileName.Length == 0 || !File.Exists(sPath))
                {
                    Tools.Refuse("Name an image of the file store by the filter FILE_NAME.");
                    return new DataResponse();
                }
                using SKBitmap oDecoded = SKBitmap.Decode(sPath);
                using SKBitmap oImage = oDecoded?.Copy(SKColorType.Bgra8888);
                Result oResult = oImage == null ? null : new BarcodeReaderGeneric() { Options = { PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE }, TryHarder = true } }
                    .Decode(new RGBLuminanceSource(oImage.Bytes, oImage.Width, oImage.Height, RGBLuminanceSource.BitmapFormat.BGRA32));
                if (oResult == null)
                {
                    Tools.Refuse("The file " + sFileName + " holds no QR code that can be read.");
                    return new DataResponse();
                }
                return OneRow("QR_CODE", ("FILE_NAME", sFileName), ("QR_TEXT", oResult.Text));
            }
            catch (Exception ex)
            {
                Tools.Refuse(ex.Message);
                return new DataResponse();
            }
        }
        #endregion

        #region Project time zone
        /// <summary>
        /// DATE_TIME (UTC unless it names its offset) in the time zone stored with the project, as
        /// yyyy-MM-dd HH:mm:ss and the offset. An unknown project or date throws.
        /// </summary>
        public string ConvertDateToProjectTimeZone(ConvertToProjectTimeZone oConvert)
        {
            object oZone = new CDataAccess().GetValue("SELECT IFNULL(TIME_ZONE, '') FROM PROJECTS WHERE PROJECT_ID = @ID", new Dictionary<string, object> { { "@ID", oConvert.PROJECT_ID } });
            if (oZone == null || (string)oZone == "")
            {
                throw new ArgumentException("The project " + oConvert.PROJECT_ID + " is unknown or has no time zone.");
            }
            if (!DateTimeOffset.TryParse(oConvert.DATE_TIME, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset dtDate))
            {
                throw new ArgumentException("The date (DATE_TIME) '" + oConvert.DATE_TIME + "' is empty or no date.");
            }
            return TimeZoneInfo.ConvertTime(dtDate, TimeZoneInfo.FindSystemTimeZoneById((string)oZone)).ToString("yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
