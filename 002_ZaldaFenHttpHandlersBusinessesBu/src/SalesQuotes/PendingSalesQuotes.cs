/*
 * Supplies column values for a list of recurring sales quotes. Each Get method maps the incoming
 * rows to an array of the same length and order, so each value lines up with its row.
 */
using HttpFramework;
using ProtoBuf;
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesQuotes
{
    [ProtoContract]
    [Guid("f84f729e-9115-436c-acd2-5c1d34fec4b6")]
    internal sealed class PendingSalesQuotes : NakedObjectsOfPendingRecurringTransactions<RecurringSalesQuote>
    {
        [Default]
        [MinWidth]
        [Center]
        [WhitespaceNoWrap]
        [Guid("160a171a-c333-4b32-967b-bc24b7c17a3f")]
        public DateTime?[] GetNextIssueDate(RecurringSalesQuote[] rows)
        {
            return rows.Select(x => x.NextIssueDate).ToArray();
        }

        [Default]
        [Guid("b771ea90-32e3-41d5-9400-821f8ac50e0e")]
        public string[] GetCustomer(RecurringSalesQuote[] rows)
        {
            var database = ApplicationData.Get(FileID);
            // Looks up each row's customer in the current FileID's data. When the lookup finds
            // nothing, that slot is null rather than dropped, so the array stays aligned with
            // rows.
            return rows.Select(x => database.SingleOrDefault<Customer>(x.Customer)?.GetCodeAndName()).ToArray();
        }

        [Default]
        [Guid("48c5b396-f6eb-4ec2-8d6b-459739115ac1")]
        public string[] GetDescription(RecurringSalesQuote[] rows)
        {
            return rows.Select(x => x.Description).ToArray();
        }
    }
}
