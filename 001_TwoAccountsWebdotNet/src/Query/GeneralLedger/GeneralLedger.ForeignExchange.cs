using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet.Query.GeneralLedger;

/// <summary>The ledger step of the accounts kept in a foreign currency.</summary>
public partial class GeneralLedger
{
    /// <summary>
    /// Brings the base-currency balances of the lines kept in a foreign currency (receivables,
    /// payables and bank accounts of a foreign customer, supplier or account) to the rate in force
    /// on the date, each customer, supplier or bank account apart. The difference is a line with no
    /// document on that account, against one on foreign exchange gains and losses. With a from date
    /// the balances are first revalued on the day before it, so the lines dated to hold only what
    /// the rates moved within the period and the balances before it are revalued too: 100 EUR
    /// received at 1.10 stand at 110; at 1.20 on the day before and 1.25 on to, the step adds 10
    /// then 5. toDate and revaluationDate are other names of to; none is the latest rate.
    /// </summary>
    public GeneralLedger RevaluateForeignExchangeAccounts(DateTime? from = null, DateTime? to = null, DateTime? toDate = null, DateTime? revaluationDate = null)
    {
        var end = to ?? toDate ?? revaluationDate ?? DateTime.MaxValue;
        var dates = from > DateTime.MinValue && from.Value.AddDays(-1) < end ? new[] { from.Value.AddDays(-1), end } : [end];
        var added = new List<GeneralLedgerTransaction>();
        foreach (var account in lines.Where(x => x.AccountCurrency is ForeignCurrency)
            .GroupBy(x => (x.GeneralLedgerAccount.Key, x.AccountCurrency.Key, SubAccount(x)?.Key, x.Division?.Key)))
        {
            var first = account.First();
            var currency = first.AccountCurrency;
            var revalued = 0m;
            foreach (var date in dates)
            {
                if (ExchangeRate.Get(database, currency.Key, date) is not { } rate)
                    break;
                var until = account.Where(x => x.Date <= date).ToArray();
                var balance = until.Sum(x => x.AccountAmount);
                var target = baseCurrency.Round(rate.ExchangeRateIsInverse ? balance / rate.ExchangeRateValue : balance * rate.ExchangeRateValue);
                var difference = target - until.Sum(x => x.BaseAmount) - revalued;
                if (difference == 0)
                    continue;
                revalued += difference;
                var line = Generated(first.GeneralLedgerAccount.Key, date, difference);
                var gainOrLoss = Generated(Model.Object.GetGuidByType(typeof(ProfitAndLossStatementForeignExchangeGainsLosses)), date, -difference);
                (line.AccountAmount, line.AccountCurrency, line.GeneralLedgerAccount, line.BalanceSheetAccount) = (0, currency, first.GeneralLedgerAccount, first.BalanceSheetAccount);
                (line.Customer, line.Supplier, line.BankAccount) = (SubAccount(first) as Customer, SubAccount(first) as Supplier, SubAccount(first) as BankOrCashAccount);
                (line.Contact, line.ContraTransactions) = ((line.Customer?.Name ?? line.Supplier?.Name), [gainOrLoss]);
                (gainOrLoss.Division, gainOrLoss.ContraTransactions, line.Division) = (first.Division, [line], first.Division);
                added.AddRange([line, gainOrLoss]);
            }
        }
        return new GeneralLedger([.. lines, .. added], baseCurrency) { database = database };
    }

    /// <summary>Whose balance a line is on: the customer of a receivable, the supplier of a payable, the bank or cash account of cash at bank.</summary>
    static Model.Object SubAccount(GeneralLedgerTransaction x) =>
        x.GeneralLedgerAccount.IsAccountsReceivable ? x.Customer : x.GeneralLedgerAccount.IsAccountsPayable ? x.Supplier : x.GeneralLedgerAccount.IsCashAtBank ? x.BankAccount : null;
}
