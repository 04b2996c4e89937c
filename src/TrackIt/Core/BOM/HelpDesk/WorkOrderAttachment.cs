using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A file of a work order, kept in file storage.
    /// </summary>
    public class WorkOrderAttachment
    {
        public string Name { get; set; }

        public int Size { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string LastModifiedBy { get; set; }

        public DateTime LastModifiedDate { get; set; }
    }
}
