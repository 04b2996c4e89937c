/*
 * Wraps ASP.NET forms authentication, so callers set or clear the authentication cookie through an
 * instance instead of the static API.
 */
using System.Web.Security;

namespace TrackIt.Application.Web.Base.Controllers
{
    public class FormsAuthenticationService
    {
        public void SignIn(string userName, bool createPersistentCookie)
        {
            FormsAuthentication.SetAuthCookie(userName, createPersistentCookie);
        }

        public void SignOut()
        {
            FormsAuthentication.SignOut();
        }
    }
}
