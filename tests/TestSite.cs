/*
 * Runs the self-service controllers inside the test process as one visitor's browser would. A
 * TestSite resets the App_Data files, the stored files and the database. Request<T> then builds a
 * controller on mocked HTTP objects that share one TestSession, one pair of cookie collections and
 * one set of posted files across requests. Invoke runs the action with its filters through
 * RecordingActionInvoker and keeps the result instead of executing it, and Json parses that result
 * as the site would serialize it. Test parallelization is off for the whole assembly because every
 * test uses the same database and folders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Script.Serialization;
using Moq;
using Newtonsoft.Json.Linq;
using TrackIt.Core.Configuration;
using TrackIt.Utility.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrackIt.Application.Web.SelfService.Tests
{
    /// <summary>
    /// One browser's visit to the site: an HTTP session kept across requests, and controllers run
    /// on a mocked HTTP context through the MVC action invoker, against an emptied test database.
    /// </summary>
    public class TestSite
    {
        /// <summary>
        /// Outside a hosted site, System.Web's start puts in a configuration system that finds no
        /// Web.config; the tests keep reading their own configuration file.
        /// </summary>
        static TestSite()
        {
            // These are the app-domain keys that HttpRuntime reads for the application's physical
            // and virtual paths, so they must be set before its class constructor runs.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // This is the private static field in which ConfigurationManager keeps its
            // configuration system.
            FieldInfo configurationSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            // Reading a setting forces the test configuration to load into that field before it is
            // saved. The assert also fails early if the test configuration file lacks LogFile.
            Assert.NotNull(ConfigurationManager.AppSettings["LogFile"]);
            object testConfiguration = configurationSystem.GetValue(null);
            // Running HttpRuntime's class constructor now replaces the configuration system, and
            // the next line puts the saved one back.
            RuntimeHelpers.RunClassConstructor(typeof(HttpRuntime).TypeHandle);
            configurationSystem.SetValue(null, testConfiguration);
        }

        /// <summary>
        /// A snapshot of every App_Data file, keyed by full path and read once for the whole run.
        /// Each TestSite rewrites these files, so an earlier test's ChangeDataFile edits never
        /// carry over.
        /// </summary>
        private static readonly Dictionary<string, string> ShippedDataFiles = Directory.GetFiles(ApplicationPath.DataFile("")).ToDictionary(file => file, File.ReadAllText);

        /// <summary>
        /// Starts from the shipped App_Data files, no stored files and an empty database.
        /// </summary>
        public TestSite()
        {
            // Deleting the folder removes files stored by earlier tests, such as solution
            // attachments.
            if (Directory.Exists("Files"))
            {
                Directory.Delete("Files", true);
            }
            foreach (var file in ShippedDataFiles)
            {
                WriteDataFile(file.Key, file.Value);
            }
            Database.Reset();
            // A fresh session, cookie collections and posted files for each site mean that nothing
            // is shared between tests.
            Session = new TestSession();
            RequestCookies = new HttpCookieCollection();
            ResponseCookies = new HttpCookieCollection();
            Files = new Dictionary<string, HttpPostedFileBase>();
        }

        public TestSession Session { get; private set; }

        public HttpCookieCollection RequestCookies { get; private set; }

        public HttpCookieCollection ResponseCookies { get; private set; }

        /// <summary>
        /// The files that the next requests post, by form field.
        /// </summary>
        public Dictionary<string, HttpPostedFileBase> Files { get; private set; }

        /// <summary>
        /// The mocked file reports the string's character count as its length, and its stream holds
        /// the UTF-8 bytes.
        /// </summary>
        public void PostFile(string field, string fileName, string content)
        {
            var file = new Mock<HttpPostedFileBase>();
            file.Setup(f => f.FileName).Returns(fileName);
            file.Setup(f => f.ContentLength).Returns(content.Length);
            file.Setup(f => f.InputStream).Returns(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content)));
            // Posting again to the same field replaces the earlier file, and the file stays posted
            // for every later request.
            Files[field] = file.Object;
        }

        /// <summary>
        /// Replaces the text in the shipped App_Data file, and drops its cached copy.
        /// </summary>
        public void ChangeDataFile(string fileName, string shippedText, string newText)
        {
            string file = ApplicationPath.DataFile(fileName);
            // The edit always starts from the shipped text, so a second call on the same file
            // undoes the first. A file that was not shipped throws KeyNotFoundException, and text
            // that is not found leaves the file unchanged.
            WriteDataFile(file, ShippedDataFiles[file].Replace(shippedText, newText));
        }

        private static void WriteDataFile(string file, string text)
        {
            File.WriteAllText(file, text);
            // Resetting the checksum makes the configuration layer reread the file instead of
            // serving its cached copy.
            ConfigurationFactory.GetInstance().ResetClientCacheChecksum(file);
        }

        /// <summary>
        /// A controller for one request whose form and query string hold the values' properties.
        /// </summary>
        public T Request<T>(object values = null, string httpMethod = "POST") where T : Controller, new()
        {
            var parameters = new NameValueCollection();
            if (values != null)
            {
                foreach (var property in values.GetType().GetProperties())
                {
                    // Each public property becomes a string in the invariant culture: true gives
                    // "True", and a null value gives an empty string.
                    parameters.Add(property.Name, Convert.ToString(property.GetValue(values, null), CultureInfo.InvariantCulture));
                }
            }

            // Actions that skip request validation read the current request's unvalidated values.
            string query = string.Join("&", parameters.AllKeys.Select(key => key + "=" + HttpUtility.UrlEncode(parameters[key])));
            // For example, new { id = 5, noteText = "a b" } gives the query "id=5&noteText=a+b".
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", AppDomain.CurrentDomain.BaseDirectory, "", query, TextWriter.Null));

            // One collection serves the form, the query string, Params and the indexer, so an
            // action finds its values wherever it reads them.
            var request = new Mock<HttpRequestBase>();
            request.Setup(r => r.HttpMethod).Returns(httpMethod);
            request.Setup(r => r.ContentType).Returns("application/x-www-form-urlencoded");
            request.Setup(r => r.Form).Returns(parameters);
            request.Setup(r => r.QueryString).Returns(parameters);
            request.Setup(r => r.Params).Returns(parameters);
            request.Setup(r => r[It.IsAny<string>()]).Returns((string name) => parameters[name]);
            request.Setup(r => r.Headers).Returns(new NameValueCollection { { "Accept-Encoding", "gzip" } });
            request.Setup(r => r.ServerVariables).Returns(new NameValueCollection { { "SERVER_SOFTWARE", "Tests" }, { "SERVER_PROTOCOL", "HTTP/1.1" }, { "LOCAL_ADDR", "127.0.0.1" }, { "REMOTE_ADDR", "127.0.0.1" } });
            request.Setup(r => r.Cookies).Returns(RequestCookies);
            // TestFiles wraps the live Files dictionary, so files posted later also appear here.
            request.Setup(r => r.Files).Returns(new TestFiles(Files));
            request.Setup(r => r.AppRelativeCurrentExecutionFilePath).Returns("~/");
            request.Setup(r => r.ApplicationPath).Returns("/");
            request.Setup(r => r.Url).Returns(new Uri("http://localhost/"));

            var response = new Mock<HttpResponseBase>();
            response.Setup(r => r.Cookies).Returns(ResponseCookies);
            response.Setup(r => r.Headers).Returns(new NameValueCollection());
            // SetupProperty makes Filter keep whatever an action assigns to it, starting from
            // Stream.Null.
            response.SetupProperty(r => r.Filter, Stream.Null);
            response.Setup(r => r.ApplyAppPathModifier(It.IsAny<string>())).Returns((string path) => path);
            // Cookies set by an action land in ResponseCookies, which lasts across this site's
            // requests. They are not copied into RequestCookies.
            response.Setup(r => r.SetCookie(It.IsAny<HttpCookie>())).Callback((HttpCookie cookie) => ResponseCookies.Set(cookie));

            var server = new Mock<HttpServerUtilityBase>();
            // For example, "~/Content/x" maps to BaseDirectory\Content\x.
            server.Setup(s => s.MapPath(It.IsAny<string>())).Returns((string path) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/')));

            var context = new Mock<HttpContextBase>();
            context.Setup(c => c.Request).Returns(request.Object);
            context.Setup(c => c.Response).Returns(response.Object);
            context.Setup(c => c.Session).Returns(Session);
            context.Setup(c => c.Server).Returns(server.Object);
            // Each request gets its own Items table.
            context.Setup(c => c.Items).Returns(new Hashtable());

            var controller = new T();
            var requestContext = new RequestContext(context.Object, new RouteData());
            controller.ControllerContext = new ControllerContext(requestContext, controller);
            controller.Url = new UrlHelper(requestContext, new RouteCollection());
            // RecordingActionInvoker lets Invoke read the result after the action runs.
            controller.ActionInvoker = new RecordingActionInvoker();
            return controller;
        }

        /// <summary>
        /// Runs the action with its filters, as the site does, and returns its result unexecuted.
        /// </summary>
        public static ActionResult Invoke(Controller controller, string actionName)
        {
            var invoker = (RecordingActionInvoker)controller.ActionInvoker;
            // InvokeAction returns false when no action of that name matches the request, so a
            // misspelled action fails the test with its name.
            Assert.True(invoker.InvokeAction(controller.ControllerContext, actionName), "No action " + actionName);
            return invoker.Result;
        }

        /// <summary>
        /// The JSON text that the site would send for the result, parsed.
        /// </summary>
        public static JToken Json(ActionResult result)
        {
            // Any result that is neither a JsonResult nor a ViewResult throws an
            // InvalidCastException here.
            var data = result is JsonResult ? ((JsonResult)result).Data : ((ViewResult)result).ViewData["response"];
            return JToken.Parse(new JavaScriptSerializer().Serialize(data));
        }

        public JToken InvokeJson<T>(string actionName, object values = null) where T : Controller, new()
        {
            return Json(Invoke(Request<T>(values), actionName));
        }

        private class RecordingActionInvoker : ControllerActionInvoker
        {
            public ActionResult Result { get; private set; }

            /// <summary>
            /// Storing the result instead of executing it means no view is rendered and nothing is
            /// written to the response.
            /// </summary>
            protected override void InvokeActionResult(ControllerContext controllerContext, ActionResult actionResult)
            {
                Result = actionResult;
            }
        }
    }

    /// <summary>
    /// The session kept across one site's requests. Members not overridden here keep the base class
    /// behaviour and throw NotImplementedException.
    /// </summary>
    public class TestSession : HttpSessionStateBase
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool IsAbandoned { get; private set; }

        public override int Count
        {
            get { return _values.Count; }
        }

        public override object this[string name]
        {
            // A missing key gives null, as a real session does.
            get { return _values.ContainsKey(name) ? _values[name] : null; }
            set { _values[name] = value; }
        }

        public override void Clear()
        {
            _values.Clear();
        }

        public override void Abandon()
        {
            // Abandoning only sets the flag, and the stored values stay.
            IsAbandoned = true;
        }
    }

    /// <summary>
    /// The posted-files collection that each request sees.
    /// </summary>
    public class TestFiles : HttpFileCollectionBase
    {
        private readonly Dictionary<string, HttpPostedFileBase> _files;

        public TestFiles(Dictionary<string, HttpPostedFileBase> files)
        {
            // The collection keeps a reference to the dictionary rather than a copy, so it changes
            // whenever the site's Files change.
            _files = files;
        }

        public override int Count
        {
            get { return _files.Count; }
        }

        public override string[] AllKeys
        {
            get { return new List<string>(_files.Keys).ToArray(); }
        }

        public override HttpPostedFileBase this[string name]
        {
            get { return _files.ContainsKey(name) ? _files[name] : null; }
        }

        public override HttpPostedFileBase this[int index]
        {
            // Positions follow the order of AllKeys.
            get { return _files[AllKeys[index]]; }
        }

        public override IEnumerator GetEnumerator()
        {
            // Enumeration yields the field names, not the files.
            return _files.Keys.GetEnumerator();
        }
    }
}
