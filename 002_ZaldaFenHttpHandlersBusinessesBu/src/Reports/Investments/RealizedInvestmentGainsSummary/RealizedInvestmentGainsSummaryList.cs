/*
 * Lists the saved realized investment gains reports for one file, with from date, to date and
 * description columns. Each Get method receives the rows and returns one value per row in the same
 * order. The new button is labelled as a new report.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.RealizedInvestmentGainsSummary;

[ProtoContract]
internal sealed class RealizedInvestmentGainsSummaryList : NakedObjectsWithAutomaticRows<TwoAccountsWebdotNet.Model.RealizedInvestmentGainsSummary>
{
    internal override string GetTitle() => Strings.RealizedInvestmentGainsLosses;

    protected override void OnGetNewButton() => Write(Strings.NewReport);

    [Default]
    [Center]
    [MinWidth]
    [WhitespaceNoWrap]
    public DateTime[] GetFromDate(TwoAccountsWebdotNet.Model.RealizedInvestmentGainsSummary[] rows) => rows.Select(x => x.FromDate).ToArray();

    [Default]
    [Center]
    [MinWidth]
    [WhitespaceNoWrap]
    public DateTime[] GetToDate(TwoAccountsWebdotNet.Model.RealizedInvestmentGainsSummary[] rows) => rows.Select(x => x.ToDate).ToArray();

    [Default]
    public string[] GetDescription(TwoAccountsWebdotNet.Model.RealizedInvestmentGainsSummary[] rows) => rows.Select(x => string.Empty).ToArray();
}
