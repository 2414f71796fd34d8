namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// An amount the business expects on a profit and loss account each month, from StartDate (on its
/// day of the month) to EndDate or on. Amount is signed as the statement shows it: income
/// positive, expenses negative.
/// </summary>
[ProtoContract, Guid("13e0d35a-8731-4c2d-a722-c11fcb63f9a8")]
public class Forecast : Object
{
    [ProtoMember(1)] public string Description;
    [ProtoMember(2)] public Guid? Account;
    [ProtoMember(3)] public decimal Amount;
    [ProtoMember(4)] public DateTime StartDate;
    [ProtoMember(5)] public DateTime? EndDate;

    /// <summary>One month's amount, signed as ledger lines are (a debit positive): Key is the forecast's.</summary>
    public sealed record Transaction(Guid Key, DateTime Date, string Description, Guid Account, decimal Amount);

    /// <summary>The amounts expected from from to to (both included), in the base currency.</summary>
    public IEnumerable<Transaction> GetForecastTransactions(BaseCurrency baseCurrency, DateTime from, DateTime to)
    {
        if (Account is not { } account)
            yield break;
        for (var month = 0; StartDate.AddMonths(month) <= to && (EndDate == null || StartDate.AddMonths(month) <= EndDate); month++)
            if (StartDate.AddMonths(month) >= from)
                yield return new Transaction(Key, StartDate.AddMonths(month), Description, account, baseCurrency.Round(-Amount));
    }
}
