using ProtoBuf;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.AmortizationEntries;

/// <summary>
/// The form of an amortization entry while AmortizationEntryForm.cs beside it is out of the build
/// (it fills an entry from the amortization calculation worksheet, a report not built yet); it goes
/// when that one joins.
/// </summary>
[ProtoContract]
internal sealed class AmortizationEntryForm : NakedVueForm<AmortizationEntry>
{
    protected override bool CanHaveImage() => true;
}
