using System;
using System.Web;
using System.Web.Mvc;
using TrackIt.Utility.Common;

namespace TrackIt.Application.Web.SelfService
{
    public class _Default : System.Web.UI.Page
    {
        /// <summary>
        /// The path is rewritten to the application root so MVC routes the request to the default
        /// route.
        /// </summary>
        public void Page_Load(object sender, EventArgs e)
        {
            // We must clear the original request path since we're going to re-write it.
            string path = Request.Path;
            HttpContext.Current.RewritePath(Request.ApplicationPath, false);
            IHttpHandler httpHandler = new MvcHttpHandler();
            httpHandler.ProcessRequest(HttpContext.Current);
            // restore the original path.
            HttpContext.Current.RewritePath(path, false);
        }
    }
}
