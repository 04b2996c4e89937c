namespace TrackIt.Core.BOM.Administration
{
    public static class LanguagePreferenceHelper
    {
        /// <summary>
        /// Default has no culture of its own: null.
        /// </summary>
        public static string ConvertToCultureName(LanguagePreference languagePreference)
        {
            return languagePreference == LanguagePreference.English ? "en-US" : null;
        }
    }
}
