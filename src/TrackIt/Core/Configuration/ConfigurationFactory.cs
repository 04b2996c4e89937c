/*
 * Gives a new Configuration per call; all instances share its static file cache.
 */
namespace TrackIt.Core.Configuration
{
    public static class ConfigurationFactory
    {
        public static Configuration GetInstance()
        {
            return new Configuration();
        }
    }
}
