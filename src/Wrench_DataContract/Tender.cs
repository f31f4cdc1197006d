using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.Tender
{
    /// <summary>Tenders or reverse bids to save or move through their life cycle.</summary>
    public class TenderRequest : BaseRequest
    {
        public List<TenderItem> tender { get; set; }
    }

    /// <summary>One tender of the request, a process of its own, with the vendors and users it adds to the tender.</summary>
    public class TenderItem
    {
        public int? PROCESS_ID { get; set; }
        public TenderDetails tenderDetails { get; set; }
        public List<TenderVendor> tenderVendors { get; set; }
        public List<TenderUser> tenderUsers { get; set; }
    }

    /// <summary>
    /// A tender (CATEGORY 1), whose bids close at CLOSING_DATE, or a reverse bid (CATEGORY 2), an
    /// auction whose live session runs from START_TIME to END_TIME with offers below START_PRICE, each
    /// lower than the lowest before by at least MIN_DECREMENT. Times are yyyy-MM-dd HH:mm:ss (UTC).
    /// SESSION_STATUS is the session's state asked for (LIVE or PAUSED).
    /// </summary>
    public class TenderDetails
    {
        public long? TENDER_ID { get; set; }
        public int? OPERATION_ID { get; set; }
        public int? CATEGORY { get; set; }
        public string TITLE { get; set; }
        public string DESCRIPTION { get; set; }
        public long? PROJECT_ID { get; set; }
        public string CLOSING_DATE { get; set; }
        public string START_TIME { get; set; }
        public string END_TIME { get; set; }
        public double? START_PRICE { get; set; }
        public double? MIN_DECREMENT { get; set; }
        public string SESSION_STATUS { get; set; }
    }

    /// <summary>A certified vendor (VendorManagement's VENDORS) invited to the tender.</summary>
    public class TenderVendor
    {
        public long? VENDOR_ID { get; set; }
    }

    /// <summary>A user who administers the tender (ROLE ADMINISTRATOR) or evaluates its bids (EVALUATOR).</summary>
    public class TenderUser
    {
        public long? USER_ID { get; set; }
        public string ROLE { get; set; }
    }

    /// <summary>Vendors' answers to invitations, and their bids.</summary>
    public class BidRequest : BaseRequest
    {
        public List<BidItem> bid { get; set; }
    }

    /// <summary>One bid of the request, a process of its own.</summary>
    public class BidItem
    {
        public int? PROCESS_ID { get; set; }
        public BidHeader bidHeader { get; set; }
    }

    /// <summary>A vendor's bid on a tender, or its offer on a reverse bid; REMARKS also go with an answer to an invitation.</summary>
    public class BidHeader
    {
        public long? BID_ID { get; set; }
        public long? TENDER_ID { get; set; }
        public double? AMOUNT { get; set; }
        public int? DELIVERY_DAYS { get; set; }
        public string REMARKS { get; set; }
    }

    /// <summary>Recommendations of the award of tenders.</summary>
    public class TenderRecommendationRequest : BaseRequest
    {
        public List<TenderRecommendation> tenderRecommendations { get; set; }
    }

    /// <summary>The bid recommended for a tender's award; OPERATION_ID 3 (Remove) withdraws the recommendation.</summary>
    public class TenderRecommendation
    {
        public int? PROCESS_ID { get; set; }
        public int? OPERATION_ID { get; set; }
        public long? TENDER_ID { get; set; }
        public long? BID_ID { get; set; }
        public string REMARKS { get; set; }
    }

    /// <summary>The one-time code that a bid evaluator of the tender was mailed.</summary>
    public class OTPVerification : BaseRequest
    {
        public long? TENDER_ID { get; set; }
        public string OTP { get; set; }
    }
}
