/*
 * Exercises the self-service account controller: routing of the site root, the log-in page, JSON
 * log-in and registration answers, and log-out. Each test gets its own TestSite from the field
 * initializer, adds users through TestUsers, and checks both the returned result and the rows
 * Database reads back. Where credentials are right, the tests expect the sign-in to end in the
 * license refusal, so that message stands for an accepted sign-in throughout.
 */
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using Moq;
using TrackIt.Application.Web.SelfService.Controllers;
using TrackIt.Core.DataAccess;
using Xunit;

namespace TrackIt.Application.Web.SelfService.Tests
{
    public class AccountControllerTests
    {
        /// <summary>
        /// The answer the tests expect once credentials pass: for a right password, a valid Windows
        /// cookie and a fresh registration alike.
        /// </summary>
        private const string LicenseRefusal = "Login failed: No valid license was found for this product.";

        private readonly TestSite _site = new TestSite();

        [Fact]
        public void SiteRootRoutesToTheLogInPage()
        {
            // Runs the protected Application_Start through the nested subclass, so the routes read
            // from RouteTable.Routes below are in place first.
            new StartedApplication().Start();
            var context = new Mock<HttpContextBase>();
            // Only the app-relative path is set up; "~/" is the site root, which must map to
            // Account/LogIn.
            context.Setup(c => c.Request.AppRelativeCurrentExecutionFilePath).Returns("~/");

            RouteData route = RouteTable.Routes.GetRouteData(context.Object);

            Assert.Equal("Account", route.Values["controller"]);
            Assert.Equal("LogIn", route.Values["action"]);
        }

        [Fact]
        public void LogInPageOffersSelfRegistrationAndWritesTheLabelScript()
        {
            var result = (ViewResult)_site.Request<AccountController>(httpMethod: "GET").LogIn();

            Assert.Equal(string.Empty, result.ViewName);
            // AllowAutoCreate set to true is what makes the page offer self-registration.
            Assert.Equal(true, result.ViewData["AllowAutoCreate"]);
            // Requesting the page must also leave the label script on disk, with label 7993
            // written as a JSON key and value.
            Assert.Contains("\"7993\":\"The login failed.\"", File.ReadAllText("Content/scripts/UIMetadata/UIMetadata.en-US.js"));
        }

        [Fact]
        public void LogInPageWithWindowsCookieShowsTheLicenseRefusalAndDropsTheCookie()
        {
            File.WriteAllText("WindowsAccounts.txt", "EXAMPLE\\jsmith\tWinter\tS-1-5-21-1\n");
            // Both values are protected as Protect below does, so this first request passes the
            // Windows check and then meets the license refusal.
            _site.RequestCookies.Add(new HttpCookie("SelfServiceWindowsAuth") { Values = { { "SID", Protect("S-1-5-21-1") }, { "UserName", Protect("EXAMPLE\\jsmith") } } });
            var result = (ViewResult)_site.Request<AccountController>(httpMethod: "GET").LogIn();
            // Set replaces the cookie with plain values that cannot be unprotected, so the second
            // request fails with the general log-in message instead.
            _site.RequestCookies.Set(new HttpCookie("SelfServiceWindowsAuth") { Values = { { "SID", "S-1-5-21-1" }, { "UserName", "EXAMPLE\\jsmith" } } });
            var unprotected = (ViewResult)_site.Request<AccountController>(httpMethod: "GET").LogIn();

            Assert.Equal(LicenseRefusal, result.ViewData["ErrorMessage"]);
            Assert.Equal("Login failed: The login failed.", unprotected.ViewData["ErrorMessage"]);
            // An empty response cookie value shows that the page clears the cookie after reading
            // it.
            Assert.Equal(string.Empty, _site.ResponseCookies["SelfServiceWindowsAuth"].Value);
        }

        [Fact]
        public void LogInAnswersTheLicenseRefusal()
        {
            TestUsers.Add("jdoe");

            var answer = _site.InvokeJson<AccountController>("LogIn", new { userName = "jdoe", password = "secret", rememberMe = false, returnUrl = "", isTrusted = false });

            // success stays true even though sign-in is refused: the refusal travels inside data,
            // next to isAvailable.
            Assert.True((bool)answer["success"]);
            Assert.Equal(LicenseRefusal, (string)answer["data"]["errorMessage"]);
            Assert.False((bool)answer["data"]["isAvailable"]);
            // A refused sign-in must leave no client session in the HTTP session.
            Assert.Null(_site.Session["__ClientSession__"]);
        }

