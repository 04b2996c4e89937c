/*
 * Signs users into the self-service portal in three ways: by a cookie that a
 * Windows-authenticating page leaves behind, by a posted login form (which may carry Windows
 * pass-through credentials), and by creating a new account and signing in at once. All three
 * routes go through AttemptLogin. It opens a new client session, loads the user into
 * SessionHelper, and issues the forms-authentication ticket. It returns null on success or an
 * anonymous object holding errorMessage and isAvailable on failure. Callers either serialize that
 * object to JSON or read its errorMessage by reflection. LogOut reverses the sign-in steps, and
 * GetUser loads the user record through a short-lived database session.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.SelfService.Configuration;
using TrackIt.Business.Administration;
using TrackIt.Core.Configuration;
using TrackIt.Core.SessionManagement;
using TrackIt.Core.Security;
using TrackIt.Core.Licensing;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Credential;
using TrackIt.Core.BOM.Administration;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Application.Web.SelfService.Controllers
{
    /// <summary>
    /// The services and settings come from SelfServiceController, whose GetConfiguration supplies
    /// the pass-through settings used here.
    /// </summary>
    public class AccountController : SelfServiceController
    {
        private const string WindowsAuthenticationCookieName = "SelfServiceWindowsAuth";
        private const string SidCookiePropertyName = "SID";
        private const string LoginCookiePropertyName = "UserName";
        private const string StartPathQueryStringParameterName = "startPath";

        protected override TrackItControllerService CreateService()
        {
            return new AccountControllerServiceBase(this);
        }

        protected AccountControllerServiceBase Service
        {
            // This cast matches the concrete type created by CreateService.
            get { return (AccountControllerServiceBase)base.Service; }
        }

        public ActionResult LogIn()
        {
            try
            {

                // When this cookie is present, the GET login first tries a Windows sign-in and
                // shows the form only if that fails.
                HttpCookie resultCookie = Request.Cookies.Get(WindowsAuthenticationCookieName);

                string startPath = Request.QueryString[StartPathQueryStringParameterName];

                // When this is true, a failed Windows sign-in keeps its error text; when false,
                // AttemptLogin blanks the message.
                bool showErrors = GetRequestParam<bool>(Request, "showErrors", false);

                if (resultCookie != null)
                {
                    string sid = GetProtectedCookieValue(resultCookie, SidCookiePropertyName);
                    string login = GetProtectedCookieValue(resultCookie, LoginCookiePropertyName);

                    // The cookie is replaced with an empty one that expired a day ago, so the
                    // browser drops it, and a failed attempt does not replay it on the next visit.
                    Response.SetCookie(new HttpCookie(WindowsAuthenticationCookieName) { Value = string.Empty, Expires = DateTime.Now.AddDays(-1) });

                    using (Administration administration = AdministrationFactory.GetInstance(null))
                    {
                        string domainUserName = null;
                        // The SID is preferred because it maps to the current domain user name; if
                        // it cannot be resolved, the login name from the cookie is used instead.
                        if (!administration.TryGetDomainUserBySid(sid, out domainUserName))
                        {
                            domainUserName = login;
                            Log.Warn("Windows authenticated user with windows account name {0} could not found be found by SID {1}.", login, sid);
                        }

                        // The sign-in is trusted, so no password is sent, and rememberMe is true,
                        // which makes the forms ticket persistent.
                        object loginResult = AttemptLogin(domainUserName, null, true, true, showErrors);

                        if (loginResult == null)
                        {
                            if (domainUserName != login)
                            {
                                // SessionHelper.User was just set by AttemptLogin, so the name
                                // logged here belongs to the account that matched the SID.
                                Log.Warn("User {0} has incorrect windows account name {1}, it should be {2}", SessionHelper.User.FullName, login, domainUserName);
                            }
                            return RedirectToAction("Main", "Application", new { startPath });
                        }
                        else
                        {
                            // On failure AttemptLogin returns an anonymous type, so its
                            // errorMessage property can only be read by reflection.
                            string errorMessage = (string)loginResult.GetType().GetProperty("errorMessage").GetValue(loginResult, null);
                            // TempData is used so the message reaches the view through the check
                            // below in this request.
                            TempData["ErrorMessage"] = errorMessage;
                        }
                    }
                }

                using (Administration administration = AdministrationFactory.GetInstance(null))
                {
                    // The view is told whether self-service users may create their own accounts,
                    // which is the path served by AutoCreate.
                    ViewData["AllowAutoCreate"] = administration.IsSelfServiceAutoCreateAllowed();
                }

                ViewData["StartPath"] = startPath;

                Service.PrepareUIMetadata("UIMetadata", "UIFieldIdsInUse.txt");

                // This also picks up a message left in TempData by an earlier request, such as a
                // failed AutoCreate sign-in.
                if (TempData.ContainsKey("ErrorMessage"))
                {
                    ViewData["ErrorMessage"] = TempData["ErrorMessage"];
                }

                return View();

            }
            catch (Exception ex)
            {

                // Any failure while preparing the page, including the Windows cookie path, shows
                // the StartupError view instead of the login form.
                Log.Error(ex, "Application startup failed");

                ViewData["ExceptionMessage"] = ex.Message;

                return View("StartupError");
            }
        }

        [AcceptVerbs(HttpVerbs.Post)]
        [ValidateInput(false)]
        public JsonResult LogIn(string userName, string password, bool rememberMe, string returnUrl, bool isTrusted)
        {
            // The posted isTrusted value is always overwritten; it becomes true only if the
            // pass-through check validates the Windows credentials, and userName may be rewritten
            // to a domain user name.
            isTrusted = TryGetWindowsAuthCredentialsFromLoginScreen(ref userName, password);

            object loginResult = AttemptLogin(userName, password, rememberMe, isTrusted, false);
            // A null loginResult means success, so the client receives no error object.
            return JsonSuccessResult(loginResult);
        }

        public RedirectToRouteResult LogOut()
        {
            // Closing the client session comes first, while session state still holds it; the
            // ASP.NET session is cleared and abandoned only after the forms ticket is removed.
            CloseClientSession();
            Service.FormsAuth.SignOut();
            Session.Clear();
            Session.Abandon();
            return RedirectToAction("LogIn", "Account");
        }

        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult AutoCreate(string newLoginId, string fullName, string newPassword, string confirmNewPassword)
        {
            string errorMessage = null;

            try
            {
                using (Administration administration = AdministrationFactory.GetInstance(null))
                {
                    bool isInUse = false;
                    // The checks run in this order and stop at the first failure; only a login id
                    // that is taken sets isInUse.
                    if (!administration.IsUserLoginIdAvailable(newLoginId))
                    {
                        errorMessage = Localizer.GetLabelLocalized(7990);
                        isInUse = true;
                    }
                    else if (string.IsNullOrEmpty(fullName))
                    {
                        errorMessage = Localizer.GetLabelLocalized(7991);
                    }
                    else if (newPassword != confirmNewPassword)
                    {
                        errorMessage = Localizer.GetLabelLocalized(7992);
                    }
                    else
                    {
                        User user = new User();
                        user.FullName = fullName;
                        user.SelfService.AuthorizationType = AuthorizationType.TrackIt;
                        user.SelfService.AuthorizationInfo.Internal.UserName = newLoginId;
                        // Only the encrypted password is stored on the user; the plain text is
                        // still needed below to sign in with TrackIt authentication.
                        user.SelfService.AuthorizationInfo.Internal.Password = ComponentEncryption.EncryptData(newPassword);

                        administration.AutoCreateSelfServiceUser(user);

                        // The new account is signed in right away with a persistent ticket; on
                        // failure, the error is both returned in JSON and kept in TempData for the
                        // next login page.
                        object loginResult = AttemptLogin(newLoginId, newPassword, true, false, false);
                        if (loginResult != null)
                        {
                            errorMessage = (string)loginResult.GetType().GetProperty("errorMessage").GetValue(loginResult, null);
                            TempData["ErrorMessage"] = errorMessage;
                        }
                    }

                    return JsonSuccessResult(new { errorMessage, isInUse });
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from AttemptLogin's callers or from creating the
                // user, is wrapped with the AutoCreate error code for the JSON error handling.
                throw new JsonActionException(ex, SelfServiceWebErrorCode.AutoCreate);
            }
        }

        /// <summary>
        /// The page that Windows authenticates the user writes each value of the cookie protected
        /// by the site's machine key (MachineKey.Protect of its UTF-8 bytes for the cookie's name,
        /// in Base64), so that no client can choose the user; a value that is missing or that the
        /// key does not verify reads as null, and the sign-in then fails.
        /// </summary>
        private static string GetProtectedCookieValue(HttpCookie cookie, string propertyName)
        {
            try
            {
                return Encoding.UTF8.GetString(MachineKey.Unprotect(Convert.FromBase64String(cookie[propertyName]), WindowsAuthenticationCookieName));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private bool TryGetWindowsAuthCredentialsFromLoginScreen(ref string userName, string password)
        {
            bool isTrusted = false;

            TrackIt.Application.Web.SelfService.Configuration.SelfServiceConfiguration applicationConfiguration = GetConfiguration(false);
            bool isPassThroughEnabled = applicationConfiguration.IsPassThroughEnabled;
            string passThroughDomain = applicationConfiguration.PassThroughDomain;

            if (isPassThroughEnabled && !string.IsNullOrEmpty(userName))
            {
                // A domain is needed either from configuration or from the typed name; without
                // both, the login is treated as an ordinary TrackIt login.
                if (passThroughDomain != null || userName.Contains(@"\"))
                {
                    string passThroughUserName = null;
                    string passThroughDomainName = null;
                    string passThroughUserLoginName = null;
                    string passThroughUserSid = null;
                    if (userName.Contains(@"\"))
                    {
                        passThroughUserName = userName;
                        string[] tokens = passThroughUserName.Split('\\');
                        passThroughDomainName = tokens[0];
                        passThroughUserLoginName = tokens[1];
                    }
                    else
                    {
                        passThroughDomainName = passThroughDomain;
                        passThroughUserLoginName = userName;
                        passThroughUserName = string.Format(@"{0}\{1}", passThroughDomainName, passThroughUserLoginName);
                    }

                    if (Service.AreWindowsPassThroughCredentialsValid(passThroughDomainName, passThroughUserLoginName, password))
                    {
                        // The login counts as trusted as soon as the credentials are valid, even
                        // if the SID lookup below fails.
                        isTrusted = true;

                        if (Service.TryGetSidFromPassThroughWindowsAuthCredentials(passThroughDomainName, passThroughUserLoginName, password, out passThroughUserSid))
                        {
                            using (Administration administration = AdministrationFactory.GetInstance(null))
                            {
                                // translate sid to domain user name
                                if (!administration.TryGetDomainUserBySid(passThroughUserSid, out userName))
                                {
                                    Log.Warn("The domain name for Technician with windows account name {0} could not found be found by SID {1}.", userName, passThroughUserSid);
                                    userName = passThroughUserName;
                                }
                            }
                        }
                        else
                        {
                            Log.Warn("Unable to get the SID for windows account name {0}", userName);
                            userName = passThroughUserName;
                        }
                    }
                }
            }
            return isTrusted;
        }

        /// <summary>
        /// login is required; an empty or null value skips the attempt and returns the generic
        /// failure object. A trusted login uses Windows authentication without a password, and
        /// otherwise TrackIt authentication with the password. showWindowsAuthenticationErrors
        /// controls only whether a trusted failure keeps its message.
        /// </summary>
        private object AttemptLogin(string login, string password, bool rememberMe, bool isTrusted, bool showWindowsAuthenticationErrors)
        {
            bool loggedIn = false;
            // This default message remains when the login is empty or when an unexpected exception
            // is caught below.
            string errorMessage = Localizer.GetLabelLocalized(7993);
            bool isAvailable = false;
            bool isTrustedError = false;
            object result = null;

            if (!string.IsNullOrEmpty(login))
            {
                try
                {
                    using (SessionManagement sessionManagement = SessionManagementFactory.GetInstance())
                    {
                        LoginInfo loginInfo = null;

                        if (isTrusted)
                        {
                            loginInfo = LoginInfoFactory.GetInstance().CreateEndUserLoginInfo(ApplicationName, login, null, AuthenticationType.Windows);
                        }
                        else
                        {
                            loginInfo = LoginInfoFactory.GetInstance().CreateEndUserLoginInfo(ApplicationName, login, password, AuthenticationType.TrackIt);
                        }
                        // Any session that is already open for this login is closed, so a new
                        // sign-in replaces it.
                        loginInfo.CloseExistingSession = true;
                        // Licence details are fetched before the session opens, so a
                        // LicensingException stops the login before any session or ticket exists.
                        GetLicenseInfo();
                        ClientSession = sessionManagement.CloseExistingAndOpenNewSession(loginInfo);
                        SessionHelper.User = GetUser(loginInfo);

                        // The forms ticket is issued only after the session and user are both in
                        // place, so loggedIn becomes true only when every step succeeded.
                        Service.FormsAuth.SignIn(login, rememberMe);
                        loggedIn = true;
                    }
                }
                catch (SessionManagementException ex)
                {
                    loggedIn = false;
                    errorMessage = ex.ErrorMessage.Summary;
                    Log.Error(ex, "Login failed for user '{0}'", login);
                }
                catch (LicensingException ex)
                {
                    loggedIn = false;
                    errorMessage = ex.ErrorMessage.Summary;
                    Log.Error(ex, "Login failed for user '{0}'", login);
                }
                catch (AuthenticationException ex)
                {
                    loggedIn = false;
                    errorMessage = ex.ErrorMessage.Summary;
                    Log.Error(ex, "Login failed for user '{0}'", login);
                    if (ex.ErrorCode == SecurityErrorCode.InvalidLoginInformation)
                    {
                        using (Administration administration = AdministrationFactory.GetInstance(null))
                        {
                            // isAvailable tells the client whether the rejected login id is unused
                            // by any account.
                            isAvailable = administration.IsUserLoginIdAvailable(login);
                        }

                        if (isTrusted && !showWindowsAuthenticationErrors)
                        {
                            // A failed trusted login hides its message unless the caller asked for
                            // Windows errors; the result then carries an empty errorMessage.
                            isTrustedError = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    loggedIn = false;
                    Log.Error(ex, "Login failed for user '{0}'", login);
                }
            }

            if (!loggedIn)
            {
                result = new
                {
                    errorMessage = (isTrustedError ? string.Empty : string.Format(Localizer[8492], errorMessage)),
                    isAvailable = isAvailable
                };
            }

            return result;
        }

        /// <summary>
        /// This runs after AttemptLogin has opened the new client session and looks up the user by
        /// the same key the session was opened with. Windows logins are looked up by domain user
        /// name, and others by TrackIt login.
        /// </summary>
        private User GetUser(LoginInfo loginInfo)
        {
            User user;

            DBSession dbSession = DBSession.OpenNew(ClientCredentials);
            try
            {
                // Connect returns the session that is disposed at the end of this block; the same
                // variable is then closed in finally whether or not the lookup throws.
                using (dbSession = dbSession.Connect())
                {
                    using (Administration administration = AdministrationFactory.GetInstance(ClientCredentials))
                    {
                        if (loginInfo.AuthenticationType == AuthenticationType.Windows)
                        {
                            user = administration.GetByDomainUser(dbSession, loginInfo.LoginName);
                        }
                        else
                        {
                            user = administration.GetUserByLogin(dbSession, loginInfo.LoginName);
                        }
                    }
                }
            }
            finally
            {
                if (dbSession != null)
                {
                    dbSession.Close();
                }
            }
            return user;
        }
    }

}
