namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// A document whose amounts may be in a foreign currency. Currency is the currency's key, or the
/// record that has the currency (the bank or cash account of a receipt or payment).
/// </summary>
public interface IForeignCurrencyTransaction
{
    Guid? Currency { get; }
    DateTime Date { get; }
}
