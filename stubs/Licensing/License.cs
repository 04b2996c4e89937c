// Part of the licence stand-in (see Licensing.cs): a license that names no licensee and licenses
// no item.
namespace TrackIt.Core.Licensing
{
    public class License
    {
        public string CompanyName
        {
            get { return null; }
        }

        public bool IsItemLicensed(LicenseItemName itemName)
        {
            return false;
        }
    }
}
