using System;
using System.Linq;
using System.Net.Http;
using BelvoNia.Translation;
using GoogleTranslate;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace BelvoNia.Translation.Tests
{
    /// <summary>
    /// The connector against the stand-in service, started on a free loopback port for each test.
    /// </summary>
    public class GoogleTranslateConnectorTests : IDisposable
    {
        private readonly WebApplication mService;

        public GoogleTranslateConnectorTests()
        {
            mService = TranslateService.Create("http://127.0.0.1:0");
            mService.StartAsync().GetAwaiter().GetResult();
            // Urls.First() holds the real bound port only after StartAsync.
            Environment.SetEnvironmentVariable("GOOGLE_TRANSLATE_URL", mService.Urls.First() + "/language/translate/v2");
        }

        public void Dispose()
        {
            mService.StopAsync().GetAwaiter().GetResult();
        }

        [Fact]
        public void Translate_GermanSentence_ComesBackInEnglishWordByWord()
        {
            string xText = new GoogleTranslateConnector().Translate("Hallo Welt, das große Haus ist rot", "de", "en");

            // "das" and "große" are not in the word list, so they stay; the capital in "Hallo"
            // carries over to "Hello".
            Assert.Equal("Hello World, das große House is red", xText);
        }

        [Fact]
        public void Translate_RefusedByService_ThrowsNamingTheStatus()
        {
            // An empty target makes the stub answer 400, so EnsureSuccessStatusCode throws.
            HttpRequestException xError = Assert.Throws<HttpRequestException>(() => new GoogleTranslateConnector().Translate("Hallo", "de", ""));

            Assert.Contains("400", xError.Message);
        }
    }
}
