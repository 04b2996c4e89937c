/*
 * Wraps one phone or fax number; User and Requestor each create their own.
 */
namespace TrackIt.Core.BOM.Administration
{
    public class PhoneNumber
    {
        public string Number { get; set; }
    }
}
