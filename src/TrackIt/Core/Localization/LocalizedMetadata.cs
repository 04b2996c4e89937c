/*
 * Holds one label line's text, and its default value wrapped in a LabelMetadata that Localizer
 * tests for emptiness.
 */
namespace TrackIt.Core.Localization
{
    public class LocalizedMetadata
    {
        public LocalizedMetadata(string label, string defaultValue)
        {
            Label = label;
            Metadata = new LabelMetadata(defaultValue);
        }

        public string Label { get; private set; }

        public LabelMetadata Metadata { get; private set; }
    }
}
