/*
 * Singleton that captures the UI culture of the WPF dispatcher thread once, when the type is
 * initialised, and returns that same CultureInfo afterwards, so later culture changes are not
 * seen.
 */
using System.Globalization;
using System.Windows;

namespace brataza
{
    public class Localize: ILocalize
    {
        private static Localize _instance = new Localize();
        public static Localize Instance { get { return _instance; } }
        private CultureInfo culInfo;

        private Localize()
        {
            culInfo = Application.Current.Dispatcher.Thread.CurrentUICulture;
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            return culInfo;
        }
    }
}
