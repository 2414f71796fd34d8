using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet.Query;

public static class Currencies
{
    public static CurrencyProvider GetCurrencyProvider(string fileId) => new(ApplicationData.Get(fileId));
}

/// <summary>The currencies of a business by key.</summary>
public class CurrencyProvider(ReadOnlyDatabase database)
{
    // A business that has not set its base currency yet has one with no code and 2 decimal places.
    readonly BaseCurrency baseCurrency = database.OfType<BaseCurrency>().FirstOrDefault() ?? new BaseCurrency { Key = Model.Object.GetGuidByType(typeof(BaseCurrency)) };

    /// <summary>The currency of that key; the base currency for none, or for a key that is no foreign currency.</summary>
    public Currency Get(Guid? key = null) => database.SingleOrDefault<ForeignCurrency>(key) ?? (Currency)baseCurrency;
}
