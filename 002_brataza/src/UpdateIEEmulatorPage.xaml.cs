/*
 * Relaunches the running executable with administrator elevation to run its UpdateIEEmulator mode,
 * then shuts this instance down. The start request asks for elevation through the runas verb and
 * passes the arguments "-m UpdateIEEmulator".
 */
using brataza.Helper;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace brataza
{
    /// <summary>
    /// Interaction logic for UpdateIEEmulatorPage.xaml
    /// </summary>
    public partial class UpdateIEEmulatorPage : Page
    {
        public UpdateIEEmulatorPage()
        {
            InitializeComponent();
        }

        private void OnContinue(object sender, RoutedEventArgs e)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = asm.Location;
            psi.Arguments = "-m UpdateIEEmulator";
            psi.Verb = "runas";

            var longProcess = new Process();
            longProcess.StartInfo = psi;
            try
            {
                longProcess.Start();
                // Shutdown runs only after Start has returned. If the elevated start throws, for
                // instance because the elevation prompt is refused, the warning is logged and this
                // instance stays open.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                Logger.Warn($"Can not start process as admin right, {ex.Message}", "general");
            }
        }
    }
}
