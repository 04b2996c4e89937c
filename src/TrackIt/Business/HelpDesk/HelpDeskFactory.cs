/*
 * Creates a HelpDesk for the given credentials, a new instance per call.
 */
using TrackIt.Core.Credential;

namespace TrackIt.Business.HelpDesk
{
    public static class HelpDeskFactory
    {
        public static HelpDesk GetInstance(SecurityCredentials credentials)
        {
            return new HelpDesk(credentials);
        }
    }
}
