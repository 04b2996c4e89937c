/*
 * Loads a component's configuration root once, in the constructor, from the data file its key
 * names; derived classes then read settings through ComponentRootSection.
 */
namespace TrackIt.Core.Configuration
{
    public class ConfigurationDataHandler
    {
        public ConfigurationDataHandler(string key)
        {
            using (Configuration configuration = ConfigurationFactory.GetInstance())
            {
                ComponentRootSection = configuration.GetRootSection(ConfigurationLocatorFactory.GetRampConfigurationLocator(key));
            }
        }

        protected ConfigurationSection ComponentRootSection { get; private set; }
    }
}
