// Part of the licence stand-in (see Licensing.cs).
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Licensing
{
    public class LicensingException : TrackItException
    {
        public LicensingException(LicensingErrorCode errorCode)
            : base(errorCode)
        {
        }
    }
}
