/*
 * Supplies per-row column values for a list of recurring sales orders. Each method maps the rows
 * array to a parallel array in the same order, so index i of the result belongs to rows[i].
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesOrders;

[ProtoContract]
[Guid("b1d6856f-b5cd-44f6-a5d7-50aa14785776")]
sealed class PendingSalesOrders : NakedObjectsOfPendingRecurringTransactions<RecurringSalesOrder>
{
    #region Methods
    [Default]
    [MinWidth]
    [Center]
    [WhitespaceNoWrap]
    [Guid("175a0532-632d-457d-89e6-4218f7ceb7d1")]
    public DateTime?[] GetNextIssueDate(RecurringSalesOrder[] rows)
    {
        return rows.Select(x => x.NextIssueDate).ToArray();
    }

    [Default]
    [Guid("2e8ce222-7003-45d7-90a0-2017678eb420")]
    public string?[] GetCustomer(RecurringSalesOrder[] rows)
    {
        var database = ApplicationData.Get(FileID);

        // The database is fetched once for all rows. A customer key that resolves to nothing gives
        // null for that row instead of failing.
        return rows.Select(x => database.SingleOrDefault<Customer>(x.Customer)?.GetCodeAndName()).ToArray();
    }

    [Default]
    [Guid("19a8a158-4a9a-4e0a-b690-dbac3d56c853")]
    public string[] GetDescription(RecurringSalesOrder[] rows)
    {
        return rows.Select(x => x.Description).ToArray();
    }
    #endregion
}
