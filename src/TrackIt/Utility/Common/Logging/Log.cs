/*
 * Writes timestamped, levelled lines to the file named by the LogFile setting, creating its folder
 * first; one lock serializes writes within the process.
 */
using System;
using System.IO;
using TrackIt.Utility.Common;

namespace TrackIt.Utility.Common.Logging
{
    /// <summary>
    /// Appends to the log file that the LogFile setting names.
    /// </summary>
    public static class Log
    {
        private static readonly object WriteLock = new object();

        public static void Warn(string format, params object[] arguments)
        {
            // If the placeholders do not match the arguments, string.Format throws FormatException
            // before anything is written.
            Write("WARN", string.Format(format, arguments));
        }

        public static void Error(Exception exception, string format, params object[] arguments)
        {
            // The exception's ToString, with its stack trace, follows on the next line.
            Write("ERROR", string.Format(format, arguments) + Environment.NewLine + exception);
        }

        private static void Write(string level, string message)
        {
            string path = ApplicationPath.FromSetting("LogFile");
            lock (WriteLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, string.Format("{0:u} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
