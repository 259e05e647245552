/*
 * The ReportIssue module's entry: BriveVan's ReportIssueHelper creates it by name, hands it the
 * app storage, logger, culture, analytics, licence and updater (SetProperties2), and asks it for
 * the report form (with or without Live Guide context) and the feedback form.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace brataza.ReportIssue
{
    public class ReportIssueManager : IReportIssueManager
    {
        public static ReportIssueManager Instance { get; private set; }

        public IPropertyStorage AppStorage { get; private set; }
        public IAppLogger AppLogger { get; private set; }
        public CultureInfo SystemCulture { get; private set; }
        public IGATracer GATracer { get; private set; }
        public IEllemexLicense EllemexLicense { get; private set; }
        public IAlleNex AlleNex { get; private set; }

        public void SetProperties(object appStorage, object appLogger, CultureInfo systemCulture, object gaTracer, object ellemexLicense)
        {
            AppStorage = appStorage as IPropertyStorage;
            AppLogger = appLogger as IAppLogger;
            SystemCulture = systemCulture;
            GATracer = gaTracer as IGATracer;
            EllemexLicense = ellemexLicense as IEllemexLicense;
        }

        public void SetProperties2(object appStorage, object appLogger, CultureInfo systemCulture, object gaTracer, object ellemexLicense, object alleNex)
        {
            SetProperties(appStorage, appLogger, systemCulture, gaTracer, ellemexLicense);
            AlleNex = alleNex as IAlleNex;
        }

        public void SetSingleInstance()
        {
            Instance = this;
        }

        public Page ReportIssue4LiveGuide(object assistContext, object callback)
        {
            var report = NewReport(IssueReport.ReportIssueKind);
            report.FillFrom(assistContext as IAssistContext);
            return new ReportIssuePage(ReportIssueType.LiveGuide, report, new[] { report.Product }, callback as IContextAssistCallback);
        }

        public Page ReportIssue4NonLiveGuide(object callback, IEnumerable<string> supportedProductGroupIds, IEnumerable<KeyValuePair<string, IEnumerable<string>>> supportedProductApplications)
        {
            // Each key is a supported product written as "Name=...;Id=...;IdGroup=...".
            var products = (supportedProductApplications ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>())
                .Select(p => (p.Key ?? "").Split(';').Select(f => f.Split('=')).Where(f => f.Length == 2 && f[0] == "Name").Select(f => f[1]).FirstOrDefault())
                .Where(name => !string.IsNullOrWhiteSpace(name));
            return new ReportIssuePage(ReportIssueType.NoLiveGuide, NewReport(IssueReport.ReportIssueKind), products, callback as IContextAssistCallback);
        }

        public ReportIssueType GetPageType(Page page)
        {
            if (page is ReportIssuePage)
            {
                return (page as ReportIssuePage).PageType;
            }
            return page is FeedbackPage ? ReportIssueType.FeedBack : ReportIssueType.None;
        }

        public Page SendFeedback(object assistContext, object callback)
        {
            var page = new FeedbackPage(NewReport(IssueReport.FeedbackKind));
            FeedbackInit4Loaded(page, assistContext, callback);
            return page;
        }

        public void FeedbackInit4Loaded(Page page, object assistContext, object callback)
        {
            var feedbackPage = page as FeedbackPage;
            if (feedbackPage != null)
            {
                feedbackPage.Init(assistContext as IAssistContext, callback as IContextAssistCallback);
            }
        }

        IssueReport NewReport(string kind)
        {
            return new IssueReport() { Kind = kind, Language = SystemCulture?.Name };
        }

        internal SupportService CreateSupportService()
        {
            return new SupportService(AppStorage, AppLogger);
        }
    }
}
