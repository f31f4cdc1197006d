using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Wrench_DataContract.Utilities;
using Wrench_Shared;

namespace Wrench_Utilities
{
    /// <summary>
    /// Helpers of every gateway: the exit handler that turns the baton's messages into process
    /// details, the conversion of read rows for the client, and sending mail.
    /// </summary>
    public class CTools
    {
        private CBaton moBaton;

        public CTools(ref CBaton oBaton)
        {
            moBaton = oBaton;
        }

        #region Exit handling
        /// <summary>
        /// Writes one process detail per process id that has a status or a message. A process with
        /// messages but no status failed (its exception was caught); one with neither never ran.
        /// </summary>
        public void ExitHandler(object oRequest, ref List<ProcessDetail> lstProcessDetails)
        {
            lstProcessDetails = lstProcessDetails ?? new List<ProcessDetail>();
            CMessages oMessages = moBaton.Messages;
            foreach (int iProcessId in oMessages.ResponseProcessStatus.Keys.Union(oMessages.ProcessMessages.Keys).OrderBy(x => x))
            {
                bool bHasMessages = oMessages.ProcessMessages.TryGetValue(iProcessId, out List<string> lstMessages);
                lstProcessDetails.Add(new ProcessDetail()
                {
                    ProcessId = iProcessId,
                    ProcessStatus = oMessages.ResponseProcessStatus.TryGetValue(iProcessId, out int iStatus) ? iStatus : (int)CEnumerator.ReturnCode.Failure,
                    Messages = bHasMessages ? lstMessages : new List<string>()
                });
            }
        }

        /// <summary>Hands out every message of the call as plain text.</summary>
        public void ExitHandler(object oRequest, ref List<string> lstMessages, bool bWithProcessId)
        {
            lstMessages = lstMessages ?? new List<string>();
            foreach (KeyValuePair<int, List<string>> oProcess in moBaton.Messages.ProcessMessages.OrderBy(x => x.Key))
            {
                lstMessages.AddRange(oProcess.Value.Select(x => bWithProcessId ? oProcess.Key + ": " + x : x));
            }
        }

        /// <summary>The table in which batch methods report each process's outcome.</summary>
        public DataTable CreateTableProcessDetails()
        {
            DataTable dtProcessDetails = new DataTable("PROCESS_DETAILS");
            dtProcessDetails.Columns.Add("PROCESS_ID", typeof(int));
            dtProcessDetails.Columns.Add("PROCESS_STATUS", typeof(int));
            dtProcessDetails.Columns.Add("MESSAGE", typeof(string));
            return dtProcessDetails;
        }

        /// <summary>
        /// The input of one process: every table of dsInput with only the rows whose PROCESS_ID is
        /// iProcessId (a table without that column comes whole). With bKeyMain, INPUT_MAIN is keyed
        /// by PROCESS_ID, in dsInput and in the copy, so that merging the copy back updates the row.
        /// </summary>
        public T GetSingleProcessInputData<T>(int iProcessId, DataSet dsInput, bool bKeyMain) where T : DataSet
        {
            DataTable dtMain = dsInput.Tables["INPUT_MAIN"];
            if (bKeyMain && dtMain != null && dtMain.PrimaryKey.Length == 0) dtMain.PrimaryKey = new[] { dtMain.Columns["PROCESS_ID"] };
            DataSet dsProcess = new DataSet();
            foreach (DataTable dtTable in dsInput.Tables)
            {
                DataTable dtCopy = dtTable.Clone();
                dsProcess.Tables.Add(dtCopy);
                foreach (DataRow oRow in dtTable.Rows.Cast<DataRow>().Where(x => !dtTable.Columns.Contains("PROCESS_ID") || Convert.ToString(x["PROCESS_ID"]) == iProcessId.ToString()))
                {
                    dtCopy.ImportRow(oRow);
                }
            }
            return (T)dsProcess;
        }

        /// <summary>Adds the messages of one process to sMessage, separated by spaces.</summary>
        public void ManageMessage(int iProcessId, ref string sMessage)
        {
            if (moBaton.Messages.ProcessMessages.TryGetValue(iProcessId, out List<string> lstMessages))
            {
                sMessage = string.Join(" ", new[] { sMessage }.Concat(lstMessages).Where(x => !string.IsNullOrEmpty(x)));
            }
        }

