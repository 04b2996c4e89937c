/*
 * Signals that no request for change matched a key, naming that key in its message.
 */
using System;

namespace TrackIt.Business.ChangeManagement
{
    public class RequestForChangeNotFoundException : Exception
    {
        public RequestForChangeNotFoundException(object key)
            : base(string.Format("No request for change was found for {0}.", key))
        {
        }
    }
}
