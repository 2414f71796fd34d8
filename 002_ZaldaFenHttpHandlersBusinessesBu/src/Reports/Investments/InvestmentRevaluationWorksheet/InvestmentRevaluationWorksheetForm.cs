/*
 * Declares a protobuf-serializable form for investment revaluation worksheets, with nothing beyond
 * its NakedVueForm base.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.InvestmentRevaluationWorksheet
{
	[ProtoContract()]
	sealed class InvestmentRevaluationWorksheetForm : NakedVueForm<TwoAccountsWebdotNet.Model.InvestmentRevaluationWorksheet>
	{
	}
}
