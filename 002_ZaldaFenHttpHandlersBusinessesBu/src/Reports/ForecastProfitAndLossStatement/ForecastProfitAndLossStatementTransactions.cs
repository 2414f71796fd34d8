/*
 * Drills down from one cell of the forecast profit and loss statement to the forecast transactions
 * behind it. Every forecast in the file is expanded into transactions between From and To, those
 * for Account are kept, and they are listed by date with a summed, bold amount column. Each row's
 * Edit handler opens the forecast form for that transaction's key.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ForecastProfitAndLossStatement;

[ProtoContract]
sealed class ForecastProfitAndLossStatementTransactions : Table
{
    [ProtoMember(1)]
    public DateTime From;

    [ProtoMember(2)]
    public DateTime To;

    [ProtoMember(3)]
    public Guid Account;

    /// <summary>
    /// When true each amount is negated, as the statement view does for its cells, so the list
    /// total matches the figure that was clicked; for example, an amount of -250 shows as 250.
    /// </summary>
    [ProtoMember(4)]
    public bool ReverseSign;

    internal override string GetTitle()
    {
        // The title is the account's name, or null when Account matches no named object in the
        // file.
        return ApplicationData.Get(FileID).SingleOrDefault<NamedObject>(Account)?.GetName();
    }

    protected override Column[] GetColumns()
    {
        return new Column[]
        {
            new("date")
            {
                Name = Strings.Date,
                Type = typeof(DateTime),
            },
            new("description")
            {
                Name = Strings.Description,
                Type = typeof(string),
            },
            new("amount")
            {
                Name = Strings.Amount,
                Type = typeof(decimal),
                IsBold = true,
                Sum = true,
            },
        };
    }

    protected override IEnumerable<Row> GetRows()
    {
        var baseCurrency = ApplicationData.Get(FileID).Single<BaseCurrency>();

        return ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.Forecast>().SelectMany(x => x.GetForecastTransactions(baseCurrency, From, To)).Where(x => x.Account == Account).OrderBy(x => x.Date).Select(x => new Row
        {
            Edit = new Business.Settings.Forecasts.ForecastForm
            {
                FileID = FileID,
                Key = x.Key,
            },
            Cells = new Cell[]
            {
                new()
                {
                    Value = x.Date,
                },
                new()
                {
                    Value = x.Description,
                },
                new()
                {
                    Value = new CurrencyAmount(ReverseSign ? x.Amount * -1 : x.Amount, baseCurrency),
                },
            },
        }).ToArray();
    }
}
