/*
 * Keeps notification configurations, each tying an event to a channel, a message and a
 * comma-separated list of user names, and sends them. To send, it walks each selected
 * configuration's recipients through Deliver, which picks mail, SMS or push by the stored channel.
 * CheckSettings validates every configuration before it is written and stores the channel
 * upper-cased and the recipients trimmed, so sending can match the channel exactly and look users
 * up by name. Every successful delivery is recorded in NOTIFICATION_DETAILS for its user, and
 * GetNotificationDetails reads these back for the session user. Push and SMS go out as JSON posts
 * through Post, and the two batch senders set the process status to OK only when no recipient was
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using Wrench_DataContract.Notifications;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Notifications: their configurations (what goes to whom on which channel), their sending by
    /// mail, SMS or push and the record of what each user got; devices registered for push (the
    /// push service at the setting WRENCH_PUSH); text messages through the provider of the SMS
    /// setting saved last; and the mail to the approvers of timesheets waiting for approval.
    /// </summary>
    public class CNotifications
    {
        /// <summary>
        /// One column list serves both the filtered configuration read and the sending, so both see
        /// the same row shape.
        /// </summary>
        private const string CONFIGURATION_COLUMNS = "SELECT NOTIFICATION_ID, EVENT_NAME, CHANNEL, RECIPIENTS, SUBJECT, MESSAGE, UPDATED_ON FROM NOTIFICATION_CONFIGURATION";
        /// <summary>
        /// CheckSettings compares the trimmed, upper-cased input against these, so "sms " passes
        /// and is stored as SMS.
        /// </summary>
        private static readonly string[] CHANNELS = { "MAIL", "SMS", "PUSH" };

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        public CNotifications(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Configuration
        /// <summary>Saves a new configuration and writes its id back into NOTIFICATION_ID.</summary>
        public CEnumerator.ReturnCode CreateNotificationConfiguration(NotificationConfiguration oConfiguration)
        {
            try
            {
                // A null dictionary means CheckSettings has already refused, so nothing is
                // written.
                Dictionary<string, object> dicParameters = CheckSettings(oConfiguration.notificationSettings);
                if (dicParameters == null) return CEnumerator.ReturnCode.GeneralFailure;
                // RETURNING gives the new row's id in the same statement, and it is written back
                // onto the caller's settings; @ID is among the parameters but this insert does not
                // use it.
                oConfiguration.notificationSettings.NOTIFICATION_ID = Convert.ToInt32(moData.GetValue("INSERT INTO NOTIFICATION_CONFIGURATION " +
                    "(EVENT_NAME, CHANNEL, RECIPIENTS, SUBJECT, MESSAGE, UPDATED_ON) VALUES (@EVENT, @CHANNEL, @RECIPIENTS, @SUBJECT, @MESSAGE, datetime('now')) RETURNING NOTIFICATION_ID", dicParameters));
                return CEnumerator.ReturnCode.OK;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Changes the configuration that NOTIFICATION_ID names.</summary>
        public CEnumerator.ReturnCode UpdateNotificationConfiguration(NotificationConfiguration oConfiguration)
        {
            try
            {
                Dictionary<string, object> dicParameters = CheckSettings(oConfiguration.notificationSettings);
                if (dicParameters == null) return CEnumerator.ReturnCode.GeneralFailure;
                // A count of zero from Execute means no configuration had that id, and the refusal
                // names the id.
                return moData.Execute("UPDATE NOTIFICATION_CONFIGURATION SET EVENT_NAME = @EVENT, CHANNEL = @CHANNEL, RECIPIENTS = @RECIPIENTS, SUBJECT = @SUBJECT, " +
                    "MESSAGE = @MESSAGE, UPDATED_ON = datetime('now') WHERE NOTIFICATION_ID = @ID", dicParameters) == 0
                    ? Unknown(oConfiguration.notificationSettings.NOTIFICATION_ID) : CEnumerator.ReturnCode.OK;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Removes the configuration that NOTIFICATION_ID names; what it sent stays recorded.</summary>
        public CEnumerator.ReturnCode RemoveNotificationConfiguration(NotificationConfiguration oConfiguration)
        {
            try
            {
                // Only the configuration goes; its NOTIFICATION_DETAILS rows stay, and
                // GetNotificationDetails still lists them through its LEFT JOIN, with no event
                // name.
                return moData.Execute("DELETE FROM NOTIFICATION_CONFIGURATION WHERE NOTIFICATION_ID = @ID",
                    new Dictionary<string, object> { { "@ID", oConfiguration.notificationSettings.NOTIFICATION_ID } }) == 0
                    ? Unknown(oConfiguration.notificationSettings.NOTIFICATION_ID) : CEnumerator.ReturnCode.OK;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        private CEnumerator.ReturnCode Unknown(int? iNotificationId)
        {
            return moTools.Refuse("No notification configuration has the id " + iNotificationId + ".");
        }

        /// <summary>
        /// Gives the settings as parameters when event, message and recipients are filled, the
        /// channel is MAIL, SMS or PUSH and every recipient is a user; else puts the refusal on the
        /// baton and gives null.
        /// </summary>
        private Dictionary<string, object> CheckSettings(NotificationSettings oSettings)
        {
            // This trimmed, upper-cased form is what gets stored, so Deliver's exact comparisons
            // against MAIL, SMS and PUSH hold for saved rows.
            string sChannel = oSettings.CHANNEL?.Trim().ToUpperInvariant();
            // Splitting drops blank entries and trims the rest, e.g. " ann, ,bob " gives ann and
            // bob, which are stored back as "ann,bob".
            List<string> lstRecipients = (oSettings.RECIPIENTS ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            // These are the names not found among active users; Except ignores case and drops
            // repeats, so "ann,Ann,zed" with ann active gives only zed.
            List<string> lstUnknown = lstRecipients.Except(ReadRecipients(oSettings.RECIPIENTS).Rows.Cast<DataRow>().Select(x => (string)x["USER_NAME"]),
                StringComparer.OrdinalIgnoreCase).ToList();
            // The checks run in this order and only the first failure is reported: missing fields,
            // then the channel, then unknown users.
            string sRefusal = string.IsNullOrWhiteSpace(oSettings.EVENT_NAME) || string.IsNullOrWhiteSpace(oSettings.MESSAGE) || lstRecipients.Count == 0
                ? "EVENT_NAME, RECIPIENTS and MESSAGE must be filled." : !CHANNELS.Contains(sChannel) ? "The CHANNEL must be MAIL, SMS or PUSH."
                : lstUnknown.Count > 0 ? "No active user has the name " + string.Join(", ", lstUnknown) + "." : null;
            if (sRefusal != null)
            {
                moTools.Refuse(sRefusal);
                return null;
            }
            // @ID rides along for the update; the event name is stored trimmed.
            return new Dictionary<string, object> { { "@ID", oSettings.NOTIFICATION_ID }, { "@EVENT", oSettings.EVENT_NAME.Trim() }, { "@CHANNEL", sChannel },
                { "@RECIPIENTS", string.Join(",", lstRecipients) }, { "@SUBJECT", oSettings.SUBJECT }, { "@MESSAGE", oSettings.MESSAGE } };
        }

        /// <summary>The active users named in sRecipients (user names separated by commas).</summary>
        private DataTable ReadRecipients(string sRecipients)
        {
            // Each name gets its own numbered parameter, so "ann,bob" becomes @N0 = ann and @N1 =
            // bob, and names reach the SQL only as values.
            Dictionary<string, object> dicParameters = (sRecipients ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select((x, i) => (x, i)).ToDictionary(x => "@N" + x.i, x => (object)x.x);
            // NULL is appended so the IN list is never empty: with no names the query reads IN
            // (NULL), which is valid and matches no row.
            return moData.GetDataSet("SELECT USER_ID, USER_NAME, EMAIL, MOBILE_NUMBER FROM USERS WHERE IS_ACTIVE = 1 AND USER_NAME IN (" +
                string.Join(", ", dicParameters.Keys.Append("NULL")) + ")", dicParameters).Tables[0];
        }

        /// <summary>The filters that the settings' filled id, event and channel make.</summary>
        private static List<ObjectProperty> Filters(NotificationSettings oSettings)
        {
            // Only filled values become filters. A null id becomes an empty string through
            // Convert.ToString and is dropped, as are blank event names and channels. The channel
            // is upper-cased to match how it is stored, but it is not trimmed.
            return new (string, object)[] { ("NOTIFICATION_ID", oSettings?.NOTIFICATION_ID), ("EVENT_NAME", oSettings?.EVENT_NAME), ("CHANNEL", oSettings?.CHANNEL?.ToUpperInvariant()) }
                .Where(x => !string.IsNullOrWhiteSpace(Convert.ToString(x.Item2))).Select(x => new ObjectProperty { PROPERTY = x.Item1, PROPERTY_VALUE = x.Item2 }).ToList();
        }

        /// <summary>The configurations that the settings' filled id, event and channel select.</summary>
        public DataResponse GetNotificationConfiguration(NotificationSettings oSettings)
        {
            return moTools.Read(CONFIGURATION_COLUMNS, "NOTIFICATION_CONFIGURATION", new DataRequest { objectProperties = Filters(oSettings) });
        }

        /// <summary>The notifications that the caller got, newest first, by the request's filters.</summary>
        public DataResponse GetNotificationDetails(DataRequest oRequest)
        {
            // Only the session user's deliveries are read. The LEFT JOIN keeps deliveries whose
            // configuration was removed, with EVENT_NAME null.
            return moTools.Read("SELECT D.NOTIFICATION_DETAIL_ID, D.NOTIFICATION_ID, C.EVENT_NAME, D.CHANNEL, D.SUBJECT, D.MESSAGE, D.SENT_ON FROM NOTIFICATION_DETAILS D " +
                "LEFT JOIN NOTIFICATION_CONFIGURATION C ON C.NOTIFICATION_ID = D.NOTIFICATION_ID WHERE D.USER_ID = @USER_ID ORDER BY D.SENT_ON DESC, D.NOTIFICATION_DETAIL_ID DESC",
                "NOTIFICATION_DETAILS", oRequest, new Dictionary<string, object> { { "@USER_ID", moBaton.Session.UserId } });
        }
        #endregion

        #region Sending
        /// <summary>
        /// Sends the configurations that the settings select (by NOTIFICATION_ID or EVENT_NAME) to
        /// each of their recipients on their channel, and records each delivery for its recipient.
        /// The response lists the deliveries; a recipient who cannot be reached is named on the baton.
        /// </summary>
        public ProcessResponse ProcessConfiguredNotification(NotificationSettings oSettings)
        {
            ProcessResponse oResponse = new ProcessResponse();
            try
            {
                // Requiring an id or an event name keeps a channel alone, or nothing at all, from
                // selecting the configurations to send.
                if (oSettings?.NOTIFICATION_ID == null && string.IsNullOrWhiteSpace(oSettings?.EVENT_NAME))
                {
                    moTools.Refuse("Name the notification by NOTIFICATION_ID or EVENT_NAME.");
                    return oResponse;
                }
                // A filled CHANNEL also narrows the selection, because Filters includes it.
                DataTable dtConfigurations = moData.GetFiltered(CONFIGURATION_COLUMNS, "NOTIFICATION_CONFIGURATION", Filters(oSettings)).Tables[0];
                if (dtConfigurations.Rows.Count == 0)
                {
                    moTools.Refuse("No notification configuration matches the request.");
                    return oResponse;
                }
                // Tracks whether any recipient was skipped; one failed recipient does not stop the
                // others.
                bool bAllSent = true;
                foreach (DataRow oConfiguration in dtConfigurations.Rows)
                {
                    // Recipients are read again from USERS at send time, so a user made inactive
                    // since the configuration was saved is left out without a refusal.
                    foreach (DataRow oUser in ReadRecipients(Convert.ToString(oConfiguration["RECIPIENTS"])).Rows)
                    {
                        // A failed delivery writes no detail row and adds no response entry;
                        // Deliver has already given the reason to Refuse.
                        if (!Deliver(oConfiguration, oUser))
                        {
                            bAllSent = false;
                            continue;
                        }
                        // The detail row is written only after the send, one per recipient, and
                        // its new id becomes the response entry's ObjectId, with the user name as
                        // Info.
                        object oDetailId = moData.GetValue("INSERT INTO NOTIFICATION_DETAILS (NOTIFICATION_ID, USER_ID, CHANNEL, SUBJECT, MESSAGE, SENT_ON) " +
                            "VALUES (@ID, @USER_ID, @CHANNEL, @SUBJECT, @MESSAGE, datetime('now')) RETURNING NOTIFICATION_DETAIL_ID",
                            new Dictionary<string, object> { { "@ID", oConfiguration["NOTIFICATION_ID"] }, { "@USER_ID", oUser["USER_ID"] }, { "@CHANNEL", oConfiguration["CHANNEL"] },
                                { "@SUBJECT", oConfiguration["SUBJECT"] }, { "@MESSAGE", oConfiguration["MESSAGE"] } });
                        (oResponse.ObjectInfo ??= new List<ObjectInfo>()).Add(new ObjectInfo { ProcessId = moBaton.Messages.ProcessId, ObjectId = Convert.ToInt32(oDetailId), Info = (string)oUser["USER_NAME"] });
                    }
                }
                // Otherwise the status is not set here, and the refusals made for the skipped
                // recipients stand.
                if (bAllSent) moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OK;
            }
            catch (Exception ex)
            {
                // An exception stops both loops, but deliveries already made stay recorded and
                // stay listed in the returned response.
                moTools.Refuse(ex.Message);
            }
            return oResponse;
        }

        /// <summary>Sends a configuration's message to one user on its channel; false, with the reason on the baton, when it could not.</summary>
        private bool Deliver(DataRow oConfiguration, DataRow oUser)
        {
            // SUBJECT goes through Convert.ToString, which turns a database null into an empty
            // string; a configuration saved through CheckSettings always has a MESSAGE.
            string sChannel = (string)oConfiguration["CHANNEL"], sSubject = Convert.ToString(oConfiguration["SUBJECT"]), sMessage = (string)oConfiguration["MESSAGE"];
            switch (sChannel)
            {
                // The when guard lets a user without a mail address fall out of the switch to the
                // refusal below; the SMS case does the same for a missing mobile number.
                case "MAIL" when oUser["EMAIL"] != DBNull.Value:
                    moTools.SendMail((string)oUser["EMAIL"], sSubject, sMessage);
                    return true;
                case "SMS" when oUser["MOBILE_NUMBER"] != DBNull.Value:
                    return SendSMS(new SMS { MOBILE_NUMBER = (string)oUser["MOBILE_NUMBER"], MESSAGE = sMessage }) == CEnumerator.ReturnCode.OK;
                // PUSH needs no guard, because SendMobileNotification itself refuses a user with
                // no registered device.
                case "PUSH":
                    return SendMobileNotification(new IOTNotification { USER_NAME = (string)oUser["USER_NAME"], TITLE = sSubject, MESSAGE = sMessage }) == CEnumerator.ReturnCode.OK;
            }
            // The wording depends on the channel: mail address for MAIL, mobile number otherwise.
            moTools.Refuse("The user " + oUser["USER_NAME"] + " has no " + (sChannel == "MAIL" ? "mail address." : "mobile number."));
            return false;
        }

        /// <summary>
        /// Mails each approver of the timesheets waiting for approval (STATUS SUBMITTED) that the
        /// filters select the list of those timesheets. The response names the approvers mailed.
        /// </summary>
        public ProcessResponse TimesheetApproversNotification(List<ObjectProperty> lstFilters)
        {
            ProcessResponse oResponse = new ProcessResponse();
            try
            {
                // Only SUBMITTED timesheets are read; USERS is joined twice, as U for the
                // timesheet's owner and as A for its approver's name and address.
                DataTable dtTimesheets = moData.GetFiltered("SELECT T.TIMESHEET_ID, T.USER_ID, T.APPROVER_ID, T.PROJECT_ID, T.PERIOD_START, T.PERIOD_END, U.USER_NAME, " +
                    "A.USER_NAME AS APPROVER_NAME, A.EMAIL AS APPROVER_EMAIL FROM TIMESHEETS T JOIN USERS U ON U.USER_ID = T.USER_ID JOIN USERS A ON A.USER_ID = T.APPROVER_ID " +
                    "WHERE T.STATUS = 'SUBMITTED'", "TIMESHEETS", lstFilters).Tables[0];
                if (dtTimesheets.Rows.Count == 0)
                {
                    moTools.Refuse("No timesheet waiting for approval matches the request.");
                    return oResponse;
                }
                bool bAllSent = true;
                // Each approver gets one mail: timesheets 1 and 2 of approver 7 and timesheet 3 of
                // approver 9 give two mails, the first listing two lines.
                foreach (IGrouping<object, DataRow> oApprover in dtTimesheets.Rows.Cast<DataRow>().GroupBy(x => x["APPROVER_ID"]))
                {
                    // The approver's name and address are the same on every row of a group, so the
                    // first row stands for all of them.
                    DataRow oFirst = oApprover.First();
                    // An approver without an address is skipped and named, and the other approvers
                    // are still mailed.
                    if (oFirst["APPROVER_EMAIL"] == DBNull.Value)
                    {
                        moTools.Refuse("The approver " + oFirst["APPROVER_NAME"] + " has no mail address.");
                        bAllSent = false;
                        continue;
                    }
                    moTools.SendMail((string)oFirst["APPROVER_EMAIL"], "Timesheets waiting for your approval", "These timesheets wait for your approval:\n" +
                        string.Join("\n", oApprover.Select(x => "Timesheet " + x["TIMESHEET_ID"] + " of " + x["USER_NAME"] + ", " + x["PERIOD_START"] + " to " + x["PERIOD_END"])));
                    (oResponse.ObjectInfo ??= new List<ObjectInfo>()).Add(new ObjectInfo { ProcessId = moBaton.Messages.ProcessId, ObjectId = Convert.ToInt32(oApprover.Key), Info = (string)oFirst["APPROVER_NAME"] });
                }
                if (bAllSent) moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.OK;
            }
            catch (Exception ex)
            {
                moTools.Refuse(ex.Message);
            }
            return oResponse;
        }
        #endregion

        #region Push and SMS
        /// <summary>Registers (Create, Update) the caller's device, or removes it (Remove).</summary>
        public CEnumerator.ReturnCode ManagePushNotificationRegister(PushNotificationRegister oRegister)
        {
            try
            {
                // DEVICE_ID is trimmed for storing and matching, so " abc " and "abc" are the same
                // device.
                if (string.IsNullOrWhiteSpace(oRegister.DEVICE_ID))
                {
                    return moTools.Refuse("The device (DEVICE_ID) is empty.");
                }
                Dictionary<string, object> dicParameters = new Dictionary<string, object> { { "@USER_ID", moBaton.Session.UserId }, { "@DEVICE", oRegister.DEVICE_ID.Trim() },
                    { "@PLATFORM", oRegister.PLATFORM }, { "@CODE", oRegister.REGISTRATION_CODE } };
                // A null OPERATION_ID makes .Value throw, and the catch below refuses with the
                // exception's message; a value outside the three cases falls through to the
                // refusal after the switch.
                switch ((CEnumerator.Notification.Operations)oRegister.OPERATION_ID.Value)
                {
                    case CEnumerator.Notification.Operations.Create:
                    case CEnumerator.Notification.Operations.Update:
                        // Create and Update run the same upsert keyed on DEVICE_ID: a device
                        // already registered, even by another user, moves to the caller with the
                        // new platform, code and date.
                        moData.Execute("INSERT INTO DEVICES (USER_ID, DEVICE_ID, PLATFORM, REGISTRATION_CODE, REGISTERED_ON) VALUES (@USER_ID, @DEVICE, @PLATFORM, @CODE, datetime('now')) " +
                            "ON CONFLICT (DEVICE_ID) DO UPDATE SET USER_ID = excluded.USER_ID, PLATFORM = excluded.PLATFORM, REGISTRATION_CODE = excluded.REGISTRATION_CODE, " +
                            "REGISTERED_ON = excluded.REGISTERED_ON", dicParameters);
                        return CEnumerator.ReturnCode.OK;
                    case CEnumerator.Notification.Operations.Remove:
                        // Only the caller's own device is removed, so a device registered by
                        // another user counts as not registered.
                        return moData.Execute("DELETE FROM DEVICES WHERE DEVICE_ID = @DEVICE AND USER_ID = @USER_ID", dicParameters) == 0
                            ? moTools.Refuse("You have no device registered as " + oRegister.DEVICE_ID + ".") : CEnumerator.ReturnCode.OK;
                }
                return moTools.Refuse("The operation " + oRegister.OPERATION_ID + " is none of Create (1), Update (2) and Remove (3).");
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Sends a push message to every device that the user USER_NAME registered, through the push service.</summary>
        public CEnumerator.ReturnCode SendMobileNotification(IOTNotification oNotification)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(oNotification.MESSAGE))
                {
                    return moTools.Refuse("The message (MESSAGE) is empty.");
                }
                // Devices are found by user name through USERS; a null name is sent as an empty
                // string.
                DataTable dtDevices = moData.GetDataSet("SELECT D.DEVICE_ID, D.PLATFORM FROM DEVICES D JOIN USERS U ON U.USER_ID = D.USER_ID WHERE U.USER_NAME = @NAME",
                    new Dictionary<string, object> { { "@NAME", oNotification.USER_NAME ?? string.Empty } }).Tables[0];
                if (dtDevices.Rows.Count == 0)
                {
                    return moTools.Refuse("The user " + oNotification.USER_NAME + " has no device registered for push messages.");
                }
                foreach (DataRow oDevice in dtDevices.Rows)
                {
                    // The base address comes from WRENCH_PUSH, with a built-in default when the
                    // variable is unset, and /push/send is appended to it.
                    if (!Post((Environment.GetEnvironmentVariable("WRENCH_PUSH") ?? "http://127.0.0.1:5090") + "/push/send", new { DeviceId = (string)oDevice["DEVICE_ID"],
                        Platform = Convert.ToString(oDevice["PLATFORM"]), Title = oNotification.TITLE, Message = oNotification.MESSAGE }))
                    {
                        // Sending stops at the first refused device, and devices earlier in the
                        // list have already got the message.
                        return moTools.Refuse("The push service refused the message to the device " + oDevice["DEVICE_ID"] + ".");
                    }
                }
                return CEnumerator.ReturnCode.OK;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Sends a text message through the provider that the SMS setting saved last names.</summary>
        public CEnumerator.ReturnCode SendSMS(SMS oSms)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(oSms.MOBILE_NUMBER) || string.IsNullOrWhiteSpace(oSms.MESSAGE))
                {
                    return moTools.Refuse("The mobile number (MOBILE_NUMBER) or the message (MESSAGE) is empty.");
                }
                // The setting saved last wins: the highest SAVE_NO, and among equal SAVE_NO values
                // the highest id.
                DataTable dtSetting = moData.GetDataSet("SELECT PROVIDER_URL, SENDER_ID FROM SMS_CONFIGURATION ORDER BY SAVE_NO DESC, SMS_CONFIGURATION_ID DESC LIMIT 1").Tables[0];
                if (dtSetting.Rows.Count == 0)
                {
                    return moTools.Refuse("No SMS configuration is saved.");
                }
                // The provider gets the configured sender, the trimmed number and the message as
                // JSON; a status that is not a success becomes a refusal naming the number.
                return Post((string)dtSetting.Rows[0]["PROVIDER_URL"], new { From = Convert.ToString(dtSetting.Rows[0]["SENDER_ID"]), To = oSms.MOBILE_NUMBER.Trim(), Message = oSms.MESSAGE })
                    ? CEnumerator.ReturnCode.OK : moTools.Refuse("The SMS provider refused the message to " + oSms.MOBILE_NUMBER + ".");
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Posts a message as JSON; true when the receiver took it.</summary>
        private static bool Post(string sUrl, object oMessage)
        {
            using HttpClient oClient = new HttpClient();
            // The call blocks until the response arrives, and only the status code is read. A
            // network failure throws instead of returning false, and the catch blocks of SendSMS
            // and SendMobileNotification report it.
            return oClient.PostAsJsonAsync(sUrl, oMessage).GetAwaiter().GetResult().IsSuccessStatusCode;
        }
        #endregion
    }
}
