using System.Collections.Generic;

namespace TrackIt.Core.Localization
{
    public class LanguageDetailCollection : List<LanguageDetail>
    {
        /// <summary>
        /// Null when the language is not among them.
        /// </summary>
        public LanguageDetail GetDetailByCultureName(string cultureName)
        {
            return Find(language => language.CultureName == cultureName);
        }
    }
}
