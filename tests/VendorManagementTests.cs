/*
 * Covers the vendor flows of the VendorManagement gateway. A vendor proves its mail address with a
 * mailed six-digit code, sets a password, and then creates, edits and views its registration with
 * those credentials instead of a token. Signed-in staff list, certify or reject registrations,
 * keep a mail pool notified of new ones, and write prequalification questionnaires that move from
 * draft to published. Vendors answer published questionnaires with a second password, and staff
 * approve or reject the answers. Each test checks both the status (1 or -1) and the refusal
 * messages at each step of these state changes.
 */
using System.Text.RegularExpressions;
using Wrench_DataContract.Utilities;
using Wrench_DataContract.VendorManagement;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class VendorManagementTests : DatabaseTest
    {
        /// <summary>
        /// Every vendor credential in these tests uses this single address.
        /// </summary>
        private const string Mail = "vendor@example.com";
        private readonly VendorManagement gateway = new VendorManagement();

        /// <summary>
        /// Reads the code from the most recent mail, so it always gets the code sent last.
        /// </summary>
        private string LastCode() => Regex.Match(SentMails().Last(), @"code is (\d{6})").Groups[1].Value;

        /// <summary>Gets a code for the address and sets the password of credentials 83 (registration) or 85 with it.</summary>
        private void SetPassword(int type, string password = "Secret1")
        {
            WrenchOTP request = new WrenchOTP { UserName = Mail };
            // Type 83 uses the registration calls, and any other value uses the prequalification
            // calls.
            Assert.Equal(1, Status((type == 83 ? gateway.GenerateVendorRegistrationOTP(request) : gateway.GenerateVendorPrequalificationOTP(request)).ProcessDetails));
            OTPAuthentication code = new OTPAuthentication { AUTHENTICATION_ID = Mail, OTP = LastCode(), PASSWORD = password };
            Assert.Equal(1, Status((type == 83 ? gateway.CreateVendorRegistrationPassword(code) : gateway.CreateVendorPrequalificationPassword(code)).ProcessDetails));
        }

        /// <summary>
        /// The default password matches the one SetPassword stores, so a call made without
        /// arguments authenticates.
        /// </summary>
        private static VendorAuthentication Credentials(string password = "Secret1") => new VendorAuthentication { AUTHENTICATION_ID = Mail, PASSWORD = password };

        /// <summary>
        /// A null id asks to create a registration, and a given id asks to edit that registration.
        /// </summary>
        private static VendorRegistrationRequest Registration(string name, int? id = null, string password = "Secret1") => new VendorRegistrationRequest
        {
            VendorRegistrations = [new VendorRegistration { PROCESS_ID = 1, vendorAuthentication = Credentials(password), vendorRegistrationHeader = new VendorRegistrationHeader { VENDOR_REGISTRATION_ID = id, VENDOR_NAME = name } }]
        };

        /// <summary>
        /// Sets the registration password and creates the Acme registration, returning its new id.
        /// </summary>
        private int Register()
        {
            SetPassword(83);
            return gateway.CreateVendorRegistration(Registration("Acme")).ObjectInfo.Single().ObjectId;
        }

        private static DataRequest By(string token, string property, object value) =>
            new DataRequest { Token = token, objectProperties = [new ObjectProperty { PROPERTY = property, PROPERTY_VALUE = value }] };

        private static VendorRegistrationDecision Decision(int id) => new VendorRegistrationDecision { PROCESS_ID = 1, VENDOR_REGISTRATION_ID = id };

        /// <summary>
        /// Each question string becomes one detail row. Calling it with no questions gives an empty
        /// list, which the publish and remove calls use.
        /// </summary>
        private static VendorPrequalificationInfoRequest Prequalification(string token, int? id, params string[] questions) => new VendorPrequalificationInfoRequest
        {
            Token = token,
            vendorPrequalificationInfos = [new VendorPrequalificationInfo { PROCESS_ID = 1, vendorPrequalificationHeader = new VendorPrequalificationHeader { PREQUALIFICATION_ID = id, TITLE = "Piling" },
                vendorPrequalificationDetails = questions.Select(x => new VendorPrequalificationDetail { QUESTION = x }).ToList() }]
        };

        /// <summary>
        /// Answers carry the vendor's mail credentials instead of a token. The detail id is
        /// narrowed to int because the contract field is int.
        /// </summary>
        private VendorPrequalificationRequest Answer(long detailId, string answer) => new VendorPrequalificationRequest
        {
            guestAuthentication = Credentials(),
            vendorPrequalifications = [new VendorPrequalification { PROCESS_ID = 1, vendorPrequalificationDetail = new VendorPrequalificationDetail { PREQUALIFICATION_DTL_ID = (int)detailId, ANSWER = answer } }]
        };

        [Fact]
        public void VendorRegistersWithACodeAndAPassword()
        {
            gateway.GenerateVendorRegistrationOTP(new WrenchOTP { UserName = Mail });
            string code = LastCode();
            // A code that is not six digits cannot match the mailed one.
            Assert.Equal(-1, Status(gateway.CreateVendorRegistrationPassword(new OTPAuthentication { AUTHENTICATION_ID = Mail, OTP = "000000x", PASSWORD = "Secret1" }).ProcessDetails));
            Assert.Equal(1, Status(gateway.CreateVendorRegistrationPassword(new OTPAuthentication { AUTHENTICATION_ID = Mail, OTP = code, PASSWORD = "Secret1" }).ProcessDetails));
            // A code works only once, so the password stays Secret1.
            Assert.Equal(-1, Status(gateway.CreateVendorRegistrationPassword(new OTPAuthentication { AUTHENTICATION_ID = Mail, OTP = code, PASSWORD = "Other1" }).ProcessDetails));

            // Creation is refused because Other1 was never stored.
            Assert.Equal(-1, Status(gateway.CreateVendorRegistration(Registration("Acme", password: "Other1")).ProcessDetails));
            ProcessResponse created = gateway.CreateVendorRegistration(Registration("Acme"));
            Assert.Equal(1, Status(created.ProcessDetails));
            // On the empty test database the first registration gets id 1.
            Assert.Equal(1, created.ObjectInfo.Single().ObjectId);
            // One address may hold only one open registration.
            Assert.Contains("registration already", gateway.CreateVendorRegistration(Registration("Acme")).ProcessDetails.Single().Messages.Single());

            DataResponse status = gateway.GetAuthenticationStatus(new DataAuthenticationRequest { AUTHENTICATION_ID = Mail });
            Assert.Equal(1L, Field(status, "AUTHENTICATION_STATUS", "REGISTRATION_PASSWORD_SET"));
            Assert.Equal(0L, Field(status, "AUTHENTICATION_STATUS", "PREQUALIFICATION_PASSWORD_SET"));
            Assert.Equal("SUBMITTED", Field(status, "AUTHENTICATION_STATUS", "REGISTRATION_STATUS"));
            // A request with no AUTHENTICATION_ID fails.
            Assert.Equal(-1, Status(gateway.GetAuthenticationStatus(new DataAuthenticationRequest()).ProcessDetails));
        }

        [Fact]
        public void VendorEditsAndViewsItsOwnRegistrationWithItsCredentials()
        {
            int id = Register();
            // With a wrong password, no token is returned and the edit is refused.
            ProcessResponse refused = gateway.ManageVendorRegistration(Registration("Acme Ltd", id, "wrong"));
            Assert.True(string.IsNullOrEmpty(refused.Token));
            Assert.Equal(-1, Status(refused.ProcessDetails));
            // The next id is not this vendor's registration, so the edit is refused even with
            // valid credentials.
            Assert.Equal(-1, Status(gateway.ManageVendorRegistration(Registration("Acme Ltd", id + 1)).ProcessDetails));

            Assert.Equal(1, Status(gateway.ManageVendorRegistration(Registration("Acme Ltd", id)).ProcessDetails));
            DataResponse own = gateway.GetRegistrationDetailsVendor(new DataAuthenticationRequest { AUTHENTICATION_ID = Mail, PASSWORD = "Secret1" });
            Assert.Equal("Acme Ltd", Field(own, "VENDOR_REGISTRATION", "VENDOR_NAME"));
            // A wrong password gets no data at all.
            Assert.Null(gateway.GetRegistrationDetailsVendor(new DataAuthenticationRequest { AUTHENTICATION_ID = Mail, PASSWORD = "x" }).DataList);

            // This certification is not checked here; it only sets up the refusal that follows.
            gateway.CertifyVendorRegistration(new CertifyVendorRegistrationRequest { Token = SignIn(), certifyVendorRegistrations = [Decision(id)] });
            // A certified registration can no longer be edited.
            Assert.Contains("certified already", gateway.ManageVendorRegistration(Registration("Acme Ltd", id)).ProcessDetails.Single().Messages.Single());
        }

        [Fact]
        public void StaffCertifyOrRejectRegistrationsAndCertifiedOnesBecomeVendors()
        {
            int id = Register();
            string token = SignIn();
            Assert.Equal("Acme", Field(gateway.GetVendorRegistrationList(new DataRequest { Token = token }), "VENDOR_REGISTRATION", "VENDOR_NAME"));
            Assert.Equal(Mail, Field(gateway.GetVendorRegistrationDetails(By(token, "VENDOR_REGISTRATION_ID", (long)id)), "VENDOR_REGISTRATION", "AUTHENTICATION_ID"));
            Assert.Equal(-1, Status(gateway.GetVendorRegistrationDetails(By(token, "VENDOR_REGISTRATION_ID", 99L)).ProcessDetails));

            // Rejecting frees the address, so the vendor can submit a new registration with the
            // next call.
            Assert.Equal(1, Status(gateway.RejectVendorRegistration(new RejectVendorRegistrationRequest { Token = token, rejectVendorRegistrations = [Decision(id)] }).ProcessDetails));
            int again = gateway.CreateVendorRegistration(Registration("Acme")).ObjectInfo.Single().ObjectId;
            Assert.Equal(1, Status(gateway.CertifyVendorRegistration(new CertifyVendorRegistrationRequest { Token = token, certifyVendorRegistrations = [Decision(again)] }).ProcessDetails));
            // Certifying adds a vendor row that points back at the registration.
            Assert.Equal((long)again, Field(gateway.GetVendorList(new DataRequest { Token = token }), "VENDORS", "VENDOR_REGISTRATION_ID"));
            // A certified registration cannot be rejected afterwards.
            Assert.Contains("certified already", gateway.RejectVendorRegistration(new RejectVendorRegistrationRequest { Token = token, rejectVendorRegistrations = [Decision(again)] }).ProcessDetails.Single().Messages.Single());
            // Only the first, rejected registration counts under REJECTED.
            Assert.Equal(1L, Field(gateway.GetVendorRegisterIndexInfo(By(token, "STATUS", "REJECTED")), "VENDOR_REGISTER_INDEX", "REGISTRATION_COUNT"));
        }

        [Fact]
        public void UsersInTheNotificationPoolAreMailedOfNewRegistrations()
        {
            string token = SignIn();
            // Operation 1 adds a user to the pool and operation 3 removes them.
            VendorRegistrationNotificationPoolRequest Pool(int operation, int user) => new VendorRegistrationNotificationPoolRequest
            { Token = token, vendorRegistrationNotificationPools = [new VendorRegistrationNotificationPool { PROCESS_ID = 1, OPERATION_ID = operation, USER_ID = user }] };
            Assert.Equal(1, Status(gateway.ManageVendorRegistrationNotificationPool(Pool(1, 1)).ProcessDetails));
            // Only user 1 is expected to be valid here; user 7 is refused.
            Assert.Equal(-1, Status(gateway.ManageVendorRegistrationNotificationPool(Pool(1, 7)).ProcessDetails));
            Assert.Equal("admin", Field(gateway.GetVendorRegistrationNotificationPool(new DataRequest { Token = token }), "VENDOR_REGISTRATION_NOTIFICATION_POOL", "USER_NAME"));

            Register();
            // Register creates registration 1, so a mail naming it goes to the pool member.
            Assert.Contains(SentMails(), x => x.Contains("admin@localhost") && x.Contains("submitted registration 1"));
            Assert.Equal(1, Status(gateway.ManageVendorRegistrationNotificationPool(Pool(3, 1)).ProcessDetails));
            // Removing a user who is no longer in the pool fails.
            Assert.Equal(-1, Status(gateway.ManageVendorRegistrationNotificationPool(Pool(3, 1)).ProcessDetails));
        }

        [Fact]
        public void StaffKeepDraftPrequalificationsAndPublishThem()
        {
            string token = SignIn();
            ProcessResponse created = gateway.CreatePrequalificationDetails(Prequalification(token, null, "Rigs owned?"));
            int id = created.ObjectInfo.Single().ObjectId;
            // An empty question is refused.
            Assert.Equal(-1, Status(gateway.CreatePrequalificationDetails(Prequalification(token, null, "")).ProcessDetails));
            // The update sends both questions, and the details then hold two rows.
            Assert.Equal(1, Status(gateway.UpdatePrequalificationDetails(Prequalification(token, id, "Rigs owned?", "Staff count?")).ProcessDetails));
            Assert.Equal(2, gateway.GetPrequalificationDetails(By(token, "PREQUALIFICATION_ID", (long)id)).DataList["VENDOR_PREQUALIFICATION"].Count);

            // The publish request carries no questions and names only the questionnaire.
            VendorPrequalificationInfoRequest publish = Prequalification(token, id);
            Assert.Equal(1, Status(gateway.PublishPrequalificationDetails(publish).ProcessDetails));
            Assert.Equal("PUBLISHED", Field(gateway.GetPrequalificationList(new DataRequest { Token = token }), "VENDOR_PREQUALIFICATION", "STATUS"));
            // Publishing twice is refused with a message that mentions publishing.
            Assert.Contains("published", gateway.PublishPrequalificationDetails(publish).ProcessDetails.Single().Messages.Single());
            // A published questionnaire can be neither changed nor removed.
            Assert.Equal(-1, Status(gateway.UpdatePrequalificationDetails(publish).ProcessDetails));
            Assert.Equal(-1, Status(gateway.RemovePrequalificationDetails(publish).ProcessDetails));

            int draft = gateway.CreatePrequalificationDetails(Prequalification(token, null, "Q")).ObjectInfo.Single().ObjectId;
            Assert.Equal(1, Status(gateway.RemovePrequalificationDetails(Prequalification(token, draft)).ProcessDetails));
            // A removed draft can no longer be read.
            Assert.Equal(-1, Status(gateway.GetPrequalificationDetails(By(token, "PREQUALIFICATION_ID", (long)draft)).ProcessDetails));
        }

        [Fact]
        public void VendorsAnswerPublishedPrequalificationsAndStaffDecideTheAnswers()
        {
            string token = SignIn();
            int id = gateway.CreatePrequalificationDetails(Prequalification(token, null, "Rigs owned?")).ObjectInfo.Single().ObjectId;
            // The questionnaire has one question, so the only detail row is that question.
            long detail = (long)Query("SELECT PREQUALIFICATION_DTL_ID FROM VENDOR_PREQUALIFICATION_DTL").Rows[0][0];
            SetPassword(85);
            // A draft cannot be answered yet.
            Assert.Contains("draft", gateway.ManagePrequalificationRequest(Answer(detail, "Yes")).ProcessDetails.Single().Messages.Single());
            gateway.PublishPrequalificationDetails(Prequalification(token, id));

            // After publishing, the same detail accepts an answer.
            Assert.Equal(1, Status(gateway.ManagePrequalificationRequest(Answer(detail, "Yes, 4")).ProcessDetails));
            DataAuthenticationRequest view = new DataAuthenticationRequest { AUTHENTICATION_ID = Mail, PASSWORD = "Secret1", objectProperties = [new ObjectProperty { PROPERTY = "PREQUALIFICATION_DTL_ID", PROPERTY_VALUE = detail }] };
            Assert.Equal("Yes, 4", Field(gateway.GetVendorPrequalificationDetails(view), "VENDOR_PREQUALIFICATION", "ANSWER"));
            view.PASSWORD = "Other1";
            // The prequalification password is checked, so a wrong one fails.
            Assert.Equal(-1, Status(gateway.GetVendorPrequalificationDetails(view).ProcessDetails));

            Assert.Equal("Yes, 4", Field(gateway.GetPrequalificationProcessDetails(new DataRequest { Token = token }), "PREQUALIFICATION_REQUEST", "ANSWER"));
            ProcessPrequalificationRequest Decide(string status) => new ProcessPrequalificationRequest { Token = token, processPrequalification = [new ProcessPrequalification
                { PROCESS_ID = 1, AUTHENTICATION_ID = Mail, STATUS = status, vendorPrequalificationHeader = new VendorPrequalificationHeader { PREQUALIFICATION_ID = id } }] };
            // MAYBE is neither an approval nor a rejection, so it is refused.
            Assert.Equal(-1, Status(gateway.ProcessPrequalificationRequest(Decide("MAYBE")).ProcessDetails));
            // A lowercase status is accepted, and the questionnaire id comes back.
            Assert.Equal(id, gateway.ProcessPrequalificationRequest(Decide("approved")).ObjectInfo.Single().ObjectId);
            // An approved request cannot be rejected afterwards.
            Assert.Equal(-1, Status(gateway.ProcessPrequalificationRequest(Decide("REJECTED")).ProcessDetails));
            // Once approved, the answers can no longer be changed.
            Assert.Contains("approved", gateway.ManagePrequalificationRequest(Answer(detail, "No")).ProcessDetails.Single().Messages.Single());
        }
    }
}
