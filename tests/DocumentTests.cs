/*
 * Exercises the document gateway against files written into a temporary WRENCH_FILES directory. It
 * covers base64 decoding, adding, revising, fetching, renaming and copying files, temp and
 * template files, merging PDFs with PdfSharp, bulk upload and register, and revision history. It
 * also covers live comment sessions and their configuration, notification mail, and file name
 * templates. Most calls take a list of items each tagged with a PROCESS_ID and answer per item, so
 * tests put good and bad entries into one call and read each outcome with StatusOf. A revision
 * gets a new FILE_ID that shares the first file's DOCUMENT_ID. Live comment sessions rely on that
 * to follow a file to its newest revision, and revision history relies on it to return all
 * revisions of a document.
 */
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Wrench_DataContract.Document;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class DocumentTests : DatabaseTest
    {
        private readonly Document gateway = new Document();
        /// <summary>
        /// Each test instance gets its own temporary directory; gateway results give paths relative
        /// to it, which the tests join with Path.Combine before reading.
        /// </summary>
        private readonly string files = Directory.CreateTempSubdirectory().FullName;
        private readonly string token;

        public DocumentTests()
        {
            // Set before any gateway call so every file written in this test lands in this
            // instance's directory.
            Environment.SetEnvironmentVariable("WRENCH_FILES", files);
            token = SignIn();
        }

        private static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        private static object Value(string sql) => Query(sql).Rows[0][0];

        /// <summary>
        /// Picks the outcome of one process id, for calls where items succeed and fail side by
        /// side.
        /// </summary>
        private static int StatusOf(ProcessResponse response, int processId) => response.ProcessDetails.Single(x => x.ProcessId == processId).ProcessStatus;

        private ProcessResponse Add(params DocumentFile[] items) => gateway.ManageFile(new ManageFileRequest { Token = token, manageFiles = items.ToList() });

        /// <summary>
        /// Adds a new file to object 10 of object type 5 on order 7 and returns its FILE_ID; type 5
        /// is the type Configure sets live commenting up for.
        /// </summary>
        private int AddFile(string name, string text, int? objectId = 10, int? order = 7) =>
            Add(new DocumentFile { PROCESS_ID = 1, FILE_NAME = name, BASE64_STRING = B64(text), OBJECT_ID = objectId, OBJECT_TYPE_ID = 5, ORDER_ID = order }).ObjectInfo.Single().ObjectId;

        private static LiveCommentSession S(int id) => new LiveCommentSession { PROCESS_ID = 1, SESSION_ID = id };

        /// <summary>
        /// A null text leaves BASE64_STRING null, giving an item with no content to send.
        /// </summary>
        private static DocumentFile F(int process, string name, string text) => new DocumentFile { PROCESS_ID = process, FILE_NAME = name, BASE64_STRING = text == null ? null : B64(text) };

        private static List<DocumentFile> L(params DocumentFile[] items) => items.ToList();

        /// <summary>
        /// Posts one COMMENT to session 1 as the given user, to check which participants may
        /// comment.
        /// </summary>
        private ProcessResponse Activity(string who, string text) => gateway.ManageLiveCommentSessionActvites(new LiveCommentSessionsRequest { Token = who,
            LiveCommentSessions = new() { new LiveCommentSession { PROCESS_ID = 1, SESSION_ID = 1, ACTIVITY_TYPE = "COMMENT", COMMENT_TEXT = text } } });

        private ProcessResponse Sessions(Func<LiveCommentSessionsRequest, ProcessResponse> call, params LiveCommentSession[] items) =>
            call(new LiveCommentSessionsRequest { Token = token, LiveCommentSessions = items.ToList() });

        /// <summary>
        /// Live comment sessions on AddFile's files need this configuration for object type 5; max
        /// caps the participants and may be left null.
        /// </summary>
        private void Configure(int? max = null) =>
            Configs(gateway.CreateLiveCommentConfiguration, new LiveCommentConfig { PROCESS_ID = 1, CONFIG_NAME = "Drawings", OBJECT_TYPE_ID = 5, MAX_PARTICIPANTS = max, DURATION_MINUTES = 30 });

        /// <summary>
        /// Process ids are assigned 1, 2 and so on by position in the batch, so the second header
        /// is process 2.
        /// </summary>
        private ProcessResponse Templates(params FileTemplateHeader[] headers) => gateway.ManageFileNameTemplate(new FileNameTemplateRequest { Token = token,
            fileNameTemplateRequest = headers.Select((x, i) => new FileNameTemplate { PROCESS_ID = i + 1, fileTemplateHeader = x }).ToList() });

        private ProcessResponse Configs(Func<LiveCommentConfigRequests, ProcessResponse> call, params LiveCommentConfig[] items) =>
            call(new LiveCommentConfigRequests { Token = token, LiveCommentConfig = items.ToList() });

        /// <summary>
        /// Merges the given files in order into one output named all.pdf; process is echoed in
        /// ObjectInfo.
        /// </summary>
        private ProcessResponse Merge(int process, params int[] ids) =>
            gateway.MergeFiles(new MergeFileRequest { Token = token, mergeFiles = new MergeFile { PROCESS_ID = process, FILE_IDS = ids.ToList(), FILE_NAME = "all.pdf" } });

        /// <summary>
        /// Builds a PDF of the given number of blank pages in memory and returns it as base64, so
        /// merge results can be checked by page count.
        /// </summary>
        private static string Pdf(int pages)
        {
            using PdfDocument document = new PdfDocument();
            for (int i = 0; i < pages; i++) document.AddPage();
            using MemoryStream stream = new MemoryStream();
            document.Save(stream);
            return Convert.ToBase64String(stream.ToArray());
        }

        [Fact]
        public void FilesAreSavedAddedRevisedAndFetched()
        {
            // The valid entry is written and its relative path returned in Info; the invalid
            // base64 in process 2 fails on its own.
            ProcessResponse decoded = gateway.DecodeFromBase64String(new DecodeFromBase64Request { Token = token, decodeFromBase64Header = L(
                F(1, "a.txt", "alpha"),
                new DocumentFile { PROCESS_ID = 2, FILE_NAME = "b.txt", BASE64_STRING = "%%" }) });
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(files, decoded.ObjectInfo.Single().Info)));
            Assert.Equal(-1, StatusOf(decoded, 2));

            int first = AddFile("spec.txt", "one");
            // Sending FILE_ID with content makes a revision: a new row with revision 1 whose
            // DOCUMENT_ID is the first file's id.
            ProcessResponse revised = Add(new DocumentFile { PROCESS_ID = 1, FILE_ID = first, BASE64_STRING = B64("two") });
            int second = revised.ObjectInfo.Single().ObjectId;
            Assert.Equal(1L, Value("SELECT REVISION FROM DOCUMENT_FILES WHERE FILE_ID = " + second));
            Assert.Equal((long)first, Value("SELECT DOCUMENT_ID FROM DOCUMENT_FILES WHERE FILE_ID = " + second));

            // Sending FILE_ID without content fetches the file: its content comes back as base64
            // in Info, and unknown FILE_ID 99 fails as a separate entry.
            ProcessResponse fetched = Add(new DocumentFile { PROCESS_ID = 1, FILE_ID = second }, new DocumentFile { PROCESS_ID = 2, FILE_ID = 99 });
            Assert.Equal(B64("two"), fetched.ObjectInfo.Single().Info);
            Assert.Contains("unknown", fetched.ProcessDetails[1].Messages.Single());
            // A new file naming a DOCUMENT_ID that does not exist is refused.
            Assert.Equal(-1, StatusOf(Add(new DocumentFile { PROCESS_ID = 1, FILE_NAME = "x", BASE64_STRING = B64("x"), DOCUMENT_ID = 42 }), 1));
        }

        [Fact]
        public void FilesAreRenamedCopiedAndTempAndTemplateFilesMade()
        {
            int id = AddFile("old.txt", "content");
            // Rename without a new name fails for that entry only; the renamed file's stored URL
            // still holds the original content.
            ProcessResponse renamed = gateway.RenameFile(new FileRenameRequest { Token = token, FileRenameList = L(
                new DocumentFile { PROCESS_ID = 1, FILE_ID = id, FILE_NAME = "new.txt" }, new DocumentFile { PROCESS_ID = 2, FILE_ID = id }) });
            Assert.Equal(-1, StatusOf(renamed, 2));
            string url = (string)Value("SELECT FILE_URL FROM DOCUMENT_FILES WHERE FILE_NAME = 'new.txt'");
            Assert.Equal("content", File.ReadAllText(Path.Combine(files, url)));

            // Copy returns process id 4 with the copy's path; the copy becomes a second document
            // on object 10, and unknown FILE_ID 77 fails.
            ProcessResponse copied = gateway.CopyDocument(new CopyRequest { Token = token, copyFile = L(
                new DocumentFile { PROCESS_ID = 4, FILE_ID = id }, new DocumentFile { PROCESS_ID = 5, FILE_ID = 77 }) });
            Assert.Equal(4, copied.ObjectInfo.Single().ProcessId);
            Assert.Equal("content", File.ReadAllText(Path.Combine(files, copied.ObjectInfo.Single().Info)));
            Assert.Equal(2L, Value("SELECT COUNT(DISTINCT DOCUMENT_ID) FROM DOCUMENT_FILES WHERE OBJECT_ID = 10"));
            Assert.Equal(-1, StatusOf(copied, 5));

            // Temporary files are written under a temp/ prefix inside the files directory.
            ProcessResponse temp = gateway.CreateTempFile(new CreateTempFileRequest { Token = token, createTempFile = F(1, "t.txt", "tmp") });
            Assert.StartsWith("temp/", temp.ObjectInfo.Single().Info);

            // A template file is stored for object type 8 and read back by type; type 5 has no
            // template, so the lookup fails.
            Add(new DocumentFile { PROCESS_ID = 1, FILE_NAME = "form.txt", BASE64_STRING = B64("form"), OBJECT_TYPE_ID = 8, IS_TEMPLATE = true });
            DataResponse template = gateway.GetTemplateFile(Request(token, "OBJECT_TYPE_ID", 8));
            Assert.Equal(B64("form"), Field(template, "TEMPLATE_FILE", "BASE64_STRING"));
            Assert.Equal(-1, Status(gateway.GetTemplateFile(Request(token, "OBJECT_TYPE_ID", 5)).ProcessDetails));
        }

        [Fact]
        public void PdfFilesAreMergedPageByPage()
        {
            // Two pages plus one page give a merged file of three, in the order the ids were
            // passed.
            int two = Add(new DocumentFile { PROCESS_ID = 1, FILE_NAME = "a.pdf", BASE64_STRING = Pdf(2) }).ObjectInfo.Single().ObjectId;
            int one = Add(new DocumentFile { PROCESS_ID = 1, FILE_NAME = "b.pdf", BASE64_STRING = Pdf(1) }).ObjectInfo.Single().ObjectId;
            ProcessResponse merged = Merge(3, two, one);
            Assert.Equal(3, merged.ObjectInfo.Single().ProcessId);
            // Import mode is enough to count pages without changing the file.
            using (PdfDocument result = PdfReader.Open(Path.Combine(files, merged.ObjectInfo.Single().Info), PdfDocumentOpenMode.Import))
                Assert.Equal(3, result.PageCount);

            // A text file among the inputs makes the whole merge fail, and so does an empty list
            // of ids.
            int text = AddFile("c.txt", "no pdf");
            Assert.Equal(-1, Status(Merge(1, two, text).ProcessDetails));
            Assert.Equal(-1, Status(Merge(1).ProcessDetails));
        }

        [Fact]
        public void BulkUploadAndRegisterKeepTheirProgress()
        {
            // Bulk upload records progress under BULK_OPERATION_ID 7: three items counted and
            // three processed, with PROCESS_STATUS stored as -3 for this mix of two files with
            // content and one without.
            gateway.BulkFileUpload(new BulkFileUploadRequest { Token = token, BULK_OPERATION_ID = 7, bulkFileUpload = L(F(1, "a.txt", "a"), F(2, "b.txt", "b"), F(3, "c.txt", null)) });
            Assert.Equal("3 3 -3", string.Join(" ", Query("SELECT TOTAL_COUNT, PROCESS_COUNT, PROCESS_STATUS FROM BULK_OPERATION WHERE BULK_OPERATION_ID = 7").Rows[0].ItemArray));

            // A file decoded into the files directory is registered by its relative URL against
            // object 3 and takes its name from that file.
            string url = gateway.DecodeFromBase64String(new DecodeFromBase64Request { Token = token, decodeFromBase64Header = L(F(1, "d.txt", "d")) }).ObjectInfo.Single().Info;
            gateway.BulkFileRegister(new BulkFileRegisterRequest { Token = token, BULK_OPERATION_ID = 8, bulkFileRegister = L(
                new DocumentFile { PROCESS_ID = 1, FILE_URL = url, OBJECT_ID = 3 }) });
            Assert.Equal(1L, Value("SELECT PROCESS_STATUS FROM BULK_OPERATION WHERE BULK_OPERATION_ID = 8"));
            Assert.Equal("d.txt", Value("SELECT FILE_NAME FROM DOCUMENT_FILES WHERE OBJECT_ID = 3"));

            // Both entries fail: one path does not exist and one climbs out of the files directory
            // through "..", so the operation's status becomes -1.
            ProcessResponse refused = gateway.BulkFileRegister(new BulkFileRegisterRequest { Token = token, BULK_OPERATION_ID = 9, bulkFileRegister = L(
                new DocumentFile { PROCESS_ID = 1, FILE_URL = "nothere/x.txt" }, new DocumentFile { PROCESS_ID = 2, FILE_URL = "../outside.txt" }) });
            Assert.Equal(-1L, Value("SELECT PROCESS_STATUS FROM BULK_OPERATION WHERE BULK_OPERATION_ID = 9"));
            Assert.Contains("outside", refused.ProcessDetails[1].Messages.Single());
        }

        [Fact]
        public void RevisionHistoryIsReadForOneAndInBulk()
        {
            // Object 10 on order 7 gets two revisions of plan.txt; one more file sits on order 8
            // and another on object 11.
            int first = AddFile("plan.txt", "r0");
            Add(new DocumentFile { PROCESS_ID = 1, FILE_ID = first, BASE64_STRING = B64("r1") });
            AddFile("other.txt", "x", order: 8);
            AddFile("elsewhere.txt", "y", objectId: 11);

            // With CONSIDER_CURRENT_DOC_ORDER and order 7, only plan.txt's two revisions return,
            // newest first. Without the order, all three revision rows on object 10 are listed,
            // and a request without an object id fails.
            DataResponse one = gateway.GetRevisionInfo(new RevisionInfoRequest { Token = token, OBJECT_ID = 10, ORDER_ID = 7, CONSIDER_CURRENT_DOC_ORDER = true });
            Assert.Equal(1, Status(one.ProcessDetails));
            Assert.Equal(new object[] { 1L, 0L }, one.DataList["REVISION_INFO"].Select(r => r.Single(f => f.FieldName == "REVISION").Value));
            Assert.Equal(3, gateway.GetRevisionInfo(new RevisionInfoRequest { Token = token, OBJECT_ID = 10 }).DataList["REVISION_INFO"].Count);
            Assert.Equal(-1, Status(gateway.GetRevisionInfo(new RevisionInfoRequest { Token = token }).ProcessDetails));

            // Each result row keeps its PROCESS_ID: process 4 finds the order 8 file, process 5
            // the object 11 file, and process 6 fails because object 12 has no files.
            DataResponse bulk = gateway.GetRevisionInfoBulk(new RevisionInfoBulkRequest { Token = token, RevisionInfo = new() {
                new RevisionInfoItem { PROCESS_ID = 4, OBJECT_ID = 10, ORDER_ID = 8, CONSIDER_CURRENT_DOC_ORDER = true },
                new RevisionInfoItem { PROCESS_ID = 5, OBJECT_ID = 11 }, new RevisionInfoItem { PROCESS_ID = 6, OBJECT_ID = 12 } } });
            List<List<BaseDataType>> rows = bulk.DataList["REVISION_INFO"];
            Assert.Equal(new object[] { "other.txt", "elsewhere.txt" }, rows.Select(r => r.Single(f => f.FieldName == "FILE_NAME").Value));
            Assert.Equal(new object[] { 4, 5 }, rows.Select(r => r.Single(f => f.FieldName == "PROCESS_ID").Value));
            Assert.Equal(new[] { 1, 1, -1 }, bulk.ProcessDetails.Select(x => x.ProcessStatus));
        }

        [Fact]
        public void LiveCommentSessionGoesThroughItsLife()
        {
            // Users 2 and 3 are added with mail addresses after the signed-in user 1.
            AddUser("bob", "bob@localhost");
            AddUser("carol", "carol@localhost");
            int file = AddFile("drawing.txt", "r0");
            DataRequest check = Request(token, "FILE_ID", file);
            // Pre-validation fails until a configuration exists for the file's object type, and
            // fails again once the file has an open session.
            Assert.Equal(-1, Status(gateway.PreValidateLiveCommentSession(check).ProcessDetails));
            Configure(2);
            Assert.Equal(1, Status(gateway.PreValidateLiveCommentSession(check).ProcessDetails));

            // User 3 gets no VIEWER_TYPE and is later refused as a viewer when commenting; process
            // 2 asks for a second session on the same file and is refused because one is already
            // open.
            ProcessResponse created = Sessions(gateway.CreateLiveCommentSession,
                new LiveCommentSession { PROCESS_ID = 1, FILE_ID = file, SESSION_NAME = "Review", PARTICIPANTS = new() {
                    new() { USER_ID = 2, VIEWER_TYPE = "COMMENTER" }, new() { USER_ID = 3 } } },
                new LiveCommentSession { PROCESS_ID = 2, FILE_ID = file, SESSION_NAME = "Twice" });
            Assert.Contains("already open", created.ProcessDetails[1].Messages.Single());
            Assert.Equal(-1, Status(gateway.PreValidateLiveCommentSession(check).ProcessDetails));

            string bob = SignIn("bob"), carol = SignIn("carol");
            Assert.Equal("COMMENTER", Field(gateway.GetLiveCommentViewerType(Request(bob, "SESSION_ID", 1)), "VIEWER_TYPE", "VIEWER_TYPE"));
            Assert.Equal(1, Status(Activity(bob, "Fix grid B").ProcessDetails));
            Assert.Contains("viewer", Activity(carol, "No").ProcessDetails.Single().Messages.Single());

            Sessions(gateway.UpdateLiveCommentSession, new LiveCommentSession { PROCESS_ID = 1, SESSION_ID = 1, SESSION_NAME = "Review A" });
            DataResponse details = gateway.GetLiveCommentSessionDetails(new GetLiveCommentSession { Token = token, SESSION_ID = 1 });
            Assert.Equal("Review A", Field(details, "LIVE_COMMENT_SESSION", "SESSION_NAME"));
            Assert.Equal(2, details.DataList["LIVE_COMMENT_PARTICIPANT"].Count);
            Assert.Equal("Fix grid B", Field(details, "LIVE_COMMENT_ACTIVITY", "COMMENT_TEXT"));

            // An OPEN session can be neither revised nor removed; only close works, after which
            // update is refused because the session is no longer OPEN.
            Assert.Equal(-1, Status(Sessions(gateway.ReviseLiveCommentSession, S(1)).ProcessDetails));
            Assert.Equal(-1, Status(Sessions(gateway.RemoveLiveCommentSession, S(1)).ProcessDetails));
            Assert.Equal(1, Status(Sessions(gateway.CloseLiveCommentSession, S(1)).ProcessDetails));
            Assert.Contains("CLOSED, not OPEN", Sessions(gateway.UpdateLiveCommentSession, S(1)).ProcessDetails.Single().Messages.Single());

            // A new revision of the file lets revise move the closed session to the new FILE_ID at
            // revision 1 and list it as OPEN again.
            int next = Add(new DocumentFile { PROCESS_ID = 1, FILE_ID = file, BASE64_STRING = B64("r1") }).ObjectInfo.Single().ObjectId;
            Assert.Equal(1, Status(Sessions(gateway.ReviseLiveCommentSession, S(1)).ProcessDetails));
            DataResponse open = gateway.GetLiveCommentSessionList(Request(token, "STATUS", "OPEN"));
            Assert.Equal((long)next, Field(open, "LIVE_COMMENT_SESSION", "FILE_ID"));
            Assert.Equal(1L, Field(open, "LIVE_COMMENT_SESSION", "REVISION"));

            // Removal requires the session to be closed first; afterwards the list is empty and
            // the details lookup fails.
            Sessions(gateway.CloseLiveCommentSession, S(1));
            Assert.Equal(1, Status(Sessions(gateway.RemoveLiveCommentSession, S(1)).ProcessDetails));
            Assert.Empty(gateway.GetLiveCommentSessionList(Request(token)).DataList["LIVE_COMMENT_SESSION"]);
            Assert.Equal(-1, Status(gateway.GetLiveCommentSessionDetails(new GetLiveCommentSession { Token = token, SESSION_ID = 1 }).ProcessDetails));
        }

        [Fact]
        public void SessionParticipantsAreCheckedBeforeTheSessionIsWritten()
        {
            int file = AddFile("drawing.txt", "r0");
            Configure(1);
            // All three are refused: the same user twice against a limit of one, unknown user 9,
            // and a session without a name. No session row is written.
            ProcessResponse refused = Sessions(gateway.CreateLiveCommentSession,
                new LiveCommentSession { PROCESS_ID = 1, FILE_ID = file, SESSION_NAME = "Many", PARTICIPANTS = new() { new() { USER_ID = 1 }, new() { USER_ID = 1 } } },
                new LiveCommentSession { PROCESS_ID = 2, FILE_ID = file, SESSION_NAME = "Stranger", PARTICIPANTS = new() { new() { USER_ID = 9 } } },
                new LiveCommentSession { PROCESS_ID = 3, FILE_ID = file });
            Assert.Equal(new[] { -1, -1, -1 }, refused.ProcessDetails.Select(x => x.ProcessStatus));
            Assert.Equal(0L, Value("SELECT COUNT(*) FROM LIVE_COMMENT_SESSION"));
        }

        [Fact]
        public void LiveCommentConfigurationIsKeptPerObjectType()
        {
            // A second configuration for object type 5 is refused, and unknown config 9 fails.
            // Config 1's update sends only MAX_PARTICIPANTS, and DURATION_MINUTES keeps its value.
            ProcessResponse created = Configs(gateway.CreateLiveCommentConfiguration,
                new LiveCommentConfig { PROCESS_ID = 1, CONFIG_NAME = "Drawings", OBJECT_TYPE_ID = 5, DURATION_MINUTES = 30 },
                new LiveCommentConfig { PROCESS_ID = 2, CONFIG_NAME = "Again", OBJECT_TYPE_ID = 5 });
            Assert.Contains("already", created.ProcessDetails[1].Messages.Single());
            Assert.Equal(-1, StatusOf(Configs(gateway.UpdateLiveCommentConfiguration,
                new LiveCommentConfig { PROCESS_ID = 1, CONFIG_ID = 1, MAX_PARTICIPANTS = 4 }, new LiveCommentConfig { PROCESS_ID = 2, CONFIG_ID = 9 }), 2));
            DataResponse details = gateway.GetLiveCommentSessionConfigDetails(new GetLiveCommentSessionConfig { Token = token, CONFIG_ID = 1 });
            Assert.Equal(4L, Field(details, "LIVE_COMMENT_CONFIG", "MAX_PARTICIPANTS"));
            Assert.Equal(30L, Field(details, "LIVE_COMMENT_CONFIG", "DURATION_MINUTES"));
            Assert.Single(gateway.GetLiveCommentSessionConfigList(new GetLiveCommentSessionConfig { Token = token, objectProperties = Request(token, "OBJECT_TYPE_ID", 5).objectProperties }).DataList["LIVE_COMMENT_CONFIG"]);

            // Removing the configuration is refused while a session on its object type is open,
            // and allowed once that session is closed.
            Sessions(gateway.CreateLiveCommentSession, new LiveCommentSession { PROCESS_ID = 1, FILE_ID = AddFile("d.txt", "x"), SESSION_NAME = "S" });
            Assert.Contains("open session", Configs(gateway.RemoveLiveCommentConfiguration, new LiveCommentConfig { PROCESS_ID = 1, CONFIG_ID = 1 }).ProcessDetails.Single().Messages.Single());
            Sessions(gateway.CloseLiveCommentSession, S(1));
            Assert.Equal(1, Status(Configs(gateway.RemoveLiveCommentConfiguration, new LiveCommentConfig { PROCESS_ID = 1, CONFIG_ID = 1 }).ProcessDetails));
            Assert.Equal(-1, Status(gateway.GetLiveCommentSessionConfigDetails(new GetLiveCommentSessionConfig { Token = token, CONFIG_ID = 1 }).ProcessDetails));
        }

        [Fact]
        public void NotificationMailsTheSessionsPeople()
        {
            AddUser("bob", "bob@localhost");
            Configure();
            Sessions(gateway.CreateLiveCommentSession, new LiveCommentSession { PROCESS_ID = 1, FILE_ID = AddFile("d.txt", "x"), SESSION_NAME = "Review",
                PARTICIPANTS = new() { new() { USER_ID = 2 } } });
            // Two mails go out, one of them to the participant, each carrying the session name in
            // the subject and the message in the body; an unknown session fails.
            ProcessResponse sent = gateway.LiveCommentingNotification(new LiveCommentingNotificationRequest { Token = token, SESSION_ID = 1, MESSAGE = "Starts at three" });
            Assert.Equal(1, Status(sent.ProcessDetails));
            string[] mails = SentMails();
            Assert.Equal(2, mails.Length);
            Assert.Contains(mails, x => x.Contains("To: bob@localhost") && x.Contains("Starts at three") && x.Contains("Live commenting: Review"));
            Assert.Equal(-1, Status(gateway.LiveCommentingNotification(new LiveCommentingNotificationRequest { Token = token, SESSION_ID = 5 }).ProcessDetails));
        }

        [Fact]
        public void FileNameTemplatesMakeFileNames()
        {
            // A header without an id is created as template 1, while an update of missing template
            // 8 fails.
            ProcessResponse saved = Templates(new FileTemplateHeader { TEMPLATE_NAME = "Drawings", TEMPLATE_PATTERN = "{PROJECT}-DRG-{NUMBER}.pdf" },
                new FileTemplateHeader { FILE_NAME_TEMPLATE_ID = 8, TEMPLATE_NAME = "x" });
            Assert.Equal(1, saved.ObjectInfo[0].ObjectId);
            Assert.Equal(-1, StatusOf(saved, 2));
            // Updating template 1 changes its name and, as the generation below shows, keeps its
            // pattern.
            Templates(new FileTemplateHeader { FILE_NAME_TEMPLATE_ID = 1, TEMPLATE_NAME = "Sheets" });
            Assert.Equal("Sheets", Field(gateway.GetFilenameTemplateDetails(Request(token, "FILE_NAME_TEMPLATE_ID", 1)), "FILE_NAME_TEMPLATE", "TEMPLATE_NAME"));

            // Placeholders are filled from request properties matched regardless of case, so
            // "project" fills {PROJECT} and gives P17-DRG-42.pdf. A missing NUMBER is named in the
            // error, and unknown template 3 fails.
            DataResponse name = gateway.GenerateFileName(Request(token, "FILE_NAME_TEMPLATE_ID", 1, "project", "P17", "NUMBER", 42));
            Assert.Equal("P17-DRG-42.pdf", Field(name, "FILE_NAME", "FILE_NAME"));
            DataResponse missing = gateway.GenerateFileName(Request(token, "FILE_NAME_TEMPLATE_ID", 1, "PROJECT", "P17"));
            Assert.Contains("NUMBER", missing.ProcessDetails.Single().Messages.Single());
            Assert.Equal(-1, Status(gateway.GenerateFileName(Request(token, "FILE_NAME_TEMPLATE_ID", 3)).ProcessDetails));
        }
    }
}