        [Fact]
        public void AnActionErrorAnswersOnlyCodeAndMessage()
        {
            // With only userName passed, the action fails, and the error object must carry code
            // and message and no other property.
            var answer = _site.InvokeJson<AccountController>("LogIn", new { userName = "jdoe" });

            Assert.False((bool)answer["success"]);
            Assert.Equal("Web.Base.001", (string)answer["error"]["code"]);
            Assert.Equal(new[] { "code", "message" }, ((Newtonsoft.Json.Linq.JObject)answer["error"]).Properties().Select(p => p.Name));
        }

        [Fact]
        public void LogOutClosesTheClientSessionAndClearsTheHttpSession()
        {
            TestUsers.Add("jdoe");
            _site.SignIn("jdoe");
            // The client session is taken before log-out so that its validity can still be checked
            // once the HTTP session is cleared.
            var clientSession = (TrackIt.Core.SessionManagement.ClientSession)_site.Session["__ClientSession__"];

            var result = (RedirectToRouteResult)TestSite.Invoke(_site.Request<AccountController>(), "LogOut");

            Assert.Equal("LogIn", result.RouteValues["action"]);
            // Log-out must end the client session, empty the HTTP session and abandon it.
            Assert.False(clientSession.IsValid());
            Assert.Equal(0, _site.Session.Count);
            Assert.True(_site.Session.IsAbandoned);
        }

        [Fact]
        public void AutoCreateRefusesAnInvalidRegistration()
        {
            TestUsers.Add("jdoe");

            // "JDOE" differs from the existing "jdoe" only in case, so the in-use check must
            // ignore case.
            var inUse = _site.InvokeJson<AccountController>("AutoCreate", new { newLoginId = "JDOE", fullName = "J", newPassword = "a", confirmNewPassword = "a" });
            var noName = _site.InvokeJson<AccountController>("AutoCreate", new { newLoginId = "new", fullName = "", newPassword = "a", confirmNewPassword = "a" });
            var unequal = _site.InvokeJson<AccountController>("AutoCreate", new { newLoginId = "new", fullName = "N", newPassword = "a", confirmNewPassword = "b" });

            Assert.True((bool)inUse["data"]["isInUse"]);
            Assert.Equal("This login ID is already in use.", (string)inUse["data"]["errorMessage"]);
            Assert.Equal("Please enter your full name.", (string)noName["data"]["errorMessage"]);
            Assert.Equal("The passwords do not match.", (string)unequal["data"]["errorMessage"]);
            // A count of one means none of the three refused registrations wrote a row; only jdoe
            // from TestUsers remains.
            Assert.Equal(1L, Database.Scalar("SELECT count(*) FROM users"));
        }

        [Fact]
        public void AutoCreateStoresTheUserWithAnEncryptedPassword()
        {
            var answer = _site.InvokeJson<AccountController>("AutoCreate", new { newLoginId = "new", fullName = "New User", newPassword = "pass", confirmNewPassword = "pass" });

            // The user row is stored before the license refusal ends the sign-in, which is why the
            // query below finds it despite the error message.
            Assert.Equal(LicenseRefusal, (string)answer["data"]["errorMessage"]);
            Assert.False((bool)answer["data"]["isInUse"]);
            var password = (string)Database.Scalar("SELECT password FROM users WHERE login_id = 'new' AND full_name = 'New User'");
            // The stored value must differ from the plain text yet decrypt back to it.
            Assert.NotEqual("pass", password);
            Assert.Equal("pass", ComponentEncryption.DecryptData(password));
        }

        /// <summary>
        /// As the page that Windows authenticates the user writes a value of the cookie.
        /// </summary>
        private static string Protect(string value)
        {
            // UTF-8 bytes are protected with the cookie's name as purpose and then Base64-encoded,
            // so the result fits in a cookie value.
            return System.Convert.ToBase64String(MachineKey.Protect(System.Text.Encoding.UTF8.GetBytes(value), "SelfServiceWindowsAuth"));
        }

        /// <summary>
        /// Gives the routing test access to the protected Application_Start through Start.
        /// </summary>
        private class StartedApplication : SelfServiceMvcApplication
        {
            public void Start()
            {
                Application_Start();
            }
        }
    }
}
