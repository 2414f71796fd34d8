/*
 * Turns billable expense details stored on old document lines into separate billable expense
 * records, and moves sales invoice lines off the invoiced billable expenses account. Upgrade120
 * reads payments, receipts, journal entries, expense claims and purchase invoices and returns only
 * new records; it leaves the documents unchanged. Upgrade121 edits sales invoice lines and returns
 * only the invoices it changed. Both methods read from the given database and build a fresh result
 * list, and neither uses fileId.
 */
using Tfs = TwoAccountsWebdotNet.Model.Master.FinancialStatement;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete76;
using TAccount = TwoAccountsWebdotNet.Model.Obsolete.Obsolete28.Account;
using TBillableExpense = TwoAccountsWebdotNet.Model.Obsolete.Obsolete52.BillableExpense;
using TLine = TwoAccountsWebdotNet.Model.Obsolete.Obsolete36.SalesInvoiceLine;
using TArchivedPayment = TwoAccountsWebdotNet.Model.Obsolete.Obsolete33.Payment33;
using TPayment = TwoAccountsWebdotNet.Model.Obsolete.Obsolete16.UnclearedPayment16;
using TArchivedReceipt = TwoAccountsWebdotNet.Model.Obsolete.Obsolete33.Receipt33;
using TReceipt = TwoAccountsWebdotNet.Model.Obsolete.Obsolete16.UnclearedReceipt16;

