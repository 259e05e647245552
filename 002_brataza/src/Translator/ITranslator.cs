/*
 * Translation service contract: host, API path, settable parameters, full URI and key, with a
 * blocking and a task-based Translate that turns RawData into TranslatedData.
 */
using brataza.Translator.Model;
using System;
using System.Threading.Tasks;

namespace brataza.Translator
{
    public interface ITranslator
    {
        string Host { get; }
        string ApiUri { get; }
        string Params { get; set; }
        string Uri { get; }
        string ApiKey { get; }
        TranslatedData Translate(RawData rawData);
        Task<TranslatedData> TranslateAsync(RawData rawData);
    }
}
