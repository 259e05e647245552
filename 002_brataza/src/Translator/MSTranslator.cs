using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using brataza.Translator.Model;
using brataza.Helper;
using System.Web;
using System.IO;
using System.Runtime.Serialization.Json;

namespace brataza.Translator
{
    public class MSTranslator : ITranslator
    {
        public string ApiKey => "YOUR_TRANSLATOR_SUBSCRIPTION_KEY";
        public string ApiUri => "/translate?api-version=3.0";
        public string Host => "https://api.cognitive.microsofttranslator.com";
        public string Params
        {
            get { return parameters; }
            set { parameters = value; }
        }
        public string Uri => Host + ApiUri + Params;

        HttpClient client = new HttpClient();

        string parameters = "&to=en";

        public TranslatedData Translate(RawData rawData)
        {
            TranslatedData result = null;
            string json = string.Empty;
            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                { "Ocp-Apim-Subscription-Key", ApiKey },
                { "Content-Type", "application/json" }
            };

            //constrcut body
            RawDataJsonBody body = rawData.GenerateJsonBody();
            DataContractJsonSerializer jw = new DataContractJsonSerializer(typeof(RawDataJsonBody));
            using (MemoryStream ms = new MemoryStream())
            {
                jw.WriteObject(ms, body);
                json = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }

            try
            {
                var httpPostResponse = HttpWebRequestUtility.CreatePostHttpResponse(Uri, json, Encoding.UTF8, headers, 100000);
                if (httpPostResponse != null)
                {
                    using (StreamReader sr = new StreamReader(httpPostResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        var responseResult = sr.ReadToEnd();
                        using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(responseResult)))
                        {
                            result = (TranslatedData)new DataContractJsonSerializer(typeof(TranslatedData)).ReadObject(ms);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"Translate exception: \"{ex.Message}\"", "general");
            }

            return result;
        }

        public async Task<TranslatedData> TranslateAsync(RawData rawData)
        {
            return await TranslateTask(rawData);
        }

        private Task<TranslatedData> TranslateTask(RawData rawData)
        {
            return Task.Run(() =>
            {
                return this.Translate(rawData);
            });
        }
    }
}
