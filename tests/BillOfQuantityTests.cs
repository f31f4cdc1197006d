/*
 * Exercises the bill-of-quantity gateway. Most tests first seed project 1 with order 10 and its
 * three-item bill, plus an empty order 11, then drive ManageBOQ, bulk import, revisions and the
 * read methods, checking statuses, messages, ids and amounts. xUnit builds a new instance per
 * test, so each test signs in once through the constructor.
 */
using Wrench_DataContract.BillOfQuantity;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class BillOfQuantityTests : DatabaseTest
    {
        private readonly BillOfQuantity gateway = new();
        private readonly string token;

        public BillOfQuantityTests() => token = SignIn();

        /// <summary>
        /// Builds one request item: process is the id echoed back, and operation 1 creates, 2
        /// updates and 3 removes, as the tests use them. Non-headers get rate 2, so an item's
        /// amount is its quantity times 2; headers get no rate.
        /// </summary>
        private static BOQItem Item(int process, int operation, int? id = null, string code = null, string parent = null, double? quantity = null, bool? header = null) =>
            new BOQItem { PROCESS_ID = process, boqItemDetails = new BOQItemDetails { OPERATION_ID = operation, BOQ_ITEM_ID = id, ORDER_ID = 10, ITEM_CODE = code,
                DESCRIPTION = code == null ? null : "Item " + code, PARENT_ITEM_CODE = parent, UNIT = "m3", QUANTITY = quantity, RATE = header == true ? null : 2, IS_HEADER = header } };

        private ProcessResponse Manage(params BOQItem[] items) => gateway.ManageBOQ(new BOQItemRequest { Token = token, boqItem = items.ToList() });

        private DataRequest By(string property, object value) =>
            new DataRequest { Token = token, objectProperties = { new ObjectProperty { PROPERTY = property, PROPERTY_VALUE = value } } };

        // Order 10's bill: header 1 (id 1) over 1.1 (id 2, 10 x 2) and 1.2 (id 3, 5 x 2).
        private void Seed()
        {
            Sql("INSERT INTO PROJECTS VALUES (1, 'P', NULL); INSERT INTO ORDERS VALUES (10, 1, 'O'), (11, 1, 'Empty')");
            // Seeding expects ids 1 to 3 in order, and the bill's amount is 10 × 2 + 5 × 2 = 30.
            Assert.All(Manage(Item(1, 1, code: "1", header: true), Item(2, 1, code: "1.1", parent: "1", quantity: 10), Item(3, 1, code: "1.2", parent: "1", quantity: 5))
                .ProcessDetails, x => Assert.Equal(1, x.ProcessStatus));
        }

        /// <summary>
        /// Values are compared as text; Convert.ToString turns a null into an empty string, as with
        /// the header's quantity.
        /// </summary>
        private static string[] Column(DataResponse response, string table, string field) =>
            response.DataList[table].Select(r => Convert.ToString(r.Single(x => x.FieldName == field).Value)).ToArray();

        [Fact]
        public void ListsAndViewsBillsAndHeaders()
        {
            Seed();
            Assert.Equal(30.0, Field(gateway.GetBOQList(By("PROJECT_ID", 1L)), "BOQ", "AMOUNT"));
            Assert.Equal(new[] { "1", "1.1", "1.2" }, Column(gateway.GetBOQDetails(By("BOQ_ID", 1L)), "BOQ_ITEMS", "ITEM_CODE"));
            Assert.Equal(30.0, Field(gateway.GetBOQHeaderList(By("BOQ_ID", 1L)), "BOQ_HEADER", "AMOUNT"));
            // The header's details are the ids of the two items under it.
            Assert.Equal(new[] { "2", "3" }, Column(gateway.GetBOQHeaderDetails(By("BOQ_ITEM_ID", 1L)), "BOQ_ITEMS", "BOQ_ITEM_ID"));

            // Item 2 is not a header, so there are no header details and DataList stays null.
            Assert.Null(gateway.GetBOQHeaderDetails(By("BOQ_ITEM_ID", 2L)).DataList);
            Assert.Equal("No bill has BOQ_ID 9.", gateway.GetBOQDetails(By("BOQ_ID", 9L)).ProcessDetails.Single().Messages.Single());
        }

        [Fact]
        public void ManageBOQCreatesUpdatesAndRemovesItems()
        {
            Seed();
            // Updating item 3 reports its own id, while the new top-level item with process 2 gets
            // the next id, 4.
            Assert.Equal(new[] { 3, 4 }, Manage(Item(1, 2, id: 3, quantity: 7), Item(2, 1, code: "2")).ObjectInfo.Select(x => x.ObjectId));
            Assert.Equal(7.0, Field(gateway.GetBOQItemDetails(By("BOQ_ITEM_ID", 3L)), "BOQ_ITEM", "QUANTITY"));

            // The header is sent before its items; they are removed first.
            ProcessResponse removed = Manage(Item(1, 3, id: 1), Item(2, 3, id: 2), Item(3, 3, id: 3));
            // ProcessId echoes each item's process number, so this order shows the removal
            // sequence.
            Assert.Equal(new[] { 2, 3, 1 }, removed.ObjectInfo.Select(x => x.ProcessId));
            Assert.All(removed.ProcessDetails, x => Assert.Equal(1, x.ProcessStatus));
            Assert.Equal(new[] { "2" }, Column(gateway.GetBOQDetails(By("BOQ_ID", 1L)), "BOQ_ITEMS", "ITEM_CODE"));
        }

        [Fact]
        public void ManageBOQRefusesItemsThatBreakTheBill()
        {
            Seed();
            BOQItem cycle = Item(4, 2, id: 1);
            cycle.boqItemDetails.PARENT_ITEM_ID = 1;
            BOQItem unknownOrder = Item(6, 1, code: "9");
            unknownOrder.boqItemDetails.ORDER_ID = 99;
            // Each of the eight items breaks one rule, in the order of the messages below: a
            // duplicate code, a non-header parent, an empty code (its description is still set),
            // item 1 under itself, removing a header with children, an unknown order, demoting a
            // header with children and an unknown id.
            ProcessResponse response = Manage(Item(1, 1, code: "1.1"), Item(2, 1, code: "2", parent: "1.1"), Item(3, 1, code: ""), cycle,
                Item(5, 3, id: 1), unknownOrder, Item(7, 2, id: 1, header: false), Item(8, 2, id: 50));
            Assert.All(response.ProcessDetails, x => Assert.Equal(-1, x.ProcessStatus));
            // A refused create reports ObjectId -1.
            Assert.Equal(-1, response.ObjectInfo.Single(x => x.ProcessId == 1).ObjectId);
            Assert.Equal(new[] { "The item code 1.1 is already used in this bill.", "The parent item must be a header item of the same bill.",
                "ITEM_CODE and DESCRIPTION are required.", "An item cannot stand under itself or under an item below it.",
                "Item 1 has items under it; remove them first.", "No order has ORDER_ID 99.", "Item 1 has items under it, so it stays a header.",
                "No item has BOQ_ITEM_ID 50." }, response.ProcessDetails.Select(x => x.Messages.Single()));
            // The count stays at the three seeded items, so none of the refusals changed the
            // table.
            Assert.Equal(3L, Query("SELECT COUNT(*) FROM BOQ_ITEMS").Rows[0][0]);
        }

        [Fact]
        public void BulkImportBOQImportsAllItemsOrNone()
        {
            Seed();
            // The child names its parent by code. Once imported, the header gets id 4 and the
            // child gets id 5 with PARENT_ITEM_ID 4.
            BOQItemRequest request = new BOQItemRequest { Token = token, boqItem = [Item(1, 1, code: "2", header: true), Item(2, 1, code: "2.1", parent: "2", quantity: 1)] };
            ProcessResponse imported = gateway.BulkImportBOQ(request);
            Assert.Equal(1, Status(imported.ProcessDetails));
            Assert.Equal(new[] { 4, 5 }, imported.ObjectInfo.Select(x => x.ObjectId));
            Assert.Equal(4L, Field(gateway.GetBOQItemDetails(By("BOQ_ITEM_ID", 5L)), "BOQ_ITEM", "PARENT_ITEM_ID"));

            // For the empty order 11, the child's parent code matches nothing, so the whole batch
            // is refused. The second message names the failing request row, counted from 1.
            request.boqItem = [Item(1, 1, code: "3", header: true), Item(2, 1, code: "3.1", parent: "none")];
            request.boqItem.ForEach(x => x.boqItemDetails.ORDER_ID = 11);
            ProcessResponse refused = gateway.BulkImportBOQ(request);
            Assert.Equal(-1, Status(refused.ProcessDetails));
            Assert.Null(refused.ObjectInfo);
            Assert.StartsWith("Row 2:", refused.ProcessDetails[0].Messages[1]);
            // Neither items nor a new bill for order 11 were added.
            Assert.Equal(5L, Query("SELECT COUNT(*) FROM BOQ_ITEMS").Rows[0][0]);
            Assert.Equal(1L, Query("SELECT COUNT(*) FROM BOQ").Rows[0][0]);
        }

        [Fact]
        public void GetBOQItemHierarchyGivesTheTreeWithAmounts()
        {
            Seed();
            DataResponse tree = gateway.GetBOQItemHierarchy(By("BOQ_ID", 1L));
            // The header is level 1, and its amount, 30, is the sum of its items' 10 × 2 and 5 ×
            // 2.
            Assert.Equal(new[] { "1", "2", "2" }, Column(tree, "BOQ_ITEM_HIERARCHY", "ITEM_LEVEL"));
            Assert.Equal(new[] { "30", "20", "10" }, Column(tree, "BOQ_ITEM_HIERARCHY", "AMOUNT"));
            // A request without a BOQ_ID filter is refused, as is an item id that does not exist.
            Assert.Equal(-1, Status(gateway.GetBOQItemHierarchy(new DataRequest { Token = token }).ProcessDetails));
            Assert.Equal(-1, Status(gateway.GetBOQItemDetails(By("BOQ_ITEM_ID", 8L)).ProcessDetails));
        }

        [Fact]
        public void ReviseBOQKeepsTheItemsAndOnlyTheLatestRevisionIsRemoved()
        {
            Seed();
            BOQRevisionRequest revise = new BOQRevisionRequest { Token = token, boQRevision = new BOQRevision { PROCESS_ID = 1, BOQ_ID = 1 } };
            Assert.Equal(1, gateway.ReviseBOQ(revise).ObjectInfo.Single().ObjectId);
            Manage(Item(1, 2, id: 2, quantity: 100));
            Assert.Equal(1, Status(gateway.ReviseBOQ(revise).ProcessDetails));
            // After item 2's quantity goes to 100, the second revision's amount is 100 × 2 + 5 × 2
            // = 210, while the first keeps 30.
            Assert.Equal(new[] { "30", "210" }, Column(gateway.GetBOQRevisionList(By("BOQ_ID", 1L)), "BOQ_REVISIONS", "AMOUNT"));
            // Revision 1 keeps the quantities as they were when it was taken: none for the header,
            // then 10 and 5.
            Assert.Equal(new[] { "", "10", "5" }, Column(gateway.GetBOQRevisionItemDetails(By("BOQ_REV_ID", 1L)), "BOQ_REVISION_ITEMS", "QUANTITY"));

            BOQRevisionRequest remove = new BOQRevisionRequest { Token = token, boQRevision = new BOQRevision { PROCESS_ID = 1, BOQ_REV_ID = 1 } };
            // Removing revision 1 is refused while revision 2 exists. Removing revision 2 then
            // succeeds, and the bill's REVISION_NO reads 1.
            ProcessResponse refused = gateway.RemoveBOQRevision(remove);
            Assert.Null(refused.ObjectInfo);
            Assert.Equal("Only the latest revision (1) of bill 1 can be removed.", refused.ProcessDetails.Single().Messages.Single());
            remove.boQRevision.BOQ_REV_ID = 2;
            Assert.Equal(2, gateway.RemoveBOQRevision(remove).ObjectInfo.Single().ObjectId);
            Assert.Equal(1L, Field(gateway.GetBOQList(By("BOQ_ID", 1L)), "BOQ", "REVISION_NO"));

            revise.boQRevision.BOQ_ID = 9;
            // Revising bill 9, which does not exist, is refused.
            Assert.Equal(-1, Status(gateway.ReviseBOQ(revise).ProcessDetails));
        }

        [Fact]
        public void GetOrderBOQItemListGivesTheItemsOfTheOrdersBill()
        {
            Seed();
            Assert.Equal(new[] { "1", "1.1", "1.2" }, Column(gateway.GetOrderBOQItemList(By("ORDER_ID", 10L)), "BOQ_ITEMS", "ITEM_CODE"));
            // Order 11 has no bill, so its table is present but empty, unlike the unknown order
            // 12, which gets a message.
            Assert.Empty(gateway.GetOrderBOQItemList(By("ORDER_ID", 11L)).DataList["BOQ_ITEMS"]);
            Assert.Equal("No order has ORDER_ID 12.", gateway.GetOrderBOQItemList(By("ORDER_ID", 12L)).ProcessDetails.Single().Messages.Single());
        }
    }
}
