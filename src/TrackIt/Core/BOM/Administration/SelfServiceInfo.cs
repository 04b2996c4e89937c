/*
 * Holds a user's self-service login settings: which authorization applies, its details, two
 * password rules and licensing. The details object is made at construction and cannot be replaced
 * from outside.
 */
namespace TrackIt.Core.BOM.Administration
{
    public class SelfServiceInfo
    {
        public SelfServiceInfo()
        {
            AuthorizationInfo = new AuthorizationInfo();
        }

        public AuthorizationType AuthorizationType { get; set; }

        public AuthorizationInfo AuthorizationInfo { get; private set; }

        public bool MustChangePassword { get; set; }

        public bool CannotChangePassword { get; set; }

        public bool IsLicensed { get; set; }
    }
}
