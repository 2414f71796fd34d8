namespace TwoAccountsWebdotNet.Globalization
{
    public static partial class Strings
    {
        public static string Contractor => "Contractor";
        public static string Mushak64 => "Mushak 6.4";
        public static string Mushak64s => "Mushak 6.4";
        public static string NewMushak64 => "New Mushak 6.4";
        public static string Mushak65 => "Mushak 6.5";
        public static string Mushak65s => "Mushak 6.5";
        public static string NewMushak65 => "New Mushak 6.5";
        public static string Mushak66 => "Mushak 6.6";
        public static string Mushak66s => "Mushak 6.6";
        public static string NewMushak66 => "New Mushak 6.6";
        public static string Mushak67 => "Mushak 6.7";
        public static string Mushak67s => "Mushak 6.7";
        public static string NewMushak67 => "New Mushak 6.7";
        public static string Mushak68 => "Mushak 6.8";
        public static string Mushak68s => "Mushak 6.8";
        public static string NewMushak68 => "New Mushak 6.8";
        public static string Mushak610 => "Mushak 6.10";
        public static string Mushak610s => "Mushak 6.10";
        public static string NewMushak610 => "New Mushak 6.10";
    }
}
