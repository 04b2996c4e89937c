/*
 * Holds what a login attempt needs: application, login name, password, authentication type and a
 * flag for closing an existing session.
 */
using TrackIt.Core.Security;

namespace TrackIt.Core.Credential
{
    public class LoginInfo
    {
        public string ApplicationName { get; set; }

        public string LoginName { get; set; }

        public string Password { get; set; }

        public AuthenticationType AuthenticationType { get; set; }

        public bool CloseExistingSession { get; set; }
    }
}
