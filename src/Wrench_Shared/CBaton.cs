using System.Collections.Generic;
using System.Threading;

namespace Wrench_Shared
{
    /// <summary>
    /// Carries one call's state from the gateway through the business layer: the session that the
    /// token names and the messages and statuses of every process in the call.
    /// </summary>
    public class CBaton
    {
        public CMessages Messages { get; } = new CMessages();
        public CSession Session { get; set; } = new CSession();
    }

    /// <summary>The session that ManageLogin found for the call's token.</summary>
    public class CSession
    {
        public CEnumerator.Modules ModuleId { get; set; }
        public long? UserId { get; set; }
        public bool IsGuest { get; set; }
        /// <summary>The vendor whose credentials opened the session (VendorManagement), else null.</summary>
        public string AuthenticationId { get; set; }
        /// <summary>The token that names the session.</summary>
        public string Token { get; set; }
    }

    /// <summary>
    /// Messages and statuses of a call, kept per process id. Setting ProcessStatus records it
    /// against the process id current at that moment.
    /// </summary>
    public class CMessages
    {
        public int ProcessId { get; set; } = 1;

        public int ProcessStatus
        {
            get { return ResponseProcessStatus.TryGetValue(ProcessId, out int iStatus) ? iStatus : 0; }
            set { ResponseProcessStatus[ProcessId] = value; }
        }

        /// <summary>Status per process id.</summary>
        public Dictionary<int, int> ResponseProcessStatus { get; } = new Dictionary<int, int>();

        /// <summary>Messages per process id.</summary>
        public Dictionary<int, List<string>> ProcessMessages { get; } = new Dictionary<int, List<string>>();

        /// <summary>
        /// Adds a message to the current process. A field name, row or column given with it is
        /// put in front of the text.
        /// </summary>
        public void Add(string sMessage, string sFieldName = "", int iRow = -1, int iColumn = -1, string sFieldValue = "",
            int iSeverity = 0, object oSource = null, CEnumerator.MessageType eMessageType = CEnumerator.MessageType.Error,
            object oData = null, CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.Default, object oTag = null)
        {
            string sText = sMessage ?? string.Empty;
            if (!string.IsNullOrEmpty(sFieldName)) sText = sFieldName + ": " + sText;
            if (iRow >= 0) sText = "Row " + iRow + (iColumn >= 0 ? ", column " + iColumn : "") + ": " + sText;
            if (!ProcessMessages.TryGetValue(ProcessId, out List<string> lstMessages))
            {
                lstMessages = new List<string>();
                ProcessMessages[ProcessId] = lstMessages;
            }
            lstMessages.Add(sText);
        }
    }

    /// <summary>Public constants; imported by the notification gateway.</summary>
    public class CPublic { }

    /// <summary>The caller's settings, per call.</summary>
    public static class UserInfo
    {
        private static readonly AsyncLocal<int> moLanguage = new AsyncLocal<int>();
        public static int Language { get { return moLanguage.Value; } set { moLanguage.Value = value; } }
    }
}

// Namespaces that the notification gateway imports; nothing is declared in them.
namespace Wrench_Shared.Security { }
namespace Wrench_Shared.Notification { }
