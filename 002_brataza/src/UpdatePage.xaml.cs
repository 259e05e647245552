/*
 * Handles the OK button of an update page: it calls EllemexAppLauncher.LaunchNCC and then asks the
 * context-assist callback given by the creator to go back.
 */
using brataza.Helper;
using brataza.EllemexConfiguration;
using System.Windows;
using System.Windows.Controls;

namespace brataza
{
    /// <summary>
    /// Interaction logic for UpdatePage.xaml
    /// </summary>
    public partial class UpdatePage : Page
    {
        private ReportIssue.IContextAssistCallback _callback;

        public UpdatePage(ReportIssue.IContextAssistCallback callback)
        {
            InitializeComponent();
            _callback = callback;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            EllemexAppLauncher.LaunchNCC();
            // The callback is dropped after one use, so a second OK click still launches but no
            // longer navigates back; a null callback skips navigation entirely.
            if(_callback != null)
            {
                _callback.GoBack();
                _callback = null;
            }
        }
    }
}
