/*
 * A user's language choices; only English maps to a culture name, while Default maps to none.
 */
namespace TrackIt.Core.BOM.Administration
{
    public enum LanguagePreference
    {
        Default,
        English
    }
}
