using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.FileStorage
{
    /// <summary>
    /// A record's files lie in a folder of the repository named by the record's id.
    /// </summary>
    public static class FileStoragePath
    {
        public static string GetFileStoragePath(int id)
        {
            return id.ToString();
        }

        public static ICollection<string> GetFileStoragePaths(IdCollection ids)
        {
            return ids.Select(GetFileStoragePath).ToList();
        }
    }
}
