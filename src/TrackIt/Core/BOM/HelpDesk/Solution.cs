/*
 * A solution plus its attachment list, created empty with the object; the private flag comes from
 * SolutionInfo.
 */
using System.Collections.Generic;

namespace TrackIt.Core.BOM.HelpDesk
{
    public class Solution : SolutionInfo
    {
        public Solution()
        {
            Attachments = new List<SolutionAttachment>();
        }

        public List<SolutionAttachment> Attachments { get; private set; }
    }
}
