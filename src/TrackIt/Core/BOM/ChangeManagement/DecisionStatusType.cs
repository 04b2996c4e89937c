/*
 * Stages of a reviewer's decision; only Approved and Rejected count as decided.
 */
namespace TrackIt.Core.BOM.ChangeManagement
{
    public enum DecisionStatusType
    {
        Pending,
        InformationRequested,
        Approved,
        Rejected
    }
}
