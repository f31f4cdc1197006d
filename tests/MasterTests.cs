/*
 * Exercises the Master gateway for the maintenance operations. These are disabling users, editing
 * profiles, keeping meeting types, RFI types, sub-origin links and predefined list entries, and
 * reading sheet sizes and activities. xUnit builds a new instance for each test, so each test
 * signs in once in the constructor and reuses that token. Requests either carry one item or set up
 * several items to check their outcomes one by one. Results are read back through the gateway's
 * own read methods or through direct SQL.
 */
using Wrench_DataContract.AccessControl;
using Wrench_DataContract.Master;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class MasterTests : DatabaseTest
    {
        private readonly Master gateway = new Master();
        private readonly string token;

        /// <summary>
        /// Runs once per test, because xUnit creates a fresh instance of the class for every test.
        /// </summary>
        public MasterTests() => token = SignIn();

        /// <summary>
        /// With no property the request carries an empty filter list, not null. Otherwise it
        /// carries exactly one PROPERTY/PROPERTY_VALUE pair.
        /// </summary>
        private DataRequest Filter(string property = null, object value = null) => new DataRequest
        {
            Token = token,
            objectProperties = property == null ? new List<ObjectProperty>() : new List<ObjectProperty> { new ObjectProperty { PROPERTY = property, PROPERTY_VALUE = value } }
        };

        /// <summary>
        /// Throws unless there is exactly one process detail holding exactly one message, so the
        /// callers also check that no extra detail or message comes back.
        /// </summary>
        private static string Message(List<ProcessDetail> details) => details.Single().Messages.Single();

        [Fact]
        public void DisableUserStopsSignInAndEndsItsSessions()
        {
            // Bob copies user 1's hash and salt, so he signs in with the same password as user 1.
            Sql("INSERT INTO USERS (USER_ID, USER_NAME, PASSWORD_HASH, PASSWORD_SALT) SELECT 2, 'bob', PASSWORD_HASH, PASSWORD_SALT FROM USERS WHERE USER_ID = 1");
            string bobToken = SignIn("bob");
            // The two items are judged separately: user 2 is accepted and the unknown user 99 is
            // refused, giving statuses 1 and -1 in item order.
            ProcessResponse response = gateway.DisableUser(new DisableUserRequest { Token = token, disableUser = new List<DisableUserItem> {
                new DisableUserItem { PROCESS_ID = 1, USER_ID = 2 }, new DisableUserItem { PROCESS_ID = 2, USER_ID = 99 } } });
            Assert.Equal(new[] { 1, -1 }, response.ProcessDetails.Select(x => x.ProcessStatus));
            Assert.Contains("No user with the id '99'", response.ProcessDetails[1].Messages.Single());
            // Disabling is expected to close every open session of user 2. It is also expected to
            // block new logins and to make the token bob already holds useless.
            Assert.Equal(0L, Query("SELECT COUNT(*) FROM SESSIONS WHERE USER_ID = 2 AND ENDED_ON IS NULL").Rows[0][0]);
            Assert.Null(new AccessControl().Login(new LoginRequest { UserName = "bob", Password = "Admin@123" }).Token);
            Assert.Equal(-1, Status(gateway.GetMeetingTypeList(new DataRequest { Token = bobToken }).ProcessDetails));

            // Disabling an already disabled user is refused with a "no longer active" message.
            response = gateway.DisableUser(new DisableUserRequest { Token = token, disableUser = new List<DisableUserItem> { new DisableUserItem { PROCESS_ID = 1, USER_ID = 2 } } });
            Assert.Contains("no longer active", Message(response.ProcessDetails));
        }

        [Fact]
        public void UserProfileIsStoredAndReadBack()
        {
            UserProfileRequest Profile(UserProfileItem item) => new UserProfileRequest { Token = token, oUserProfile = new List<UserProfileItem> { item } };
            // The first item has no USER_ID, and the read-back below uses an empty filter. Both
            // are expected to act on the signed-in user.
            Assert.Equal(1, Status(gateway.ManageUserProfile(Profile(new UserProfileItem { PROCESS_ID = 1, FIRST_NAME = "Ada", DESIGNATION = "Engineer" })).ProcessDetails));
            // This call sends only MOBILE_NUMBER. The read-back still shows the first name and
            // designation from the previous call, so fields left unset are not cleared.
            Assert.Equal(1, Status(gateway.ManageUserProfile(Profile(new UserProfileItem { PROCESS_ID = 1, USER_ID = 1, MOBILE_NUMBER = "555" })).ProcessDetails));

            DataResponse profile = gateway.GetUserProfile(Filter());
            Assert.Equal(1, Status(profile.ProcessDetails));
            Assert.Equal(new object[] { "Ada", "Engineer", "555" }, new[] { "FIRST_NAME", "DESIGNATION", "MOBILE_NUMBER" }.Select(x => Field(profile, "USER_PROFILE", x)));

            // An unknown USER_ID is refused, both when writing a profile and when reading one.
            Assert.Equal(-1, Status(gateway.ManageUserProfile(Profile(new UserProfileItem { PROCESS_ID = 1, USER_ID = 99, MOBILE_NUMBER = "1" })).ProcessDetails));
            Assert.Equal(-1, Status(gateway.GetUserProfile(Filter("USER_ID", 99L)).ProcessDetails));
        }

        [Fact]
        public void MeetingTypesAreCreatedUpdatedRemovedAndRead()
        {
            MeetingTypeRequest Request(MeetingTypeMasterItem item) => new MeetingTypeRequest { Token = token, meetingTypeMaster = new List<MeetingTypeMasterItem> { item } };
            ProcessResponse created = gateway.CreateMeetingType(Request(new MeetingTypeMasterItem { PROCESS_ID = 1, MEETING_TYPE_NAME = "Kick-off" }));
            // The new id comes from the single ObjectInfo entry of the create response.
            long id = created.ObjectInfo.Single().ObjectId;
            Assert.Equal(1, Status(gateway.UpdateMeetingType(Request(new MeetingTypeMasterItem { PROCESS_ID = 1, MEETING_TYPE_ID = id, MEETING_TYPE_NAME = "Review", DESCRIPTION = "Weekly" })).ProcessDetails));

            DataResponse details = gateway.GetMeetingTypeDetails(Filter("MEETING_TYPE_ID", id));
            Assert.Equal("Weekly", Field(details, "MEETING_TYPE", "DESCRIPTION"));
            Assert.Equal("Review", Field(gateway.GetMeetingTypeList(Filter()), "MEETING_TYPE", "MEETING_TYPE_NAME"));

            Assert.Equal(1, Status(gateway.RemoveMeetingType(Request(new MeetingTypeMasterItem { PROCESS_ID = 1, MEETING_TYPE_ID = id })).ProcessDetails));
            // Removing keeps the row readable with IS_ACTIVE 0, so the details still come back
            // after a removal.
            Assert.Equal(0L, Field(gateway.GetMeetingTypeDetails(Filter("MEETING_TYPE_ID", id)), "MEETING_TYPE", "IS_ACTIVE"));
            // After a removal, both a second removal and an update of the same id are refused as
            // "no longer active".
            Assert.Contains("no longer active", Message(gateway.RemoveMeetingType(Request(new MeetingTypeMasterItem { PROCESS_ID = 1, MEETING_TYPE_ID = id })).ProcessDetails));
            Assert.Contains("no longer active", Message(gateway.UpdateMeetingType(Request(new MeetingTypeMasterItem { PROCESS_ID = 1, MEETING_TYPE_ID = id, MEETING_TYPE_NAME = "X" })).ProcessDetails));

            // A blank name gives no ObjectInfo at all (null, not empty) and one "is required"
            // message.
            created = gateway.CreateMeetingType(Request(new MeetingTypeMasterItem { PROCESS_ID = 1, MEETING_TYPE_NAME = " " }));
            Assert.Null(created.ObjectInfo);
            Assert.Contains("MEETING_TYPE_NAME is required", Message(created.ProcessDetails));
            Assert.Contains("No meeting type matches", Message(gateway.GetMeetingTypeDetails(Filter("MEETING_TYPE_ID", 99L)).ProcessDetails));
        }

        [Fact]
        public void RFITypesAreCreatedUpdatedRemovedAndRead()
        {
            // Wraps the details in one item with PROCESS_ID 1, so create, update and remove share
            // the same request shape.
            RFITypeMasterRequest Request(RFITypeDetails details) => new RFITypeMasterRequest { Token = token, rfiTypes = new List<RFITypeItem> { new RFITypeItem { PROCESS_ID = 1, rfiTypeDetails = details } } };
            long id = gateway.CreateRFIType(Request(new RFITypeDetails { RFI_TYPE_NAME = "Design" })).ObjectInfo.Single().ObjectId;
            Assert.Equal(1, Status(gateway.UpdateRFIType(Request(new RFITypeDetails { RFI_TYPE_ID = id, RFI_TYPE_NAME = "Site", DESCRIPTION = "On site" })).ProcessDetails));
            Assert.Equal("On site", Field(gateway.GetRFITypeDetails(Filter("RFI_TYPE_ID", id)), "RFI_TYPE", "DESCRIPTION"));
            Assert.Equal(1, Status(gateway.RemoveRFIType(Request(new RFITypeDetails { RFI_TYPE_ID = id })).ProcessDetails));

            // Filtering on IS_ACTIVE 0 lists the removed type. The response echoes the caller's
            // token.
            DataResponse list = gateway.GetRFITypeList(Filter("IS_ACTIVE", 0L));
            Assert.Equal(token, list.Token);
            Assert.Equal("Site", Field(list, "RFI_TYPE", "RFI_TYPE_NAME"));
            Assert.Equal(-1, Status(gateway.GetRFITypeDetails(Filter("RFI_TYPE_ID", 99L)).ProcessDetails));
            // Filtering on a column the list does not know is refused with status -1.
            Assert.Equal(-1, Status(gateway.GetRFITypeList(Filter("NO_SUCH_COLUMN", 1L)).ProcessDetails));
        }

        [Fact]
        public void SubOriginsAreLinkedToAnOriginAsAWholeSet()
        {
            Sql("INSERT INTO ORIGINS VALUES (1, 'Client'); INSERT INTO SUB_ORIGINS VALUES (1, 'Letter'), (2, 'Site visit')");
            // Sends the complete set of sub-origins for one origin; an empty set is also a valid
            // request.
            ProcessResponse Link(long origin, params long[] subOrigins) => gateway.ManageSubOrigin(new OriginSubOriginLinkRequest { Token = token,
                origin = new List<OriginItem> { new OriginItem { PROCESS_ID = 1, ORIGIN_ID = origin, SUB_ORIGIN_IDS = subOrigins.ToList() } } });
            Assert.Equal(1, Status(Link(1, 1, 2).ProcessDetails));
            // Linking only sub-origin 2 after linking 1 and 2 replaces the set. That is why the
            // details below start with "Site visit".
            Assert.Equal(1, Status(Link(1, 2).ProcessDetails));
            // Unknown sub-origin ids are named in the refusal message, here "id(s) 7".
            Assert.Contains("id(s) 7", Message(Link(1, 1, 7).ProcessDetails));
            Assert.Contains("No origin", Message(Link(5, 1).ProcessDetails));

            DataResponse details = gateway.GetSubOriginDetails(Filter("ORIGIN_ID", 1L));
            Assert.Equal("Site visit", Field(details, "SUB_ORIGIN", "SUB_ORIGIN_NAME"));
            // Sending an empty set succeeds and leaves the origin with no sub-origins, so the
            // details read afterwards are refused with -1.
            Assert.Equal(1, Status(Link(1).ProcessDetails));
            Assert.Equal(-1, Status(gateway.GetSubOriginDetails(Filter("ORIGIN_ID", 1L)).ProcessDetails));
        }

        [Fact]
        public void PredefinedListEntriesAreAddedChangedAndRemovedTogether()
        {
            // Groups several entry operations under one list name in a single item. OPERATION_ID 1
            // adds, 2 changes and 3 removes, as the checks below show.
            ProcessResponse Manage(string list, params PredefinedLovItem[] entries) => gateway.ManagePredefinedLov(new BlockMasterRequest { Token = token,
                blockMaster = new List<BlockMasterItem> { new BlockMasterItem { PROCESS_ID = 1, LIST_NAME = list, predefinedLov = entries.ToList() } } });
            Sql("INSERT INTO PREDEFINED_LOV VALUES (1, 'Priority', 'Hgh'), (2, 'Priority', 'Low'), (3, 'Status', 'Open')");
            // The list name is given as "priority" yet matches the 'Priority' rows. Entry 1
            // becomes "High", entry 2 ("Low") is removed and "Medium" is added, while "Open" in
            // the Status list is untouched.
            Assert.Equal(1, Status(Manage("priority", new PredefinedLovItem { OPERATION_ID = 2, LOV_ID = 1, LOV_VALUE = "High" },
                new PredefinedLovItem { OPERATION_ID = 3, LOV_ID = 2 }, new PredefinedLovItem { OPERATION_ID = 1, LOV_VALUE = "Medium" }).ProcessDetails));
            Assert.Equal("High,Medium,Open", Query("SELECT group_concat(LOV_VALUE) FROM (SELECT LOV_VALUE FROM PREDEFINED_LOV ORDER BY LOV_VALUE)").Rows[0][0]);

            // Entry 3 belongs to the Status list, so removing it under Priority is refused.
            Assert.Contains("no entry with the id '3'", Message(Manage("Priority", new PredefinedLovItem { OPERATION_ID = 1, LOV_VALUE = "Low" },
                new PredefinedLovItem { OPERATION_ID = 3, LOV_ID = 3 }).ProcessDetails));
            Assert.Contains("OPERATION_ID", Message(Manage("Priority", new PredefinedLovItem { OPERATION_ID = 4, LOV_VALUE = "Low" }).ProcessDetails));
            // The count stays 3 although the refused items also tried to add "Low". A refused item
            // therefore leaves none of its entries behind.
            Assert.Equal(3L, Query("SELECT COUNT(*) FROM PREDEFINED_LOV").Rows[0][0]);
        }

        [Fact]
        public void SheetSizesAndActivitiesAreRead()
        {
            // Seeds one sheet size and two activities directly, because the gateway only reads
            // these tables.
            Sql("INSERT INTO DOC_SHEET_SIZE_STANDARD VALUES (1, 'ISO 216', 'A1', 594, 841); INSERT INTO ACTIVITY_MASTER VALUES (1, 'EXC', 'Excavation', NULL), (2, 'CON', 'Concrete', NULL)");
            Assert.Equal("A1", Field(gateway.GetDocSheetSizeStandardList(Filter()), "DOC_SHEET_SIZE_STANDARD", "SHEET_SIZE_CODE"));
            Assert.Equal(2, gateway.GetActivityMasterList(Filter()).DataList["ACTIVITY_MASTER"].Count);
            Assert.Equal("Concrete", Field(gateway.GetActivityMasterDetails(Filter("ACTIVITY_CODE", "CON")), "ACTIVITY_MASTER", "ACTIVITY_NAME"));
            // An unknown ACTIVITY_ID gives a "No activity matches" message.
            Assert.Contains("No activity matches", Message(gateway.GetActivityMasterDetails(Filter("ACTIVITY_ID", 9L)).ProcessDetails));
        }
    }
}
