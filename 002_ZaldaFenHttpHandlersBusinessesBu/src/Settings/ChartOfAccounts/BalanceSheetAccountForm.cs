using System;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts;

using ProtoBuf;

/// <summary>The form of an account of the balance sheet: its name, code and group.</summary>
[ProtoContract]
sealed class BalanceSheetAccountForm : NakedVueForm<Model.BalanceSheetAccount>
{
    protected override (Guid, string)[] GetReferences(string field) => field == nameof(Model.BalanceSheetAccount.Group) ? ChartOfAccounts.GetBalanceSheetGroups(FileID) : base.GetReferences(field);
}
