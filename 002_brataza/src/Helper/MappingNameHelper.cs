/*
 * Turns an app name into its abbreviation, its Name or a supported language code, all through the
 * exact-match tag lookup in EllemexAppConstants; an unknown app gives null, or DefaultLang for the
 * language mapping.
 */
using System;
using System.Linq;

namespace brataza.Helper
{
    internal sealed class MappingNameHelper
    {
        public static string MapAppFormalName2Abbrevitation( string formalName )
        {
            EllemexAppTagAttribute tag = EllemexAppConstants.GetAppNamesByFormalName(formalName);
            if (tag == null)
            {
                return null;
            }
            return tag.Abbreviation;
        }

        /// <summary>
        /// Lowercases language, then returns it if it occurs anywhere in the tag's comma-joined
        /// list; failing that, it returns the first two letters if those are a whole list entry,
        /// and otherwise DefaultLang. For example, "ja-JP" becomes "ja", while "de-AT" falls back
        /// to "en" because only "de-de" is listed. A null language throws.
        /// </summary>
        public static string MapLanguage(string formalName, string language )
        {
            language = language.ToLower();
            EllemexAppTagAttribute tag = EllemexAppConstants.GetAppNamesByFormalName(formalName);
            if (tag == null)
            {
                return EllemexAppConstants.DefaultLang;
            }

            if (tag.Languages.Contains(language))
            {
                return language;
            }

         
            string shortLanguage = language.Substring(0, 2);

            if (tag.Languages.Split(EllemexAppConstants.Splitor).Contains(shortLanguage))
            {
                return shortLanguage;
            }

            return EllemexAppConstants.DefaultLang;
        }

        public static string MapAppFormalName2Name(string formalName)
        {
            EllemexAppTagAttribute tag = EllemexAppConstants.GetAppNamesByFormalName(formalName);
            if(tag==null)
            {
                return null;
            }
            return tag.Name;
        }

    }
}
