namespace TwoAccountsWebdotNet.Model;

/// <summary>A file attached to a record; its content is the blob of the same key.</summary>
[ProtoContract, Guid("c4ef6523-9aad-4b73-9b85-568fd5fd72f4")]
public class Attachment : Object
{
    /// <summary>The record the file is attached to.</summary>
    [ProtoMember(1)] public Guid? Object;
    [ProtoMember(2)] public string Name;
    [ProtoMember(3)] public string ContentType;
    [ProtoMember(4)] public DateTime Date;
    /// <summary>The file's size in bytes.</summary>
    [ProtoMember(5)] public int Size;
}
