/*
 * Groups the internal and Windows login details of a user; both objects are created with it, so
 * neither property starts null, and only this class can replace them.
 */
namespace TrackIt.Core.BOM.Administration
{
    public class AuthorizationInfo
    {
        public AuthorizationInfo()
        {
            Internal = new InternalAuthorizationInfo();
            Windows = new WindowsAuthorizationInfo();
        }

        public InternalAuthorizationInfo Internal { get; private set; }

        public WindowsAuthorizationInfo Windows { get; private set; }
    }
}
