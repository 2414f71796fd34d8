namespace TwoAccountsWebdotNet.Model;

/// <summary>A line of a document, as ledger lines refer to it.</summary>
public interface ITransactionLine
{
    string GetLineDescription(Transaction transaction);
    decimal? GetUnitPrice(Transaction transaction);
    Dictionary<Guid, string> GetCustomFields();

    /// <summary>The line's description, or null when it has none.</summary>
    string GetDescriptionOrNull(Transaction transaction) => string.IsNullOrWhiteSpace(GetLineDescription(transaction)) ? null : GetLineDescription(transaction);
}
