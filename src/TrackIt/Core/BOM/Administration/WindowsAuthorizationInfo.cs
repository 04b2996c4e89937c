/*
 * Holds the Windows account that identifies a user under Windows authorization.
 */
namespace TrackIt.Core.BOM.Administration
{
    public class WindowsAuthorizationInfo
    {
        /// <summary>
        /// DOMAIN\user.
        /// </summary>
        public string DomainUser { get; set; }
    }
}
