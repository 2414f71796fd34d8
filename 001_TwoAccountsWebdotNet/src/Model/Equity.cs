namespace TwoAccountsWebdotNet.Model;

/// <summary>The business's own name for its equity (none is "Equity"), one record a business (keyed by its type).</summary>
[ProtoContract, Guid("cb662a64-5cda-4eb7-8df4-8925c84a44a9")]
public class Equity : Object
{
    [ProtoMember(1)] public string Name;
}
