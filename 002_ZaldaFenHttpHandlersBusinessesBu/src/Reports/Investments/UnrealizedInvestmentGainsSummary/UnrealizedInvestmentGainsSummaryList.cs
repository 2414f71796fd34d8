/*
 * Defines the protobuf-serializable list of saved unrealized investment gains summary reports,
 * with its title and new-report button text. Its columns come from the Get methods below. Each
 * method takes the full row array and returns one value per row, in the same order as the rows.
 */
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.UnrealizedInvestmentGainsSummary
{
    [ProtoContract]
    internal sealed class UnrealizedInvestmentGainsSummaryList : NakedObjectsWithAutomaticRows<Model.UnrealizedInvestmentGainsSummary>
    {
        internal override string GetTitle()
        {
            return Strings.UnrealizedInvestmentGainsLosses;
        }

        protected override void OnGetNewButton()
        {
            Write(Strings.NewReport);
        }

        [Default, Center, MinWidth, WhitespaceNoWrap]
        public System.DateTime[] GetFromDate(Model.UnrealizedInvestmentGainsSummary[] rows)
        {
            return rows.Select(x => x.FromDate).ToArray();
        }

        [Default, Center, MinWidth, WhitespaceNoWrap]
        public System.DateTime[] GetToDate(Model.UnrealizedInvestmentGainsSummary[] rows)
        {
            return rows.Select(x => x.ToDate).ToArray();
        }

        [Default]
        public string[] GetDescription(Model.UnrealizedInvestmentGainsSummary[] rows)
        {
            // The description column is always blank, with one empty string per row so the array
            // length matches the rows.
            return rows.Select(x => string.Empty).ToArray();
        }
    }
}
