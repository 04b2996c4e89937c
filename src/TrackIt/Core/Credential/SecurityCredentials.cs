namespace TrackIt.Core.Credential
{
    /// <summary>
    /// Who a client session acts for: the user's id, the login that opened the session and the
    /// user's full name.
    /// </summary>
    public class SecurityCredentials
    {
        public SecurityCredentials(int userId, string principalName, string fullName)
        {
            UserId = userId;
            PrincipalName = principalName;
            FullName = fullName;
        }

        public int UserId { get; private set; }

        public string PrincipalName { get; private set; }

        public string FullName { get; private set; }
    }
}
