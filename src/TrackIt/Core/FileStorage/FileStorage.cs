using System;
using System.Collections.Generic;
using System.IO;
using TrackIt.Utility.Common;

namespace TrackIt.Core.FileStorage
{
    /// <summary>
    /// Files in the folder that the FileStorageFolder setting names: one folder a repository, and
    /// in it one folder a path.
    /// </summary>
    public class FileStorage : IDisposable
    {
        public void Store(string repository, string path, string fileName, FileContent content)
        {
            string folder = GetFolder(repository, path);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(fileName)), content.Data);
        }

        public FileContent Read(string repository, string path, string fileName)
        {
            return new FileContent(File.ReadAllBytes(Path.Combine(GetFolder(repository, path), Path.GetFileName(fileName))));
        }

        /// <summary>
        /// The files at the path, none when it has no folder.
        /// </summary>
        public FileInfo[] GetFiles(string repository, string path)
        {
            var folder = new DirectoryInfo(GetFolder(repository, path));
            return folder.Exists ? folder.GetFiles() : new FileInfo[0];
        }

        public void Delete(string repository, ICollection<string> paths)
        {
            foreach (string path in paths)
            {
                string folder = GetFolder(repository, path);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        public void Dispose()
        {
        }

        private static string GetFolder(string repository, string path)
        {
            return Path.Combine(ApplicationPath.FromSetting("FileStorageFolder"), repository, path);
        }
    }
}
