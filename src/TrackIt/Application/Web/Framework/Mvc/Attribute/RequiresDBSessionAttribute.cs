using System.Web.Mvc;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.Framework.Mvc.Attribute
{
    /// <summary>
    /// Opens the controller's database session for the signed-in client before the action, and
    /// closes it after the result, or after the action when it fails. Without a valid client
    /// session the action answers the JSON error.
    /// </summary>
    public class RequiresDBSessionAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var controller = (TrackItController)filterContext.Controller;
            if (controller.ClientSession == null || !controller.ClientSession.IsValid())
            {
                throw new JsonActionException(WebErrorCode.SessionEnded);
            }
            controller.DatabaseSession = DBSession.OpenNew(controller.ClientCredentials);
        }

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            if (filterContext.Exception != null)
            {
                Close(filterContext);
            }
        }

        public override void OnResultExecuted(ResultExecutedContext filterContext)
        {
            Close(filterContext);
        }

        private static void Close(ControllerContext filterContext)
        {
            DBSession session = ((TrackItController)filterContext.Controller).DatabaseSession;
            if (session != null)
            {
                session.Close();
            }
        }
    }
}
