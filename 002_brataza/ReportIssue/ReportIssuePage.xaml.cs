/*
 * The report form: product (the context's or one of the supported products), application,
 * version, the Live Guide context, email, description and an optional screenshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace brataza.ReportIssue
{
    public partial class ReportIssuePage : Page
    {
        IssueReport report;
        IContextAssistCallback callback;

        internal ReportIssueType PageType { get; private set; }

        internal ReportIssuePage(ReportIssueType pageType, IssueReport report, IEnumerable<string> products, IContextAssistCallback callback)
        {
            InitializeComponent();
            PageType = pageType;
            this.report = report;
            this.callback = callback;
            productBox.ItemsSource = products.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
            contextText.Text = string.Join(Environment.NewLine, new[] { report.ContextPath, report.Screen, report.Error }.Where(s => !string.IsNullOrWhiteSpace(s)));
            DataContext = report;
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
            if (FormHelper.Validate(statusText, Tuple.Create<FrameworkElement, DependencyProperty>(productBox, ComboBox.TextProperty),
                Tuple.Create<FrameworkElement, DependencyProperty>(emailBox, TextBox.TextProperty),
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
