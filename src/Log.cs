using System;

namespace time.track.utils.Shared
{
    /// <summary>
    /// Writes one line a message to standard error: time, level, message and, for errors, the
    /// exception.
    /// </summary>
    public static class Log
    {
        public static void Error(string message, Exception e)
        {
            Write("ERROR", message + " " + e);
        }

        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        private static void Write(string level, string message)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message);
        }
    }
}
