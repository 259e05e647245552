/*
 * What the user sends to the support service: a report (ReportIssue) or a feedback (Feedback),
 * filled from the Live Guide context and the form. Every property set is one field of the
 * submission; AttachmentPath names the file sent with it (the screenshot or the feedback file).
 */
namespace brataza.ReportIssue
{
    public class IssueReport
    {
        public const string ReportIssueKind = "ReportIssue";
        public const string FeedbackKind = "Feedback";

        public string Kind { get; set; }
        public string Product { get; set; }
        public string Application { get; set; }
        public string Version { get; set; }
        public string ContextPath { get; set; }
        public string Screen { get; set; }
        public string Error { get; set; }
        public string Email { get; set; }
        public string Description { get; set; }
        public string Language { get; set; }
        public string AttachmentPath { get; set; }

        /// <summary>Takes application, version, product, context path, screen, error and attachment from the context.</summary>
        public void FillFrom(IAssistContext context)
        {
            if (context == null)
            {
                return;
            }
            Product = context.Product;
            Application = context.Application;
            Version = context.Version;
            ContextPath = context.ContextPath;
            Screen = ItemText(context.ContextScreen);
            Error = ItemText(context.ContextError);
            AttachmentPath = context.AttachmentPath;
        }

        static string ItemText(IContextItem item)
        {
            return item == null ? null : item.Value + " " + item.Name;
        }
    }
}
