/*
 * Lists the business's forecasts as a settings table sorted by start date, with one button that
 * opens an empty ForecastForm; each row's Edit opens the same form on that forecast's Key, and the
 * form's Referrer returns to this page.
 */
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Forecasts;

/// <summary>The forecasts the forecast profit and loss statement sums, a settings item.</summary>
[ProtoBuf.ProtoContract]
[SettingsItemScreenshot("fa-chart-line", nameof(Forecasts))]
internal sealed class Forecasts : Table
{
    internal override string GetTitle() => Strings.GetPropertyValue(nameof(Forecasts));

    protected override Column[] GetColumns() =>
    [
        new("description") { Name = Strings.Description, Type = typeof(string) },
        new("account") { Name = Strings.Account },
        new("amount") { Name = Strings.Amount, Type = typeof(decimal) },
        new("startDate") { Name = Strings.GetPropertyValue("StartDate"), Type = typeof(DateTime) },
        new("endDate") { Name = Strings.GetPropertyValue("EndDate"), Type = typeof(DateTime) },
    ];

    /// <summary>
    /// Unlike each row's Edit form, this form carries no Key, matching the NewForecast button it
    /// sits under.
    /// </summary>
    protected override TitleButton[] GetPrimaryButtons() => [new TitleButton { Name = Strings.GetPropertyValue("NewForecast"), HttpHandler = new ForecastForm { FileID = FileID, Referrer = ToUrl() } }];

    protected override IEnumerable<Row> GetRows()
    {
        // Accounts are loaded once and searched per row; a forecast whose Account is not among
        // them gets a null account cell through FirstOrDefault.
        var accounts = GeneralLedgerAccounts.GetAccounts(FileID);
        // OrderBy is stable, so forecasts sharing a StartDate keep the database's order.
        return ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.Forecast>().OrderBy(x => x.StartDate).Select(x => new Row
        {
            Edit = new ForecastForm { FileID = FileID, Key = x.Key, Referrer = ToUrl() },
            Cells = [new() { Value = x.Description }, new() { Value = accounts.FirstOrDefault(y => y.Key == x.Account)?.GetCodeAndName() }, new() { Value = x.Amount }, new() { Value = x.StartDate }, new() { Value = x.EndDate }],
        }).ToArray();
    }
}
