// Starts the stand-in for Google's Cloud Translation service; see TranslateService.
namespace GoogleTranslate
{
    public class Program
    {
        /// <summary>
        /// Serves on 127.0.0.1, port from the first argument (default 5075), until stopped.
        /// </summary>
        public static void Main(string[] pArgs)
        {
            string xPort = pArgs.Length > 0 ? pArgs[0] : "5075";
            TranslateService.Create("http://127.0.0.1:" + xPort).Run();
        }
    }
}
