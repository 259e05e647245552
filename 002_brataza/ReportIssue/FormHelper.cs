/*
 * What the report form and the feedback form share: checking their fields against the program's
 * validation rules, taking a screenshot through BitmapScreen, and submitting through SupportService.
 */
using brataza.Screenshot;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace brataza.ReportIssue
{
    static class FormHelper
    {
        /// <summary>Runs each field's validation rules; shows the first message in status.</summary>
        public static bool Validate(TextBlock status, params Tuple<FrameworkElement, DependencyProperty>[] fields)
        {
            foreach (var field in fields)
            {
                BindingOperations.GetBindingExpression(field.Item1, field.Item2)?.UpdateSource();
            }
            var invalid = fields.Select(f => f.Item1).FirstOrDefault(System.Windows.Controls.Validation.GetHasError);
            if (invalid != null)
            {
                status.Text = System.Windows.Controls.Validation.GetErrors(invalid).Select(e => e.ErrorContent as string).FirstOrDefault(m => !string.IsNullOrEmpty(m))
                    ?? "Please fill in the marked fields.";
            }
            return invalid == null;
        }

        /// <summary>Lets the user select a screen area; returns the saved image or null.</summary>
        public static string TakeScreenshot(DependencyObject page)
        {
            var path = Path.Combine(Path.GetTempPath(), "BriveVan", "ScreenShots", Guid.NewGuid().ToString("N") + ".jpg");
            var screen = new BitmapScreen(Window.GetWindow(page), path);
            return screen.ShowDialog() == true && File.Exists(path) ? path : null;
        }

        public static async Task Submit(IssueReport report, Button submitButton, TextBlock status, IContextAssistCallback callback)
        {
            submitButton.IsEnabled = false;
            status.Text = "Sending...";
            callback?.Processing();
            var result = await ReportIssueManager.Instance.CreateSupportService().SubmitAsync(report);
            callback?.Processed();
            if (result.IsSucceeded)
            {
                status.Text = "Thank you. It has been sent to the support team.";
            }
            else
            {
                status.Text = "Sending failed (" + result.Error.ErrorCode + " " + result.Error.Description + "). Please try again.";
                submitButton.IsEnabled = true;
            }
        }
    }
}
