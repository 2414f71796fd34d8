using likenakedobjects;
using ProtoBuf;
using LanlaToWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.InvestmentSummary;

[ProtoContract]
internal sealed class InvestmentSummaryForm : NakedVueForm<LanlaToWebdotNet.Model.InvestmentSummary>;
