using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.BillOfQuantity
{
    /// <summary>A batch of bill-of-quantity items to create, update, remove or import.</summary>
    public class BOQItemRequest : BaseRequest
    {
        public List<BOQItem> boqItem { get; set; }
    }

    /// <summary>One item of a batch, under the process id its outcome is reported with.</summary>
    public class BOQItem
    {
        public int? PROCESS_ID { get; set; }
        public BOQItemDetails boqItemDetails { get; set; }
    }

    /// <summary>
    /// An item of a bill. A new item names its bill by BOQ_ID, or by ORDER_ID (the order's bill,
    /// made on its first item). Its parent, a header item of the same bill, is named by
    /// PARENT_ITEM_ID or by PARENT_ITEM_CODE.
    /// </summary>
    public class BOQItemDetails
    {
        public int? BOQ_ITEM_ID { get; set; }
        public int? OPERATION_ID { get; set; }
        public int? BOQ_ID { get; set; }
        public int? ORDER_ID { get; set; }
        public int? PARENT_ITEM_ID { get; set; }
        public string PARENT_ITEM_CODE { get; set; }
        public int? SEQUENCE_NO { get; set; }
        public string ITEM_CODE { get; set; }
        public string DESCRIPTION { get; set; }
        public string UNIT { get; set; }
        public double? QUANTITY { get; set; }
        public double? RATE { get; set; }
        public bool? IS_HEADER { get; set; }
    }

    /// <summary>Asks to revise a bill (BOQ_ID) or to remove a revision (BOQ_REV_ID).</summary>
    public class BOQRevisionRequest : BaseRequest
    {
        public BOQRevision boQRevision { get; set; }
    }

    /// <summary>A revision of a bill.</summary>
    public class BOQRevision
    {
        public int? PROCESS_ID { get; set; }
        public int? BOQ_ID { get; set; }
        public int? BOQ_REV_ID { get; set; }
    }
}
