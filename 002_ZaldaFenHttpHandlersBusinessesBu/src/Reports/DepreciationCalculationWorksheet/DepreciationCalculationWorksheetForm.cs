/*
 * Declares a protobuf-serializable form handler for the depreciation calculation worksheet model,
 * with all behaviour inherited from NakedVueForm.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.DepreciationCalculationWorksheet
{
	[ProtoContract]
	sealed class DepreciationCalculationWorksheetForm : NakedVueForm<TwoAccountsWebdotNet.Model.DepreciationCalculationWorksheet>
	{

	}
}