        /// <summary>Puts a refusal on the baton and marks the current process failed.</summary>
        public CEnumerator.ReturnCode Refuse(string sMessage)
        {
            moBaton.Messages.Add(sMessage);
            moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Failure;
            return CEnumerator.ReturnCode.Failure;
        }
        #endregion

        #region Reads
        /// <summary>
        /// The read of every business class: runs sSql filtered by the request (CDataAccess.GetFiltered)
        /// as table sTableName, marks the process successful, or puts the failure on the baton.
        /// </summary>
        public DataResponse Read(string sSql, string sTableName, DataRequest oRequest, Dictionary<string, object> dicParameters = null)
        {
            try
            {
                DataResponse oResponse = new DataResponse();
                oResponse.DataList = DataSetToList(new CDataAccess().GetFiltered(sSql, sTableName, oRequest?.objectProperties, dicParameters));
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;
                return oResponse;
            }
            catch (Exception ex)
            {
                Refuse(ex.Message);
                return new DataResponse();
            }
        }
        #endregion

        #region Conversion
        /// <summary>Turns each table into a list of rows, each row a list of named, typed fields.</summary>
        public Dictionary<string, List<List<BaseDataType>>> DataSetToList(DataSet dsInput)
        {
            Dictionary<string, List<List<BaseDataType>>> dicResult = new Dictionary<string, List<List<BaseDataType>>>();
            foreach (DataTable dtTable in dsInput.Tables)
            {
                dicResult[dtTable.TableName] = dtTable.Rows.Cast<DataRow>().Select(oRow => dtTable.Columns.Cast<DataColumn>().Select(oColumn => new BaseDataType()
                {
                    FieldName = oColumn.ColumnName,
                    ValueType = oRow[oColumn] is long || oRow[oColumn] is int || oRow[oColumn] is double || oRow[oColumn] is decimal ? 0 : oRow[oColumn] is string ? 1 : 2,
                    Value = oRow[oColumn] == DBNull.Value ? null : oRow[oColumn]
                }).ToList()).ToList();
            }
            return dicResult;
        }
        #endregion

        #region Files
        /// <summary>The folder of the file store, named by the setting WRENCH_FILES (default: files beside the program).</summary>
        public static string FilesFolder =>
            Directory.CreateDirectory(Environment.GetEnvironmentVariable("WRENCH_FILES") ?? Path.Combine(AppContext.BaseDirectory, "files")).FullName;
        #endregion

        #region Mail
        /// <summary>
        /// Sends a mail through the setting WRENCH_SMTP: a folder (the mail is dropped there as a
        /// file) or an SMTP server as host[:port]. The sender is WRENCH_MAIL_FROM. The mail is kept
        /// in the mailbox (MAILBOX) of each user whose address it went to.
        /// </summary>
        public void SendMail(string sTo, string sSubject, string sBody)
        {
            string sSmtp = Environment.GetEnvironmentVariable("WRENCH_SMTP") ?? "localhost:25";
            using SmtpClient oClient = new SmtpClient();
            if (Directory.Exists(sSmtp))
            {
                oClient.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                oClient.PickupDirectoryLocation = sSmtp;
            }
            else
            {
                oClient.Host = sSmtp.Split(':')[0];
                oClient.Port = sSmtp.Contains(':') ? int.Parse(sSmtp.Split(':')[1]) : 25;
            }
            using MailMessage oMessage = new MailMessage(Environment.GetEnvironmentVariable("WRENCH_MAIL_FROM") ?? "wrench@localhost", sTo, sSubject, sBody);
            oClient.Send(oMessage);
            foreach (MailAddress oTo in oMessage.To)
            {
                new CDataAccess().Execute("INSERT INTO MAILBOX (USER_ID, SENDER, RECIPIENT, SUBJECT, BODY, SENT_ON) " +
                    "SELECT USER_ID, @FROM, @TO, @SUBJECT, @BODY, datetime('now') FROM USERS WHERE EMAIL = @TO COLLATE NOCASE",
                    new Dictionary<string, object> { { "@FROM", oMessage.From.Address }, { "@TO", oTo.Address }, { "@SUBJECT", sSubject }, { "@BODY", sBody } });
            }
        }
        #endregion
    }
}
