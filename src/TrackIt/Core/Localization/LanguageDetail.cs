/*
 * Pairs a culture name, such as en-US, with the language's native name; Localization builds one
 * for each label file it finds.
 */
namespace TrackIt.Core.Localization
{
    public class LanguageDetail
    {
        public LanguageDetail(string cultureName, string localizedName)
        {
            CultureName = cultureName;
            LocalizedName = localizedName;
        }

        public string CultureName { get; private set; }

        /// <summary>
        /// The language's name in that language.
        /// </summary>
        public string LocalizedName { get; private set; }
    }
}
