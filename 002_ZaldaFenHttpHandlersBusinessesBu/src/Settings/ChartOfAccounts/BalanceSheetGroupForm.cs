using System;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts;

using ProtoBuf;

/// <summary>The form of a group of the balance sheet: its name and the group it sits in.</summary>
[ProtoContract]
sealed class BalanceSheetGroupForm : NakedVueForm<Model.BalanceSheetGroup>
{
    protected override (Guid, string)[] GetReferences(string field) => field == nameof(Model.BalanceSheetGroup.Group) ? ChartOfAccounts.GetBalanceSheetGroups(FileID) : base.GetReferences(field);
}
