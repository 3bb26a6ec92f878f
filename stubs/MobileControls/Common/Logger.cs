// Stand-in for the MobileControls logging helpers (MobileControls.Common.Utils.Logger, AppUtils):
// events and handled exceptions are written to stderr (stdout belongs to the text screen).
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MobileControls.Common.Utils
{
    public static class Logger
    {
        public static void LogEvent(string message, string method = "", string page = "", string context = "")
        {
            Write("EVENT", message, method, page, context);
        }

        public static void LogEvent(string message, MethodBase method)
        {
            Write("EVENT", message, method?.Name, method?.DeclaringType?.ToString(), null);
        }

        /// <summary>
        /// Logs a handled exception; never throws. Returns false only when there was nothing to log.
        /// </summary>
        public static bool LogException(this Exception ex, string method = "", string page = "", string context = "",
            string sourceFilePath = "", int sourceLineNumber = 0)
        {
            if (ex == null)
                return false;
            var where = string.IsNullOrEmpty(sourceFilePath) ? context : $"{context} {sourceFilePath}:{sourceLineNumber}";
            Write("ERROR", $"{ex.GetType().Name}: {ex.Message}", method, page, where);
            return true;
        }

        /// <summary>
        /// The caller is a MethodBase (MethodInfo.GetCurrentMethod()) or the object that caught the exception.
        /// </summary>
        public static bool LogException(this Exception ex, object caller)
        {
            return caller is MethodBase m
                ? LogException(ex, m.Name, m.DeclaringType?.ToString())
                : LogException(ex, "", caller?.GetType().ToString());
        }

        private static void Write(string kind, string message, string method, string page, string context)
        {
            try
            {
                var source = string.IsNullOrEmpty(page) ? method : string.IsNullOrEmpty(method) ? page : $"{page}.{method}";
                Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{kind}] {(string.IsNullOrEmpty(source) ? "" : source + ": ")}{message}"
                    + (string.IsNullOrWhiteSpace(context) ? "" : $" ({context.Trim()})"));
            }
            catch
            {
                // Logging must never break the caller.
            }
        }
    }

    public static class AppUtils
    {
        public static string GetCurrentSourceFilePath([CallerFilePath] string sourceFilePath = "") => sourceFilePath;

        public static int GetCurrentLineNumber([CallerLineNumber] int sourceLineNumber = 0) => sourceLineNumber;
    }
}
