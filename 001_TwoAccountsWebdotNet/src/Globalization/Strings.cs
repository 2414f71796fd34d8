namespace TwoAccountsWebdotNet.Globalization
{
    /// <summary>The program's texts, one static property a text.</summary>
    public static partial class Strings
    {
        /// <summary>The number of businesses this trial build holds.</summary>
        public static string UniCodeChar => "1";

        public static string Back => "Back";
        public static string Name => "Name";
        public static string Upgrade_necessary => "Upgrade necessary";
    }
}
