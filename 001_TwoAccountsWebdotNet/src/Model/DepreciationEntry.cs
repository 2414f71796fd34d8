/*
 * A depreciation entry, stored with protobuf-net, whose posting turns each line into two entries
 * of equal and opposite amount, so each line balances on its own. Both entries carry the line's
 * fixed asset, and the entry names no contact.
 */
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

/// <summary>Depreciation of fixed assets: each line debits depreciation and credits the asset's accumulated depreciation.</summary>
[ProtoContract, Guid("e6c1f3a8-2b4d-4f7e-9a05-8d3c2b1e4f96")]
public class DepreciationEntry : Transaction
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public Line[] Lines;

    [ProtoContract]
    public class Line
    {
        [ProtoMember(1)] public Guid? FixedAsset;
        [ProtoMember(2)] public decimal Amount;
    }

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        // No currency is passed here, where the notes pass their contact's currency.
        var posting = new Posting(database, this, Date, null);
        // A null Lines array or a null line posts nothing.
        foreach (var line in (Lines ?? []).Where(x => x != null))
        {
            var asset = database.SingleOrDefault<FixedAsset>(line.FixedAsset);
            // An Amount of 200 adds 200 here and -200 on the next line, both tagged with the same
            // asset.
            posting.Add(AccountKeys.Depreciation, line.Amount).FixedAsset = asset;
            posting.Add(AccountKeys.FixedAssetsAccumulatedDepreciation, -line.Amount).FixedAsset = asset;
        }
        // The callback is empty because there is no contact to set.
        return posting.Finish(_ => { });
    }
}
