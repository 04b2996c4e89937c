/*
 * Tests of opening end-user client sessions through SessionManagement: by the stored password, by
 * a trusted Windows login matched on the user's domain account, and by a second login that closes
 * the first session.
 */
using TrackIt.Core.Credential;
using TrackIt.Core.Security;
using TrackIt.Core.SessionManagement;
using Xunit;

namespace TrackIt.Application.Web.SelfService.Tests
{
    public class SessionManagementTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this field empties the database and
        /// resets the data files before every test.
        /// </summary>
        private readonly TestSite _site = new TestSite();

        [Fact]
        public void OwnLoginNeedsTheStoredPassword()
        {
            TestUsers.Add("jdoe", "right");

            var refusal = Assert.Throws<AuthenticationException>(() => Open("jdoe", "wrong", AuthenticationType.TrackIt));
            // The login name differs in case from the stored "jdoe", yet the login succeeds. The
            // full name is TestUsers.Add's default.
            ClientSession session = Open("JDoe", "right", AuthenticationType.TrackIt);

            Assert.Same(SecurityErrorCode.InvalidLoginInformation, refusal.ErrorCode);
            Assert.True(session.IsValid());
            Assert.Equal("Jane Doe", session.Credentials.FullName);
        }

        [Fact]
        public void TrustedWindowsLoginNeedsTheUsersDomainAccount()
        {
            // This user has no login id or password, only a domain account.
            Database.Insert("users", new { full_name = "Windows User", domain_user = "EXAMPLE\\jsmith" });

            Assert.Throws<AuthenticationException>(() => Open("EXAMPLE\\other", null, AuthenticationType.Windows));
            // Domain and user name both differ in case from the stored value and are still
            // accepted.
            Assert.True(Open("example\\JSMITH", null, AuthenticationType.Windows).IsValid());
        }

        [Fact]
        public void ANewSessionClosesTheUsersEarlierOne()
        {
            TestUsers.Add("jdoe");
            // "secret" is the password that TestUsers.Add stores by default.
            ClientSession first = Open("jdoe", "secret", AuthenticationType.TrackIt);

            ClientSession second = Open("jdoe", "secret", AuthenticationType.TrackIt);

            Assert.False(first.IsValid());
            Assert.True(second.IsValid());
        }

        private static ClientSession Open(string loginName, string password, AuthenticationType authenticationType)
        {
            using (SessionManagement sessionManagement = SessionManagementFactory.GetInstance())
            {
                LoginInfo loginInfo = LoginInfoFactory.GetInstance().CreateEndUserLoginInfo("SelfServiceWeb", loginName, password, authenticationType);
                // With this flag set, opening a session also closes any session the user already
                // has, as the last test checks.
                loginInfo.CloseExistingSession = true;
                return sessionManagement.CloseExistingAndOpenNewSession(loginInfo);
            }
        }
    }
}
