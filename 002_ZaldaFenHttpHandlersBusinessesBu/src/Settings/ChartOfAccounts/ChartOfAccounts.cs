using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query.GeneralLedger;
// The builder Form() of HttpHandler hides the Form page class in expressions.
using FormPage = ZaldaFen.HttpHandlers.Businesses.Business.Form;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts;

/// <summary>
/// The settings page of the chart of accounts: the groups and accounts of the balance sheet and of the profit and loss statement,
/// each the business made with its edit form, under the buttons that make a new one.
/// </summary>
[ProtoBuf.ProtoContract]
[Attributes.SettingsItemScreenshot("fa-list-tree", "ChartOfAccounts")]
internal sealed class ChartOfAccounts : Table
{
    internal override string GetTitle() => Strings.ChartOfAccounts;

    protected override Column[] GetColumns() => [new("name") { Name = Strings.Name }, new("group") { Name = Strings.Group }];

    protected override TitleButton[] GetPrimaryButtons() =>
        new FormPage[] { new BalanceSheetAccountForm(), new ProfitAndLossStatementAccountForm(), new BalanceSheetGroupForm(), new ProfitAndLossStatementGroupForm() }
            .Select(x => { x.FileID = FileID; x.Referrer = ToUrl(); return new TitleButton { Name = Strings.GetPropertyValue("New" + x.GetType().Name[..^4]), HttpHandler = x }; }).ToArray();

    protected override IEnumerable<Row> GetRows()
    {
        var chart = new ChartOfAccountsModel(FileID);
        var database = ApplicationData.Get(FileID);
        FormPage Edit(Guid key) => FormPage.GetEdit(database.SingleOrDefault(key), FileID, ToUrl());
        IEnumerable<Row> Rows(IEnumerable<ChartOfAccountsModel.Item> items, string group) => items.SelectMany(x => x is ChartOfAccountsModel.Group g
            ? Rows(g.Items, g.Name).Prepend(new Row { Edit = Edit(g.Key), Cells = [new() { Value = g.Name }, new() { Value = group }] })
            : [new Row { Edit = Edit(x.Key), Inactive = ((ChartOfAccountsModel.Account)x).Inactive, Cells = [new() { Value = ((ChartOfAccountsModel.Account)x).NameWithCode }, new() { Value = group }] }]);
        return Rows(chart.BalanceSheet, null).Concat(Rows(chart.ProfitAndLossStatement, Strings.ProfitAndLossStatement));
    }

    static IEnumerable<ChartOfAccountsModel.Group> Groups(IEnumerable<ChartOfAccountsModel.Item> items) => items.OfType<ChartOfAccountsModel.Group>().SelectMany(x => Groups(x.Items).Prepend(x));

    /// <summary>The groups a balance sheet account or group may sit in: the three top ones and those the business made.</summary>
    internal static (Guid, string)[] GetBalanceSheetGroups(string fileId) => Groups(new ChartOfAccountsModel(fileId).BalanceSheet).Select(x => (x.Key, x.Name)).ToArray();

    internal static (Guid, string)[] GetProfitAndLossStatementGroups(string fileId) => Groups(new ChartOfAccountsModel(fileId).ProfitAndLossStatement).Select(x => (x.Key, x.Name)).ToArray();
}
