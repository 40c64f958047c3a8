using System;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;

namespace BelvoNia.Translation
{
    /// <summary>
    /// Translates text through Google's Cloud Translation service (v2 REST). The service address and
    /// the API key are settings, read from the environment variables GOOGLE_TRANSLATE_URL and
    /// GOOGLE_TRANSLATE_KEY.
    /// </summary>
    public class GoogleTranslateConnector
    {
        #region 定義済み変数

        private const string DefaultUrl = "https://translation.googleapis.com/language/translate/v2";

        private static readonly HttpClient mHttpClient = new HttpClient();

        private readonly string mUrl;
        private readonly string mKey;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GoogleTranslateConnector()
        {
            mUrl = Environment.GetEnvironmentVariable("GOOGLE_TRANSLATE_URL");
            if (string.IsNullOrEmpty(mUrl))
            {
                mUrl = DefaultUrl;
            }
            mKey = Environment.GetEnvironmentVariable("GOOGLE_TRANSLATE_KEY");
        }

        #endregion

        #region メソッド

        /// <summary>
        /// Returns pText translated from pSourceLanguage into pDestLanguage. An error answer of the
        /// service throws an HttpRequestException that names its status.
        /// </summary>
        public string Translate(string pText, string pSourceLanguage, string pDestLanguage)
        {
            string xUrl = string.Format("{0}?q={1}&source={2}&target={3}&format=text", mUrl, Uri.EscapeDataString(pText), Uri.EscapeDataString(pSourceLanguage), Uri.EscapeDataString(pDestLanguage));
            if (!string.IsNullOrEmpty(mKey))
            {
                xUrl += "&key=" + Uri.EscapeDataString(mKey);
            }
            // The caller runs on the UI thread and waits for the answer, one call per run.
            using (HttpResponseMessage xResponse = mHttpClient.GetAsync(xUrl).GetAwaiter().GetResult())
            {
                xResponse.EnsureSuccessStatusCode();
                byte[] xJson = xResponse.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                // The JSON answer {"data":{"translations":[{"translatedText":"..."}]}} is read as
                // XML, where each array entry becomes an "item" element.
                using (XmlDictionaryReader xReader = JsonReaderWriterFactory.CreateJsonReader(xJson, XmlDictionaryReaderQuotas.Max))
                {
                    XElement xRoot = XElement.Load(xReader);
                    return xRoot.Element("data").Element("translations").Element("item").Element("translatedText").Value;
                }
            }
        }

        #endregion
    }
}
