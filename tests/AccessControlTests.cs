using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Wrench_BizLogic;
using Wrench_DataContract.AccessControl;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Wrench_Shared;
using Xunit;

namespace Wrench_Tests
{
    public class AccessControlTests : DatabaseTest
    {
        private readonly AccessControl gateway = new AccessControl();

        /// <summary>
        /// Validates a token directly with a fresh baton. newToken starts false and reports what
        /// ManageLogin set; the tests expect it to be true for every refused token.
        /// </summary>
        private static CEnumerator.ReturnCode Check(string token, out bool newToken)
        {
            CBaton baton = new CBaton();
            newToken = false;
            return new CAccessControl(ref baton).ManageLogin(token, ref newToken);
        }

        [Fact]
        public void LoginChecksThePasswordAndOpensASession()
        {
            // The name is sent in upper case, yet the reply carries "admin", while the lower-cased
            // password below is refused: names match regardless of case and passwords do not.
            DataResponse response = gateway.Login(new LoginRequest { UserName = "ADMIN", Password = "Admin@123" });
            Assert.Equal(1, Status(response.ProcessDetails));
            Assert.Equal("admin", Field(response, "USER", "USER_NAME"));
            Assert.Equal(CEnumerator.ReturnCode.Okay, Check(response.Token, out _));

            DataResponse refused = gateway.Login(new LoginRequest { UserName = "admin", Password = "admin@123" });
            Assert.Null(refused.Token);
            Assert.Equal(-1, Status(refused.ProcessDetails));
            Assert.Contains("password is wrong", refused.ProcessDetails[0].Messages.Single());
            // An unknown user is refused with the same -1 status as a wrong password.
            Assert.Equal(-1, Status(gateway.Login(new LoginRequest { UserName = "nobody", Password = "Admin@123" }).ProcessDetails));
        }

        [Fact]
        public void LogoutEndsTheSessionAndItsTokenIsRefused()
        {
            string token = SignIn();
            Assert.Equal(1, Status(gateway.Logout(new LogoutRequest { Token = token }).ProcessDetails));
            Assert.Equal(CEnumerator.ReturnCode.NotOkay, Check(token, out bool newToken));
            Assert.True(newToken);
            // A second logout with the ended token is expected to fail.
            Assert.Equal(-1, Status(gateway.Logout(new LogoutRequest { Token = token }).ProcessDetails));
        }

        [Fact]
        public void ManageLoginRefusesUnknownAndExpiredTokensAndExtendsLiveOnes()
        {
            Assert.Equal(CEnumerator.ReturnCode.NotOkay, Check("unknown", out bool newToken));
            Assert.True(newToken);

            string token = SignIn();
            // A session a minute from expiry must be pushed past twenty minutes from now by a
            // successful check, and the count of 1 shows that extension. SQLite's COUNT comes back
            // as a long, hence 1L.
            Sql("UPDATE SESSIONS SET EXPIRES_ON = datetime('now', '+1 minutes')");
            Assert.Equal(CEnumerator.ReturnCode.Okay, Check(token, out newToken));
            Assert.False(newToken);
            Assert.Equal(1L, Query("SELECT COUNT(*) FROM SESSIONS WHERE EXPIRES_ON > datetime('now', '+20 minutes')").Rows[0][0]);

            // An expiry one minute in the past makes the same token refused.
            Sql("UPDATE SESSIONS SET EXPIRES_ON = datetime('now', '-1 minutes')");
            Assert.Equal(CEnumerator.ReturnCode.NotOkay, Check(token, out newToken));
            Assert.True(newToken);
        }

        [Fact]
        public void GuestLoginOpensAGuestSession()
        {
            DataResponse response = gateway.GuestLogin(new GuestLoginRequest { ClientIP = "127.0.0.1" });
            Assert.Equal(1, Status(response.ProcessDetails));
            CBaton baton = new CBaton();
            bool newToken = false;
            // Calls ManageLogin itself rather than Check, so the baton it filled can be inspected
            // for the guest session.
            Assert.Equal(CEnumerator.ReturnCode.Okay, new CAccessControl(ref baton).ManageLogin(response.Token, ref newToken));
            Assert.True(baton.Session.IsGuest);
            Assert.Null(baton.Session.UserId);
        }

