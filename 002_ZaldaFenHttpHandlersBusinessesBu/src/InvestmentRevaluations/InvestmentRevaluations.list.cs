/*
 * Defines the columns of the investment revaluation list. Each getter maps a batch of revaluations
 * to one value per row, in the same order. The date, reference and description columns copy fields
 * directly. The investments, divisions and unrealized-gains columns are derived by asking each
 * revaluation for its general ledger transactions against the current file's database.
 */
using System;
using System.Linq;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InvestmentRevaluations
{
    [ProtoContract(ImplicitFields=ImplicitFields.AllPublic)]
    [NamespaceEntry]
    [Title("InvestmentRevaluations")]
    [Guid("0f879b78-7f35-4bac-8744-7b6025a484e0")]
    internal sealed class InvestmentRevaluations : NakedObjectsWithAutomaticRows<InvestmentRevaluation>
    {
        [Default]
        [WarnIfFutureDate]
        [Center]
        [MinWidth]
        [WhitespaceNoWrap]
        [Guid("77f848ba-3269-4bea-9844-decad2ec0b1c")]
        public DateTime[] GetDate(InvestmentRevaluation[] rows)
        {
            return rows.Select(x => x.Date).ToArray();
        }

        [PaddedSorting]
		[WarnIfNotUnique]
        [Guid("81597989-6678-4871-9320-84ec2f06dc96")]
        public string[] GetReference(InvestmentRevaluation[] rows)
        {
            return rows.Select(x => x.Reference).ToArray();
        }

        [Default]
        [Guid("2a7fb6a1-d4c9-4d61-af52-13bd28b73c4d")]
        public string[] GetDescription(InvestmentRevaluation[] rows)
        {
            return rows.Select(x => x.Description).ToArray();
        }

        [Guid("f71d0d8b-f266-4b19-9ffa-ce6d35af910c")]
        public string[] GetInvestments(InvestmentRevaluation[] rows)
        {
            // Each row recomputes its ledger transactions, so the cost grows with the number of
            // rows times the number of transactions per revaluation.
            var database = ApplicationData.Get(FileID);
            // Distinct investments are formatted by code and name and joined with a comma and
            // space. A revaluation touching no investment gives an empty string.
            return rows.Select(x => string.Join(", ", x.GetGeneralLedgerTransactions(database).Where(a => a.Investment != null).Select(b => b.Investment).Distinct().Select(e => e.GetCodeAndName()))).ToArray();
        }

        [Guid("d754e27d-50c1-4b65-8cbf-6c27d7e0745e")]
        public string[] GetDivisions(InvestmentRevaluation[] rows)
        {
            var database = ApplicationData.Get(FileID);
            // Follows the same pattern as the investments column, but collects distinct divisions
            // by name; rows with no division yield an empty string.
            return rows.Select(x => string.Join(", ", x.GetGeneralLedgerTransactions(database).Where(a => a.Division != null).Select(b => b.Division).Distinct().Select(e => e.Name))).ToArray();
        }

        [Bold]
        [Default]
        [Right]
        [Sum]
        [Guid("4e3c02df-6730-44a5-b77b-fc70dba1f44e")]
        public Tuple<decimal, Currency>[] GetUnrealizedGains(InvestmentRevaluation[] rows)
        {
            var database = ApplicationData.Get(FileID);
            var baseCurrency = database.Single<BaseCurrency>();
            // The unrealized gains account is looked up once and matched by Key against each
            // transaction's ledger account.
            var unrealizedGains = database.Single<ProfitAndLossStatementUnrealizedInvestmentGainsLosses>();
            // Sums the base amounts posted to that account and negates the result. For example,
            // postings of -100 and -50 show as a gain of 150. Every value is paired with the base
            // currency for the Sum column.
            return rows.Select(x => new Tuple<decimal, Currency>(x.GetGeneralLedgerTransactions(database).Where(a => a.GeneralLedgerAccount.Key == unrealizedGains.Key).Sum(b => b.BaseAmount) * -1, baseCurrency)).ToArray();
        }
    }
}
