using TrackIt.Application.Web.Base.Controllers;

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
    }
}
