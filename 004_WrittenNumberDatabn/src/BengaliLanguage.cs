/*
 * Builds the Bengali number-wording data as a single Language object. Get passes three fixed
 * values, a word for every integer from 0 to 100 and a list of nine scale units to the
 * constructor. It then sets exact-value exceptions and separators through property setters and
 * returns the object. Nothing is cached or shared, so each call yields an independent object that
 * a caller may modify without affecting later calls.
 */
using System.Collections.Generic;
using WrittenNumber.Models;

namespace WrittenNumber.Data.bn;

public static class BengaliLanguage
{
  /// <summary>
  /// Allocates a new Language on every call. The fixed arguments go to the constructor first, and
  /// the remaining settings are applied afterwards, so they are set on the object that is returned.
  /// </summary>
  public static Language Get()
  {
    // The word map covers each key from 0 through 100 with no gaps, 101 entries in all. The unit
    // list that follows is typed List<dynamic>, so members of its LanguageUnit items are bound
    // only at run time by whatever code reads them.
    Language language = new(
      false,
      "-",
       " এবং ",
      new Dictionary<long, string>
      {
        [0] = "শূন্য",
        [1] = "এক",
        [2] = "দুই",
        [3] = "তিন",
        [4] = "চার",
        [5] = "পাঁচ",
        [6] = "ছয়",
        [7] = "সাত",
        [8] = "আট",
        [9] = "নয়",
        [10] = "দশ",
        [11] = "এগারো",
        [12] = "বারো",
        [13] = "তেরো",
        [14] = "চৌদ্দ",
        [15] = "পনেরো",
        [16] = "ষোল",
        [17] = "সতেরো",
        [18] = "আঠারো",
        [19] = "উনিশ",
        [20] = "বিশ",
        [21] = "একুশ",
        [22] = "বাইশ",
        [23] = "তেইশ",
        [24] = "চব্বিশ",
        [25] = "পঁচিশ",
        [26] = "ছাব্বিশ",
        [27] = "সাতাশ",
        [28] = "আটাশ",
        [29] = "ঊনত্রিশ",
        [30] = "ত্রিশ",
        [31] = "একত্রিশ",
        [32] = "বত্রিশ",
        [33] = "তেত্রিশ",
        [34] = "চৌত্রিশ",
        [35] = "পঁয়ত্রিশ",
        [36] = "ছত্রিশ",
        [37] = "সাঁইত্রিশ",
        [38] = "আটত্রিশ",
        [39] = "ঊনচল্লিশ",
        [40] = "চল্লিশ",
        [41] = "একচল্লিশ",
        [42] = "বিয়াল্লিশ",
        [43] = "তেতাল্লিশ",
        [44] = "চুয়াল্লিশ",
        [45] = "পঁয়তাল্লিশ",
        [46] = "ছেচল্লিশ",
        [47] = "সাতচল্লিশ",
        [48] = "আটচল্লিশ",
        [49] = "ঊনপঞ্চাশ",
        [50] = "পঞ্চাশ",
        [51] = "একান্ন",
        [52] = "বায়ান্ন",
        [53] = "তিপ্পান্ন",
        [54] = "চুয়ান্ন",
        [55] = "পঞ্চান্ন",
        [56] = "ছাপ্পান্ন",
        [57] = "সাতান্ন",
        [58] = "আটান্ন",
        [59] = "ঊনষাট",
        [60] = "ষাট",
        [61] = "একষট্টি",
        [62] = "বাষট্টি",
        [63] = "তেষট্টি",
        [64] = "চৌষট্টি",
        [65] = "পঁয়ষট্টি",
        [66] = "ছেষট্টি",
        [67] = "সাতষট্টি",
        [68] = "আটষট্টি",
        [69] = "ঊনসত্তর",
        [70] = "সত্তর",
        [71] = "একাত্তর",
        [72] = "বাহাত্তর",
        [73] = "তিয়াত্তর",
        [74] = "চুয়াত্তর",
        [75] = "পঁচাত্তর",
        [76] = "ছিয়াত্তর",
        [77] = "সাতাত্তর",
        [78] = "আটাত্তর",
        [79] = "ঊনআশি",
        [80] = "আশি",
        [81] = "একাশি",
        [82] = "বিরাশি",
        [83] = "তিরাশি",
        [84] = "চুরাশি",
        [85] = "পঁচাশি",
        [86] = "ছিয়াশি",
        [87] = "সাতাশি",
        [88] = "আটাশি",
        [89] = "ঊননব্বই",
        [90] = "নব্বই",
        [91] = "একানব্বই",
        [92] = "বিরানব্বই",
        [93] = "তিরানব্বই",
        [94] = "চুরানব্বই",
        [95] = "পঁচানব্বই",
        [96] = "ছিয়ানব্বই",
        [97] = "সাতানব্বই",
        [98] = "আটানব্বই",
        [99] = "নিরানব্বই",
        [100] = "একশ",
      },
      new List<dynamic>
      {
        new LanguageUnit
        {
          // All nine units use the same word for Singular and Plural, set UseSingularEnding to
          // true, and list 1 in AvoidEndingRules. Only the first four also carry an
          // AlternativeBase that maps 1 to a word; the last five leave it unset.
          Singular = "শত",
          Plural = "শত",
          UseSingularEnding = true,
          AvoidEndingRules = new List<double> { 1 },
          AlternativeBase = new Dictionary<long, string>
          {
            [1] = "এক",
          },
        },
        new LanguageUnit
        {
          Singular = "হাজার",
          Plural = "হাজার",
          UseSingularEnding = true,
          AvoidEndingRules = new List<double> { 1 },
          AlternativeBase = new Dictionary<long, string>
          {
            [1] = "এক",
          },
        },
        new LanguageUnit
        {
          Singular = "লাখ",
          Plural = "লাখ",
          UseSingularEnding = true,
          AvoidEndingRules = new List<double> { 1 },
          AlternativeBase = new Dictionary<long, string>
          {
            [1] = "এক",
          },
        },
        new LanguageUnit
        {
          Singular = "কোটি",
          Plural = "কোটি",
          UseSingularEnding = true,
          AvoidEndingRules = new List<double> { 1 },
          AlternativeBase = new Dictionary<long, string>
          {
            [1] = "এক",
          },
        },
        new LanguageUnit
        {
          Singular = "আরব",
          Plural = "আরব",
          UseSingularEnding = true,
          AvoidEndingRules = new List<double> { 1 },
        },
        new LanguageUnit
        {
          Singular = "খর্ব",
          Plural = "খর্ব",
          UseSingularEnding = true,
          AvoidEndingRules = new List<double> { 1 },
        },
        new LanguageUnit
        {
          Singular = "নিখর্ব",
          Plural = "নিখর্ব",
          UseSingularEnding = true,
          AvoidEndingRules = new List<double> { 1 },
        },
        new LanguageUnit
        {
          Singular = "মহাপদ্ম",
          Plural = "মহাপদ্ম",
          UseSingularEnding = true,
          AvoidEndingRules = new List<double> { 1 },
        },
        new LanguageUnit
        {
          Singular = "শঙ্খ",
          Plural = "শঙ্খ",
          UseSingularEnding = true,
          AvoidEndingRules = new List<double> { 1 },
        },
      }
    );

    // These are exact-match overrides keyed by double: seven values, two negative (-1 and -0.5)
    // and five positive fractions. Dictionary lookup needs an equal double, so the literal 0.1
    // finds its entry, but a computed value such as 0.3 - 0.2, which evaluates to
    // 0.09999999999999998, would not.
    language.UnitExceptions = new Dictionary<double, string>
    {
      [-1] = "ঋণাত্মক এক",
      [-0.5] = "ঋণাত্মক অর্ধেক",
      [0.5] = "অর্ধেক",
      [0.25] = "এক চতুর্থাংশ",
      [0.75] = "তিন চতুর্থাংশ",
      [0.1] = "এক দশমাংশ",
      [0.01] = "এক শতাংশ",
    };

    // All three separators are the same single space. They are assigned after construction, so the
    // returned object carries these values.
    language.GeneralSeparator = " ";
    language.WordSeparator = " ";
    language.AllSeparator = " ";

    return language;
  }
}
