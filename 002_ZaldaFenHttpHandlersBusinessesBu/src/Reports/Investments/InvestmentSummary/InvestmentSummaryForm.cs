/*
 * Edit and create form for an investment summary report, opened from its list and view.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.InvestmentSummary;

[ProtoContract]
internal sealed class InvestmentSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.InvestmentSummary>;
