namespace TwoAccountsWebdotNet.Model;

public abstract class NamedObject : Object
{
    // Not a contract itself: Object.MapBaseFields adds this member to each record's contract.
#pragma warning disable PBN0009
    // The name is the column of the lists of named records (NakedTable).
    [ProtoMember(1002), Attributes.TableColumn] public string Name;
#pragma warning restore PBN0009

    public virtual string GetName() => Name;

    /// <summary>The code, when the record has one, before the name.</summary>
    public virtual string GetCodeAndName() => GetName();

    public string NameWithCode => GetCodeAndName();

    /// <summary>"code - name", or whichever of the two there is.</summary>
    protected static string CodeAndName(string code, string name) =>
        string.Join(" - ", new[] { code, name }.Where(x => !string.IsNullOrWhiteSpace(x)));
}
