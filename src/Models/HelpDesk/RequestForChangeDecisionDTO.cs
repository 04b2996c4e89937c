/*
 * Flattens one reviewer's Decision and the RequestForChange it belongs to into read-only
 * properties for display. The constructor copies the decision's own state first, then the
 * request's workflow, due date, status and approval count. It takes the work order summary from
 * the caller, because the request only supplies the work order id. It finishes by building the
 * notes list and a reviewer-to-status record from the decisions on the same request.
 */
using System;
using TrackIt.Application.Web.Base.Models.Report;
using TrackIt.Core.BOM.ChangeManagement;

namespace TrackIt.Application.Web.SelfService.Models.HelpDesk
{
    public class RequestForChangeDecisionDTO
    {
        #region Constructors

        /// <summary>
        /// Dereferences decision.DecisionReviewer and decision.RequestForChange, so both must be
        /// set.
        /// </summary>
        public RequestForChangeDecisionDTO(Decision decision, string workOrderSummary)
        {
            DecisionId = decision.Id;
            DecisionIsActive = decision.IsActive;
            DecisionIsDecided = decision.IsDecided;
            DecisionLocalizedStatus = decision.LocalizedStatus;
            DecisionStatus = decision.Status;
            DecisionReviewerUserId = decision.DecisionReviewer.Id;
            DecisionReviewerFullName = decision.DecisionReviewerFullName;
            RequestForChangeId = decision.RequestForChange.Id;
            ApprovalWorkflow = decision.RequestForChange.ApprovalWorkflow;
            DueDate = decision.RequestForChange.DueDate;
            Instructions = decision.RequestForChange.Instructions;
            RequestForChangeIsCancelled = decision.RequestForChange.IsCancelled;
            RequestForChangeIsDecided = decision.RequestForChange.IsDecided;
            LocalizedApprovalWorkflow = decision.RequestForChange.LocalizedApprovalWorkflow;
            RequestForChangeLocalizedStatus = decision.RequestForChange.LocalizedStatus;
            RequestForChangeStatus = decision.RequestForChange.Status;
            WorkOrderId = decision.RequestForChange.WorkOrderId;
            RequiredNumberOfApprovals = decision.RequestForChange.RequiredNumberOfApprovals;
            WorkOrderSummary = workOrderSummary;

            // ReviewerNotes keeps only the request's decisions that have notes; ReviewerStatuses
            // is keyed by the request id and filled in the loop below.
            ReviewerNotes = new ReviewerNotes(decision.RequestForChange);
            ReviewerStatuses = new PrintRecordData(decision.RequestForChange.Id);

            // Makes one Add call per decision on the request, in collection order, pairing the
            // reviewer's full name with the localized status; the decision passed in appears only
            // if the request's collection contains it.
            foreach (var currentDecision in decision.RequestForChange.Decisions)
            {
                ReviewerStatuses.Add(currentDecision.DecisionReviewerFullName, currentDecision.LocalizedStatus);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Properties have private setters, so values stay as the constructor left them.
        /// </summary>
        public ApprovalWorkflowType ApprovalWorkflow { get; private set; }

        public DecisionCollection Decisions { get; private set; }

        public DateTime? DueDate { get; private set; }

        public int RequestForChangeId { get; private set; }

        public string Instructions { get; private set; }

        public bool RequestForChangeIsCancelled { get; private set; }

        public bool RequestForChangeIsDecided { get; private set; }

        public string LocalizedApprovalWorkflow { get; private set; }

        public string RequestForChangeLocalizedStatus { get; private set; }

        public RequestForChangeStatusType RequestForChangeStatus { get; private set; }

        public int WorkOrderId { get; private set; }

        public string WorkOrderSummary { get; private set; }

        public int RequiredNumberOfApprovals { get; private set; }

        public int DecisionId { get; private set; }

        public int DecisionReviewerUserId { get; private set; }

        public string DecisionReviewerFullName { get; private set; }

        public bool DecisionIsActive { get; private set; }

        public bool DecisionIsDecided { get; private set; }

        public string DecisionLocalizedStatus { get; private set; }

        public DecisionStatusType DecisionStatus { get; private set; }

        public PrintRecordData ReviewerStatuses { get; private set; }

        public ReviewerNotes ReviewerNotes { get; private set; }
        #endregion
    }
}
