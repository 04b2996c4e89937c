// Stand-in for the product's licence validation, which can't be had here. It always refuses:
// validation throws LicensingException, and the license it gives licenses no item.
using System;

namespace TrackIt.Core.Licensing
{
    public class Licensing : IDisposable
    {
        public License GetLicenseInfo()
        {
            throw new LicensingException(LicensingErrorCode.NoValidLicense);
        }

        public License GetLicense()
        {
            return new License();
        }

        public void Dispose()
        {
        }
    }
}
