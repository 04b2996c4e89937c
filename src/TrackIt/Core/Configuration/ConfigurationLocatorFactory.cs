using TrackIt.Utility.Common;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// A locator is the path of the XML file, in App_Data, that holds a configuration; the system's
    /// and the applications' files lie side by side.
    /// </summary>
    public static class ConfigurationLocatorFactory
    {
        public static string GetSystemConfigurationLocator(string name)
        {
            return ApplicationPath.DataFile(name + ".xml");
        }

        public static string GetRampConfigurationLocator(string name)
        {
            return ApplicationPath.DataFile(name + ".xml");
        }
    }
}
