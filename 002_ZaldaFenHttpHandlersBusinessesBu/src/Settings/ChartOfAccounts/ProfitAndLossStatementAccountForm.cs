using System;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts;

using ProtoBuf;

/// <summary>The form of an account of the profit and loss statement: its name, code and group.</summary>
[ProtoContract]
sealed class ProfitAndLossStatementAccountForm : NakedVueForm<Model.ProfitAndLossStatementAccount>
{
    protected override (Guid, string)[] GetReferences(string field) => field == nameof(Model.ProfitAndLossStatementAccount.Group) ? ChartOfAccounts.GetProfitAndLossStatementGroups(FileID) : base.GetReferences(field);
}
