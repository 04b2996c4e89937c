/*
 * Wraps a department number as a string; a user's starts null.
 */
namespace TrackIt.Core.BOM.Administration
{
    public class DepartmentNumber
    {
        public string Number { get; set; }
    }
}
