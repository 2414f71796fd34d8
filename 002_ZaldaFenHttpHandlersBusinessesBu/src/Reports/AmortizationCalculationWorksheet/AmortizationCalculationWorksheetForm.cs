/*
 * An empty protobuf-serializable form whose editing behaviour for an
 * AmortizationCalculationWorksheet comes entirely from NakedVueForm.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
			
namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.AmortizationCalculationWorksheet
{
	[ProtoContract]
	internal sealed class AmortizationCalculationWorksheetForm : NakedVueForm<TwoAccountsWebdotNet.Model.AmortizationCalculationWorksheet>
	{
		
	}
}
