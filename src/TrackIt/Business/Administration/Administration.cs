/*
 * Reads and writes users, self-service announcements and technicians through DBSession, with SQL
 * values passed as @p0, @p1 and so on. Most methods work in the caller's open session.
 * IsUserLoginIdAvailable and AutoCreateSelfServiceUser instead open and connect their own from the
 * constructor's credentials. Every user is read through ReadUser, and PersistUser writes back the
 * same columns. A locked_by column guards editing: LockUserById claims it and PersistUser clears
 * it as it saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;

namespace TrackIt.Business.Administration
{
    public class Administration : IDisposable
    {
        /// <summary>
        /// Used only to open the sessions of the two methods that take no session.
        /// </summary>
        private readonly SecurityCredentials _credentials;

        public Administration(SecurityCredentials credentials)
        {
            _credentials = credentials;
        }

        public static class ConfigurationManager
        {
            public static SelfServiceConfiguration GetSelfServiceConfiguration(SecurityCredentials credentials)
            {
                // The credentials are ignored, so the result rests only on
                // SelfServiceConfiguration's own initial values.
                return new SelfServiceConfiguration();
            }
        }

        public bool IsSelfServiceAutoCreateAllowed()
        {
            // Reads from a newly created configuration, as GetSelfServiceConfiguration does, so
            // the constructor's credentials play no part.
            return new SelfServiceConfiguration().AllowAutoCreate;
        }

        public bool IsUserLoginIdAvailable(string loginId)
        {
            // Connect is called before the session is used, and the using block disposes it when
            // the method returns.
            using (DBSession session = DBSession.OpenNew(_credentials).Connect())
            {
                // Both sides are lower-cased, so "Admin" and "admin" count as the same login.
                // count(*) must come back boxed as a long for the cast to work, and zero means the
                // login is free.
                return (long)session.Execute("SELECT count(*) FROM users WHERE lower(login_id) = lower(@p0)", loginId) == 0;
            }
        }

        public void AutoCreateSelfServiceUser(User user)
        {
            using (DBSession session = DBSession.OpenNew(_credentials).Connect())
            {
                // RETURNING id yields the new row's key, which is written back to user.Id. This
                // statement sets only the name, login, password and authorization type.
                user.Id = (int)session.Execute(
                    "INSERT INTO users (full_name, login_id, password, authorization_type) VALUES (@p0, @p1, @p2, @p3) RETURNING id",
                    user.FullName, user.SelfService.AuthorizationInfo.Internal.UserName, user.SelfService.AuthorizationInfo.Internal.Password, (int)user.SelfService.AuthorizationType);
            }
        }

        public bool TryGetDomainUserBySid(string sid, out string domainUserName)
        {
            // A null name means the sid could not be resolved, and the method reports that as
            // false.
            domainUserName = WindowsDomain.LookUpAccountName(sid);
            return domainUserName != null;
        }

        public User GetByDomainUser(DBSession session, string domainUser)
        {
            // The match ignores case, like the login check.
            return ReadUser(session, "lower(domain_user) = lower(@p0)", domainUser);
        }

        public User GetUserByLogin(DBSession session, string loginId)
        {
            return ReadUser(session, "lower(login_id) = lower(@p0)", loginId);
        }

        public User GetUser(DBSession session, int id)
        {
            return ReadUser(session, "id = @p0", id);
        }

        /// <summary>
        /// Takes the user's lock for the principal at once, unless another principal holds it:
        /// then WasLocked is false and LockedBy names the holder.
        /// </summary>
        public User LockUserById(DBSession session, int id, string principalName)
        {
            // The update claims the lock only when it is free or already held by this principal,
            // so the test and the claim happen in one statement. A principal can also re-lock its
            // own record. Example: locked_by is X and principal Y calls: no row changes, the
            // reread user has LockedBy X, and WasLocked is false.
            session.Execute("UPDATE users SET locked_by = @p1 WHERE id = @p0 AND (locked_by IS NULL OR locked_by = @p1)", id, principalName);
            // The user is read again after the update to see who holds the lock.
            User user = GetUser(session, id);
            user.WasLocked = user.LockedBy == principalName;
            return user;
        }

        /// <summary>
        /// Saves the user in the session's transaction and releases its lock.
        /// </summary>
        public void PersistUser(DBSession session, User user)
        {
            // Every column is written, including the login and password, so the user passed in
            // must be complete, as ReadUser builds it. The two user-defined strings go to the same
            // first two String slots that ReadUser fills. A missing location, department or
            // department number is saved as null.
            session.ExecuteChange(
                "UPDATE users SET full_name = @p1, title = @p2, employee_id = @p3, phone = @p4, fax = @p5, email = @p6, location = @p7, department = @p8, department_number = @p9, " +
                "user_string1 = @p10, user_string2 = @p11, language_preference = @p12, authorization_type = @p13, login_id = @p14, password = @p15, domain_user = @p16, " +
                "must_change_password = @p17, cannot_change_password = @p18, is_licensed = @p19, locked_by = NULL WHERE id = @p0",
                user.Id, user.FullName, user.Title, user.EmployeeId, user.Phone.Number, user.Fax.Number, user.Email.Address,
                user.Location == null ? null : user.Location.Name, user.Department == null ? null : user.Department.Name, user.DepartmentNumber == null ? null : user.DepartmentNumber.Number,
                user.UserDefinedFields[UserDefinedFieldType.String][0].Value, user.UserDefinedFields[UserDefinedFieldType.String][1].Value,
                (int)user.LanguagePreference, (int)user.SelfService.AuthorizationType, user.SelfService.AuthorizationInfo.Internal.UserName, user.SelfService.AuthorizationInfo.Internal.Password,
                user.SelfService.AuthorizationInfo.Windows.DomainUser, user.SelfService.MustChangePassword, user.SelfService.CannotChangePassword, user.SelfService.IsLicensed);
            // Keeps the object in line with the cleared column, so later lock checks on it see it
            // unlocked.
            user.LockedBy = null;
            user.WasLocked = false;
        }

        public List<Announcement> GetAllSelfServiceAnnouncements(DBSession session)
        {
            // The condition is appended after WHERE, so it can carry the ORDER BY: newest first.
            return ReadAnnouncements(session, "is_self_service ORDER BY created_date DESC");
        }

        public Announcement GetAnnouncement(DBSession session, int id)
        {
            // The is_self_service filter also reports an announcement that exists but is not
            // self-service as not found.
            Announcement announcement = ReadAnnouncements(session, "is_self_service AND id = @p0", id).FirstOrDefault();
            if (announcement == null)
            {
                throw new ObjectNotFoundException("Announcement", id);
            }
            return announcement;
        }

        public TechnicianInfoCollection FindTechnicianInfosByName(DBSession session, string name)
        {
            var technicians = new TechnicianInfoCollection();
            // The name must match exactly apart from case. Ordering by id returns technicians who
            // share a name in a stable order. No match gives an empty collection.
            foreach (DataRow row in session.Query("SELECT id, name FROM technicians WHERE lower(name) = lower(@p0) ORDER BY id", name).Rows)
            {
                technicians.Add(new TechnicianInfo((string)row["name"]) { Id = (int)row["id"] });
            }
            return technicians;
        }

        /// <summary>
        /// Releases nothing; the class holds only the credentials.
        /// </summary>
        public void Dispose()
        {
        }

        private static List<Announcement> ReadAnnouncements(DBSession session, string condition, params object[] values)
        {
            // The direct casts need created_by, message and both dates to hold values, because a
            // DBNull there throws InvalidCastException.
            return session.Query("SELECT * FROM announcements WHERE " + condition, values).AsEnumerable().Select(row => new Announcement
            {
                Id = (int)row["id"],
                CreatedDate = (DateTime)row["created_date"],
                CreatedBy = (string)row["created_by"],
                Message = (string)row["message"],
                ExpirationDate = (DateTime)row["expiration_date"]
            }).ToList();
        }

        private static User ReadUser(DBSession session, string condition, object value)
        {
            // The condition text follows WHERE, and its single @p0 gets the value.
            DataRow row = session.QueryRow("SELECT * FROM users WHERE " + condition, value, "User");
            var user = new User();
            user.Id = (int)row["id"];
            // Required columns are cast directly, so a null in one of them throws. Optional text
            // columns use "as string", which turns DBNull into null.
            user.FullName = (string)row["full_name"];
            user.Title = row["title"] as string;
            user.EmployeeId = row["employee_id"] as string;
            user.Phone.Number = row["phone"] as string;
            user.Fax.Number = row["fax"] as string;
            user.Email.Address = row["email"] as string;
            // These three become objects only when their column holds a value, which matches the
            // null checks in PersistUser.
            user.Location = row.IsNull("location") ? null : new Location { Name = (string)row["location"] };
            user.Department = row.IsNull("department") ? null : new Department { Name = (string)row["department"] };
            user.DepartmentNumber = row.IsNull("department_number") ? null : new DepartmentNumber { Number = (string)row["department_number"] };
            user.UserDefinedFields[UserDefinedFieldType.String][0].Value = row["user_string1"] as string;
            user.UserDefinedFields[UserDefinedFieldType.String][1].Value = row["user_string2"] as string;
            // Enum columns are stored as integers and cast back here. PersistUser writes them with
            // (int).
            user.LanguagePreference = (LanguagePreference)(int)row["language_preference"];
            user.SelfService.AuthorizationType = (AuthorizationType)(int)row["authorization_type"];
            user.SelfService.AuthorizationInfo.Internal.UserName = row["login_id"] as string;
            user.SelfService.AuthorizationInfo.Internal.Password = row["password"] as string;
            user.SelfService.AuthorizationInfo.Windows.DomainUser = row["domain_user"] as string;
            user.SelfService.MustChangePassword = (bool)row["must_change_password"];
            user.SelfService.CannotChangePassword = (bool)row["cannot_change_password"];
            user.SelfService.IsLicensed = (bool)row["is_licensed"];
            user.LockedBy = row["locked_by"] as string;
            return user;
        }
    }
}
