using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.JointMeasurementSheet
{
    /// <summary>Measurement sheets to save, check, submit or approve.</summary>
    public class JMSRequest : BaseRequest
    {
        public List<JMSItem> jms { get; set; }
    }

    /// <summary>One sheet of the request, a process of its own.</summary>
    public class JMSItem
    {
        public int? PROCESS_ID { get; set; }
        public JMSDetails jmsDetails { get; set; }
    }

    /// <summary>
    /// A joint measurement sheet: the order whose work was measured, the day (yyyy-MM-dd), remarks,
    /// and its lines. Lines given on an update replace the sheet's lines.
    /// </summary>
    public class JMSDetails
    {
        public long? JMS_ID { get; set; }
        public long? ORDER_ID { get; set; }
        public string MEASURED_ON { get; set; }
        public string REMARKS { get; set; }
        public List<JMSLine> jmsLines { get; set; }
    }

    /// <summary>A quantity measured of an item of the order's bill of quantities (BOQ_ITEM_ID).</summary>
    public class JMSLine
    {
        public long? BOQ_ITEM_ID { get; set; }
        public double? QUANTITY { get; set; }
    }
}
