using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts;

/// <summary>The settings page of the chart of accounts: the groups and accounts of the balance sheet and of the profit and loss statement.</summary>
[ProtoBuf.ProtoContract]
internal sealed class ChartOfAccounts : Table
{
    internal override string GetTitle() => Strings.ChartOfAccounts;

    protected override Column[] GetColumns() => [new("name") { Name = Strings.Name }, new("group") { Name = Strings.Group }];

    protected override IEnumerable<Row> GetRows()
    {
        var chart = new ChartOfAccountsModel(FileID);
        IEnumerable<Row> Rows(IEnumerable<ChartOfAccountsModel.Item> items, string group) => items.SelectMany(x => x is ChartOfAccountsModel.Group g
            ? Rows(g.Items, g.Name).Prepend(new Row { Cells = [new() { Value = g.Name }, new() { Value = group }] })
            : [new Row { Inactive = ((ChartOfAccountsModel.Account)x).Inactive, Cells = [new() { Value = ((ChartOfAccountsModel.Account)x).NameWithCode }, new() { Value = group }] }]);
        return Rows(chart.BalanceSheet, null).Concat(Rows(chart.ProfitAndLossStatement, Strings.ProfitAndLossStatement));
    }
}
