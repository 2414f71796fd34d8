/*
 * Builds the consolidated balance sheet view, with one column per configured period, each a
 * cut-off date and an optional division. Consolidated and Eliminations columns come first when any
 * period names a division. GetViewModel computes each period's balances by balance sheet account
 * from an adjusted ledger and plugs any imbalance into the interdivisional loan account. It then
 * arranges the chart's asset, liability and equity groups by layout. getRow walks the chart
 * recursively, turning accounts into rows of drill-down cells and groups into nested group rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using Handler = HttpFramework.HttpHandler;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ConsolidateBalanceSheet
{
    [ProtoBuf.ProtoContract]
    internal sealed class ConsolidateBalanceSheetView : Report2<TwoAccountsWebdotNet.Model.ConsolidateBalanceSheet>
    {
        public override String Name { get { return Strings.ConsolidatedBalanceSheet; } }

        /// <summary>
        /// Navigation targets: the list of consolidated balance sheets for this file, and the edit
        /// form for the report identified by Key.
        /// </summary>
        public override BusinessTemplate ParentHandler
        {
            get { return new ConsolidateBalanceSheetList { FileID = FileID }; }
        }

        public override BusinessTemplate EditHandler
        {
            get { return new ConsolidateBalanceSheetForm { FileID = FileID, Key = Key }; }
        }

        public override Report2.ViewModel GetViewModel(TwoAccountsWebdotNet.Model.ConsolidateBalanceSheet report)
        {
            ViewModel reportOutput = new ViewModel();
            // Nearest-unit rounding only switches the view to whole numbers; the balances computed
            // below are not rounded here.
            if (report.Rounding == TwoAccountsWebdotNet.Model.Enums.Rounding.NearestCurrencyUnit)
            {
                reportOutput.WholeNumbers = true;
            }
            if(!String.IsNullOrWhiteSpace(report.Title))
            {
                reportOutput.Title = report.Title;
            }
            // The subtitle uses the first period's date, so Periods must hold at least one entry
            // or the indexing throws.
            reportOutput.Subtitle = String.Format(Strings.As_at_XXX, report.Periods[0].Date.ToLocalShortDisplayString());
            // The basis subtitle appears only when the file holds any sales or purchase invoice,
            // since the cash-basis conversion below works on those invoices.
            if (ApplicationData.Get(FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(FileID).OfType<PurchaseInvoice>().Any())
            {
                reportOutput.Subtitle2 = Strings.AccrualBasis;
                if(report.AccountingMethod ==  AccountingBasis.CashBasis)
                {
                    reportOutput.Subtitle2 = Strings.CashBasis;
                }
            }

            // These two columns are added before the period columns, and getRow fills each row's
            // cells in that same order.
            Boolean showConsolidated = report.Periods.Any(p => p.Division != null);
            if(showConsolidated)
            {
                reportOutput.Columns.Add(new Column { Name = "Consolidated", NumberStyle = NumberStyle.CurrencyParentheses, IsBold = true });
                reportOutput.Columns.Add(new Column { Name = "Eliminations", NumberStyle = NumberStyle.CurrencyParentheses, IsBold = true });
            }
            // A period column falls back to the period date when it has no name; only the first
            // period column is bold.
            for(Int32 i = 0; i < report.Periods.Length; i++)
            {
                String columnName = String.IsNullOrWhiteSpace(report.Periods[i].ColumnName) ? report.Periods[i].Date.ToLocalShortDisplayString() : report.Periods[i].ColumnName;
                reportOutput.Columns.Add(new Column { Name = columnName, NumberStyle = NumberStyle.CurrencyParentheses, IsBold = i == 0 });
            }

            // Distinct cut-off dates serve as end points for the cash-basis conversion, so two
            // divisions sharing 31 December are converted once for that date.
            DateTime[] cashBasisEnds = report.Periods.Select(x => x.Date).Distinct().ToArray();

            ChartOfAccountsModel chartOfAccounts = new ChartOfAccountsModel(FileID);
            // Derived postings are added before any filtering so that every period sees them. The
            // cash-basis steps run only for the cash method, and they match invoices to payments
            // before converting.
            GeneralLedger generalLedger = new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold().DisposeFixedAssets().DisposeIntangibleAssets().CalculateRealizedInvestmentGains();
            if (report.AccountingMethod == AccountingBasis.CashBasis)
            {
                generalLedger = generalLedger.AutomaticallyMatchSalesInvoices(null).AutomaticallyMatchPurchaseInvoices(null).ConvertSalesInvoicesToCashBasis2(cashBasisEnds).ConvertPurchaseInvoicesToCashBasis2(cashBasisEnds);
            }

            // Both arrays are indexed like report.Periods; each dictionary maps a balance sheet
            // account key to its base-currency balance.
            Dictionary<Guid, Decimal>[] balances = new Dictionary<Guid, Decimal>[report.Periods.Length];
            Dictionary<Guid, Decimal>[] intercompanyBalances = new Dictionary<Guid, Decimal>[report.Periods.Length];
            for(Int32 i = 0; i < report.Periods.Length; i++)
            {
                TwoAccountsWebdotNet.Model.ConsolidateBalanceSheet.Period p = report.Periods[i];
                // Foreign exchange revaluation uses each period's own date, and later transactions
                // are excluded.
                var applicableTransactions = generalLedger.RevaluateForeignExchangeAccounts(revaluationDate: p.Date).Where(x => x.Date <= p.Date);
                if (p.Division != null)
                {
                    // Transactions without a division yield a null key that never equals the
                    // requested division, so a division period counts only that division's
                    // postings.
                    applicableTransactions = applicableTransactions.Where(x => x.Division?.Key == p.Division.Value);
                }
                balances[i] = applicableTransactions.GroupBy(x => x.BalanceSheetAccount.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));

                intercompanyBalances[i] = new Dictionary<Guid, Decimal>();
                // When a period's balances do not net to zero, as can happen when only one
                // division is counted, the difference is offset into the interdivisional loan
                // account and also recorded as an elimination. For example, postings netting to
                // 250 put -250 on the loan key in both dictionaries.
                Decimal intercompanyBalance = balances[i].Sum(x => x.Value);
                if (intercompanyBalance != Decimal.Zero)
                {
                    Guid key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(BalanceSheetInterdivisionalLoan));
                    balances[i].Add(key, -intercompanyBalance);
                    intercompanyBalances[i].Add(key, -intercompanyBalance);
                }
            }
            // Single throws unless the chart holds exactly one group with each of these keys.
            ChartOfAccountsModel.Group assets = chartOfAccounts.BalanceSheet.Single(x => x.Key == ChartOfAccountGroups.Assets);
            ChartOfAccountsModel.Group liabilities = chartOfAccounts.BalanceSheet.Single(x => x.Key == ChartOfAccountGroups.Liabilities);
            ChartOfAccountsModel.Group equity = chartOfAccounts.BalanceSheet.Single(x => x.Key == ChartOfAccountGroups.Equity);
            // A recognized layout runs one block and any other value leaves the body empty. Assets
            // get reverseSign false, while liabilities and equity get true.
            if (report.Layout == BalanceSheetLayout.NetAssets)
            {
                // Assets and liabilities are totalled together as net assets, and equity has its
                // own total.
                var assetsAndLiabilities = new GroupRow { CustomTotalText = Strings.Net_assets, MakeTotalStandOut = true };
                assetsAndLiabilities.Rows.Add(getRow(assets, report.Periods, balances, intercompanyBalances, report.AccountingMethod, report.AccountCodes, report.GroupsToCollapse, false, report.ExcludeZeroBalances, showConsolidated));
                assetsAndLiabilities.Rows.Add(getRow(liabilities, report.Periods, balances, intercompanyBalances, report.AccountingMethod, report.AccountCodes, report.GroupsToCollapse, true, report.ExcludeZeroBalances, showConsolidated));
                var totalEquity = new GroupRow { IsLess = true, HideIsLessPrefix = true, CustomTotalText = Strings.Total_equity, MakeTotalStandOut = true };
                totalEquity.Rows.Add(getRow(equity, report.Periods, balances, intercompanyBalances, report.AccountingMethod, report.AccountCodes, report.GroupsToCollapse, true, report.ExcludeZeroBalances, showConsolidated));
                reportOutput.Rows.Add(assetsAndLiabilities);
                reportOutput.Rows.Add(totalEquity);
            }
            if (report.Layout == BalanceSheetLayout.AssetsLiabilitiesEquity)
            {
                // Assets come first, then liabilities and equity under one total; the next layout
                // only swaps equity before liabilities.
                var totalAssets = new GroupRow { MakeTotalStandOut = true, CustomTotalText = Strings.Total_assets };
                totalAssets.Rows.Add(getRow(assets, report.Periods, balances, intercompanyBalances, report.AccountingMethod, report.AccountCodes, report.GroupsToCollapse, false, report.ExcludeZeroBalances, showConsolidated));
                var totalLiabilitiesAndEquity = new GroupRow { IsLess = true, HideIsLessPrefix = true, CustomTotalText = Strings.Total_liabilities_and_equity, MakeTotalStandOut = true };
                totalLiabilitiesAndEquity.Rows.Add(getRow(liabilities, report.Periods, balances, intercompanyBalances, report.AccountingMethod, report.AccountCodes, report.GroupsToCollapse, true, report.ExcludeZeroBalances, showConsolidated));
                totalLiabilitiesAndEquity.Rows.Add(getRow(equity, report.Periods, balances, intercompanyBalances, report.AccountingMethod, report.AccountCodes, report.GroupsToCollapse, true, report.ExcludeZeroBalances, showConsolidated));
                reportOutput.Rows.Add(totalAssets);
                reportOutput.Rows.Add(totalLiabilitiesAndEquity);
            }
            if (report.Layout == BalanceSheetLayout.AssetsEquityLiabilities)
            {
                var totalAssets = new GroupRow { MakeTotalStandOut = true, CustomTotalText = Strings.Total_assets };
                totalAssets.Rows.Add(getRow(assets, report.Periods, balances, intercompanyBalances, report.AccountingMethod, report.AccountCodes, report.GroupsToCollapse, false, report.ExcludeZeroBalances, showConsolidated));
                var totalLiabilitiesAndEquity = new GroupRow { IsLess = true, HideIsLessPrefix = true, CustomTotalText = Strings.Total_liabilities_and_equity, MakeTotalStandOut = true };
                totalLiabilitiesAndEquity.Rows.Add(getRow(equity, report.Periods, balances, intercompanyBalances, report.AccountingMethod, report.AccountCodes, report.GroupsToCollapse, true, report.ExcludeZeroBalances, showConsolidated));
                totalLiabilitiesAndEquity.Rows.Add(getRow(liabilities, report.Periods, balances, intercompanyBalances, report.AccountingMethod, report.AccountCodes, report.GroupsToCollapse, true, report.ExcludeZeroBalances, showConsolidated));
                reportOutput.Rows.Add(totalAssets);
                reportOutput.Rows.Add(totalLiabilitiesAndEquity);
            }
            reportOutput.Footer = report.Footer;
            return reportOutput;
        }

        /// <summary>
        /// Accounts become a SimpleRow, groups become a GroupRow of their children's rows, and any
        /// other item type throws. Per row, the Consolidated and Eliminations cells (when
        /// showConsolidated is set) come first, then one cell per period.
        /// </summary>
        private Report2.BaseRow getRow(ChartOfAccountsModel.Item item, TwoAccountsWebdotNet.Model.ConsolidateBalanceSheet.Period[] periods, Dictionary<Guid, Decimal>[] baseBalances, Dictionary<Guid, Decimal>[] eliminationBalances, AccountingBasis accountingBasis, Boolean showAccountCodes, Guid[] groupsToCollapse, Boolean reverseSign, Boolean excludeZeroBalances, Boolean showConsolidated)
        {
            if (item is ChartOfAccountsModel.Account)
            {
                ChartOfAccountsModel.Account account = (ChartOfAccountsModel.Account)item;
                // Inactive accounts, or all accounts when excludeZeroBalances is set, are marked
                // to be dropped when zero.
                SimpleRow row = new SimpleRow { Name = showAccountCodes ? account.NameWithCode : account.Name, ExcludeIfZero = account.Inactive || excludeZeroBalances };
                if (showConsolidated)
                {
                    // Consolidated sums the account's balance over all period columns, so division
                    // A at 100 and division B at 40 show 140.
                    Decimal baseTotal = new Decimal();
                    for (Int32 i = 0; i < periods.Length; i++)
                    {
                        if (baseBalances[i].TryGetValue(account.Key, out Decimal val))
                        {
                            baseTotal += val;
                        }
                    }
                    row.Cells.Add(new Cell { Value = baseTotal });
                }
                if (showConsolidated)
                {
                    // Only the loan plug is ever added to the elimination dictionaries, so this
                    // cell is non-zero only on the interdivisional loan row.
                    Decimal eliminationTotal = new Decimal();
                    for (Int32 i = 0; i < periods.Length; i++)
                    {
                        if(eliminationBalances[i].TryGetValue(account.Key, out Decimal val))
                        {
                            eliminationTotal += val;
                        }
                    }
                    row.Cells.Add(new Cell { Value = eliminationTotal });
                }
                for (Int32 i = 0; i < periods.Length; i++)
                {
                    // An account missing from the dictionary leaves balance at zero.
                    baseBalances[i].TryGetValue(account.Key, out Decimal balance);
                    Handler redirect = new ConsolidateBalanceSheetTransactions
                    {
                        FileID = FileID,
                        BalanceSheetAccount = item.Key,
                        CashBasis = accountingBasis == AccountingBasis.CashBasis,
                        To = periods[i].Date,
                        Division = periods[i].Division,
                    };
                    // The interdivisional loan balance is a computed plug with no postings, so its
                    // cells get no drill-down.
                    if(item.Key == TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(BalanceSheetInterdivisionalLoan)))
                    {
                        redirect = null;
                    }
                    row.Cells.Add(new Cell { Value = balance, HttpHandler = redirect });
                }

                // The suspense row is kept only if some cell, consolidated and elimination cells
                // included, is non-zero; the caller skips the null.
                if (account.Key == TwoAccountsWebdotNet.Model.Master.AccountKeys.Suspense)
                {
                    if(row.Cells.All(x => x.Value.Value == decimal.Zero))
                    {
                        return null;
                    }
                }
                return row;
            }
            else if (item is ChartOfAccountsModel.Group)
            {
                ChartOfAccountsModel.Group group = (ChartOfAccountsModel.Group)item;
                // Only the Liabilities group itself is flagged IsLess; its subgroups are not.
                Boolean isL = item.Key == ChartOfAccountGroups.Liabilities;
                GroupRow stuff = new GroupRow { Name = group.Name, IsLess = isL, HideIsLessPrefix = true };
                // A null collapse list collapses nothing; a collapsed group also gets its key set.
                if (groupsToCollapse != null && groupsToCollapse.Contains(group.Key))
                {
                    stuff.Key = group.Key;
                    stuff.Collapse = true;
                }
                foreach (ChartOfAccountsModel.Item subItem in group.Items)
                {
                    Report2.BaseRow tr = getRow(subItem, periods, baseBalances, eliminationBalances, accountingBasis, showAccountCodes, groupsToCollapse, reverseSign, excludeZeroBalances, showConsolidated);
                    if (tr != null)
                    {
                        stuff.Rows.Add(tr);
                    }
                }
                return stuff;
            }
            else
            {
                throw new Exception();
            }
        }
    }
}
