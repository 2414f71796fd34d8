namespace TwoAccountsWebdotNet.Globalization
{
    public static partial class Strings
    {
        // Shared by all the Mushak forms.
        public static string Mushaks => "Mushaks";
        public static string PrintMushak => "Print Mushak";
        public static string FinishedInventoryItem => "Finished Inventory Item";
        public static string Mushak43 => "Mushak 4.3";
        public static string Mushak43s => "Mushak 4.3";
        public static string NewMushak43 => "New Mushak 4.3";
        public static string Mushak61 => "Mushak 6.1";
        public static string Mushak61s => "Mushak 6.1";
        public static string NewMushak61 => "New Mushak 6.1";
        public static string Mushak62 => "Mushak 6.2";
        public static string Mushak62s => "Mushak 6.2";
        public static string NewMushak62 => "New Mushak 6.2";
        public static string Mushak621 => "Mushak 6.2.1";
        public static string Mushak621s => "Mushak 6.2.1";
        public static string NewMushak621 => "New Mushak 6.2.1";
        public static string Mushak63 => "Mushak 6.3";
        public static string Mushak63s => "Mushak 6.3";
        public static string NewMushak63 => "New Mushak 6.3";
    }
}
