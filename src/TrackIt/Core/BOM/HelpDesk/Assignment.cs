/*
 * A work order of the assignment kind; it adds nothing to WorkOrder.
 */
namespace TrackIt.Core.BOM.HelpDesk
{
    public class Assignment : WorkOrder
    {
    }
}
