using TrackIt.Core.Credential;

namespace TrackIt.Core.SessionManagement
{
    public class ClientSession
    {
        private bool _isClosed;

        public ClientSession(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        public SecurityCredentials Credentials { get; private set; }

        public string PrincipalName
        {
            get { return Credentials.PrincipalName; }
        }

        /// <summary>
        /// False once the session was closed, or replaced by a newer session of the same user.
        /// </summary>
        public bool IsValid()
        {
            return !_isClosed;
        }

        internal void Close()
        {
            _isClosed = true;
        }
    }
}
