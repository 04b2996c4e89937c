/*
 * Describes a user: identity, contacts, organisation, user-defined fields, language, self-service
 * login and lock state. The constructor creates the phone, fax, email, self-service and field
 * objects, which callers cannot replace, so they are never null; Location, Department and
 * DepartmentNumber are left null.
 */
using TrackIt.Core.BOM;

namespace TrackIt.Core.BOM.Administration
{
    public class User
    {
        public User()
        {
            Phone = new PhoneNumber();
            Fax = new PhoneNumber();
            Email = new EmailAddress();
            SelfService = new SelfServiceInfo();
            UserDefinedFields = new UserDefinedFieldCollection();
            // Each user gets two empty String slots; no other field type has an entry, so indexing
            // one throws KeyNotFoundException.
            UserDefinedFields.AddSlots(UserDefinedFieldType.String, 2);
        }

        public int Id { get; set; }

        public string FullName { get; set; }

        public string Title { get; set; }

        public string EmployeeId { get; set; }

        public PhoneNumber Phone { get; private set; }

        public PhoneNumber Fax { get; private set; }

        public EmailAddress Email { get; private set; }

        public Location Location { get; set; }

        public Department Department { get; set; }

        public DepartmentNumber DepartmentNumber { get; set; }

        public UserDefinedFieldCollection UserDefinedFields { get; private set; }

        public LanguagePreference LanguagePreference { get; set; }

        public SelfServiceInfo SelfService { get; private set; }

        /// <summary>
        /// After a lock request: whether this principal holds the lock; else LockedBy names the
        /// holder.
        /// </summary>
        public bool WasLocked { get; set; }

        public string LockedBy { get; set; }
    }
}
