/*
 * Blocks the calling thread for the given milliseconds through Thread.Sleep.
 */
using System.Threading;

namespace TrackIt.Utility.Common
{
    public static class SystemUtility
    {
        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
