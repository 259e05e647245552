/*
 * The feedback form: application and product (from the context the caller hands in, possibly
 * later through Init), an optional email, the feedback text and the attachment (the caller's file
 * or a screenshot).
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace brataza.ReportIssue
{
    public partial class FeedbackPage : Page
    {
        IssueReport report;
        IContextAssistCallback callback;

        internal FeedbackPage(IssueReport report)
        {
            InitializeComponent();
            this.report = report;
            DataContext = report;
        }

        internal void Init(IAssistContext context, IContextAssistCallback callback)
        {
            if (callback != null)
            {
                this.callback = callback;
            }
            if (context != null)
            {
                report.FillFrom(context);
                attachmentText.Text = report.AttachmentPath;
                DataContext = null;
                DataContext = report;
            }
        }

        private void OnScreenshot(object sender, RoutedEventArgs e)
        {
            var path = FormHelper.TakeScreenshot(this);
            if (path != null)
            {
                report.AttachmentPath = path;
                attachmentText.Text = path;
            }
        }

        private async void OnSubmit(object sender, RoutedEventArgs e)
        {
            if (FormHelper.Validate(statusText, Tuple.Create<FrameworkElement, DependencyProperty>(emailBox, TextBox.TextProperty),
                Tuple.Create<FrameworkElement, DependencyProperty>(descriptionBox, TextBox.TextProperty)))
            {
                await FormHelper.Submit(report, submitButton, statusText, callback);
            }
        }

        private void OnBack(object sender, RoutedEventArgs e)
        {
            callback?.GoBack();
        }
    }
}
