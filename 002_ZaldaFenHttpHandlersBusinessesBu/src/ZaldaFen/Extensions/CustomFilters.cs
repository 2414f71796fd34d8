using WrittenNumber;
using WrittenNumber.Models;

namespace ZaldaFen.Extensions
{
    /// <summary>Filters of the themes (DotLiquid) that the document views also call: amounts in words.</summary>
    public static class CustomFilters
    {
        static readonly Option Bengali = new() { Language = "bn" };
        static readonly string[] Ones = "Zero One Two Three Four Five Six Seven Eight Nine Ten Eleven Twelve Thirteen Fourteen Fifteen Sixteen Seventeen Eighteen Nineteen".Split(' ');
        static readonly string[] Tens = "- - Twenty Thirty Forty Fifty Sixty Seventy Eighty Ninety".Split(' ');
        static readonly (long Value, string Name)[] IndianUnits = [(10_000_000, "Crore"), (100_000, "Lakh"), (1000, "Thousand"), (100, "Hundred")];

        /// <summary>
        /// An amount in Bengali words: the whole part, then its first <paramref name="decimals"/> decimals
        /// (truncated, as the views count paise) as a whole number. With <paramref name="taka"/>:
        /// "… টাকা এবং … পয়সা মাত্র" (no পয়সা part when they are 0); without: "… এবং 50/100".
        /// </summary>
        public static string spell_out_bengali(this decimal input, int decimals, bool taka)
        {
            long unit = (long)Math.Pow(10, decimals), minor = (long)(Math.Abs(input) * unit) % unit;
            string words = ((long)input).WrittenNumber(Bengali);
            if (!taka) return minor == 0 ? words : $"{words} এবং {minor}/{unit}";
            return words + " টাকা" + (minor == 0 ? "" : " এবং " + minor.WrittenNumber(Bengali) + " পয়সা") + " মাত্র";
        }

        public static string spell_out_bengali(this decimal? input, int decimals, bool taka) => input is decimal d ? spell_out_bengali(d, decimals, taka) : null;

        /// <summary>The whole part of an amount in English words counted in the Indian way (lakh, crore), each
        /// word capitalised: 1,05,000 is "One Lakh Five Thousand". The views add "Rupees" and the paise.</summary>
        public static string spell_out_rupees(this decimal input) => Rupees((long)input);

        public static string spell_out_rupees(this decimal? input) => input is decimal d ? Rupees((long)d) : null;

        static string Rupees(long n)
        {
            if (n < 0) return "Minus " + Rupees(Math.Abs(n));
            foreach (var (value, name) in IndianUnits)
                if (n >= value) return Rupees(n / value) + " " + name + (n % value == 0 ? "" : " " + Rupees(n % value));
            return n < 20 ? Ones[n] : Tens[n / 10] + (n % 10 == 0 ? "" : " " + Ones[n % 10]);
        }
    }
}
