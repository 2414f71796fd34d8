namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("2567c452-60e3-4fd8-baa0-94a4bc9afe53")]
public class CustomField : NamedObject
{
    [ProtoMember(1)] public Guid Obsolete_FormType;
}
