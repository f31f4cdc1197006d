/*
 * Seeds one workflow run and reads it back through the workflow gateway's comment log, stage
 * resource and forward queries, checking both the rows and the statuses.
 */
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class WorkflowTests : DatabaseTest
    {
        private readonly Workflow gateway = new Workflow();

        /// <summary>
        /// Seeds run 1 for object RFI 5 and then signs in. The run has a finished Draft stage 10
        /// and an open Check stage 11, one pending resource on stage 11, a comment on each stage
        /// and a forward from stage 10 to stage 11.
        /// </summary>
        private static string Run()
        {
            Sql("INSERT INTO WF_RUN VALUES (1, 'RFI', 5, 'W', 'OPEN', '')");
            Sql("INSERT INTO WF_RUN_STAGE VALUES (10, 1, 1, 'Draft', 'DONE'), (11, 1, 2, 'Check', 'OPEN')");
            Sql("INSERT INTO WF_RUN_STAGE_RESOURCE VALUES (11, 1, 'PENDING', NULL)");
            Sql("INSERT INTO WF_COMMENT_LOG VALUES (100, 1, 10, 1, 'GO', 'ready', '1'), (101, 1, 11, 1, 'GO', 'seen', '2')");
            Sql("INSERT INTO WF_FORWARD VALUES (1, 1, 10, 11, 1, '1')");
            return SignIn();
        }

        [Fact]
        public void CommentLogIsListedInOrderAndOneEntryIsRead()
        {
            string token = Run();
            DataResponse list = gateway.GetWFCommentLogList(Request(token, "OBJECT_TYPE", "RFI", "OBJECT_ID", 5L));
            Assert.Equal(1, Status(list.ProcessDetails));
            // Field 9 of each row is read by position, so the check depends on column order; the
            // two comments come back in the order seeded.
            Assert.Equal(new object[] { "ready", "seen" }, list.DataList["WF_COMMENT_LOG"].Select(r => r[9].Value));

            DataResponse entry = gateway.GetWFCommentLogDetails(Request(token, "WF_COMMENT_ID", 101L));
            Assert.Equal("Check", Field(entry, "WF_COMMENT_LOG", "STAGE_NAME"));
            // An unknown comment id returns -1, and so does a request that names only the run.
            Assert.Equal(-1, Status(gateway.GetWFCommentLogDetails(Request(token, "WF_COMMENT_ID", 999L)).ProcessDetails));
            Assert.Equal(-1, Status(gateway.GetWFCommentLogDetails(Request(token, "WF_RUN_ID", 1L)).ProcessDetails));
        }

        [Fact]
        public void StageResourcesAndForwardedProgressAreRead()
        {
            string token = Run();
            DataResponse resources = gateway.GetWFRunStageResourceList(Request(token, "WF_RUN_STAGE_ID", 11L));
            // User 1 on the resource row comes back by name, and the forward's stage ids come back
            // as stage names.
            Assert.Equal("admin", Field(resources, "WF_RUN_STAGE_RESOURCE", "USER_NAME"));
            DataResponse progress = gateway.GetWFForwardedProgress(Request(token, "WF_RUN_ID", 1L));
            Assert.Equal("Draft", Field(progress, "WF_FORWARDED_PROGRESS", "FROM_STAGE_NAME"));
            Assert.Equal("Check", Field(progress, "WF_FORWARDED_PROGRESS", "TO_STAGE_NAME"));
        }
    }
}
