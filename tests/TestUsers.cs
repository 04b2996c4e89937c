/*
 * Adds user rows with a login and an encrypted password, and signs a TestSite in by opening an
 * end-user client session through a private controller, then storing the matching user on the
 * controller's SessionHelper.
 */
using TrackIt.Application.Web.SelfService.Controllers;
using TrackIt.Business.Administration;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;
using TrackIt.Core.SessionManagement;

namespace TrackIt.Application.Web.SelfService.Tests
{
    /// <summary>
    /// Users as the technicians' side enters them, and a sign-in behind the license: the client
    /// session opened as AttemptLogin opens it once the license is valid.
    /// </summary>
    public static class TestUsers
    {
        public static int Add(string loginId, string password = "secret", string fullName = "Jane Doe")
        {
            // The password is stored as ComponentEncryption encrypts it, and the new user's id is
            // returned.
            return Database.Insert("users", new { full_name = fullName, login_id = loginId, password = ComponentEncryption.EncryptData(password), phone = "555-0100" });
        }

        public static User SignIn(this TestSite site, string loginId, string password = "secret")
        {
            // The controller is built on the site's shared TestSession, so session-backed state
            // set while signing in remains for the site's later requests.
            var controller = site.Request<SignInController>();
            controller.OpenSession(loginId, password);
            return controller.SessionHelper.User;
        }

        private class SignInController : SelfServiceController
        {
            public void OpenSession(string loginId, string password)
            {
                using (SessionManagement sessionManagement = SessionManagementFactory.GetInstance())
                {
                    LoginInfo loginInfo = LoginInfoFactory.GetInstance().CreateEndUserLoginInfo("SelfServiceWeb", loginId, password, AuthenticationType.TrackIt);
                    // This closes any session the user already has before opening the new one.
                    loginInfo.CloseExistingSession = true;
                    ClientSession = sessionManagement.CloseExistingAndOpenNewSession(loginInfo);
                }
                // The user lookup runs under the credentials of the session just opened.
                using (DBSession session = DBSession.OpenNew(ClientCredentials).Connect())
                using (Administration administration = AdministrationFactory.GetInstance(ClientCredentials))
                {
                    SessionHelper.User = administration.GetUserByLogin(session, loginId);
                }
            }
        }
    }
}
