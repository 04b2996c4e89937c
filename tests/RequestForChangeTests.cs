/*
 * Tests of HelpDeskController's request-for-change actions, run as the signed-in user jdoe. Each
 * test starts from one work order, one request for change on it, two decisions on that request
 * (one for jdoe, one for the other user) and one note on the other user's decision. The tests read
 * the JSON that the actions return and also check the tables directly. Deleting jdoe's decision
 * partway through a test shows which answers depend on the caller being one of the request's
 * reviewers.
 */
using System.Web.Mvc;
using TrackIt.Application.Web.SelfService.Controllers;
using TrackIt.Business.ChangeManagement;
using TrackIt.Core.DataAccess;
using Xunit;

namespace TrackIt.Application.Web.SelfService.Tests
{
    public class RequestForChangeTests
    {
        /// <summary>
        /// Field initializers run in declaration order and before the constructor body, so creating
        /// the TestSite empties the database before the two TestUsers.Add calls below insert their
        /// users.
        /// </summary>
        private readonly TestSite _site = new TestSite();
        private readonly int _userId = TestUsers.Add("jdoe");
        private readonly int _otherUserId = TestUsers.Add("other", fullName: "Other User");
        private readonly int _workOrderId;
        private readonly int _requestForChangeId;
        private readonly int _decisionId;
        private readonly int _otherDecisionId;

        public RequestForChangeTests()
        {
            // Only the TASKS and SOLUTION inserts pass a third argument, the name of the table's
            // id column.
            _workOrderId = Database.Insert("TASKS", new { summary = "New server", requestor_id = _otherUserId }, "WOID");
            _requestForChangeId = Database.Insert("requests_for_change", new { work_order_id = _workOrderId, instructions = "Check the budget" });
            _decisionId = Database.Insert("decisions", new { request_for_change_id = _requestForChangeId, reviewer_id = _userId });
            _otherDecisionId = Database.Insert("decisions", new { request_for_change_id = _requestForChangeId, reviewer_id = _otherUserId });
            // Category 1 is the category that RequestMoreInformation writes, and the first test
            // expects this note's label to start with "Information Requested, ".
            Database.Insert("decision_notes", new { decision_id = _otherDecisionId, category = 1, text = "Which model?", created_by = "other" });
            // Signing in comes after the inserts because it looks up the jdoe user row.
            _site.SignIn("jdoe");
        }

        [Fact]
        public void GetRequestForChangeDecisionGivesTheReviewersDecisionElseClosed()
        {
            var decision = _site.InvokeJson<HelpDeskController>("GetRequestForChangeDecision", new { requestForChangeId = _requestForChangeId })["data"];
            // requestForChangeId + 1 matches no row, so this call checks the missing-request
            // answer.
            var missing = _site.InvokeJson<HelpDeskController>("GetRequestForChangeDecision", new { requestForChangeId = _requestForChangeId + 1 })["data"];
            // Once jdoe's decision is deleted, the request still exists but jdoe no longer reviews
            // it, and the action answers the same way as for a missing request.
            Database.Execute("DELETE FROM decisions WHERE reviewer_id = " + _userId);
            var noDecision = _site.InvokeJson<HelpDeskController>("GetRequestForChangeDecision", new { requestForChangeId = _requestForChangeId })["data"];

            Assert.Equal(_decisionId, (int)decision["DecisionId"]);
            Assert.Equal("New server", (string)decision["WorkOrderSummary"]);
            Assert.Equal("Check the budget", (string)decision["Instructions"]);
            Assert.Equal("Pending", (string)decision["RequestForChangeLocalizedStatus"]);
            Assert.Equal("Other User", (string)decision["ReviewerStatuses"]["Fields"][1]["Label"]);
            Assert.Equal("Which model?", (string)decision["ReviewerNotes"][0]["Fields"][0]["Value"]);
            Assert.StartsWith("Information Requested, ", (string)decision["ReviewerNotes"][0]["Fields"][0]["Label"]);
            Assert.True((bool)missing["requestClosed"]);
            Assert.True((bool)noDecision["requestClosed"]);
        }