        [Fact]
        public void GenerateOTPMailsACodeThatGetOTPLists()
        {
            ProcessResponse response = gateway.GenerateOTP(new WrenchOTP { UserName = "admin", OTP = "mail" });
            Assert.Equal(1, Status(response.ProcessDetails));
            string mail = SentMails().Single();
            Assert.Contains("To: admin@localhost", mail);
            // The six-digit code is read from the mail text. The response must carry the
            // upper-case hex SHA-256 of that code, not the code itself.
            string code = System.Text.RegularExpressions.Regex.Match(mail, @"code is (\d{6})").Groups[1].Value;
            Assert.Equal(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(code))), response.ObjectInfo.Single().Info);

            DataResponse codes = gateway.GetOTP(new DataRequest { objectProperties = { new ObjectProperty { PROPERTY = "USER_NAME", PROPERTY_VALUE = "admin" } } });
            Assert.NotNull(codes.Token);
            Assert.Equal("admin", Field(codes, "OTP", "USER_NAME"));
            // No field of the listed OTP row may equal that hash.
            Assert.DoesNotContain(codes.DataList["OTP"].Single(), x => Equals(x.Value, response.ObjectInfo[0].Info));

            Assert.Equal(-1, Status(gateway.GenerateOTP(new WrenchOTP { UserName = "nobody", OTP = "mail" }).ProcessDetails));
        }

        [Fact]
        public void GetLoginPrerequisitesReadsTheStoredRowsByFilter()
        {
            Sql("INSERT INTO LOGIN_PREREQUISITE VALUES ('PRIVACY_POLICY_VERSION', '3'), ('SAML_LOGIN', '1')");
            // The filter names the column in lower case and still matches.
            DataResponse response = gateway.GetLoginPrerequisites(new DataRequest { objectProperties = { new ObjectProperty { PROPERTY = "name", PROPERTY_VALUE = "SAML_LOGIN" } } });
            Assert.Equal("1", Field(response, "LOGIN_PREREQUISITE", "VALUE"));

            // A filter name that is an expression rather than a column is refused, with no data
            // and status -1.
            DataResponse refused = gateway.GetLoginPrerequisites(new DataRequest { objectProperties = { new ObjectProperty { PROPERTY = "VALUE = 1 OR 1", PROPERTY_VALUE = 1L } } });
            Assert.Null(refused.DataList);
            Assert.Equal(-1, Status(refused.ProcessDetails));
        }

        [Fact]
        public void GetAccessibleServerDetailsListsTheUsersServersOnly()
        {
            // Two servers exist but USER_SERVER links only one, so only Site B is expected back.
            Sql("INSERT INTO SERVERS VALUES (1, 'Site A', 'http://a.local'), (2, 'Site B', 'http://b.local'); INSERT INTO USER_SERVER VALUES (1, 2)");
            DataResponse response = gateway.GetAccessibleServerDetails(new DataRequest { Token = SignIn() });
            Assert.Equal("Site B", Field(response, "SERVERS", "SERVER_NAME"));

            // An unknown token comes back emptied to string.Empty, with no data.
            DataResponse refused = gateway.GetAccessibleServerDetails(new DataRequest { Token = "dead" });
            Assert.Equal(string.Empty, refused.Token);
            Assert.Null(refused.DataList);
            Assert.Equal(-1, Status(refused.ProcessDetails));
        }

        [Fact]
        public void SAMLLoginNeedsASignedAssertionAndTheAcceptedPrivacyPolicy()
        {
            // The certificate goes to the file WRENCH_SAML_CERT names, so that file holds the
            // certificate that signs these assertions.
            string certificatePath = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("WRENCH_SAML_CERT", certificatePath);
            var certificate = StandIns.CreateIdentityProvider(certificatePath);
            SAMLLoginRequest request = new SAMLLoginRequest { SAMLResponse = StandIns.IssueAssertion(certificate, "admin", TimeSpan.FromMinutes(5)) };

            // The first login is refused until AcceptPrivacyPolicy is called with the same
            // assertion; the second login then succeeds.
            DataResponse refused = gateway.SAMLLogin(request);
            Assert.Contains("privacy policy", refused.ProcessDetails[0].Messages.Single());
            Assert.Equal(1, Status(gateway.AcceptPrivacyPolicy(request).ProcessDetails));
            DataResponse response = gateway.SAMLLogin(request);
            Assert.Equal(1, Status(response.ProcessDetails));
            Assert.Equal(CEnumerator.ReturnCode.Okay, Check(response.Token, out _));

            // Decodes the response, swaps the NameID from admin to root and re-encodes it, leaving
            // the signature as it was. Root is given an accepted privacy policy, so only the
            // signature can cause the refusal.
            string tampered = Convert.ToBase64String(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(Convert.FromBase64String(request.SAMLResponse)).Replace(">admin<", ">root<")));
            Sql("INSERT INTO USERS (USER_NAME, PRIVACY_ACCEPTED_ON) VALUES ('root', datetime('now'))");
            Assert.Contains("signature", gateway.SAMLLogin(new SAMLLoginRequest { SAMLResponse = tampered }).ProcessDetails[0].Messages.Single());
            Assert.Equal(-1, Status(gateway.AcceptPrivacyPolicy(new SAMLLoginRequest { SAMLResponse = tampered }).ProcessDetails));
            // A negative lifetime puts NotOnOrAfter a minute before the issue time, so the
            // assertion is already expired.
            string expired = StandIns.IssueAssertion(certificate, "admin", TimeSpan.FromMinutes(-1));
            Assert.Contains("expired", gateway.SAMLLogin(new SAMLLoginRequest { SAMLResponse = expired }).ProcessDetails[0].Messages.Single());
            // A well-formed assertion signed by a new certificate with its own key, written to
            // another temporary file, must still fail the signature check.
            string otherIssuer = StandIns.IssueAssertion(StandIns.CreateIdentityProvider(Path.GetTempFileName()), "admin", TimeSpan.FromMinutes(5));
            Assert.Contains("signature", gateway.SAMLLogin(new SAMLLoginRequest { SAMLResponse = otherIssuer }).ProcessDetails[0].Messages.Single());
        }

        [Fact]
        public async Task WindowsLoginAsksTheDomainAndMapsTheAccount()
        {
            // Build makes an identity-provider certificate at this path, so it goes to a temporary
            // file rather than saml-idp.pem in the working directory.
            Environment.SetEnvironmentVariable("WRENCH_SAML_CERT", Path.GetTempFileName());
            Environment.SetEnvironmentVariable("WRENCH_DOMAIN_ACCOUNTS", @"SITE\jdoe=Secret1");
            // Port 0 lets the system pick a free port. The real address is read back below and
            // handed over through WRENCH_WINDOWS_DOMAIN.
            WebApplication domain = StandIns.Build(["--urls", "http://127.0.0.1:0"]);
            await domain.StartAsync();
            try
            {
                Environment.SetEnvironmentVariable("WRENCH_WINDOWS_DOMAIN", domain.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First());
                // The stored account differs in case from the SITE and jdoe login, so the mapping
                // is expected to ignore case.
                Sql(@"INSERT INTO USERS (USER_NAME, EMAIL, DOMAIN_ACCOUNT) VALUES ('jdoe', 'jdoe@localhost', 'site\JDOE')");
                DataResponse response = gateway.WindowsLogin(new WindowsLoginRequest { Domain = "SITE", UserName = "jdoe", Password = "Secret1" });
                Assert.Equal(1, Status(response.ProcessDetails));
                Assert.Equal("jdoe", Field(response, "USER", "USER_NAME"));

                Assert.Equal(-1, Status(gateway.WindowsLogin(new WindowsLoginRequest { Domain = "SITE", UserName = "jdoe", Password = "secret1" }).ProcessDetails));
            }
            finally
            {
                // Stopped in finally, so a failed assertion does not leave the host running.
                await domain.StopAsync();
            }
        }
    }
}
