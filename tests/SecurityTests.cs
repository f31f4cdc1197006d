/*
 * Checks that the security gateway reads seeded security rows and the operation log through
 * request filters, and refuses a PASSWORD filter.
 */
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class SecurityTests : DatabaseTest
    {
        [Fact]
        public void SecurityListAndOperationLogAreReadByTheFilters()
        {
            Sql("INSERT INTO SECURITY VALUES (1, 'Viewer', 1, NULL), (2, 'Editor', 2, NULL)");
            Sql("INSERT INTO SECURITY_OPERATION_LOG VALUES (1, 2, 1, 'GRANT', NULL, datetime('now'))");
            string token = SignIn();
            // SECURITY_LEVEL 2 picks out Editor alone from the two seeded rows.
            DataResponse list = new Security().GetSecurityList(Request(token, "SECURITY_LEVEL", 2L));
            Assert.Equal(1, Status(list.ProcessDetails));
            Assert.Equal("Editor", Field(list, "SECURITY", "SECURITY_NAME"));
            DataResponse log = new Security().GetSecuirtyOperationLog(Request(token));
            // The log row is read back with the name of the security it refers to.
            Assert.Equal("Editor", Field(log, "SECURITY_OPERATION_LOG", "SECURITY_NAME"));

            DataResponse refused = new Security().GetSecurityList(Request(token, "PASSWORD", "x"));
            Assert.Equal(-1, Status(refused.ProcessDetails));
        }
    }
}
