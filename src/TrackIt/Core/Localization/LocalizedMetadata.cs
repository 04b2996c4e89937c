namespace TrackIt.Core.Localization
{
    public class LocalizedMetadata
    {
        public LocalizedMetadata(string label)
        {
            Label = label;
        }

        public string Label { get; private set; }
    }
}
