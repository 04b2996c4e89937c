using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Localization
{
    /// <summary>
    /// Label text by number, one file a culture in App_Data (Labels.culture.txt), each line the
    /// number, a tab and the text, then optionally a tab and a default value.
    /// </summary>
    public static class Localization
    {
        private const string DefaultCultureName = "en-US";

        private static readonly Dictionary<string, Localizer> Localizers = new Dictionary<string, Localizer>();

        public static class ConfigurationManager
        {
            public static class SystemLanguageConfiguration
            {
                /// <summary>
                /// The languages that have labels.
                /// </summary>
                public static LanguageDetailCollection SupportedLanguages
                {
                    get
                    {
                        var languages = new LanguageDetailCollection();
                        foreach (string labelFile in Directory.GetFiles(ApplicationPath.DataFile(""), "Labels.*.txt"))
                        {
                            var culture = new CultureInfo(Path.GetFileNameWithoutExtension(labelFile).Substring("Labels.".Length));
                            languages.Add(new LanguageDetail(culture.Name, culture.NativeName));
                        }
                        return languages;
                    }
                }
            }
        }

        public static Localizer GetDefaultLocalizer()
        {
            return GetLocalizer(DefaultCultureName);
        }

        /// <summary>
        /// A culture that has no labels (or none given) gets the default culture's. The labels are
        /// read again when their file has changed (its time or its length).
        /// </summary>
        public static Localizer GetLocalizer(string cultureName)
        {
            if (cultureName == null || !File.Exists(GetLabelFile(cultureName)))
            {
                cultureName = DefaultCultureName;
            }
            string labelFile = GetLabelFile(cultureName);
            var labelFileInfo = new FileInfo(labelFile);
            string labelFileVersion = labelFile + labelFileInfo.LastWriteTimeUtc.Ticks + "/" + labelFileInfo.Length;
            lock (Localizers)
            {
                Localizer localizer;
                if (!Localizers.TryGetValue(labelFileVersion, out localizer))
                {
                    Dictionary<int, LocalizedMetadata> labels = File.ReadAllLines(labelFile)
                        .Select(line => line.Split('\t'))
                        .ToDictionary(fields => int.Parse(fields[0]), fields => new LocalizedMetadata(fields[1], fields.Length > 2 ? fields[2] : string.Empty));
                    localizer = new Localizer(new CultureInfo(cultureName), labels);
                    Localizers[labelFileVersion] = localizer;
                }
                return localizer;
            }
        }

        private static string GetLabelFile(string cultureName)
        {
            return ApplicationPath.DataFile("Labels." + cultureName + ".txt");
        }
    }
}
