/*
 * Report-issue service contract: the host passes in storage, logger, culture, tracer and license
 * objects, and optionally an update object, through SetProperties or SetProperties2. It then asks
 * for pages for live-guide or non-live-guide issue reports and for feedback, and GetPageType maps
 * a page back to a ReportIssueType.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace brataza.ReportIssue
{
    public interface IReportIssueManager
    {
        IPropertyStorage AppStorage { get; }
        IAppLogger AppLogger { get; }
        System.Globalization.CultureInfo SystemCulture { get; }
        IGATracer GATracer { get; }
        IEllemexLicense EllemexLicense { get; }
        IAlleNex AlleNex { get; }

        /// <summary>
        /// The objects are passed untyped, while the properties above expose them as interfaces.
        /// </summary>
        void SetProperties(object appStorage, object appLogger, CultureInfo systemCulture, object gaTracer, object ellemexLicense);
        /// <summary>
        /// Takes the same arguments as SetProperties plus the object behind AlleNex.
        /// </summary>
        void SetProperties2(object appStorage, object appLogger, CultureInfo systemCulture, object gaTracer, object ellemexLicense,
            object alleNex);
        void SetSingleInstance();
        Page ReportIssue4LiveGuide(object assistContext, object callback);
        Page ReportIssue4NonLiveGuide(object callback, IEnumerable<string> supportedProductGroupIds, IEnumerable<KeyValuePair<string, IEnumerable<string>>> supportedProductApplications);
        ReportIssueType GetPageType(Page page);
        Page SendFeedback(object assistContext, object callback);
        void FeedbackInit4Loaded(Page page, object assistContext, object callback);
    }

    /// <summary>
    /// Internal page variants; ReportIssueType is the public set and adds None, LiveGuide,
    /// NoLiveGuide and FeedBack.
    /// </summary>
    enum ReportIssuePageType
    {
        Normal,
        Legacy,
        NoInstalled,
        Pirate,
    }

    public enum ReportIssueType
    {
        None,
        LiveGuide,
        NoLiveGuide,
        Legacy,
        NoInstalled,
        Piracy,
        FeedBack
    }
}
