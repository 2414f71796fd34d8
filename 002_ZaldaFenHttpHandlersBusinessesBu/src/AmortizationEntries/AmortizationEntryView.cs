/*
 * Read-only view of one amortization entry: it shows the description and date, the reference when
 * one is set, and a table from GetTable. Its edit handler opens AmortizationEntryForm on the same
 * FileID and Key.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using Newtonsoft.Json;
using ZaldaFen.Extensions;
using Newtonsoft.Json.Linq;
using TwoAccountsWebdotNet.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.AmortizationEntries;

[ProtoContract]
internal sealed class AmortizationEntryView : View<AmortizationEntry>
{
    protected override Form GetEditHandler()
    {
        return new AmortizationEntryForm
            { FileID = FileID, Key = Key };
    }

    protected override ViewData GetViewData(AmortizationEntry o)
    {
        var viewData = new ViewData();

        viewData.title = Strings.AmortizationEntry;
        viewData.description = o.Description;
        viewData.fields.Add(new ViewData.Field{label =  Strings.Date, text = o.Date.ToLocalShortDisplayString()});

        // A blank or whitespace-only reference is left out rather than shown as an empty field.
        if (!string.IsNullOrWhiteSpace(o.Reference))
        {
            viewData.fields.Add(new ViewData.Field { label = Strings.Reference, text = o.Reference });
        }

        viewData.table = GetTable(FileID,o);

        return viewData;
    }
}
