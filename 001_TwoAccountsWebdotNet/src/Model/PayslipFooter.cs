namespace TwoAccountsWebdotNet.Model;

/// <summary>A footer printed on the payslips that choose it: Markdown whose merge tags take the document's values.</summary>
[ProtoContract, Guid("f75c6d50-0ad6-40fe-838d-da03cb4fd409")]
public class PayslipFooter : NamedObject
{
    [ProtoMember(1)] public string Content;
}
