/*
 * Builds the inventory profit margin report: a list of saved report periods, the edit form, the
 * summary view, and drill-down tables. The summary view takes cost-of-goods-sold ledger lines tied
 * to an item or kit and keeps those dated within the period by sales invoice, credit note or
 * receipt. It groups them by item to compute sales, cost of sales, profit and margin. Each profit
 * cell opens InventoryProfitMarginTransactions, which repeats the same filter for one item and
 * groups its lines by transaction. Two TransactionViewer subclasses list one inventory item's sale
 * or non-sale ledger lines, filtered by plain ledger date instead.
 */
using System;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Extensions;
using System.Linq;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using System.Collections.Generic;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryProfitMargin
{
    #region Report

    [ProtoContract]
    sealed class InventoryProfitMarginList : Table
    {
        internal override string GetTitle()
        {
            return Strings.InventoryProfitMargin;
        }
        protected override Column[] GetColumns()
        {
            return
            [
                new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
                new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
                new Column("description") { Name = Strings.Description, Type = typeof(string) }
            ];
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return
            [
                new TitleButton() { Name = Strings.NewReport, HttpHandler = new InventoryProfitMarginForm() { FileID = this.FileID } }
            ];
        }

        protected override IEnumerable<Table.Row> GetRows()
        {
            // OrderBy is stable, so reports that share a FromDate keep their order in the file's
            // data.
            return ApplicationData.Get(this.FileID).OfType<TwoAccountsWebdotNet.Model.InventoryProfitMargin>().OrderBy(x => x.FromDate).Select(x => new Table.Row()
            {
                Edit = new InventoryProfitMarginForm() { FileID = this.FileID, Key = x.Key },
                View = new InventoryProfitMarginView() { FileID = this.FileID, Key = x.Key },
                Cells =
                [
                    new() { Value = x.FromDate },
                    new() { Value = x.ToDate },
                    new() { Value = x.Description },
                ]
            }).ToArray();
        }
    }
    #endregion

    #region Form

    [ProtoContract]
    sealed class InventoryProfitMarginForm : NakedVueForm<TwoAccountsWebdotNet.Model.InventoryProfitMargin>
    {
    }
    #endregion

    #region View

    [ProtoContract]
    sealed class InventoryProfitMarginView : Report2<TwoAccountsWebdotNet.Model.InventoryProfitMargin>
    {

        public override string Name
        {
            get
            {
                return Strings.InventoryProfitMargin;
            }
        }

        public override BusinessTemplate ParentHandler
        {
            get
            {
                return new InventoryProfitMarginList() { FileID = this.FileID };
            }
        }
        public override BusinessTemplate EditHandler
        {
            get
            {
                return new InventoryProfitMarginForm() { FileID = this.FileID, Key = this.Key };
            }
        }
        public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.InventoryProfitMargin report)
        {
            var result = new ViewModel
            {
                Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX,
                                            report.FromDate.ToLocalShortDisplayString(),
                                            report.ToDate.ToLocalShortDisplayString())
            };

            result.Columns.Add(new Column
            {
                Key = "sales",
                Name = Strings.Sales,
            });
            result.Columns.Add(new Column
            {
                Key = "costOfSales",
                Name = Strings.CostOfSales,
            });
            result.Columns.Add(new Column
            {
                Key = "profit",
                Name = Strings.Profit,
            });
            // This column has no Key and hides totals, because adding up percentages across items
            // gives no meaningful figure. Each row's value is computed below.
            result.Columns.Add(new Column
            {
                Name = Strings.Margin,
                NumberStyle = NumberStyle.Percentage,
                HideTotals = true
            });

            // The first filter keeps lines linked to an inventory item or kit. The second drops
            // lines posted to inventory-on-hand accounts, tax lines and zero amounts.
            foreach (var transactions in new GeneralLedger(this.FileID).CalculateInventoryCostOfGoodsSold()
                .Where(x => x.InventoryItem is not null || x.InventoryKit is not null)
                .Where(x => !x.GeneralLedgerAccount.IsInventoryOnHand && !x.IsTaxTransaction && x.AccountAmount != 0)

                .Where(x =>
                       x.SalesInvoiceAsTransaction?.IssueDate >= report.FromDate &&
                       x.SalesInvoiceAsTransaction?.IssueDate <= report.ToDate ||
                       x.CreditNote?.IssueDate >= report.FromDate &&
                       x.CreditNote?.IssueDate <= report.ToDate ||
                       x.Receipt?.Date >= report.FromDate &&
                       x.Receipt?.Date <= report.ToDate)

               .GroupBy(x => x.Item).OrderBy(x => x.Key.GetNameWithCode()))
            {
                var row = new Report2.SimpleRow { Name = transactions.Key.GetNameWithCode() };

                // Lines without CostOfGoodsSoldQty count as sales and lines with it as cost of
                // sales. Both sums are negated: an AccountAmount of −100 becomes sales of 100, and
                // 60 becomes costOfSales of −60.
                var sales = transactions.Where(x => x.CostOfGoodsSoldQty is null).Sum(x => x.AccountAmount) * -1;
                var costOfSales = transactions.Where(x => x.CostOfGoodsSoldQty is not null).Sum(x => x.AccountAmount) * -1;
                // Profit is a sum because costOfSales already carries a negative sign: 100 + (−60)
                // = 40.
                var profit = sales + costOfSales;

                decimal margin = 0;
                // Margin is profit as a percentage of sales, rounded to two places away from zero:
                // 40 / (100 / 100) = 40.00. The sales check prevents division by zero. When profit
                // is zero the margin is 0 anyway.
                if (profit != 0 && sales != 0) margin = Math.Round(profit / (sales / 100), 2, MidpointRounding.AwayFromZero);

                row.Cells.Add(new() { Value = sales });
                row.Cells.Add(new() { Value = costOfSales });
                // The profit cell drills down to this item's transactions for the same period,
                // passing the item key and both dates.
                row.Cells.Add(new() { Value = profit, HttpHandler = new InventoryProfitMarginTransactions() { FileID = this.FileID, Item = transactions.Key.Key, From = report.FromDate, To = report.ToDate } });
                row.Cells.Add(new() { Value = margin });

                result.Rows.Add(row);
            }

            // The total row follows every item row. The margin column is left out of it through
            // HideTotals.
            result.Rows.Add(new Report2.TotalRow());
            return result;
        }
    }
    #endregion

    #region Transactions

    [ProtoContract]
    sealed class InventoryProfitMarginTransactions : Table
    {
        /// <summary>
        /// The ProtoMember numbers identify the fields in serialized handlers. Renumbering them
        /// would stop earlier serialized values from mapping back to the same fields.
        /// </summary>
        [ProtoMember(1)] public DateTime From;
        [ProtoMember(2)] public DateTime To;
        [ProtoMember(3)] public Guid Item;

        internal override string GetTitle()
        {
            // If the file or the object can't be found, the null-conditionals yield null and
            // string concatenation treats it as empty, so the title becomes just " — " followed by
            // the profit label.
            return ApplicationData.Get(FileID)?.SingleOrDefault<NamedObject>(Item)?.GetName() + " — " + Strings.Profit;
        }
        protected override Column[] GetColumns()
        {
            var result = new List<Column>();

            result.Add(new Column("date") { Name = Strings.Date, Type = typeof(DateTime) });
            result.Add(new Column("transaction") { Name = Strings.Transaction });
            result.Add(new Column("description") { Name = Strings.Description });

            result.Add(new Column("sales") { Name = Strings.Sales, Type = typeof(decimal), Sum = true });
            result.Add(new Column("costOfSales") { Name = Strings.CostOfSales, Type = typeof(decimal), Sum = true });
            result.Add(new Column("profit") { Name = Strings.Profit, Type = typeof(decimal), Sum = true, IsBold = true });
            // Margin here is an int whole percentage, while the summary view shows two decimal
            // places.
            result.Add(new Column("profitMargin") { Name = Strings.Margin, Type = typeof(int) });

            return result.ToArray();
        }

        protected override IEnumerable<Table.Row> GetRows()
        {
            var currency = ApplicationData.Get(FileID).Single<BaseCurrency>();

            // The filters match the summary view, except that lines are matched on Item's key
            // directly. A line with no Item gives null, which never equals the Guid. Lines are
            // ordered by date before being grouped per transaction.
            var list = new GeneralLedger(FileID)
                  .CalculateInventoryCostOfGoodsSold()
                  .Where(x => x.Item?.Key == Item && !x.IsTaxTransaction && !x.GeneralLedgerAccount.IsInventoryOnHand && x.AccountAmount != 0)
                  .Where(x =>
                       x.SalesInvoiceAsTransaction?.IssueDate >= From &&
                       x.SalesInvoiceAsTransaction?.IssueDate <= To ||
                       x.CreditNote?.IssueDate >= From &&
                       x.CreditNote?.IssueDate <= To ||
                       x.Receipt?.Date >= From &&
                       x.Receipt?.Date <= To)
                  .OrderBy(x => x.Date)
                  .GroupBy(x => x.Transaction);

            List<Table.Row> result = new();

            foreach (var transactions in list)
            {
                // Same sign convention as the summary view, but summed from BaseAmount instead of
                // AccountAmount.
                var sales = transactions.Where(x => x.CostOfGoodsSoldQty is null).Sum(x => x.BaseAmount) * -1;
                var costOfSales = transactions.Where(x => x.CostOfGoodsSoldQty is not null).Sum(x => x.BaseAmount) * -1;
                var profit = sales + costOfSales;

                int margin = 0;
                // The int cast truncates toward zero. Profit 33 on sales 90 gives 33 / 0.9 = 36.67
                // and becomes 36, while −36.67 becomes −36.
                if (profit != 0 && sales != 0) margin = (int)(profit / (sales / 100));

                result.Add(new Table.Row
                {
                    Edit = TransactionViewer.GetEditHandler(this.FileID, transactions.Key),
                    View = TransactionViewer.GetViewHandler(this.FileID, transactions.Key),
                    Cells =
                    [
                        new Cell { Value = transactions.Min(x => x.Date) },
                        new Cell { Value = transactions.Key.GetTransactionName() },
                        new Cell { Value = transactions.Key.GetDescriptionOrNull() },

                        new Cell { Value = sales, IsFlagged = sales < 0},
                        new Cell { Value = costOfSales, IsFlagged = costOfSales < 0},
                        new Cell { Value = profit, IsFlagged = profit < 0},
                        new Cell { Value = margin, IsFlagged = margin < 0},
                    ]
                });
            }

            return result;
        }
    }
    #endregion

    #region Sales Transactions

    [ProtoContract]
    sealed class InventoryProfitMarginSalesTransactions : TransactionViewer
    {
        [ProtoMember(1)] public DateTime From;
        [ProtoMember(2)] public DateTime To;
        [ProtoMember(3)] public Guid InventoryItem;

        protected override bool MultipleByOne() => true;

        protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
        {
            // Keeps ledger lines for one inventory item whose Date lies within From..To inclusive.
            // It drops inventory-on-hand, tax and zero lines and keeps only lines where IsSale is
            // true. Unlike the report, it matches InventoryItem rather than Item and uses the
            // ledger date rather than document dates.
            return new GeneralLedger(this.FileID)
                      .Where(x => x.Date >= this.From && x.Date <= this.To)
                      .Where(x => x.InventoryItem?.Key == InventoryItem)
                      .Where(x => !x.GeneralLedgerAccount.IsInventoryOnHand && !x.IsTaxTransaction && x.AccountAmount != 0)
                      .Where(x => x.IsSale);
        }
    }
    #endregion

    #region COGS Transactions

    [ProtoContract]
    sealed class InventoryProfitMarginCostOfGoodsSoldTransactions : TransactionViewer
    {
        [ProtoMember(1)] public DateTime From;
        [ProtoMember(2)] public DateTime To;
        [ProtoMember(3)] public Guid InventoryItem;

        protected override bool MultipleByOne() => true;

        protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
        {
            // The same query as the sales viewer with IsSale negated, so between them the two
            // viewers split an item's remaining lines into sale and non-sale.
            return new GeneralLedger(this.FileID)
                      .Where(x => x.Date >= this.From && x.Date <= this.To)
                      .Where(x => x.InventoryItem?.Key == InventoryItem)
                      .Where(x => !x.GeneralLedgerAccount.IsInventoryOnHand && !x.IsTaxTransaction && x.AccountAmount != 0)
                      .Where(x => !x.IsSale);
        }
    }
    #endregion

}
