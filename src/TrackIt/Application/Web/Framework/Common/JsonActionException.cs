using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Application.Web.Framework.Common
{
    /// <summary>
    /// An action's failure, answered as the JSON error { code, message }.
    /// </summary>
    public class JsonActionException : TrackItException
    {
        public JsonActionException(ErrorCode errorCode, params object[] arguments)
            : base(errorCode, arguments)
        {
        }

        public JsonActionException(Exception innerException, ErrorCode errorCode, params object[] arguments)
            : base(innerException, errorCode, arguments)
        {
        }
    }
}
