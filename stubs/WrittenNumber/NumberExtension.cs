// Stand-in for the WrittenNumber library's engine (outside code that no package registry serves), written
// from its callers: a whole number in words, in English (Data/en) or in Bengali (004's BengaliLanguage).
using System;
using WrittenNumber.Data.bn;
using WrittenNumber.Data.en;
using WrittenNumber.Models;

namespace WrittenNumber
{
    public static class NumberExtension
    {
        // A language's words and the value of each of its units, smallest first. Both start with 10^2 and
        // 10^3; English then counts in thousands (million = 10^6 ...), Bengali in the Indian way, each next
        // unit 100 times the last (লাখ = 10^5, কোটি = 10^7 ...).
        static readonly (Language Words, long[] Units) English = With(EnglishLanguage.Get(), 1000), Bengali = With(BengaliLanguage.Get(), 100);

        static (Language, long[]) With(Language language, long step)
        {
            var units = new long[language.Units.Count];
            for (int i = 0; i < units.Length; i++) units[i] = i == 0 ? 100 : i == 1 ? 1000 : units[i - 1] * step;
            return (language, units);
        }

        /// <summary>Writes <paramref name="number"/> in words in the option's language; an unknown one gives English.</summary>
        public static string WrittenNumber(this long number, Option option)
        {
            var (language, units) = option?.Language == "bn" ? Bengali : English;
            return Write(number, language, units);
        }

        static string Write(long n, Language language, long[] units)
        {
            if (n < 0)
            {
                // The data writes -1 as "<minus> <one>"; Math.Abs throws OverflowException for long.MinValue.
                string minusOne = language.UnitExceptions[-1];
                return minusOne[..^language.Base[1].Length] + Write(Math.Abs(n), language, units);
            }
            if (language.Base.TryGetValue(n, out string word)) return word;
            if (n < 100) return language.Base[n / 10 * 10] + language.BaseSeparator + language.Base[n % 10];
            int i = units.Length - 1;
            while (units[i] > n) i--;
            object unit = language.Units[i];
            long count = n / units[i], rest = n % units[i];
            string words = Write(count, language, units) + language.WordSeparator + (count == 1 ? ((LanguageUnit)unit).Singular : ((LanguageUnit)unit).Plural);
            return rest == 0 ? words : words + language.WordSeparator + Write(rest, language, units);
        }
    }
}
