namespace TwoAccountsWebdotNet.Model;

/// <summary>A layout of the printed documents: a DotLiquid template that renders a document's View.ViewData.</summary>
[ProtoContract, Guid("b28ef22d-6f66-44f6-b030-702b30c31c79")]
public class Theme : NamedObject
{
    [ProtoMember(1)] public string Template;
    [ProtoMember(2)] public bool Inactive;
}
