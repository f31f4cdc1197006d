using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Wrench_DataContract.BillOfQuantity;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

// The services namespace that the bill-of-quantity gateway imports; the business class lives in Wrench_BizLogic.
namespace Wrench_BizLogic.Services { }

namespace Wrench_BizLogic
{
    /// <summary>
    /// Bills of quantity: one bill per order, its items as a tree under header items, the batch
    /// and bulk changes of items, and the revisions that keep a bill's items as they stood.
    /// </summary>
    public class CBillOfQuantity
    {
        private const string BOQ_COLUMNS = "SELECT B.BOQ_ID, B.ORDER_ID, O.ORDER_NAME, O.PROJECT_ID, B.REVISION_NO, B.CREATED_ON, " +
            "(SELECT COUNT(*) FROM BOQ_ITEMS I WHERE I.BOQ_ID = B.BOQ_ID) AS ITEM_COUNT, " +
            "(SELECT SUM(I.QUANTITY * I.RATE) FROM BOQ_ITEMS I WHERE I.BOQ_ID = B.BOQ_ID AND I.IS_HEADER = 0) AS AMOUNT FROM BOQ B JOIN ORDERS O ON O.ORDER_ID = B.ORDER_ID";
        private const string ITEM_TREE = "SELECT * FROM BOQ_ITEM_TREE";
        private const string ITEM_FIELDS = "BOQ_ITEM_ID, BOQ_ID, PARENT_ITEM_ID, SEQUENCE_NO, ITEM_CODE, DESCRIPTION, UNIT, QUANTITY, RATE, IS_HEADER, ITEM_LEVEL, SORT_PATH, AMOUNT";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        public CBillOfQuantity(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Bills
        /// <summary>The bills, with their order, item count and amount, filtered by the request (e.g. PROJECT_ID, ORDER_ID).</summary>
        public DataResponse GetBOQList(DataRequest oDataRequest)
        {
            return moTools.Read(BOQ_COLUMNS, "BOQ", oDataRequest);
        }

        /// <summary>One bill (BOQ_ID) with its items in tree order.</summary>
        public DataResponse GetBOQDetails(DataRequest oDataRequest)
        {
            if (!Known(oDataRequest, "BOQ_ID", "SELECT 1 FROM BOQ WHERE BOQ_ID = @ID", "bill")) return new DataResponse();
            DataResponse oResponse = moTools.Read(BOQ_COLUMNS, "BOQ", oDataRequest);
            if (oResponse.DataList == null) return oResponse;
            DataResponse oItems = moTools.Read(ITEM_TREE, "BOQ_ITEMS", oDataRequest);
            return oItems.DataList == null ? oItems : AddTable(oResponse, oItems);
        }
        #endregion

        #region Items
        /// <summary>The header items (those that items stand under), with their amounts, filtered by the request (e.g. BOQ_ID).</summary>
        public DataResponse GetBOQHeaderList(DataRequest oDataRequest)
        {
            return moTools.Read(ITEM_TREE + " WHERE IS_HEADER = 1", "BOQ_HEADER", oDataRequest);
        }

        /// <summary>One header item (BOQ_ITEM_ID) and every item below it.</summary>
        public DataResponse GetBOQHeaderDetails(DataRequest oDataRequest)
        {
            if (!Known(oDataRequest, "BOQ_ITEM_ID", "SELECT 1 FROM BOQ_ITEMS WHERE IS_HEADER = 1 AND BOQ_ITEM_ID = @ID", "header item")) return new DataResponse();
            DataResponse oResponse = moTools.Read(ITEM_TREE, "BOQ_HEADER", oDataRequest);
            if (oResponse.DataList == null) return oResponse;
            DataResponse oItems = moTools.Read("SELECT C.* FROM BOQ_ITEM_TREE C JOIN BOQ_ITEM_TREE H ON C.SORT_PATH LIKE H.SORT_PATH || '/%' WHERE H.BOQ_ITEM_ID = @ID",
                "BOQ_ITEMS", null, new Dictionary<string, object> { { "@ID", oResponse.DataList["BOQ_HEADER"][0].First(x => x.FieldName == "BOQ_ITEM_ID").Value } });
            return oItems.DataList == null ? oItems : AddTable(oResponse, oItems);
        }

        /// <summary>One item (BOQ_ITEM_ID) with its level and amount, into the response given.</summary>
        public CEnumerator.ReturnCode GetBOQItemDetails(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            if (!Known(oDataRequest, "BOQ_ITEM_ID", "SELECT 1 FROM BOQ_ITEMS WHERE BOQ_ITEM_ID = @ID", "item")) return CEnumerator.ReturnCode.Failure;
            oDataResponse.DataList = moTools.Read(ITEM_TREE, "BOQ_ITEM", oDataRequest).DataList;
            return oDataResponse.DataList == null ? CEnumerator.ReturnCode.Failure : CEnumerator.ReturnCode.Success;
        }

        /// <summary>The items of a bill (BOQ_ID) in tree order, each with its parent, level, sort path and amount, into the response given.</summary>
        public CEnumerator.ReturnCode GetBOQItemHierarchy(DataRequest oDataRequest, ref DataResponse oDataResponse)
        {
            if (!Known(oDataRequest, "BOQ_ID", "SELECT 1 FROM BOQ WHERE BOQ_ID = @ID", "bill")) return CEnumerator.ReturnCode.Failure;
            oDataResponse.DataList = moTools.Read(ITEM_TREE, "BOQ_ITEM_HIERARCHY", oDataRequest).DataList;
            return oDataResponse.DataList == null ? CEnumerator.ReturnCode.Failure : CEnumerator.ReturnCode.Success;
        }

        /// <summary>The items of an order's bill (ORDER_ID) in tree order.</summary>
        public DataResponse GetOrderBOQItemList(DataRequest oDataRequest)
        {
            if (!Known(oDataRequest, "ORDER_ID", "SELECT 1 FROM ORDERS WHERE ORDER_ID = @ID", "order")) return new DataResponse();
            return moTools.Read("SELECT B.ORDER_ID, T.* FROM BOQ_ITEM_TREE T JOIN BOQ B ON B.BOQ_ID = T.BOQ_ID ORDER BY T.SORT_PATH", "BOQ_ITEMS", oDataRequest);
        }

        /// <summary>
        /// Puts the removals of a batch first, the deepest items first, so that the items under a
        /// header go before it; the other items follow in the order sent.
        /// </summary>
        public List<BOQItem> ReOrderBOQItems(List<BOQItem> lstItems)
        {
            List<BOQItem> lstRemovals = lstItems.Where(x => x.boqItemDetails.OPERATION_ID == (int)CEnumerator.Operation.Remove)
                .OrderByDescending(x => Convert.ToInt64(moData.GetValue("SELECT ITEM_LEVEL FROM BOQ_ITEM_TREE WHERE BOQ_ITEM_ID = @ID",
                    new Dictionary<string, object> { { "@ID", x.boqItemDetails.BOQ_ITEM_ID } }) ?? 0L)).ToList();
            return lstRemovals.Concat(lstItems.Where(x => !lstRemovals.Contains(x))).ToList();
        }

        /// <summary>
        /// Creates, updates or removes one item as its OPERATION_ID says. A new item's id (and its
        /// bill's) is put back on the item.
        /// </summary>
        public CEnumerator.ReturnCode ManageBOQ(BOQItem oItem)
        {
            try
            {
                BOQItemDetails oDetails = oItem?.boqItemDetails;
                if (oDetails == null) return moTools.Refuse("The item has no details.");
                if (oDetails.OPERATION_ID == (int)CEnumerator.Operation.Create) return CreateItem(oDetails);
                if (oDetails.OPERATION_ID != (int)CEnumerator.Operation.Update && oDetails.OPERATION_ID != (int)CEnumerator.Operation.Remove)
                    return moTools.Refuse("OPERATION_ID must be 1 (create), 2 (update) or 3 (remove).");
                if (oDetails.BOQ_ITEM_ID == null) return moTools.Refuse("BOQ_ITEM_ID is required.");
                Dictionary<string, object> dicItem = new Dictionary<string, object> { { "@ID", oDetails.BOQ_ITEM_ID } };
                object oBoqId = moData.GetValue("SELECT BOQ_ID FROM BOQ_ITEMS WHERE BOQ_ITEM_ID = @ID", dicItem);
                if (oBoqId == null) return moTools.Refuse("No item has BOQ_ITEM_ID " + oDetails.BOQ_ITEM_ID + ".");
                bool bHasItems = moData.GetValue("SELECT 1 FROM BOQ_ITEMS WHERE PARENT_ITEM_ID = @ID LIMIT 1", dicItem) != null;
                if (oDetails.OPERATION_ID == (int)CEnumerator.Operation.Remove)
                {
                    if (bHasItems) return moTools.Refuse("Item " + oDetails.BOQ_ITEM_ID + " has items under it; remove them first.");
                    moData.Execute("DELETE FROM BOQ_ITEMS WHERE BOQ_ITEM_ID = @ID", dicItem);
                    return CEnumerator.ReturnCode.Success;
                }
                if (bHasItems && oDetails.IS_HEADER == false) return moTools.Refuse("Item " + oDetails.BOQ_ITEM_ID + " has items under it, so it stays a header.");
                CEnumerator.ReturnCode enCheck = CheckItem(oDetails, oBoqId, false);
                if (enCheck != CEnumerator.ReturnCode.Success) return enCheck;
                moData.Execute("UPDATE BOQ_ITEMS SET PARENT_ITEM_ID = COALESCE(@PARENT, PARENT_ITEM_ID), SEQUENCE_NO = COALESCE(@SEQ, SEQUENCE_NO), " +
                    "ITEM_CODE = COALESCE(@CODE, ITEM_CODE), DESCRIPTION = COALESCE(@DESC, DESCRIPTION), UNIT = COALESCE(@UNIT, UNIT), " +
                    "QUANTITY = COALESCE(@QTY, QUANTITY), RATE = COALESCE(@RATE, RATE), IS_HEADER = COALESCE(@HEADER, IS_HEADER) WHERE BOQ_ITEM_ID = @ID",
                    ItemValues(oDetails, oBoqId, oDetails.IS_HEADER));
                oDetails.BOQ_ID = Convert.ToInt32(oBoqId);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Imports every item of the request as a new item, in the order sent, so that an item may
        /// name an earlier one as its parent by PARENT_ITEM_CODE. Either all items are imported or,
        /// when one is refused, none, and no bill that the import made stays.
        /// </summary>
        public ProcessResponse BulkImportBOQ(BOQItemRequest oBOQItemRequest)
        {
            ProcessResponse oResponse = new ProcessResponse();
            List<BOQItemDetails> lstImported = new List<BOQItemDetails>();
            object oLastBoqId = moData.GetValue("SELECT IFNULL(MAX(BOQ_ID), 0) FROM BOQ");
            try
            {
                if (oBOQItemRequest.boqItem == null || oBOQItemRequest.boqItem.Count == 0)
                {
                    moTools.Refuse("There are no items to import.");
                    return oResponse;
                }
                oResponse.ObjectInfo = new List<ObjectInfo>();
                for (int i = 0; i < oBOQItemRequest.boqItem.Count; i++)
                {
                    BOQItemDetails oDetails = oBOQItemRequest.boqItem[i].boqItemDetails ?? new BOQItemDetails();
                    if (CreateItem(oDetails) != CEnumerator.ReturnCode.Success)
                    {
                        moBaton.Messages.Add("The item was refused, so none of the items were imported.", "", i + 1);
                        break;
                    }
                    lstImported.Add(oDetails);
                    oResponse.ObjectInfo.Add(new ObjectInfo() { ObjectId = oDetails.BOQ_ITEM_ID.Value, ProcessId = oBOQItemRequest.boqItem[i].PROCESS_ID ?? i + 1 });
                }
                if (lstImported.Count == oBOQItemRequest.boqItem.Count)
                {
                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Success;
                    return oResponse;
                }
            }
            catch (Exception ex)
            {
                moTools.Refuse(ex.Message);
            }
            for (int i = lstImported.Count - 1; i >= 0; i--)
            {
                moData.Execute("DELETE FROM BOQ_ITEMS WHERE BOQ_ITEM_ID = @ID", new Dictionary<string, object> { { "@ID", lstImported[i].BOQ_ITEM_ID } });
            }
            moData.Execute("DELETE FROM BOQ WHERE BOQ_ID > @LAST AND BOQ_ID NOT IN (SELECT BOQ_ID FROM BOQ_ITEMS)", new Dictionary<string, object> { { "@LAST", oLastBoqId } });
            oResponse.ObjectInfo = null;
            return oResponse;
        }

        /// <summary>
        /// Writes a new item into the bill that BOQ_ID names, or into the bill of ORDER_ID (made
        /// when the order has none yet), at the end of its siblings unless SEQUENCE_NO is given.
        /// </summary>
        private CEnumerator.ReturnCode CreateItem(BOQItemDetails oDetails)
        {
            object oBoqId = null;
            if (oDetails.BOQ_ID != null)
            {
                oBoqId = moData.GetValue("SELECT BOQ_ID FROM BOQ WHERE BOQ_ID = @ID", new Dictionary<string, object> { { "@ID", oDetails.BOQ_ID } });
                if (oBoqId == null) return moTools.Refuse("No bill has BOQ_ID " + oDetails.BOQ_ID + ".");
            }
            else if (oDetails.ORDER_ID != null)
            {
                Dictionary<string, object> dicOrder = new Dictionary<string, object> { { "@ID", oDetails.ORDER_ID } };
                if (moData.GetValue("SELECT 1 FROM ORDERS WHERE ORDER_ID = @ID", dicOrder) == null) return moTools.Refuse("No order has ORDER_ID " + oDetails.ORDER_ID + ".");
                oBoqId = moData.GetValue("SELECT BOQ_ID FROM BOQ WHERE ORDER_ID = @ID", dicOrder);
            }
            else
            {
                return moTools.Refuse("BOQ_ID or ORDER_ID is required.");
            }
            CEnumerator.ReturnCode enCheck = CheckItem(oDetails, oBoqId, true);
            if (enCheck != CEnumerator.ReturnCode.Success) return enCheck;
            oBoqId = oBoqId ?? moData.GetValue("INSERT INTO BOQ (ORDER_ID, CREATED_ON) VALUES (@ID, datetime('now')) RETURNING BOQ_ID",
                new Dictionary<string, object> { { "@ID", oDetails.ORDER_ID } });
            oDetails.BOQ_ITEM_ID = Convert.ToInt32(moData.GetValue("INSERT INTO BOQ_ITEMS (BOQ_ID, PARENT_ITEM_ID, SEQUENCE_NO, ITEM_CODE, DESCRIPTION, UNIT, QUANTITY, RATE, IS_HEADER) " +
                "VALUES (@BOQ, @PARENT, COALESCE(@SEQ, (SELECT COALESCE(MAX(SEQUENCE_NO), 0) + 1 FROM BOQ_ITEMS WHERE BOQ_ID = @BOQ AND PARENT_ITEM_ID IS @PARENT)), " +
                "@CODE, @DESC, @UNIT, @QTY, @RATE, @HEADER) RETURNING BOQ_ITEM_ID", ItemValues(oDetails, oBoqId, oDetails.IS_HEADER == true)));
            oDetails.BOQ_ID = Convert.ToInt32(oBoqId);
            return CEnumerator.ReturnCode.Success;
        }

        /// <summary>
        /// Checks an item against its bill (null for an order's bill not made yet): code and
        /// description given, the code free in the bill, and the parent (named by PARENT_ITEM_ID or
        /// PARENT_ITEM_CODE, which is turned into PARENT_ITEM_ID) a header of the bill that does not
        /// stand under the item itself.
        /// </summary>
        private CEnumerator.ReturnCode CheckItem(BOQItemDetails oDetails, object oBoqId, bool bCreate)
        {
            if ((bCreate || oDetails.ITEM_CODE != null) && string.IsNullOrWhiteSpace(oDetails.ITEM_CODE) ||
                (bCreate || oDetails.DESCRIPTION != null) && string.IsNullOrWhiteSpace(oDetails.DESCRIPTION))
                return moTools.Refuse("ITEM_CODE and DESCRIPTION are required.");
            Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@BOQ", oBoqId }, { "@CODE", oDetails.ITEM_CODE }, { "@ID", bCreate ? null : oDetails.BOQ_ITEM_ID } };
            if (oDetails.ITEM_CODE != null && moData.GetValue("SELECT 1 FROM BOQ_ITEMS WHERE BOQ_ID = @BOQ AND ITEM_CODE = @CODE AND BOQ_ITEM_ID IS NOT @ID", dicValues) != null)
                return moTools.Refuse("The item code " + oDetails.ITEM_CODE + " is already used in this bill.");
            if (oDetails.PARENT_ITEM_ID == null && !string.IsNullOrEmpty(oDetails.PARENT_ITEM_CODE))
            {
                dicValues["@CODE"] = oDetails.PARENT_ITEM_CODE;
                object oParentId = moData.GetValue("SELECT BOQ_ITEM_ID FROM BOQ_ITEMS WHERE BOQ_ID = @BOQ AND ITEM_CODE = @CODE", dicValues);
                if (oParentId == null) return moTools.Refuse("No item of this bill has the code " + oDetails.PARENT_ITEM_CODE + ".");
                oDetails.PARENT_ITEM_ID = Convert.ToInt32(oParentId);
            }
            if (oDetails.PARENT_ITEM_ID == null) return CEnumerator.ReturnCode.Success;
            dicValues["@PARENT"] = oDetails.PARENT_ITEM_ID;
            if (moData.GetValue("SELECT 1 FROM BOQ_ITEMS WHERE BOQ_ITEM_ID = @PARENT AND BOQ_ID = @BOQ AND IS_HEADER = 1", dicValues) == null)
                return moTools.Refuse("The parent item must be a header item of the same bill.");
            if (!bCreate && moData.GetValue("WITH RECURSIVE A(ID) AS (SELECT @PARENT UNION SELECT I.PARENT_ITEM_ID FROM BOQ_ITEMS I JOIN A ON I.BOQ_ITEM_ID = A.ID) " +
                "SELECT 1 FROM A WHERE ID = @ID", dicValues) != null)
                return moTools.Refuse("An item cannot stand under itself or under an item below it.");
            return CEnumerator.ReturnCode.Success;
        }

        /// <summary>The parameters of an item's insert or update.</summary>
        private static Dictionary<string, object> ItemValues(BOQItemDetails oDetails, object oBoqId, bool? bHeader)
        {
            return new Dictionary<string, object> { { "@ID", oDetails.BOQ_ITEM_ID }, { "@BOQ", oBoqId }, { "@PARENT", oDetails.PARENT_ITEM_ID },
                { "@SEQ", oDetails.SEQUENCE_NO }, { "@CODE", oDetails.ITEM_CODE }, { "@DESC", oDetails.DESCRIPTION }, { "@UNIT", oDetails.UNIT },
                { "@QTY", oDetails.QUANTITY }, { "@RATE", oDetails.RATE }, { "@HEADER", bHeader == null ? null : bHeader.Value ? 1 : 0 } };
        }
        #endregion

        #region Revisions
        /// <summary>
        /// Keeps the current items of a bill (BOQ_ID) as a revision under the bill's revision
        /// number, and moves the bill on to the next number. The new revision's id is put back.
        /// </summary>
        public CEnumerator.ReturnCode ReviseBOQ(BOQRevision oRevision)
        {
            try
            {
                if (oRevision?.BOQ_ID == null) return moTools.Refuse("BOQ_ID is required.");
                Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@BOQ", oRevision.BOQ_ID }, { "@USER", moBaton.Session.UserId } };
                if (moData.GetValue("SELECT 1 FROM BOQ WHERE BOQ_ID = @BOQ", dicValues) == null) return moTools.Refuse("No bill has BOQ_ID " + oRevision.BOQ_ID + ".");
                if (moData.GetValue("SELECT 1 FROM BOQ_ITEMS WHERE BOQ_ID = @BOQ LIMIT 1", dicValues) == null)
                    return moTools.Refuse("Bill " + oRevision.BOQ_ID + " has no items to keep as a revision.");
                dicValues["@REV"] = moData.GetValue("INSERT INTO BOQ_REVISIONS (BOQ_ID, REVISION_NO, CREATED_ON, CREATED_BY) " +
                    "SELECT BOQ_ID, REVISION_NO, datetime('now'), @USER FROM BOQ WHERE BOQ_ID = @BOQ RETURNING BOQ_REV_ID", dicValues);
                moData.Execute("INSERT INTO BOQ_REVISION_ITEMS (BOQ_REV_ID, " + ITEM_FIELDS + ") SELECT @REV, " + ITEM_FIELDS + " FROM BOQ_ITEM_TREE WHERE BOQ_ID = @BOQ; " +
                    "UPDATE BOQ SET REVISION_NO = REVISION_NO + 1 WHERE BOQ_ID = @BOQ", dicValues);
                oRevision.BOQ_REV_ID = Convert.ToInt32(dicValues["@REV"]);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>
        /// Removes a revision (BOQ_REV_ID) with its items. Only a bill's latest revision may go, so
        /// that its numbers stay in sequence; the bill steps back to the removed number.
        /// </summary>
        public CEnumerator.ReturnCode RemoveBOQRevision(BOQRevision oRevision)
        {
            try
            {
                if (oRevision?.BOQ_REV_ID == null) return moTools.Refuse("BOQ_REV_ID is required.");
                Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@REV", oRevision.BOQ_REV_ID } };
                DataTable dtRevision = moData.GetDataSet("SELECT R.BOQ_ID, R.REVISION_NO, (SELECT MAX(L.REVISION_NO) FROM BOQ_REVISIONS L WHERE L.BOQ_ID = R.BOQ_ID) AS LATEST " +
                    "FROM BOQ_REVISIONS R WHERE R.BOQ_REV_ID = @REV", dicValues).Tables[0];
                if (dtRevision.Rows.Count == 0) return moTools.Refuse("No revision has BOQ_REV_ID " + oRevision.BOQ_REV_ID + ".");
                DataRow oRow = dtRevision.Rows[0];
                if (!Equals(oRow["REVISION_NO"], oRow["LATEST"]))
                    return moTools.Refuse("Only the latest revision (" + oRow["LATEST"] + ") of bill " + oRow["BOQ_ID"] + " can be removed.");
                dicValues["@BOQ"] = oRow["BOQ_ID"];
                dicValues["@NO"] = oRow["REVISION_NO"];
                moData.Execute("DELETE FROM BOQ_REVISION_ITEMS WHERE BOQ_REV_ID = @REV; DELETE FROM BOQ_REVISIONS WHERE BOQ_REV_ID = @REV; " +
                    "UPDATE BOQ SET REVISION_NO = @NO WHERE BOQ_ID = @BOQ", dicValues);
                oRevision.BOQ_ID = Convert.ToInt32(oRow["BOQ_ID"]);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The revisions of a bill (BOQ_ID), with their item count and amount.</summary>
        public DataResponse GetBOQRevisionList(DataRequest oDataRequest)
        {
            if (!Known(oDataRequest, "BOQ_ID", "SELECT 1 FROM BOQ WHERE BOQ_ID = @ID", "bill")) return new DataResponse();
            return moTools.Read("SELECT R.*, (SELECT COUNT(*) FROM BOQ_REVISION_ITEMS I WHERE I.BOQ_REV_ID = R.BOQ_REV_ID) AS ITEM_COUNT, " +
                "(SELECT SUM(I.AMOUNT) FROM BOQ_REVISION_ITEMS I WHERE I.BOQ_REV_ID = R.BOQ_REV_ID AND I.IS_HEADER = 0) AS AMOUNT FROM BOQ_REVISIONS R ORDER BY R.REVISION_NO",
                "BOQ_REVISIONS", oDataRequest);
        }

        /// <summary>The items of a revision (BOQ_REV_ID) as they were kept, in tree order.</summary>
        public DataResponse GetBOQRevisionItemDetails(DataRequest oDataRequest)
        {
            if (!Known(oDataRequest, "BOQ_REV_ID", "SELECT 1 FROM BOQ_REVISIONS WHERE BOQ_REV_ID = @ID", "revision")) return new DataResponse();
            return moTools.Read("SELECT R.REVISION_NO, I.* FROM BOQ_REVISION_ITEMS I JOIN BOQ_REVISIONS R ON R.BOQ_REV_ID = I.BOQ_REV_ID ORDER BY I.SORT_PATH",
                "BOQ_REVISION_ITEMS", oDataRequest);
        }
        #endregion

        /// <summary>Adds the tables of a second read to a response.</summary>
        private static DataResponse AddTable(DataResponse oResponse, DataResponse oMore)
        {
            foreach (KeyValuePair<string, List<List<BaseDataType>>> oTable in oMore.DataList) oResponse.DataList[oTable.Key] = oTable.Value;
            return oResponse;
        }

        /// <summary>
        /// Checks that the request filters by sProperty and that sSql finds a row for its value
        /// (@ID); otherwise it puts the refusal on the baton.
        /// </summary>
        private bool Known(DataRequest oDataRequest, string sProperty, string sSql, string sWhat)
        {
            object oValue = oDataRequest?.objectProperties?.FirstOrDefault(x => string.Equals(x.PROPERTY, sProperty, StringComparison.OrdinalIgnoreCase))?.PROPERTY_VALUE;
            if (oValue == null)
            {
                moTools.Refuse(sProperty + " is required.");
                return false;
            }
            if (moData.GetValue(sSql, new Dictionary<string, object> { { "@ID", oValue } }) == null)
            {
                moTools.Refuse("No " + sWhat + " has " + sProperty + " " + oValue + ".");
                return false;
            }
            return true;
        }
    }
}
