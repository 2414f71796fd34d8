using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SalesInvoiceTotalsByCustomField;

/// <summary>
/// The sales invoices (less credit notes) of each period by the value their custom field holds, a
/// row a value and a column a period, in the base currency. The field is read where the drill-down
/// (SalesInvoiceTotalsByCustomFieldTransactions) reads it: on the invoice or its customer (the
/// invoice's total, tax included), else on the line or its item (the line's amount and its tax).
/// </summary>
[ProtoContract]
sealed class SalesInvoiceTotalsByCustomFieldView : Report2<Model.SalesInvoiceTotalsByCustomField>
{
    public override string Name => Strings.SalesInvoiceTotalsByCustomField;
    public override BusinessTemplate ParentHandler => new SalesInvoiceTotalsByCustomFieldList { FileID = FileID };
    public override BusinessTemplate EditHandler => new SalesInvoiceTotalsByCustomFieldForm { FileID = FileID, Key = Key };

    public override ViewModel GetViewModel(Model.SalesInvoiceTotalsByCustomField report)
    {
        var result = new ViewModel
        {
            Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.Periods.Min(p => p.FromDate).ToLocalShortDisplayString(), report.Periods.Max(p => p.ToDate).ToLocalShortDisplayString())
        };
        foreach (var (period, i) in report.Periods.Select((x, i) => (x, i)))
            result.Columns.Add(new Column { Name = string.IsNullOrWhiteSpace(period.ColumnName) ? period.ToDate.ToLocalShortDisplayString() : period.ColumnName, NumberStyle = NumberStyle.CurrencyParentheses, IsBold = i == 0 });
        if (ApplicationData.Get(FileID).SingleOrDefault<CustomField>(report.CustomField) is not { } field)
            return result;
        var key = field.Key;
        // The value a line counts under, and the sign that makes a sale positive (the receivable is
        // a debit, the income and tax lines credits).
        (Func<GeneralLedgerTransaction, string> Value, int Sign) by =
            field.Contains(typeof(SalesInvoice)) ? (x => x.IsBalancing ? x.SalesInvoice?.CustomFields?.Strings?.GetValueOrDefault(key) : null, 1)
            : field.Contains(typeof(SalesInvoice.Line)) ? (x => x.TransactionLine?.GetCustomFields()?.GetValueOrDefault(key), -1)
            : field.Contains(typeof(Customer)) ? (x => x.IsBalancing ? x.Customer?.CustomFields?.GetValueOrDefault(key) : null, 1)
            : field.Contains(typeof(InventoryItem)) ? (x => x.InventoryItem?.CustomFields?.GetValueOrDefault(key), -1)
            : field.Contains(typeof(NonInventoryItem)) ? (x => x.NonInventoryItem?.CustomFields?.GetValueOrDefault(key), -1)
            : (x => null, 1);
        // A box left empty on the form holds no value.
        var lines = new GeneralLedger(FileID).Where(x => x.Transaction is SalesInvoice || x.Transaction is CreditNote).Select(x => (Line: x, Value: by.Value(x))).Where(x => !string.IsNullOrEmpty(x.Value));
        foreach (var value in lines.GroupBy(x => x.Value).OrderBy(x => x.Key))
        {
            var row = new SimpleRow { Name = value.Key, ExcludeIfZero = true };
            foreach (var period in report.Periods)
                row.Cells.Add(new Cell
                {
                    Value = by.Sign * value.Where(x => x.Line.Date >= period.FromDate && x.Line.Date <= period.ToDate).Sum(x => x.Line.BaseAmount),
                    HttpHandler = new SalesInvoiceTotalsByCustomFieldTransactions { FileID = FileID, From = period.FromDate, To = period.ToDate, CustomField = key, Value = value.Key }
                });
            result.Rows.Add(row);
        }
        result.Rows.Add(new TotalRow());
        return result;
    }
}
