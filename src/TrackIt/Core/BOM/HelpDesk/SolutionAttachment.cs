/*
 * Name and size of a file attached to a solution.
 */
namespace TrackIt.Core.BOM.HelpDesk
{
    public class SolutionAttachment
    {
        public string Name { get; set; }

        public long Size { get; set; }
    }
}
