/*
 * Lists the special accounts as automatic rows, adding a currency column that turns each account's
 * currency key into its code. SpecialAccountForm edits one account.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SpecialAccounts;

/// <summary>The Special accounts tab: each special account with its currency.</summary>
[ProtoContract]
[Guid("cb611486-cc65-4a51-8259-72407f948e91")]
sealed class SpecialAccounts : NakedObjectsWithAutomaticRows<SpecialAccount>
{
    [Default]
    [Guid("4f63d501-4ed8-4d05-b779-fbf40dae8eec")]
    public string[] GetCurrency(SpecialAccount[] rows)
    {
        // The provider is built once for the whole column, and each row is then looked up in it,
        // keeping the output aligned with rows by index.
        var currencies = Currencies.GetCurrencyProvider(FileID);
        return rows.Select(x => currencies.Get(x.Currency).GetCode()).ToArray();
    }
}

/// <summary>The form of a special account.</summary>
[ProtoContract]
sealed class SpecialAccountForm : NakedVueForm<SpecialAccount>
{
}
