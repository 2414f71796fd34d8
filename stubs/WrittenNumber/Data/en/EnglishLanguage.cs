// Stand-in data for the WrittenNumber library (outside code that no package registry serves): the English
// words the engine (NumberExtension.cs) writes with, in the shape of 004's BengaliLanguage. Own data.
using System.Collections.Generic;
using System.Linq;
using WrittenNumber.Models;

namespace WrittenNumber.Data.en;

internal static class EnglishLanguage
{
  public static Language Get()
  {
    var words = new Dictionary<long, string>();
    string[] ones = "zero one two three four five six seven eight nine ten eleven twelve thirteen fourteen fifteen sixteen seventeen eighteen nineteen".Split(' ');
    string[] tens = "twenty thirty forty fifty sixty seventy eighty ninety".Split(' ');
    for (int i = 0; i < ones.Length; i++) words[i] = ones[i];
    for (int i = 0; i < tens.Length; i++) words[20 + 10 * i] = tens[i];
    var units = "hundred thousand million billion trillion quadrillion quintillion".Split(' ')
      .Select(u => (dynamic)new LanguageUnit { Singular = u, Plural = u }).ToList();
    return new Language(false, "-", " and ", words, units)
    {
      UnitExceptions = new Dictionary<double, string> { [-1] = "minus one" },
      WordSeparator = " ",
    };
  }
}
