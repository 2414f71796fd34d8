namespace TwoAccountsWebdotNet.Globalization
{
    public static partial class Strings
    {
        public static string InventoryCost => "Inventory - cost";
    }
}
