/*
 * Login error codes; the attribute on each field gives the message that ErrorCode.DefaultMessage
 * finds by reflection.
 */
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Security
{
    public sealed class SecurityErrorCode : ErrorCode
    {
        private SecurityErrorCode(string code)
            : base(code)
        {
        }

        [DefaultErrorMessage("The login name or password is not valid.")]
        public static readonly SecurityErrorCode InvalidLoginInformation = new SecurityErrorCode("Core.Security.001");
    }
}
