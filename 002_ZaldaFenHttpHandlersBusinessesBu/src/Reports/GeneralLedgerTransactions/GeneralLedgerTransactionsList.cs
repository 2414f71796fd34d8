/*
 * Lists the general ledger transactions reports stored in a business file as a table. GetRows
 * sorts the stored reports by start date and builds one row per report, with edit and view
 * handlers for its key. Each row's four cells follow the GetColumns order. The title button opens
 * a blank form for the same file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using static TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.GeneralLedgerTransactions
{
    [ProtoContract]
    sealed class GeneralLedgerTransactionsList : Table
    {
        internal override string GetTitle()
        {
            return TwoAccountsWebdotNet.Globalization.Strings.GeneralLedgerTransactions;
        }

        /// <summary>
        /// Cells built in GetRows must keep this column order, and only the account column is
        /// optional.
        /// </summary>
        protected override Column[] GetColumns()
        {
            return new Column[]
            {
                new Column("from") { Name = FromDate, Type = typeof(DateTime) },
                new Column("to") { Name = ToDate, Type = typeof(DateTime) },
                new Column("account") { Name = Account, IsOptional = true },
                new Column("description") { Name = Description, Type = typeof(string) },
            };
        }

        /// <summary>
        /// The new-report form carries only FileID and no Key, unlike the per-row edit handlers.
        /// </summary>
        protected override TitleButton[] GetPrimaryButtons()
        {
            return new TitleButton[]
            {
                new TitleButton { Name = NewReport, HttpHandler = new GeneralLedgerTransactionsForm { FileID = FileID } },
            };
        }

        protected override IEnumerable<Row> GetRows()
        {
            // Every account in every chart group is indexed by Key, so each row's account can be
            // looked up directly; an account in a subgroup is also among its parent group's accounts.
            var generalLedgerAccounts = new ChartOfAccountsModel(FileID).GetAllGroups().SelectMany(x => x.GetAllAccounts()).DistinctBy(x => x.Key).ToDictionary(x => x.Key);
            // Reports with equal start dates keep the order ApplicationData returns, because
            // OrderBy is stable. The account cell falls back to the default value when a report
            // has no account or its key is missing from the lookup, such as an account no longer
            // in any chart group, so the dictionary indexer is never reached with an unknown key.
            return ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.GeneralLedgerTransactions>()
                .OrderBy(x => x.FromDate)
                .Select(x => new Row
                {
                    Edit = new GeneralLedgerTransactionsForm { FileID = FileID, Key = x.Key },
                    View = new GeneralLedgerTransactionsView { FileID = FileID, Key = x.Key },
                    Cells = new[]
                    {
                        new Cell { Value = x.FromDate },
                        new Cell { Value = x.ToDate },
                        new Cell { Value = x.Account.HasValue && generalLedgerAccounts.ContainsKey(x.Account.Value) ? generalLedgerAccounts[x.Account.Value].NameWithCode : default },
                        new Cell { Value = x.Description },
                    },
                })
                .ToArray();
        }
    }
}
