// Stand-in for the Unity engine (UnityEngine): Debug logging to the console (errors and exceptions to stderr).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Logs go only to standard output and standard error, without stack traces, unlike Unity's
    /// Console and player log.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(Format(message));
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.Out.WriteLine(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("Warning: " + Format(message));
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + Format(message));
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + (exception == null ? "Null" : exception.ToString()));
        }

        static string Format(object message)
        {
            if (message == null)
            {
                return "Null";
            }
            IFormattable f = message as IFormattable;
            return f != null ? f.ToString(null, CultureInfo.InvariantCulture) : message.ToString();
        }
    }
}
