/*
 * Reads requests for change with their reviewer decisions and notes, and records a reviewer's
 * decision, after which the request may move to approved or rejected. The three public decision
 * methods differ only in the status they pass to Decide. Decide updates the decision and adds an
 * optional note. It then rereads the whole request through ReadRequestForChange and counts the
 * active decisions to settle the request's status.
 */
using System;
using System.Data;
using System.Linq;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.ChangeManagement
{
    /// <summary>
    /// Requests for change and their reviewers' decisions.
    /// </summary>
    public class ChangeManagement : IDisposable
    {
        private readonly SecurityCredentials _credentials;

        public ChangeManagement(SecurityCredentials credentials)
        {
            _credentials = credentials;
        }

        /// <summary>
        /// The active decisions that wait on the reviewer, of requests that are still open.
        /// </summary>
        public int GetViewableDecisionCountForReviewer(DBSession session, int reviewerId)
        {
            // count(*) comes back boxed as a 64-bit integer, so it is unboxed to long first and
            // then narrowed; unboxing it straight to int would throw InvalidCastException. The
            // request part of the filter matches the one Decide uses.
            return (int)(long)session.Execute(
                "SELECT count(*) FROM decisions d JOIN requests_for_change r ON r.id = d.request_for_change_id " +
                "WHERE d.reviewer_id = @p0 AND d.is_active AND d.status IN (0, 1) AND r.status = 0 AND NOT r.is_cancelled",
                reviewerId);
        }

        public RequestForChange GetRequestForChange(DBSession session, int id)
        {
            // Throws RequestForChangeNotFoundException when no row has this id.
            return ReadRequestForChange(session, "id", id);
        }

        public RequestForChange GetRequestForChange(DBSession session, WorkOrder workOrder)
        {
            // Looks up by the order's id in work_order_id, so the exception then carries the work
            // order id, not a request id.
            return ReadRequestForChange(session, "work_order_id", workOrder.Id);
        }

        public void RequestInformation(DBSession session, int decisionId, int reviewerId, string principalName, string noteText)
        {
            // The information-requested status counts neither as an approval nor as a rejection in
            // Decide's tally.
            Decide(session, decisionId, reviewerId, principalName, noteText, DecisionStatusType.InformationRequested);
        }

        public void ApproveRequestForChange(DBSession session, int decisionId, int reviewerId, string principalName, string noteText)
        {
            Decide(session, decisionId, reviewerId, principalName, noteText, DecisionStatusType.Approved);
        }

        public void RejectRequestForChange(DBSession session, int decisionId, int reviewerId, string principalName, string noteText)
        {
            Decide(session, decisionId, reviewerId, principalName, noteText, DecisionStatusType.Rejected);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The reviewer's active decision on an open request takes the status, with the note when
        /// one is given. The request is then approved once it has the approvals that its workflow
        /// needs (every active reviewer's, or the required number), and rejected once too few
        /// reviewers are left to give them.
        /// </summary>
        private void Decide(DBSession session, int decisionId, int reviewerId, string principalName, string noteText, DecisionStatusType status)
        {
            // The update matches only when the decision belongs to this reviewer, is active, and
            // its request is open and not cancelled. RETURNING hands back the request id for the
            // recount below.
            object requestForChangeId = session.ExecuteChange(
                "UPDATE decisions d SET status = @p2 FROM requests_for_change r WHERE d.id = @p0 AND d.reviewer_id = @p1 AND d.is_active " +
                "AND r.id = d.request_for_change_id AND r.status = 0 AND NOT r.is_cancelled RETURNING d.request_for_change_id",
                decisionId, reviewerId, (int)status);
            // A null result means no row matched. A wrong reviewer, an inactive decision and a
            // closed or cancelled request are therefore all reported as a missing decision.
            if (requestForChangeId == null)
            {
                throw new ObjectNotFoundException("Decision", decisionId);
            }
            if (noteText != null)
            {
                // The note's category is the new status, so each note records which decision it
                // came with. An empty string is still stored; only null skips the note.
                session.ExecuteChange("INSERT INTO decision_notes (decision_id, category, text, created_by) VALUES (@p0, @p1, @p2, @p3)", decisionId, (int)status, noteText, principalName);
            }
            // The request is read after the update so that the counts below already include this
            // decision's new status.
            RequestForChange requestForChange = GetRequestForChange(session, (int)requestForChangeId);
            var activeDecisions = requestForChange.Decisions.Where(decision => decision.IsActive).ToList();
            // Only active decisions count. Example: with AllReviewers and three active decisions,
            // all three must approve. With any other workflow and RequiredNumberOfApprovals of 2,
            // two approvals are enough however many reviewers there are.
            int required = requestForChange.ApprovalWorkflow == ApprovalWorkflowType.AllReviewers ? activeDecisions.Count : requestForChange.RequiredNumberOfApprovals;
            // Example with required 2: Approved, Approved, InformationRequested approves the
            // request. With Approved, Rejected, Rejected only one decision is not rejected, and 1
            // is below 2, so the next branch rejects it. With Approved and two
            // InformationRequested, neither branch applies and the request stays open.
            if (activeDecisions.Count(decision => decision.Status == DecisionStatusType.Approved) >= required)
            {
                session.ExecuteChange("UPDATE requests_for_change SET status = @p1 WHERE id = @p0", requestForChange.Id, (int)RequestForChangeStatusType.Approved);
            }
            else if (activeDecisions.Count(decision => decision.Status != DecisionStatusType.Rejected) < required)
            {
                session.ExecuteChange("UPDATE requests_for_change SET status = @p1 WHERE id = @p0", requestForChange.Id, (int)RequestForChangeStatusType.Rejected);
            }
        }

        /// <summary>
        /// keyColumn is placed into the SQL text itself, so it must be a column name. Both callers
        /// pass a fixed one, and the key value goes in as a parameter. Only the first matching row
        /// is used.
        /// </summary>
        private static RequestForChange ReadRequestForChange(DBSession session, string keyColumn, int key)
        {
            DataTable rows = session.Query("SELECT * FROM requests_for_change WHERE " + keyColumn + " = @p0", key);
            if (rows.Rows.Count == 0)
            {
                throw new RequestForChangeNotFoundException(key);
            }
            DataRow row = rows.Rows[0];
            // The as casts turn a DBNull due date or instructions into null. The other columns are
            // cast directly and must not be null.
            var requestForChange = new RequestForChange
            {
                Id = (int)row["id"],
                WorkOrderId = (int)row["work_order_id"],
                ApprovalWorkflow = (ApprovalWorkflowType)(int)row["approval_workflow"],
                RequiredNumberOfApprovals = (int)row["required_number_of_approvals"],
                DueDate = row["due_date"] as DateTime?,
                Instructions = row["instructions"] as string,
                Status = (RequestForChangeStatusType)(int)row["status"],
                IsCancelled = (bool)row["is_cancelled"]
            };
            // The inner join with users leaves out any decision whose reviewer has no users row.
            // Decisions come in id order, each reviewer built with only id and full name.
            foreach (DataRow decisionRow in session.Query("SELECT d.*, u.full_name FROM decisions d JOIN users u ON u.id = d.reviewer_id WHERE d.request_for_change_id = @p0 ORDER BY d.id", requestForChange.Id).Rows)
            {
                // Each decision points back to the same request object it is added to.
                var decision = new Decision
                {
                    Id = (int)decisionRow["id"],
                    RequestForChange = requestForChange,
                    DecisionReviewer = new User { Id = (int)decisionRow["reviewer_id"], FullName = (string)decisionRow["full_name"] },
                    Status = (DecisionStatusType)(int)decisionRow["status"],
                    IsActive = (bool)decisionRow["is_active"]
                };
                // One extra query per decision loads its notes, in id order.
                foreach (DataRow noteRow in session.Query("SELECT * FROM decision_notes WHERE decision_id = @p0 ORDER BY id", decision.Id).Rows)
                {
                    decision.Notes.Add(new DecisionNote
                    {
                        Category = (DecisionStatusType)(int)noteRow["category"],
                        Text = noteRow["text"] as string,
                        CreatedBy = (string)noteRow["created_by"],
                        CreatedDate = (DateTime)noteRow["created_date"]
                    });
                }
                requestForChange.Decisions.Add(decision);
            }
            return requestForChange;
        }
    }
}
