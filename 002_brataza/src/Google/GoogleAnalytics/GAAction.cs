/*
 * Builds the action strings that label analytics events about feedback and issue reports, taking
 * names from an AssistContext. The feedback and issue labels pair the application with the first
 * context level, and their extended forms append the level 2, level 3, screen and error names in
 * that order. Every method is static and keeps no state, and a null context or null name just
 * leaves a gap in the formatted text.
 */
using brataza.Helper;

namespace brataza.Google.GoogleAnalytics
{
    public static class GAAction
    {
        private const string NoPath = "(No path)";

        /// <summary>
        /// The doubled backslash in a normal string literal is one backslash, so "Word" and "Edit"
        /// give "Word Feedback \ Edit"; with a null context both arguments format as empty, giving
        /// " Feedback \ ".
        /// </summary>
        private const string FORMAT_ACTION_NO4 = "{0} Feedback \\ {1}";
        private const string FORMAT_ACTION_NO5 = "{0} Issues \\ {1}";
        private const string FORMAT_COLUMN_VALUE = " \\ {0}";
        public static string GetNO1Action(AssistContext assistContext)
        {
            return assistContext?.Application;
        }
        public static string GetNO2Action()
        {
            return "Not Live Guide";
        }

        public static string GetNO3Action()
        {
            return "Nothing Installed";
        }

        public static string GetNO4Action(AssistContext assistContext)
        {
            return string.Format(FORMAT_ACTION_NO4,
                assistContext?.Application,
                assistContext?.ContextLevel1?.Name);
        }

        public static string GetNO5Action(AssistContext assistContext)
        {
            return string.Format(FORMAT_ACTION_NO5,
                 assistContext?.Application,
                 assistContext?.ContextLevel1?.Name);
        }

        public static string GetNO6Action(AssistContext assistContext)
        {
            string lv2 = FormatColumnValue(assistContext?.ContextLevel2?.Name);
            string lv3 = FormatColumnValue(assistContext?.ContextLevel3?.Name);
            string screen = FormatColumnValue(assistContext?.ContextScreen?.Name);
            string error = FormatColumnValue(assistContext?.ContextError?.Name);

            // With level 1 "Edit", level 2 "Paste", no level 3, screen "Main" and an empty error,
            // the result is "Word Feedback \ Edit \ Paste \ Main".
            return GetNO4Action(assistContext) + lv2 + lv3 + screen + error;
        }

        public static string GetNO7Action(AssistContext assistContext)
        {
            string lv2 = FormatColumnValue(assistContext?.ContextLevel2?.Name);
            string lv3 = FormatColumnValue(assistContext?.ContextLevel3?.Name);
            string screen = FormatColumnValue(assistContext?.ContextScreen?.Name);
            string error = FormatColumnValue(assistContext?.ContextError?.Name);

            return GetNO5Action(assistContext) + lv2 + lv3 + screen + error;
        }

        public static string GetNO8Action(string appName)
        {
            // A blank or whitespace name yields just "(No path)"; otherwise "Word" becomes "Word
            // Issues \ (No path)" by reusing the issue format.
            return string.IsNullOrWhiteSpace(appName) ? NoPath : string.Format(FORMAT_ACTION_NO5, appName, NoPath);
        }

        private static string FormatColumnValue(string value)
        {
            string columnValue = string.Empty;
            // A value judged blank by Commons.IsNullOrWhiteSpace adds nothing, so missing levels
            // leave no empty " \ " separators in the joined action.
            if (!Commons.IsNullOrWhiteSpace(value))
            {
                columnValue = string.Format(FORMAT_COLUMN_VALUE, value);
            }
            return columnValue;
        }
    }
}
