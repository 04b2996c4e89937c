using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A file of a work order, kept in file storage; a new one has id 0 until the order is stored.
    /// </summary>
    public class WorkOrderAttachment
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int Size { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string LastModifiedBy { get; set; }

        public DateTime LastModifiedDate { get; set; }
    }
}
