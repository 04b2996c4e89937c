using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// Reads configuration files; each file is read once and its copy kept until it is reset.
    /// </summary>
    public class Configuration : IDisposable
    {
        private static readonly Dictionary<string, XElement> CachedFiles = new Dictionary<string, XElement>();

        public ConfigurationSection GetRootSection(string locator)
        {
            lock (CachedFiles)
            {
                XElement root;
                if (!CachedFiles.TryGetValue(locator, out root))
                {
                    root = XDocument.Load(locator).Root;
                    CachedFiles[locator] = root;
                }
                return new ConfigurationSection(root);
            }
        }

        /// <summary>
        /// Drops the cached copy, so the next read loads the file again.
        /// </summary>
        public void ResetClientCacheChecksum(string locator)
        {
            lock (CachedFiles)
            {
                CachedFiles.Remove(locator);
            }
        }

        public void Dispose()
        {
        }
    }
}
