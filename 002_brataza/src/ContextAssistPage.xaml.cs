/*
 * Shows context help in a top-most page that reacts to NewContextAdded events from
 * ContextMappingManager. Each event is moved onto the UI thread and brings this page into the main
 * window if it is not loaded. It then clears old data (loading), shows an error page (failed), or
 * fills the items page with FAQ, manual, tutorial and error links and records a
 * CurrentAssistContext. An inner frame shows the items page, web pages, the error page and report
 * or feedback pages. OnInnerPageLoaded keeps the title, Back state and button flags in step with
 * the shown page and drops journal entries, so Back goes through GoBackFromSubPage.
 */
using brataza.contextmapping;
using brataza.Helper;
using brataza.ReportIssue;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

namespace brataza
{
    /// <summary>
    /// Snapshot of one context event, handed to ReportIssueHelper; levels 1 to 4 take the event's
    /// first four operations in order.
    /// </summary>
    public class AssistContext : IAssistContext
    {
        public string Application { get; set; }
        public string Version { get; set; }
        public string Product { get; set; }
        public string ContextPath { get; set; }
        public IContextOperation ContextLevel1 { get; set; }
        public IContextOperation ContextLevel2 { get; set; }
        public IContextOperation ContextLevel3 { get; set; }
        public IContextOperation ContextLevel4 { get; set; }
        public IContextItem ContextScreen { get; set; }
        public IContextItem ContextError { get; set; }
        public string AttachmentPath { get; set; }
        public string ScreenshotPath { get; set; }
    }

    /// <summary>
    /// ContextAssistPage.xaml 的交互逻辑
    /// </summary>
    public partial class ContextAssistPage : Page, IRequestSize, IContextAssistCallback
    {
        const string tag = "ContextAssistPage";
        /// <summary>
        /// True between Loaded and Unloaded; a context event arriving while false first navigates
        /// the main window to this page.
        /// </summary>
        private bool isActive = false;

        private ContextAssitViewModel viewModel;
        /// <summary>
        /// Created once, on first need, and reused for every context; see CreateContextItemsPage
        /// and ShowContextItemsPageForNewContext.
        /// </summary>
        private ContextItemsPage contextItemsPage;
        /// <summary>
        /// Latest context path, kept even while a sub page is shown so GoBackFromSubPage can
        /// restore the breadcrumb.
        /// </summary>
        private string _contextPath;

        /// <summary>
        /// Title of the last selected help item, shown as the title once the WebBrowserPage it
        /// opened has loaded.
        /// </summary>
        private string webPageTitle;

        /// <summary>
        /// Window hints reported through IRequestSize: -1 for both dimensions, normal state,
        /// top-most, placed at the top right.
        /// </summary>
        public double RequestWidth
        {
            get
            {
                return -1;
            }
        }

        public double RequestHeight
        {
            get
            {
                return -1;
            }
        }

        public WindowState WindowState
        {
            get
            {
                return WindowState.Normal;
            }
        }

        public bool IsActive
        {
            get
            {
                return isActive;
            }
        }

        public bool IsTopMost
        {
            get
            {
                return true;
            }
        }

        public bool IsTopRight
        {
            get
            {
                return true;
            }
        }

        public bool IsMoveRightTop
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Null until the first successful context event and reset by CleanData; the report and
        /// feedback handlers refuse to start while it is null.
        /// </summary>
        public AssistContext CurrentAssistContext
        {
            get;
            private set;
        }

        public ContextAssistPage()
        {
            InitializeComponent();
            DataContext = viewModel = new ContextAssitViewModel();
            this.Loaded += ContextAssistPage_Loaded;
            this.Unloaded += ContextAssistPage_Unloaded;

            // The event can arrive while the page is not shown, which is why the handler navigates
            // the main window here.
            ContextMappingManager.Instance.NewContextAdded += Instance_NewContextAdded;
        }

