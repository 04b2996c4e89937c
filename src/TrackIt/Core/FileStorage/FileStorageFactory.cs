/*
 * Creates a fresh FileStorage on every call and keeps no shared instance.
 */
using TrackIt.Core.Credential;

namespace TrackIt.Core.FileStorage
{
    public static class FileStorageFactory
    {
        public static FileStorage GetInstance(SecurityCredentials credentials)
        {
            return new FileStorage();
        }
    }
}
