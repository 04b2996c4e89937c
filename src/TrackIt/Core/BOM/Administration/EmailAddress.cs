/*
 * Wraps one email address; each User creates its own at construction.
 */
namespace TrackIt.Core.BOM.Administration
{
    public class EmailAddress
    {
        public string Address { get; set; }
    }
}
