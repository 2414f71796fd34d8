using System.Globalization;

namespace ZaldaFen.Extensions
{
    /// <summary>Numbers as the pages show them: grouped the way of the current culture, with as many decimals as they have.</summary>
    public static class DecimalExtensions
    {
        /// <summary>1234.5 is "1,234.5", 0.855 is "0.855", 3.00 is "3" (trailing zeros are not shown).</summary>
        public static string ToNumberString(this decimal value) => value.ToString("N" + GetDecimalPlaces(value), CultureInfo.CurrentCulture);

        /// <summary>Null for no value.</summary>
        public static string ToNumberString(this decimal? value) => value?.ToNumberString();

        /// <summary>The decimals a value needs to be shown in full: 1.50 needs 1, 2.00 none.</summary>
        internal static int GetDecimalPlaces(decimal value)
        {
            var places = 0;
            while (decimal.Round(value, places) != value) places++;
            return places;
        }
    }
}
