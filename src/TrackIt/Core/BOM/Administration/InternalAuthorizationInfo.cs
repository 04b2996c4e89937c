/*
 * Holds the user name and password of the internal login, which sits beside the Windows login in
 * AuthorizationInfo.
 */
namespace TrackIt.Core.BOM.Administration
{
    public class InternalAuthorizationInfo
    {
        public string UserName { get; set; }

        /// <summary>
        /// Encrypted with ComponentEncryption.
        /// </summary>
        public string Password { get; set; }
    }
}
