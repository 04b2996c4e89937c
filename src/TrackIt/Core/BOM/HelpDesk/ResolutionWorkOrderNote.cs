/*
 * A note subclass for resolutions; it adds nothing to WorkOrderNote.
 */
namespace TrackIt.Core.BOM.HelpDesk
{
    public class ResolutionWorkOrderNote : WorkOrderNote
    {
        public ResolutionWorkOrderNote(string createdBy)
            : base(createdBy)
        {
        }
    }
}
