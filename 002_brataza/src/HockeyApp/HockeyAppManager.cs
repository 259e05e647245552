/*
 * Crash reporting for the app. It stands in for the HockeyApp SDK: that service is retired and its
 * SDK is not served, so this plain stand-in only writes each unhandled exception as a crash report
 * file into the "crashes" folder of the local storage, between Init (OnStartup) and Uninit (OnExit).
 */
using System;
using System.IO;
using System.Reflection;
using brataza.Helper;

namespace brataza.HockeyApp
{
    sealed class HockeyAppManager
    {
        private const string tag = "HockeyAppManager";
        private static readonly HockeyAppManager instance = new HockeyAppManager();

        public static HockeyAppManager Instance
        {
            get { return instance; }
        }

        private HockeyAppManager()
        {
        }

        public void Init()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        public void Uninit()
        {
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                var folder = Path.Combine(LocalStorageManager.Instance.LocalStoragePath, "crashes");
                Directory.CreateDirectory(folder);
                var file = Path.Combine(folder, $"crash-{DateTime.Now:yyyyMMdd-HHmmss}.log");
                File.WriteAllText(file, $"{Assembly.GetExecutingAssembly().GetName()}{Environment.NewLine}{Environment.OSVersion}{Environment.NewLine}{e.ExceptionObject}");
            }
            catch (Exception ex)
            {
                Logger.Error("Can not write crash report " + ex, tag);
            }
        }
    }
}
