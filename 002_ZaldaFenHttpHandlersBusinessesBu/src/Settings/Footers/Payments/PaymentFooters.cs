/*
 * Lists payment footers under the Payments tab attribute. The list is titled with the payment
 * string, and its add button reads New Footer.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.Payments;

[ProtoBuf.ProtoContract]
[Attributes.NamespaceEntry]
[Attributes.IfTab("Payments")]
sealed class PaymentFooters : NakedObjectsWithAutomaticRows<TwoAccountsWebdotNet.Model.PaymentFooter>
{
    internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.Payment;

    [NakedObjects.Default]
    public string[] GetName(TwoAccountsWebdotNet.Model.PaymentFooter[] rows) => rows.Select(x => x.Name).ToArray();

    protected override void OnGetNewButton()
    {
        Write(TwoAccountsWebdotNet.Globalization.Strings.NewFooter);
    }
}
