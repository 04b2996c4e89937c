/*
 * Holds the data shared by incidents and assignments: summary, requestor, classification, status,
 * technicians, charge, dates, lock state, user-defined fields, notes and attachments. The
 * protected constructor creates every owned object, so the requestor, field slots, note lists and
 * attachments are never null; callers can fill them but not replace them. Status, priority, type,
 * subtype, category and technicians are plain references that stay null until set.
 */
using System;
using System.Collections.Generic;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A work order, in the TASKS table: an incident or an assignment. Notes and attachments that
    /// have no id yet are stored with it.
    /// </summary>
    public abstract class WorkOrder
    {
        protected WorkOrder()
        {
            Requestor = new Requestor();
            UserDefinedFields = new UserDefinedFieldCollection();
            // Fixed slot counts per type: 4 Date, 6 Text, 8 Lookup, 1 Numeric and 1 Int; String
            // has no entry here, unlike on User.
            UserDefinedFields.AddSlots(UserDefinedFieldType.Date, 4);
            UserDefinedFields.AddSlots(UserDefinedFieldType.Text, 6);
            UserDefinedFields.AddSlots(UserDefinedFieldType.Lookup, 8);
            UserDefinedFields.AddSlots(UserDefinedFieldType.Numeric, 1);
            UserDefinedFields.AddSlots(UserDefinedFieldType.Int, 1);
            // The three note lists are separate objects; nothing here keeps them in step, so a
            // note added to one does not appear in the others.
            Notes = new WorkOrderNoteCollection();
            IssueDescriptionNotes = new IssueDescriptionWorkOrderNoteCollection();
            IssueDescriptionAndTechnicianNotes = new WorkOrderNoteCollection();
            Attachments = new List<WorkOrderAttachment>();
        }

        public int Id { get; set; }

        public string Summary { get; set; }

        public Requestor Requestor { get; private set; }

        public int? AssetId { get; set; }

        public PriorityInfo Priority { get; set; }

        public WorkOrderTypeInfo Type { get; set; }

        public WorkOrderTypeInfo SubType { get; set; }

        public WorkOrderTypeInfo Category { get; set; }

        public WorkOrderStatus Status { get; set; }

        public bool IsClosed
        {
            // A null Status counts as open instead of throwing.
            get { return Status != null && Status.IsClosed; }
        }

        public TechnicianInfo AssignedTechnician { get; set; }

        public TechnicianInfo ClosedBy { get; set; }

        public decimal Charge { get; set; }

        public DateTime OpenDate { get; set; }

        public DateTime? EnteredCompletionDate { get; set; }

        public TechnicianInfo LastModifiedBy { get; set; }

        public DateTime? LastModifiedDate { get; set; }

        public bool WasLocked { get; set; }

        public string LockedBy { get; set; }

        public UserDefinedFieldCollection UserDefinedFields { get; private set; }

        /// <summary>
        /// Every note of the order.
        /// </summary>
        public WorkOrderNoteCollection Notes { get; private set; }

        public IssueDescriptionWorkOrderNoteCollection IssueDescriptionNotes { get; private set; }

        public WorkOrderNoteCollection IssueDescriptionAndTechnicianNotes { get; private set; }

        public List<WorkOrderAttachment> Attachments { get; private set; }
    }
}
