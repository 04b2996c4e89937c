/*
 * Holds a file's bytes as written to or read from file storage.
 */
namespace TrackIt.Core.FileStorage
{
    public class FileContent
    {
        public FileContent(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }
}
