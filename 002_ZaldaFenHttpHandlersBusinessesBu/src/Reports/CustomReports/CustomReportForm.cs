/*
 * Gives a new custom report a default set of selected ledger fields. When the form has no Key (a
 * new report) and no selection yet, OnSource fills Select with four elements, each wrapping a
 * GeneralLedgerTransaction member found by name: Date, GeneralLedgerAccount, Debit and Credit.
 */
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomReports
{
  [ProtoContract]
  internal sealed class CustomReportForm : NakedVueForm<TwoAccountsWebdotNet.Model.CustomReport>
  {
    protected override void OnSource(TwoAccountsWebdotNet.Model.CustomReport form, TwoAccountsWebdotNet.Model.Object source)
    {
      // Both checks matter: a saved report being edited keeps its own selection, and a selection
      // the form already carries is never overwritten.
      if (!Key.HasValue && form.Select == null)
      {
        var ledgerTransaction = typeof(GeneralLedgerTransaction);

        form.Select = new[]
        {
          new TwoAccountsWebdotNet.Model.CustomReport.SelectElement
          {
            // Type.GetMember returns every member with that name; FirstOrDefault takes the first,
            // or null when none matches.
            SelectPrimaryField = new TwoAccountsWebdotNet.Model.MemberInfo(ledgerTransaction.GetMember("Date").FirstOrDefault())
          },
          new TwoAccountsWebdotNet.Model.CustomReport.SelectElement
          {
            SelectPrimaryField = new TwoAccountsWebdotNet.Model.MemberInfo(ledgerTransaction.GetMember("GeneralLedgerAccount").FirstOrDefault())
          },
          new TwoAccountsWebdotNet.Model.CustomReport.SelectElement
          {
            SelectPrimaryField = new TwoAccountsWebdotNet.Model.MemberInfo(ledgerTransaction.GetMember("Debit").FirstOrDefault())
          },
          new TwoAccountsWebdotNet.Model.CustomReport.SelectElement
          {
            SelectPrimaryField = new TwoAccountsWebdotNet.Model.MemberInfo(ledgerTransaction.GetMember("Credit").FirstOrDefault())
          }
        };
      }
    }
  }
}
