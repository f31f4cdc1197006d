/*
 * Drives the tender gateway through whole procurement flows. Staff draft, submit, publish, revise
 * and retire tenders and reverse bids, while vendors accept or reject invitations and bid. Staff
 * then compare bids, recommend an award and run the batch jobs, and evaluators confirm codes sent
 * to them by mail. Vendor registers and certifies a vendor and returns its session, so the n-th
 * call in a test is vendor n. Item, Id and Bid wrap one item per request, which lets Message and
 * Status read a single result; many checks count or read the mails sent, so the order of calls
 * matters.
 */
using System.Text.RegularExpressions;
using Wrench_DataContract.Tender;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.VendorManagement;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class TenderTests : DatabaseTest
    {
        private readonly Tender gateway = new Tender();
        /// <summary>
        /// Session of the default signed-in user, who drafts every tender and so becomes its
        /// administrator.
        /// </summary>
        private readonly string admin;

        public TenderTests() => admin = SignIn();

        /// <summary>
        /// UTC now shifted by the given hours, in the text form the tests store and read back;
        /// Time(48) is two days ahead.
        /// </summary>
        private static string Time(double hours) => DateTime.UtcNow.AddHours(hours).ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// Takes the six digits after "code is" in the latest mail, so it must run before any other
        /// mail is sent.
        /// </summary>
        private string LastCode() => Regex.Match(SentMails().Last(), @"code is (\d{6})").Groups[1].Value;

        /// <summary>Registers the vendor vN@example.com, has staff certify it, and gives the token of its credentials' session.</summary>
        private string Vendor(int n)
        {
            VendorManagement vendors = new VendorManagement();
            string mail = "v" + n + "@example.com";
            // The registration code goes out by mail and is read straight back by LastCode to set
            // the password.
            vendors.GenerateVendorRegistrationOTP(new WrenchOTP { UserName = mail });
            vendors.CreateVendorRegistrationPassword(new OTPAuthentication { AUTHENTICATION_ID = mail, OTP = LastCode(), PASSWORD = "Secret1" });
            // The registration carries the same credentials and returns the new registration id.
            int id = vendors.CreateVendorRegistration(new VendorRegistrationRequest { VendorRegistrations = [new VendorRegistration { PROCESS_ID = 1,
                vendorAuthentication = new VendorAuthentication { AUTHENTICATION_ID = mail, PASSWORD = "Secret1" }, vendorRegistrationHeader = new VendorRegistrationHeader { VENDOR_NAME = "Vendor " + n } }] }).ObjectInfo.Single().ObjectId;
            vendors.CertifyVendorRegistration(new CertifyVendorRegistrationRequest { Token = admin, certifyVendorRegistrations = [new VendorRegistrationDecision { PROCESS_ID = 1, VENDOR_REGISTRATION_ID = id }] });
            // This credentials' session is the token later used for vendor calls such as
            // AcceptTender and CreateBid.
            return vendors.GetRegistrationDetailsVendor(new DataAuthenticationRequest { AUTHENTICATION_ID = mail, PASSWORD = "Secret1" }).Token;
        }

        /// <summary>
        /// Wraps one item with PROCESS_ID 1 under the admin token; vendor ids become TenderVendor
        /// rows, and null lists stay null.
        /// </summary>
        private TenderRequest Item(TenderDetails details, long[] vendors = null, TenderUser[] users = null) => new TenderRequest { Token = admin, tender = [new TenderItem { PROCESS_ID = 1,
            tenderDetails = details, tenderVendors = vendors?.Select(x => new TenderVendor { VENDOR_ID = x }).ToList(), tenderUsers = users?.ToList() }] };

        /// <summary>
        /// The bare request most state steps take: just the tender id, with OPERATION_ID 1.
        /// </summary>
        private TenderRequest Id(long id) => Item(new TenderDetails { TENDER_ID = id, OPERATION_ID = 1 });

        private static BidRequest Bid(string token, BidHeader header) => new BidRequest { Token = token, bid = [new BidItem { PROCESS_ID = 1, bidHeader = header }] };

        private static string Message(List<ProcessDetail> details) => details.Single().Messages.Single();

        /// <summary>
        /// Field values in row order, which the tests compare as whole lists so that ordering is
        /// checked too.
        /// </summary>
        private static List<object> Column(DataResponse response, string table, string field) =>
            response.DataList[table].Select(r => r.Single(x => x.FieldName == field).Value).ToList();

        /// <summary>A tender drafted with the vendors given, submitted and published; gives its id.</summary>
        private long Published(double closingHours, params long[] vendors)
        {
            // Each step is asserted, so a failing setup stops the test at that step.
            long id = gateway.DraftTender(Item(new TenderDetails { OPERATION_ID = 1, TITLE = "Piling", CLOSING_DATE = Time(closingHours) }, vendors)).ObjectInfo.Single().ObjectId;
            Assert.Equal(1, Status(gateway.SubmitTender(Id(id)).ProcessDetails));
            Assert.Equal(1, Status(gateway.PublishTender(Id(id)).ProcessDetails));
            return id;
        }

        /// <summary>A reverse bid with the vendors given, from now for an hour, published and live; gives its id.</summary>
        private long LiveReverseBid(params long[] vendors)
        {
            // The window starts now and ends in an hour, so the session can go LIVE at once;
            // START_PRICE 1000 and MIN_DECREMENT 50 bound the offers.
            long id = gateway.CreateReverseBid(Item(new TenderDetails { OPERATION_ID = 1, TITLE = "Cement", START_TIME = Time(0), END_TIME = Time(1), START_PRICE = 1000,
                MIN_DECREMENT = 50 }, vendors)).ObjectInfo.Single().ObjectId;
            gateway.SubmitReverseBid(Id(id));
            gateway.PublishReverseBid(Id(id));
            // Publishing leaves the session NOT_STARTED; this switch makes it LIVE.
            Assert.Equal(1, Status(gateway.UpdateSessionStatus(Item(new TenderDetails { TENDER_ID = id, SESSION_STATUS = "LIVE" })).ProcessDetails));
            return id;
        }

        [Fact]
        public void StaffDraftAndUpdateATender()
        {
            // Project 7 must exist for PROJECT_NAME to resolve to Harbour.
            Sql("INSERT INTO PROJECTS (PROJECT_ID, PROJECT_NAME) VALUES (7, 'Harbour')");
            ProcessResponse drafted = gateway.DraftTender(Item(new TenderDetails { OPERATION_ID = 1, TITLE = "Piling", PROJECT_ID = 7 }));
            long id = drafted.ObjectInfo.Single().ObjectId;
            // The update gives only the description and the closing date, and the drafted title
            // stays.
            Assert.Equal(1, Status(gateway.UpdateTender(Item(new TenderDetails { TENDER_ID = id, DESCRIPTION = "Bored piles", CLOSING_DATE = "2031-01-02 10:00:00" })).ProcessDetails));
            DataResponse details = gateway.GetTenderDetails(Request(admin, "TENDER_ID", id));
            Assert.Equal("Piling", Field(details, "TENDER", "TITLE"));
            Assert.Equal("Bored piles", Field(details, "TENDER", "DESCRIPTION"));
            Assert.Equal("2031-01-02 10:00:00", Field(details, "TENDER", "CLOSING_DATE"));
            Assert.Equal("Harbour", Field(details, "TENDER", "PROJECT_NAME"));
            // The drafting user is recorded as the tender's administrator.
            Assert.Equal("admin", Field(details, "TENDER", "ADMINISTRATORS"));

            // -2 marks invalid input: a blank title, a closing date that is not a date, and vendor
            // 99, which was never registered.
            Assert.Equal(-2, Status(gateway.DraftTender(Item(new TenderDetails { OPERATION_ID = 1, TITLE = " " })).ProcessDetails));
            Assert.Equal(-2, Status(gateway.UpdateTender(Item(new TenderDetails { TENDER_ID = id, CLOSING_DATE = "tomorrow" })).ProcessDetails));
            Assert.Equal(-2, Status(gateway.UpdateTender(Item(new TenderDetails { TENDER_ID = id }, [99])).ProcessDetails));
            Assert.Equal("Tender 42 does not exist.", Message(gateway.UpdateTender(Item(new TenderDetails { TENDER_ID = 42, TITLE = "x" })).ProcessDetails));
        }

        [Fact]
        public void ATenderGoesThroughItsLifeCycleStepByStep()
        {
            // Vendors 1 and 2 are registered; only vendor 1 goes on the draft.
            Vendor(1);
            Vendor(2);
            long id = gateway.DraftTender(Item(new TenderDetails { OPERATION_ID = 1, TITLE = "Piling" }, [1])).ObjectInfo.Single().ObjectId;
            // Submitting needs a closing date, which the next line sets.
            Assert.Contains("needs its closing date", Message(gateway.SubmitTender(Id(id)).ProcessDetails));
            gateway.UpdateTender(Item(new TenderDetails { TENDER_ID = id, CLOSING_DATE = Time(48) }));
            Assert.Equal("Tender 1 is DRAFT; this step takes one that is SUBMITTED.", Message(gateway.PublishTender(Id(id)).ProcessDetails));
            Assert.Equal(1, Status(gateway.SubmitTender(Id(id)).ProcessDetails));
            // A second submit is refused because the tender is no longer DRAFT.
            Assert.Equal(-1, Status(gateway.SubmitTender(Id(id)).ProcessDetails));

            int before = SentMails().Length;
            // Inviting vendor 2 while the tender is SUBMITTED mails it at once.
            Assert.Equal(1, Status(gateway.InviteTender(Item(new TenderDetails { TENDER_ID = id, OPERATION_ID = 1 }, [2])).ProcessDetails));
            Assert.Contains("To: v2@example.com", SentMails().Last());
            Assert.Equal(1, Status(gateway.PublishTender(Id(id)).ProcessDetails));
            // Two mails in all: the last one after inviting went to v2, and the last one after
            // publishing went to v1. So each step sent exactly one, and publishing did not mail v2
            // again.
            Assert.Equal(before + 2, SentMails().Length);
            Assert.Contains("To: v1@example.com", SentMails().Last());

            Assert.Equal(1, Status(gateway.ReviseTender(Item(new TenderDetails { TENDER_ID = id, OPERATION_ID = 1, TITLE = "Piling, lot 1" })).ProcessDetails));
            DataResponse revisions = gateway.GetTenderRevisions(Request(admin, "TENDER_ID", id));
            // Revisions come oldest first: the original title, then the revised one.
            Assert.Equal(["Piling", "Piling, lot 1"], Column(revisions, "TENDER_REVISION", "TITLE"));
            // A revision that brings no new field is refused.
            Assert.Equal(-1, Status(gateway.ReviseTender(Item(new TenderDetails { TENDER_ID = id, OPERATION_ID = 1 })).ProcessDetails));
            Assert.Equal(1, Status(gateway.RePublishTender(Id(id)).ProcessDetails));
            // Republishing sends two more mails, matching the two vendors, and the last names
            // revision 1.
            Assert.Equal(before + 4, SentMails().Length);
            Assert.Contains("Revised: Tender 1 (revision 1)", SentMails().Last());

            // A published tender cannot be removed, only made obsolete, and an obsolete one cannot
            // be republished.
            Assert.Equal(-1, Status(gateway.RemoveTender(Id(id)).ProcessDetails));
            Assert.Equal(1, Status(gateway.ObsoleteTender(Id(id)).ProcessDetails));
            Assert.Equal(-1, Status(gateway.RePublishTender(Id(id)).ProcessDetails));
            long draft = gateway.DraftTender(Item(new TenderDetails { OPERATION_ID = 1, TITLE = "Fence" })).ObjectInfo.Single().ObjectId;
            Assert.Equal(1, Status(gateway.RemoveTender(Id(draft)).ProcessDetails));
            // The removed draft leaves the list so that only the obsolete tender remains, and the
            // removed draft can no longer be submitted.
            Assert.Equal(["OBSOLETE"], Column(gateway.GetTenderList(Request(admin)), "TENDER", "STATUS"));
            Assert.Equal(-1, Status(gateway.SubmitTender(Id(draft)).ProcessDetails));
        }

        [Fact]
        public void ReverseBidsShareTheLifeCycleUnderTheirCategory()
        {
            Vendor(1);
            // A plain tender, to show that the tender list and the reverse-bid list keep apart.
            long tender = gateway.DraftTender(Item(new TenderDetails { OPERATION_ID = 1, TITLE = "Piling" })).ObjectInfo.Single().ObjectId;
            long id = gateway.CreateReverseBid(Item(new TenderDetails { OPERATION_ID = 1, TITLE = "Cement", START_PRICE = 1000 }, [1])).ObjectInfo.Single().ObjectId;
            // CATEGORY 1 is refused for a reverse bid; the reverse bids here are category 2, which
            // the batch test's SQL filter also assumes.
            Assert.Equal(-2, Status(gateway.CreateReverseBid(Item(new TenderDetails { OPERATION_ID = 1, CATEGORY = 1, TITLE = "x" })).ProcessDetails));
            // A reverse bid needs START_TIME before submit, as a tender needs its closing date.
            Assert.Contains("needs its START_TIME", Message(gateway.SubmitReverseBid(Id(id)).ProcessDetails));
            Assert.Equal(1, Status(gateway.UpdateReverseBid(Item(new TenderDetails { TENDER_ID = id, START_TIME = Time(1), END_TIME = Time(2) })).ProcessDetails));
            Assert.Equal(1, Status(gateway.SubmitReverseBid(Id(id)).ProcessDetails));
            Assert.Equal(1, Status(gateway.PublishReverseBid(Id(id)).ProcessDetails));
            Assert.Equal([id], Column(gateway.GetReverseBidList(Request(admin)), "TENDER", "TENDER_ID"));
            Assert.Equal([tender], Column(gateway.GetTenderList(Request(admin)), "TENDER", "TENDER_ID"));
            // Publishing does not start the session; it stays NOT_STARTED until
            // UpdateSessionStatus.
            Assert.Equal("NOT_STARTED", Field(gateway.GetReverseBidDetails(Request(admin, "TENDER_ID", id)), "TENDER", "SESSION_STATUS"));

            // Reverse-bid steps refuse a plain tender's id.
            Assert.Equal("Tender 1 is not a reverse bid.", Message(gateway.CloseReverseBid(Id(tender)).ProcessDetails));
            // Closing sets STATUS to CLOSED and SESSION_STATUS to ENDED, and a closed reverse bid
            // cannot then be made obsolete.
            Assert.Equal(1, Status(gateway.CloseReverseBid(Id(id)).ProcessDetails));
            DataResponse closed = gateway.GetReverseBidDetails(Request(admin, "TENDER_ID", id));
            Assert.Equal("CLOSED", Field(closed, "TENDER", "STATUS"));
            Assert.Equal("ENDED", Field(closed, "TENDER", "SESSION_STATUS"));
            Assert.Equal(-1, Status(gateway.ObsoleteReverseBid(Id(id)).ProcessDetails));

            long draft = gateway.DraftReverseBid(Item(new TenderDetails { OPERATION_ID = 1, CATEGORY = 2, TITLE = "Sand" })).ObjectInfo.Single().ObjectId;
            // A draft cannot be made obsolete but can be removed, after which the list is
            // unchanged.
            Assert.Equal(-1, Status(gateway.ObsoleteReverseBid(Id(draft)).ProcessDetails));
            Assert.Equal(1, Status(gateway.RemoveReverseBid(Id(draft)).ProcessDetails));
            Assert.Equal([id], Column(gateway.GetReverseBidList(Request(admin)), "TENDER", "TENDER_ID"));
        }

        [Fact]
        public void ListsShowWhatTheCallerMaySee()
        {
            // ann is staff user 2 and has no role on any tender.
            AddUser("ann");
            string vendor = Vendor(1);
            Vendor(2);
            long invited = Published(48, 1);
            long other = Published(48, 2);
            // A vendor sees only the tenders it was invited to.
            Assert.Equal([invited], Column(gateway.GetTenderList(Request(vendor)), "TENDER", "TENDER_ID"));
            // Without a TENDER_ID, one row per tender comes back, and both mark admin as an
            // administrator.
            Assert.Equal([1L, 1L], Column(gateway.IsTenderAdministrativeUser(Request(admin)), "TENDER_ADMINISTRATIVE_USER", "IS_ADMINISTRATIVE_USER"));
            Assert.Equal(0L, Field(gateway.IsTenderAdministrativeUser(Request(SignIn("ann"), "TENDER_ID", other)), "TENDER_ADMINISTRATIVE_USER", "IS_ADMINISTRATIVE_USER"));
            long reverse = LiveReverseBid(1, 2);
            // Vendors see the live reverse bids they are on.
            Assert.Equal([reverse], Column(gateway.GetVendorReverseBidList(Request(vendor)), "VENDOR_REVERSE_BID", "TENDER_ID"));
        }

        [Fact]
        public void MailTextIsMadeFromTheStoredRecord()
        {
            Vendor(1);
            long id = Published(48, 1);
            DataResponse mail = gateway.GetTenderMailMessage(Request(admin, "TENDER_ID", id));
            // The subject joins the tender number, the revision and the title.
            Assert.Equal("Tender 1 (revision 0): Piling", Field(mail, "MAIL_MESSAGE", "SUBJECT"));
            // The body quotes CLOSING_DATE as stored.
            Assert.Contains("Bids close at " + Field(gateway.GetTenderDetails(Request(admin, "TENDER_ID", id)), "TENDER", "CLOSING_DATE"), (string)Field(mail, "MAIL_MESSAGE", "BODY"));
            // The recipients are the invited vendors' addresses.
            Assert.Equal("v1@example.com", Field(mail, "MAIL_MESSAGE", "RECIPIENTS"));
            long reverse = LiveReverseBid(1);
            Assert.Contains("offers start below 1000", (string)Field(gateway.GetReverseBidMailMessage(Request(admin, "TENDER_ID", reverse)), "MAIL_MESSAGE", "BODY"));
            // Tender 99 does not exist.
            Assert.Equal(-1, Status(gateway.GetTenderMailMessage(Request(admin, "TENDER_ID", 99)).ProcessDetails));
        }

        [Fact]
        public void InvitedVendorsAnswerAndBid()
        {
            // Three vendors are registered, and only two of them are invited.
            string v1 = Vendor(1), v2 = Vendor(2), v3 = Vendor(3);
            long id = Published(48, 1, 2);
            Assert.Contains("not open to your company", Message(gateway.AcceptTender(Bid(v3, new BidHeader { TENDER_ID = id })).ProcessDetails));
            // A vendor must accept before bidding; the message names both states.
            Assert.Contains("is INVITED; this step takes one that is ACCEPTED", Message(gateway.CreateBid(Bid(v1, new BidHeader { TENDER_ID = id, AMOUNT = 100 })).ProcessDetails));
            // AcceptTender returns the tender id as ObjectId.
            Assert.Equal(id, gateway.AcceptTender(Bid(v1, new BidHeader { TENDER_ID = id })).ObjectInfo.Single().ObjectId);
            Assert.Equal(1, Status(gateway.RejectTender(Bid(v2, new BidHeader { TENDER_ID = id, REMARKS = "Busy" })).ProcessDetails));
            // A vendor that rejected cannot accept afterwards, and its remarks are kept on its
            // TENDER_VENDOR row.
            Assert.Equal(-1, Status(gateway.AcceptTender(Bid(v2, new BidHeader { TENDER_ID = id })).ProcessDetails));
            Assert.Equal("Busy", Field(gateway.GetTenderVendorDetails(Request(admin, "TENDER_ID", id, "VENDOR_ID", 2)), "TENDER_VENDOR", "REMARKS"));
            // Staff sessions cannot bid.
            Assert.Contains("Only a certified vendor", Message(gateway.CreateBid(Bid(admin, new BidHeader { TENDER_ID = id, AMOUNT = 100 })).ProcessDetails));

            // Amount 0 is invalid input (-2).
            Assert.Equal(-2, Status(gateway.CreateBid(Bid(v1, new BidHeader { TENDER_ID = id, AMOUNT = 0 })).ProcessDetails));
            long bid = gateway.CreateBid(Bid(v1, new BidHeader { TENDER_ID = id, AMOUNT = 100, DELIVERY_DAYS = 30 })).ObjectInfo.Single().ObjectId;
            // One bid per vendor per tender: a second CreateBid is refused.
            Assert.Contains("has bid", Message(gateway.CreateBid(Bid(v1, new BidHeader { TENDER_ID = id, AMOUNT = 90 })).ProcessDetails));
            Assert.Equal(1, Status(gateway.UpdateBid(Bid(v1, new BidHeader { BID_ID = bid, AMOUNT = 95 })).ProcessDetails));
            // UpdateBid changes a draft bid. ReviseBid takes only a submitted bid, and after the
            // bid is submitted UpdateBid is refused.
            Assert.Equal(-1, Status(gateway.ReviseBid(Bid(v1, new BidHeader { BID_ID = bid })).ProcessDetails));
            Assert.Equal(bid, gateway.SubmitBid(Bid(v1, new BidHeader { BID_ID = bid })).ObjectInfo.Single().ObjectId);
            Assert.Equal(-1, Status(gateway.UpdateBid(Bid(v1, new BidHeader { BID_ID = bid, AMOUNT = 1 })).ProcessDetails));
            // The revision has to be submitted again.
            Assert.Equal(1, Status(gateway.ReviseBid(Bid(v1, new BidHeader { BID_ID = bid, AMOUNT = 92 })).ProcessDetails));
            Assert.Equal(1, Status(gateway.SubmitBid(Bid(v1, new BidHeader { BID_ID = bid })).ProcessDetails));
            DataResponse details = gateway.GetBidDetails(Request(v1, "BID_ID", bid));
            // DELIVERY_DAYS 30 survives the revision, which changed only the amount.
            Assert.Equal(92.0, Field(details, "BID", "AMOUNT"));
            Assert.Equal(30L, Field(details, "BID", "DELIVERY_DAYS"));
            // The revision history lists amounts oldest first: 95, then 92.
            Assert.Equal([95.0, 92.0], Column(gateway.GetBidRevisionDetails(Request(v1, "BID_ID", bid)), "BID_REVISION", "AMOUNT"));
            // Another vendor cannot read the bid.
            Assert.Equal(-1, Status(gateway.GetBidDetails(Request(v2, "BID_ID", bid)).ProcessDetails));

            // Moving every tender's closing date a minute into the past ends bidding.
            Sql("UPDATE TENDER SET CLOSING_DATE = datetime('now', '-1 minute')");
            Assert.Contains("is over", Message(gateway.ReviseBid(Bid(v1, new BidHeader { BID_ID = bid })).ProcessDetails));
        }

        [Fact]
        public void BidsAndVendorsOfATenderAreComparedSideBySide()
        {
            string v1 = Vendor(1), v2 = Vendor(2);
            Vendor(3);
            long id = Published(48, 1, 2, 3);
            // v1 bids 120 and v2 bids 100, while vendor 3 does not bid.
            foreach ((string token, double amount) in new[] { (v1, 120.0), (v2, 100.0) })
            {
                gateway.AcceptTender(Bid(token, new BidHeader { TENDER_ID = id }));
                long bid = gateway.CreateBid(Bid(token, new BidHeader { TENDER_ID = id, AMOUNT = amount })).ObjectInfo.Single().ObjectId;
                gateway.SubmitBid(Bid(token, new BidHeader { BID_ID = bid }));
            }
            DataResponse comparison = gateway.GetTenderComparisonDetails(Request(admin, "TENDER_ID", id));
            // Rows come lowest first, and ABOVE_LOWEST is the amount minus the lowest: 120 - 100 =
            // 20.
            Assert.Equal(["Vendor 2", "Vendor 1"], Column(comparison, "TENDER_COMPARISON", "VENDOR_NAME"));
            Assert.Equal([0.0, 20.0], Column(comparison, "TENDER_COMPARISON", "ABOVE_LOWEST"));
            // A vendor sees only its own row, with its rank among the bids.
            Assert.Equal([2L], Column(gateway.GetTenderComparisonDetails(Request(v1, "TENDER_ID", id)), "TENDER_COMPARISON", "BID_RANK"));
            DataResponse summary = gateway.GetTenderBidSummary(Request(admin, "TENDER_ID", id));
            // VENDORS counts all three invited vendors, and BIDDERS counts the two that submitted.
            Assert.Equal(3L, Field(summary, "TENDER_BID_SUMMARY", "VENDORS"));
            Assert.Equal(2L, Field(summary, "TENDER_BID_SUMMARY", "BIDDERS"));
            Assert.Equal(100.0, Field(summary, "TENDER_BID_SUMMARY", "LOWEST_AMOUNT"));
            Assert.Equal(2, gateway.GetTenderBidDetails(Request(admin, "TENDER_ID", id)).DataList["BID"].Count);
            // Per-vendor bid counts follow vendor order 1, 2, 3.
            Assert.Equal([1L, 1L, 0L], Column(gateway.GetTenderVendors(Request(admin, "TENDER_ID", id)), "TENDER_VENDOR", "BIDS_SUBMITTED"));
            Assert.Equal([1L, 1L, 0L], Column(gateway.GetTenderVendorList(Request(admin)), "VENDORS", "TENDERS_BID"));
            // Naming only the tender is refused; vendor details need the VENDOR_ID too, as in the
            // earlier test.
            Assert.Equal(-1, Status(gateway.GetTenderVendorDetails(Request(admin, "TENDER_ID", id)).ProcessDetails));
        }

        [Fact]
        public void StaffRecommendTheAwardOnceBiddingIsOver()
        {
            string v1 = Vendor(1);
            long id = Published(48, 1);
            gateway.AcceptTender(Bid(v1, new BidHeader { TENDER_ID = id }));
            long bid = gateway.CreateBid(Bid(v1, new BidHeader { TENDER_ID = id, AMOUNT = 100 })).ObjectInfo.Single().ObjectId;
            gateway.SubmitBid(Bid(v1, new BidHeader { BID_ID = bid }));
            // Local function that builds a one-item recommendation for this tender: operation 1 is
            // used with a bid, operation 3 without one.
            TenderRecommendationRequest Recommend(int operation, long? bidId) => new TenderRecommendationRequest { Token = admin,
                tenderRecommendations = [new TenderRecommendation { PROCESS_ID = 1, OPERATION_ID = operation, TENDER_ID = id, BID_ID = bidId, REMARKS = "Lowest" }] };
            // No recommendation is accepted while the tender is still open.
            Assert.Contains("still open", Message(gateway.ManageRecommendation(Recommend(1, bid)).ProcessDetails));
            Sql("UPDATE TENDER SET CLOSING_DATE = datetime('now', '-1 minute')");
            // bid + 1 is not a submitted bid of this tender.
            Assert.Contains("no submitted bid", Message(gateway.ManageRecommendation(Recommend(1, bid + 1)).ProcessDetails));
            Assert.Equal(1, Status(gateway.ManageRecommendation(Recommend(1, bid)).ProcessDetails));
            DataResponse recommendation = gateway.GetRecommendationDetails(Request(admin, "TENDER_ID", id));
            Assert.Equal("Vendor 1", Field(recommendation, "TENDER_RECOMMENDATION", "VENDOR_NAME"));
            Assert.Equal("Lowest", Field(recommendation, "TENDER_RECOMMENDATION", "REMARKS"));
            // Operation 3 succeeds once; after that the recommendation can no longer be read and a
            // repeat is refused.
            Assert.Equal(1, Status(gateway.ManageRecommendation(Recommend(3, null)).ProcessDetails));
            Assert.Equal(-1, Status(gateway.ManageRecommendation(Recommend(3, null)).ProcessDetails));
            Assert.Equal(-1, Status(gateway.GetRecommendationDetails(Request(admin, "TENDER_ID", id)).ProcessDetails));

            // An order and a purchase order for tender 1 and vendor 1, so that GetPOList can join
            // in their names.
            Sql("INSERT INTO ORDERS (ORDER_ID, PROJECT_ID, ORDER_NAME) VALUES (5, 1, 'Piling package')");
            Sql("INSERT INTO PURCHASE_ORDERS (PO_NUMBER, TENDER_ID, VENDOR_ID, ORDER_ID, AMOUNT) VALUES ('PO-1', 1, 1, 5, 100)");
            DataResponse orders = gateway.GetPOList(Request(admin, "TENDER_ID", id));
            Assert.Equal("Vendor 1", Field(orders, "PURCHASE_ORDERS", "VENDOR_NAME"));
            Assert.Equal("Piling package", Field(orders, "PURCHASE_ORDERS", "ORDER_NAME"));
        }

        [Fact]
        public void VendorsInTheLiveBidRoomMakeEverLowerOffers()
        {
            string v1 = Vendor(1), v2 = Vendor(2);
            long id = gateway.CreateReverseBid(Item(new TenderDetails { OPERATION_ID = 1, TITLE = "Cement", START_TIME = Time(0), END_TIME = Time(1), START_PRICE = 1000,
                MIN_DECREMENT = 50 }, [1, 2])).ObjectInfo.Single().ObjectId;
            gateway.SubmitReverseBid(Id(id));
            gateway.PublishReverseBid(Id(id));
            DataRequest room = Request(v1, "TENDER_ID", id);
            // Vendors can enter the room before the session is LIVE.
            Assert.Equal(1L, Field(gateway.EnterBidRoom(room), "BID_ROOM", "IN_ROOM"));
            Assert.Contains("NOT_STARTED, not LIVE", Message(gateway.SubmitVendorReverseBid(Bid(v1, new BidHeader { TENDER_ID = id, AMOUNT = 900 })).ProcessDetails));
            ProcessResponse live = gateway.UpdateSessionStatus(Item(new TenderDetails { TENDER_ID = id, SESSION_STATUS = "LIVE" }));
            Assert.Equal("2", live.ObjectInfo.Single().Info);
            // Switching to the state already held is refused.
            Assert.Equal(-1, Status(gateway.UpdateSessionStatus(Item(new TenderDetails { TENDER_ID = id, SESSION_STATUS = "LIVE" })).ProcessDetails));

            // An offer equal to the start price is refused; offers must go below it.
            Assert.Equal(-1, Status(gateway.SubmitVendorReverseBid(Bid(v1, new BidHeader { TENDER_ID = id, AMOUNT = 1000 })).ProcessDetails));
            long first = gateway.SubmitVendorReverseBid(Bid(v1, new BidHeader { TENDER_ID = id, AMOUNT = 900 })).ObjectInfo.Single().ObjectId;
            // v2 has not entered the room yet.
            Assert.Contains("Enter the bid room", Message(gateway.SubmitVendorReverseBid(Bid(v2, new BidHeader { TENDER_ID = id, AMOUNT = 800 })).ProcessDetails));
            gateway.EnterBidRoom(Request(v2, "TENDER_ID", id));
            // Each offer must be at least MIN_DECREMENT below the lowest: 900 - 50 = 850, so 860
            // is refused and 850 accepted.
            Assert.Contains("below 900 by at least 50", Message(gateway.SubmitVendorReverseBid(Bid(v2, new BidHeader { TENDER_ID = id, AMOUNT = 860 })).ProcessDetails));
            gateway.SubmitVendorReverseBid(Bid(v2, new BidHeader { TENDER_ID = id, AMOUNT = 850 }));
            // Live offers stand as made and cannot be revised.
            Assert.Contains("stand", Message(gateway.ReviseBid(Bid(v1, new BidHeader { BID_ID = first, AMOUNT = 800 })).ProcessDetails));

            DataResponse view = gateway.GetVendorBidRoomDetails(room);
            // A vendor sees the room's lowest offer and its own lowest.
            Assert.Equal(850.0, Field(view, "BID_ROOM", "LOWEST_OFFER"));
            Assert.Equal(900.0, Field(view, "BID_ROOM", "OWN_LOWEST_OFFER"));
            DataResponse session = gateway.GetLiveBidSessionDetails(Request(admin, "TENDER_ID", id));
            Assert.Equal("Vendor 2", Field(session, "LIVE_BID_SESSION", "LOWEST_VENDOR"));
            Assert.Equal(2L, Field(session, "LIVE_BID_SESSION", "VENDORS_IN_ROOM"));
            // Staff see every offer in order, while the vendor's log shows only its own.
            Assert.Equal([900.0, 850.0], Column(gateway.GetReverseBidLog(Request(admin, "TENDER_ID", id)), "REVERSE_BID_LOG", "AMOUNT"));
            Assert.Equal([900.0], Column(gateway.GetReverseBidLog(room), "REVERSE_BID_LOG", "AMOUNT"));

            gateway.UpdateSessionStatus(Item(new TenderDetails { TENDER_ID = id, SESSION_STATUS = "PAUSED" }));
            // A PAUSED session refuses offers.
            Assert.Contains("PAUSED, not LIVE", Message(gateway.SubmitVendorReverseBid(Bid(v2, new BidHeader { TENDER_ID = id, AMOUNT = 700 })).ProcessDetails));
            Assert.Equal(0L, Field(gateway.ExitBidRoom(room), "BID_ROOM", "IN_ROOM"));
            // Leaving the room a second time is refused.
            Assert.Contains("not in the bid room", Message(gateway.ExitBidRoom(room).ProcessDetails));
        }

        [Fact]
        public void BatchJobsRemindNotifyAndClose()
        {
            string v1 = Vendor(1);
            Vendor(2);
            // Tender 1 closes in a day with vendors 1 and 2; tender 2 closes in three days with
            // vendor 1.
            long soon = Published(24, 1, 2);
            Published(72, 1);
            gateway.AcceptTender(Bid(v1, new BidHeader { TENDER_ID = soon }));
            // Vendor 1 submits on tender 1, which leaves vendor 2 as its only vendor without a
            // bid.
            gateway.SubmitBid(Bid(v1, new BidHeader { BID_ID = gateway.CreateBid(Bid(v1, new BidHeader { TENDER_ID = soon, AMOUNT = 10 })).ObjectInfo.Single().ObjectId }));
            int before = SentMails().Length;
            Assert.Equal(1, Status(gateway.ProcessTenderReminderNotification(new DataRequest { Token = admin }).ProcessDetails));
            gateway.ProcessTenderReminderNotification(new DataRequest { Token = admin });
            // Two runs send one mail in all, to v2 about tender 1. Reminders are not repeated, and
            // neither vendor 1, which has bid, nor tender 2 gets one.
            Assert.Equal(before + 1, SentMails().Length);
            Assert.Contains("Reminder: Tender 1", SentMails().Last());
            Assert.Contains("To: v2@example.com", SentMails().Last());

            // The reverse bid is tender 3, after the two published tenders.
            long reverse = LiveReverseBid(1, 2);
            before = SentMails().Length;
            Assert.Equal(1, Status(gateway.ProcessVendorNotification(Id(reverse)).ProcessDetails));
            // Two notices, matching its two vendors.
            Assert.Equal(before + 2, SentMails().Length);
            Assert.Contains("Notice: Reverse bid 3", SentMails().Last());

            gateway.EnterBidRoom(Request(v1, "TENDER_ID", reverse));
            // Auto-close succeeds but leaves PUBLISHED a reverse bid whose END_TIME is still
            // ahead.
            Assert.Equal(1, Status(gateway.ProcessReverseBidAutoClose(new DataRequest { Token = admin }).ProcessDetails));
            Assert.Equal("PUBLISHED", Field(gateway.GetReverseBidDetails(Request(admin, "TENDER_ID", reverse)), "TENDER", "STATUS"));
            // Pushing END_TIME into the past lets the next run close the reverse bid and empty its
            // room.
            Sql("UPDATE TENDER SET END_TIME = datetime('now', '-1 minute') WHERE CATEGORY = 2");
            gateway.ProcessReverseBidAutoClose(new DataRequest { Token = admin });
            DataResponse closed = gateway.GetLiveBidSessionDetails(Request(admin, "TENDER_ID", reverse));
            Assert.Equal("CLOSED", Field(closed, "LIVE_BID_SESSION", "STATUS"));
            Assert.Equal(0L, Field(closed, "LIVE_BID_SESSION", "VENDORS_IN_ROOM"));
            // A closed reverse bid takes no vendor notification.
            Assert.Equal(-1, Status(gateway.ProcessVendorNotification(Id(reverse)).ProcessDetails));
        }

        [Fact]
        public void EvaluatorsGetACodeEachAndCheckIt()
        {
            AddUser("eva", "eva@example.com");
            // eva is user 2 and is the evaluator of the first tender only.
            long id = gateway.DraftTender(Item(new TenderDetails { OPERATION_ID = 1, TITLE = "Piling" }, users: [new TenderUser { USER_ID = 2, ROLE = "Evaluator" }])).ObjectInfo.Single().ObjectId;
            long none = gateway.DraftTender(Item(new TenderDetails { OPERATION_ID = 1, TITLE = "Fence" })).ObjectInfo.Single().ObjectId;
            // A tender with no evaluator issues no codes.
            Assert.Contains("no evaluator", Message(gateway.GenerateBidEvaluatorsOTP(new WrenchOTP { Token = admin, TENDER_ID = none }).ProcessDetails));
            Assert.Equal(1, Status(gateway.GenerateBidEvaluatorsOTP(new WrenchOTP { Token = admin, TENDER_ID = id }).ProcessDetails));
            Assert.Contains("To: eva@example.com", SentMails().Last());
            string code = LastCode(), eva = SignIn("eva");

            // Only the evaluator may check the code, so admin is refused.
            Assert.Contains("no evaluator", Message(gateway.ValidateBidEvaluatorsOTP(new OTPVerification { Token = admin, TENDER_ID = id, OTP = code }).ProcessDetails));
            // A wrong code is refused.
            Assert.Equal(-1, Status(gateway.ValidateBidEvaluatorsOTP(new OTPVerification { Token = eva, TENDER_ID = id, OTP = "000000x" }).ProcessDetails));
            Assert.Equal(1, Status(gateway.ValidateBidEvaluatorsOTP(new OTPVerification { Token = eva, TENDER_ID = id, OTP = code }).ProcessDetails));
            Assert.Equal("eva", Field(gateway.GetTenderDetails(Request(admin, "TENDER_ID", id)), "TENDER", "VERIFIED_EVALUATORS"));
            // A code works only once.
            Assert.Equal(-1, Status(gateway.ValidateBidEvaluatorsOTP(new OTPVerification { Token = eva, TENDER_ID = id, OTP = code }).ProcessDetails));

            gateway.GenerateBidEvaluatorsOTP(new WrenchOTP { Token = admin, TENDER_ID = id });
            // The newly issued code is made to expire, and LastCode then reads that newer code.
            Sql("UPDATE OTP SET EXPIRES_ON = datetime('now', '-1 minute')");
            Assert.Contains("expired", Message(gateway.ValidateBidEvaluatorsOTP(new OTPVerification { Token = eva, TENDER_ID = id, OTP = LastCode() }).ProcessDetails));
        }
    }
}
