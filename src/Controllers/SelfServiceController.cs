/*
 * Serves as the base for self-service controllers, turning on the simple error handling and giving
 * two ways to load settings. One is the older self-service settings from the system configuration,
 * and the other is the portal's own SelfServiceConfiguration. Each can first reset the client
 * cache checksum of its configuration locator when force is true.
 */
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Business.Administration;
using TrackIt.Core.Configuration;

namespace TrackIt.Application.Web.SelfService.Controllers
{
    public class SelfServiceController : TrackItController
    {

        protected override bool SimpleErrorHandling
        {
            get { return true; }
        }

        /// <summary>
        /// When force is true, the checksum for the "TrackItConfig" system locator is reset before
        /// ConfigurationManager loads the settings for the current client credentials.
        /// </summary>
        protected TrackIt.Business.Administration.SelfServiceConfiguration GetLegacyConfiguration(bool force)
        {
            if (force)
            {
                using (TrackIt.Core.Configuration.Configuration configuration = ConfigurationFactory.GetInstance())
                {
                    configuration.ResetClientCacheChecksum(ConfigurationLocatorFactory.GetSystemConfigurationLocator("TrackItConfig"));
                }
            }

            return TrackIt.Business.Administration.Administration.ConfigurationManager.GetSelfServiceConfiguration(ClientCredentials);
        }

        protected TrackIt.Application.Web.SelfService.Configuration.SelfServiceConfiguration GetConfiguration(bool force)
        {
            if (force)
            {
                using (TrackIt.Core.Configuration.Configuration configuration = ConfigurationFactory.GetInstance())
                {
                    // This locator string is the same as
                    // SelfServiceConfiguration.ConfigurationLocatorKey.
                    configuration.ResetClientCacheChecksum(ConfigurationLocatorFactory.GetRampConfigurationLocator("TrackIt.Application.Web.SelfService"));
                }
            }

            // A new instance is built on every call, so its constructor reads all of its sections
            // each time.
            return new TrackIt.Application.Web.SelfService.Configuration.SelfServiceConfiguration();

        }
    }
}
