/*
 * Wraps a department name; a user's Department starts null until set.
 */
namespace TrackIt.Core.BOM.Administration
{
    public class Department
    {
        public string Name { get; set; }
    }
}
