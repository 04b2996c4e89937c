/*
 * Wraps a location name; a user's Location starts null until set.
 */
namespace TrackIt.Core.BOM.Administration
{
    public class Location
    {
        public string Name { get; set; }
    }
}
