using TrackIt.Core.BOM.Notification;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A note of a message that the service desk sent to the requestor.
    /// </summary>
    public class EmailMessageWorkOrderNote : WorkOrderNote
    {
        public EmailMessageWorkOrderNote(string createdBy)
            : base(createdBy)
        {
        }

        public RecipientType RecipientType { get; set; }

        public bool IsTextMessage { get; set; }
    }
}
