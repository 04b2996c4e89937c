/*
 * Wraps one parameter element; Value reads its value attribute and is null when that attribute is
 * missing, and GetAttribute reads any other attribute by name.
 */
using System.Xml.Linq;

namespace TrackIt.Core.Configuration
{
    public class StringConfigurationParameter
    {
        private readonly XElement _element;

        public StringConfigurationParameter(XElement element)
        {
            _element = element;
        }

        public string Value
        {
            get { return (string)_element.Attribute("value"); }
        }

        public XAttribute GetAttribute(string name)
        {
            return _element.Attribute(name);
        }
    }
}
