using System.Globalization;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.Extensions
{
    /// <summary>How an amount names its currency: not at all, by its symbol ("$1.00") or by its code ("USD 1.00").</summary>
    public enum CurrencySymbol { None, Short, Long }

    /// <summary>
    /// Amounts with the decimal places of their currency (more when the amount has more, so that nothing
    /// is hidden: a rate of 0.855 in a currency of 2 places stays 0.855), grouped the way of the current culture.
    /// </summary>
    public static class CurrencyExtensions
    {
        /// <summary>
        /// Short writes the currency's symbol before the amount ("$1,234.50"), or its code when it has no symbol;
        /// Long writes its code ("USD 1,234.50"), or its symbol when it has no code. A minus sign comes first.
        /// </summary>
        public static string ToCurrencyString(this decimal value, Currency currency, CurrencySymbol symbol = CurrencySymbol.Short)
        {
            var text = Math.Abs(value).ToString("N" + Math.Max(currency.GetDecimalPlaces(), DecimalExtensions.GetDecimalPlaces(value)), CultureInfo.CurrentCulture);
            string prefix = currency.GetPrefix(), code = currency.GetCode();
            if (symbol == CurrencySymbol.Long && !string.IsNullOrWhiteSpace(code) || symbol == CurrencySymbol.Short && string.IsNullOrWhiteSpace(prefix) && !string.IsNullOrWhiteSpace(code))
                text = code + " " + text;
            else if (symbol != CurrencySymbol.None && !string.IsNullOrWhiteSpace(prefix))
                text = prefix + text;
            return value < 0 ? CultureInfo.CurrentCulture.NumberFormat.NegativeSign + text : text;
        }

        /// <summary>Null for no value.</summary>
        public static string ToCurrencyString(this decimal? value, Currency currency, CurrencySymbol symbol = CurrencySymbol.Short) =>
            value?.ToCurrencyString(currency, symbol);

        /// <summary>A positive amount as a debit ("1,234.50 Dr"), a negative one as a credit without its sign ("1,234.50 Cr"), zero as it is.</summary>
        public static string ToCurrencyStringAsDrCr(this decimal value, Currency currency, CurrencySymbol symbol = CurrencySymbol.Short) =>
            value > 0 ? string.Format(Strings.XXX_Dr, value.ToCurrencyString(currency, symbol))
            : value < 0 ? string.Format(Strings.XXX_Cr, (-value).ToCurrencyString(currency, symbol))
            : value.ToCurrencyString(currency, symbol);

        /// <summary>A negative amount in parentheses without its sign: "(1,234.50)".</summary>
        public static string ToCurrencyStringWithParentheses(this decimal value, Currency currency, CurrencySymbol symbol = CurrencySymbol.Short) =>
            value < 0 ? "(" + (-value).ToCurrencyString(currency, symbol) + ")" : value.ToCurrencyString(currency, symbol);
    }
}
