namespace Wrench_Shared
{
    /// <summary>
    /// Holds the codes shared by the gateways and the business layer. Each gateway spells the same
    /// meaning its own way, so every spelling of one meaning is a member with the same value.
    /// </summary>
    public class CEnumerator
    {
        /// <summary>Message type passed uncast where the message bank expects an error.</summary>
        public const int MSG_TYPE_ERROR = 1;

        #region Return codes
        /// <summary>
        /// Result of a call. Every failure spelling is -1 and every success spelling 1. The value
        /// -3 stays free: it is the partial status of bulk operations.
        /// </summary>
        public enum ReturnCode
        {
            Default = 0, Undefined = 0,
            Success = 1, SUCCESS = 1, Okay = 1, OK = 1, ProcessSuccess = 1, Completed = 1,
            Failure = -1, FAILURE = -1, Fail = -1, FAIL = -1, Failed = -1, FAILED = -1, Error = -1, ERROR = -1,
            NotOkay = -1, IS_NOT_OK = -1, GeneralFailure = -1, GeneralException = -1, OperationFailed = -1, AccessDenied = -1,
            ProcessFailure = -1, IS_NOT_SAVED = -1, UnHandledException = -1,
            ValidationFault = -2, ValidationFailed = -2,
            Warning = 2, MetaData = 3, NoDataFound = 4
        }
        #endregion

        #region Diagnostics
        /// <summary>Start (1) or end (2) of a traced call.</summary>
        public enum DiagnosisTrigger
        {
            Start = 1, START = 1, Entry = 1, ENTRY = 1, Enter = 1, EnterFunction = 1, StartBLMethod = 1, ExecutionStart = 1,
            ExpInterfaceStart = 1, WEBSERVICE_START = 1, StartTransaction = 1, ON = 1, MANAGE = 1,
            End = 2, END = 2, Exit = 2, EXIT = 2, Stop = 2, STOP = 2, ExitFunction = 2, FinishBLMethod = 2, ExecutionEnd = 2,
            ExpInterfaceEnd = 2, WEBSERVICE_END = 2, EndTransaction = 2, OFF = 2, COMPLETE = 2, Finish = 2
        }
        #endregion

        #region Modules
        /// <summary>Session scopes and message-bank module keys.</summary>
        public enum Modules
        {
            NONE = 0, None = 0,
            ALL = 1, All = 1, ANY = 1,
            GATEWAY = 2, Gateway = 2,
            LOC = 3, UIACCESSCONTROL = 4, PROJECTS = 5, BASE = 6, WorkflowManagement = 7, SHM = 8,
            COMMON = 9, INTERFACE = 10, DELEGATION = 11, COMMENTINGINFO = 12, DOCUMENT = 13, VIEWINIT = 14,
            WRQUBIC = 15, WRSHPMT = 16, QHSE = 17, GENERAL = 18, MASTER = 19, UTILITY = 20, MEETING = 21,
            LEAVE = 22, NOTIFICATION = 23, EXTENDEDMENU = 24, STAFF = 25, Reports = 26, Account = 27,
            SHORTMESSAGE = 28, EXCELGATEWAY = 29, MAIL = 30, SEMANTICQUERY = 31, Tender = 32,
            VendorManagement = 33, WORK_BREAKDOWN_STRUCTURE = 34
        }

        /// <summary>Session sub-scopes. COMMON_FUNCTIONS doubles as message id 1.</summary>
        public enum SubModules
        {
            NONE = 0, None = 0,
            ALL = 2, All = 2, ANY = 2,
            COMMON_FUNCTIONS = 1,
            TENDER = 3, REVERSE_BID = 4, MAINTAIN_SPECIALISATION = 5, ORDER_PREQUALIFICATION_TEMPLATE = 6,
            ORDER_PREQUALIFICATION_TEMPLATE_LIST = 7, LOC_LOCATION_REFRESH = 8, LOGIN = 9, SHM_SMS_CONFIGURATION = 10,
            WRK_WBS_HANDLER = 11, Workflow = 12
        }
        #endregion

        #region Messages and processes
        public enum MessageType { Error = 1, ERROR = 1, IS_ERROR = 1, Logical = 2 }
        public enum ErrorSeverity { Exception = 1 }
        public enum GatewayMsgCode { GatewayException = 1 }
        public enum MessageID { G_UNEXPECTED_ERROR = 1 }
        public enum MSG { MSG_SYSTEM_ERROR = 1 }
        public enum MsgCode { UNEXPECTED_ERR = 1 }
        public enum Message { SystemError = 1 }
        public static class UtilityErrors { public const int UNHANDLED = 1; }
        public static class FunctionName { public const int MAIL_GATEWAY = 1, SEMANTIC_QUERY_GATEWAY = 1, UTILITY_GATEWAY = 1; }
        public enum ProcessID { PROCESS_ID_1 = 1 }
        public enum ProcessStep { Init = 1 }
        public enum MsgProcessId { READ_START = 1 }
        public enum MessageProcess { SEMANTIC = 1 }
        public enum Processes { ClientSiteApp = 1 }
        public enum Functionality { BillOfQuantity_BulkImport = 1 }
        public enum ProcessStatus { Pending = 0, COMPLETED = 1 }
        #endregion

        #region Operations and categories
        public enum Operation { Create = 1, Update = 2, Remove = 3 }
        public enum TenderCategory { TENDER = 1, REVERSE_BID = 2 }

        /// <summary>Notification codes; a class so that its members can be imported.</summary>
        public class Notification
        {
            public enum Operations { Create = 1, Update = 2, Remove = 3 }
        }
        #endregion
    }

    /// <summary>The same holder under the name the work-breakdown gateway uses.</summary>
    public class Enumerators : CEnumerator { }
}