        private void Instance_NewContextAdded(object sender, NewContextAddedEventArg e)
        {
            // BeginInvoke queues the work on this page's dispatcher, so the raiser is not blocked
            // and all UI access happens on the UI thread.
            this.Dispatcher.BeginInvoke( new Action(()=> {
                if(!this.IsActive)
                {
                    (Application.Current.MainWindow as MainWindow).Navigate(this);
                }

                // A loading event shows the loading state and clears the previous context without
                // touching the inner frame.
                if(e.IsLoading)
                {
                    this.viewModel.IsLoadingContext = true;
                    this.CleanData();
                    return;
                }
                else if(e.IsLoadingFailed)
                {
                    this.viewModel.IsLoadingContext = false;
                    NavigateToWebErrorPage(e.FailedReason);
                    return;
                }
                else
                {
                    this.viewModel.IsLoadingContext = false;
                    // The items page must be showing before UpdateContext, which uses CanGoBack to
                    // decide whether to refresh the breadcrumb.
                    this.ShowContextItemsPageForNewContext();

                    this.UpdateContext(e.Path);

                    // Links from all operations come first, in order, then the screen's links;
                    // null lists are skipped.
                    List<ContextLink> links = new List<ContextLink>();
                    if (e.Opertations != null)
                    {
                        foreach (var operation in e.Opertations)
                        {
                            if (operation.Links != null)
                            {
                                links.AddRange(operation.Links);
                            }
                        }
                    }                  

                    if (e.Screen != null && e.Screen.Links != null)
                    {
                        links.AddRange(e.Screen.Links);
                    }

                    // Each link lands in at most one of the three lists by its Type, and links of
                    // any other type are dropped. The queries run only when UpdateItems enumerates
                    // them.
                    IEnumerable<ContextItem> faqItems = from o in links
                                                        where o.Type == Constants.faqLinkType
                                                        select new ContextItem { Title = o.Text, Href = o.Href };

                    IEnumerable<ContextItem> manualItems = from o in links
                                                           where o.Type == Constants.manualLinkType
                                                           select new ContextItem { Title = o.Text, Href = o.Href };

                    IEnumerable<ContextItem> tutorialItems = from o in links
                                                             where o.Type == Constants.tutorialLinkType
                                                             select new ContextItem { Title = o.Text, Href = o.Href };

                    // Error links are not filtered by type. errorItems stays null when there is no
                    // error or it has no links, and UpdateItems receives that null.
                    IEnumerable<ContextItem> errorItems = null;
                    if(e.Error != null && e.Error.Links != null)
                    {
                        errorItems = from o in e.Error.Links
                                     select new ContextItem { Title = o.Text, Href = o.Href };
                    }

                    this.contextItemsPage.ViewModel.UpdateItems(faqItems, manualItems, tutorialItems, errorItems, e.ErrorMsg);
                    // The context is recorded last, so report and feedback become available only
                    // after the item lists are updated.
                    CreateCurrentAssistContext(e);
                }
            }));
        }

        /// <summary>
        /// Operations past the fourth are ignored. With two operations, ContextLevel1 and
        /// ContextLevel2 are set and levels 3 and 4 stay null.
        /// </summary>
        private void CreateCurrentAssistContext(NewContextAddedEventArg e)
        {
            CurrentAssistContext = new AssistContext()
            {
                Application = e.AppName,
                Version = e.AppVersion,
                Product = e.Product,
                ContextPath = e.Path,
                ContextScreen = e.Screen,
                ContextError = e.Error
            };

            if (e.Opertations != null && e.Opertations.Count > 0)
            {
                CurrentAssistContext.ContextLevel1 = e.Opertations[0];
                if (e.Opertations.Count > 1)
                {
                    CurrentAssistContext.ContextLevel2 = e.Opertations[1];
                    if (e.Opertations.Count > 2)
                    {
                        CurrentAssistContext.ContextLevel3 = e.Opertations[2];
                        if (e.Opertations.Count > 3)
                        {
                            CurrentAssistContext.ContextLevel4 = e.Opertations[3];
                        }
                    }
                }
            }
        }

