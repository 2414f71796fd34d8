/*
 * Lists the saved tax audit reports of one business file as a table, ordered by start date. Each
 * row opens an edit form and a view for that report's key, and the title button opens an empty
 * form for a new report. The accounting method column is filled only when the file holds invoices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxAudit
{
    [ProtoContract]
    sealed class TaxAuditList : Table
	{
        internal override string GetTitle() => Strings.TaxAudit;

        /// <summary>
        /// The accounting method column is marked optional because its cells are null whenever the
        /// file has no sales or purchase invoice.
        /// </summary>
        protected override Column[] GetColumns() => new[]
        {
            new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
            new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
            new Column("accountingMethod") { Name = Strings.AccountingMethod, Type = typeof(string), IsOptional = true },
			new Column("description") { Name = Strings.Description, Type = typeof(string) }
        };

		protected override TitleButton[] GetPrimaryButtons() => new[]
		{
			new TitleButton()
			{
				Name = Strings.NewReport,
				HttpHandler = new TaxAuditForm() { FileID = FileID }
			}
		};

		protected override IEnumerable<Row> GetRows()
		{
			// Computed once for all rows: true if the file holds any sales invoice or any purchase
			// invoice.
			bool accountingMethod = ApplicationData.Get(FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(FileID).OfType<PurchaseInvoice>().Any();


			// In the third cell, Accrual shows as accrual basis and any other method shows as cash
			// basis, but only when invoices exist.
			return ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.TaxAudit>()
				.OrderBy(x => x.FromDate)
				.Select(x => new Row
				{
					Edit = new TaxAuditForm() { FileID = FileID, Key = x.Key }, 
					View = new TaxAuditView() { FileID = FileID, Key = x.Key },
					Cells = new[]
					{
						new Cell { Value = x.FromDate },
						new Cell { Value = x.ToDate },
						new Cell { Value = accountingMethod ? (x.AccountingMethod == TwoAccountsWebdotNet.Model.Enums.AccountingBasis.Accrual ? Strings.AccrualBasis : Strings.CashBasis) : null },
						new Cell { Value = x.Description }
					}
				})
				.ToArray();
		}
	}
}
