/*
 * Edit form for an employee record, built on the generic Vue form for Employee, with image upload
 * turned on through CanHaveImage.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using SQLite;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Employees
{
    [ProtoContract]
    internal sealed class EmployeeForm : NakedVueForm<Employee>
    {
        protected override bool CanHaveImage() => true;
    }
}
