/*
 * Describes supported languages as int constants on LanguageHelper, each marked with a
 * LanguageTagAttribute that holds a culture name, a three-letter code and an optional agreement
 * URI. GetAllLanguageTags reads these attributes through reflection on every call, and
 * GetLanguageTag picks one by culture name. The int values are not unique: US reuses GB's value 2,
 * so only the attributes, not the numbers, tell those two cultures apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace brataza.Helper
{
    /// <summary>
    /// Field-only, so tags can be placed only on fields such as LanguageHelper's constants.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    class LanguageTagAttribute:Attribute
    {
        private string _cultureName;
        private string _countryCode;
        private string _endUserAgreementUri;

        /// <summary>
        /// The URI defaults to null for languages without one.
        /// </summary>
        public LanguageTagAttribute(string cultureName, string countryCode, string endUserAgreementUri = null)
        {
            _cultureName = cultureName;
            _countryCode = countryCode;
            _endUserAgreementUri = endUserAgreementUri;
        }

        public string CultureName
        {
            get { return _cultureName; }
            private set { _cultureName = value; }
        }

        /// <summary>
        /// Returns the three-letter code passed second to the constructor, e.g. DEU for de-DE.
        /// </summary>
        public string CountrCode
        {
            get { return _countryCode; }
            private set { _countryCode = value; }
        }

        public string EndUserAgreementUri
        {
            get { return _endUserAgreementUri; }
            set { _endUserAgreementUri = value; }
        }
    }

    class LanguageHelper
    {
        [LanguageTag("de-DE","DEU")]
        public const int DE = 0;
        [LanguageTag("en-AU", "ENA", "http://www.vendor.example/ena/corp-legal/end-user-agreement.php?viewmode=blank&vlang=au")]
        public const int AU = 1;
        [LanguageTag("en-GB", "ENG", "http://www.vendor.example/eng/corp-legal/end-user-agreement.php?viewmode=blank&vlang=gb")]
        public const int GB = 2;
        /// <summary>
        /// Shares the value 2 with GB, so code that switches on the number cannot tell en-US from
        /// en-GB.
        /// </summary>
        [LanguageTag("en-US", "ENU", "http://www.vendor.example/enu/corp-legal/end-user-agreement.php?viewmode=blank&vlang=us")]
        public const int US = GB;
        [LanguageTag("es-CL", "ESL")]
        public const int CL = 3;
        [LanguageTag("es-ES", "ESP")]
        public const int ES = 4;
        [LanguageTag("fr-CA", "FRC")]
        public const int CA = 5;
        [LanguageTag("fr-FR", "FRA")]
        public const int FR = 6;
        [LanguageTag("it-IT", "ITA")]
        public const int IT = 7;
        [LanguageTag("ja-JP", "JPN")]
        public const int JP = 8;
        [LanguageTag("ko-KR", "KOR", "http://www.vendor.example/kor/corp-legal/end-user-agreement.php?viewmode=blank&vlang=kr")]
        public const int KR = 9;
        [LanguageTag("nl-NL", "NLD")]
        public const int NL = 10;
        [LanguageTag("pl-PL", "PLK")]
        public const int PL = 11;
        [LanguageTag("pt-BR", "PTB", "http://www.vendor.example/ptb/corp-legal/end-user-agreement.php?viewmode=blank&vlang=br")]
        public const int BR = 12;
        [LanguageTag("pt-PT", "PTG", "http://www.vendor.example/ptb/corp-legal/end-user-agreement.php?viewmode=blank&vlang=pt")]
        public const int PT = 13;
        [LanguageTag("ru-RU", "RUS")]
        public const int RU = 14;
        [LanguageTag("sv-SE", "SVE", "http://www.vendor.example/eng/corp-legal/end-user-agreement.php?viewmode=blank&vlang=se")]
        public const int SE = 15;
        [LanguageTag("zh-CN", "CHS", "http://www.vendor.example/chs/corp-legal/end-user-agreement.php?viewmode=blank&vlang=cn")]
        public const int CN = 16;
        [LanguageTag("zh-TW", "CHT", "http://www.vendor.example/cht/corp-legal/end-user-agreement.php?viewmode=blank&vlang=tw")]
        public const int TW = 17;

        /// <summary>
        /// Case-insensitive ordinal match, so "EN-us" finds the en-US tag; an unknown or null name
        /// returns null.
        /// </summary>
        public static LanguageTagAttribute GetLanguageTag(string cultureName)
        {
            return GetAllLanguageTags().FirstOrDefault(tag => tag.CultureName.Equals(cultureName,StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A separate instance from the en-US field's tag, and it carries no agreement URI.
        /// </summary>
        public static readonly LanguageTagAttribute DefaultLangTag = new LanguageTagAttribute("en-US","ENU");

        /// <summary>
        /// Builds a new list on every call.
        /// </summary>
        public static IEnumerable<LanguageTagAttribute> GetAllLanguageTags()
        {
            // GetFields returns all public fields, including DefaultLangTag; that field has no
            // LanguageTag attribute and is skipped by the check below.
            var fields = typeof(LanguageHelper).GetFields();
            List<LanguageTagAttribute> tags = new List<LanguageTagAttribute>();
            foreach (var field in fields)
            {
                var attributes = field.GetCustomAttributes(typeof(LanguageTagAttribute), false);
                if (attributes != null && attributes.Length > 0)
                {
                    // Only the first attribute is taken; without AllowMultiple on the
                    // AttributeUsage, a field carries at most one.
                    tags.Add(attributes[0] as LanguageTagAttribute);
                }
            }

            return tags;
        }
    }
}
