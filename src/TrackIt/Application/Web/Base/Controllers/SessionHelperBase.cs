/*
 * Stores and reads the signed-in User in the owning controller's HTTP session under one fixed key,
 * looked up again on each access.
 */
using System.Web;
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// What the site keeps in the HTTP session for the signed-in user.
    /// </summary>
    public class SessionHelperBase
    {
        private const string UserSessionKey = "__User__";

        private readonly TrackItController _controller;

        public SessionHelperBase(TrackItController controller)
        {
            _controller = controller;
        }

        public User User
        {
            // Null until a user is set, and TrackItController.Localizer then falls back to the
            // default language.
            get { return (User)Session[UserSessionKey]; }
            set { Session[UserSessionKey] = value; }
        }

        protected HttpSessionStateBase Session
        {
            get { return _controller.Session; }
        }
    }
}
