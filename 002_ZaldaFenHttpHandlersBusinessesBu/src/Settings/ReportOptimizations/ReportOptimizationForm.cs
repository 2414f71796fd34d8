using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

/// <summary>The form of a report optimization: its period and options, its rows and their figures.</summary>
[ProtoContract]
sealed class ReportOptimizationForm : NakedVueForm<TwoAccountsWebdotNet.Model.ReportOptimization2>
{
}
