/*
 * A record holding a billable expense's disbursement status, a sales invoice key and an optional
 * write-off date.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete52;

[ProtoContract, Guid("e17906ec-8d86-4ebd-a98b-43d50dfba0e8")]
public class BillableExpense : Model.Object
{
    [ProtoMember(1)] public Model.BillableExpenseDisbursementStatus Status;
    [ProtoMember(2)] public Guid? SalesInvoice;
    [ProtoMember(3)] public DateTime? WriteOffDate;
}
