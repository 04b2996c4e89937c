/*
 * Builds LoginInfo objects for end users; GetInstance returns a new factory on each call.
 */
using TrackIt.Core.Security;

namespace TrackIt.Core.Credential
{
    public class LoginInfoFactory
    {
        public static LoginInfoFactory GetInstance()
        {
            return new LoginInfoFactory();
        }

        /// <summary>
        /// Copies the four values as given; CloseExistingSession is left false, so a caller who
        /// needs it must set it afterwards.
        /// </summary>
        public LoginInfo CreateEndUserLoginInfo(string applicationName, string loginName, string password, AuthenticationType authenticationType)
        {
            return new LoginInfo
            {
                ApplicationName = applicationName,
                LoginName = loginName,
                Password = password,
                AuthenticationType = authenticationType
            };
        }
    }
}
