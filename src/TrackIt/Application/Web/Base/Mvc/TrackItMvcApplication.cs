/*
 * Base of the site's web applications. Each subclass supplies its name, which controllers read
 * through Name. On start, requests are routed as controller/action/id, and the default is
 * Account's LogIn.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace TrackIt.Application.Web.Base.Mvc
{
    public abstract class TrackItMvcApplication : HttpApplication
    {
        protected abstract string ApplicationName { get; }

        internal string Name
        {
            get { return ApplicationName; }
        }

        protected void Application_Start()
        {
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Account", action = "LogIn", id = UrlParameter.Optional });
        }
    }
}
