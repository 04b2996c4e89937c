/*
 * How a request for change is approved: by every reviewer, or by a set count.
 */
namespace TrackIt.Core.BOM.ChangeManagement
{
    public enum ApprovalWorkflowType
    {
        AllReviewers,
        RequiredNumberOfApprovals
    }
}
