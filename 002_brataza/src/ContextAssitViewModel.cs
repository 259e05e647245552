/*
 * Holds the data the context assist page binds to. ContextItem is one help link with a title and
 * an address. ContextAssitViewModel raises OnPropertyChanged with the property's name on every
 * assignment, even when the value is unchanged. SetContextPath turns a backslash-separated context
 * path into breadcrumb segments, and CleanData clears only those segments.
 */
using brataza.ReportIssue;
using System;
using System.Collections.Generic;
using System.Linq;

namespace brataza
{
    public class ContextItem
    {
        private string title;
        private string href;
        public String Title
        {
            get { return title; }
            set { title = value; }
        }

        public string Href
        {
            get { return href; }
            set { href = value; }
        }
    }

    /// <summary>
    /// Flags here are written by ContextAssistPage. The two Actived flags mark which sub page is
    /// showing, and CanGoBack is true while any page other than the items page is in the frame.
    /// </summary>
    public class ContextAssitViewModel : ViewModelBase
    {
        private IEnumerable<string> contextPaths;
        private bool canGoBack;
        private string title;
        private bool isProcessing;
        private bool isBrowsing;
        private Uri webSource;
        private bool isSendFeedbackActived;
        private bool isReportIssueActived;
        private bool isLoadingContext;
        /// <summary>
        /// Exposed with a change notification like the others, but ContextAssistPage sets only
        /// IsLoadingContext.
        /// </summary>
        private bool isLoadingFailed;

        public bool IsBrowsing
        {
            get { return isBrowsing; }
            set
            {
                isBrowsing = value;
                OnPropertyChanged("IsBrowsing");
            }
        }

        public Uri WebSource
        {
            get { return webSource; }
            set { webSource = value; OnPropertyChanged("WebSource"); }
        }

        public IEnumerable<string> ContextPaths
        {
            get { return contextPaths; }
            set { contextPaths = value; OnPropertyChanged("ContextPaths"); }
        }

        public bool CanGoBack
        {
            get { return canGoBack; }
            set { canGoBack = value; OnPropertyChanged("CanGoBack"); }
        }

        public string Title
        {
            get { return title; }
            set { title = value; OnPropertyChanged("Title"); }
        }

        public bool IsSendFeedbackActived
        {
            get { return isSendFeedbackActived; }
            set
            {
                isSendFeedbackActived = value;
                OnPropertyChanged("IsSendFeedbackActived");
            }
        }

        public bool IsReportIssueActived
        {
            get { return isReportIssueActived; }
            set
            {
                isReportIssueActived = value;
                OnPropertyChanged("IsReportIssueActived");
            }
        }

        public bool IsLoadingContext
        {
            get
            {
                return isLoadingContext;
            }

            set
            {
                isLoadingContext = value;
                OnPropertyChanged("IsLoadingContext");
            }
        }

        public bool IsLoadingFailed
        {
            get
            {
                return isLoadingFailed;
            }

            set
            {
                isLoadingFailed = value;
                OnPropertyChanged("IsLoadingFailed");
            }
        }

        public bool IsProcessing
        {
            get { return isProcessing; }
            set { isProcessing = value; OnPropertyChanged("IsProcessing"); }
        }

        /// <summary>
        /// "App\Edit\Copy" becomes ["App", "Edit", "Copy"], and empty pieces from leading or
        /// doubled backslashes are removed. A null or blank path leaves the previous segments in
        /// place.
        /// </summary>
        public void SetContextPath(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                string[] contexts = path.Split(("\\").ToArray(), StringSplitOptions.RemoveEmptyEntries);
                ContextPaths = contexts;
            }
        }

        internal void CleanData()
        {           
            // Other flags, such as CanGoBack and Title, are left as they are.
            ContextPaths = null;
        }
    }
}
