/*
 * Holds a request for change: its work order, approval workflow and required count, due date,
 * instructions, status and reviewers' decisions. Both localized properties turn an enum member's
 * name into words on each read. The decisions collection is made at construction and cannot be
 * replaced from outside.
 */
using System;
using TrackIt.Utility.Common;

namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// A change that waits on its reviewers' decisions; its approval workflow says how many
    /// approvals decide it.
    /// </summary>
    public class RequestForChange
    {
        public RequestForChange()
        {
            Decisions = new DecisionCollection();
        }

        public int Id { get; set; }

        public int WorkOrderId { get; set; }

        public ApprovalWorkflowType ApprovalWorkflow { get; set; }

        public string LocalizedApprovalWorkflow
        {
            get { return StringUtility.ToWords(ApprovalWorkflow.ToString()); }
        }

        public int RequiredNumberOfApprovals { get; set; }

        public DateTime? DueDate { get; set; }

        public string Instructions { get; set; }

        public RequestForChangeStatusType Status { get; set; }

        public string LocalizedStatus
        {
            get { return StringUtility.ToWords(Status.ToString()); }
        }

        public bool IsCancelled { get; set; }

        public bool IsDecided
        {
            // Any status but Pending counts, so Approved and Rejected both do; IsCancelled is
            // separate and does not affect this.
            get { return Status != RequestForChangeStatusType.Pending; }
        }

        public DecisionCollection Decisions { get; private set; }
    }
}
