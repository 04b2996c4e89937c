/*
 * A note subclass for technicians; it adds nothing to WorkOrderNote.
 */
namespace TrackIt.Core.BOM.HelpDesk
{
    public class TechnicianWorkOrderNote : WorkOrderNote
    {
        public TechnicianWorkOrderNote(string createdBy)
            : base(createdBy)
        {
        }
    }
}
