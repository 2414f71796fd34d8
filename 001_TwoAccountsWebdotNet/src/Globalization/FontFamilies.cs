namespace TwoAccountsWebdotNet.Globalization
{
    /// <summary>The CSS font family for the script of a language whose letters the default fonts may lack.</summary>
    public static class FontFamilies
    {
        public static string GetFontFamily(string language) => language == "bn" ? "\"Noto Sans Bengali\", \"Noto Sans\", sans-serif" : null;
    }
}
