/*
 * Tests the delegation gateway, where the signed-in user hands an order (type PACKAGE) to another
 * active user for a date range. Each create, update and cancel is recorded in a history read
 * through GetDelegationHistory. The helpers wrap one delegation under process id 1, so every
 * response holds one process entry with one message. Delegate defaults to handing order 7 to user
 * 2, the user added in the constructor. CompleteDelegation closes only those delegations whose
 * range has ended.
 */
using Wrench_DataContract.Delegation;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class DelegationTests : DatabaseTest
    {
        private readonly Delegation gateway = new Delegation();
        private readonly string token;

        public DelegationTests()
        {
            AddUser("bob");
            Sql("INSERT INTO PROJECTS VALUES (1, 'Bridge', NULL); INSERT INTO ORDERS VALUES (7, 1, 'Piling')");
            token = SignIn();
        }

        private DelegationRequest Item(DelegationDetails d) => new DelegationRequest { Token = token, delegation = [new DelegationItem { PROCESS_ID = 1, delegationDetails = d }] };

        /// <summary>
        /// Used for cancel and for update calls that send only an id; the gateway's int field takes
        /// the long id from ObjectInfo.
        /// </summary>
        private DelegationRequest Item(long id) => Item(new DelegationDetails { DELEGATION_ID = (int)id });

        /// <summary>
        /// The signed-in user has id 1 and the added user id 2, as the self-delegation and name
        /// checks show.
        /// </summary>
        private ProcessResponse Delegate(string from, string to, long user = 2, string type = "PACKAGE") =>
            gateway.ManageDelegation(Item(new DelegationDetails { DELEGATION_TYPE = type, OBJECT_ID = 7, DELEGATED_TO = user, FROM_DATE = from, TO_DATE = to }));

        private static string Message(ProcessResponse r) => r.ProcessDetails.Single().Messages.Single();

        private object Details(long id, string field) => Field(gateway.GetDelegationDetails(Request(token, "DELEGATION_ID", id)), "DELEGATION", field);

        [Fact]
        public void DelegateChangeAndCancelAreKeptInTheHistory()
        {
            long id = Delegate("2030-01-01", "2030-01-31").ObjectInfo.Single().ObjectId;
            // ITEM_NAME resolves order 7 to its name, DELEGATED_TO_NAME resolves user 2, and
            // DELEGATED_BY holds the delegating user's id 1.
            Assert.Equal("Piling bob 1", Details(id, "ITEM_NAME") + " " + Details(id, "DELEGATED_TO_NAME") + " " + Details(id, "DELEGATED_BY"));
            // An update sending only TO_DATE extends the end by a month; after cancel, both cancel
            // and update are refused for the CANCELLED delegation.
            Assert.Equal(1, Status(gateway.ManageDelegation(Item(new DelegationDetails { DELEGATION_ID = (int)id, TO_DATE = "2030-02-28" })).ProcessDetails));
            Assert.Equal(1, Status(gateway.CancelDelegation(Item(id)).ProcessDetails));
            Assert.Contains("is CANCELLED: CANCEL takes a delegation that is ACTIVE", Message(gateway.CancelDelegation(Item(id))));
            Assert.Contains("is CANCELLED: UPDATE", Message(gateway.ManageDelegation(Item(id))));
            Assert.Contains("Delegation 9 does not exist", Message(gateway.CancelDelegation(Item(9))));

            DataResponse history = gateway.GetDelegationHistory(Request(token, "DELEGATION_ID", id));
            // One history row per action carries the TO_DATE in force after it, so the cancel row
            // repeats the extended end.
            Assert.Equal(["CREATE ACTIVE 2030-01-31", "UPDATE ACTIVE 2030-02-28", "CANCEL CANCELLED 2030-02-28"],
                history.DataList["DELEGATION_HISTORY"].Select(x => string.Join(" ", x.Where(f => f.FieldName is "ACTION" or "STATUS" or "TO_DATE").Select(f => f.Value))));
            Assert.Equal(-1, Status(gateway.GetDelegationDetails(Request(token, "DELEGATION_ID", 9L)).ProcessDetails));
        }

        [Fact]
        public void DelegationsAreChecked()
        {
            Assert.Contains("cannot delegate to himself", Message(Delegate("2030-01-01", "2030-01-31", 1)));
            // No user 5 exists, so the active-user check fails.
            Assert.Contains("DELEGATED_TO) must be an active user", Message(Delegate("2030-01-01", "2030-01-31", 5)));
            Assert.Contains("ends (TO_DATE) before it starts", Message(Delegate("2030-02-01", "2030-01-31")));
            // An unsupported delegation type is refused with the type and object id named in the
            // message.
            Assert.Contains("No ARTICLE 7 can be delegated", Message(Delegate("2030-01-01", "2030-01-31", 2, "ARTICLE")));
        }

        [Fact]
        public void CompleteDelegationClosesEndedPeriodsOnly()
        {
            // One range lies wholly in the past and one still runs; completion closes only the
            // ended one and reports the count as text.
            long ended = Delegate("2020-01-01", "2020-01-31").ObjectInfo.Single().ObjectId;
            long running = Delegate("2020-01-01", "2099-01-31").ObjectInfo.Single().ObjectId;
            Assert.Equal("1 delegation(s) completed.", Message(gateway.CompleteDelegation(new BaseRequest { Token = token })));
            Assert.Equal("COMPLETED ACTIVE", Details(ended, "STATUS") + " " + Details(running, "STATUS"));
            // Filtering the list by STATUS ACTIVE leaves only the still-running delegation.
            Assert.Single(gateway.GetDelegationList(Request(token, "STATUS", "ACTIVE")).DataList["DELEGATION"]);
        }

        [Fact]
        public void ItemListOffersPackagesAndPersonnel()
        {
            DataResponse items = gateway.GetDelegationItemList(Request(token, "ITEM_TYPE", "PERSONNEL"));
            Assert.Equal(1, Status(items.ProcessDetails));
            // PERSONNEL lists both users by name, and PACKAGE lists the seeded order.
            Assert.Equal(["admin", "bob"], items.DataList["DELEGATION_ITEMS"].Select(x => x.Single(f => f.FieldName == "ITEM_NAME").Value));
            Assert.Equal("Piling", Field(gateway.GetDelegationItemList(Request(token, "ITEM_TYPE", "PACKAGE")), "DELEGATION_ITEMS", "ITEM_NAME"));
        }
    }
}
