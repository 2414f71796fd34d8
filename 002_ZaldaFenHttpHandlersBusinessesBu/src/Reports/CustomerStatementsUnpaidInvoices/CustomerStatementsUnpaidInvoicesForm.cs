/*
 * Declares the protobuf-serializable form type for the customer statements unpaid invoices report.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomerStatementsUnpaidInvoices;

[ProtoContract]
internal sealed class CustomerStatementsUnpaidInvoicesForm : NakedVueForm<TwoAccountsWebdotNet.Model.CustomerStatementsUnpaidInvoices>;
