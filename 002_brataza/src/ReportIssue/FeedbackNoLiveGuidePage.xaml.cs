/*
 * Hosts the feedback form that the report-issue module supplies, shown inside this page's
 * `browser` control. When the page loads, it asks ReportIssueHelper for the module's feedback page
 * and raises a busy flag while it waits. A host can call Init4Loaded before or after that page
 * exists, and the context reaches the module either way. The module then drives busy state and
 * navigation through the IContextAssistCallback methods.
 */
using brataza.Helper;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace brataza.ReportIssue
{
    /// <summary>
    /// Interaction logic for FeedbackNoLiveGuidePage.xaml
    /// </summary>
    public partial class FeedbackNoLiveGuidePage : Page, IContextAssistCallback
    {
        /// <summary>
        /// The module's root feedback page. It stays null until creation finishes, or for good if
        /// there is no manager. GoBack compares against it to tell the root page from pages the
        /// module pushed later.
        /// </summary>
        Page basePage = null;
        System.Action backFunction;
        FeedbackNoLiveGuidePageViewModel viewModel = null;
        /// <summary>
        /// isInitialized and currentConext keep an Init4Loaded call that arrived while basePage was
        /// still null, so Go2FeedbackPage can replay it once the page exists.
        /// </summary>
        bool isInitialized = false;
        AssistContext currentConext = null;
        System.Action backAction;

        public System.Action BackFunction
        {
            get { return backFunction; }
            set { backFunction = value; }
        }

        public FeedbackNoLiveGuidePage()
        {
            DataContext = viewModel = new FeedbackNoLiveGuidePageViewModel();

            InitializeComponent();

            Loaded += FeedbackNoLiveGuidePage_Loaded;
        }

        async void FeedbackNoLiveGuidePage_Loaded(object sender, RoutedEventArgs e)
        {
            await Go2FeedbackPage();
        }

        async Task Go2FeedbackPage()
        {
            viewModel.IsProcessingReportIssue = true;

            // Context and callback are passed as null here because they may not be known yet; they
            // reach the module later through FeedbackInit4Loaded. If configuration or module
            // loading fails, the result is an error page; it is null only when no manager exists,
            // and then nothing is navigated.
            basePage = await ReportIssueHelper.CreateFeedbackPage(null, null);

            if (basePage != null)
            {
                browser.Navigate(basePage);
                // Replays a deferred Init4Loaded. Without this, a host that initialised early
                // would never hand its context to the module's page.
                if (isInitialized)
                {
                    ReportIssueHelper.FeedbackInit4Loaded(basePage, currentConext, this);
                }
            }

            viewModel.IsProcessingReportIssue = false;
        }

        /// <summary>
        /// Applies the context right away if the module page already exists; otherwise it stores
        /// the context for Go2FeedbackPage. BackFunction is updated on both paths.
        /// </summary>
        internal void Init4Loaded(AssistContext currentConext, System.Action backFunction)
        {
            this.BackFunction = backFunction;

            if (basePage != null)
            {
                ReportIssueHelper.FeedbackInit4Loaded(basePage, currentConext, this);
            }
            else
            {
                isInitialized = true;
                this.currentConext = currentConext;
            }
        }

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
        /// While the browser shows a page the module pushed, this returns to the root page. Only
        /// from the root page does it hand control back to the host through BackFunction, which
        /// does nothing if unset.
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
    }

    /// <summary>
    /// Holds only the busy flag. The setter raises PropertyChanged on every assignment, even when
    /// the value is unchanged, so bindings on the page's DataContext always see it.
    /// </summary>
    internal class FeedbackNoLiveGuidePageViewModel : ViewModelBase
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
