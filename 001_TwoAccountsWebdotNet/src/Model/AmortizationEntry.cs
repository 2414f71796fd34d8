/*
 * Turns an amortization entry into ledger postings. Each line posts its amount to the amortization
 * account and the negated amount to accumulated amortization, both tagged with the line's
 * intangible asset, so each line nets to zero.
 */
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

/// <summary>Amortization of intangible assets: each line debits amortization and credits the asset's accumulated amortization.</summary>
[ProtoContract, Guid("1f9a7c3e-6d2b-4e8f-a4c1-7b5e0d9f2a63")]
public class AmortizationEntry : Transaction
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public Line[] Lines;

    [ProtoContract]
    public class Line
    {
        [ProtoMember(1)] public Guid? IntangibleAsset;
        [ProtoMember(2)] public decimal Amount;
    }

    public override string GetReference() => Reference;

    /// <summary>
    /// A blank or whitespace-only description counts as none.
    /// </summary>
    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var posting = new Posting(database, this, Date, null);
        // Null Lines is treated as empty, and null lines are skipped.
        foreach (var line in (Lines ?? []).Where(x => x != null))
        {
            // Null when the line has no asset or its key is not an intangible asset; the line
            // still posts, untagged.
            var asset = database.SingleOrDefault<IntangibleAsset>(line.IntangibleAsset);
            posting.Add(AccountKeys.Amortization, line.Amount).IntangibleAsset = asset;
            // Example: Amount 100 posts 100 and -100, keeping the entry balanced.
            posting.Add(AccountKeys.IntangibleAssetsAccumulatedAmortization, -line.Amount).IntangibleAsset = asset;
        }
        return posting.Finish(_ => { });
    }
}
