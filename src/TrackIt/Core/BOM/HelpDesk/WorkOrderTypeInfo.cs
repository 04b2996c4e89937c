/*
 * Names a work order type, subtype or category; the name is fixed at construction.
 */
namespace TrackIt.Core.BOM.HelpDesk
{
    public class WorkOrderTypeInfo
    {
        public WorkOrderTypeInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
