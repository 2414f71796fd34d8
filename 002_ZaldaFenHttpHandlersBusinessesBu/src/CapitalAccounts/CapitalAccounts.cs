/*
 * Shows each capital account with a balance taken from the general ledger. Entries on the control
 * account for capital accounts are grouped by capital account, and their base-currency amounts are
 * summed with the sign flipped, so a credit balance reads as positive. Every balance is in the
 * base currency.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.CapitalAccounts;

/// <summary>The Capital accounts tab: each account's balance on the capital accounts account, a credit shown positive.</summary>
[ProtoContract]
[Guid("3ff9636d-75ce-4b51-8a13-4a93d4972e0c")]
sealed class CapitalAccounts : NakedObjectsWithAutomaticRows<CapitalAccount>
{
    GeneralLedgerTransaction[] Ledger() => new GeneralLedger(FileID).ToArray();

    [Default]
    [Guid("cc27bc76-22ce-43a4-8ae9-426729039554")]
    public string[] GetName(CapitalAccount[] rows) => rows.Select(x => x.GetCodeAndName()).ToArray();

    /// <summary>What the account holds.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("5bc2ea76-a4b6-438d-a79e-2ad4b5431325")]
    public Tuple<decimal, Currency>[] GetBalance(CapitalAccount[] rows)
    {
        // Example: base amounts of -1,000 and 250 on one account sum to -750 and show as 750.
        // Entries with no capital account are left out, since they have no key to group by.
        var balances = Ledger().Where(x => x.GeneralLedgerAccount.IsControlAccountForCapitalAccounts && x.CapitalAccount != null).GroupBy(x => x.CapitalAccount.Key).ToDictionary(x => x.Key, x => -x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        // An account with no ledger entries has no key in the dictionary, so GetValueOrDefault
        // gives it 0.
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }
}

/// <summary>The form of a capital account.</summary>
[ProtoContract]
sealed class CapitalAccountForm : NakedVueForm<CapitalAccount>
{
}
