/*
 * Gives a new SessionManagement on each call; its open sessions are static and so are shared.
 */
namespace TrackIt.Core.SessionManagement
{
    public static class SessionManagementFactory
    {
        public static SessionManagement GetInstance()
        {
            return new SessionManagement();
        }
    }
}
