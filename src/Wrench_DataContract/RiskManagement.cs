using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.RiskManagement
{
    /// <summary>Risks to create or update; BULK_OPERATION_ID names the bulk operation that shows the progress.</summary>
    public class RiskRequest : BaseRequest
    {
        public int? BULK_OPERATION_ID { get; set; }
        public List<RiskItem> risk { get; set; }
    }

    /// <summary>One risk of the call, a process of its own.</summary>
    public class RiskItem
    {
        public int? PROCESS_ID { get; set; }
        public RiskDetails risk { get; set; }
    }

    /// <summary>
    /// A risk of a project; a create puts the new id in RISK_ID, an update changes the values it
    /// gives. PROBABILITY and IMPACT are ratings, OWNER_ID the user who owns the risk.
    /// </summary>
    public class RiskDetails
    {
        public long? RISK_ID { get; set; }
        public long? PROJECT_ID { get; set; }
        public string RISK_TITLE { get; set; }
        public string DESCRIPTION { get; set; }
        public string CATEGORY { get; set; }
        public int? PROBABILITY { get; set; }
        public int? IMPACT { get; set; }
        public long? OWNER_ID { get; set; }
        public string STATUS { get; set; }
        public string MITIGATION { get; set; }
    }
}
