using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.Framework.Mvc
{
    /// <summary>
    /// Work that a controller hands to a service of its own.
    /// </summary>
    public class TrackItControllerService
    {
        public TrackItControllerService(TrackItController controller)
        {
            Controller = controller;
        }

        public TrackItController Controller { get; private set; }

        public DBSession DatabaseSession
        {
            get { return Controller.DatabaseSession; }
        }
    }
}
