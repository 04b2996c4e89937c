/*
 * The error SessionManagement throws when a login name or password does not match.
 */
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Security
{
    public class AuthenticationException : TrackItException
    {
        public AuthenticationException(SecurityErrorCode errorCode)
            : base(errorCode)
        {
        }
    }
}
