using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.HttpHandlers.Businesses.Business;
using Transaction = TwoAccountsWebdotNet.Model.Transaction;

namespace ZaldaFen.HttpHandlers
{
    /// <summary>
    /// The ledger lines a page picks (a drill-down), newest first, each with its document's edit
    /// and view links, its amount in the account's currency and the balance up to it.
    /// </summary>
    internal abstract class TransactionViewer : Table
    {
        /// <summary>Buttons a page adds while it picks its lines, shown above them.</summary>
        protected List<TitleButton> Buttons = new();

        /// <summary>The lines; null lists none.</summary>
        protected abstract IEnumerable<GeneralLedgerTransaction> GetTransactions();

        /// <summary>Whether the amounts are shown with their sign reversed (multiplied by minus one), so that credits read positive.</summary>
        protected virtual bool MultipleByOne() => false;

        /// <summary>Whether the amounts in the base currency are shown beside them, the balance then being in the base currency.</summary>
        protected virtual bool ShowBaseAmount() => false;

        protected override TitleButton[] GetPrimaryButtons() => Buttons.ToArray();

        protected override Column[] GetColumns()
        {
            var columns = new List<Column>
            {
                new("date") { Name = Strings.Date, Type = typeof(System.DateTime) },
                new("transaction") { Name = Strings.Transaction },
                new("reference") { Name = Strings.Reference },
                new("description") { Name = Strings.Description },
                new("account") { Name = Strings.Account },
                new("amount") { Name = Strings.Amount, Type = typeof(decimal), Sum = !ShowBaseAmount() },
            };
            if (ShowBaseAmount())
                columns.Add(new("baseAmount") { Name = Strings.BaseCurrency, Type = typeof(decimal), Sum = true });
            columns.Add(new("balance") { Name = Strings.Balance, Type = typeof(decimal), IsBold = true, Balance = true });
            return columns.ToArray();
        }

        protected override IEnumerable<Row> GetRows()
        {
            var sign = MultipleByOne() ? -1 : 1;
            var referrer = ToUrl();
            // The sort is stable: lines of one date keep the order the page gave them.
            foreach (var x in (GetTransactions() ?? []).OrderByDescending(x => x.Date).ToArray())
            {
                var cells = new List<Cell>
                {
                    new() { Value = x.Date },
                    new() { Value = x.Transaction?.GetTransactionName() },
                    new() { Value = x.Transaction?.GetReference() },
                    new() { Value = x.TransactionLine?.GetLineDescription(x.Transaction) ?? x.Transaction?.GetDescriptionOrNull() },
                    new() { Value = x.Account },
                    new() { Value = sign * x.AccountAmount },
                };
                if (ShowBaseAmount())
                    cells.Add(new() { Value = sign * x.BaseAmount });
                cells.Add(new() { Value = sign * (ShowBaseAmount() ? x.BaseAmount : x.AccountAmount) });
                yield return new Row { Edit = GetEditHandler(FileID, x.Transaction, referrer), View = GetViewHandler(FileID, x.Transaction, referrer), Cells = cells.ToArray() };
            }
        }

        /// <summary>The form of the document, or null when it has none (or there is no document).</summary>
        public static BusinessTemplate GetEditHandler(string fileId, Transaction transaction, string referrer = null) =>
            Businesses.Business.Form.GetEdit(transaction, fileId, referrer);

        /// <summary>The view of the document, or null when it has none (or there is no document).</summary>
        public static BusinessTemplate GetViewHandler(string fileId, Transaction transaction, string referrer = null) =>
            BaseView.GetView(transaction, fileId, referrer);
    }
}
