/*
 * Creates an Administration for the given credentials, a new instance on every call.
 */
using TrackIt.Core.Credential;

namespace TrackIt.Business.Administration
{
    public static class AdministrationFactory
    {
        public static Administration GetInstance(SecurityCredentials credentials)
        {
            return new Administration(credentials);
        }
    }
}
