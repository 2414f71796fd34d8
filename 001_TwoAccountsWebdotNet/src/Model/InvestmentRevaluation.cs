/*
 * Posts an investment revaluation. Each non-null line gives two entries of equal and opposite
 * amount, both naming the line's investment, so every line balances on its own. For example,
 * UnrealizedGains 300 puts +300 on the market value increment and -300 on the unrealized gains and
 * losses account; -200 reverses both signs.
 */
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

/// <summary>Investments brought to market value: each line debits the market value increment with the unrealized gain (a loss credits it) and credits the unrealized gains account.</summary>
[ProtoContract, Guid("9b2e4d6f-1c3a-4e5b-8f7d-0a2c4e6b8d15")]
public class InvestmentRevaluation : Transaction
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public Line[] Lines;

    [ProtoContract]
    public class Line
    {
        [ProtoMember(1)] public Guid? Investment;
        [ProtoMember(2)] public decimal UnrealizedGains;
    }

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        // No currency is given, so the amounts are taken as they stand.
        var posting = new Posting(database, this, Date, null);
        // A null Lines counts as empty, and null lines are skipped before they are read.
        foreach (var line in (Lines ?? []).Where(x => x != null))
        {
            var investment = database.SingleOrDefault<Investment>(line.Investment);
            // Both accounts are found by the keys of their statement-line types, through
            // GetGuidByType, not through AccountKeys.
            posting.Add(Object.GetGuidByType(typeof(BalanceSheetInvestmentsMarketValueIncrement)), line.UnrealizedGains).Investment = investment;
            posting.Add(Object.GetGuidByType(typeof(ProfitAndLossStatementUnrealizedInvestmentGainsLosses)), -line.UnrealizedGains).Investment = investment;
        }
        return posting.Finish(_ => { });
    }
}
