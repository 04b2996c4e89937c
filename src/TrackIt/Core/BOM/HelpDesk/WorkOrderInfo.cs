/*
 * A light view of a work order that holds only its summary.
 */
namespace TrackIt.Core.BOM.HelpDesk
{
    public class WorkOrderInfo
    {
        public string Summary { get; set; }
    }
}
