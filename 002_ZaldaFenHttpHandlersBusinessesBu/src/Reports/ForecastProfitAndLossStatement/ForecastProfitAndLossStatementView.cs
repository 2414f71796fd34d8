/*
 * Builds the forecast profit and loss statement, with one currency column per report period and
 * rows laid out by the chart of accounts' profit and loss structure. All forecasts are expanded
 * once into transactions over the span of the periods, then summed per account for each period.
 * getRow turns accounts and groups into rows, and each account cell opens
 * ForecastProfitAndLossStatementTransactions for that account and period. The first period's
 * figures are also serialized into a new budget, which is attached to a button that opens the
 * actual-versus-budget form.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ForecastProfitAndLossStatement;

[ProtoContract]
sealed class ForecastProfitAndLossStatementView : Report2<TwoAccountsWebdotNet.Model.ForecastProfitAndLossStatement>
{
    public override string Name => Strings.ForecastProfitAndLossStatement;

    public override BusinessTemplate ParentHandler => new ForecastProfitAndLossStatementList { FileID = FileID };

    public override BusinessTemplate EditHandler => new ForecastProfitAndLossStatementForm { FileID = FileID, Key = Key };

    public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.ForecastProfitAndLossStatement report)
    {
        var viewModel = new ViewModel();

        if (!string.IsNullOrWhiteSpace(report.Title))
        {
            viewModel.Title = report.Title;
        }

        // Min and Max throw if Periods is empty, so the report needs at least one period;
        // Periods[0] is also read further down.
        var from = report.Periods.Min(p => p.FromDate);
        var to = report.Periods.Max(p => p.ToDate);
        viewModel.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, from.ToLocalShortDisplayString(), to.ToLocalShortDisplayString());

        var divisions = ApplicationData.Get(FileID).OfType<Division>().ToDictionary(x => x.Key, x => x.Name);

        for (var i = 0; i < report.Periods.Length; i++)
        {
            var heading = report.Periods[i].ToDate.ToLocalShortDisplayString();
            if (!string.IsNullOrWhiteSpace(report.Periods[i].ColumnName))
            {
                heading = report.Periods[i].ColumnName;
            }

            viewModel.Columns.Add(new Column
            {
                Name = heading,
                NumberStyle = NumberStyle.CurrencyParentheses,
                IsBold = i is 0,
            });
        }

        // Unlike from and to above, these skip DateTime.MinValue, so an unset date does not
        // stretch the range of generated forecast transactions. Min and Max throw if every
        // period's date is MinValue.
        var minDate = report.Periods.Select(x => x.FromDate).Where(x => x > DateTime.MinValue).Min();
        var maxDate = report.Periods.Select(x => x.ToDate).Where(x => x > DateTime.MinValue).Max();
        var chartOfAccountsModel = new TwoAccountsWebdotNet.Query.GeneralLedger.ChartOfAccountsModel(FileID);
        var baseCurrency = ApplicationData.Get(FileID).Single<BaseCurrency>();
        // Forecasts are expanded once for the whole span and filtered per period below, rather
        // than being expanded again for each period.
        var forecastTransactions = ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.Forecast>().SelectMany(x => x.GetForecastTransactions(baseCurrency, minDate, maxDate)).ToArray();

        var baseBalances = new Dictionary<Guid, decimal>[report.Periods.Length];

        for (var i = 0; i < report.Periods.Length; i++)
        {
            var period = report.Periods[i];

            // Both bounds are inclusive, so overlapping periods each count a transaction dated
            // inside both. Each dictionary maps an account key to the signed sum of its amounts;
            // for example, amounts -100 and -50 on one account give -150.
            baseBalances[i] = forecastTransactions
                .Where(x => x.Date >= period.FromDate && x.Date <= period.ToDate)
                .GroupBy(x => x.Account)
                .ToDictionary(x => x.Key, x => x.Sum(y => y.Amount));
        }

        foreach (var item in chartOfAccountsModel.ProfitAndLossStatement)
        {
            if (item.IsSubtotal)
            {
                viewModel.Rows.Add(new TotalRow { Name = item.Name });
            }
            else
            {
                var row = getRow(item, report.Periods, baseBalances, report.AccountCodes, report.ExcludeZeroBalances);
                viewModel.Rows.Add(row);
            }
        }

        // The statement ends in the net profit, the total of the rows above, when the chart of
        // accounts gives it no subtotal to end in.
        if (viewModel.Rows.LastOrDefault() is not TotalRow)
            viewModel.Rows.Add(new TotalRow { Name = Strings.Net_profit_loss });

        viewModel.Footer = report.Footer;

        var budgetForm = new ProfitAndLossStatementActualVsBudget.ProfitAndLossStatementActualVsBudgetForm { FileID = FileID };

        var newBudget = new TwoAccountsWebdotNet.Model.ProfitAndLossStatementActualVsBudget();
        newBudget.FromDate = report.Periods[0].FromDate;
        newBudget.ToDate = report.Periods[0].ToDate;
        newBudget.ExcludeZeroBalances = report.ExcludeZeroBalances;
        // Each simple row's first-period value becomes a budget line, with zero or missing values
        // skipped. The copied amounts are the sign-reversed figures shown in the first column, not
        // the raw balances.
        newBudget.Lines = viewModel.Rows.SelectMany(x => x.GetSimpleRows()).Where(x => x.Cells[0].Value.GetValueOrDefault() != 0).Select(x => new TwoAccountsWebdotNet.Model.ProfitAndLossStatementActualVsBudget.BudgetItem { Account = x.Key, Amount = x.Cells[0].Value.Value }).ToArray();

        using var memoryStream = new MemoryStream();
        // The budget travels as protobuf bytes in the button's Data for the budget form.
        Serializer.Serialize(memoryStream, newBudget);

        viewModel.CustomButton = new FormButton
        {
            Name = "Copy to budget",
            HttpHandler = budgetForm,
            Data = memoryStream.ToArray(),
        };

        return viewModel;
    }

    /// <summary>
    /// Recursively maps a chart item to a row. Accounts become SimpleRows with one cell per period,
    /// and groups become GroupRows that hold their items' rows in the same order.
    /// </summary>
    private BaseRow getRow(TwoAccountsWebdotNet.Query.GeneralLedger.ChartOfAccountsModel.Item item, TwoAccountsWebdotNet.Model.ForecastProfitAndLossStatement.Period[] periods, Dictionary<Guid, decimal>[] baseBalances, bool showAccountCodes, bool excludeZeroBalances)
    {
        if (item is TwoAccountsWebdotNet.Query.GeneralLedger.ChartOfAccountsModel.Account account)
        {
            // ExcludeIfZero is set for inactive accounts even when the report keeps zero balances.
            var simpleRow = new SimpleRow
            {
                Key = account.Key,
                Name = showAccountCodes ? account.NameWithCode : account.Name,
                ExcludeIfZero = account.Inactive || excludeZeroBalances,
            };

            for (var i = 0; i < periods.Length; i++)
            {
                // An account with no forecast transactions in the period gets 0, because
                // TryGetValue leaves value at its default when the key is missing.
                baseBalances[i].TryGetValue(account.Key, out var value);
                // Balances are negated for display, and the drill-down gets ReverseSign so its
                // total matches; for example, a balance of -1,200 shows as 1,200.
                simpleRow.Cells.Add(new Cell
                {
                    Value = value * -1,
                    HttpHandler = new ForecastProfitAndLossStatementTransactions
                    {
                        FileID = FileID,
                        Account = item.Key,
                        From = periods[i].FromDate,
                        To = periods[i].ToDate,
                        ReverseSign = true,
                    },
                });
            }

            return simpleRow;
        }
        else if (item is TwoAccountsWebdotNet.Query.GeneralLedger.ChartOfAccountsModel.Group group)
        {
            var groupRow = new GroupRow
            {
                Key = group.Key,
                Name = group.Name,
                IsLess = group.IsExpenseGroup,
            };

            foreach (var groupItem in group.Items)
            {
                groupRow.Rows.Add(getRow(groupItem, periods, baseBalances, showAccountCodes, excludeZeroBalances));
            }

            return groupRow;
        }
        else
        {
            throw new();
        }
    }
}
