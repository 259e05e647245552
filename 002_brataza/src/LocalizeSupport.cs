/*
 * Maps a hyphen-separated device locale name to a language name the application uses, falling back
 * to en-US. Portuguese needs an exact match in the supported list. Chinese is reduced to a Hans or
 * Hant script form. Every other language takes the first supported entry whose name starts with
 * its language code.
 */
using System;
using System.Linq;

namespace brataza
{
    public sealed class LocalizeSupport
    {
        public const string pt = "pt";
        public const string zh = "zh";
        public const string zhHans = "Hans";
        public const string zhHant = "Hant";
        public const string zhcn = "cn";
        public const string zhtw = "tw";
        public const string defaultLanguage = "en-US";

        public static readonly string[] supportedLanguages = new string[] {
                "cs-CZ",
                "de-DE",
                "en-US",
                "es-ES",
                "fr-FR",
                "it-IT",
                "ja-JP",
                "ko-KR",
                "nl-NL",
                "pl-PL",
                "pt-BR",
                "pt-PT",
                "ru-RU",
                "sv-SE",
                "zh-CN",
                "zh-TW"
        };

        static readonly char[] splitor = new char[] { '-' };
        public static string GetCultureInfoNameFromAndroidlocalName(string fullName)
        {
            var seg = fullName.Split(splitor);
            if (seg.Length==0)
            {
                return defaultLanguage;
            }
            var lang = seg[0];
            if (lang == pt)
            {
                // Only an exact full-name match is accepted: "pt-BR" returns "pt-BR", while
                // "pt-AO" falls back to en-US.
                var localName = supportedLanguages.FirstOrDefault(sLang => sLang == fullName);
                if (localName!=null)
                {
                    return localName;
                }
                return defaultLanguage;
            }
            else if (lang == zh)
            {
                // With three segments, the script is read from the third one: "zh-CN-#Hans" gives
                // "zh-Hans", and any third segment without Hans gives "zh-Hant".
                if (seg.Length == 3)
                {
                    if (seg[2].Contains(zhHans))
                    {
                        return zh + splitor[0]+zhHans;
                    }
                    else
                    {
                        return zh + splitor[0]  + zhHant;
                    }
                }
                else
                {
                    // Otherwise the region's ending decides, ignoring case: "zh-CN" or "zh-cn"
                    // gives "zh-Hans", and "zh-TW" or "zh-HK" gives "zh-Hant"; a bare "zh" gives
                    // "zh-Hans".
                    if (seg.Length == 1 || seg[1].EndsWith(zhcn, StringComparison.OrdinalIgnoreCase))
                    {
                        return zh + splitor[0] + zhHans;
                    }
                    else
                    {
                        return zh + splitor[0] + zhHant;
                    }
                }
            }

            // Matching is by prefix and in list order, so "de-AT" gives "de-DE" and "en-GB" gives
            // "en-US"; a language with no entry gives en-US.
            var preciseLang = supportedLanguages.FirstOrDefault(sLang => sLang.StartsWith(lang));
            if (preciseLang!=null)
            {
                return preciseLang;
            }
            return defaultLanguage;
        }
    }    
}
