using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using TrackIt.Core.Localization;
using TrackIt.Utility.Common;

namespace TrackIt.Application.Web.Framework.Common
{
    public static class MetadataManager
    {
        private static readonly object WriteLock = new object();

        /// <summary>
        /// Writes folder/fileName.culture.js, which sets the variable fileName to the labels, by
        /// number, whose numbers the App_Data file fieldIdsFileName lists (one a line), and
        /// returns the script's version, taken from its content.
        /// </summary>
        public static string GenerateJavaScript(string cultureName, string folderPath, string fileName, string fieldIdsFileName)
        {
            Localizer localizer = Localization.GetLocalizer(cultureName);
            var labels = File.ReadAllLines(ApplicationPath.DataFile(fieldIdsFileName))
                .Where(line => line.Trim().Length > 0)
                .ToDictionary(line => line.Trim(), line => localizer[int.Parse(line)]);
            string script = "var " + fileName + " = " + new JavaScriptSerializer().Serialize(labels) + ";";
            lock (WriteLock)
            {
                Directory.CreateDirectory(folderPath);
                File.WriteAllText(Path.Combine(folderPath, fileName + "." + cultureName + ".js"), script);
            }
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(script)).Take(4).Select(value => value.ToString("x2")));
            }
        }
    }
}
