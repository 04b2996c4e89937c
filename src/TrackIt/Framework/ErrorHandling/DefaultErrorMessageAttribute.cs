/*
 * Marks an error code field with its message format, which ErrorCode.DefaultMessage reads and
 * TrackItException fills with string.Format.
 */
using System;

namespace TrackIt.Framework.ErrorHandling
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DefaultErrorMessageAttribute : Attribute
    {
        public DefaultErrorMessageAttribute(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
