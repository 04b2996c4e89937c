/*
 * Who requested a work order: the user, which may be null, and a phone number created with the
 * object.
 */
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Core.BOM.HelpDesk
{
    public class Requestor
    {
        public Requestor()
        {
            Phone = new PhoneNumber();
        }

        public User User { get; set; }

        public PhoneNumber Phone { get; private set; }
    }
}
