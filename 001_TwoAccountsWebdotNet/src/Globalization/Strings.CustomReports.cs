namespace TwoAccountsWebdotNet.Globalization
{
    public static partial class Strings
    {
        public static string CustomReport => "Custom Report";
        public static string CustomReports => "Custom Reports";
        public static string Until => "Until";
        public static string ReportOptimizations => "Report Optimizations";
    }
}
