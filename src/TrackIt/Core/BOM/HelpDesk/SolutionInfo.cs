/*
 * Base of Solution, holding only whether the solution is private.
 */
namespace TrackIt.Core.BOM.HelpDesk
{
    public class SolutionInfo
    {
        public bool IsPrivate { get; set; }
    }
}
