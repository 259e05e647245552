/*
 * Maps a fixed set of integer app constants to the EllemexAppTagAttribute metadata declared on
 * them, and lets callers find that metadata by name or by value. Every lookup reflects over the
 * class's public fields on each call and skips fields with no tag, such as DefaultLang or Splitor.
 * It returns the first tag that matches, in the order GetFields yields them, or null when none
 * does. AreAppNameEqual separately compares two app names loosely, treating "Ellemex Vision" as
 * "Ellemex Video" and ignoring case and whitespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace brataza.Helper
{
    /// <summary>
    /// Holds no instance state; the integer constants 0 to 12 each carry one tag, and the methods
    /// below read those tags back through reflection.
    /// </summary>
    class EllemexAppConstants
    {
        /// <summary>
        /// Fallback that MappingNameHelper.MapLanguage returns when the app is unknown or no
        /// supported language matches.
        /// </summary>
        public const string DefaultLang = "en";
        public const string languages = "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw";
        /// <summary>
        /// Separator for the comma-joined language lists; MapLanguage splits a tag's Languages on
        /// it to test two-letter codes.
        /// </summary>
        public const char Splitor = ',';
        /// <summary>
        /// Each tagged constant's int value is what GetAppNamesByValue matches on and what the out
        /// parameter of the two-argument name lookup returns; values run 0 to 12 with no gaps or
        /// duplicates, so a value lookup finds at most one tag.
        /// </summary>
        [EllemexAppTag("EllemexBurningROM", "Ellemex Burning ROM", "NBR", "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw", "<app-id>", "<app-secret>", null)]
        public const int EllemexBurningROM = 0;
        [EllemexAppTag("EllemexDuplicateManager", "Ellemex DuplicateManager", "NDM", "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw", "<app-id>", "<app-secret>", null)]
        public const int EllemexDuplicateManager = 1;
        [EllemexAppTag("EllemexExpress", "Ellemex Express", "NE", "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw", "<app-id>", "<app-secret>", null)]
        public const int EllemexExpress = 2;
        [EllemexAppTag("EllemexMediaHome", "Ellemex MediaHome", "NMH", "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw", "<app-id>", "<app-secret>", null)]
        public const int EllemexMediaHome = 3;
        [EllemexAppTag("EllemexVideo", "Ellemex Video", "NV", "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw", "<app-id>", "<app-secret>", "EllemexVision")]
        public const int EllemexVideo = 4;
        [EllemexAppTag("EllemexRecode", "Ellemex Recode", "NR", "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw", "<app-id>", "<app-secret>", null)]
        public const int EllemexRecode=5;
        [EllemexAppTag("EllemexBackItUp", "Ellemex BackItUp", "NBIU", "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw", "<app-id>", "<app-secret>", null)]
        public const int EllemexBackItUp = 6;
        [EllemexAppTag("Transfer", "Transfer", "Transfer", "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw", "<app-id>", "<app-secret>", null)]
        public const int Transfer = 7;
        [EllemexAppTag("Ellemex AI Video Upscaler", "Ellemex VideoUpscaler", "VSR", "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw", "", "", null)]
        public const int EllemexAIVideoUpscaler = 8;
        [EllemexAppTag("Ellemex Screen Recorder", "Ellemex Screen Recorder", "NSR", "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw", "", "", null)]
        public const int EllemexScreenRecorder = 9;
        [EllemexAppTag("Ellemex AI Image Upscaler", "Ellemex AI Image Upscaler", "NAIU", "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw", "", "", null)]
        public const int EllemexAIImageUpscaler = 10;
        [EllemexAppTag("Ellemex Motion Tracker", "Ellemex Motion Tracker", "NMT", "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw", "", "", null)]
        public const int EllemexMotionTracker = 11;
        [EllemexAppTag("Ellemex DVD Player", "Ellemex DVD Player", "NDP", "cs,da,de-de,el,en-us,es-es,fi,fr-fr,hu,it-it,ja,ko,nl,nb,pl,pt-br,pt-pt,ru,sv-se,th,tr,zh-cn,zh-tw", "", "", null)]
        public const int EllemexDVDPlayer = 12;

        /// <summary>
        /// Exact, case-sensitive match against either FormalName or Name, returning the first
        /// matching tag or null; MappingNameHelper relies on it for abbreviation, name and language
        /// mapping.
        /// </summary>
        public static EllemexAppTagAttribute GetAppNamesByFormalName(string formalName)
        {
            FieldInfo[] fields = typeof(EllemexAppConstants).GetFields();
            foreach ( FieldInfo field in fields)
            {

                var attributes = field.GetCustomAttributes(typeof(EllemexAppTagAttribute), false);

                if (attributes != null && attributes.Length > 0)
                {
                    EllemexAppTagAttribute attribute = attributes[0] as EllemexAppTagAttribute;
                    if (attribute.FormalName ==  formalName || attribute.Name==formalName)
                    {
                        return attribute;
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// Looser variant: it matches when the argument contains a tag's FormalName as a substring,
        /// or when it compares equal to Name under the culture-sensitive CompareTo. value stays -1
        /// unless a tag matches, and a null formalName throws at Contains on the first tagged
        /// field.
        /// </summary>
        public static EllemexAppTagAttribute GetAppNamesByFormalName(string formalName,out int value)
        {
            value = -1;
            FieldInfo[] fields = typeof(EllemexAppConstants).GetFields();
          
            foreach (FieldInfo field in fields)
            {

                var attributes = field.GetCustomAttributes(typeof(EllemexAppTagAttribute), false);

                if (attributes != null && attributes.Length > 0)
                {
                    EllemexAppTagAttribute attribute = attributes[0] as EllemexAppTagAttribute;
                    if (formalName.Contains(attribute.FormalName) || formalName.CompareTo(attribute.Name)==0)
                    {
                        EllemexAppConstants constants = new EllemexAppConstants();
                        // The constants are static, so reading the field yields the declared
                        // number, for example 4 for EllemexVideo.
                        value = (int)field.GetValue(constants);
                        return attribute;
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// Finds the tag whose constant equals appValue; for example, 9 returns the tag on
        /// EllemexScreenRecorder, and a value outside 0 to 12 returns null. The int cast holds
        /// because every tagged field is an int constant.
        /// </summary>
        public static EllemexAppTagAttribute GetAppNamesByValue(int appValue)
        {

            FieldInfo[] fields = typeof(EllemexAppConstants).GetFields();
            EllemexAppConstants constants = new EllemexAppConstants();
            foreach (FieldInfo field in fields)
            {

                var attributes = field.GetCustomAttributes(typeof(EllemexAppTagAttribute), false);

                if (attributes != null && attributes.Length > 0)
                {
                    EllemexAppTagAttribute attribute = attributes[0] as EllemexAppTagAttribute;
                    if ((int)field.GetValue(constants) == appValue)
                    {
                        return attribute;
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// Lazy iterator: reflection runs only when the result is enumerated, and again on each new
        /// enumeration. It yields one tag per tagged constant, 13 in all.
        /// </summary>
        public static IEnumerable<EllemexAppTagAttribute> GetAllAppTags()
        {
            FieldInfo[] fields = typeof(EllemexAppConstants).GetFields();
         
            foreach (FieldInfo field in fields)
            {

                var attributes = field.GetCustomAttributes(typeof(EllemexAppTagAttribute), false);

                if (attributes != null && attributes.Length > 0)
                {
                    EllemexAppTagAttribute attribute = attributes[0] as EllemexAppTagAttribute;
                    yield return attribute;
                }

            }
        }

        /// <summary>
        /// Returns false when either name is null, empty or whitespace, even if both are. Otherwise
        /// it tries three checks in order: a case-insensitive match, then the same after mapping an
        /// exact "Ellemex Vision" to "Ellemex Video", and last the same with all whitespace
        /// removed. For example, "Ellemex Vision" and "ellemexvideo" fail the first two checks and
        /// match at the third as "EllemexVideo" and "ellemexvideo".
        /// </summary>
        public static bool AreAppNameEqual(string appName1, string appName2)
        {

            if (String.IsNullOrWhiteSpace(appName1) || String.IsNullOrWhiteSpace(appName2))
            {
                return false;
            }

            if (appName1.Equals(appName2, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // This alias check is case-sensitive, so "ellemex vision" is not mapped.
            if (appName1.Equals("Ellemex Vision"))
            {
                appName1 = "Ellemex Video";
            }

            if (appName2.Equals("Ellemex Vision"))
            {
                appName2 = "Ellemex Video";
            }

            if (appName1.Equals(appName2, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            appName1 = RemoveWhitespace(appName1);
            appName2 = RemoveWhitespace(appName2);

            return appName1.Equals(appName2, StringComparison.OrdinalIgnoreCase);

        }

        /// <summary>
        /// Drops every character that Char.IsWhiteSpace accepts, including tabs and line breaks,
        /// not just spaces; a null input throws.
        /// </summary>
        static public string RemoveWhitespace(string input)
        {
            return new string(input.ToCharArray()
                .Where(c => !Char.IsWhiteSpace(c))
                .ToArray());
        }

    }
}
