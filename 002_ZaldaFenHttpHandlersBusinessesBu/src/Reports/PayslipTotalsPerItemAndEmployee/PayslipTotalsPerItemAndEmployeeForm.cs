using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.APIs.Table;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Extensions;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.PayslipTotalsPerItemAndEmployee
{
    /// <summary>
    /// The model type alone drives this form; it adds no behaviour of its own.
    /// </summary>
    [ProtoBuf.ProtoContract]
    internal sealed class PayslipTotalsPerItemAndEmployeeForm : NakedVueForm<Model.PayslipTotalsPerItemAndEmployee>
    {
    }
}
