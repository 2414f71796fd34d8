/*
 * Declares a protobuf-serializable form handler for forecast profit and loss statements; its empty
 * body means all behavior comes from the generic NakedVueForm base.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using ProfitAndLossStatement = TwoAccountsWebdotNet.Model.ForecastProfitAndLossStatement;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ForecastProfitAndLossStatement
{
    [ProtoContract]
    internal sealed class ForecastProfitAndLossStatementForm : NakedVueForm<TwoAccountsWebdotNet.Model.ForecastProfitAndLossStatement>
    {
    }
}
