/*
 * Protobuf-serializable edit form for the cash flow statement model; its behaviour comes from
 * NakedVueForm.
 */
using HttpFramework;
using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CashFlowStatement;

[ProtoContract]
internal sealed class CashFlowStatementForm : NakedVueForm<TwoAccountsWebdotNet.Model.CashFlowStatement>
{
}