        private void ContextAssistPage_Unloaded(object sender, RoutedEventArgs e)
        {
            this.isActive = false;
            // Clears the busy flag so it does not stay on if the page leaves while a report or
            // feedback page is still being created.
            this.viewModel.IsProcessing = false;
        }

        private void ContextAssistPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.isActive = true;
            // Each load re-checks the live guide box and makes sure the items page is in the
            // frame.
            this.liveGuideCheckBox.IsChecked = true;
            viewModel.IsProcessing = false;
            CreateContextItemsPage();
        }

        /// <summary>
        /// Does nothing when no context is recorded, so back-to-back loading events clear only
        /// once. Otherwise it drops the path, the breadcrumb and the item lists.
        /// </summary>
        private void CleanData()
        {
            if (this.CurrentAssistContext != null)
            {
                this.CurrentAssistContext = null;
                this._contextPath = null;
                this.viewModel.CleanData();
                if (this.contextItemsPage != null)
                {
                    this.contextItemsPage.ViewModel.CleanData();
                }
            }
        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
           
        }

        private void Browser_Navigated(object sender, NavigationEventArgs e)
        {
           
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            this.viewModel.IsBrowsing = false;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Only the browsing flag changes; marking the event handled stops it from bubbling
            // further.
            this.viewModel.IsBrowsing = true;
            e.Handled = true;
        }

