using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.CertificateOfPayment
{
    /// <summary>Certificates of payment to create, check, update, remove or move through approval.</summary>
    public class COPRequest : BaseRequest
    {
        public List<COPItem> cop { get; set; }
    }

    /// <summary>One certificate of the request, a process of its own.</summary>
    public class COPItem
    {
        public int? PROCESS_ID { get; set; }
        public COPDetails copDetails { get; set; }
    }

    /// <summary>
    /// A certificate of payment: the order it pays, the period of the work it pays for (dates as
    /// yyyy-MM-dd), the amount certified, and remarks, which an approval step logs with itself.
    /// </summary>
    public class COPDetails
    {
        public long? COP_ID { get; set; }
        public long? ORDER_ID { get; set; }
        public string PERIOD_FROM { get; set; }
        public string PERIOD_TO { get; set; }
        public double? AMOUNT { get; set; }
        public string REMARKS { get; set; }
    }
}
