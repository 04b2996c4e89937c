/*
 * A work order of the incident kind; it adds nothing to WorkOrder.
 */
namespace TrackIt.Core.BOM.HelpDesk
{
    public class Incident : WorkOrder
    {
    }
}
