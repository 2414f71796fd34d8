/*
 * Checks the number-to-words helpers: the Bengali amount speller with two decimals, English words
 * for a whole number from the WrittenNumber library, and an English rupee speller using lakh and
 * crore.
 */
using WrittenNumber;
using WrittenNumber.Models;
using ZaldaFen.Extensions;

public class WrittenNumberTests
{
    [Theory]
    [InlineData(0, "শূন্য টাকা মাত্র")]
    [InlineData(15, "পনেরো টাকা মাত্র")]
    [InlineData(105000, "এক লাখ পাঁচ হাজার টাকা মাত্র")]
    public void BengaliWordsCountInLakh(int amount, string words) => Assert.Equal(words, CustomFilters.spell_out_bengali((decimal?)amount, 2, true));

    [Fact]
    public void EnglishWordsOfTheWholePartAsTheViewsAskForThem() =>
        Assert.Equal("one thousand two hundred thirty-four", ((long)1234.56m).WrittenNumber(new Option { Language = "en", Currency = "USD" }));

    // A crore is 10^7 (not the short scale's 10^9); the paisa are the first two decimals, truncated.
    [Fact]
    public void CroreAndPaisa()
    {
        Assert.Equal("এক কোটি তেইশ লাখ পঁয়তাল্লিশ হাজার ছয় শত আটাত্তর টাকা এবং পঞ্চাশ পয়সা মাত্র", 12345678.509m.spell_out_bengali(2, true));
        Assert.Equal("One Crore Twenty Three Lakh Forty Five Thousand Six Hundred Seventy Eight", 12345678.50m.spell_out_rupees());
    }
}
