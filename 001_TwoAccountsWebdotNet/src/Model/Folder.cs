namespace TwoAccountsWebdotNet.Model;

/// <summary>A folder that holds attachments.</summary>
[ProtoContract, Guid("079fd74e-40d6-4f97-b1ac-1480e9b2f984")]
public class Folder : Object
{
    [ProtoMember(1)] public string Description;
}
