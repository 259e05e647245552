/*
 * Writes levelled, tagged log lines to NKHP.log in the local storage folder, with the threshold
 * level saved in the local property store under "log.level". Init must run first, because it reads
 * the saved level and opens the file; until then Output drops every message because the writer is
 * null. Each public level method formats a line as [timestamp] [level] [tag] text and passes it to
 * Output, which writes it only if its level reaches the threshold. SwitchLog changes the threshold
 * at run time and saves or clears the stored value.
 */
using System;
using System.Linq;
using System.IO;

namespace brataza.Helper
{
    class Logger
    {
        /// <summary>
        /// Levels run from most to least verbose. Output compares these numbers, so a message
        /// passes when its level is at or above the threshold, and at none nothing is written.
        /// </summary>
        enum LogLevel : int
        {
            tedius = 0,
            debug,
            info,
            warn,
            error,
            none,
        }

        private const string tedius = "tedius";
        private const string debug = "debug";
        private const string info = "info";
        private const string warn = "warn";
        private const string error = "error";
        private const string logTemplate = "[{0}] [{1}] [{2}] {3}";
        private const string generalTag = "general";
        private const string logLvKey = "log.level";
        private const string logFile = "NKHP.log";
        private static StreamWriter writer = null;
        /// <summary>
        /// Defaults to error when nothing is saved, so only Error lines are written. It is volatile
        /// so that a change made by SwitchLog on one thread is seen by others.
        /// </summary>
        private static volatile LogLevel logLevel = LogLevel.error;

        public static void Init()
        {
            var storedLevel = LocalStorageManager.Instance.LocalPropertyStorage.Get(Logger.logLvKey);
            if (storedLevel != null)
            {
                try
                {
                    // The stored object must be a boxed int. Any other type makes this cast throw,
                    // which is caught and leaves the level at its current value.
                    var lv = (int)storedLevel;
                    // A saved number outside 0 to 4 turns logging off entirely; for example, a
                    // saved 7 sets none.
                    if (lv >= (int)LogLevel.tedius && lv <= (int)LogLevel.error)
                    {
                        logLevel = (LogLevel)lv;
                    }
                    else
                    {
                        logLevel = LogLevel.none;
                    }
                }
                catch (Exception e)
                {
                    DefaultOutput("Set LogLevel failed " + e.ToString());
                }
            }

            writer = CreateLogWriter(logFile);
        }

        public static void SwitchLog(bool isOpen)
        {
            if (isOpen)
            {
                // Opening raises the level only when it is none or error, so a saved tedius,
                // debug, info or warn level is kept. Example: error becomes debug, and 1 is
                // stored.
                if (logLevel == LogLevel.none || logLevel == LogLevel.error)
                {
                    logLevel = Logger.LogLevel.debug;
                    LocalStorageManager.Instance.LocalPropertyStorage.Store(logLvKey, (int)logLevel);
                    LocalStorageManager.Instance.LocalPropertyStorage.Save();
                }
            }
            else
            {
                // Closing always returns to the default error level and removes the saved key, so
                // the next Init also starts at error.
                logLevel = LogLevel.error;
                LocalStorageManager.Instance.LocalPropertyStorage.Delete(logLvKey);
                LocalStorageManager.Instance.LocalPropertyStorage.Save();
            }
        }

        /// <summary>
        /// Opens the log for appending and creates it when absent. FileShare.Read lets others read
        /// the log while it stays open. On failure it returns null, which silently disables file
        /// logging.
        /// </summary>
        private static StreamWriter CreateLogWriter(string logName)
        {            
            StreamWriter logWriter = null;

            string path = Path.Combine(LocalStorageManager.Instance.LocalStoragePath, logFile);
            try
            {
                if (!File.Exists(path))
                {
                    logWriter = new StreamWriter(new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.Read));
                }
                else
                {
                    logWriter = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read));
                }
            }
            catch (Exception e)
            {
                DefaultOutput("can not create log file " + e.ToString());
            }

            return logWriter;
        }

        public static void DefaultOutput(string s)
        {
            System.Diagnostics.Trace.WriteLine(s);
        }

        private static void Output(string s, LogLevel lv)
        {
            // Each line is flushed at once, so the file is up to date even if the process ends
            // abruptly.
            if (writer != null && lv >= logLevel)
            {
                try
                {
                    writer.WriteLine(s);
                    writer.Flush();
                }
                catch (Exception e)
                {
                    DefaultOutput("Can not log to file. " + e.ToString());
                }
            }
        }

        public static void Debug(string content, string tag = generalTag)
        {
            // The timestamp uses the sortable "s" format, which is year-month-day, then T, then
            // hours, minutes and seconds.
            Output(string.Format(logTemplate, DateTime.Now.ToString("s"), debug, tag, content), LogLevel.debug);
        }

        public static void Log(string content, string tag = generalTag)
        {
            Output(string.Format(logTemplate, DateTime.Now.ToString("s") , info, tag, content), LogLevel.info);
        }

        public static void Warn(string content, string tag = generalTag)
        {
             Output(string.Format(logTemplate, DateTime.Now.ToString("s"), warn ,tag , content),LogLevel.warn);
        }

        public static void Error(string content, string tag = generalTag)
        {
             Output(string.Format(logTemplate, DateTime.Now.ToString("s"), error,tag, content),LogLevel.error);
        }

        public static void Tedius(string content, string tag = generalTag)
        {
            Output(string.Format(logTemplate, DateTime.Now.ToString("s"), tedius, tag, content), LogLevel.tedius);
        }
    }
}
