/*
 * Hosts the help and support area: a side menu of sections drives a view model, and a frame shows
 * either a WebBrowser page or local WPF pages such as About, report-issue and feedback. Menu
 * clicks and launch modes call SelectMenuItem, the view model raises PageSource changes, and
 * ViewModel_PropertyChanged points frameBrowser at the new source. Frame and browser events then
 * hook HTML click handlers and record visited URIs in the view model's NavManager for back
 * navigation. They also send marked links to the system browser and replace failed loads with an
 * error page. Each Relayout uses the window width to expand, iconize or hide the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Net;
using brataza.Helper;
using System.Windows.Threading;
using mshtml;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using brataza.ReportIssue;
using System.IO;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Input.StylusPlugIns;
using brataza.UIControls;

namespace brataza
{
    /// <summary>
    /// Interaction logic for GetStartedPage.xaml
    /// </summary>
    public partial class GetStartedPage : Page, IRequestSize, INavigationBack
    {
        const String tag = "GetStartedPage";
        /// <summary>
        /// Current sidebar layout. It starts Hidden and changes only in FoldMenuTitle,
        /// UnfoldMenuTitle and ClapseMenuTitle.
        /// </summary>
        SideBarState sideBarState = SideBarState.Hidden;
        GetStartedViewModel viewModel;
        private const int iconWidth=34;
        private const String httpScheme = "http://";
        private const String httpsScheme = "https://";
        private const string httpYoutubeUri = "http://www.youtube.com";
        /// <summary>
        /// Last URI handed to the frame or browser. Frame_Navigating and ViewModel_LocalNavigating
        /// compare against it to avoid repeated history entries, and it is logged when a navigation
        /// comes from a resource with no Uri.
        /// </summary>
        private string browserUri;
        /// <summary>
        /// Width thresholds for RelayoutOnWindows: at 800 or more the menu is expanded, from 560 up
        /// to 800 it is iconized, and below 560 it is hidden. For example, an ActualWidth of 700
        /// folds the menu to icons.
        /// </summary>
        private const int overlapSize = 560;
        private const int pushSize = 800;
        /// <summary>
        /// Query fragment that marks a link to be opened in the system browser; see
        /// OpenUriInDefaultBrowser.
        /// </summary>
        private const string target_blank = "target=_blank";
        private const string docComplete = "complete";
        /// <summary>
        /// Feedback values stored by ShowFeedback and read by InitLoadedFeedbackPage, which may run
        /// later when the feedback page finishes loading.
        /// </summary>
        private string application4Feedback;
        private string product4Feedback;
        private string attachment;
        private string _curPage = "";
        private TimeSpan failedTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Order matters. The selection brush must exist before SelectMenuItem paints panels, and
        /// InitIEEmulatorVersionCheck may restart the process before any page loads.
        /// PushPreloadingWebPage subscribes to PageSource changes before it picks the start
        /// section. A PageSource change raised by the earlier SelectMenuItem(0) in InitMenuTitles
        /// comes before that subscription, so the frame follows only selections made from
        /// PushPreloadingWebPage on.
        /// </summary>
        public GetStartedPage(LaunchMode mode = LaunchMode.normal, LaunchSettings settings = null)
        {
            SetSelectionColor();

            InitializeComponent();
            this.DataContext = viewModel = new GetStartedViewModel();
            SizeChanged += new SizeChangedEventHandler(GetStartedPage_SizeChanged);

            InitIEEmulatorVersionCheck();
            InitMenuTitles();
            AddSunMenuItemsTapHandler();
            PushPreloadingWebPage(mode, settings);
            OnAppearing();

            var mw = (System.Windows.Application.Current.MainWindow as MainWindow);
            // Listens to the main window's own navigation so that a return to this page can
            // recover a start load that never got a source.
            mw.NavigationService.Navigated += NavigationService_Navigated;
        }

        /// <summary>
        /// Acts only when the main window returns to this page with ExtraData set to true. If the
        /// frame has no source and a load is still pending, it steps the NavManager back and
        /// reselects index 1, the section preloaded in normal mode.
        /// </summary>
        void NavigationService_Navigated(object sender, NavigationEventArgs e)
        {
            if (e.Content is GetStartedPage && e.ExtraData!=null && (bool)e.ExtraData)
            {
                if (viewModel.IsLoading && frameBrowser.Source == null)
                {
                    Logger.Debug("Refreshing...", "general");
                    viewModel.NavManager.GoBack();
                    SelectMenuItem(1);
                }
            }
        }

        private void SetSelectionColor()
        {
            // The brush is one instance. SelectMenuItem finds highlighted panels by comparing
            // against this same reference, so replacing it between calls would leave old
            // highlights in place.
            SelectionBrush = new SolidColorBrush(Colors.Green);
        }

        public Thickness PagePadding
        {
            get;
            private set;
        }

        public Brush SelectionBrush
        {
            get;
            set;
        }

        /// <summary>
        /// Fixed IRequestSize values: the page never asks for a topmost, corner or maximized
        /// window.
        /// </summary>
        public double RequestWidth { get {return -1;} } 
        public double RequestHeight { get {return -1;} } 
        public WindowState WindowState { get { return WindowState.Normal; } }
        public bool IsTopMost { get { return false; } }
        public bool IsTopRight { get { return false; } }
        public bool IsMoveRightTop { get { return false; } }

        /// <summary>
        /// Selects the first section and wires both menu copies. It also closes the popup whenever
        /// the main window loses activation or moves.
        /// </summary>
        void InitMenuTitles()
        {
            SelectMenuItem(0);
            AddMenuTitleEventHandles();
            Application.Current.MainWindow.Deactivated += this.Deactivated;
            Application.Current.MainWindow.LocationChanged += new EventHandler(MainWindow_LocationChanged);
        }

        /// <summary>
        /// The side menu and the popup menu list the same items in the same order. Each pair gets
        /// the same handler and therefore the same index in SelectMenuItem.
        /// </summary>
        void AddMenuTitleEventHandles()
        {
            AddMouseUpEventHandler(this.welcomeMenuItem, this.MenuTitles_SelectWelcome);
            AddMouseUpEventHandler(this.faqMenuItem, this.MenuTitles_SelectFaq);
            AddMouseUpEventHandler(this.manualsMenuItem, this.MenuTitles_SelectManuals);
            AddMouseUpEventHandler(this.tutorialsMenuItem, this.MenuTitles_SelectTutorials);
            AddMouseUpEventHandler(this.glossaryMenuItem, this.MenuTitles_SelectGlossary);
            AddMouseUpEventHandler(this.forumMenuItem, this.MenuTitles_SelectForum);
            AddMouseUpEventHandler(this.reportIssueMenuItem, this.MenuTitles_SelectReportIssue);
            AddMouseUpEventHandler(this.howtoMenuItem, this.MenuTitles_SelectHowTo);

            AddMouseUpEventHandler(this.welcomeMenuPopItem, this.MenuTitles_SelectWelcome);
            AddMouseUpEventHandler(this.faqMenuPopItem, this.MenuTitles_SelectFaq);
            AddMouseUpEventHandler(this.manualsMenuPopItem, this.MenuTitles_SelectManuals);
            AddMouseUpEventHandler(this.tutorialsMenuPopItem, this.MenuTitles_SelectTutorials);
            AddMouseUpEventHandler(this.glossaryMenuPopItem, this.MenuTitles_SelectGlossary);
            AddMouseUpEventHandler(this.forumMenuPopItem, this.MenuTitles_SelectForum);
            AddMouseUpEventHandler(this.reportIssueMenuPopItem, this.MenuTitles_SelectReportIssue);
            AddMouseUpEventHandler(this.howtoMenuPopItem, this.MenuTitles_SelectHowTo);
        }

        void MenuTitles_SelectWelcome(object sender, EventArgs e)
        {
            SelectMenuItem(0);
        }

        void MenuTitles_SelectFaq(object sender, EventArgs e)
        {
            SelectMenuItem(1);
        }

        void MenuTitles_SelectManuals(object sender, EventArgs e)
        {
            SelectMenuItem(2);
        }

        void MenuTitles_SelectTutorials(object sender, EventArgs e)
        {
            SelectMenuItem(3);
        }

        void MenuTitles_SelectGlossary(object sender, EventArgs e)
        {
            SelectMenuItem(4);
        }

        void MenuTitles_SelectForum(object sender, EventArgs e)
        {
            SelectMenuItem(5);
        }

        void MenuTitles_SelectReportIssue(object sender, EventArgs e)
        {
            SelectMenuItem(6);
        }

        void MenuTitles_SelectHowTo(object sender, EventArgs e)
        {
            // Index 7 is the only section that opens an external page. The flag marks a real
            // click, as opposed to a call from UpdateSelection.
            SelectMenuItem(7,true);
        }


        /// <summary>
        /// Highlights one entry in both menus and, for any index but 7, makes the matching
        /// view-model item current. Called with -1 (from UpdateSelection when the current item is
        /// not in the list), it only clears highlights, hides the sub menu and relayouts.
        /// </summary>
        void SelectMenuItem(int menuIndex,bool forOpenUrl=false)
        {
            // The page background must be a SolidColorBrush; its colour is what deselected panels
            // go back to.
            var defaultColor = ((Background as SolidColorBrush).Color);

            foreach (var child in menuTitles.Children)
            {
                Panel panel = child as Panel;
                var childColor = panel.Background as SolidColorBrush;

                // Only panels with no brush or with the exact SelectionBrush instance are reset,
                // so panels given another colour keep it.
                if (childColor==null || childColor==SelectionBrush)
                    panel.Background = new SolidColorBrush(defaultColor);
            }

            foreach (var child in menuTitlesPop.Children)
            {
                Panel panel = child as Panel;
                var childColor = panel.Background as SolidColorBrush;

                if (childColor == null || childColor == SelectionBrush)
                    panel.Background = new SolidColorBrush(defaultColor);
            }


            // Indexes from 0 up to Children.Count - 2 pass this check, so the last child of
            // menuTitles is never highlighted here.
            if (menuIndex != -1 && menuIndex<(menuTitles.Children.Count-1) )
            {
                // Index 7 does not change the view-model selection, so the frame keeps its current
                // page. The external link opens only when forOpenUrl is true.
                if (menuIndex == 7)
                {
                    if (forOpenUrl)
                        System.Diagnostics.Process.Start("https://howto.example");
                }
                else
                    viewModel.SelectGetStartedItem = viewModel.GetStartedItems[menuIndex];

                if (menuIndex < this.menuTitles.Children.Count)
                {
                    (this.menuTitles.Children[menuIndex] as Panel).Background = SelectionBrush;
                    (this.menuTitlesPop.Children[menuIndex] as Panel).Background = SelectionBrush;
                }
            }
            
            // Sections 2 and 3 show the sub menu bar and the others hide it. Index 7 leaves the
            // bar as it was.
            if(menuIndex!=7)
            {
                if (menuIndex == 2 || menuIndex == 3)
                    this.subMenuBar.Visibility = Visibility.Visible;
                else
                    this.subMenuBar.Visibility = Visibility.Collapsed;
            }

            // Relayout also closes the popup menu, so choosing an item from the popup dismisses
            // it.
            Relayout();
        }

        void UpdateSelection()
        {
            // IndexOf returns -1 when the selected item is null or not in the list, and
            // SelectMenuItem then only clears highlights.
            int index=viewModel.GetStartedItems.IndexOf(viewModel.SelectGetStartedItem);
            SelectMenuItem(index);
        }

        void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            ClosePopupMenu();
        }

        private void Deactivated(object sender, EventArgs e)
        {
            ClosePopupMenu();
        }

        void ClosePopupMenu()
        {
           if (popMenuTitiles.IsOpen)
               popMenuTitiles.IsOpen = false;
        }
        /// <summary>
        /// At 800 pixels or more the button toggles between the expanded and iconized sidebar.
        /// Narrower windows open or close the popup copy of the menu instead. Any later Relayout
        /// resets the sidebar from the width again.
        /// </summary>
        private void MenuExpandContainer_MouseDown(object sender, RoutedEventArgs e)
        {
            if (this.ActualWidth>=pushSize)
            {
                if (sideBarState == SideBarState.Expanded )
                    FoldMenuTitle();
                else
                    UnfoldMenuTitle();
            }
            else
            {
                Logger.Debug(String.Format("popMenuTitiles.IsOpen={0},Height={1}", popMenuTitiles.IsOpen,menuTitlesPop.Height),"general");

                if (popMenuTitiles.IsOpen == false)
                    this.popMenuTitiles.IsOpen = true;
                else
                    popMenuTitiles.IsOpen = false;
            }
        }

        void SetSubMenuTextVisibility(bool isVisible = false)
        {
            viewModel.IsTextVisiable = isVisible;
        }


        /// <summary>
        /// Each sub menu child must be a StackPanel whose first child is a Label. The label's text
        /// is the key passed to the view model.
        /// </summary>
        void AddSunMenuItemsTapHandler()
        {
            foreach (var child in submenuTitles.Children)
            {
                AddMouseUpEventHandler(child as StackPanel, TapSubMenuGesture_Tapped);
            }
        }

        private void TapSubMenuGesture_Tapped(object sender, EventArgs e)
        {

            // If the first child is not a Label, lb is null and the tap only relayouts.
            Label lb = (sender as StackPanel).Children[0] as Label;
            if(lb!=null)
                viewModel.SetSelectSubItem(lb.Content as String);
            Relayout();
        }


        public bool CanBack
        {
            get
            {
                return viewModel.NavManager.CanGoBack();
            }
        }

        /// <summary>
        /// Back history lives in the view model's NavManager, not in the frame journal.
        /// Frame_Navigating and Frame_LoadCompleted keep that journal empty.
        /// </summary>
        public void GoBack()
        {
            if(viewModel.NavManager.CanGoBack())
                viewModel.NavManager.GoBack();
            Relayout();
        }

        /// <summary>
        /// Raised with null EventArgs after a navigation that may have added a NavManager entry, so
        /// hosts can read CanBack again.
        /// </summary>
        public event EventHandler BackChanged;

        /// <summary>
        /// Matches only the plain http form of the fixed YouTube address. Frame_Navigating keeps
        /// such URIs out of history.
        /// </summary>
        private static bool IsUnsecureYoutubeUri(string uri)
        {
            return uri.StartsWith(httpYoutubeUri);
        }
        private static bool IsHttpUri(string uri)
        {
            return uri.StartsWith(httpScheme) || uri.StartsWith(httpsScheme);
        }

        /// <summary>
        /// Opens the URI with the system's default handler only if it parses as an absolute http or
        /// https URI. Anything else, including relative links or raw HTML, is dropped without
        /// error.
        /// </summary>
        private static void StartWebUri(string uri)
        {
            Uri parsed;
            if (Uri.TryCreate(uri, UriKind.Absolute, out parsed) &&
                (parsed.Scheme == Uri.UriSchemeHttp || parsed.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(parsed.AbsoluteUri);
            }
        }

        #region Browser Event
        /// <summary>
        /// A navigation inside the hosted WebBrowser to any host other than the inner page host is
        /// recorded on the view model's current item without further action, and the loading flag
        /// is turned on.
        /// </summary>
        void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            Logger.Debug("Browser_Navigating " + e.Uri.OriginalString + " Result:" + e.NavigationMode, tag);
            if (!e.Uri.Host.Equals(Constants.ieInnerPageHost,StringComparison.OrdinalIgnoreCase))
            {
                viewModel.GoIntoSelectedGetStartItemNoAction(e.Uri);
                viewModel.IsLoading = true;
            }
        }

        /// <summary>
        /// Mouse-up handler for the HTML document. For an anchor with no href, an https URL passed
        /// to open(...) in its markup is launched in the system browser. A source that is not an
        /// anchor throws on the cast and ends in the empty catch. On every path returnValue ends
        /// false, which cancels the event's default action.
        /// </summary>
        void IEvent_onmouseup(IHTMLEventObj pEvtObj)
        {
            pEvtObj.returnValue = true;
            try
            {
                var anchorelement = (HTMLAnchorElement)pEvtObj.srcElement;
                if ((anchorelement != null) && (string.IsNullOrEmpty(anchorelement.href)))
                {
                    string outerHtml = anchorelement.outerHTML;
                    if (!string.IsNullOrEmpty(outerHtml))
                    {
                        string url = searchForDownloadLink(outerHtml);
                        if (url.Length > 0)
                        {
                            StartWebUri(url);
                        }
                    }
                }
            }
            catch
            {
            }
            pEvtObj.returnValue = false;
        }

        string searchForDownloadLink(string outerStr)
        {
            string url = "";
            int pos1 = outerStr.IndexOf("open('https");
            if (pos1 > 0)
            {
                int pos2 = outerStr.IndexOf("')", pos1);
                if (pos2 > 0)
                {
                    url = outerStr.Substring(pos1 + 6, pos2 - pos1 - 6);
                }
            }
            return url;
        }

        /// <summary>
        /// Same steps as IEvent_onmouseup, for the mouse-down event.
        /// </summary>
        void IEvent_onmousedown(IHTMLEventObj pEvtObj)
        {
            pEvtObj.returnValue = true;
            try
            {
                var anchorelement = (HTMLAnchorElement)pEvtObj.srcElement;
                if ((anchorelement != null) && (string.IsNullOrEmpty(anchorelement.href)))
                {
                    string outerHtml = anchorelement.outerHTML;
                    if (!string.IsNullOrEmpty(outerHtml))
                    {
                        string url = searchForDownloadLink(outerHtml);
                        if (url.Length > 0)
                        {
                            StartWebUri(url);
                        }
                    }
                }
            }
            catch
            {
            }
            pEvtObj.returnValue = false;
        }

        /// <summary>
        /// Hooks click and mouse-up on each newly navigated HTML document through
        /// ComAwareEventInfo, because the mshtml document events are COM events. It then disables
        /// the browser context menu, with IsObsoleteBrowser as the callback for the
        /// obsolete-browser check.
        /// </summary>
        void Browser_Navigated(object sender, NavigationEventArgs e)
        {
            WebBrowser browser = sender as WebBrowser;
            Logger.Debug("Browser_Navigated " + e.Uri, tag);
            if (browser.Document is IHTMLDocument2)
            {
                new System.Runtime.InteropServices.ComAwareEventInfo(typeof(HTMLDocumentEvents2_Event), "onclick")
                    .AddEventHandler(browser.Document, new HTMLDocumentEvents2_onclickEventHandler(ClickEventHandler));
                new System.Runtime.InteropServices.ComAwareEventInfo(typeof(HTMLDocumentEvents2_Event), "onmouseup")
                    .AddEventHandler(browser.Document, new HTMLDocumentEvents2_onmouseupEventHandler(IEvent_onmouseup));
            }
            IECompatibleChecker.DisableBrowserContextMenu(browser, IsObsoleteBrowser);
        }

        /// <summary>
        /// A null Uri means the content came from a resource, so the method returns early and
        /// leaves IsLoading unchanged. Otherwise loading ends, and if IECompatibleChecker reports a
        /// failed load the system error page replaces it.
        /// </summary>
        void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            WebBrowser browser = sender as WebBrowser;
            if (e.Uri != null)
                Logger.Debug("Browser_LoadCompleted " + e.Uri.OriginalString + " Result:" + e.WebResponse, tag);
            else
            {
                Logger.Debug("Browser_LoadCompleted from resource " + browserUri, tag);
                return;
            }
            viewModel.IsLoading = false;

            if (!IECompatibleChecker.IsBrowserLoadSucceeded(browser, e.Uri.OriginalString))
            {
                HandleNavigationError(e.Uri);
            }
        }

        /// <summary>
        /// Document onclick handler: returning true lets the browser follow the link, and false
        /// cancels it. When IsManaulPage() is false, links with no target or a _self target stay in
        /// place and other targets open externally. When it is true, PDF links and links outside
        /// the fixed host fragment open externally. For a null href, outerHTML is passed, which
        /// StartWebUri launches only if it is an absolute http(s) URI.
        /// </summary>
        private bool ClickEventHandler(IHTMLEventObj e)
        {
            var anchor = (HTMLAnchorElement)e.srcElement;

            if (anchor == null)
            {
                return false;
            }
            else if (anchor.href != null)
            {
                if (!viewModel.IsManaulPage())
                {
                    string target = anchor.target;
                    if (string.IsNullOrEmpty(target) || target.Contains("_self"))
                        return true;
                    StartWebUri(anchor.href);
                }
                else if(anchor.href.EndsWith(".pdf") || !anchor.href.Contains("neroknowhow"))
                {
                    StartWebUri(anchor.href);
                    e.returnValue = false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                StartWebUri(anchor.outerHTML);
            }

            return false;
        }

        #endregion

        #region Frame Event
        /// <summary>
        /// Removing the back entry keeps the frame journal empty, because history is kept by the
        /// NavManager. WebBrowser content gets its events hooked and the IE emulation state
        /// checked. Any other content is a local page, so loading ends and known page types are
        /// initialized.
        /// </summary>
        void Frame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            frameBrowser.NavigationService.RemoveBackEntry();
            Logger.Debug("Frame loadcompleted " + e.Uri, tag);
            WebBrowser browser = e.Content as WebBrowser;
            if (browser != null)
            {
                browser.Navigating += new NavigatingCancelEventHandler(Browser_Navigating);
                browser.Navigated += new NavigatedEventHandler(Browser_Navigated);
                browser.LoadCompleted += new LoadCompletedEventHandler(Browser_LoadCompleted);
                browser.LostFocus += Browser_LostFocus;
                browser.GotFocus += Browser_GotFocus;
                CheckIfIEEmulatorVersionSetted();
            }
            else
            {
                viewModel.IsLoading = false;
                Page page = e.Content as Page;

                if (page != null)
                {
                    HandlePageInit(page);
                }
            }
        }

        /// <summary>
        /// Each local page type gets its own wiring: link events for About, a back callback for the
        /// report page, and the stored feedback context for the feedback page.
        /// </summary>
        void HandlePageInit(Page page)
        {
            if (page is AboutPage)
            {
                HandleAboutPageInit(page as AboutPage);
            }
            else if (page is ReportIssue.ReportIssueNoLiveGuidePage)
            {
                (page as ReportIssue.ReportIssueNoLiveGuidePage).BackFunction = GoBack;
            }
            else if (page is ReportIssue.FeedbackNoLiveGuidePage)
            {
                InitLoadedFeedbackPage(page);
            }
        }

        void Frame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            Logger.Debug("Frame navigationfailed " + e.Uri, tag);
            // This overload reads the WebException to choose the error page and marks the failure
            // handled.
            HandleNavigationError(sender as Frame, e);
            
        }
        /// <summary>
        /// Main routing point for frame navigations. A null Uri is a resource load and is only
        /// logged. Links with the open-externally marker are cancelled and sent to the default
        /// browser. Otherwise the menu highlight is synced, and a new http(s) URI is stored in the
        /// NavManager and in browserUri before BackChanged is raised. A search term found in the
        /// URI is shown in the search box.
        /// </summary>
        void Frame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            frameBrowser.NavigationService.RemoveBackEntry();
            if (e.Uri != null)
                Logger.Debug("Frame_Navigating " + e.Uri.OriginalString + " EventType " + e.NavigationMode, tag);
            else
            {
                Logger.Debug("Frame_Navigating from resource " + browserUri, tag);
                return;
            }
            viewModel.IsLoading = true;
            // If the URI goes to the default browser, the frame navigation is cancelled and the
            // loading flag set just above is cleared again.
            if (OpenUriInDefaultBrowser(e.Uri.OriginalString))
            {
                e.Cancel = true;
                viewModel.IsLoading = false;
                return;
            }
            UpdateSelection();

            // A repeat of browserUri adds no history and raises no BackChanged here. Non-http
            // URIs, such as pack URIs, skip this branch.
            if (browserUri != e.Uri.OriginalString && IsHttpUri(e.Uri.OriginalString))
            {

                if (!viewModel.IsKnownUri(e.Uri.OriginalString) && !IsUnsecureYoutubeUri(e.Uri.OriginalString))
                    viewModel.AddUriIntoManager(e.Uri.OriginalString);
                if (BackChanged != null)
                    BackChanged(this, null);
                browserUri = e.Uri.OriginalString;
            }
            if (Commons.IsResoucePageUri(e.Uri))
            {
                if (BackChanged != null)
                    BackChanged(this, null);
            }
            else if (e.Uri.IsAbsoluteUri)
            {
                // The search key arrives escaped; for example, "a%20b" is shown as "a b".
                string seachrKey = viewModel.GetSearchContentFromUri(e.Uri.AbsoluteUri);
                if (seachrKey != null && seachrKey.Length > 0)
                    searchBox.Text = Uri.UnescapeDataString(seachrKey);
            }
        }

        /// <summary>
        /// Returns true when the target should be ignored relative to the current URI: a different
        /// host (compared case-insensitively), an authentication path while the current URI belongs
        /// to the forum, or a target for which IsFAQDymanicUri is true. Both strings must be
        /// absolute URIs, or the Uri constructor throws.
        /// </summary>
        static bool ShallIgnoreUri(string uriSource, string uriTarget)
        {
            Logger.Debug("Current Uri: " + uriSource, tag);
            
           
            Uri uris = new Uri(uriSource);
            Uri urit = new Uri(uriTarget);

            if (!uris.Host.Equals(urit.Host,StringComparison.OrdinalIgnoreCase))
            {
                Logger.Debug("Url different:" + uriTarget, tag);
                return true;
            }
            else if (GetStartedViewModel.Belong2ForumUri(uris))
            {
                if (urit.LocalPath.Contains("authentication"))
                {
                    Logger.Debug("Url ignored:" + uriTarget, tag);
                    return true;
                }
            }
            else if (GetStartedViewModel.IsFAQDymanicUri(urit))
            {
                Logger.Debug("Url ignored:" + uriTarget, tag);
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// The popup menu list is sized to the body's current height.
        /// </summary>
        void GetStartedPage_SizeChanged(object sender, EventArgs e)
        {
            Relayout();
            menuTitlesPop.Height = body.ActualHeight;
        }


        /// <summary>
        /// Iconized layout: the menu sits only in column 0, the content starts at column 1 and
        /// spans two columns, and sub menu texts are hidden.
        /// </summary>
        private void FoldMenuTitle()
        {
            Grid.SetColumn(menuTitles, 0);
            Grid.SetColumnSpan(menuTitles, 1);
            Grid.SetColumn(frameBrowser, 1);
            Grid.SetColumn(loadingBar, 1);
            Grid.SetColumnSpan(frameBrowser, 2);
            SetSubMenuTextVisibility(false);
            sideBarState = SideBarState.Iconized;
            menuTitles.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Expanded layout: the menu spans two columns. In the overlap case the content stays at
        /// column 1, or at column 0 across three columns when Width is under 560, and the splitter
        /// width is 8. Otherwise the content is pushed to column 2 and the splitter width is 24.
        /// </summary>
        private void UnfoldMenuTitle(bool isForceOverlap=false)
        {
            Grid.SetColumnSpan(menuTitles, 2);
            // IsMenuTitleOverlap and the check below read Width, not ActualWidth. When Width is
            // unset it is NaN, so every comparison with it is false.
            if (isForceOverlap || IsMenuTitleOverlap())
            {
                if (this.Width >= overlapSize)
                {
                    Grid.SetColumn(frameBrowser, 1);
                    Grid.SetColumn(loadingBar, 1);
                    Grid.SetColumnSpan(frameBrowser, 2);
                }
                else
                {
                    Grid.SetColumn(frameBrowser, 0);
                    Grid.SetColumn(loadingBar, 0);
                    Grid.SetColumnSpan(frameBrowser, 3);
                }
                viewModel.MenuSplitorWidth = 8;

            }
            else
            {
                Grid.SetColumn(frameBrowser, 2);
                Grid.SetColumn(loadingBar, 2);
                Grid.SetColumnSpan(frameBrowser, 1);
                viewModel.MenuSplitorWidth = 24;
            }
            SetSubMenuTextVisibility(true);
            sideBarState = SideBarState.Expanded;
            menuTitles.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hidden layout: the content and loading bar span all three columns and the menu is
        /// collapsed.
        /// </summary>
        private void ClapseMenuTitle()
        {
           if(frameBrowser!=null)
           {
                Grid.SetColumn(frameBrowser, 0);
                Grid.SetColumnSpan(frameBrowser, 3);
                Grid.SetColumn(loadingBar, 0);
                Grid.SetColumnSpan(loadingBar, 3);
           }
            
            sideBarState = SideBarState.Hidden;
            menuTitles.Visibility = Visibility.Collapsed;
        }

        private bool IsMenuTitleOverlap()
        {
            return this.Width < pushSize;
        }

        void Frame_Focused(object sender, RoutedEventArgs e)
        {
            Relayout();
        }

        void Frame_Clicked(object sender, MouseButtonEventArgs e)
        {
            Relayout();
        }

        void Browser_GotFocus(object sender, RoutedEventArgs e)
        {
            Relayout();
        }

        void Browser_LostFocus(object sender, RoutedEventArgs e)
        {
            Relayout();
        }

        /// <summary>
        /// Focus, click, size, selection and back changes all run this, so the sidebar follows the
        /// current ActualWidth rather than the last button toggle.
        /// </summary>
        void Relayout()
        {
            RelayoutOnWindows();
        }


        private void RelayoutOnWindows()
        {
            // Closing the popup first means every relayout also dismisses an open popup menu.
            ClosePopupMenu();
            if (this.ActualWidth >= pushSize)
            {
                UnfoldMenuTitle(false);
            }
            else if (this.ActualWidth >= overlapSize)
            {
                FoldMenuTitle();
            }
            else 
            {
                //窗口宽度小于560时对窗口的显示进行优化
                ClapseMenuTitle();
            }

        }


        protected void OnAppearing()
        {
            Logger.Log("OnAppearing", tag);

            InitLocalPage();
        }

        /// <summary>
        /// The view model requests local navigations through this event rather than through
        /// PageSource.
        /// </summary>
        void InitLocalPage()
        {
            viewModel.LocalNavigating += ViewModel_LocalNavigating;
        }

        /// <summary>
        /// Wraps the local URI in a WebBrowserPage pack URI, with the target escaped as the uri
        /// query value; a local URI "a b" becomes ...?uri=a%20b. browserUri is set before the frame
        /// navigates, so a repeated event for the same URI does nothing. A new URI is added to the
        /// NavManager, and BackChanged is raised.
        /// </summary>
        void ViewModel_LocalNavigating(object sender, LocalNavigatingEventAgrs e)
        {
            Logger.Debug("ViewModel_LocalNavigating " + e.LocalUri + " EventType ", tag);

            viewModel.IsLoading = false;

            if (browserUri != e.LocalUri)
            {
                browserUri = e.LocalUri;
                string uri = string.Format("pack://application:,,,/WebBrowserPage.xaml?uri={0}", Uri.EscapeDataString(this.browserUri));
                frameBrowser.Navigate(new Uri(uri));
                UpdateSelection();

                if (!viewModel.IsKnownUri(e.LocalUri))
                {
                    viewModel.AddUriIntoManager(e.LocalUri);
                }
                if (BackChanged != null)
                    BackChanged(this, null);

                browserUri = e.LocalUri;
                viewModel.IsLoading = false;
            }
            Logger.Debug("browserUri=" + browserUri, tag);
        }

        /// <summary>
        /// Adapts MouseLeftButtonUp to a plain EventHandler. A null callback is accepted and
        /// ignored when the button is released.
        /// </summary>
        public static void AddMouseUpEventHandler(FrameworkElement view, EventHandler callback)
        {
            view.MouseLeftButtonUp += (s, e) =>
            {
                if (callback != null)
                {
                    callback(s, e);
                }
            };
        }

        private void OnClickOpenAboutMunes(object sender, RoutedEventArgs e)
        {
            moreMenu.IsOpen = true;
        }


        void AboutMenu_Clicked(object sender, EventArgs e)
        {
            viewModel.SelectingGetStartedItem("About", null);
        }
        void HandleAboutPageInit(AboutPage page)
        {
            page.EndUserAgreementLinkClicked += Page_EndUserAgreementLinkClicked;
        }

        /// <summary>
        /// Unsubscribes on the first click, so each About page load handles one link click.
        /// HandleAboutPageInit subscribes again on the next load.
        /// </summary>
        private void Page_EndUserAgreementLinkClicked(object sender, BrowserLinkClickedEventArgs e)
        {
            (sender as AboutPage).EndUserAgreementLinkClicked -= Page_EndUserAgreementLinkClicked;
            viewModel.GoIntoSelectedGetStartItem(e.Link);
        }

        /// <summary>
        /// Callback for the context-menu check: when the engine is obsolete, the obsolete-browser
        /// page is shown in the current section.
        /// </summary>
        void IsObsoleteBrowser(bool isObsolete)
        {
            if (isObsolete)
            {
                viewModel.GoIntoSelectedGetStartItem(Constants.obsoleteBrowserPageFullUri);
            }
        }

        /// <summary>
        /// Returns true only when the URI parses and its query contains target=_blank. In that case
        /// the marker is stripped and BrowserUri opens the rest. A URI that fails to parse returns
        /// false and navigates normally.
        /// </summary>
        private bool OpenUriInDefaultBrowser(string uri)
        {
            try
            {
                Uri parsedUri = new Uri(uri);
                if (!String.IsNullOrEmpty(parsedUri.Query) && parsedUri.Query.Contains(target_blank))
                {
                    uri = RemoveTargetBlank(uri);
                    BrowserUri.Instance.Browse(uri);
                    return true;
                }
            }
            catch (FormatException e)
            {

            }
            return false;

        }

        private string RemoveTargetBlank(string uri)
        {
            string temp = uri;
            int pos = temp.IndexOf(target_blank);

            if (pos != -1)
            {
                temp = temp.Remove(pos - 1, target_blank.Length + 1);
                uri = temp;
            }

            return uri;
        }

        internal void ShowSection(string section, string sectionUri)
        {
            viewModel.SelectGetStartItem(section, sectionUri);
        }

        public void GotoMenuItem(string menuItemId)
        {
            // Unknown ids leave the selection unchanged.
            var menuItem = viewModel.GetStartedItems.FirstOrDefault((GetStartedItem item) => { return item.Id == menuItemId; });
            if (menuItem != null)
            {
                viewModel.SelectGetStartedItem = menuItem;
            }
        }
        /// <summary>
        /// Sets loading and subscribes to PageSource changes before picking the start section, so
        /// that this selection reaches the frame. Feedback mode reads settings; the other modes do
        /// not use it.
        /// </summary>
        public void PushPreloadingWebPage(LaunchMode mode, LaunchSettings settings)
        {
            viewModel.IsLoading = true;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;

            if (mode == LaunchMode.normal)
            {
                //FAQ is always preload as home page.
                SelectMenuItem(1);
            }
            else if (mode == LaunchMode.reportIssue)
            {
                SelectMenuItem(6);
            }
            else if (mode == LaunchMode.feedback)
            {
                this.ShowFeedback(settings.Application, settings.Product, settings.Attachment);
            }
        }

        #region ViewModel

        /// <summary>
        /// Keeps frameBrowser in step with PageSource. A new or different source navigates the
        /// frame. If the frame already has that source but the hosted WebBrowser has moved to
        /// another page, the browser itself is pointed back at it. A null source clears the frame.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageSource")
            {
                var source = viewModel.PageSource;
                if(source!=null)
                {
                    var existSource = frameBrowser.Source;
                    var webBrowser = frameBrowser.Content as WebBrowser;
                    if (existSource == null || existSource != source)
                        frameBrowser.Source = viewModel.PageSource;
                    else if (webBrowser != null && webBrowser.Source != source)
                    {
                        if (frameBrowser.Source != viewModel.PageSource)
                            frameBrowser.Source = viewModel.PageSource;
                        else
                            webBrowser.Source = viewModel.PageSource;
                    }
                }
                else
                    frameBrowser.Source = viewModel.PageSource;
            }
        }
        #endregion


      #region Search
        /// <summary>
        /// Only SearchEventArgs carry a keyword; other routed args are ignored.
        /// </summary>
        private void OnSearch(object sender, RoutedEventArgs e)
        {
            SearchEventArgs args = e as SearchEventArgs;
            if(args!=null)
               viewModel.GoSearch(args.Keyword);
        }
      #endregion

        #region Print Menu

        /// <summary>
        /// Prints through the page's own window.print(), and only once readyState is complete.
        /// Otherwise it logs why nothing was printed.
        /// </summary>
        private void PrintMenu_Clicked(object sender, RoutedEventArgs e)
        {
            WebBrowser webBrowser = frameBrowser.Content as WebBrowser;
            if (webBrowser == null || webBrowser.Document == null)
            {
                return;
            }

            Logger.Debug("Start print", tag);
            IHTMLDocument2 doc = webBrowser.Document as IHTMLDocument2;
            if (doc != null && doc.readyState == docComplete)
            {
                webBrowser.InvokeScript("eval","window.print()");
            }
            else if (doc != null)
            {
                Logger.Debug("web document is not ready for print, " + doc.readyState, tag);
            }
            else
            {
                Logger.Debug("web document is not ready for print, doc is null", tag);
            }
        }
        #endregion

        #region Error handle
        /// <summary>
        /// Maps a failed frame navigation to a WebError. An HTTP protocol error takes the response
        /// status code and the HTTP error page. A secure-channel failure or any other WebException
        /// status stores the numeric status and uses the system error page. A non-WebException
        /// becomes ConnectError with code -1. The error is serialized into an escaped parameters
        /// query on the error page URI, which then opens in the current section.
        /// </summary>
        void HandleNavigationError(object sender, NavigationFailedEventArgs e)
        {
            WebError error = new WebError();
            error.Uri = e.Uri.AbsoluteUri;

            String pageUri = null;

            WebException ex = e.Exception as WebException;
            if (ex != null)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    error.ErrorType = ErrorType.HttpError;

                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    error.ErrorCode = (int)response.StatusCode;
                    pageUri = Constants.httpErrorPageFullUri;
                }
                else if (ex.Status == WebExceptionStatus.SecureChannelFailure)
                {
                    error.ErrorType = ErrorType.CertificateError;
                    error.ErrorCode = (int)ex.Status;
                }
                else
                {
                    error.ErrorType = ErrorType.ConnectError;
                    error.ErrorCode = (int)ex.Status;
                }
            }
            else
            {
                error.ErrorType = ErrorType.ConnectError;
                error.ErrorCode = -1;
            }
            if (pageUri == null)
            {
                pageUri = Constants.systemErrorPageFullUri;
            }
            error.Description = e.Exception.Message;

            string parametersString = UriParametersGen.ToString(error);
            pageUri = String.Format("{0}?parameters={1}", pageUri, Uri.EscapeDataString(parametersString));
            viewModel.GoIntoSelectedGetStartItem(pageUri);
            // Marking the failure handled keeps WPF from raising the exception further.
            e.Handled = true;
        }

        /// <summary>
        /// Used when a load completes but the browser reports failure. There is no exception here,
        /// so the error is ConnectError -1 with a fixed description.
        /// </summary>
        void HandleNavigationError(Uri uri)
        {
            WebError error = new WebError();
            error.Uri = uri.AbsoluteUri;

            error.ErrorType = ErrorType.ConnectError;
            error.ErrorCode = -1;

            var pageUri = Constants.systemErrorPageFullUri;
            error.Description = "Can not browser the page";

            string parametersString = UriParametersGen.ToString(error);
            pageUri = String.Format("{0}?parameters={1}", pageUri, Uri.EscapeDataString(parametersString));
            viewModel.GoIntoSelectedGetStartItem(pageUri);
        }

        #endregion

        #region Setting
        public static bool IsNetworkAvailable()
        {
            return IsNetworkAvailable(0);
        }

        /// <summary>
        /// Returns true if the OS reports a network and at least one interface passes every filter.
        /// The interface must be up, not loopback or tunnel, not named or described as virtual, and
        /// not the Microsoft Loopback Adapter. Its Speed, in bits per second, must be at least
        /// minimumSpeed. With the default of 0, any interface that passes the filters counts.
        /// </summary>
        public static bool IsNetworkAvailable(long minimumSpeed)
        {
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                return false;

            foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                // discard because of standard reasons
                if ((ni.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up) ||
                    (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback) ||
                    (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Tunnel))
                    continue;

                // discard virtual cards (virtual box, virtual pc, etc.)
                if ((ni.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (ni.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0))
                    continue;

                // discard "Microsoft Loopback Adapter", it will not show as NetworkInterfaceType.Loopback but as Ethernet Card.
                if (ni.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                    continue;

                if (ni.Speed >= minimumSpeed)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Acts only when the frame currently shows the report-issue page.
        /// </summary>
        public void ShowUpdateInReportIssue()
        {
            var page = frameBrowser.Content as ReportIssueNoLiveGuidePage;
            if(page!=null)
                page.ShowUpdatePage();
        }


        public void ShowReportIssue(bool isIgnoreUpdate)
        {
            // The update-check flag is set before the report-issue section at index 6 is selected.
            AlleNex.Instance.IsNeed2CheckUpdate = !isIgnoreUpdate;
            SelectMenuItem(6);
        }


        /// <summary>
        /// Feedback is accepted only for applications whose FormalName matches a known app tag. The
        /// values are kept in fields because the feedback page may not be loaded yet. The direct
        /// call below covers a page already in the frame, and HandlePageInit covers one that loads
        /// later.
        /// </summary>
        public void ShowFeedback(string application, string product, string attachment)
        {
            if (!EllemexAppConstants.GetAllAppTags().Any((EllemexAppTagAttribute appTag) => { return appTag.FormalName == application; }))
            {
                Logger.Warn("This application can not seed feedback, " + application, tag);
                return;
            }
            this.application4Feedback = application;
            this.product4Feedback = product;

            this.attachment = attachment;
            viewModel.SelectingGetStartedItem("Feedback", null);
            InitLoadedFeedbackPage(this.frameBrowser.Content);
        }

        /// <summary>
        /// Builds the context from the stored fields. A blank product becomes "No Product", and
        /// ContextPath joins the application with "General", so "Editor" gives "Editor\General".
        /// Content that is not the feedback page is ignored.
        /// </summary>
        void InitLoadedFeedbackPage(object page)
        {
            var feedbackPage = page as ReportIssue.FeedbackNoLiveGuidePage;
            if (feedbackPage != null)
            {
                var noProduct = "No Product";

                var general = "General";
                var context = new AssistContext()
                    {
                        Product = !String.IsNullOrWhiteSpace(this.product4Feedback) ? this.product4Feedback : noProduct,
                        Version = "",
                        ContextPath = System.IO.Path.Combine(this.application4Feedback, general),
                        Application = this.application4Feedback,
                        AttachmentPath = this.attachment
                    };

                feedbackPage.Init4Loaded(context, GoBack);
            }
        }


        /// <summary>
        /// Result of the IE emulation check made in the constructor; it is read on each WebBrowser
        /// load.
        /// </summary>
        bool isIEEmulatorVersionSetted;

        /// <summary>
        /// If the emulation version is not set, it is set now. When that succeeds, a new copy of
        /// the executable starts with the setting in place and this process shuts down. If setting
        /// it fails, the flag stays false and CheckIfIEEmulatorVersionSetted redirects later
        /// browser loads.
        /// </summary>
        void InitIEEmulatorVersionCheck()
        {
            isIEEmulatorVersionSetted = IEEmulatorUpdate.IsIEEmulatorVerionSetted();
            if (!isIEEmulatorVersionSetted)
            {
                IEEmulatorUpdate.SetIEEmulatorVersion();
                if (IEEmulatorUpdate.IsIEEmulatorVerionSetted())
                {

                    System.Diagnostics.Process.Start(System.Windows.Forms.Application.ExecutablePath);
                    Application.Current.Shutdown();
                }
            }
        }

        bool CheckIfIEEmulatorVersionSetted()
        {
            if (!isIEEmulatorVersionSetted)
            {
                // Deferred through the dispatcher so that the redirect runs after the current
                // frame LoadCompleted handler returns, not during it.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    viewModel.GoIntoSelectedGetStartItem("pack://application:,,,/UpdateIEEmulatorPage.xaml");
                }));
                return false;
            }
            return true;
        }
        #endregion
    }
}
