using System;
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
        private readonly SecurityCredentials _credentials;

        public Administration(SecurityCredentials credentials)
        {
            _credentials = credentials;
        }

        public static class ConfigurationManager
        {
            public static SelfServiceConfiguration GetSelfServiceConfiguration(SecurityCredentials credentials)
            {
                return new SelfServiceConfiguration();
            }
        }

        public bool IsSelfServiceAutoCreateAllowed()
        {
            return new SelfServiceConfiguration().AllowAutoCreate;
        }

        public bool IsUserLoginIdAvailable(string loginId)
        {
            using (DBSession session = DBSession.OpenNew(_credentials).Connect())
            {
                return (long)session.ExecuteScalar("SELECT count(*) FROM users WHERE lower(login_id) = lower(@p0)", loginId) == 0;
            }
        }

        public void AutoCreateSelfServiceUser(User user)
        {
            using (DBSession session = DBSession.OpenNew(_credentials).Connect())
            {
                user.Id = (int)session.ExecuteScalar(
                    "INSERT INTO users (full_name, login_id, password, authorization_type) VALUES (@p0, @p1, @p2, @p3) RETURNING id",
                    user.FullName, user.SelfService.AuthorizationInfo.Internal.UserName, user.SelfService.AuthorizationInfo.Internal.Password, (int)user.SelfService.AuthorizationType);
            }
        }

        public bool TryGetDomainUserBySid(string sid, out string domainUserName)
        {
            domainUserName = WindowsDomain.LookUpAccountName(sid);
            return domainUserName != null;
        }

        public User GetByDomainUser(DBSession session, string domainUser)
        {
            return ReadUser(session, "lower(domain_user) = lower(@p0)", domainUser);
        }

        public User GetUserByLogin(DBSession session, string loginId)
        {
            return ReadUser(session, "lower(login_id) = lower(@p0)", loginId);
        }

        public void Dispose()
        {
        }

        private static User ReadUser(DBSession session, string condition, object value)
        {
            DataTable users = session.Query("SELECT * FROM users WHERE " + condition, value);
            if (users.Rows.Count == 0)
            {
                throw new ObjectNotFoundException("User", value);
            }
            DataRow row = users.Rows[0];
            var user = new User();
            user.Id = (int)row["id"];
            user.FullName = (string)row["full_name"];
            user.Title = row["title"] as string;
            user.EmployeeId = row["employee_id"] as string;
            user.Phone.Number = row["phone"] as string;
            user.Fax.Number = row["fax"] as string;
            user.Email.Address = row["email"] as string;
            user.Location = row.IsNull("location") ? null : new Location { Name = (string)row["location"] };
            user.Department = row.IsNull("department") ? null : new Department { Name = (string)row["department"] };
            user.DepartmentNumber = row.IsNull("department_number") ? null : new DepartmentNumber { Number = (string)row["department_number"] };
            user.UserDefinedFields[UserDefinedFieldType.String][0].Value = row["user_string1"] as string;
            user.UserDefinedFields[UserDefinedFieldType.String][1].Value = row["user_string2"] as string;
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
