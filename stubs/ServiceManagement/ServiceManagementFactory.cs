// Part of the audit agent stand-in (see ServiceManagement.cs).
using TrackIt.Core.Credential;

namespace TrackIt.Core.ServiceManagement
{
    public static class ServiceManagementFactory
    {
        public static ServiceManagement GetInstance(SecurityCredentials credentials)
        {
            return new ServiceManagement(credentials);
        }
    }
}
