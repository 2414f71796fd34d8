/*
 * Supplies the columns of the amortization entries list: each Get method takes the rows being
 * shown and returns an array with one value per row, in the same order. Reference, date and
 * description come straight from each entry. Division, intangible asset and amount are worked out
 * from the general ledger transactions each entry produces against the business's data, which is
 * fetched once per call by FileID.
 */
using System;
using System.Linq;
using ProtoBuf;
using ZaldaFen.Attributes;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Model;
using static TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.AmortizationEntries;

[ProtoContract]
[NamespaceEntry]
[TabScreenshot("fa-sort-amount-down", nameof(AmortizationEntries))]
[HeroButtonScreenshot(nameof(AmortizationEntries), nameof(NewAmortizationEntry))]
[Columns]
[SmallBottomButtonScreenshot(nameof(EditColumns))]
[Guid("bad68aa7-878b-4e64-9940-b9a660886ff1")]
[Title(nameof(AmortizationEntries))]
internal sealed class AmortizationEntries : NakedObjectsWithAutomaticRows<AmortizationEntry>
{
    [WarnIfNotUnique]
    [MinWidth]
    [NakedObjectsWithSorting.PaddedSorting]
    [Center]
    [Guid("2dc2637a-87e8-498e-ae6d-b9eb078b94ab")]
    public string[] GetReference(AmortizationEntry[] rows)
    {
        return rows.Select(x => x.Reference).ToArray();
    }

    [WarnIfFutureDate]
    [WhitespaceNoWrap]
    [MinWidth]
    [Default]
    [Center]
    [Guid("9d7f26b0-6902-4adf-a4c0-977f680f48d5")]
    public DateTime[] GetDate(AmortizationEntry[] rows)
    {
        return rows.Select(x => x.Date).ToArray();
    }

    [Default]
    [Guid("6bae9a5d-daa3-423f-93c9-bb6afec0be71")]
    public string[] GetDescription(AmortizationEntry[] rows)
    {
        return rows.Select(x => x.Description).ToArray();
    }

    [Guid("5d20f1dc-6d6a-4b0c-9407-e36b31644dc5")]
    public string[] GetDivision(AmortizationEntry[] rows)
    {
        var database = ApplicationData.Get(FileID);

        // Distinct runs on the division objects before names are taken. An entry with no division
        // lines gives an empty string, and two different divisions that share a name both show.
        return rows.Select(x =>
                string.Join(", ",
                    x.GetGeneralLedgerTransactions(database).Where(a => a.Division is not null).Select(b => b.Division)
                        .Distinct().Select(e => e.Name)))
            .ToArray();
    }

    [Guid("9a81889f-8c1f-401f-a8f7-87eff24e7bb9")]
    public string[] GetIntangibleAssets(AmortizationEntry[] rows)
    {
        var database = ApplicationData.Get(FileID);

        // Each asset is listed once by its name with code, comma separated, even when several
        // transactions of the entry hit it.
        return rows.Select(x =>
            string.Join(", ",
                x.GetGeneralLedgerTransactions(database).Where(a => a.IntangibleAsset is not null)
                    .Select(b => b.IntangibleAsset).Distinct().Select(e => e.NameWithCode))).ToArray();
    }

    [NakedObjectsWithColumnTotals.Sum]
    [Right]
    [Default]
    [Bold]
    [Guid("811797a8-a449-4caa-9d5c-5b1018fd05a4")]
    public Tuple<decimal, Currency>[] GetAmount(AmortizationEntry[] rows)
    {
        var database = ApplicationData.Get(FileID);
        var baseCurrency = database.Single<BaseCurrency>();

        // Only positive base amounts are summed, so an entry whose transactions are +500 and -500
        // shows 500 rather than 0, paired with the base currency.
        return rows
            .Select(x =>
                new Tuple<decimal, Currency>(x.GetGeneralLedgerTransactions(database).Where(a => a.BaseAmount > 0)
                    .Sum(b => b.BaseAmount), baseCurrency)).ToArray();
    }
}
