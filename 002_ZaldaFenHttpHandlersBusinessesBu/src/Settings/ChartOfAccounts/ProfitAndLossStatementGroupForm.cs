using System;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts;

using ProtoBuf;

/// <summary>The form of a group of the profit and loss statement: its name and the group it sits in.</summary>
[ProtoContract]
sealed class ProfitAndLossStatementGroupForm : NakedVueForm<Model.ProfitAndLossStatementGroup>
{
    protected override (Guid, string)[] GetReferences(string field) => field == nameof(Model.ProfitAndLossStatementGroup.Group) ? ChartOfAccounts.GetProfitAndLossStatementGroups(FileID) : base.GetReferences(field);
}
