/*
 * Defines the shared web base's error codes as fixed instances. Because the constructor is
 * private, only the codes declared here exist, each with its default message set in an attribute.
 */
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Application.Web.Framework.Common
{
    /// <summary>
    /// Error codes of the shared web base.
    /// </summary>
    public sealed class WebErrorCode : ErrorCode
    {
        private WebErrorCode(string code)
            : base(code)
        {
        }

        [DefaultErrorMessage("An unexpected error occurred.")]
        public static readonly WebErrorCode UnexpectedError = new WebErrorCode("Web.Base.001");

        [DefaultErrorMessage("Your session has ended. Please log in again.")]
        public static readonly WebErrorCode SessionEnded = new WebErrorCode("Web.Base.002");
    }
}
