/*
 * Keeps this system's side of an exchange with other systems through an HTTP hub and a local file
 * share. Enrolment comes first: the hub gives a system key, stored in XCHANGE_ENROLMENT, and later
 * hub calls read that row through Enrolment and send the key. Sent and received exchanges are rows
 * of one table, XCHANGE, told apart by DIRECTION, and their changes are written to XCHANGE_LOG
 * through Log. Where a hub call backs a local write, the call comes first, so a hub refusal is
 * thrown, reaches the public method's catch and leaves that write undone. The file share is kept
 * apart from the database, as files under one root folder named by file URLs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.WrenchXchange;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Exchange with other systems through the hub (setting WRENCH_XCHANGE_HUB): this system's
    /// enrolment, the exchanges it sends and receives, receipts back to the sender, the log and
    /// files of each exchange, and the file share (setting WRENCH_FILE_SHARE).
    /// </summary>
    public class CWrenchXchange
    {
        private const string XCHANGE_SQL = "SELECT * FROM XCHANGE";
        /// <summary>
        /// The {0} slot takes extra columns: the history list fills it with nothing, the detail
        /// read with the log's details, the user's name and the exchange's systems and status; the
        /// USERS join is there for that name.
        /// </summary>
        private const string LOG_SQL = "SELECT L.LOG_ID, L.XCHANGE_ID, X.DIRECTION, X.SUBJECT, L.ACTION, L.LOGGED_ON{0} FROM XCHANGE_LOG L " +
            "JOIN XCHANGE X ON X.XCHANGE_ID = L.XCHANGE_ID LEFT JOIN USERS U ON U.USER_ID = L.USER_ID";

        /// <summary>
        /// The baton gives the session, whose user is recorded in every log entry and in the
        /// enrolment, and the messages that Fill reads the status from.
        /// </summary>
        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        public CWrenchXchange(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        private static string HubUrl => (Environment.GetEnvironmentVariable("WRENCH_XCHANGE_HUB") ?? "http://127.0.0.1:5090").TrimEnd('/');

        /// <summary>
        /// Read anew on each use, creating the folder when it is not there yet, and given as a full
        /// path so SharePath can compare other full paths against it.
        /// </summary>
        private static string ShareRoot =>
            Directory.CreateDirectory(Environment.GetEnvironmentVariable("WRENCH_FILE_SHARE") ?? Path.Combine(AppContext.BaseDirectory, "fileshare")).FullName;

        /// <summary>SQL parameters from name, value, name, value, ...</summary>
        private static Dictionary<string, object> P(params object[] arrPairs) => arrPairs.Chunk(2).ToDictionary(x => (string)x[0], x => x[1]);

        #region Hub
        /// <summary>POSTs oBody to the hub (GETs without one) with this system's key; a refusal is thrown.</summary>
        private JsonNode Hub(string sPath, object oBody, DataRow oEnrolment)
        {
            using HttpClient oClient = new HttpClient();
            // Callers pass null to list (systems, inbox) and an object to write (the enrolment,
            // items, receipts).
            HttpRequestMessage oRequest = new HttpRequestMessage(oBody == null ? HttpMethod.Get : HttpMethod.Post, HubUrl + "/xchange/" + sPath);
            // Enrolment itself passes no row, since there is no key before the hub issues one.
            if (oEnrolment != null) oRequest.Headers.Add("X-Xchange-Key", (string)oEnrolment["SYSTEM_KEY"]);
            if (oBody != null) oRequest.Content = JsonContent.Create(oBody, options: JsonSerializerOptions.Default);
            HttpResponseMessage oAnswer = oClient.Send(oRequest);
            // The answer is read as text before the status check so the hub's own message goes
            // into the refusal.
            string sAnswer = oAnswer.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!oAnswer.IsSuccessStatusCode) throw new InvalidOperationException("The exchange hub refused: " + sAnswer);
            // An empty answer gives null; callers that index into the answer need a body.
            return sAnswer.Length == 0 ? null : JsonNode.Parse(sAnswer);
        }

        /// <summary>This system's enrolment; refused when it is not enrolled.</summary>
        private DataRow Enrolment()
        {
            // Only the first row is used; EnrollWrenchXchange refuses when a row exists, so there
            // is no second.
            DataRow oEnrolment = moData.GetDataSet("SELECT SYSTEM_NAME, SYSTEM_KEY, LAST_ENTRY_ID FROM XCHANGE_ENROLMENT").Tables[0].Rows.Cast<DataRow>().FirstOrDefault();
            // The null return is the signal: each caller checks it and stops with Failure or an
            // empty response.
            if (oEnrolment == null) moTools.Refuse("This system is not enrolled in the exchange. Enrol it first.");
            return oEnrolment;
        }

        /// <summary>
        /// Convert.ToString turns a null mail into an empty string, which the check in
        /// GetEnrollWrenchXchangeOTP tests for.
        /// </summary>
        private string UserMail() => Convert.ToString(moData.GetValue("SELECT EMAIL FROM USERS WHERE USER_ID = @ID", P("@ID", moBaton.Session.UserId)));
        #endregion

        #region Enrolment
        /// <summary>Mails a one-time code for the enrolment to the session user.</summary>
        public CEnumerator.ReturnCode GetEnrollWrenchXchangeOTP()
        {
            try
            {
                string sMail = UserMail();
                if (string.IsNullOrEmpty(sMail)) return moTools.Refuse("Sign in as a user with a mail address to enrol this system.");
                // The code is issued for the session user's mail, the same address
                // EnrollWrenchXchange later checks it with.
                new CAccessControl(ref moBaton).IssueOTP(moBaton.Session.UserId, sMail);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Enrols this system, once, at the hub under SYSTEM_NAME with the code GetEnrollWrenchXchangeOTP mailed.</summary>
        public CEnumerator.ReturnCode EnrollWrenchXchange(EnrollWrenchXchangeDetail oDetail)
        {
            try
            {
                // Checked first, so a second enrolment is refused before the code is checked or
                // the hub is asked.
                object oSystem = moData.GetValue("SELECT SYSTEM_NAME FROM XCHANGE_ENROLMENT");
                if (oSystem != null) return moTools.Refuse("This system is already enrolled as " + oSystem + ".");
                if (string.IsNullOrWhiteSpace(oDetail.SYSTEM_NAME)) return moTools.Refuse("The system name is required.");
                // A code that does not check out returns Failure with no refusal message from this
                // method.
                if (!new CAccessControl(ref moBaton).CheckOTP(UserMail(), oDetail.OTP)) return CEnumerator.ReturnCode.Failure;
                // The hub is asked without a key; the SYSTEM_KEY in its answer is what later calls
                // send as X-Xchange-Key. The name is trimmed here and in the insert, so the hub
                // and the local row agree.
                JsonNode oAnswer = Hub("systems", new { SYSTEM_NAME = oDetail.SYSTEM_NAME.Trim() }, null);
                // The row is written only after the hub answered, so a refused hub call leaves
                // this system unenrolled and the enrolment can be tried again.
                moData.Execute("INSERT INTO XCHANGE_ENROLMENT (SYSTEM_NAME, SYSTEM_KEY, ENROLLED_BY, ENROLLED_ON) VALUES (@NAME, @KEY, @USER_ID, datetime('now'))",
                    P("@NAME", oDetail.SYSTEM_NAME.Trim(), "@KEY", (string)oAnswer["SYSTEM_KEY"], "@USER_ID", moBaton.Session.UserId));
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>This system's enrolment: its name, the hub, who enrolled it and when.</summary>
        public CEnumerator.ReturnCode GetWrenchXchangeDetails(DataRequest oRequest, ref DataResponse oResponse)
        {
            // HUB_URL is not stored: @HUB puts the current setting into the row, so a changed
            // WRENCH_XCHANGE_HUB shows at once.
            return Fill(moTools.Read("SELECT E.SYSTEM_NAME, @HUB AS HUB_URL, U.USER_NAME AS ENROLLED_BY, E.ENROLLED_ON, E.LAST_ENTRY_ID FROM XCHANGE_ENROLMENT E " +
                "LEFT JOIN USERS U ON U.USER_ID = E.ENROLLED_BY", "XCHANGE_ENROLMENT", oRequest, P("@HUB", HubUrl)), ref oResponse);
        }

        /// <summary>The systems enrolled at the hub, to which this one can send, by the request's filters.</summary>
        public CEnumerator.ReturnCode GetWrenchXchangeSystemDetails(DataRequest oRequest, ref DataResponse oResponse)
        {
            try
            {
                DataRow oEnrolment = Enrolment();
                if (oEnrolment == null) return CEnumerator.ReturnCode.Failure;
                // The hub's answer is a JSON array; ReadJson turns its SYSTEM_NAME and ENROLLED_ON
                // into columns so the request's filters work on them as on a table.
                return Fill(ReadJson(Hub("systems", null, oEnrolment).ToJsonString(), "XCHANGE_SYSTEM", oRequest, "SYSTEM_NAME", "ENROLLED_ON"), ref oResponse);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Exchanges
        /// <summary>
        /// Writes an exchange and logs it: a new one (bReceived unset) after the hub took it for
        /// TO_SYSTEM; a received one, from the hub with its HUB_ID and sender, once.
        /// </summary>
        public CEnumerator.ReturnCode CreateXchangeRequest(XchangeDetail oDetail, bool bReceived)
        {
            try
            {
                DataRow oEnrolment = Enrolment();
                if (oEnrolment == null) return CEnumerator.ReturnCode.Failure;
                // Received exchanges already carry HUB_ID and both systems from the hub entry, so
                // they skip the checks and the hub call.
                if (!bReceived)
                {
                    if (string.IsNullOrWhiteSpace(oDetail.TO_SYSTEM) || string.IsNullOrWhiteSpace(oDetail.SUBJECT)) return moTools.Refuse("TO_SYSTEM and SUBJECT are required.");
                    // The sender is always this system, whatever FROM_SYSTEM the caller gave.
                    oDetail.FROM_SYSTEM = (string)oEnrolment["SYSTEM_NAME"];
                    // The hub keeps the exchange first; its HUB_ID and its form of TO_SYSTEM
                    // replace the caller's values, so the local row matches the hub and a receipt
                    // coming back by HUB_ID finds it.
                    JsonNode oKept = Hub("items", oDetail, oEnrolment);
                    (oDetail.HUB_ID, oDetail.TO_SYSTEM) = ((long)oKept["HUB_ID"], (string)oKept["TO_SYSTEM"]);
                }
                // OUT rows start as SENT and IN rows as NEW. When the insert conflicts with an
                // existing row nothing is written and RETURNING gives no id, so XCHANGE_ID stays
                // null.
                oDetail.XCHANGE_ID = (long?)moData.GetValue("INSERT INTO XCHANGE (DIRECTION, HUB_ID, FROM_SYSTEM, TO_SYSTEM, SUBJECT, OBJECT_TYPE, OBJECT_ID, CONTENT, STATUS, CREATED_ON) " +
                    "VALUES (@DIRECTION, @HUB_ID, @FROM, @TO, @SUBJECT, @TYPE, @OBJECT_ID, @CONTENT, @STATUS, datetime('now')) ON CONFLICT DO NOTHING RETURNING XCHANGE_ID",
                    P("@DIRECTION", bReceived ? "IN" : "OUT", "@HUB_ID", oDetail.HUB_ID, "@FROM", oDetail.FROM_SYSTEM, "@TO", oDetail.TO_SYSTEM, "@SUBJECT", oDetail.SUBJECT,
                        "@TYPE", oDetail.OBJECT_TYPE, "@OBJECT_ID", oDetail.OBJECT_ID, "@CONTENT", oDetail.CONTENT, "@STATUS", bReceived ? "NEW" : "SENT"));
                // Only a newly written row is logged, so a conflicting insert still returns
                // Success but adds no log entry; the detail names the other system.
                if (oDetail.XCHANGE_ID != null) Log(oDetail.XCHANGE_ID, bReceived ? "RECEIVED" : "SENT", bReceived ? "From " + oDetail.FROM_SYSTEM : "To " + oDetail.TO_SYSTEM);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Sets the remarks of an open exchange or closes it; a received one only after its receipt.</summary>
        public CEnumerator.ReturnCode UpdateXChange(XchangeInfo oInfo)
        {
            try
            {
                DataRow oXchange = Exchange(oInfo.XCHANGE_ID);
                if (oXchange == null) return CEnumerator.ReturnCode.Failure;
                // The status is trimmed and upper-cased, so " closed" counts as CLOSED; a blank
                // status leaves the status unchanged.
                string sStatus = string.IsNullOrWhiteSpace(oInfo.STATUS) ? null : oInfo.STATUS.Trim().ToUpperInvariant();
                if (sStatus == null && oInfo.REMARKS == null) return moTools.Refuse("Give the new STATUS (CLOSED) or REMARKS.");
                // Closing is the only change of status. In this order of checks a closed exchange
                // refuses even remarks, and a NEW received one takes remarks but cannot close
                // until its receipt makes it RECEIVED.
                if (sStatus != null && sStatus != "CLOSED") return moTools.Refuse("An exchange can only be set CLOSED.");
                if ((string)oXchange["STATUS"] == "CLOSED") return moTools.Refuse("The exchange is already closed.");
                if (sStatus != null && (string)oXchange["STATUS"] == "NEW") return moTools.Refuse("Record the receipt of a received exchange before closing it.");
                // COALESCE keeps a column as it was when its value is null, so a call with remarks
                // only leaves the status, and one with status only leaves the remarks.
                moData.Execute("UPDATE XCHANGE SET STATUS = COALESCE(@STATUS, STATUS), REMARKS = COALESCE(@REMARKS, REMARKS), UPDATED_ON = datetime('now') WHERE XCHANGE_ID = @ID",
                    P("@STATUS", sStatus, "@REMARKS", oInfo.REMARKS, "@ID", oInfo.XCHANGE_ID));
                // The log action is CLOSED when closing and UPDATED when only remarks change.
                Log(oInfo.XCHANGE_ID, sStatus ?? "UPDATED", oInfo.REMARKS);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Exchanges sent and received, with their files, by the request's filters.</summary>
        public CEnumerator.ReturnCode GetWrenchXchange(DataRequest oRequest, ref DataResponse oResponse)
        {
            // XCHANGE_SQL selects every column, including the XCHANGE_ID that WithFiles needs.
            return Fill(WithFiles(moTools.Read(XCHANGE_SQL, "XCHANGE", oRequest), "XCHANGE"), ref oResponse);
        }

        /// <summary>The exchange with the id given; refused when there is none.</summary>
        private DataRow Exchange(long? lXchangeId)
        {
            DataRow oXchange = moData.GetDataSet("SELECT DIRECTION, HUB_ID, STATUS FROM XCHANGE WHERE XCHANGE_ID = @ID", P("@ID", lXchangeId)).Tables[0].Rows.Cast<DataRow>().FirstOrDefault();
            if (oXchange == null) moTools.Refuse("No exchange has the id " + lXchangeId + ".");
            return oXchange;
        }

        /// <summary>Adds an entry to the exchange's log, by the session user.</summary>
        private void Log(long? lXchangeId, string sAction, string sDetails)
        {
            // USER_ID is the session's user, also for entries written while fetching the inbox.
            moData.Execute("INSERT INTO XCHANGE_LOG (XCHANGE_ID, ACTION, DETAILS, USER_ID, LOGGED_ON) VALUES (@ID, @ACTION, @DETAILS, @USER_ID, datetime('now'))",
                P("@ID", lXchangeId, "@ACTION", sAction, "@DETAILS", sDetails, "@USER_ID", moBaton.Session.UserId));
        }
        #endregion

        #region Inbox and receipts
        /// <summary>Takes the exchanges and receipts the hub kept since the last fetch, then lists those received.</summary>
        public DataResponse FetchXChangeInbox(DataRequest oRequest)
        {
            try
            {
                DataRow oEnrolment = Enrolment();
                if (oEnrolment == null) return new DataResponse();
                // The hub is asked only for entries after LAST_ENTRY_ID, the cursor kept in the
                // enrolment row; each entry has a KIND and an ENTRY_ID.
                foreach (JsonNode oEntry in Hub("inbox?after=" + oEnrolment["LAST_ENTRY_ID"], null, oEnrolment).AsArray())
                {
                    // A receipt names the hub id of an exchange this system sent, so it is matched
                    // among OUT rows by HUB_ID; any other entry is a received exchange.
                    if ((string)oEntry["KIND"] == "RECEIPT") SaveReceipt("DIRECTION = 'OUT' AND HUB_ID", oEntry["HUB_ID"].GetValue<long>(), oEntry.Deserialize<XchangeObjectLinkDetail>());
                    else if (CreateXchangeRequest(oEntry.Deserialize<XchangeDetail>(), true) != CEnumerator.ReturnCode.Success) return new DataResponse();
                    // The cursor moves after each entry, not at the end: with entries 11, 12 and
                    // 13 and a failure at 13, LAST_ENTRY_ID ends at 12 and 11 and 12 are not taken
                    // twice.
                    moData.Execute("UPDATE XCHANGE_ENROLMENT SET LAST_ENTRY_ID = @ID", P("@ID", oEntry["ENTRY_ID"].GetValue<long>()));
                }
                // The list shows every received exchange held here, not only those taken in this
                // fetch.
                return moTools.Read(XCHANGE_SQL + " WHERE DIRECTION = 'IN'", "XCHANGE_INBOX", oRequest);
            }
            catch (Exception ex)
            {
                moTools.Refuse(ex.Message);
                return new DataResponse();
            }
        }

        /// <summary>A received exchange with its files, by the request's filters (e.g. XCHANGE_ID); refused when none matches.</summary>
        public DataResponse FetchXChangeInboxItemDetails(DataRequest oRequest)
        {
            // Found runs before WithFiles, so when nothing matches the refusal stands and
            // WithFiles passes the empty response on.
            return WithFiles(Found(moTools.Read(XCHANGE_SQL + " WHERE DIRECTION = 'IN'", "XCHANGE_INBOX_ITEM", oRequest), "XCHANGE_INBOX_ITEM"), "XCHANGE_INBOX_ITEM");
        }

        /// <summary>Records the receipt (remarks, the object here linked) of an open received exchange, and sends it back.</summary>
        public CEnumerator.ReturnCode UpdateXChangeReceiptDetails(XchangeObjectLinkDetail oDetail)
        {
            try
            {
                DataRow oEnrolment = Enrolment();
                // Without an enrolment the exchange is not looked up, and the null left in
                // oXchange ends the call.
                DataRow oXchange = oEnrolment == null ? null : Exchange(oDetail.XCHANGE_ID);
                if (oXchange == null) return CEnumerator.ReturnCode.Failure;
                if ((string)oXchange["DIRECTION"] != "IN") return moTools.Refuse("A receipt is recorded for a received exchange only.");
                // Receipts may be sent again while the exchange is open; each one goes to the hub
                // and updates the one held here.
                if ((string)oXchange["STATUS"] == "CLOSED") return moTools.Refuse("The exchange is closed.");
                // The receipt goes to the sender through the hub before anything is written here,
                // so a hub refusal leaves the local exchange as it was.
                Hub("receipts", new { HUB_ID = oXchange["HUB_ID"], oDetail.REMARKS, oDetail.OBJECT_TYPE, oDetail.OBJECT_ID }, oEnrolment);
                // Here the received row is matched by its own XCHANGE_ID; the sender, fetching the
                // receipt, matches its OUT row by HUB_ID.
                SaveReceipt("DIRECTION = 'IN' AND XCHANGE_ID", oDetail.XCHANGE_ID, oDetail);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Writes a receipt onto the exchange that sMatch names by oKey, marks it received unless closed, and logs it.</summary>
        private void SaveReceipt(string sMatch, object oKey, XchangeObjectLinkDetail oDetail)
        {
            // sMatch is text placed into the SQL and ends in a column name, so it takes only the
            // fixed fragments the two callers give. Receipt values left null keep earlier ones,
            // RECEIPT_ON is set to now each time, and a CLOSED exchange stays closed while any
            // other becomes RECEIVED.
            object oXchangeId = moData.GetValue("UPDATE XCHANGE SET RECEIPT_REMARKS = COALESCE(@REMARKS, RECEIPT_REMARKS), LINK_OBJECT_TYPE = COALESCE(@TYPE, LINK_OBJECT_TYPE), " +
                "LINK_OBJECT_ID = COALESCE(@OBJECT_ID, LINK_OBJECT_ID), RECEIPT_ON = datetime('now'), STATUS = CASE STATUS WHEN 'CLOSED' THEN STATUS ELSE 'RECEIVED' END " +
                "WHERE " + sMatch + " = @KEY RETURNING XCHANGE_ID", P("@REMARKS", oDetail.REMARKS, "@TYPE", oDetail.OBJECT_TYPE, "@OBJECT_ID", oDetail.OBJECT_ID, "@KEY", oKey));
            // When no exchange matches, such as a receipt for one this system does not hold, there
            // is no id and no log entry.
            if (oXchangeId != null) Log((long)oXchangeId, "RECEIPT", oDetail.REMARKS);
        }

        /// <summary>The receipts of exchanges sent and received, by the request's filters; refused when none matches.</summary>
        public DataResponse GetXChangeReceiptDetails(DataRequest oRequest)
        {
            // RECEIPT_ON is set when a receipt is saved, so this lists exchanges of both
            // directions that have had one.
            return Found(moTools.Read("SELECT XCHANGE_ID, DIRECTION, HUB_ID, FROM_SYSTEM, TO_SYSTEM, SUBJECT, STATUS, RECEIPT_REMARKS, LINK_OBJECT_TYPE, LINK_OBJECT_ID, RECEIPT_ON " +
                "FROM XCHANGE WHERE RECEIPT_ON IS NOT NULL", "XCHANGE_RECEIPT", oRequest), "XCHANGE_RECEIPT");
        }
        #endregion

        #region Outbox and history
        /// <summary>The exchanges sent, with their state and receipts, by the request's filters.</summary>
        public DataResponse GetXChangeOutbox(DataRequest oRequest)
        {
            // OUT rows carry the receipt columns SaveReceipt writes, so the outbox shows whether
            // the receiver sent a receipt.
            return moTools.Read(XCHANGE_SQL + " WHERE DIRECTION = 'OUT'", "XCHANGE_OUTBOX", oRequest);
        }

        /// <summary>The log of the exchanges, by the request's filters (e.g. XCHANGE_ID).</summary>
        public DataResponse GetXChangeHistory(DataRequest oRequest)
        {
            return moTools.Read(string.Format(LOG_SQL, ""), "XCHANGE_HISTORY", oRequest);
        }

        /// <summary>Log entries in full (details, user, systems), by the request's filters (e.g. LOG_ID); refused when none matches.</summary>
        public DataResponse GetXChangeHistoryItemDetails(DataRequest oRequest)
        {
            return Found(moTools.Read(string.Format(LOG_SQL, ", L.DETAILS, U.USER_NAME, X.FROM_SYSTEM, X.TO_SYSTEM, X.STATUS"), "XCHANGE_HISTORY_ITEM", oRequest), "XCHANGE_HISTORY_ITEM");
        }
        #endregion

        #region Reads
        /// <summary>Puts a read into the gateway's response and gives its status.</summary>
        private CEnumerator.ReturnCode Fill(DataResponse oRead, ref DataResponse oResponse)
        {
            // Only the DataList is copied into the gateway's response.
            oResponse.DataList = oRead.DataList;
            // The code returned is whatever the baton's messages hold after the read.
            return (CEnumerator.ReturnCode)moBaton.Messages.ProcessStatus;
        }

        /// <summary>Refuses a read of table sTable that found no row.</summary>
        private DataResponse Found(DataResponse oRead, string sTable)
        {
            // A read with no DataList, or with rows, is passed on unchanged; only an empty table
            // is refused.
            if (oRead.DataList == null || oRead.DataList[sTable].Count > 0) return oRead;
            moTools.Refuse("Nothing matches the filters.");
            return new DataResponse();
        }

        /// <summary>Adds the table XCHANGE_FILE: the files attached to the exchanges of table sTable.</summary>
        private DataResponse WithFiles(DataResponse oRead, string sTable)
        {
            if (oRead.DataList == null) return oRead;
            // The rows' ids go into a JSON array for json_each: rows with XCHANGE_ID 4 and 9 give
            // "[4,9]", and no rows give "[]" and an empty XCHANGE_FILE table. Each row must have
            // an XCHANGE_ID field, else Single throws.
            string sIds = JsonSerializer.Serialize(oRead.DataList[sTable].Select(x => x.Single(y => y.FieldName == "XCHANGE_ID").Value));
            oRead.DataList["XCHANGE_FILE"] = moTools.DataSetToList(moData.GetDataSet("SELECT FILE_ID, XCHANGE_ID, FILE_NAME, ADDED_ON FROM XCHANGE_FILE " +
                "WHERE XCHANGE_ID IN (SELECT value FROM json_each(@IDS))", P("@IDS", sIds), "XCHANGE_FILE"))["XCHANGE_FILE"];
            return oRead;
        }

        /// <summary>Reads the objects of a JSON array, one column per name given, as table sTable by the request's filters.</summary>
        private DataResponse ReadJson(string sJson, string sTable, DataRequest oRequest, params string[] arrColumns)
        {
            // Each name becomes a column, e.g. "SYSTEM_NAME" gives json_extract(value,
            // '$.SYSTEM_NAME') AS SYSTEM_NAME; the names go into the SQL text, so they come only
            // from constants in this class, while the JSON goes in as @ROWS.
            return moTools.Read("SELECT " + string.Join(", ", arrColumns.Select(x => "json_extract(value, '$." + x + "') AS " + x)) + " FROM json_each(@ROWS)",
                sTable, oRequest, P("@ROWS", sJson));
        }
        #endregion

        #region Files
        /// <summary>Attaches the file at FILE_PATH to an open exchange (Create) into the file store, or removes FILE_ID (Remove).</summary>
        public CEnumerator.ReturnCode ManageXChangeFiles(XchangeFileManage oFile)
        {
            try
            {
                DataRow oXchange = Exchange(oFile.XCHANGE_ID);
                if (oXchange == null) return CEnumerator.ReturnCode.Failure;
                // A closed exchange refuses both adding and removing files.
                if ((string)oXchange["STATUS"] == "CLOSED") return moTools.Refuse("The exchange is closed.");
                // Each exchange's files sit in a folder named by its id under the application's
                // files folder; removal rebuilds the same path.
                string sFolder = Path.Combine(CTools.FilesFolder, "xchange", oFile.XCHANGE_ID.ToString());
                if (oFile.OPERATION_ID == (int)CEnumerator.Operation.Create)
                {
                    if (string.IsNullOrWhiteSpace(oFile.FILE_PATH) || !File.Exists(oFile.FILE_PATH)) return moTools.Refuse("No file is at FILE_PATH.");
                    // FILE_NAME, when given, names the stored copy; Path.GetFileName drops any
                    // folder part, so "sub/a.pdf" is stored as "a.pdf".
                    string sName = Path.GetFileName(string.IsNullOrWhiteSpace(oFile.FILE_NAME) ? oFile.FILE_PATH : oFile.FILE_NAME);
                    // Names are unique per exchange, and the check comes before the copy, so a
                    // refused duplicate leaves the stored file as it was.
                    if (moData.GetValue("SELECT 1 FROM XCHANGE_FILE WHERE XCHANGE_ID = @ID AND FILE_NAME = @NAME", P("@ID", oFile.XCHANGE_ID, "@NAME", sName)) != null)
                    {
                        return moTools.Refuse("The exchange already has a file named " + sName + ".");
                    }
                    // The copy is made before the row is written, and File.Copy does not
                    // overwrite.
                    File.Copy(oFile.FILE_PATH, Path.Combine(Directory.CreateDirectory(sFolder).FullName, sName));
                    oFile.FILE_ID = (long?)moData.GetValue("INSERT INTO XCHANGE_FILE (XCHANGE_ID, FILE_NAME, ADDED_ON) VALUES (@ID, @NAME, datetime('now')) RETURNING FILE_ID",
                        P("@ID", oFile.XCHANGE_ID, "@NAME", sName));
                    Log(oFile.XCHANGE_ID, "FILE ADDED", sName);
                    return CEnumerator.ReturnCode.Success;
                }
                if (oFile.OPERATION_ID != (int)CEnumerator.Operation.Remove) return moTools.Refuse("OPERATION_ID must be Create (1) or Remove (3).");
                // The delete names both FILE_ID and XCHANGE_ID, so a file of another exchange is
                // not removed; the returned name locates the stored copy.
                object oName = moData.GetValue("DELETE FROM XCHANGE_FILE WHERE FILE_ID = @FILE_ID AND XCHANGE_ID = @ID RETURNING FILE_NAME", P("@FILE_ID", oFile.FILE_ID, "@ID", oFile.XCHANGE_ID));
                if (oName == null) return moTools.Refuse("The exchange has no file with the id " + oFile.FILE_ID + ".");
                File.Delete(Path.Combine(sFolder, (string)oName));
                Log(oFile.XCHANGE_ID, "FILE REMOVED", (string)oName);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The full path of a place on the file share; a place outside it is thrown out.</summary>
        private static string SharePath(string sPath)
        {
            // Path.Combine ignores the root when sPath is absolute, so a full path, as
            // DownloadFromFileShare passes, is checked the same way; GetFullPath resolves "..", so
            // "../x" lands outside the root and is thrown out.
            string sRoot = ShareRoot, sFull = Path.GetFullPath(Path.Combine(sRoot, sPath));
            // The separator is added so the root itself, or a sibling folder whose name begins
            // with the root's, does not pass.
            if (!sFull.StartsWith(sRoot + Path.DirectorySeparatorChar)) throw new ArgumentException("The place named is not on the file share.");
            return sFull;
        }

        /// <summary>Copies a file to the share and gives its URL; the same file already there is NoDataFound.</summary>
        public CEnumerator.ReturnCode UploadToFileShare(string sFolderName, string sFileName, string sFilePath, ref string sFileUrl)
        {
            // Cleared first, so any refusal leaves the caller with no URL.
            sFileUrl = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(sFileName) || string.IsNullOrWhiteSpace(sFilePath) || !File.Exists(sFilePath)) return moTools.Refuse("Give FILE_NAME and the FILE_PATH of a file.");
                // Without a folder name the file goes to the root of the share.
                string sTarget = SharePath(Path.Combine(sFolderName ?? string.Empty, sFileName));
                bool bThere = File.Exists(sTarget);
                // A file already at the target counts as the same only when all its bytes match;
                // then it is left as it is.
                if (bThere && !File.ReadAllBytes(sTarget).SequenceEqual(File.ReadAllBytes(sFilePath))) return moTools.Refuse("Another file is already on the share as " + sFileName + ".");
                // The target's folders are created on the way, so the folder name may name several
                // new levels.
                if (!bThere) File.Copy(sFilePath, Path.Combine(Directory.CreateDirectory(Path.GetDirectoryName(sTarget)).FullName, Path.GetFileName(sTarget)));
                sFileUrl = new Uri(sTarget).AbsoluteUri;
                // NoDataFound tells the caller nothing was copied, though the URL is good.
                return bThere ? CEnumerator.ReturnCode.NoDataFound : CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Copies the share's file at sFileUrl to sTargetPath.</summary>
        public CEnumerator.ReturnCode DownloadFromFileShare(string sFileUrl, string sTargetPath)
        {
            try
            {
                // Only absolute file URIs pass; an http URL or a relative one is refused.
                if (string.IsNullOrWhiteSpace(sTargetPath) || !Uri.TryCreate(sFileUrl, UriKind.Absolute, out Uri oUrl) || !oUrl.IsFile)
                {
                    return moTools.Refuse("Give the FILE_URL of a file on the share and a TARGET_PATH.");
                }
                // The URI's local path is checked against the share, so a file URL outside it
                // throws and is refused in the catch.
                string sSource = SharePath(oUrl.LocalPath);
                if (!File.Exists(sSource)) return moTools.Refuse("The share has no file at " + sFileUrl + ".");
                // The target's folder is created when missing, and the copy overwrites a file
                // already at the target.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sTargetPath)));
                File.Copy(sSource, sTargetPath, true);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The files on the share (folder, name, size, time, URL), by the request's filters.</summary>
        public CEnumerator.ReturnCode GetFileShareInfo(DataRequest oRequest, ref DataResponse oResponse)
        {
            try
            {
                string sRoot = ShareRoot;
                // Every file under the root is listed, in all subfolders; FOLDER_NAME is relative
                // to the root, "." for files at the root itself, and MODIFIED_ON is the UTC write
                // time as text.
                string sFiles = JsonSerializer.Serialize(Directory.GetFiles(sRoot, "*", SearchOption.AllDirectories).Select(x => new FileInfo(x)).Select(x => new
                {
                    FOLDER_NAME = Path.GetRelativePath(sRoot, x.DirectoryName), FILE_NAME = x.Name, FILE_SIZE = x.Length,
                    MODIFIED_ON = x.LastWriteTimeUtc.ToString("yyyy-MM-dd HH:mm:ss"), FILE_URL = new Uri(x.FullName).AbsoluteUri
                }));
                // ReadJson lets the request's filters work on the listing as on a table.
                return Fill(ReadJson(sFiles, "FILE_SHARE", oRequest, "FOLDER_NAME", "FILE_NAME", "FILE_SIZE", "MODIFIED_ON", "FILE_URL"), ref oResponse);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion
    }
}
