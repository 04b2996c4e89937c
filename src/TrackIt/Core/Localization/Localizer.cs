/*
 * Looks up label text for one culture in the number-to-label map that Localization reads from a
 * label file and caches along with this object.
 */
using System.Collections.Generic;
using System.Globalization;

namespace TrackIt.Core.Localization
{
    public class Localizer
    {
        private readonly Dictionary<int, LocalizedMetadata> _labels;

        public Localizer(CultureInfo cultureInfo, Dictionary<int, LocalizedMetadata> labels)
        {
            CultureInfo = cultureInfo;
            _labels = labels;
        }

        public CultureInfo CultureInfo { get; private set; }

        public string this[int labelId]
        {
            get { return GetLabelLocalized(labelId); }
        }

        public string GetLabelLocalized(int labelId)
        {
            // A number missing from the file throws KeyNotFoundException here, as it does in the
            // other lookups.
            return _labels[labelId].Label;
        }

        public LocalizedMetadata GetLocalizedMetadata(int labelId)
        {
            return _labels[labelId];
        }

        public bool HasDefaultValue(int labelId, out LocalizedMetadata metadata)
        {
            metadata = _labels[labelId];
            // False for lines with no third field, because Localization gives those an empty
            // default.
            return metadata.Metadata.DefaultValue.Length > 0;
        }
    }
}