        [Fact]
        public void TheRequestsWorkOrderIsOnlyForItsReviewers()
        {
            var order = _site.InvokeJson<HelpDeskController>("GetRequestForChangeWorkOrder", new { id = _workOrderId })["data"];
            // The print action returns HTML content rather than JSON, so its result is read as a
            // ContentResult.
            string print = ((ContentResult)TestSite.Invoke(_site.Request<HelpDeskController>(new { id = _workOrderId }), "PrintRequestForChangeWorkOrder")).Content;
            Database.Execute("DELETE FROM decisions WHERE reviewer_id = " + _userId);
            var refused = _site.InvokeJson<HelpDeskController>("GetRequestForChangeWorkOrder", new { id = _workOrderId });
            // After the decision is deleted, the JSON action refuses with error code 017, while
            // the print action returns HTML that contains code 031.
            string refusedPrint = ((ContentResult)TestSite.Invoke(_site.Request<HelpDeskController>(new { id = _workOrderId }), "PrintRequestForChangeWorkOrder")).Content;

            Assert.Equal("New server", (string)order["Fields"][0]["Value"]);
            Assert.Contains("<embed", print);
            Assert.Equal("Web.SelfService.017", (string)refused["error"]["code"]);
            Assert.Contains("Web.SelfService.031", refusedPrint);
        }

        [Fact]
        public void DecisionsMoveTheRequestAsItsWorkflowSays()
        {
            // Asking for information stores status 2 on jdoe's decision and adds a category 1 note
            // to it, as the first assertion below checks. The decision is still counted as
            // viewable afterwards.
            var information = _site.InvokeJson<HelpDeskController>("RequestMoreInformation", new { decisionId = _decisionId, noteText = "Which floor?" });
            Assert.Equal(1, ViewableDecisions());
            // Under the default workflow, one approval leaves the request at status 0 while the
            // other reviewer's decision is still open.
            _site.InvokeJson<HelpDeskController>("ApproveRequestForChange", new { decisionId = _decisionId, noteText = "" });
            string afterOneApproval = RequestStatus();
            // jdoe is still signed in here, so rejecting the other user's decision is refused with
            // code 024.
            var notMine = _site.InvokeJson<HelpDeskController>("RejectRequestForChange", new { decisionId = _otherDecisionId, noteText = "No" });
            _site.SignIn("other");
            // The other reviewer's own rejection moves the request to status 2, and jdoe then has
            // no viewable decisions left.
            _site.InvokeJson<HelpDeskController>("RejectRequestForChange", new { decisionId = _otherDecisionId, noteText = "Too costly" });

            Assert.True((bool)information["success"]);
            Assert.Equal("2|1|Which floor?", Database.Scalar("SELECT concat_ws('|', d.status, n.category, n.text) FROM decisions d JOIN decision_notes n ON n.decision_id = d.id WHERE d.id = " + _decisionId));
            Assert.Equal("0", afterOneApproval);
            Assert.Equal("Web.SelfService.024", (string)notMine["error"]["code"]);
            Assert.Equal("2", RequestStatus());
            Assert.Equal(0, ViewableDecisions());
        }

        [Fact]
        public void TheRequiredNumberOfApprovalsApprovesTheRequest()
        {
            // Neither statement has a WHERE clause, which works because the constructor inserts
            // exactly one request. With workflow 1 and one required approval, jdoe's approval
            // alone should move the request to status 1.
            Database.Execute("UPDATE requests_for_change SET approval_workflow = 1, required_number_of_approvals = 1");

            _site.InvokeJson<HelpDeskController>("ApproveRequestForChange", new { decisionId = _decisionId, noteText = "Fine" });

            Assert.Equal("1", RequestStatus());
        }

        private string RequestStatus()
        {
            // There is exactly one requests_for_change row per test, so no filter is needed.
            return Database.Scalar("SELECT status FROM requests_for_change").ToString();
        }

        private int ViewableDecisions()
        {
            // The database session is opened with no credentials, and the factory is given none.
            using (DBSession session = DBSession.OpenNew(null).Connect())
            {
                return ChangeManagementFactory.GetInstance(null).GetViewableDecisionCountForReviewer(session, _userId);
            }
        }
    }
}
