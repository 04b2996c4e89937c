/*
 * Outcome of a request for change; anything but Pending counts as decided.
 */
namespace TrackIt.Core.BOM.ChangeManagement
{
    public enum RequestForChangeStatusType
    {
        Pending,
        Approved,
        Rejected
    }
}
