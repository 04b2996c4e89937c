namespace TrackIt.Core.Localization
{
    public class LabelMetadata
    {
        public LabelMetadata(string defaultValue)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// A value that the label's field takes by default; empty when it has none.
        /// </summary>
        public string DefaultValue { get; private set; }
    }
}
