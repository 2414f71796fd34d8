// Stand-in for the WrittenNumber library, outside code that no package registry serves: the language
// data types that 004's BengaliLanguage fills, with the members it sets. Written from its callers.
using System.Collections.Generic;

namespace WrittenNumber.Models
{
    /// <summary>How a language writes numbers in words.</summary>
    public class Language(bool useLongScale, string baseSeparator, string unitSeparator, Dictionary<long, string> @base, List<dynamic> units)
    {
        public bool UseLongScale { get; } = useLongScale;
        public string BaseSeparator { get; } = baseSeparator;
        public string UnitSeparator { get; } = unitSeparator;
        /// <summary>The words of the numbers written as one word.</summary>
        public Dictionary<long, string> Base { get; } = @base;
        /// <summary>The <see cref="LanguageUnit"/>s, smallest first.</summary>
        public List<dynamic> Units { get; } = units;
        public Dictionary<double, string> UnitExceptions { get; set; }
        public string GeneralSeparator { get; set; }
        public string WordSeparator { get; set; }
        public string AllSeparator { get; set; }
    }

    /// <summary>A unit such as hundred or thousand.</summary>
    public class LanguageUnit
    {
        public string Singular { get; set; }
        public string Plural { get; set; }
        public bool? UseSingularEnding { get; set; }
        public List<double> AvoidEndingRules { get; set; }
        public Dictionary<long, string> AlternativeBase { get; set; }
    }
}
