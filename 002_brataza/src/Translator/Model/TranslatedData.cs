using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace brataza.Translator.Model
{
    [CollectionDataContract]
    public class TranslatedData : List<SignleResult>
    {
    }

    [DataContract]
    public class SignleResult
    {
        [DataMember(Name = "detectedLanguage")]
        public DetectedLanguage DetectedLanguage { get; set; }

        [DataMember(Name = "translations")]
        public Translations Translations { get; set; }
    }

    [DataContract]
    public class DetectedLanguage
    {
        [DataMember(Name = "language")]
        public string Language { get; set; }

        [DataMember(Name = "score")]
        public string Score { get; set; }
    }

    [CollectionDataContract]
    public class Translations : List<Translation>
    {
    }

    [DataContract]
    public class Translation
    {
        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "transliteration")]
        public string Transliteration { get; set; }

        [DataMember(Name = "to")]
        public string To { get; set; }
    }
}
