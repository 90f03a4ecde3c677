/*
 * Logging and assertion helper. Each message goes to every handler on the output event, and the
 * static constructor subscribes a console writer before any use.
 */
using System;

namespace GameServer.Util
{
    public static class Debug
    {
        public static event Action<string> output;

        private static void _print(string s)
        {
            Console.WriteLine(s);
        }

        static Debug()
        {
            output += _print;
        }

        public static void Log(object format, params object[] paramList)
        {
            // Formats only with a string format and at least one argument. A brace-containing
            // message with no arguments is passed through unchanged, and a null format passes
            // null.
            if (format is string && paramList != null && paramList.Length > 0)
            {
                var str = String.Format(format as string, paramList);
                output(str);
            }
            else
            {
                output(format?.ToString());
            }
        }

        public static void Assert(bool condition, string Message = "")
        {
            if (!condition)
            {
                // Throws rather than using a debug-only assert, so checks also run in release
                // builds.
                throw new InvalidCommandException(Message);
            }
        }

    }
}
