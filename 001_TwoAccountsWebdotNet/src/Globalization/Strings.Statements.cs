namespace TwoAccountsWebdotNet.Globalization
{
    public static partial class Strings
    {
        public static string ForeignExchangeGainsLosses => "Foreign exchange gains (losses)";
    }
}
