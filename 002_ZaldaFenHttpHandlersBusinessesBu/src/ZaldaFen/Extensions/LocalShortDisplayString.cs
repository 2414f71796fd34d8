using System.Globalization;

namespace ZaldaFen.Extensions
{
    /// <summary>Dates in the short date format of the current culture; the time of day is not shown.</summary>
    public static class LocalShortDisplayString
    {
        public static string ToLocalShortDisplayString(this DateTime value) => value.ToString("d", CultureInfo.CurrentCulture);

        /// <summary>Null for no date.</summary>
        public static string ToLocalShortDisplayString(this DateTime? value) => value?.ToLocalShortDisplayString();
    }
}
