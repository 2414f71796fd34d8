using System.Globalization;

namespace TwoAccountsWebdotNet.Globalization
{
    /// <summary>The languages the program is written in, and the one in use.</summary>
    public static class Languages
    {
        public sealed class Language(string code, string nativeName)
        {
            public string Code => code;
            public string NativeName => nativeName;
        }

        static readonly Language[] languages = [new("en", "English"), new("bn", "বাংলা")];

        // The desktop build keeps one language for the whole install in this file (SwitchLanguage writes it).
        static readonly string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), nameof(TwoAccountsWebdotNet), "language");

        static string language = File.Exists(file) ? File.ReadAllText(file).Trim() : "en";

        public static Language[] GetLanguages() => languages;

        public static string GetLanguage() => language;

        public static void SetLanguage(string code) => language = code;

        public static bool IsRightToLeft() => CultureInfo.GetCultureInfo(language).TextInfo.IsRightToLeft;
    }
}
