/*
 * Read-only view of an employee whose edit action opens EmployeeForm for the same file and key,
 * with attachments allowed.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Employees
{
    [ProtoContract]
    internal sealed class EmployeeView : NakedView<Employee>
    {
        protected override Form GetEditHandler() => new EmployeeForm { FileID = FileID, Key = Key };

        protected override bool CanHaveAttachments() => true;
    }
}
