// Stand-in for Google's Cloud Translation service (v2 REST); it is not a translator. It answers
// GET /language/translate/v2 in the service's JSON form, replacing each word that its small German
// and English word list holds for the asked languages and keeping every other word as it is.
using System;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GoogleTranslate
{
    /// <summary>
    /// Builds the stand-in service on a loopback address.
    /// </summary>
    public static class TranslateService
    {
        #region 定義済み変数

        private static readonly string[] mLanguages = { "de", "en" };

        /// <summary>
        /// Word pairs in the order of mLanguages, used both ways.
        /// </summary>
        private static readonly string[][] mWords =
        {
            new[] { "hallo", "hello" },
            new[] { "welt", "world" },
            new[] { "haus", "house" },
            new[] { "hund", "dog" },
            new[] { "katze", "cat" },
            new[] { "buch", "book" },
            new[] { "wasser", "water" },
            new[] { "ist", "is" },
            new[] { "und", "and" },
            new[] { "gut", "good" },
            new[] { "klein", "small" },
            new[] { "rot", "red" }
        };

        #endregion

        #region メソッド

        /// <summary>
        /// Creates the service listening on pUrl, e.g. http://127.0.0.1:5075; port 0 takes a free one.
        /// </summary>
        public static WebApplication Create(string pUrl)
        {
            WebApplication xApp = WebApplication.CreateBuilder().Build();
            xApp.Urls.Add(pUrl);
            xApp.MapGet("/language/translate/v2", (string q, string source, string target) =>
            {
                if (q == null || string.IsNullOrEmpty(target))
                {
                    return Results.Json(new { error = new { code = 400, message = "Required parameter: q and target" } }, statusCode: 400);
                }
                return Results.Json(new { data = new { translations = new[] { new { translatedText = Translate(q, source, target) } } } });
            });
            return xApp;
        }

        /// <summary>
        /// Replaces each word of pText found in the word list for the two languages; a word that
        /// starts with a capital keeps it.
        /// </summary>
        private static string Translate(string pText, string pSource, string pTarget)
        {
            int xFrom = Array.IndexOf(mLanguages, pSource);
            int xTo = Array.IndexOf(mLanguages, pTarget);
            if (xFrom < 0 || xTo < 0)
            {
                return pText;
            }
            return Regex.Replace(pText, @"\p{L}+", xMatch =>
            {
                foreach (string[] xPair in mWords)
                {
                    if (xPair[xFrom] == xMatch.Value.ToLowerInvariant())
                    {
                        return char.IsUpper(xMatch.Value[0]) ? char.ToUpperInvariant(xPair[xTo][0]) + xPair[xTo].Substring(1) : xPair[xTo];
                    }
                }
                return xMatch.Value;
            });
        }

        #endregion
    }
}
