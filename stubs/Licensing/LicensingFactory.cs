// Part of the licence stand-in (see Licensing.cs): it always refuses.
using TrackIt.Core.Credential;

namespace TrackIt.Core.Licensing
{
    public static class LicensingFactory
    {
        public static Licensing GetInstance(SecurityCredentials credentials)
        {
            return new Licensing();
        }
    }
}
