using System;
using TrackIt.Core.BOM.Notification;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A note of a work order; a new one has id 0 until the order is stored.
    /// </summary>
    public abstract class WorkOrderNote
    {
        protected WorkOrderNote(string createdBy)
        {
            CreatedBy = createdBy;
            CreatedDate = DateTime.Now;
        }

        public int Id { get; set; }

        public string Text { get; set; }

        public bool IsPrivate { get; set; }

        public WorkOrderNoteCategory Category { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        public MessageNoteState MessageNoteState { get; set; }
    }
}
