using ProtoBuf;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InvestmentRevaluations;

/// <summary>The form of an investment revaluation.</summary>
[ProtoContract]
sealed class InvestmentRevaluationForm : NakedVueForm<InvestmentRevaluation>
{
}
