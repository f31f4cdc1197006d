using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.Notifications
{
    /// <summary>A batch of notification configurations to create, update or remove.</summary>
    public class NotificationConfigurationRequest : BaseRequest
    {
        public List<NotificationConfiguration> notificationConfiguration { get; set; }
    }

    /// <summary>One item of a batch: its process id and the notification's settings.</summary>
    public class NotificationConfiguration
    {
        public int? PROCESS_ID { get; set; }
        public NotificationSettings notificationSettings { get; set; }
    }

    /// <summary>
    /// What a notification sends to whom: on EVENT_NAME, MESSAGE (with SUBJECT) goes to the users
    /// named in RECIPIENTS (user names separated by commas) by CHANNEL (MAIL, SMS or PUSH). As a
    /// filter, the fields filled select the configurations.
    /// </summary>
    public class NotificationSettings
    {
        public int? OPERATION_ID { get; set; }
        public int? NOTIFICATION_ID { get; set; }
        public string EVENT_NAME { get; set; }
        public string CHANNEL { get; set; }
        public string RECIPIENTS { get; set; }
        public string SUBJECT { get; set; }
        public string MESSAGE { get; set; }
    }

    /// <summary>Selects notification configurations by the settings filled.</summary>
    public class NotificationSettingsRequest : BaseRequest
    {
        public NotificationSettings notificationSettings { get; set; }
    }

    /// <summary>The configured notifications to send now, each selected by its settings.</summary>
    public class ProcessNotificationRequest : BaseRequest
    {
        public List<NotificationConfiguration> notification { get; set; }
    }

    /// <summary>A batch of device registrations for push messages.</summary>
    public class PushNotificationRegisterRequest : BaseRequest
    {
        public List<PushNotificationRegister> pushNotificationRegister { get; set; }
    }

    /// <summary>Registers (Create, Update) or removes (Remove) the caller's device DEVICE_ID.</summary>
    public class PushNotificationRegister
    {
        public int? PROCESS_ID { get; set; }
        public int? OPERATION_ID { get; set; }
        public string DEVICE_ID { get; set; }
        public string PLATFORM { get; set; }
        public string REGISTRATION_CODE { get; set; }
    }

    /// <summary>Push messages to send.</summary>
    public class SendIOTNotificationRequest : BaseRequest
    {
        public List<IOTNotification> iotNotification { get; set; }
    }

    /// <summary>A push message to every device registered by the user USER_NAME.</summary>
    public class IOTNotification
    {
        public string USER_NAME { get; set; }
        public string TITLE { get; set; }
        public string MESSAGE { get; set; }
    }

    /// <summary>Text messages to send.</summary>
    public class SmsRequest : BaseRequest
    {
        public List<SMS> sms { get; set; }
    }

    /// <summary>A text message to MOBILE_NUMBER.</summary>
    public class SMS
    {
        public int? PROCESS_ID { get; set; }
        public string MOBILE_NUMBER { get; set; }
        public string MESSAGE { get; set; }
    }
}
