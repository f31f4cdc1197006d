/*
 * Keeps documents as files in the store folder plus DOCUMENT_FILES records, one record for each
 * revision, and runs live commenting sessions on those files. Most public methods catch exceptions
 * and report them through moTools.Refuse, giving back a ReturnCode or an empty DataResponse;
 * GetRevisionInfo throws when OBJECT_ID is missing. Content comes in and goes out as Base64.
 * SaveContent writes it under a fresh folder, and StorePath maps each FILE_URL back to a path
 * inside the store. Sessions move from OPEN to CLOSED to REMOVED, and a closed one may be reopened
 * as its next revision. Each session is tied to a configuration found by the object type of its
 * file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Wrench_DataContract.Document;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Documents: files in the file store (CTools.FilesFolder) with their records, one record a
    /// revision of a document; live commenting sessions on a file and their configuration per
    /// object type; file-name templates.
    /// </summary>
    public class CDocument
    {
        /// <summary>
        /// Session states as stored in LIVE_COMMENT_SESSION.STATUS, and the viewer type that may
        /// not comment. VIEWER is also the type given to a participant named without one.
        /// </summary>
        private const string OPEN = "OPEN", CLOSED = "CLOSED", REMOVED = "REMOVED", VIEWER = "VIEWER";
        /// <summary>
        /// Session read shared by ReadSession, the details read and the list read. It ends inside a
        /// WHERE clause that hides REMOVED sessions, so callers append " AND ..." conditions. The
        /// join adds the document, name and revision of the session's file to each row.
        /// </summary>
        private const string SESSION_COLUMNS =
            "SELECT S.SESSION_ID, S.FILE_ID, F.DOCUMENT_ID, F.FILE_NAME, F.REVISION AS FILE_REVISION, S.CONFIG_ID, S.SESSION_NAME, S.STATUS, S.REVISION, " +
            "S.CREATED_BY, S.CREATED_ON, S.END_ON, S.CLOSED_ON FROM LIVE_COMMENT_SESSION S JOIN DOCUMENT_FILES F ON F.FILE_ID = S.FILE_ID WHERE S.STATUS <> 'REMOVED'";
        private const string VIEWER_TYPE_COLUMNS =
            "SELECT S.SESSION_ID, @USER AS USER_ID, CASE WHEN S.CREATED_BY = @USER THEN 'HOST' ELSE P.VIEWER_TYPE END AS VIEWER_TYPE FROM LIVE_COMMENT_SESSION S " +
            "LEFT JOIN LIVE_COMMENT_PARTICIPANT P ON P.SESSION_ID = S.SESSION_ID AND P.USER_ID = @USER WHERE S.STATUS <> 'REMOVED' AND (S.CREATED_BY = @USER OR P.USER_ID IS NOT NULL)";

        /// <summary>
        /// Shared with the caller by reference. It supplies the user id (Session.UserId) and
        /// Messages.ProcessStatus, which the reads set on success.
        /// </summary>
        private CBaton moBaton;
        /// <summary>
        /// Each CDocument has its own data access.
        /// </summary>
        private CDataAccess moData = new CDataAccess();
        /// <summary>
        /// Refusals, filtered reads, mail and conversion to lists go through this object, which is
        /// built from the same baton.
        /// </summary>
        private CTools moTools;

        public CDocument(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Helpers
        /// <summary>Refuses when the value is empty and gives true then.</summary>
        private bool Missing(object oValue, string sName)
        {
            // Only a non-null value that is not a blank string passes. A boxed empty int? is null
            // and so fails, while 0 passes. The refusal is raised here, so callers only return
            // Failure.
            if (oValue != null && !(oValue is string sValue && sValue.Trim().Length == 0)) return false;
            moTools.Refuse(sName + " is required.");
            return true;
        }

        /// <summary>The first row that sSql reads with @ID = oId, or null.</summary>
        private DataRow ReadRow(string sSql, object oId) =>
            moData.GetDataSet(sSql, new Dictionary<string, object> { { "@ID", oId }, { "@USER", moBaton.Session.UserId } }).Tables[0].Rows.Cast<DataRow>().FirstOrDefault();

        /// <summary>
        /// Maps a database null to null and any other value, such as the Int64 that SQLite gives,
        /// to int.
        /// </summary>
        private static int? ToInt(object oValue) => oValue == DBNull.Value ? null : Convert.ToInt32(oValue);

        /// <summary>
        /// The whole record of one file revision, or null.
        /// </summary>
        private DataRow ReadFile(object oFileId) => ReadRow("SELECT * FROM DOCUMENT_FILES WHERE FILE_ID = @ID", oFileId);

        /// <summary>The value of the request's filter sName, or null.</summary>
        private static object Filter(DataRequest oRequest, string sName) =>
            oRequest?.objectProperties?.FirstOrDefault(x => string.Equals(x.PROPERTY, sName, StringComparison.OrdinalIgnoreCase))?.PROPERTY_VALUE;

        /// <summary>The place of a FILE_URL in the file store; a URL that leads out of the store is refused.</summary>
        private static string StorePath(string sFileUrl)
        {
            // GetFullPath resolves any ".." in the URL, and Path.Combine gives back the URL itself
            // when it is rooted, so both cases must still land under the store. Comparing with the
            // store folder plus a separator also rejects a sibling folder whose name starts with
            // the store's name.
            string sPath = Path.GetFullPath(Path.Combine(CTools.FilesFolder, sFileUrl));
            if (!sPath.StartsWith(CTools.FilesFolder + Path.DirectorySeparatorChar)) throw new ArgumentException("The file " + sFileUrl + " is outside the file store.");
            return sPath;
        }

        /// <summary>Writes the content as a new file of the store, in a folder of its own, and gives its FILE_URL.</summary>
        private static string SaveContent(string sFileName, byte[] arrContent, string sFolder = "")
        {
            // Each call makes a new folder of 32 hex digits from a GUID, so two uploads with the
            // same name never overwrite each other. GetFileName drops any folder part of the name
            // sent. Example: "report.pdf" with sFolder "temp/" gives "temp/<32 hex
            // digits>/report.pdf".
            string sFileUrl = sFolder + Guid.NewGuid().ToString("N") + "/" + Path.GetFileName(sFileName);
            // The new URL goes through the same store check before its folder is created.
            string sPath = StorePath(sFileUrl);
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            File.WriteAllBytes(sPath, arrContent);
            return sFileUrl;
        }

        /// <summary>
        /// Records a file: the first revision of a new document, or the next revision of DOCUMENT_ID,
        /// which takes what the item leaves empty from the revision before. Content given is saved
        /// first; without it the FILE_URL must already be in the store. FILE_ID, DOCUMENT_ID and
        /// FILE_URL are put back on the item.
        /// </summary>
        private CEnumerator.ReturnCode StoreFile(DocumentFile oFile, byte[] arrContent)
        {
            // A DOCUMENT_ID that is given must already have at least one revision. Without a
            // DOCUMENT_ID, a new document is started.
            if (oFile.DOCUMENT_ID.HasValue && ReadRow("SELECT 1 FROM DOCUMENT_FILES WHERE DOCUMENT_ID = @ID", oFile.DOCUMENT_ID) == null)
                return moTools.Refuse("The document " + oFile.DOCUMENT_ID + " is unknown.");
            // Content wins over FILE_URL: when content is sent, any FILE_URL on the item is
            // replaced by the new one.
            if (arrContent != null)
                oFile.FILE_URL = SaveContent(oFile.FILE_NAME, arrContent);
            else if (Missing(oFile.FILE_URL, "FILE_URL"))
                return CEnumerator.ReturnCode.Failure;
            else if (!File.Exists(StorePath(oFile.FILE_URL)))
                return moTools.Refuse("The file " + oFile.FILE_URL + " is not in the file store.");
            // The FROM (SELECT 1) LEFT JOIN yields exactly one row even when the document has no
            // revision yet, and L is all null then. REVISION becomes the latest plus one, or 0: a
            // latest revision of 2 gives 3. Each other column takes the item's value, else the
            // latest revision's. The name falls back to the last part of FILE_URL, and IS_TEMPLATE
            // falls back to 0.
            oFile.FILE_ID = Convert.ToInt32(moData.GetValue(
                "INSERT INTO DOCUMENT_FILES (DOCUMENT_ID, FILE_NAME, FILE_URL, REVISION, OBJECT_ID, OBJECT_TYPE_ID, ORDER_ID, DOC_PROPERTY_ID, DOC_PROPERTY_TYPE, IS_TEMPLATE, CREATED_BY, CREATED_ON) " +
                "SELECT @DOC, COALESCE(@NAME, L.FILE_NAME, @URL_NAME), @URL, IFNULL(L.REVISION + 1, 0), COALESCE(@OBJECT, L.OBJECT_ID), COALESCE(@TYPE, L.OBJECT_TYPE_ID), " +
                "COALESCE(@ORDER, L.ORDER_ID), COALESCE(@PROPERTY, L.DOC_PROPERTY_ID), COALESCE(@PROPERTY_TYPE, L.DOC_PROPERTY_TYPE), COALESCE(@TEMPLATE, L.IS_TEMPLATE, 0), @USER, datetime('now') " +
                "FROM (SELECT 1) LEFT JOIN (SELECT * FROM DOCUMENT_FILES WHERE DOCUMENT_ID = @DOC ORDER BY REVISION DESC LIMIT 1) L ON 1 RETURNING FILE_ID",
                new Dictionary<string, object> { { "@DOC", oFile.DOCUMENT_ID }, { "@NAME", oFile.FILE_NAME }, { "@URL_NAME", Path.GetFileName(oFile.FILE_URL) },
                    { "@URL", oFile.FILE_URL }, { "@OBJECT", oFile.OBJECT_ID }, { "@TYPE", oFile.OBJECT_TYPE_ID }, { "@ORDER", oFile.ORDER_ID },
                    { "@PROPERTY", oFile.DOC_PROPERTY_ID }, { "@PROPERTY_TYPE", oFile.DOC_PROPERTY_TYPE }, { "@TEMPLATE", oFile.IS_TEMPLATE }, { "@USER", moBaton.Session.UserId } }));
            // For a new document, the item gets its own FILE_ID as its DOCUMENT_ID.
            oFile.DOCUMENT_ID = oFile.DOCUMENT_ID ?? oFile.FILE_ID;
            return CEnumerator.ReturnCode.Success;
        }

        /// <summary>Saves a file sent with its content as a new document, or as a new revision of DOCUMENT_ID.</summary>
        private CEnumerator.ReturnCode AddFile(DocumentFile oFile)
        {
            // Both checks run before decoding. An invalid Base64 string throws and reaches the
            // caller's catch.
            if (Missing(oFile.FILE_NAME, "FILE_NAME") || Missing(oFile.BASE64_STRING, "BASE64_STRING")) return CEnumerator.ReturnCode.Failure;
            byte[] arrContent = Convert.FromBase64String(oFile.BASE64_STRING);
            // Cleared so that the item given back does not carry the content.
            oFile.BASE64_STRING = null;
            return StoreFile(oFile, arrContent);
        }
        #endregion

        #region Files
        /// <summary>Saves the Base64 content in the file store and puts its FILE_URL on the item.</summary>
        public CEnumerator.ReturnCode DecodeFromBase64String(DocumentFile oFile)
        {
            try
            {
                if (Missing(oFile.FILE_NAME, "FILE_NAME") || Missing(oFile.BASE64_STRING, "BASE64_STRING")) return CEnumerator.ReturnCode.Failure;
                // Only the file is written. No DOCUMENT_FILES record is made, so it does not
                // appear among any revisions.
                oFile.FILE_URL = SaveContent(oFile.FILE_NAME, Convert.FromBase64String(oFile.BASE64_STRING));
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                // Any exception, from decoding or from the disk, becomes a refusal with its
                // message.
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Without FILE_ID, adds the file sent as a new document. With FILE_ID and content, records
        /// the content as the next revision of that file's document (the new FILE_ID comes back).
        /// With FILE_ID alone, fetches the file: its content comes back in BASE64_STRING.
        /// </summary>
        public CEnumerator.ReturnCode ManageFile(DocumentFile oFile)
        {
            try
            {
                // Without FILE_ID, the item is a brand new document and needs FILE_NAME and
                // content.
                if (!oFile.FILE_ID.HasValue) return AddFile(oFile);
                DataRow oRow = ReadFile(oFile.FILE_ID);
                if (oRow == null) return moTools.Refuse("The file " + oFile.FILE_ID + " is unknown.");
                // Setting DOCUMENT_ID makes AddFile store the content as the next revision of this
                // document rather than as a new one.
                oFile.DOCUMENT_ID = Convert.ToInt32(oRow["DOCUMENT_ID"]);
                if (oFile.BASE64_STRING != null)
                {
                    // Without a new name, the revision keeps the name of the file it revises. The
                    // FILE_ID on the item is replaced by the new revision's.
                    oFile.FILE_NAME = oFile.FILE_NAME ?? (string)oRow["FILE_NAME"];
                    return AddFile(oFile);
                }
                // Fetch branch: the name and URL come from the record and overwrite what the item
                // had.
                oFile.FILE_NAME = (string)oRow["FILE_NAME"];
                oFile.FILE_URL = (string)oRow["FILE_URL"];
                // The whole file is read into memory before it is encoded.
                oFile.BASE64_STRING = Convert.ToBase64String(File.ReadAllBytes(StorePath(oFile.FILE_URL)));
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Gives the file FILE_ID the name FILE_NAME, in the store and in its record; the new FILE_URL goes on the item.</summary>
        public CEnumerator.ReturnCode RenameFile(DocumentFile oFile)
        {
            try
            {
                // Both are required. An empty name string is refused before any file is touched.
                if (Missing(oFile.FILE_ID, "FILE_ID") || Missing(oFile.FILE_NAME, "FILE_NAME")) return CEnumerator.ReturnCode.Failure;
                DataRow oRow = ReadFile(oFile.FILE_ID);
                if (oRow == null) return moTools.Refuse("The file " + oFile.FILE_ID + " is unknown.");
                string sFileUrl = (string)oRow["FILE_URL"];
                // Keeps the folder part of the URL up to its last '/' and swaps in the new name.
                // Example: "abc/a.pdf" with FILE_NAME "x/b.pdf" gives "abc/b.pdf".
                oFile.FILE_URL = sFileUrl.Substring(0, sFileUrl.LastIndexOf('/') + 1) + Path.GetFileName(oFile.FILE_NAME);
                // The file is moved before the record changes. A failed move, such as one onto a
                // file that already exists, throws and leaves the record as it was.
                File.Move(StorePath(sFileUrl), StorePath(oFile.FILE_URL));
                // Only this revision's record is renamed; other revisions of the document keep
                // their names.
                moData.Execute("UPDATE DOCUMENT_FILES SET FILE_NAME = @NAME, FILE_URL = @URL WHERE FILE_ID = @ID",
                    new Dictionary<string, object> { { "@NAME", Path.GetFileName(oFile.FILE_NAME) }, { "@URL", oFile.FILE_URL }, { "@ID", oFile.FILE_ID } });
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The empty input of CopyDocument.</summary>
        public DataSet GetSchemaCopyDocument()
        {
            // CopyDocument reads FILE_ID and writes FILE_URL on each row of this table.
            DataSet dsSchema = new DataSet();
            DataTable dtMain = dsSchema.Tables.Add("INPUT_MAIN");
            dtMain.Columns.Add("PROCESS_ID", typeof(int));
            dtMain.Columns.Add("FILE_ID", typeof(int));
            dtMain.Columns.Add("FILE_URL", typeof(string));
            return dsSchema;
        }

        /// <summary>Copies the file of each INPUT_MAIN row into a new document with the same record data; the copy's FILE_URL goes on the row.</summary>
        public CEnumerator.ReturnCode CopyDocument(ref DataSet dsInput)
        {
            try
            {
                // Rows are handled in order and the first failure returns at once. Rows copied
                // before it stay copied and keep their new FILE_URL in dsInput.
                foreach (DataRow oInput in dsInput.Tables["INPUT_MAIN"].Rows)
                {
                    // A null or DBNull FILE_ID is refused.
                    if (Missing(ToInt(oInput["FILE_ID"]), "FILE_ID")) return CEnumerator.ReturnCode.Failure;
                    DataRow oRow = ReadFile(oInput["FILE_ID"]);
                    if (oRow == null) return moTools.Refuse("The file " + oInput["FILE_ID"] + " is unknown.");
                    // The copy carries no DOCUMENT_ID, so StoreFile starts a new document at
                    // revision 0. It gets the copied record data and the caller as its creator.
                    DocumentFile oCopy = new DocumentFile()
                    {
                        FILE_NAME = (string)oRow["FILE_NAME"],
                        OBJECT_ID = ToInt(oRow["OBJECT_ID"]),
                        OBJECT_TYPE_ID = ToInt(oRow["OBJECT_TYPE_ID"]),
                        ORDER_ID = ToInt(oRow["ORDER_ID"]),
                        DOC_PROPERTY_ID = ToInt(oRow["DOC_PROPERTY_ID"]),
                        DOC_PROPERTY_TYPE = ToInt(oRow["DOC_PROPERTY_TYPE"]),
                        IS_TEMPLATE = Convert.ToInt64(oRow["IS_TEMPLATE"]) == 1
                    };
                    // The content is read from the store and saved again under a fresh folder, so
                    // the two documents never share a file.
                    if (StoreFile(oCopy, File.ReadAllBytes(StorePath((string)oRow["FILE_URL"]))) != CEnumerator.ReturnCode.Success) return CEnumerator.ReturnCode.Failure;
                    oInput["FILE_URL"] = oCopy.FILE_URL;
                }
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Writes a temporary file (folder temp/ of the store) with the content sent, if any; sInfo gets its FILE_URL.</summary>
        public CEnumerator.ReturnCode CreateTempFile(DocumentFile oFile, ref string sInfo)
        {
            try
            {
                if (Missing(oFile.FILE_NAME, "FILE_NAME")) return CEnumerator.ReturnCode.Failure;
                // Without BASE64_STRING, the empty string decodes to no bytes and an empty file is
                // written. Nothing is recorded in DOCUMENT_FILES, and the item and sInfo get the
                // same URL.
                sInfo = oFile.FILE_URL = SaveContent(oFile.FILE_NAME, Convert.FromBase64String(oFile.BASE64_STRING ?? string.Empty), "temp/");
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The latest revision of each template file that the filters select, with its content as BASE64_STRING.</summary>
        public DataResponse GetTemplateFile(DataRequest oRequest)
        {
            try
            {
                // The correlated subquery keeps, for each document, only the row with the
                // document's highest REVISION. An older revision marked as a template is left out.
                // The request's filters are handed to GetFiltered with the name TEMPLATE_FILE.
                DataSet dsTemplates = moData.GetFiltered("SELECT FILE_ID, DOCUMENT_ID, FILE_NAME, FILE_URL, REVISION, OBJECT_ID, OBJECT_TYPE_ID FROM DOCUMENT_FILES F " +
                    "WHERE IS_TEMPLATE = 1 AND REVISION = (SELECT MAX(REVISION) FROM DOCUMENT_FILES WHERE DOCUMENT_ID = F.DOCUMENT_ID)", "TEMPLATE_FILE", oRequest.objectProperties);
                DataTable dtTemplates = dsTemplates.Tables[0];
                // No match is a refusal, answered with an empty response.
                if (dtTemplates.Rows.Count == 0)
                {
                    moTools.Refuse("No template file matches the request.");
                    return new DataResponse();
                }
                // Added after the read because the content is not in the database. Each row's file
                // is read in full from the store.
                dtTemplates.Columns.Add("BASE64_STRING", typeof(object));
                foreach (DataRow oRow in dtTemplates.Rows)
                {
                    oRow["BASE64_STRING"] = Convert.ToBase64String(File.ReadAllBytes(StorePath((string)oRow["FILE_URL"])));
                }
                // The success status is set explicitly here; the failure paths leave it to Refuse.
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;
                return new DataResponse() { DataList = moTools.DataSetToList(dsTemplates) };
            }
            catch (Exception ex)
            {
                moTools.Refuse(ex.Message);
                return new DataResponse();
            }
        }

        /// <summary>Merges the PDF files FILE_IDS page by page, in order, into a new file FILE_NAME of the store; sFileUrl gets its FILE_URL.</summary>
        public CEnumerator.ReturnCode MergeFiles(MergeFile oMerge, ref string sFileUrl)
        {
            try
            {
                // An empty FILE_IDS list is turned into null, so Missing refuses it like a missing
                // one.
                if (Missing(oMerge.FILE_NAME, "FILE_NAME") || Missing(oMerge.FILE_IDS?.Count > 0 ? oMerge.FILE_IDS : null, "FILE_IDS")) return CEnumerator.ReturnCode.Failure;
                using PdfDocument oMerged = new PdfDocument();
                // Files are merged in the order of FILE_IDS, and an id given twice is merged
                // twice. An unknown id stops the merge before anything is saved.
                foreach (int iFileId in oMerge.FILE_IDS)
                {
                    DataRow oRow = ReadFile(iFileId);
                    if (oRow == null) return moTools.Refuse("The file " + iFileId + " is unknown.");
                    using PdfDocument oInput = PdfReader.Open(StorePath((string)oRow["FILE_URL"]), PdfDocumentOpenMode.Import);
                    foreach (PdfPage oPage in oInput.Pages)
                    {
                        // Pages keep their order within each file.
                        oMerged.AddPage(oPage);
                    }
                }
                using MemoryStream oStream = new MemoryStream();
                // The merged PDF is built in memory and written once. It gets a store folder of
                // its own but no DOCUMENT_FILES record.
                oMerged.Save(oStream);
                sFileUrl = SaveContent(oMerge.FILE_NAME, oStream.ToArray());
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Bulk
        /// <summary>Saves one file of a bulk upload with its record.</summary>
        public CEnumerator.ReturnCode BulkFileUpload(DocumentFile oFile)
        {
            try
            {
                // Follows the same rules as a new upload through ManageFile: FILE_NAME and content
                // are required, and a DOCUMENT_ID makes the file the next revision of that
                // document.
                return AddFile(oFile);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Records one file that is already in the store (FILE_URL).</summary>
        public CEnumerator.ReturnCode BulkFileRegister(DocumentFile oFile)
        {
            try
            {
                // With no content, the FILE_URL must name a file already in the store. The record
                // points at that file without copying it.
                return StoreFile(oFile, null);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Revisions
        /// <summary>
        /// Every revision of the documents of the object, newest first per document, limited to the
        /// order and to the document property given where the flags ask for it. A missing OBJECT_ID
        /// throws: the gateways report it.
        /// </summary>
        public DataResponse GetRevisionInfo(RevisionInfoRequest oRequest)
        {
            // Thrown rather than refused, since this method has no catch.
            if (!oRequest.OBJECT_ID.HasValue) throw new ArgumentException("OBJECT_ID is required.");
            // A null OBJECT_TYPE_ID matches every type. SQLite's IS treats two nulls as equal, so
            // with CONSIDER_CURRENT_DOC_ORDER set and no ORDER_ID, only records without an order
            // are returned. A flag left null counts as false, and then that condition is skipped.
            return new DataResponse()
            {
                DataList = moTools.DataSetToList(moData.GetDataSet(
                    "SELECT DOCUMENT_ID, FILE_ID, FILE_NAME, FILE_URL, REVISION, OBJECT_ID, OBJECT_TYPE_ID, ORDER_ID, DOC_PROPERTY_ID, DOC_PROPERTY_TYPE, CREATED_BY, CREATED_ON " +
                    "FROM DOCUMENT_FILES WHERE OBJECT_ID = @OBJECT AND (@TYPE IS NULL OR OBJECT_TYPE_ID = @TYPE) AND (@BY_ORDER = 0 OR ORDER_ID IS @ORDER) " +
                    "AND (@BY_PROPERTY = 0 OR (DOC_PROPERTY_ID IS @PROPERTY AND DOC_PROPERTY_TYPE IS @PROPERTY_TYPE)) ORDER BY DOCUMENT_ID, REVISION DESC",
                    new Dictionary<string, object> { { "@OBJECT", oRequest.OBJECT_ID }, { "@TYPE", oRequest.OBJECT_TYPE_ID }, { "@ORDER", oRequest.ORDER_ID },
                        { "@BY_ORDER", oRequest.CONSIDER_CURRENT_DOC_ORDER == true }, { "@PROPERTY", oRequest.DOC_PROPERTY_ID },
                        { "@PROPERTY_TYPE", oRequest.DOC_PROPERTY_TYPE }, { "@BY_PROPERTY", oRequest.CONSIDER_CURRENT_DOC_PROPERTY == true } }, "REVISION_INFO"))
            };
        }
        #endregion

        #region Live commenting sessions
        /// <summary>The session SESSION_ID, refused (null) when unknown or, where sState is given, in another state.</summary>
        private DataRow ReadSession(int? iSessionId, string sState)
        {
            // A null id is refused here.
            if (Missing(iSessionId, "SESSION_ID")) return null;
            // SESSION_COLUMNS filters out removed sessions, so they count as unknown.
            DataRow oSession = ReadRow(SESSION_COLUMNS + " AND S.SESSION_ID = @ID", iSessionId);
            if (oSession == null)
                moTools.Refuse("The live commenting session " + iSessionId + " is unknown.");
            else if (sState != null && (string)oSession["STATUS"] != sState)
                moTools.Refuse("The live commenting session " + iSessionId + " is " + oSession["STATUS"] + ", not " + sState + ".");
            else
                return oSession;
            // Every refused path ends here with null.
            return null;
        }

        /// <summary>
        /// Checks that a session may be opened on the file: the file is known, its object type has
        /// a live commenting configuration (given back), and no session is open on its document.
        /// </summary>
        private CEnumerator.ReturnCode CheckNewSession(object oFileId, out DataRow oConfig)
        {
            // Set first because an out parameter must be assigned on every return. Callers read it
            // only after Success.
            oConfig = null;
            if (Missing(oFileId, "FILE_ID")) return CEnumerator.ReturnCode.Failure;
            DataRow oFile = ReadFile(oFileId);
            if (oFile == null) return moTools.Refuse("The file " + oFileId + " is unknown.");
            // Uses IS rather than =, so a file without an object type matches a configuration
            // whose OBJECT_TYPE_ID is null.
            oConfig = ReadRow("SELECT * FROM LIVE_COMMENT_CONFIG WHERE OBJECT_TYPE_ID IS @ID", oFile["OBJECT_TYPE_ID"]);
            if (oConfig == null) return moTools.Refuse("No live commenting configuration is set for the object type of the file " + oFileId + ".");
            // Open sessions are looked up through DOCUMENT_FILES across all revisions of the
            // document. One open session on any revision blocks a new one on another. A session
            // being revised is CLOSED and does not count.
            if (ReadRow("SELECT 1 FROM LIVE_COMMENT_SESSION S JOIN DOCUMENT_FILES F ON F.FILE_ID = S.FILE_ID WHERE F.DOCUMENT_ID = @ID AND S.STATUS = 'OPEN'", oFile["DOCUMENT_ID"]) != null)
                return moTools.Refuse("A live commenting session is already open on the document of the file " + oFileId + ".");
            return CEnumerator.ReturnCode.Success;
        }

        /// <summary>Refuses participants beyond the configuration's limit and unknown users; gives true when they may take part.</summary>
        private bool CheckParticipants(List<LiveCommentParticipant> lstParticipants, DataRow oConfig)
        {
            // A null list means the participants are left as they are, so there is nothing to
            // check.
            if (lstParticipants == null) return true;
            // No MAX_PARTICIPANTS means no limit. The host is not in the list and so is not
            // counted, while list entries are counted as given, a repeated user twice. Example: a
            // limit of 3 with 4 entries is refused.
            if (oConfig["MAX_PARTICIPANTS"] != DBNull.Value && lstParticipants.Count > Convert.ToInt32(oConfig["MAX_PARTICIPANTS"]))
            {
                moTools.Refuse("A session of this kind takes at most " + oConfig["MAX_PARTICIPANTS"] + " participants.");
                return false;
            }
            // Runs one query per participant and stops at the first unknown user; only that user
            // is named.
            LiveCommentParticipant oUnknown = lstParticipants.FirstOrDefault(x => ReadRow("SELECT 1 FROM USERS WHERE USER_ID = @ID", x.USER_ID) == null);
            if (oUnknown != null) moTools.Refuse("The user " + oUnknown.USER_ID + " is unknown.");
            return oUnknown == null;
        }

        /// <summary>Replaces the participants of the session when the item names them.</summary>
        private CEnumerator.ReturnCode SaveParticipants(int iSessionId, List<LiveCommentParticipant> lstParticipants)
        {
            // Null keeps the present participants. An empty list removes them all, because the
            // delete runs first.
            if (lstParticipants == null) return CEnumerator.ReturnCode.Success;
            moData.Execute("DELETE FROM LIVE_COMMENT_PARTICIPANT WHERE SESSION_ID = @ID", new Dictionary<string, object> { { "@ID", iSessionId } });
            foreach (LiveCommentParticipant oParticipant in lstParticipants)
            {
                // A participant without VIEWER_TYPE is stored as VIEWER, who may not comment.
                moData.Execute("INSERT OR REPLACE INTO LIVE_COMMENT_PARTICIPANT (SESSION_ID, USER_ID, VIEWER_TYPE) VALUES (@ID, @USER, @TYPE)",
                    new Dictionary<string, object> { { "@ID", iSessionId }, { "@USER", oParticipant.USER_ID }, { "@TYPE", oParticipant.VIEWER_TYPE ?? VIEWER } });
            }
            return CEnumerator.ReturnCode.Success;
        }

        /// <summary>Opens the session on the file (revision 0, hosted by the caller, ending after the configured minutes); its id goes on the item.</summary>
        public CEnumerator.ReturnCode CreateLiveCommentSession(LiveCommentSession oSession)
        {
            try
            {
                // Checked in this order. CheckParticipants runs only once CheckNewSession has
                // given the configuration. SESSION_NAME is required only here; update and revise
                // keep the old name when none is given.
                if (Missing(oSession.SESSION_NAME, "SESSION_NAME") || CheckNewSession(oSession.FILE_ID, out DataRow oConfig) != CEnumerator.ReturnCode.Success
                    || !CheckParticipants(oSession.PARTICIPANTS, oConfig))
                    return CEnumerator.ReturnCode.Failure;
                // END_ON is now plus the configured minutes: a DURATION_MINUTES of 30 gives
                // datetime('now', '+30 minutes'). When it is null, the concatenation is null and
                // so is END_ON. Times come from SQLite's datetime('now'), which is UTC.
                oSession.SESSION_ID = Convert.ToInt32(moData.GetValue(
                    "INSERT INTO LIVE_COMMENT_SESSION (FILE_ID, CONFIG_ID, SESSION_NAME, STATUS, REVISION, CREATED_BY, CREATED_ON, END_ON) " +
                    "VALUES (@FILE, @CONFIG, @NAME, 'OPEN', 0, @USER, datetime('now'), datetime('now', '+' || @MINUTES || ' minutes')) RETURNING SESSION_ID",
                    new Dictionary<string, object> { { "@FILE", oSession.FILE_ID }, { "@CONFIG", oConfig["CONFIG_ID"] }, { "@NAME", oSession.SESSION_NAME },
                        { "@USER", moBaton.Session.UserId }, { "@MINUTES", oConfig["DURATION_MINUTES"] } }));
                // The session row exists before the participants are written.
                return SaveParticipants(oSession.SESSION_ID.Value, oSession.PARTICIPANTS);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Renames an open session and replaces its participants where the item gives them.</summary>
        public CEnumerator.ReturnCode UpdateLiveCommentSession(LiveCommentSession oSession)
        {
            try
            {
                // Only open sessions may be changed; a closed one must be revised first.
                DataRow oRow = ReadSession(oSession.SESSION_ID, OPEN);
                // Participants are checked against the configuration the session already uses,
                // found by its CONFIG_ID rather than by the file's object type.
                if (oRow == null || !CheckParticipants(oSession.PARTICIPANTS, ReadRow("SELECT * FROM LIVE_COMMENT_CONFIG WHERE CONFIG_ID = @ID", oRow["CONFIG_ID"])))
                    return CEnumerator.ReturnCode.Failure;
                // A null SESSION_NAME keeps the old name.
                moData.Execute("UPDATE LIVE_COMMENT_SESSION SET SESSION_NAME = COALESCE(@NAME, SESSION_NAME) WHERE SESSION_ID = @ID",
                    new Dictionary<string, object> { { "@NAME", oSession.SESSION_NAME }, { "@ID", oSession.SESSION_ID } });
                return SaveParticipants(oSession.SESSION_ID.Value, oSession.PARTICIPANTS);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Closes an open session.</summary>
        public CEnumerator.ReturnCode CloseLiveCommentSession(LiveCommentSession oSession)
        {
            // Only an open session can be closed.
            return SetSessionState(oSession, OPEN, CLOSED);
        }

        /// <summary>Removes a closed session: it is kept as REMOVED and no read shows it.</summary>
        public CEnumerator.ReturnCode RemoveLiveCommentSession(LiveCommentSession oSession)
        {
            // Only a closed session can be removed, so an open one must be closed first.
            return SetSessionState(oSession, CLOSED, REMOVED);
        }

        /// <summary>
        /// Shared by Close and Remove. It checks the present state through ReadSession, then writes
        /// the new state.
        /// </summary>
        private CEnumerator.ReturnCode SetSessionState(LiveCommentSession oSession, string sFrom, string sTo)
        {
            try
            {
                if (ReadSession(oSession.SESSION_ID, sFrom) == null) return CEnumerator.ReturnCode.Failure;
                // COALESCE keeps the first closing time, so a session that is closed and later
                // removed keeps the time it was closed.
                moData.Execute("UPDATE LIVE_COMMENT_SESSION SET STATUS = @STATUS, CLOSED_ON = COALESCE(CLOSED_ON, datetime('now')) WHERE SESSION_ID = @ID",
                    new Dictionary<string, object> { { "@STATUS", sTo }, { "@ID", oSession.SESSION_ID } });
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Opens a closed session again as its next revision, on the file given or else on the
        /// latest revision of its document; participants are kept unless the item gives others.
        /// </summary>
        public CEnumerator.ReturnCode ReviseLiveCommentSession(LiveCommentSession oSession)
        {
            try
            {
                // Only closed sessions are revised; removed ones read as unknown.
                DataRow oRow = ReadSession(oSession.SESSION_ID, CLOSED);
                if (oRow == null) return CEnumerator.ReturnCode.Failure;
                // The cast to object lets ?? fall back to the FILE_ID of the latest revision of
                // the session's document when none is given.
                object oFileId = (object)oSession.FILE_ID ?? ReadRow("SELECT FILE_ID FROM DOCUMENT_FILES WHERE DOCUMENT_ID = @ID ORDER BY REVISION DESC LIMIT 1", oRow["DOCUMENT_ID"])["FILE_ID"];
                // The configuration is found again from the new file's object type, so it may
                // differ from the one the session had.
                if (CheckNewSession(oFileId, out DataRow oConfig) != CEnumerator.ReturnCode.Success || !CheckParticipants(oSession.PARTICIPANTS, oConfig))
                    return CEnumerator.ReturnCode.Failure;
                // The same SESSION_ID is reopened. REVISION goes up by one (0 to 1 on the first
                // revision), END_ON restarts from now, and CLOSED_ON is cleared so the next close
                // records a new time.
                moData.Execute("UPDATE LIVE_COMMENT_SESSION SET FILE_ID = @FILE, CONFIG_ID = @CONFIG, SESSION_NAME = COALESCE(@NAME, SESSION_NAME), STATUS = 'OPEN', " +
                    "REVISION = REVISION + 1, END_ON = datetime('now', '+' || @MINUTES || ' minutes'), CLOSED_ON = NULL WHERE SESSION_ID = @ID",
                    new Dictionary<string, object> { { "@FILE", oFileId }, { "@CONFIG", oConfig["CONFIG_ID"] }, { "@NAME", oSession.SESSION_NAME },
                        { "@MINUTES", oConfig["DURATION_MINUTES"] }, { "@ID", oSession.SESSION_ID } });
                return SaveParticipants(oSession.SESSION_ID.Value, oSession.PARTICIPANTS);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Records an activity of the caller (ACTIVITY_TYPE, e.g. JOIN, COMMENT, LEAVE) in an open
        /// session. Only the host and participants take part, and a VIEWER does not comment.
        /// </summary>
        public CEnumerator.ReturnCode ManageLiveCommentSessionActvites(LiveCommentSession oSession)
        {
            try
            {
                // Activities are recorded only in open sessions.
                DataRow oRow = ReadSession(oSession.SESSION_ID, OPEN);
                if (oRow == null || Missing(oSession.ACTIVITY_TYPE, "ACTIVITY_TYPE")) return CEnumerator.ReturnCode.Failure;
                // No row means the caller neither hosts nor takes part.
                DataRow oViewer = ReadRow(VIEWER_TYPE_COLUMNS + " AND S.SESSION_ID = @ID", oSession.SESSION_ID);
                if (oViewer == null) return moTools.Refuse("You are not a participant of the live commenting session " + oSession.SESSION_ID + ".");
                // Only COMMENT is barred for viewers, in any letter case; JOIN, LEAVE or any other
                // type is recorded for them too. The host's type is HOST, so the host is never
                // barred.
                if ((string)oViewer["VIEWER_TYPE"] == VIEWER && string.Equals(oSession.ACTIVITY_TYPE, "COMMENT", StringComparison.OrdinalIgnoreCase))
                    return moTools.Refuse("A viewer of the session cannot comment.");
                // The activity type is stored upper-cased and tied to the session's present
                // revision, so activities of different revisions stay apart. COMMENT_TEXT may be
                // null.
                moData.Execute("INSERT INTO LIVE_COMMENT_ACTIVITY (SESSION_ID, REVISION, USER_ID, ACTIVITY_TYPE, COMMENT_TEXT, CREATED_ON) VALUES (@ID, @REVISION, @USER, @TYPE, @TEXT, datetime('now'))",
                    new Dictionary<string, object> { { "@ID", oSession.SESSION_ID }, { "@REVISION", oRow["REVISION"] }, { "@USER", moBaton.Session.UserId },
                        { "@TYPE", oSession.ACTIVITY_TYPE.ToUpperInvariant() }, { "@TEXT", oSession.COMMENT_TEXT } });
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Checks that a session may be opened on the file of the filter FILE_ID.</summary>
        public CEnumerator.ReturnCode PreValidateLiveCommentSession(DataRequest oRequest)
        {
            try
            {
                // The filter's FILE_ID goes through the same checks as in
                // CreateLiveCommentSession. The configuration that is found is discarded.
                return CheckNewSession(Filter(oRequest, "FILE_ID"), out DataRow oConfig);
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>One session: the session, its participants and its activities.</summary>
        public DataResponse GetLiveCommentSessionDetails(GetLiveCommentSession oRequest)
        {
            try
            {
                // Unknown and removed sessions are refused before the read.
                if (ReadSession(oRequest.SESSION_ID, null) == null) return new DataResponse();
                // Three statements fill three named tables. Participants are joined with USERS to
                // add USER_NAME, and activities are ordered by ACTIVITY_ID.
                DataSet dsSession = moData.GetDataSet(SESSION_COLUMNS + " AND S.SESSION_ID = @ID; " +
                    "SELECT P.SESSION_ID, P.USER_ID, U.USER_NAME, P.VIEWER_TYPE FROM LIVE_COMMENT_PARTICIPANT P JOIN USERS U ON U.USER_ID = P.USER_ID WHERE P.SESSION_ID = @ID; " +
                    "SELECT * FROM LIVE_COMMENT_ACTIVITY WHERE SESSION_ID = @ID ORDER BY ACTIVITY_ID",
                    new Dictionary<string, object> { { "@ID", oRequest.SESSION_ID } }, "LIVE_COMMENT_SESSION", "LIVE_COMMENT_PARTICIPANT", "LIVE_COMMENT_ACTIVITY");
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;
                return new DataResponse() { DataList = moTools.DataSetToList(dsSession) };
            }
            catch (Exception ex)
            {
                moTools.Refuse(ex.Message);
                return new DataResponse();
            }
        }

        /// <summary>The sessions that the filters select.</summary>
        public DataResponse GetLiveCommentSessionList(DataRequest oRequest)
        {
            // Removed sessions never appear, since SESSION_COLUMNS excludes them.
            return moTools.Read(SESSION_COLUMNS, "LIVE_COMMENT_SESSION", oRequest);
        }

        /// <summary>The caller's viewer type (HOST, or the type given as participant) in the sessions that the filters select.</summary>
        public DataResponse GetLiveCommentViewerType(DataRequest oRequest)
        {
            // @USER is bound here because VIEWER_TYPE_COLUMNS uses it. Sessions the caller has no
            // part in are not in the result.
            return moTools.Read(VIEWER_TYPE_COLUMNS, "VIEWER_TYPE", oRequest, new Dictionary<string, object> { { "@USER", moBaton.Session.UserId } });
        }

        /// <summary>Mails the message to the host and the participants of the session who have a mail address.</summary>
        public CEnumerator.ReturnCode LiveCommentingNotification(LiveCommentingNotificationRequest oRequest)
        {
            try
            {
                // Works for open and closed sessions alike; removed ones are refused.
                DataRow oSession = ReadSession(oRequest.SESSION_ID, null);
                if (oSession == null) return CEnumerator.ReturnCode.Failure;
                // DISTINCT mails a host who is also a participant only once. Users with a null or
                // empty EMAIL are skipped.
                List<string> lstAddresses = moData.GetDataSet("SELECT DISTINCT EMAIL FROM USERS WHERE IFNULL(EMAIL, '') <> '' AND (USER_ID = @HOST OR USER_ID IN " +
                    "(SELECT USER_ID FROM LIVE_COMMENT_PARTICIPANT WHERE SESSION_ID = @ID))", new Dictionary<string, object> { { "@HOST", oSession["CREATED_BY"] }, { "@ID", oRequest.SESSION_ID } })
                    .Tables[0].Rows.Cast<DataRow>().Select(x => (string)x["EMAIL"]).ToList();
                if (lstAddresses.Count == 0) return moTools.Refuse("No one in the live commenting session " + oRequest.SESSION_ID + " has a mail address.");
                // One mail goes to each address. An exception from a send stops the rest and is
                // refused, though earlier mails are already sent.
                foreach (string sAddress in lstAddresses)
                {
                    // The body is the message, a blank line, then the session's name, state and
                    // revision, and the file's name and revision.
                    moTools.SendMail(sAddress, "Live commenting: " + oSession["SESSION_NAME"], (oRequest.MESSAGE ?? string.Empty) + Environment.NewLine + Environment.NewLine +
                        "Session: " + oSession["SESSION_NAME"] + " (" + oSession["STATUS"] + ", revision " + oSession["REVISION"] + ")" + Environment.NewLine +
                        "File: " + oSession["FILE_NAME"] + " (revision " + oSession["FILE_REVISION"] + ")");
                }
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Live commenting configuration
        /// <summary>Sets up live commenting for an object type (one configuration a type); its id goes on the item.</summary>
        public CEnumerator.ReturnCode CreateLiveCommentConfiguration(LiveCommentConfig oConfig)
        {
            try
            {
                // Both values are required.
                if (Missing(oConfig.CONFIG_NAME, "CONFIG_NAME") || Missing(oConfig.OBJECT_TYPE_ID, "OBJECT_TYPE_ID")) return CEnumerator.ReturnCode.Failure;
                // Only one configuration is allowed per object type, and this check runs before
                // the insert.
                if (ReadRow("SELECT 1 FROM LIVE_COMMENT_CONFIG WHERE OBJECT_TYPE_ID = @ID", oConfig.OBJECT_TYPE_ID) != null)
                    return moTools.Refuse("The object type " + oConfig.OBJECT_TYPE_ID + " has a live commenting configuration already.");
                // MAX_PARTICIPANTS and DURATION_MINUTES may be null. That means no participant
                // limit, and sessions opened without an END_ON.
                oConfig.CONFIG_ID = Convert.ToInt32(moData.GetValue("INSERT INTO LIVE_COMMENT_CONFIG (CONFIG_NAME, OBJECT_TYPE_ID, MAX_PARTICIPANTS, DURATION_MINUTES) VALUES (@NAME, @TYPE, @MAX, @MINUTES) RETURNING CONFIG_ID",
                    new Dictionary<string, object> { { "@NAME", oConfig.CONFIG_NAME }, { "@TYPE", oConfig.OBJECT_TYPE_ID }, { "@MAX", oConfig.MAX_PARTICIPANTS }, { "@MINUTES", oConfig.DURATION_MINUTES } }));
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Changes the values that the item gives of the configuration CONFIG_ID.</summary>
        public CEnumerator.ReturnCode UpdateLiveCommentConfiguration(LiveCommentConfig oConfig)
        {
            try
            {
                if (Missing(oConfig.CONFIG_ID, "CONFIG_ID")) return CEnumerator.ReturnCode.Failure;
                // Each null value keeps the stored one, so a value can be changed but not cleared.
                // A count of 0 changed rows occurs only for an unknown CONFIG_ID.
                if (moData.Execute("UPDATE LIVE_COMMENT_CONFIG SET CONFIG_NAME = COALESCE(@NAME, CONFIG_NAME), OBJECT_TYPE_ID = COALESCE(@TYPE, OBJECT_TYPE_ID), " +
                    "MAX_PARTICIPANTS = COALESCE(@MAX, MAX_PARTICIPANTS), DURATION_MINUTES = COALESCE(@MINUTES, DURATION_MINUTES) WHERE CONFIG_ID = @ID",
                    new Dictionary<string, object> { { "@NAME", oConfig.CONFIG_NAME }, { "@TYPE", oConfig.OBJECT_TYPE_ID }, { "@MAX", oConfig.MAX_PARTICIPANTS },
                        { "@MINUTES", oConfig.DURATION_MINUTES }, { "@ID", oConfig.CONFIG_ID } }) == 0)
                    return moTools.Refuse("The live commenting configuration " + oConfig.CONFIG_ID + " is unknown.");
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Removes the configuration CONFIG_ID unless an open session uses it.</summary>
        public CEnumerator.ReturnCode RemoveLiveCommentConfiguration(LiveCommentConfig oConfig)
        {
            try
            {
                if (Missing(oConfig.CONFIG_ID, "CONFIG_ID")) return CEnumerator.ReturnCode.Failure;
                // Only open sessions block removal; closed and removed sessions do not.
                if (ReadRow("SELECT 1 FROM LIVE_COMMENT_SESSION WHERE CONFIG_ID = @ID AND STATUS = 'OPEN'", oConfig.CONFIG_ID) != null)
                    return moTools.Refuse("The live commenting configuration " + oConfig.CONFIG_ID + " is in use by an open session.");
                // Zero deleted rows means the id was unknown.
                if (moData.Execute("DELETE FROM LIVE_COMMENT_CONFIG WHERE CONFIG_ID = @ID", new Dictionary<string, object> { { "@ID", oConfig.CONFIG_ID } }) == 0)
                    return moTools.Refuse("The live commenting configuration " + oConfig.CONFIG_ID + " is unknown.");
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The configuration CONFIG_ID.</summary>
        public DataResponse GetLiveCommentSessionConfigDetails(GetLiveCommentSessionConfig oRequest)
        {
            if (Missing(oRequest.CONFIG_ID, "CONFIG_ID")) return new DataResponse();
            // The id is bound as @ID, and the request is passed on to Read.
            DataResponse oResponse = moTools.Read("SELECT * FROM LIVE_COMMENT_CONFIG WHERE CONFIG_ID = @ID", "LIVE_COMMENT_CONFIG", oRequest,
                new Dictionary<string, object> { { "@ID", oRequest.CONFIG_ID } });
            // An empty result is refused, but the empty response is still returned.
            if (oResponse.DataList != null && oResponse.DataList["LIVE_COMMENT_CONFIG"].Count == 0)
                moTools.Refuse("The live commenting configuration " + oRequest.CONFIG_ID + " is unknown.");
            return oResponse;
        }

        /// <summary>The configurations that the filters select.</summary>
        public DataResponse GetLiveCommentSessionConfigList(GetLiveCommentSessionConfig oRequest)
        {
            return moTools.Read("SELECT * FROM LIVE_COMMENT_CONFIG", "LIVE_COMMENT_CONFIG", oRequest);
        }
        #endregion

        #region File-name templates
        /// <summary>Creates the template (no FILE_NAME_TEMPLATE_ID; the new id goes on the header) or changes the values given of an existing one.</summary>
        public CEnumerator.ReturnCode ManageFileNameTemplate(FileNameTemplate oTemplate)
        {
            try
            {
                FileTemplateHeader oHeader = oTemplate.fileTemplateHeader;
                // Missing only checks for null here.
                if (Missing(oHeader, "fileTemplateHeader")) return CEnumerator.ReturnCode.Failure;
                // One set of parameters serves both branches; @ID is null and unused on insert.
                Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@NAME", oHeader.TEMPLATE_NAME }, { "@TYPE", oHeader.OBJECT_TYPE_ID },
                    { "@PATTERN", oHeader.TEMPLATE_PATTERN }, { "@ID", oHeader.FILE_NAME_TEMPLATE_ID } };
                // With an id, the values given replace the stored ones and nulls keep them. No
                // updated row means the id is unknown.
                if (!oHeader.FILE_NAME_TEMPLATE_ID.HasValue)
                {
                    // A new template needs a name and a pattern; OBJECT_TYPE_ID may be null.
                    if (Missing(oHeader.TEMPLATE_NAME, "TEMPLATE_NAME") || Missing(oHeader.TEMPLATE_PATTERN, "TEMPLATE_PATTERN")) return CEnumerator.ReturnCode.Failure;
                    oHeader.FILE_NAME_TEMPLATE_ID = Convert.ToInt32(moData.GetValue(
                        "INSERT INTO FILE_NAME_TEMPLATE (TEMPLATE_NAME, OBJECT_TYPE_ID, TEMPLATE_PATTERN) VALUES (@NAME, @TYPE, @PATTERN) RETURNING FILE_NAME_TEMPLATE_ID", dicValues));
                }
                else if (moData.Execute("UPDATE FILE_NAME_TEMPLATE SET TEMPLATE_NAME = COALESCE(@NAME, TEMPLATE_NAME), OBJECT_TYPE_ID = COALESCE(@TYPE, OBJECT_TYPE_ID), " +
                    "TEMPLATE_PATTERN = COALESCE(@PATTERN, TEMPLATE_PATTERN) WHERE FILE_NAME_TEMPLATE_ID = @ID", dicValues) == 0)
                    return moTools.Refuse("The file-name template " + oHeader.FILE_NAME_TEMPLATE_ID + " is unknown.");
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The templates that the filters select.</summary>
        public DataResponse GetFilenameTemplateDetails(DataRequest oRequest)
        {
            return moTools.Read("SELECT * FROM FILE_NAME_TEMPLATE", "FILE_NAME_TEMPLATE", oRequest);
        }

        /// <summary>
        /// Makes a file name from the template of the filter FILE_NAME_TEMPLATE_ID: each {NAME} of
        /// its pattern takes the value of the filter NAME; a place without a value is refused.
        /// </summary>
        public DataResponse GenerateFileName(DataRequest oRequest)
        {
            try
            {
                // The template id comes from the request's filters and is found
                // case-insensitively, like every other name.
                object oTemplateId = Filter(oRequest, "FILE_NAME_TEMPLATE_ID");
                if (Missing(oTemplateId, "FILE_NAME_TEMPLATE_ID")) return new DataResponse();
                DataRow oTemplate = ReadRow("SELECT * FROM FILE_NAME_TEMPLATE WHERE FILE_NAME_TEMPLATE_ID = @ID", oTemplateId);
                if (oTemplate == null)
                {
                    moTools.Refuse("The file-name template " + oTemplateId + " is unknown.");
                    return new DataResponse();
                }
                List<string> lstMissing = new List<string>();
                // The pattern matches the innermost braces that hold at least one character, so
                // "{}" stays as written. Example: "{ORDER}_{REV}.pdf" with filters ORDER 15 and
                // REV 2 gives "15_2.pdf". A filter value that is an empty string counts as given.
                string sFileName = Regex.Replace((string)oTemplate["TEMPLATE_PATTERN"], @"\{([^{}]+)\}", oMatch =>
                {
                    object oValue = Filter(oRequest, oMatch.Groups[1].Value);
                    // Every missing name is collected, so the refusal lists all of them, and a
                    // name missing twice appears twice.
                    if (oValue == null) lstMissing.Add(oMatch.Groups[1].Value);
                    return Convert.ToString(oValue);
                });
                if (lstMissing.Count > 0)
                {
                    moTools.Refuse("No value is given for " + string.Join(", ", lstMissing) + ".");
                    return new DataResponse();
                }
                // The name comes back as a one-row table, FILE_NAME, together with the template
                // id.
                DataSet dsResult = new DataSet();
                DataTable dtResult = dsResult.Tables.Add("FILE_NAME");
                dtResult.Columns.Add("FILE_NAME_TEMPLATE_ID", typeof(object));
                dtResult.Columns.Add("FILE_NAME", typeof(object));
                dtResult.Rows.Add(oTemplate["FILE_NAME_TEMPLATE_ID"], sFileName);
                moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;
                return new DataResponse() { DataList = moTools.DataSetToList(dsResult) };
            }
            catch (Exception ex)
            {
                moTools.Refuse(ex.Message);
                return new DataResponse();
            }
        }
        #endregion
    }
}
