/*
 * Edit form for an amortization entry that can be prefilled from an amortization calculation
 * worksheet. When the form is opened from a worksheet, OnSource copies the worksheet's items with
 * positive amortization into lines, dates the entry at the worksheet's end date and describes the
 * period it covers. Any other source leaves the form as it is. Images can be attached.
 */
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using Newtonsoft.Json;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.AmortizationCalculationWorksheet;

namespace ZaldaFen.HttpHandlers.Businesses.Business.AmortizationEntries;

[ProtoContract]
internal sealed class AmortizationEntryForm : NakedVueForm<AmortizationEntry>
{
    protected override void OnSource(AmortizationEntry form, Model.Object source)
    {
        if (source is AmortizationCalculationWorksheet acw)
        {
            var items = AmortizationCalculationWorksheetView.GetItems(FileID, acw);

            form.Lines = items.Where(x => x.Amortization > 0)
                .Select(x => new AmortizationEntry.Line { IntangibleAsset = x.IntangibleAsset, Amount = x.Amortization })
                .ToArray();
            form.Date = acw.ToDate;
            form.Description = string.Format(Strings.For_the_period_from_XXX_to_XXX, acw.FromDate.ToLocalShortDisplayString(),
                acw.ToDate.ToLocalShortDisplayString());
        }
    }

    protected override bool CanHaveImage()
    {
        return true;
    }
}
