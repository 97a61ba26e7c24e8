using System;
using System.IO;

namespace Com.HP.App.HPTools.HPDebug
{
    /// <summary>
    /// The program's one logger. A line is written when its level is at or below the
    /// "DebugLevel" setting; it goes to the console and, when "DebugLogFile" is set, to that file.
    /// </summary>
    public class DebugOutput
    {
        static readonly object _lock = new object();

        /// <summary>
        /// The format is used as it is when no arguments are given, so a message holding braces
        /// is not mistaken for a format string.
        /// </summary>
        public static void WriteLine(string format, int level, params object[] args)
        {
            if (level > Threshold())
            {
                return;
            }
            string text = format;
            if ((args != null) && (args.Length > 0))
            {
                try
                {
                    text = string.Format(format, args);
                }
                catch (FormatException)
                {
                    text = format + " " + string.Join(" ", args);
                }
            }
            string line = string.Format("{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, text);
            lock (_lock)
            {
                Console.WriteLine(line);
                string logFile = Com.HP.App.HPAppTools.Preferences.GetValue("DebugLogFile") as string;
                if (!string.IsNullOrEmpty(logFile))
                {
                    File.AppendAllText(logFile, line + Environment.NewLine);
                }
            }
        }

        static int Threshold()
        {
            object level = Com.HP.App.HPAppTools.Preferences.GetValue("DebugLevel");
            return (level is int) ? (int)level : 3;
        }
    }
}
