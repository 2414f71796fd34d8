/*
 * Builds the table of saved cash flow statements for a file. It has a button to create a new
 * report, plus an edit and view link on each row. Each row shows the span covered by the
 * statement's periods and its description, in the same order as GetColumns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HttpFramework;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CashFlowStatement;

[ProtoContract]
internal sealed class CashFlowStatementList : Table
{
	internal override string GetTitle()
	{
		return Strings.CashFlowStatement;
	}

	/// <summary>
	/// These three columns line up by position with the three cells built in GetRows.
	/// </summary>
	protected override Column[] GetColumns() => [
		new Column("from")
		{
			Name = Strings.FromDate,
			Type = typeof(DateTime)
		},
		new Column("to")
		{
			Name = Strings.ToDate,
			Type = typeof(DateTime)
		},
		new Column("description")
		{
			Name = Strings.Description,
			Type = typeof(string)
		}
	];

	protected override TitleButton[] GetPrimaryButtons() => [
		new TitleButton
		{
			// The form gets only FileID and no Key, which is what separates creating a statement
			// from editing one in GetRows.
			Name = Strings.NewReport,
			HttpHandler = new CashFlowStatementForm
			{
				FileID = FileID
			}
		}
	];

	/// <summary>
	/// Both Edit and View get the same FileID and Key, so they point to the same stored statement.
	/// </summary>
	protected override IEnumerable<Row> GetRows()
	{
		// Orders by the earliest start, which the From column shows; statements with no periods
		// sort as null.
		return ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.CashFlowStatement>().OrderBy(x => x.Periods?.Min(p => p.FromDate)).Select(x => new Row
		{
			Edit = new CashFlowStatementForm
			{
				FileID = FileID,
				Key = x.Key
			},
			View = new CashFlowStatementView
			{
				FileID = FileID,
				Key = x.Key
			},
			Cells = [
				new Cell
				{
					// If Periods is null, the From and To cells hold null; the From cell shows the
					// earliest FromDate across all periods and the To cell the latest ToDate.
					Value = x.Periods?.Min(p => p.FromDate)
				},
				new Cell
				{
					Value = x.Periods?.Max(p => p.ToDate)
				},
				new Cell
				{
					Value = x.Description
				}
			]
		})
			.ToArray();
	}
}
