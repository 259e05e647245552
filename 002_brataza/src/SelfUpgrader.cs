/*
 * Reports whether an upgrade is available by comparing built-in version constants against values
 * read from the online configuration singleton.
 */
namespace brataza
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    internal sealed class SelfUpgrader
    {
        public const int CurrentFeedbackReportIssueVersion = 0;
        public const string CurrentOnlineConfigVersion = "1.0";

        public static bool HasUpgrade
        {
            get
            {
                // True when the online feedback issue version exceeds 0, or when the online
                // version string differs from "1.0" in any way, including a lower version.
                return (SelfUpgrader.CurrentFeedbackReportIssueVersion < OnlineConfigurationManager.Instance.FeedbackIssueVersion ||
                    SelfUpgrader.CurrentOnlineConfigVersion != OnlineConfigurationManager.Instance.Version);
            }
        }
    }
}
