using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.Document
{
    #region Files
    /// <summary>
    /// A file of the file store and its record: one revision of a document. FILE_URL is the
    /// file's place in the store; BASE64_STRING its content where one is sent or fetched.
    /// </summary>
    public class DocumentFile
    {
        public int? PROCESS_ID { get; set; }
        public int? FILE_ID { get; set; }
        public int? DOCUMENT_ID { get; set; }
        public string FILE_NAME { get; set; }
        public string FILE_URL { get; set; }
        public string BASE64_STRING { get; set; }
        public int? OBJECT_ID { get; set; }
        public int? OBJECT_TYPE_ID { get; set; }
        public int? ORDER_ID { get; set; }
        public int? DOC_PROPERTY_ID { get; set; }
        public int? DOC_PROPERTY_TYPE { get; set; }
        public bool? IS_TEMPLATE { get; set; }
    }

    /// <summary>Content sent as Base64, to be saved in the file store.</summary>
    public class DecodeFromBase64Request : BaseRequest
    {
        public List<DocumentFile> decodeFromBase64Header { get; set; }
    }

    /// <summary>Files to add (no FILE_ID), to revise (FILE_ID and content) or to fetch (FILE_ID alone).</summary>
    public class ManageFileRequest : BaseRequest
    {
        public List<DocumentFile> manageFiles { get; set; }
    }

    /// <summary>Files (FILE_ID) and their new FILE_NAME.</summary>
    public class FileRenameRequest : BaseRequest
    {
        public List<DocumentFile> FileRenameList { get; set; }
    }

    /// <summary>Files (FILE_ID) to copy into new documents.</summary>
    public class CopyRequest : BaseRequest
    {
        public List<DocumentFile> copyFile { get; set; }
    }

    /// <summary>A temporary file: its FILE_NAME and content.</summary>
    public class CreateTempFileRequest : BaseRequest
    {
        public DocumentFile createTempFile { get; set; }
    }

    /// <summary>PDF files (FILE_IDS, in order) to merge into one new file named FILE_NAME.</summary>
    public class MergeFile
    {
        public int? PROCESS_ID { get; set; }
        public List<int> FILE_IDS { get; set; }
        public string FILE_NAME { get; set; }
    }

    public class MergeFileRequest : BaseRequest
    {
        public MergeFile mergeFiles { get; set; }
    }

    /// <summary>Files sent with their content, progress kept in the bulk operation BULK_OPERATION_ID.</summary>
    public class BulkFileUploadRequest : BaseRequest
    {
        public int? BULK_OPERATION_ID { get; set; }
        public List<DocumentFile> bulkFileUpload { get; set; }
    }

    /// <summary>Files already in the store (FILE_URL) to be recorded, progress kept as in BulkFileUploadRequest.</summary>
    public class BulkFileRegisterRequest : BaseRequest
    {
        public int? BULK_OPERATION_ID { get; set; }
        public List<DocumentFile> bulkFileRegister { get; set; }
    }
    #endregion

    #region Revisions
    /// <summary>
    /// The documents of an object whose revisions are asked for; the flags limit them to the
    /// order and to the document property given.
    /// </summary>
    public class RevisionInfoRequest : BaseRequest
    {
        public int? OBJECT_ID { get; set; }
        public int? OBJECT_TYPE_ID { get; set; }
        public int? ORDER_ID { get; set; }
        public int? DOC_PROPERTY_ID { get; set; }
        public int? DOC_PROPERTY_TYPE { get; set; }
        public bool? CONSIDER_CURRENT_DOC_ORDER { get; set; }
        public bool? CONSIDER_CURRENT_DOC_PROPERTY { get; set; }
    }

    public class RevisionInfoItem : RevisionInfoRequest
    {
        public int? PROCESS_ID { get; set; }
    }

    public class RevisionInfoBulkRequest : BaseRequest
    {
        public List<RevisionInfoItem> RevisionInfo { get; set; }
    }
    #endregion

    #region Live commenting
    /// <summary>A participant of a live commenting session; VIEWER_TYPE COMMENTER may comment, VIEWER only views.</summary>
    public class LiveCommentParticipant
    {
        public int? USER_ID { get; set; }
        public string VIEWER_TYPE { get; set; }
    }

    /// <summary>
    /// A live commenting session on a file, its participants, and an activity (ACTIVITY_TYPE,
    /// COMMENT_TEXT) of the caller inside it.
    /// </summary>
    public class LiveCommentSession
    {
        public int? PROCESS_ID { get; set; }
        public int? SESSION_ID { get; set; }
        public int? FILE_ID { get; set; }
        public string SESSION_NAME { get; set; }
        public List<LiveCommentParticipant> PARTICIPANTS { get; set; }
        public string ACTIVITY_TYPE { get; set; }
        public string COMMENT_TEXT { get; set; }
    }

    public class LiveCommentSessionsRequest : BaseRequest
    {
        public List<LiveCommentSession> LiveCommentSessions { get; set; }
    }

    /// <summary>Reads one session (SESSION_ID).</summary>
    public class GetLiveCommentSession : DataRequest
    {
        public int? SESSION_ID { get; set; }
    }

    /// <summary>How live commenting goes for documents of one object type.</summary>
    public class LiveCommentConfig
    {
        public int? PROCESS_ID { get; set; }
        public int? CONFIG_ID { get; set; }
        public string CONFIG_NAME { get; set; }
        public int? OBJECT_TYPE_ID { get; set; }
        public int? MAX_PARTICIPANTS { get; set; }
        public int? DURATION_MINUTES { get; set; }
    }

    public class LiveCommentConfigRequests : BaseRequest
    {
        public List<LiveCommentConfig> LiveCommentConfig { get; set; }
    }

    /// <summary>Reads configurations by the filters, or one (CONFIG_ID).</summary>
    public class GetLiveCommentSessionConfig : DataRequest
    {
        public int? CONFIG_ID { get; set; }
    }

    /// <summary>A message to the participants of a session.</summary>
    public class LiveCommentingNotificationRequest : BaseRequest
    {
        public int? SESSION_ID { get; set; }
        public string MESSAGE { get; set; }
    }
    #endregion

    #region File-name templates
    /// <summary>A file-name template: TEMPLATE_PATTERN holds text and {NAME} places for values.</summary>
    public class FileTemplateHeader
    {
        public int? FILE_NAME_TEMPLATE_ID { get; set; }
        public string TEMPLATE_NAME { get; set; }
        public int? OBJECT_TYPE_ID { get; set; }
        public string TEMPLATE_PATTERN { get; set; }
    }

    public class FileNameTemplate
    {
        public int? PROCESS_ID { get; set; }
        public FileTemplateHeader fileTemplateHeader { get; set; }
    }

    public class FileNameTemplateRequest : BaseRequest
    {
        public List<FileNameTemplate> fileNameTemplateRequest { get; set; }
    }
    #endregion
}
