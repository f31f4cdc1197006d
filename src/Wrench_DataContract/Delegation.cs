using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.Delegation
{
    /// <summary>Delegations to make, change or cancel, one per process.</summary>
    public class DelegationRequest : BaseRequest
    {
        public List<DelegationItem> delegation { get; set; }
    }

    /// <summary>The delegation of one process.</summary>
    public class DelegationItem
    {
        public int? PROCESS_ID { get; set; }
        public DelegationDetails delegationDetails { get; set; }
    }

    /// <summary>
    /// An item (DELEGATION_TYPE ARTICLE, PACKAGE or PERSONNEL and its OBJECT_ID) handed from one user
    /// (DELEGATED_BY, the session's user when empty) to another (DELEGATED_TO) from FROM_DATE to
    /// TO_DATE (yyyy-MM-dd). A new delegation has no DELEGATION_ID.
    /// </summary>
    public class DelegationDetails
    {
        public int? DELEGATION_ID { get; set; }
        public string DELEGATION_TYPE { get; set; }
        public long? OBJECT_ID { get; set; }
        public long? DELEGATED_BY { get; set; }
        public long? DELEGATED_TO { get; set; }
        public string FROM_DATE { get; set; }
        public string TO_DATE { get; set; }
        public string REMARKS { get; set; }
    }
}
