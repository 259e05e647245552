/*
 * Hosts the module's report-issue form for use without a live-guide context. When the page loads,
 * it asks ReportIssueHelper for the non-live-guide page, which may come back as an error or update
 * page, and shows a busy flag while it waits. The module then drives busy state and navigation
 * through the IContextAssistCallback methods.
 */
using brataza.Helper;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace brataza.ReportIssue
{
    /// <summary>
    /// Interaction logic for ReportIssueNoLiveGuidePage.xaml
    /// </summary>
    public partial class ReportIssueNoLiveGuidePage : Page, IContextAssistCallback
    {
        #region fields
        /// <summary>
        /// Root page returned by the helper, which may be an error or update page. It stays null if
        /// no manager exists. GoBack compares against it to tell the root page from pages pushed
        /// later.
        /// </summary>
        Page basePage = null;
        System.Action backFunction;
        ReportIssueNoLiveGuideViewModel viewModel;
        #endregion

        #region properties
        public System.Action BackFunction
        {
            get { return backFunction; }
            set { backFunction = value; }
        }
        #endregion

        #region ctor
        public ReportIssueNoLiveGuidePage()
        {
            DataContext = viewModel = new ReportIssueNoLiveGuideViewModel();

            InitializeComponent();

            Loaded += ReportIssueNoLiveGuidePage_Loaded;
        }
        #endregion

        #region events
        /// <summary>
        /// The async void form is required by the event signature; Go2ReportIssuePage does the
        /// work.
        /// </summary>
        async void ReportIssueNoLiveGuidePage_Loaded(object sender, RoutedEventArgs e)
        {
            await Go2ReportIssuePage();
        }
        #endregion

        #region IContextAssistCallback
        public void Processing()
        {
            viewModel.IsProcessingReportIssue = true;
        }

        public void Processed()
        {
            viewModel.IsProcessingReportIssue = false;

        }

        public void Go(System.Windows.Controls.Page page)
        {
            browser.Navigate(page);
        }

        /// <summary>
        /// Returns to the root page from any page pushed on top of it. Only from the root page does
        /// it call BackFunction, which does nothing if unset.
        /// </summary>
        public void GoBack()
        {
            if (browser.Content != this.basePage)
            {
                browser.Navigate(this.basePage);
            }
            else
            {
                if (BackFunction != null)
                {
                    BackFunction();
                }
            }
        }
        #endregion
        #region methods
        async Task Go2ReportIssuePage()
        {
            viewModel.IsProcessingReportIssue = true;

            // This page itself is the callback, so the module can call Processing, Go and GoBack
            // on it.
            basePage = await ReportIssueHelper.CreateReportIssuePageOnNonLiveGuide(this);

            if (basePage != null)
            {
                browser.Navigate(basePage);
            }

            viewModel.IsProcessingReportIssue = false;
        }

        /// <summary>
        /// Navigates straight to a new update page without changing basePage, so GoBack from there
        /// returns to the root page.
        /// </summary>
        public void ShowUpdatePage()
        {
            browser.Navigate(ReportIssueHelper.CreateUpdatePage(this));
        }
        #endregion
    }

    /// <summary>
    /// Holds only the busy flag. The setter raises PropertyChanged on every assignment so bindings
    /// on the page's DataContext stay current.
    /// </summary>
    internal class ReportIssueNoLiveGuideViewModel : ViewModelBase
    {
        bool isProcessingReportIssue;
        public bool IsProcessingReportIssue
        {
            get { return isProcessingReportIssue; }
            set
            {
                isProcessingReportIssue = value;
                OnPropertyChanged("IsProcessingReportIssue");
            }
        }
    }
}
