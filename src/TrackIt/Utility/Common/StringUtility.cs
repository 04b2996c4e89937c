using System.Text.RegularExpressions;

namespace TrackIt.Utility.Common
{
    public static class StringUtility
    {
        public static string FormatFileSize(long size)
        {
            return size < 1024 ? size + " bytes" : size < 1024 * 1024 ? (size / 1024.0).ToString("0.#") + " KB" : (size / (1024.0 * 1024)).ToString("0.#") + " MB";
        }

        public static string EmptyStringToNull(string text)
        {
            return text == string.Empty ? null : text;
        }

        /// <summary>
        /// The words of a name written in Pascal case: "AssignedTechnician" gives "Assigned
        /// Technician".
        /// </summary>
        public static string ToWords(string name)
        {
            return Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
        }

        /// <summary>
        /// The text without trailing white space when it is at most length long; else cut to
        /// length with the ellipsis, at the last space up to tolerance characters before the cut.
        /// </summary>
        public static string Shorten(string text, int length, int tolerance, string ellipsis)
        {
            text = text.TrimEnd();
            if (text.Length <= length)
            {
                return text;
            }
            int cut = length - ellipsis.Length;
            int space = text.LastIndexOf(' ', cut, tolerance + 1);
            return text.Substring(0, space > 0 ? space : cut).TrimEnd() + ellipsis;
        }
    }
}
