using System;
using System.Linq;
using likenakedobjects;
using NakedObjects;
using ProtoBuf;
using LanlaToWebdotNet.Globalization;
using LanlaToWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.RealizedInvestmentGainsSummary;

[ProtoContract]
internal sealed class RealizedInvestmentGainsSummaryList : NakedObjectsWithAutomaticRows<LanlaToWebdotNet.Model.RealizedInvestmentGainsSummary>
{
    internal override string GetTitle() => Strings.RealizedInvestmentGainsLosses;

    protected override void OnGetNewButton() => Write(Strings.NewReport);

    [Default]
    [Center]
    [MinWidth]
    [WhitespaceNoWrap]
    public DateTime[] GetFromDate(LanlaToWebdotNet.Model.RealizedInvestmentGainsSummary[] rows) => rows.Select(x => x.FromDate).ToArray();

    [Default]
    [Center]
    [MinWidth]
    [WhitespaceNoWrap]
    public DateTime[] GetToDate(LanlaToWebdotNet.Model.RealizedInvestmentGainsSummary[] rows) => rows.Select(x => x.ToDate).ToArray();

    [Default]
    public string[] GetDescription(LanlaToWebdotNet.Model.RealizedInvestmentGainsSummary[] rows) => rows.Select(x => string.Empty).ToArray();
}
