/*
 * Holds one printed field: a key naming it, which may be null, the label shown, and the formatted
 * value text.
 */
namespace TrackIt.Application.Web.Base.Models.Report
{
    public class PrintRecordProperty
    {
        public PrintRecordProperty(string key, string label, string value)
        {
            Key = key;
            Label = label;
            Value = value;
        }

        public string Key { get; private set; }

        public string Label { get; private set; }

        public string Value { get; private set; }
    }
}
