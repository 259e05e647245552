/*
 * Singleton adapter that exposes the static Logger methods through the IAppLogger interface, so
 * code expecting an IAppLogger writes to the shared helper log. Each method passes its content and
 * tag unchanged to the Logger method of the same name.
 */
using brataza.Helper;

namespace brataza.ReportIssue
{
    class AppLoggerWrapper : IAppLogger
    {
        private static AppLoggerWrapper logger = new AppLoggerWrapper();

        public static AppLoggerWrapper Instance
        {
            get { return logger; }
        }

        public void Debug(string content, string tag)
        {
            Logger.Debug(content, tag);
        }

        public void Error(string content, string tag)
        {
            Logger.Error(content, tag);
        }

        public void Log(string content, string tag)
        {
            Logger.Log(content, tag);
        }

        public void Tedius(string content, string tag)
        {
            Logger.Tedius(content, tag);
        }

        public void Warn(string content, string tag)
        {
            Logger.Warn(content, tag);
        }
    }
}
