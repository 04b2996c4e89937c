using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Mvc;
using TrackIt.Application.Web.Base.Mvc;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Licensing;
using TrackIt.Core.Localization;
using TrackIt.Core.SessionManagement;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// The base of the site's controllers. The client session is kept in the HTTP session; JSON
    /// actions answer { success, data } or { success: false, error }.
    /// </summary>
    public class TrackItController : Controller
    {
        private const string ClientSessionKey = "__ClientSession__";

        private TrackItControllerService _service;
        private SessionHelperBase _sessionHelper;

        /// <summary>
        /// The application's assembly version.
        /// </summary>
        public static Version ProductVersion
        {
            get { return typeof(TrackItController).Assembly.GetName().Version; }
        }

        public ClientSession ClientSession
        {
            get { return (ClientSession)Session[ClientSessionKey]; }
            protected set { Session[ClientSessionKey] = value; }
        }

        public SecurityCredentials ClientCredentials
        {
            get { return ClientSession == null ? null : ClientSession.Credentials; }
        }

        public SessionHelperBase SessionHelper
        {
            get { return _sessionHelper ?? (_sessionHelper = new SessionHelperBase(this)); }
        }

        /// <summary>
        /// The signed-in user's language, else the default.
        /// </summary>
        public Localizer Localizer
        {
            get
            {
                User user = SessionHelper.User;
                return Localization.GetLocalizer(user == null ? null : LanguagePreferenceHelper.ConvertToCultureName(user.LanguagePreference));
            }
        }

        /// <summary>
        /// Opened for the signed-in client by RequiresDBSession.
        /// </summary>
        public DBSession DatabaseSession { get; set; }

        /// <summary>
        /// The version of the web application that this controller belongs to.
        /// </summary>
        protected Version ClientVersion
        {
            get { return GetType().Assembly.GetName().Version; }
        }

        protected virtual bool SimpleErrorHandling
        {
            get { return false; }
        }

        protected string ApplicationName
        {
            get
            {
                var application = HttpContext.ApplicationInstance as TrackItMvcApplication;
                return application == null ? null : application.Name;
            }
        }

        protected TrackItControllerService Service
        {
            get { return _service ?? (_service = CreateService()); }
        }

        protected virtual TrackItControllerService CreateService()
        {
            return new TrackItControllerService(this);
        }

        protected static T GetRequestParam<T>(HttpRequestBase request, string name, T defaultValue)
        {
            string value = request[name];
            return string.IsNullOrEmpty(value) ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        protected JsonResult JsonSuccessResult(object data = null)
        {
            return new JsonResult { Data = new { success = true, data }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        protected JsonResult JsonErrorResult(JsonActionException exception)
        {
            Exception cause = exception.InnerException ?? exception;
            object error = SimpleErrorHandling
                ? (object)new { code = exception.ErrorCode.Code, message = exception.Message }
                : new { code = exception.ErrorCode.Code, message = exception.Message, exceptionType = cause.GetType().FullName, stackTrace = cause.StackTrace };
            return new JsonResult { Data = new { success = false, error }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        /// <summary>
        /// The site's address of the path, with the query.
        /// </summary>
        protected string BuildUrl(string path, NameValueCollection query)
        {
            return Url.Content("~/" + path) + "?" + string.Join("&", query.AllKeys.Select(name => HttpUtility.UrlEncode(name) + "=" + HttpUtility.UrlEncode(query[name])));
        }

        public string FormatFieldLabel(int labelId)
        {
            return Localizer[labelId] + ":";
        }

        /// <summary>
        /// Posts the error to the support website that the SupportWebsiteUrl setting names, and
        /// returns the address that it answers.
        /// </summary>
        protected string PostErrorInformationToSupportWebsite(string errorId, string exceptionType, string message, string stackTrace)
        {
            using (var client = new WebClient())
            {
                var error = new NameValueCollection { { "errorId", errorId }, { "exceptionType", exceptionType }, { "message", message }, { "stackTrace", stackTrace } };
                return Encoding.UTF8.GetString(client.UploadValues(ConfigurationManager.AppSettings["SupportWebsiteUrl"], error));
            }
        }

        protected string GetCopyrightMessageInternal()
        {
            return string.Format("Copyright \u00a9 {0} {1}", DateTime.Now.Year, Localizer[7301]);
        }

        /// <summary>
        /// The SystemCulture setting.
        /// </summary>
        protected CultureInfo GetSystemCulture()
        {
            return new CultureInfo(ConfigurationManager.AppSettings["SystemCulture"]);
        }

        protected CultureInfo GetUserCulture()
        {
            return Localizer.CultureInfo;
        }

        /// <summary>
        /// The OnlineHelpUrl setting; for the user's culture, its folder of that culture.
        /// </summary>
        protected string GetOnlineHelpUrl(bool forUserCulture)
        {
            string url = ConfigurationManager.AppSettings["OnlineHelpUrl"];
            return forUserCulture ? url + GetUserCulture().Name + "/" : url;
        }

        protected void RollbackTransaction()
        {
            DatabaseSession.RollbackTransaction();
        }

        protected static byte[] ReadFromStream(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        protected void CloseClientSession()
        {
            if (ClientSession != null)
            {
                using (SessionManagement sessionManagement = SessionManagementFactory.GetInstance())
                {
                    sessionManagement.CloseSession(ClientSession);
                }
                ClientSession = null;
            }
        }

        /// <summary>
        /// The error page of a preview or print that failed, under the given code.
        /// </summary>
        protected string BuildErrorHtmlReport(Exception exception, ErrorCode errorCode, params object[] arguments)
        {
            return BuildErrorHtmlReport(new JsonActionException(exception, errorCode, arguments));
        }

        protected string BuildErrorHtmlReport(JsonActionException exception)
        {
            Log.Error(exception, "Request {0} failed.", Request.RawUrl);
            return string.Format(
                "<!DOCTYPE html><html><head><meta charset=\"utf-8\" /><title>{0}</title></head><body><h1>{0}</h1><p>{1}</p></body></html>",
                HttpUtility.HtmlEncode(exception.ErrorCode.Code),
                HttpUtility.HtmlEncode(exception.Message));
        }

        /// <summary>
        /// Validates the license; throws LicensingException when it is not valid.
        /// </summary>
        protected License GetLicenseInfo()
        {
            using (Licensing licensing = LicensingFactory.GetInstance(ClientCredentials))
            {
                return licensing.GetLicenseInfo();
            }
        }

        /// <summary>
        /// An exception that an action throws becomes the JSON error answer; one that is not a
        /// JsonActionException is answered as an unexpected error.
        /// </summary>
        protected override void OnException(ExceptionContext filterContext)
        {
            Log.Error(filterContext.Exception, "Request {0} failed.", Request.RawUrl);
            filterContext.Result = JsonErrorResult(filterContext.Exception as JsonActionException ?? new JsonActionException(filterContext.Exception, WebErrorCode.UnexpectedError));
            filterContext.ExceptionHandled = true;
        }
    }
}
