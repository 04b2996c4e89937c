using System;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// An error with a code; the message is the code's default message formatted with the
    /// arguments.
    /// </summary>
    public class TrackItException : Exception
    {
        public TrackItException(ErrorCode errorCode, params object[] arguments)
            : this(null, errorCode, arguments)
        {
        }

        public TrackItException(Exception innerException, ErrorCode errorCode, params object[] arguments)
            : base(string.Format(errorCode.DefaultMessage, arguments), innerException)
        {
            ErrorCode = errorCode;
        }

        public ErrorCode ErrorCode { get; private set; }

        public ErrorMessage ErrorMessage
        {
            get { return new ErrorMessage(Message); }
        }
    }
}
