/*
 * Lists saved sales-invoice-by-custom-field report definitions and drills down into the ledger
 * entries behind a report cell. The list table sorts definitions by name, links each row to an
 * edit form and a view, and shows the span from the earliest period start to the latest period
 * end. The transaction viewer keeps sales invoice and credit note entries dated within From to To
 * inclusive. It then matches Value against the custom field on whichever object that field is
 * attached to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SalesInvoiceTotalsByCustomField;

[ProtoContract]
sealed class SalesInvoiceTotalsByCustomFieldForm : NakedVueForm<TwoAccountsWebdotNet.Model.SalesInvoiceTotalsByCustomField>
{
}

[ProtoContract]
sealed class SalesInvoiceTotalsByCustomFieldList : Table
{
	internal override string GetTitle()
	{
		return Strings.SalesInvoiceTotalsByCustomField;
	}

	protected override TitleButton[] GetPrimaryButtons()
	{
		return [new TitleButton() { Name = Strings.NewReport, HttpHandler = new SalesInvoiceTotalsByCustomFieldForm() { FileID = FileID } }];
	}

	protected override Column[] GetColumns()
	{
		return [new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) }, new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) }, new Column("name") { Name = Strings.Name }];
	}

	protected override IEnumerable<Row> GetRows()
	{
		// Each definition needs at least one period, because Min and Max in the cells below throw
		// on an empty Periods array.
		var l = ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.SalesInvoiceTotalsByCustomField>().OrderBy(x => x.Name).ToArray();
		var r = new Row[l.Length];

		for (var i = 0; i < r.Length; i++)
		{
			var x = l[i];

			r[i] = new Row();
			r[i].Edit = new SalesInvoiceTotalsByCustomFieldForm() { FileID = FileID, Key = x.Key };
			r[i].View = new SalesInvoiceTotalsByCustomFieldView() { FileID = FileID, Key = x.Key };

			r[i].Cells =
			[
				new Cell() { Value = x.Periods.Min(p => p.FromDate) },
				new Cell() { Value = x.Periods.Max(p => p.ToDate) },
				new Cell() { Value = x.Name }
			];
		}

		return r;
	}
}

[ProtoContract]
sealed class SalesInvoiceTotalsByCustomFieldTransactions : TransactionViewer
{
	/// <summary>
	/// The four fields are protobuf members, so the date range, field key and value travel with the
	/// serialized handler.
	/// </summary>
	[ProtoMember(1)]
	public DateTime From;

	[ProtoMember(2)]
	public DateTime To;

	[ProtoMember(3)]
	public Guid CustomField;

	[ProtoMember(4)]
	public string Value;

	protected override bool ShowBaseAmount()
	{
		return true;
	}

	protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
	{
		var transactions = new GeneralLedger(FileID).Where(x => (x.Transaction is SalesInvoice || x.Transaction is CreditNote) && x.Date >= From && x.Date <= To).ToArray();
		// The checks below run in order and the first type the field applies to decides the match,
		// so a field on both invoice and customer is matched only on the invoice.
		var cf = ApplicationData.Get(FileID).SingleOrDefault<CustomField>(CustomField);

		if (cf != null)
		{
			if (cf.Contains(typeof(SalesInvoice)))
			{
				// Invoice- and customer-level fields keep only balancing entries, while line- and
				// item-level fields test each entry's own line or item; the comparison is exact,
				// case-sensitive string equality.
				return transactions.Where(x => x.IsBalancing && x.SalesInvoice?.CustomFields != null && x.SalesInvoice.CustomFields.ContainsKey(cf.Key) && x.SalesInvoice.CustomFields[cf.Key] == Value).ToArray();
			}

			if (cf.Contains(typeof(SalesInvoice.Line)))
			{
				return transactions.Where(x => x.TransactionLine?.GetCustomFields() != null && x.TransactionLine.GetCustomFields().ContainsKey(cf.Key) && x.TransactionLine.GetCustomFields()[cf.Key] == Value).ToArray();
			}

			if (cf.Contains(typeof(Customer)))
			{
				return transactions.Where(x => x.IsBalancing && x.Customer?.CustomFields != null && x.Customer.CustomFields.ContainsKey(cf.Key) && x.Customer.CustomFields[cf.Key] == Value).ToArray();
			}

			if (cf.Contains(typeof(InventoryItem)))
			{
				return transactions.Where(x => x.InventoryItem?.CustomFields != null && x.InventoryItem.CustomFields.ContainsKey(cf.Key) && x.InventoryItem.CustomFields[cf.Key] == Value).ToArray();
			}

			if (cf.Contains(typeof(NonInventoryItem)))
			{
				return transactions.Where(x => x.NonInventoryItem?.CustomFields != null && x.NonInventoryItem.CustomFields.ContainsKey(cf.Key) && x.NonInventoryItem.CustomFields[cf.Key] == Value).ToArray();
			}
		}

		// An unknown custom field key, or a field attached to none of these types, yields null
		// rather than an empty list.
		return null;
	}
}
