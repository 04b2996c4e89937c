/*
 * Thrown when a looked-up object is missing; with objectName User and id 5 the message is "User 5
 * does not exist."
 */
using System;

namespace TrackIt.Core.DataAccess
{
    public class ObjectNotFoundException : Exception
    {
        public ObjectNotFoundException(string objectName, object id)
            : base(string.Format("{0} {1} does not exist.", objectName, id))
        {
        }
    }
}
