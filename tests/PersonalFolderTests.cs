/*
 * Checks that the personal folder read returns only the caller's entries for the given object type
 * and id, and that OBJECT_ID is required.
 */
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class PersonalFolderTests : DatabaseTest
    {
        [Fact]
        public void OnlyTheCallersEntriesForTheNamedObjectAreRead()
        {
            // Entry 2 has the same object but belongs to user 2. Entry 3 is the caller's, but for
            // object 8. Only entry 1 should come back.
            Sql("INSERT INTO PERSONAL_FOLDER VALUES (1, 1, 'Mine', 'DOC', 7, ''), (2, 2, 'Theirs', 'DOC', 7, ''), (3, 1, 'Mine', 'DOC', 8, '')");
            string token = SignIn();
            DataResponse response = new PersonalFolder().GetObjectPersonalFolderDetails(Request(token, "OBJECT_TYPE", "DOC", "OBJECT_ID", 7L));
            Assert.Equal(1, Status(response.ProcessDetails));
            Assert.Equal(1L, Field(response, "PERSONAL_FOLDER", "ENTRY_ID"));

            // Without OBJECT_ID the request is refused, and the message names the missing
            // property.
            DataResponse refused = new PersonalFolder().GetObjectPersonalFolderDetails(Request(token, "OBJECT_TYPE", "DOC"));
            Assert.Equal(-1, Status(refused.ProcessDetails));
            Assert.Contains("OBJECT_ID", refused.ProcessDetails[0].Messages.Single());
        }
    }
}
