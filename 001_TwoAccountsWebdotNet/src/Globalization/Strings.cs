namespace TwoAccountsWebdotNet.Globalization
{
    /// <summary>The program's texts, one static property a text.</summary>
    public static partial class Strings
    {
        /// <summary>The number of businesses this trial build holds.</summary>
        public static string UniCodeChar => "1";
    }
}
