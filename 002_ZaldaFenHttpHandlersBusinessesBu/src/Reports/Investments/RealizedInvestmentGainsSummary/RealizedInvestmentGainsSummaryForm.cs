/*
 * Edit and create form for a realized investment gains summary report.
 */
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.RealizedInvestmentGainsSummary;

[ProtoContract]
internal sealed class RealizedInvestmentGainsSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.RealizedInvestmentGainsSummary>;
