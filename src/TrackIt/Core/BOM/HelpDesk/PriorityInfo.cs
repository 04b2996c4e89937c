/*
 * A work order priority known only by its name, fixed at construction.
 */
namespace TrackIt.Core.BOM.HelpDesk
{
    public class PriorityInfo
    {
        public PriorityInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
