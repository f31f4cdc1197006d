using System;
using System.Collections.Generic;
using System.Data;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_MessageBank
{
    /// <summary>
    /// Reads message templates from the message bank (table MESSAGE_BANK) and fills them with the
    /// given parameters ({0}, {1}, ...). A module without its own text for an id takes the common
    /// text (module NONE).
    /// </summary>
    public static class CMsgManager
    {
        public static string GetMessage(CEnumerator.Modules eModule, int iMessageId, List<string> lstParameters = null, int iMessageType = CEnumerator.MSG_TYPE_ERROR)
        {
            DataSet dsMessage = new CDataAccess().GetDataSet(
                "SELECT MESSAGE_TEXT FROM MESSAGE_BANK WHERE MESSAGE_ID = @ID AND MODULE_ID IN (@MODULE, 0) ORDER BY MODULE_ID DESC LIMIT 1",
                new Dictionary<string, object> { { "@ID", iMessageId }, { "@MODULE", (int)eModule } });
            object[] arrParameters = (lstParameters ?? new List<string>()).ToArray();
            if (dsMessage.Tables[0].Rows.Count == 0)
            {
                return string.Join(" ", arrParameters);
            }
            return string.Format(Convert.ToString(dsMessage.Tables[0].Rows[0]["MESSAGE_TEXT"]), arrParameters);
        }
    }
}
