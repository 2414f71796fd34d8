/*
 * Lists investment revaluation worksheets through a base class that builds rows automatically. The
 * class supplies the title, the new-report button label, and per-row date and description columns.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.InvestmentRevaluationWorksheet
{
	[ProtoContract()]
	sealed class InvestmentRevaluationWorksheetList : NakedObjectsWithAutomaticRows<TwoAccountsWebdotNet.Model.InvestmentRevaluationWorksheet>
	{
		internal override string GetTitle()
		{
			return Strings.InvestmentRevaluationWorksheet;
		}

		protected override void OnGetNewButton()
		{
			Write(Strings.NewReport);
		}

		[Default]
		[Center, MinWidth, WhitespaceNoWrap]
		public DateTime[] GetDate(TwoAccountsWebdotNet.Model.InvestmentRevaluationWorksheet[] rows)
		{
			// Each Get method returns one value per input row, in the same order, so the column
			// lines up with the rows array.
			return rows
				.Select(x => x.Date)
				.ToArray();
		}

		[Default]
		public string[] GetDescription(TwoAccountsWebdotNet.Model.InvestmentRevaluationWorksheet[] rows)
		{
			// Every row gets an empty description.
			return rows
				.Select(x => string.Empty)
				.ToArray();
		}
	}
}
