/*
 * Logs users in against the users table and keeps, per user id, the latest session it opened, in a
 * static map shared by all instances. A login is authenticated first, outside the lock. Then, if
 * the login asks for it, the user's earlier session is marked closed before the new one takes its
 * place in the map. Closing a session only marks it; the map keeps the entry until that user logs
 * in again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;

namespace TrackIt.Core.SessionManagement
{
    public class SessionManagement : IDisposable
    {
        private static readonly Dictionary<int, ClientSession> OpenSessions = new Dictionary<int, ClientSession>();

        /// <summary>
        /// Checks the login: the user's own login id with the stored password, or, when the login
        /// is Windows (trusted), the user's domain account. The user's earlier session is closed
        /// when the login asks for it.
        /// </summary>
        public ClientSession CloseExistingAndOpenNewSession(LoginInfo loginInfo)
        {
            var session = new ClientSession(Authenticate(loginInfo));
            lock (OpenSessions)
            {
                ClientSession existingSession;
                // Without CloseExistingSession, the older session drops out of the map but stays
                // valid.
                if (loginInfo.CloseExistingSession && OpenSessions.TryGetValue(session.Credentials.UserId, out existingSession))
                {
                    existingSession.Close();
                }
                OpenSessions[session.Credentials.UserId] = session;
            }
            return session;
        }

        public void CloseSession(ClientSession session)
        {
            session.Close();
        }

        public void Dispose()
        {
        }

        private static SecurityCredentials Authenticate(LoginInfo loginInfo)
        {
            bool isWindows = loginInfo.AuthenticationType == AuthenticationType.Windows;
            string loginColumn = isWindows ? "domain_user" : "login_id";
            using (DBSession session = DBSession.OpenNew(null).Connect())
            {
                DataTable users = session.Query("SELECT id, full_name, password FROM users WHERE lower(" + loginColumn + ") = lower(@p0)", loginInfo.LoginName);
                // Both zero and several matching users end in the authentication failure below.
                if (users.Rows.Count == 1)
                {
                    DataRow user = users.Rows[0];
                    string password = user["password"] as string;
                    // For Windows logins the stored password is not checked; otherwise a null
                    // password fails.
                    if (isWindows || (password != null && ComponentEncryption.DecryptData(password) == loginInfo.Password))
                    {
                        return new SecurityCredentials((int)user["id"], loginInfo.LoginName, (string)user["full_name"]);
                    }
                }
            }
            throw new AuthenticationException(SecurityErrorCode.InvalidLoginInformation);
        }
    }
}
