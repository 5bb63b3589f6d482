using System;

namespace Util
{
    /// <summary>
    /// The process-wide logger: each line goes to standard error with its level.
    /// </summary>
    public class Logger : ILogger
    {
        public static Logger Instance = new Logger();

        void Log(string level, string msg, Exception e)
        {
            Console.Error.WriteLine(e == null ? $"[{level}] {msg}" : $"[{level}] {msg}\n{e}");
        }

        public void Debug(string msg, Exception e = null) { Log("Debug", msg, e); }
        public void Info(string msg, Exception e = null) { Log("Info", msg, e); }
        public void Warn(string msg, Exception e = null) { Log("Warn", msg, e); }
        public void Error(string msg, Exception e = null) { Log("Error", msg, e); }
        public void Fatal(string msg, Exception e = null) { Log("Fatal", msg, e); }
    }
}
