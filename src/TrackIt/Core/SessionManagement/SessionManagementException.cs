/*
 * Session errors carrying any error code, with arguments that fill the code's message format.
 */
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.SessionManagement
{
    public class SessionManagementException : TrackItException
    {
        public SessionManagementException(ErrorCode errorCode, params object[] arguments)
            : base(errorCode, arguments)
        {
        }
    }
}
