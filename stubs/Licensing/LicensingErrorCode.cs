// Part of the licence stand-in (see Licensing.cs).
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Licensing
{
    public sealed class LicensingErrorCode : ErrorCode
    {
        private LicensingErrorCode(string code)
            : base(code)
        {
        }

        [DefaultErrorMessage("No valid license was found for this product.")]
        public static readonly LicensingErrorCode NoValidLicense = new LicensingErrorCode("Core.Licensing.001");
    }
}
