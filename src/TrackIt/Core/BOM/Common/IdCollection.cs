/*
 * A list of ids built by copying a given sequence; it has no empty constructor.
 */
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Common
{
    public class IdCollection : List<int>
    {
        public IdCollection(IEnumerable<int> ids)
            : base(ids)
        {
        }
    }
}
