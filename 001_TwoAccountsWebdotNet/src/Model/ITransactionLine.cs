namespace TwoAccountsWebdotNet.Model;

/// <summary>A line of a document, as ledger lines refer to it.</summary>
public interface ITransactionLine
{
    string GetLineDescription(Transaction transaction);
    decimal? GetUnitPrice(Transaction transaction);
    Dictionary<Guid, string> GetCustomFields();
}
