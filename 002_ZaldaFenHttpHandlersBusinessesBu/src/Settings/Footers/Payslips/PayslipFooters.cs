/*
 * Lists payslip footers under the Payslips tab attribute. The list is titled with the payslip
 * string, and its add button reads New Footer.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.Payslips;

[ProtoBuf.ProtoContract]
[Attributes.NamespaceEntry]
[Attributes.IfTab("Payslips")]
sealed class PayslipFooters : NakedObjectsWithAutomaticRows<TwoAccountsWebdotNet.Model.PayslipFooter>
{
    internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.Payslip;

    [NakedObjects.Default]
    public string[] GetName(TwoAccountsWebdotNet.Model.PayslipFooter[] rows) => rows.Select(x => x.Name).ToArray();

    protected override void OnGetNewButton()
    {
        Write(TwoAccountsWebdotNet.Globalization.Strings.NewFooter);
    }
}
