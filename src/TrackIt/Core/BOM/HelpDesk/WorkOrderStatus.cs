/*
 * A named work order status with a closed flag; Open and Closed are shared instances, and callers
 * can still build other statuses with any name and flag.
 */
namespace TrackIt.Core.BOM.HelpDesk
{
    public class WorkOrderStatus
    {
        public static readonly WorkOrderStatus Open = new WorkOrderStatus("Open", false);
        public static readonly WorkOrderStatus Closed = new WorkOrderStatus("Closed", true);

        public WorkOrderStatus(string name, bool isClosed)
        {
            Name = name;
            IsClosed = isClosed;
        }

        public string Name { get; private set; }

        public bool IsClosed { get; private set; }
    }
}
