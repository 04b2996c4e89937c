/*
 * Names a technician; the name is fixed at construction, while the id can be set later.
 */
namespace TrackIt.Core.BOM.Administration
{
    public class TechnicianInfo
    {
        public TechnicianInfo(string name)
        {
            Name = name;
        }

        public int Id { get; set; }

        public string Name { get; private set; }
    }
}
