/*
 * Self-service web application class. Its only member sets ApplicationName to "SelfServiceWeb";
 * everything else comes from TrackItMvcApplication.
 */
using System.Resources;
using System.Web.Mvc;
using System.Web.Routing;
using TrackIt.Application.Web.Base.Mvc;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Business.ChangeManagement;
using TrackIt.Business.HelpDesk;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.SelfService;
using TrackIt.Application.Web.SelfService.Controllers;

namespace TrackIt.Application.Web.SelfService
{
    public class SelfServiceMvcApplication : TrackItMvcApplication
    {
        /// <summary>
        /// Internal name used for the Track-It! web application.
        /// </summary>
        protected override string ApplicationName
        {
            get
            {
                // A fixed literal, so the name never depends on host or configuration.
                return "SelfServiceWeb";
            }
        }
    }
}
