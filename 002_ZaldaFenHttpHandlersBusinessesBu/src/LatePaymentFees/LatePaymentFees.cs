/*
 * Lists late payment fees as a table with automatically generated rows, where each Get method
 * supplies one column. Every column method receives the same rows array and returns an array of
 * equal length in the same order, so cells line up by index. Customer and sales invoice cells are
 * looked up by key in the current file's database, and the amount comes from each fee's general
 * ledger postings.
 */
using ProtoBuf;
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.LatePaymentFees
{
    [ProtoContract]
    [NamespaceEntry]
    [NakedObjects.Guid("d18986e1-532b-47e9-ace0-00671ed114ab")]
    [Title(nameof(Strings.LatePaymentFees))]
    [TabScreenshot("fa-bell", nameof(Strings.LatePaymentFees))]
    [HeroButtonScreenshot(nameof(Strings.LatePaymentFees), nameof(Strings.NewLatePaymentFee))]
    [Columns]
    sealed class LatePaymentFees : NakedObjectsWithAutomaticRows<LatePaymentFee>
    {
        [NakedObjects.Default]
        [NakedObjects.Guid("e279970a-56d1-401a-906e-44b9b77394a6")]
        [WarnIfFutureDate]
        [NakedObjects.MinWidth]
        [NakedObjects.Center]
        [NakedObjects.WhitespaceNoWrap]
        public DateTime[] GetDate(LatePaymentFee[] rows)
        {
            return rows.Select(x => x.Date).ToArray();
        }

        [NakedObjects.Default]
        [NakedObjects.Guid("79e7f1ba-b1e1-4ede-a16f-5de06bd8fdff")]
        public string?[] GetCustomer(LatePaymentFee[] rows)
        {
            // The database is fetched once per call and reused for every row. A key with no
            // matching customer yields a null cell rather than an error.
            var database = ApplicationData.Get(FileID);
            return rows
                .Select(x => database.SingleOrDefault<Customer>(x.Customer)?.GetCodeAndName())
                .ToArray();
        }

        [NakedObjects.Default]
        [NakedObjects.Guid("ccf8e312-ff8d-408d-93a7-52ba5ac3e843")]
        public string?[] GetSalesInvoice(LatePaymentFee[] rows)
        {
            var database = ApplicationData.Get(FileID);
            return rows
                .Select(x => database.SingleOrDefault<SalesInvoice>(x.SalesInvoice)?.Reference)
                .ToArray();
        }

        [NakedObjects.Default]
        [NakedObjects.Guid("0bedd484-6062-4fd3-947d-0ae503c246d9")]
        [NakedObjects.Bold]
        [NakedObjects.Right]
        [Sum]
        public Tuple<decimal, Currency>[] GetAmount(LatePaymentFee[] rows)
        {
            // Takes the balancing ledger transaction and shows its amount reversed. A fee with no
            // balancing transaction shows zero with a null currency.
            var database = ApplicationData.Get(FileID);
            return rows
                .Select(x => x.GetGeneralLedgerTransactions(database).FirstOrDefault(a => a.IsBalancing)?.GetReversedTransactionAmountWithCurrency() ?? new Tuple<decimal, Currency>(0m, null!))
                .ToArray();
        }
    }
}
