/*
 * Builds a plain HTML summary page for one customer dashboard of a business. It looks up the
 * CustomerDashboard record by key, then the customer that record names, and answers 404 when no
 * customer is found. Otherwise it adds up that customer's accounts receivable ledger entries and
 * writes the dashboard name, the customer name and the balance due.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.CustomerDashboard.Summary
{
    /// <summary>The summary a customer dashboard shows: the customer and what they owe the business.</summary>
    [ProtoContract]
    sealed class CustomerDashboard : CustomerDashboardHandler
    {
        public override Task Get()
        {
            var dashboard = ApplicationData.Get(Business).SingleOrDefault<TwoAccountsWebdotNet.Model.CustomerDashboard>(CustomerDashboard);
            var customer = ApplicationData.Get(Business).SingleOrDefault<TwoAccountsWebdotNet.Model.Customer>(dashboard?.Customer);
            if (customer == null)
            {
                Response.StatusCode = 404;
                return Task.CompletedTask;
            }
            // Only this customer's receivable entries count, and an empty set sums to 0, shown as
            // "0".
            var owed = new GeneralLedger(Business).Where(x => x.GeneralLedgerAccount.IsAccountsReceivable && x.Customer?.Key == customer.Key).ToArray();
            Write($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(dashboard.Name)}</title></head><body>");
            using (H1())
                Write(WebUtility.HtmlEncode(customer.Name));
            // ToNumberString drops trailing zeros: a balance of 1234.50 shows as "1,234.5" under
            // en-US.
            using (Div())
                Write($"{Strings.BalanceDue}: {owed.Sum(x => x.AccountAmount).ToNumberString()}");
            Write("</body></html>");
            return Task.CompletedTask;
        }
    }
}
