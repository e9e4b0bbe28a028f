/*
 * Every public method ends in one locked Write, which appends each line to the debug file and, for
 * lines meant for the log, also to the log file. Lines go to the console until the paths are set.
 * Info, warning, error and API-result lines get a timestamp and level prefix. Debug and internal
 * lines are written bare and only to the debug side.
 */
using System;
using System.IO;

namespace EasyPayUtilLib
{
    /// <summary>
    /// Writes the log file and the debug file. Every line is appended at once, because the program
    /// ends with Environment.Exit. Until a path is set, its lines go to the console.
    /// </summary>
    public static class Logger
    {
        private static readonly object LockObj = new object();
        private static string _logPath;
        private static string _debugPath;

        public static void SetEpeLogPath(string path)
        {
            // Appending nothing creates the file if it is absent. It throws on an unusable path,
            // such as a directory, before the path is stored, so a failing path never becomes the
            // target.
            File.AppendAllText(path, string.Empty);
            _logPath = path;
        }

        public static void SetEpeDebugPath(string path)
        {
            File.AppendAllText(path, string.Empty);
            _debugPath = path;
        }

        public static void LogDebug(string text)
        {
            Write(text, false);
        }

        public static void LogInternal(string text)
        {
            Write(text, false);
        }

        public static void LogInfo(string text)
        {
            Write(Stamp("INFO", text), true);
        }

        public static void LogWarning(string text)
        {
            Write(Stamp("WARNING", text), true);
        }

        public static void LogError(string text)
        {
            Write(Stamp("ERROR", text), true);
        }

        public static void LogHeader(string text)
        {
            DashLine(true);
            Write(text, true);
            DashLine(true);
        }

        public static void LogSubHeader(string text, bool toLog)
        {
            Write("-- " + text, toLog);
        }

        public static void DashLine(bool toLog)
        {
            Write(new string('-', 80), toLog);
        }

        public static void EmptyLine(bool toLog)
        {
            Write(string.Empty, toLog);
        }

        public static void APIResponse(McsSaExitCode code, string errorMsg)
        {
            var ok = code == McsSaExitCode.McsSaNoError;
            // McsSaNoError is written by name because SageConnectionOk shares the value 0, and
            // ToString could give either name. Example: McsSaWebAPIServerError with "timeout"
            // gives "... [ERROR] Web API result: McsSaWebAPIServerError. timeout".
            Write(Stamp(ok ? "INFO" : "ERROR", "Web API result: " + (ok ? "McsSaNoError" : code.ToString()) +
                (string.IsNullOrEmpty(errorMsg) ? "" : ". " + errorMsg)), true);
        }

        public static void LogFooter(string name, int total, int sent, int skipped, DateTime start)
        {
            Write(string.Format("{0}: Total {1}, Sent {2}, Skipped {3}, Time Taken {4}",
                name, total, sent, skipped, Common.ToEPETimeString(DateTime.Now - start)), true);
            DashLine(true);
        }

        private static string Stamp(string level, string text)
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + text;
        }

        private static void Write(string line, bool toLog)
        {
            lock (LockObj)
            {
                // The console is used when there is no debug file, or for a log line with no log
                // file. For example, with only the log path set, an info line goes to the log file
                // and the console, and a debug line goes only to the console.
                var toConsole = _debugPath == null || (toLog && _logPath == null);
                if (_debugPath != null)
                {
                    File.AppendAllText(_debugPath, line + Environment.NewLine);
                }
                if (toLog && _logPath != null)
                {
                    File.AppendAllText(_logPath, line + Environment.NewLine);
                }
                if (toConsole)
                {
                    Console.WriteLine(line);
                }
            }
        }
    }
}
