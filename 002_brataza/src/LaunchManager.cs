/*
 * Parses the process command line into a launch mode and a LaunchSettings, then starts the
 * matching flow. The -m value selects LiveGuide, ReportIssue, Feedback or UpdateIEEmulator, and
 * any other value means normal; -h shows usage only when -m has no value. Help and the emulator
 * update run and shut the application down without the single-instance check. Every other mode
 * goes through SingleAppManager, and only when that check passes are the context mapping manager
 * and service set up and the main window shown. Init only creates the LocalStorageManager
 * instance.
 */
using brataza.contextmapping;
using brataza.Helper;
using brataza.Service;
using System;
using System.Windows;
using System.Windows.Threading;

namespace brataza
{
    /// <summary>
    /// Options parsed from the command line and handed to SingleAppManager and MainWindow. Unset
    /// options stay null, and update checking before an issue report defaults to on.
    /// </summary>
    public class LaunchSettings
    {
        internal LaunchSettings()
        {
            IsCheckUpdateWhenReportIssue = true;
        }

        internal string Window { get; set; }
        internal bool IsCheckUpdateWhenReportIssue { get; set; }
        internal string Application { get; set; }
        internal string Attachment { get; set; }
        internal string Product { get; set; }
    }
    internal sealed class LaunchManager
    {
        #region public definition
        internal const string modeKey = "-m";
        const string helpKey = "-h";
        const string messageKey = "-i";

        const string LiveGuideMode = "LiveGuide";
        const string reportIssueMode = "ReportIssue";
        const string feedbackModel = "Feedback";
        internal const string updateIEEmulator = "UpdateIEEmulator";
        #endregion
        const string windowKey = "-w";
        const string noCheckUpdateKey = "-U";
        const string appKey = "-a";
        const string attachmentKey = "-f";
        const string productKey = "-p";

        public static void Init()
        {
            LocalStorageManager.InitLocalStorageManager();
        }

        public static void Lanunch()
        {
            // Element 0 is the program path, so switches are looked up by value rather than by
            // position.
            var args = Environment.GetCommandLineArgs();
            var settings = CreateSettings(args);
            // Mode names are compared case-sensitively, so "-m liveguide" falls through to normal
            // mode.
            var mode = GetAgrumentValue(args, LaunchManager.modeKey);

            if (mode != null)
            {
                if (mode == LiveGuideMode)
                {
                    _launchImplement(LaunchMode.liveGuide, settings);
                    return;
                }
                if (mode == reportIssueMode)
                {
                    _launchImplement(LaunchMode.reportIssue, settings);
                    return;
                }
                if (mode == feedbackModel)
                {
                    _launchImplement(LaunchMode.feedback, settings);
                    return;
                }
                if (mode == updateIEEmulator)
                {
                    _launchImplement(LaunchMode.updateIEEmulator, settings);
                    return;
                }
                _launchImplement(LaunchMode.normal, settings);
                return;
            }
            // -h is honoured only when -m gave no value; with "-m Feedback -h", Feedback mode
            // starts and help is not shown.
            if (Array.IndexOf(args, helpKey) != -1)
            {
                _launchImplement(LaunchMode.help, settings);
                return;
            }

            _launchImplement(LaunchMode.normal, settings);
        }

        private static LaunchSettings CreateSettings(string[] args)
        {
            var settings = new LaunchSettings();
            // Each option takes the argument right after its switch: for "-w 1234 -a App", Window
            // is "1234" and Application is "App".
            settings.Window = GetAgrumentValue(args, LaunchManager.windowKey);
            // -U is a flag with no value; its presence alone turns off the update check.
            if (HasAgrument(args, noCheckUpdateKey))
            {
                settings.IsCheckUpdateWhenReportIssue = false;
            }
            settings.Application = GetAgrumentValue(args, appKey);
            settings.Attachment = GetAgrumentValue(args, attachmentKey);
            settings.Product = GetAgrumentValue(args, productKey);
            return settings;
        }

        private static void _launchImplement(LaunchMode mode, LaunchSettings settings)
        {
            if (mode == LaunchMode.help)//need not to check single application instance
            {
                PopHelp();
            }
            else if (mode == LaunchMode.updateIEEmulator)//need not to check single application instance
            {
                IEEmulatorUpdate.UpdateIEEmulatorVersion();
                Application.Current.Shutdown();
            }
            else
            {
                // Other modes start only when SingleAppManager.CheckSingleInstance returns true;
                // on false, nothing is created here.
                if (SingleAppManager.CheckSingleInstance(mode, settings))
                {
                    // Context mapping is built from the network source and the service is
                    // initialised before the main window is constructed with the chosen mode and
                    // settings.
                    ContextMappingManager.CreateContextMappingManager(ContextMappingSource.Network);
                    BrataZaService.Initialize();
                    Application.Current.MainWindow = new MainWindow(mode, settings);
                    Application.Current.MainWindow.Show();
                }
            }
        }

        private static void PopHelp()
        {
            MessageBox.Show(@"Usage of BriveVan

1.Launch normally
BriveVan.exe

2.Launch Live Guide mode
BriveVan.exe -m LiveGuide [-w your_window_handler]

3.Launch Report Issue mode
BriveVan.exe -m ReportIssue [-w your_window_handler] [-U]
Add -U if you do not want to check update before reporting issue

4.Launch Feedback mode
BriveVan.exe -m Feedback [-w your_window_handler] -a application_name [-f attachment_file_path]
5.Output help
BriveVan.exe -h
", Constants.appName);
            // Shutdown runs after the modal MessageBox returns, so the process ends once the user
            // closes the usage text.
            Application.Current.Shutdown();
        }
        private static string GetAgrumentValue(string[] args, string key)
        {
            // Only the first occurrence of the key counts. A key given last yields null, and a
            // following switch is taken as the value: "-w -U" sets Window to "-U".
            int keyIndex =  Array.IndexOf(args, key);
            string value = null;
            if (keyIndex != -1 && keyIndex < args.Length - 1)
            {
                value = args[keyIndex + 1];
            }
            return value;
        }

        private static bool HasAgrument(string[] args, string key)
        {
            int keyIndex = Array.IndexOf(args, key);
            return !(keyIndex == -1);
        }
    }
}
