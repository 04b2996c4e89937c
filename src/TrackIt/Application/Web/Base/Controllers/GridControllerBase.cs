using System;
using System.Collections;
using System.Linq;
using System.Web.Mvc;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.Framework.Mvc.Attribute;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// Serves the site's grids from the data methods of its controller services.
    /// </summary>
    public abstract class GridControllerBase : TrackItController
    {
        /// <summary>
        /// A page of the rows, and their total, that the data method gives: the method of that
        /// name of the site's controller service named service (as Solution for
        /// SolutionControllerService), called with the request's args values.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetData(string service, string method, int start, int limit)
        {
            Type serviceType = GetType().Assembly.GetTypes().Single(type => type.Name == service + "ControllerService" && typeof(TrackItControllerService).IsAssignableFrom(type));
            object[] arguments = (Request.Params.GetValues("args") ?? new string[0]).Cast<object>().ToArray();
            var rows = (IList)serviceType.GetMethod(method).Invoke(Activator.CreateInstance(serviceType, this), new object[] { arguments });
            return JsonSuccessResult(new { total = rows.Count, rows = rows.Cast<object>().Skip(start).Take(limit) });
        }

        protected abstract string GetActiveGridViewName(string gridKey);
    }
}
