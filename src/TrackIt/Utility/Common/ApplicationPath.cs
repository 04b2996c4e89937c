using System;
using System.Configuration;
using System.IO;

namespace TrackIt.Utility.Common
{
    /// <summary>
    /// Paths relative to the application's root folder (the site's folder, or a test's output
    /// folder).
    /// </summary>
    public static class ApplicationPath
    {
        public static string Resolve(string relativePath)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath));
        }

        public static string DataFile(string name)
        {
            return Resolve(Path.Combine("App_Data", name));
        }

        /// <summary>
        /// The path that the named application setting gives.
        /// </summary>
        public static string FromSetting(string settingName)
        {
            return Resolve(ConfigurationManager.AppSettings[settingName]);
        }
    }
}
