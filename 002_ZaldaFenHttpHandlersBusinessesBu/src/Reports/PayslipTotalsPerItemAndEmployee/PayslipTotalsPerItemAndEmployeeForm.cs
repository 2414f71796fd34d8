/*
 * Empty class marked as a protobuf contract; everything it does as the payslip totals report form
 * comes from NakedVueForm, typed with that report model.
 */
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.PayslipTotalsPerItemAndEmployee
{
    [ProtoBuf.ProtoContract]
    internal sealed class PayslipTotalsPerItemAndEmployeeForm : NakedVueForm<Model.PayslipTotalsPerItemAndEmployee>
    {
    }
}
