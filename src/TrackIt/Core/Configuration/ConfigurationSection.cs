using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// A section element: named subsections and named parameters, in the file's order.
    /// </summary>
    public class ConfigurationSection
    {
        private readonly XElement _element;

        public ConfigurationSection(XElement element)
        {
            _element = element;
        }

        public ConfigurationSection GetSubsection(string name)
        {
            return new ConfigurationSection(_element.Elements("section").Single(section => (string)section.Attribute("name") == name));
        }

        public IEnumerable<KeyValuePair<string, StringConfigurationParameter>> GetParameters()
        {
            return _element.Elements("parameter").Select(parameter => new KeyValuePair<string, StringConfigurationParameter>((string)parameter.Attribute("name"), new StringConfigurationParameter(parameter)));
        }

        /// <summary>
        /// Null when the section has no parameter of that name.
        /// </summary>
        public StringConfigurationParameter GetStringParameter(string name)
        {
            return GetParameters().Where(parameter => parameter.Key == name).Select(parameter => parameter.Value).FirstOrDefault();
        }
    }
}
