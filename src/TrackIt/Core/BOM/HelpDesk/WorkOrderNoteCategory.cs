/*
 * A note category known here only by its localized description.
 */
namespace TrackIt.Core.BOM.HelpDesk
{
    public class WorkOrderNoteCategory
    {
        public string LocalizedDescription { get; set; }
    }
}
