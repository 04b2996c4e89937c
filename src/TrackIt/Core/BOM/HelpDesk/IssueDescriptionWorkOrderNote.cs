/*
 * A note type set apart by its class; WorkOrder lists these in IssueDescriptionNotes.
 */
namespace TrackIt.Core.BOM.HelpDesk
{
    public class IssueDescriptionWorkOrderNote : WorkOrderNote
    {
        public IssueDescriptionWorkOrderNote(string createdBy)
            : base(createdBy)
        {
        }
    }
}
