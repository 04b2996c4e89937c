/*
 * A named list of strings with no members beyond List<string>.
 */
using System.Collections.Generic;

namespace TrackIt.Utility.Common
{
    public class StringList : List<string>
    {
    }
}
