namespace TwoAccountsWebdotNet.Model;

/// <summary>What a document line sells or buys: an inventory or a non-inventory item.</summary>
public interface IItem
{
    Guid Key { get; }
    string GetNameWithCode();
    string GetCode();
}
