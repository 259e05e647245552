using brataza.contextmapping;
using brataza.Helper;
using brataza.Properties;
using brataza.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace brataza
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : NavigationWindow, INotifyPropertyChanged
    {
        private System.Windows.Window baseWindow;

        private ContextAssistPage assistPage;

        private GetStartedPage startPage;

        private IRequestSize currenReq;

        #region 窗口大小相关的参数设置

        public static Thickness NoClientThickness4Normal = new Thickness(1, MainWindow.CaptationHeight, 1, 1);
        public static Thickness NoClientThickness4Maximize = new Thickness(
            SystemParameters.WindowResizeBorderThickness.Left * 2,
            MainWindow.CaptationHeight,
            SystemParameters.WindowResizeBorderThickness.Right * 2,
            SystemParameters.WindowResizeBorderThickness.Bottom * 2);

        public const double CaptationHeight = 32;

        #endregion
        public bool CanBack
        {
            get
            {
                if (navBack == null)
                {
                    return false;
                }

                return navBack.CanBack;
            }
        }

        IntPtr clientWindowHandler = IntPtr.Zero;

        public MainWindow(LaunchMode launchMode, LaunchSettings settings)
        {
            Logger.Debug($"Constructing MainWindow(Mode={launchMode},Window={settings.Window}, IsCheckUpdate={settings.IsCheckUpdateWhenReportIssue})", "general");
            this.InitializeComponent();

            assistPage = new ContextAssistPage();
            this.Navigating += MainWindow_Navigating;
            if (launchMode == LaunchMode.liveGuide)
            {
                NavigationService.Navigate(assistPage);
            }
            else
            {
                if (launchMode == LaunchMode.reportIssue && !settings.IsCheckUpdateWhenReportIssue)
                {
                    AlleNex.Instance.IsNeed2CheckUpdate = false;
                }

                startPage = new GetStartedPage(launchMode, settings);
                NavigationService.Navigate(startPage);
            }

            _assistWindow = settings.Window;
        }

        private void TestCallback(string s)
        {
        }


        public void Assist2Window(string window)
        {
            int win = 0;
            if (string.IsNullOrWhiteSpace(window) || !int.TryParse(window, out win))
            {
                Logger.Log($"Invalid window handler {window}", "general");
            }

            clientWindowHandler = new IntPtr(win);

            MoveWindowRight();
        }

        internal void Go2Page(string page, List<KeyValuePair<string, string>> paramList)
        {
            string win = null;
            if (page == "ReportIssue")
            {
                CloseAssitPage();
                bool bIgnoreUpdate = paramList.Any(p => p.Key == "IgnoreUpdate");
                var windowItem = paramList.FirstOrDefault(p => p.Key == "window");
                win = windowItem.Value;
                Go2ReportIssuePage(bIgnoreUpdate);
            }
            else if (page == "Feedback")
            {
                CloseAssitPage();
                var applicationItem = paramList.FirstOrDefault(p => p.Key == "Application");
                var productItem = paramList.FirstOrDefault(p => p.Key == "Product");
                var attachmentItem = paramList.FirstOrDefault(p => p.Key == "Attachment");
                Go2FeedbackPage(applicationItem.Value, productItem.Value, attachmentItem.Value);
            }

            if (win != null)
            {
                Assist2Window(win);
            }
        }

        private void Go2FeedbackPage(string application, string product, string attachment)
        {
            if (string.IsNullOrWhiteSpace(application))
            {
                return;
            }

            if (startPage == null)
            {
                LaunchSettings settings = new LaunchSettings
                {
                    Application = application,
                    Product = product,
                    Attachment = attachment,
                };
                startPage = new GetStartedPage(LaunchMode.feedback, settings);
                NavigationService.Navigate(startPage, true);
            }
            else
            {
                startPage.ShowFeedback(application, product, attachment);
            }
        }

        private void Go2ReportIssuePage(bool isIgnoreUpdate)
        {
            if (startPage == null)
            {
                var SettingsNeedOverride = new LaunchSettings
                {
                    IsCheckUpdateWhenReportIssue = !isIgnoreUpdate
                };
                startPage = new GetStartedPage(LaunchMode.reportIssue, SettingsNeedOverride);
                NavigationService.Navigate(startPage, true);
            }
            else
            {
                startPage.ShowReportIssue(isIgnoreUpdate);
            }
        }

        public ICommand LogSwitchCommand
        {
            get
            {
                if (logSwitchCommand == null)
                {
                    logSwitchCommand = new ActionCommand(() =>
                    {
                        SwitchLog();
                    });
                }

                return logSwitchCommand;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            Assist2Window(_assistWindow);
        }

        #region: 无边框窗口adorner window设置方法

        private void CreateBaseWindow()
        {
            this.Closing += MainWindow_Closing;
            this.SizeChanged += MainWindow_SizeChanged;
            this.LocationChanged += MainWindow_LocationChanged;

            baseWindow = new System.Windows.Window();
            baseWindow.SourceInitialized += BaseWindow_SourceInitialized;
            baseWindow.Width = baseWindow.Height = 0;

            baseWindow.ShowInTaskbar = false;
            baseWindow.WindowStyle = WindowStyle.None;
            baseWindow.ResizeMode = ResizeMode.CanResize;
            baseWindow.AllowsTransparency = true;
            baseWindow.Background = new SolidColorBrush(Color.FromArgb(48, 255, 0, 0));

            baseWindow.Show(); ////设置其为基础窗口
            this.Owner = baseWindow;
        }

        void BaseWindow_SourceInitialized(object sender, EventArgs e)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(baseWindow);
            int extendStyle = Helper.Win32APIs.GetWindowLong(helper.Handle, Helper.Win32APIs.GWL_EXSTYLE);
            extendStyle = extendStyle | 128;
            Helper.Win32APIs.SetWindowLong(helper.Handle, Helper.Win32APIs.GWL_EXSTYLE, new IntPtr(extendStyle));
        }

        void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            baseWindow.Top = this.Top - windowMargin;
            baseWindow.Left = this.Left - windowMargin;
        }

        void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            baseWindow.Width = e.NewSize.Width + 2 * windowMargin;
            baseWindow.Height = e.NewSize.Height + 2 * windowMargin;
        }

        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            baseWindow.Close();
        }

        #endregion
        #region 自定义,移动窗口方法

        private void MoveWindowRight()
        {
            WindowResizer resizer = new WindowResizer();

            this.WindowState = WindowState.Normal;

            resizer.Resize(this, 0.2f, 1f, clientWindowHandler);

            resizer.Move2TopRight(this, clientWindowHandler);
        }

        private void MainWindow_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            this.Topmost = false;

            var page = e.Content as Page;
            if (page != null && (!string.IsNullOrEmpty(page.Title)))
            {
                this.Title = page.Title;
            }

            currenReq = e.Content as IRequestSize;
            if (currenReq != null)
            {
                if (this.WindowState != currenReq.WindowState)
                {
                    this.WindowState = currenReq.WindowState;
                }

                if (currenReq.WindowState == WindowState.Normal)
                {
                    if (currenReq.RequestWidth > 0)
                        this.Width = currenReq.RequestWidth;

                    if (currenReq.RequestHeight > 0)
                        this.Height = currenReq.RequestHeight;
                }

                if (currenReq.IsTopMost)
                {
                    this.Topmost = true;
                }

                if (currenReq.IsMoveRightTop)
                {
                    MoveWindowRight();
                }
            }

            navBack = e.Content as INavigationBack;
            if (navBack != null)
            {
                navBack.BackChanged += NavBack_BackChanged;
            }

            ReportProperyChanged("CanBack");
        }
        #endregion

        #region Ui显示与逻辑相关处理
        internal void CloseAssitPage()
        {
            if (assistPage.IsActive)
            {
                ContextMappingManager.Instance.StopContext();
                BrataZaService.Instace.Close();
                Navigation2StartPage();
            }
        }

        internal void Navigation2StartPage()
        {
            if (startPage == null)
            {
                startPage = new GetStartedPage(LaunchMode.normal, null);
            }

            NavigationService.Navigate(startPage, true);
        }

        internal void ShowUpdatePage()
        {
            if (!assistPage.IsActive)
            {
                startPage.ShowUpdateInReportIssue();
            }
        }

        #region 关闭,最大化，最小化窗口消息处理
        private void CloseCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void MinimizeCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void MaximizeCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.WindowState != WindowState.Maximized)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }
        }
        #endregion

        #region 处理按钮点击事件

        private void OnMoveWindowRight(object sender, RoutedEventArgs e)
        {
            MoveWindowRight();
        }

        private void OnNavBack(object sender, RoutedEventArgs e)
        {
            if (navBack != null)
            {
                navBack.GoBack();
            }

            ReportProperyChanged("CanBack");
        }
        #endregion

        private void NavBack_BackChanged(object sender, EventArgs e)
        {
            ReportProperyChanged("CanBack");
        }

        private void ReportProperyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion
        #region 内部函数和成员

        private string _assistWindow;

        private ICommand logSwitchCommand;

        public event PropertyChangedEventHandler PropertyChanged;
        private INavigationBack navBack;

        void SwitchLog()
        {
            switchRequestCount++;
            if (switchRequestCount >= 8)
            {
                switchRequestCount = 0;
                isLogSwitched = !isLogSwitched;
                Logger.SwitchLog(isLogSwitched);
            }
        }
        #endregion

        #region 一些日志开关记号
        int switchRequestCount;

        bool isLogSwitched;
        #endregion
        public const int windowMargin = 4;
    }
}
