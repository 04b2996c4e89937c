/*
 * Creates a ChangeManagement for the given credentials, a new instance on every call.
 */
using TrackIt.Core.Credential;

namespace TrackIt.Business.ChangeManagement
{
    public static class ChangeManagementFactory
    {
        public static ChangeManagement GetInstance(SecurityCredentials credentials)
        {
            return new ChangeManagement(credentials);
        }
    }
}