        private void OnCloseLiveGuide(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).CloseAssitPage();
        }

        /// <summary>
        /// Ignored while a feedback page is already shown (flag set in OnInnerPageLoaded) or before
        /// any context exists. The busy flag spans the await, and a null page leaves the frame as
        /// it is.
        /// </summary>
        private async void OnClickFeedback(object sender, RoutedEventArgs e)
        {
            if (this.viewModel.IsSendFeedbackActived)
            {
                return;
            }

            if (CurrentAssistContext == null)
            {
                Logger.Warn("AssistContext is not ready, can not start send feedback", tag);
                return;
            }

            this.viewModel.IsProcessing = true;

            Page feedbackPage = await ReportIssueHelper.CreateFeedbackPage(CurrentAssistContext, this);
            if(feedbackPage != null)
            {
                innerFrame.Navigate(feedbackPage);
            }

            this.viewModel.IsProcessing = false;            
        }

        private void GoBackFromSubPage()
        {
            // The breadcrumb is restored from _contextPath because UpdateContext does not refresh
            // it while a sub page is shown.
            this.innerFrame.Navigate(this.contextItemsPage);
            viewModel.SetContextPath(this._contextPath);
        }

        /// <summary>
        /// Same guards and busy handling as OnClickFeedback, but for the live-guide report page.
        /// </summary>
        private async void OnClickReportIssue(object sender, RoutedEventArgs e)
        {            
            if (this.viewModel.IsReportIssueActived)
            {
                return;
            }

            if(CurrentAssistContext == null)
            {
                Logger.Warn("AssistContext is not ready, can not start report issue", tag);
                return;
            }

            this.viewModel.IsProcessing = true;

            Page reportIssuePage = await ReportIssueHelper.CreateReportIssuePageOnLiveGuide(CurrentAssistContext, this);
            if (reportIssuePage != null)
            {
                innerFrame.Navigate(reportIssuePage);
            }

            this.viewModel.IsProcessing = false;
        }

        private void OnClickBack(object sender, RoutedEventArgs e)
        {
            GoBackFromSubPage();
        }

        private void OnInnerPageNavigating(object sender, NavigatingCancelEventArgs e)
        {
            // Removing the back entry on every navigation keeps the frame's journal empty, so its
            // own back navigation has nothing to return to.
            innerFrame.NavigationService.RemoveBackEntry();
        }

        private void OnInnerPageLoaded(object sender, NavigationEventArgs e)
        {
            innerFrame.NavigationService.RemoveBackEntry();

            Page page = e.Content as Page;

            // Both flags are reset first and then set again from the loaded page's type, so only
            // the shown page's button stays marked as active.
            this.viewModel.IsReportIssueActived = this.viewModel.IsSendFeedbackActived = false;
            if (page != null)
            {
                viewModel.Title = page.Title;
                if(page is WebBrowserPage)
                {
                    // Web pages take the selected item's title instead of their own Title.
                    viewModel.Title = webPageTitle;
                }
                if (ReportIssueHelper.Manager != null && ReportIssueHelper.Manager.GetPageType(page) == ReportIssueType.FeedBack)
                {                  
                    this.viewModel.IsSendFeedbackActived = true;
                }

                if (ReportIssueHelper.Manager != null && ReportIssueHelper.Manager.GetPageType(page) == ReportIssueType.LiveGuide)
                {                  
                    this.viewModel.IsReportIssueActived = true;
                }
            }
            bool isContextItemsPage = page is ContextItemsPage;
            // Back is offered for every page except the items page; empty content gives false.
            viewModel.CanGoBack = page != null && !isContextItemsPage;
        }

        private void CreateContextItemsPage()
        {
            if (this.contextItemsPage == null)
            {
                this.contextItemsPage = new ContextItemsPage();
                contextItemsPage.ContextItemSelected += ContextItemsPage_ContextItemSelected;
            }
                   
            // Skips navigating when the items page is already shown, so reloading this page adds
            // no extra navigation.
            if(innerFrame.Content != contextItemsPage)
            {
                innerFrame.Navigate(contextItemsPage);
            }
        }

        private void ShowContextItemsPageForNewContext()
        {
            if (this.contextItemsPage == null)
            {
                this.contextItemsPage = new ContextItemsPage();
                contextItemsPage.ContextItemSelected += ContextItemsPage_ContextItemSelected;
                innerFrame.Navigate(contextItemsPage);
            }
            else if (innerFrame.Content is NoInternetWindowsSystemErrorPage)
            {
                // A new context replaces the error page of a failed load; other sub pages (a
                // report form, a help page) stay until Back.
                innerFrame.Navigate(contextItemsPage);
                // The frame finishes navigating later, so CanGoBack is cleared here so that the
                // UpdateContext call right after it refreshes the breadcrumb.
                viewModel.CanGoBack = false;
            }
        }

        private void UpdateContext(string contextPath)
        {
            this._contextPath = contextPath;
            // While a sub page is shown, only the path is stored; the breadcrumb updates when
            // GoBackFromSubPage runs.
            if (!viewModel.CanGoBack)
            {
                viewModel.SetContextPath(this._contextPath);
            }
        }

        private void ContextItemsPage_ContextItemSelected(object sender, ContextItemSelectedEventArgs e)
        {
            // The Href is escaped before going into the query, so "a b?c" becomes "a%20b%3Fc" and
            // cannot break the query string.
            string dest = string.Format(Constants.webBrowserPageUriTemplate, Constants.uriQueryKey, Uri.EscapeDataString(e.SelectItem.Href));
            innerFrame.Navigate(new Uri(dest));

            // Set after Navigate, but read only when the frame raises its loaded event for the web
            // page.
            webPageTitle = e.SelectItem.Title;
        }

        private void OnClickUpdate(object sender, MouseButtonEventArgs e)
        {
            EllemexAppLauncher.LaunchNCC();
        }

        #region IContextAssistCallback implementation

        /// <summary>
        /// Callbacks for sub pages: return to the items page, toggle the busy indicator, or show
        /// another page in the inner frame.
        /// </summary>
        public void GoBack()
        {
            GoBackFromSubPage();
        }

        public void Processing()
        {
            viewModel.IsProcessing = true;
        }

        public void Processed()
        {
            viewModel.IsProcessing = false;
        }

        public void Go(Page page)
        {
            this.innerFrame.Navigate(page);
        }

        public void NavigateToWebErrorPage(WebError error)
        {
            // A new error page is built for each error and shown through Go.
            NoInternetWindowsSystemErrorPage noInternetPage = new NoInternetWindowsSystemErrorPage(error);
            Go(noInternetPage);
        }

        #endregion IContextAssistCallback implementation

    }
}