namespace TwoAccountsWebdotNet;
public static partial class Upgrade
{
    static IEnumerable<Model.Object> Upgrade120(
        ReadOnlyDatabase objects,
        string fileId)
    {
        // Collects the new records; it stays empty when no line qualifies, so the result is then
        // an empty sequence.
        var list = new List<Model.Object>();
        // A line qualifies only if it is posted to the billable expenses asset account, names a
        // billable expense, and has a disbursement status other than Unknown; for example, an
        // asset-account line with status Unknown is skipped. Documents with null line lists are
        // filtered out first. The new record takes its key from the line's billable expense value,
        // so it keeps the identity the line pointed to.
        foreach (var line in objects.OfType<TArchivedPayment>().Where(x => x.Lines is not null).SelectMany(x => x.Lines!).Where(x => x.Account == Model.Master.AccountKeys.BillableExpensesAssetAccount && x.Obsolete_BillableExpense is not null && x.Obsolete_DisbursementStatus != BillableExpenseDisbursementStatus.Unknown).ToArray())
            list.Add(new TBillableExpense { Key = line.Obsolete_BillableExpense!.Value, Status = line.Obsolete_DisbursementStatus, SalesInvoice = line.Obsolete_DisbursementSalesInvoice, WriteOffDate = line.Obsolete_DisbursementWriteOffDate });
        // The same rule applies to uncleared payments.
        foreach (var line in objects.OfType<TPayment>().Where(x => x.Lines is not null).SelectMany(x => x.Lines!).Where(x => x.Account == Model.Master.AccountKeys.BillableExpensesAssetAccount && x.Obsolete_BillableExpense is not null && x.Obsolete_DisbursementStatus != BillableExpenseDisbursementStatus.Unknown).ToArray())
            list.Add(new TBillableExpense { Key = line.Obsolete_BillableExpense!.Value, Status = line.Obsolete_DisbursementStatus, SalesInvoice = line.Obsolete_DisbursementSalesInvoice, WriteOffDate = line.Obsolete_DisbursementWriteOffDate });
        // The same rule applies to archived receipts.
        foreach (var line in objects.OfType<TArchivedReceipt>().Where(x => x.Lines is not null).SelectMany(x => x.Lines!).Where(x => x.Account == Model.Master.AccountKeys.BillableExpensesAssetAccount && x.Obsolete_BillableExpense is not null && x.Obsolete_DisbursementStatus != BillableExpenseDisbursementStatus.Unknown).ToArray())
            list.Add(new TBillableExpense { Key = line.Obsolete_BillableExpense!.Value, Status = line.Obsolete_DisbursementStatus, SalesInvoice = line.Obsolete_DisbursementSalesInvoice, WriteOffDate = line.Obsolete_DisbursementWriteOffDate });
        foreach (var line in objects.OfType<TReceipt>().Where(x => x.Lines is not null).SelectMany(x => x.Lines!).Where(x => x.Account == Model.Master.AccountKeys.BillableExpensesAssetAccount && x.Obsolete_BillableExpense is not null && x.Obsolete_DisbursementStatus != BillableExpenseDisbursementStatus.Unknown).ToArray())
            list.Add(new TBillableExpense { Key = line.Obsolete_BillableExpense!.Value, Status = line.Obsolete_DisbursementStatus, SalesInvoice = line.Obsolete_DisbursementSalesInvoice, WriteOffDate = line.Obsolete_DisbursementWriteOffDate });
        // Journal entries keep these details on Obsolete_Lines, so that list is flattened instead
        // of Lines.
        foreach (var line in objects.OfType<JournalEntry>().Where(x => x.Obsolete_Lines is not null).SelectMany(x => x.Obsolete_Lines!).Where(x => x.Account == Model.Master.AccountKeys.BillableExpensesAssetAccount && x.Obsolete_BillableExpense is not null && x.Obsolete_DisbursementStatus != BillableExpenseDisbursementStatus.Unknown).ToArray())
            list.Add(new TBillableExpense { Key = line.Obsolete_BillableExpense!.Value, Status = line.Obsolete_DisbursementStatus, SalesInvoice = line.Obsolete_DisbursementSalesInvoice, WriteOffDate = line.Obsolete_DisbursementWriteOffDate });
        // Expense claim lines are read from Obsolete_Lines2.
        foreach (var line in objects.OfType<ExpenseClaim>().Where(x => x.Obsolete_Lines2 is not null).SelectMany(x => x.Obsolete_Lines2!).Where(x => x.Account == Model.Master.AccountKeys.BillableExpensesAssetAccount && x.Obsolete_BillableExpense is not null && x.Obsolete_DisbursementStatus != BillableExpenseDisbursementStatus.Unknown).ToArray())
            list.Add(new TBillableExpense { Key = line.Obsolete_BillableExpense!.Value, Status = line.Obsolete_DisbursementStatus, SalesInvoice = line.Obsolete_DisbursementSalesInvoice, WriteOffDate = line.Obsolete_DisbursementWriteOffDate });
        foreach (var line in objects.OfType<PurchaseInvoice>().Where(x => x.Obsolete_Lines is not null).SelectMany(x => x.Obsolete_Lines!).Where(x => x.Account == Model.Master.AccountKeys.BillableExpensesAssetAccount && x.Obsolete_BillableExpense is not null && x.Obsolete_DisbursementStatus != BillableExpenseDisbursementStatus.Unknown).ToArray())
            list.Add(new TBillableExpense { Key = line.Obsolete_BillableExpense!.Value, Status = line.Obsolete_DisbursementStatus, SalesInvoice = line.Obsolete_DisbursementSalesInvoice, WriteOffDate = line.Obsolete_DisbursementWriteOffDate });
        // Each qualifying line adds its own record, so lines in different documents that name the
        // same billable expense give several records with one key.
        return list;
    }

    static IEnumerable<Model.Object> Upgrade121(
        ReadOnlyDatabase objects,
        string fileId)
    {
        var list = new List<Model.Object>();
        // Invoices with null Lines are skipped, which makes the later non-null assertion on Lines
        // hold.
        foreach (var item in objects.OfType<SalesInvoice>().Where(x => x.Lines is not null).ToArray())
        {
            // Uses one flag per invoice, so an invoice with several moved lines is still added
            // only once.
            var modified = false;
            foreach (var line in item.Lines!)
            {
                // Only lines on exactly the invoiced account are changed. Lines on any other
                // account, including ones already on the asset account, are left as they are.
                if (line.Account == Model.Master.AccountKeys.BillableExpensesInvoiced)
                {
                    modified = true;
                    // For example, an invoice with lines on sales, invoiced and invoiced accounts
                    // ends up with sales, asset and asset accounts, and it is returned once.
                    line.Account = Model.Master.AccountKeys.BillableExpensesAssetAccount;
                }
            }
            // Invoices that had no matching line are left out of the result.
            if (modified)
            {
                list.Add(item);
            }
        }
        return list;
    }
}
