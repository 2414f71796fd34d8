/*
 * Each step takes a read-only view of the data file, edits or creates objects in memory, and
 * returns only the objects it created or changed. Upgrade145 and Upgrade148 clear item references
 * on transaction lines. Upgrade146 rebuilds old sales and purchase items as non-inventory items
 * under their old keys, and Upgrade149 tags flagged balance sheet accounts with the bank-account
 * control type. Upgrade150 swaps control-account keys on lines for the subsidiary key held in a
 * side field. Upgrade151 then turns lines whose account now holds a sales or purchase invoice key
 * into an invoice reference plus that invoice's customer or supplier. The steps share no state;
 * each builds its own lookups from the database it is given.
 */
using System.Collections.Immutable;
using SQLite;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Model.Obsolete;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete24;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete25;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete33;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete36;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete43;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete76;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete67;

namespace TwoAccountsWebdotNet;

public static partial class Upgrade
{
    #region Upgrade145

    /// <summary>
    /// Collects the keys of every SalesInvoiceItem24 and PurchaseInvoiceItem24, then nulls any line
    /// Item that points at one of them across payments, receipts, expense claims and all sales and
    /// purchase documents. Only documents where at least one line was cleared are returned.
    /// </summary>
    static IEnumerable<Model.Object> Upgrade145(ReadOnlyDatabase objects, string fileId)
    {
        // remove items
        var obsoleteItems = new HashSet<Guid>();
        // The HashSet makes duplicate keys harmless and keeps each per-line check cheap. ToArray
        // takes a snapshot of each query before any object is edited.
        foreach (var invoiceItem in objects.OfType<SalesInvoiceItem24>().ToArray())
            obsoleteItems.Add(invoiceItem.Key);
        foreach (var invoiceItem in objects.OfType<PurchaseInvoiceItem24>().ToArray())
            obsoleteItems.Add(invoiceItem.Key);

        // Returns true only if it cleared at least one reference. A null array, null lines and
        // lines with no Item are skipped, so for lines [A, null, B] where only B's Item is in the
        // set, it clears B and returns true.
        Func<TransactionLine[], bool> removeObsoleteItems
            = lines =>
              {
                  var changed = false;
                  if (lines != null)
                  {
                      foreach (var line in lines)
                      {
                          if (line != null && line.Item.HasValue && obsoleteItems.Contains(line.Item.Value))
                          {
                              changed = true;
                              line.Item = null;
                          }
                      }
                  }
                  return changed;
              };
        // Each document type is scanned separately. A document is added at most once, because the
        // helper reports one flag for its whole line array.
        var objectsChanged = new List<Model.Object>();
        foreach (var payment in objects.OfType<Payment33>().ToArray())
        {
            if (removeObsoleteItems(payment.Lines))
                objectsChanged.Add(payment);
        }
        foreach (var receipt in objects.OfType<Receipt33>().ToArray())
        {
            if (removeObsoleteItems(receipt.Lines))
                objectsChanged.Add(receipt);
        }
        foreach (var claim in objects.OfType<ExpenseClaim>().ToArray())
        {
            // Expense claims are cleaned through their Obsolete_Lines2 array.
            if (removeObsoleteItems(claim.Obsolete_Lines2))
                objectsChanged.Add(claim);
        }
        foreach (var invoice in objects.OfType<SalesInvoice>().ToArray())
        {
            if (removeObsoleteItems(invoice.Obsolete_Lines))
                objectsChanged.Add(invoice);
        }
        foreach (var creditNote in objects.OfType<CreditNote>().ToArray())
        {
            if (removeObsoleteItems(creditNote.Obsolete_Lines))
                objectsChanged.Add(creditNote);
        }
        foreach (var salesQuote in objects.OfType<SalesQuote>().ToArray())
        {
            if (removeObsoleteItems(salesQuote.Obsolete_Lines))
                objectsChanged.Add(salesQuote);
        }
        foreach (var salesOrder in objects.OfType<SalesOrder>().ToArray())
        {
            if (removeObsoleteItems(salesOrder.Obsolete_Lines))
                objectsChanged.Add(salesOrder);
        }
        foreach (var deliveryNote in objects.OfType<DeliveryNote>().ToArray())
        {
            if (removeObsoleteItems(deliveryNote.Obsolete_Lines))
                objectsChanged.Add(deliveryNote);
        }
        foreach (var invoice in objects.OfType<PurchaseInvoice>().ToArray())
        {
            if (removeObsoleteItems(invoice.Obsolete_Lines))
                objectsChanged.Add(invoice);
        }
        foreach (var debitNote in objects.OfType<DebitNote>().ToArray())
        {
            if (removeObsoleteItems(debitNote.Obsolete_Lines))
                objectsChanged.Add(debitNote);
        }
        foreach (var purchaseOrder in objects.OfType<PurchaseOrder>().ToArray())
        {
            if (removeObsoleteItems(purchaseOrder.Obsolete_Lines))
                objectsChanged.Add(purchaseOrder);
        }

        return objectsChanged;
    }

    #endregion

    #region Upgrade146

    /// <summary>
    /// Creates one NonInventoryItem for each SalesInvoiceItem25 and each PurchaseInvoiceItem25,
    /// carrying over the old Key so existing references by key point at the new item. It returns
    /// the new items together with any custom fields it retargeted.
    /// </summary>
    static IEnumerable<Model.Object> Upgrade146(ReadOnlyDatabase objects, string fileId)
    {
        var results = new List<Model.Object>();
        foreach (var oldItem in objects.OfType<SalesInvoiceItem25>().ToArray())
        {
            // Sales items fill the selling side: AccountID becomes WhenSold, UnitPrice becomes the
            // default sales price and TaxCode becomes DefaultTaxCode. A null UnitPrice becomes 0
            // through GetValueOrDefault.
            var item = new NonInventoryItem
            {
                Code = oldItem.Code,
                CustomFields = oldItem.CustomFields,
                DefaultLineDescription = oldItem.Description,
                Inactive = oldItem.Inactive,
                WhenSold = oldItem.AccountID,
                DefaultSalesUnitPrice = oldItem.UnitPrice.GetValueOrDefault(),
                DefaultTaxCode = oldItem.TaxCode,
                Obsolete_Division = oldItem.TrackingCode,
                Name = oldItem.Name,
                Key = oldItem.Key
            };

            results.Add(item);
        }
        foreach (var oldItem in objects.OfType<PurchaseInvoiceItem25>().ToArray())
        {
            // Purchase items fill the buying side instead: WhenPurchased, DefaultPurchaseUnitPrice
            // and Obsolete_PurchaseTaxCode. A converted item therefore carries defaults only for
            // the direction its source item had.
            var item = new NonInventoryItem
            {
                Code = oldItem.Code,
                CustomFields = oldItem.CustomFields,
                DefaultLineDescription = oldItem.Description,
                Inactive = oldItem.Inactive,
                WhenPurchased = oldItem.AccountID,
                DefaultPurchaseUnitPrice = oldItem.UnitPrice.GetValueOrDefault(),
                Obsolete_PurchaseTaxCode = oldItem.TaxCode,
                Obsolete_Division = oldItem.TrackingCode,
                Name = oldItem.Name,
                Key = oldItem.Key
            };

            results.Add(item);
        }

        // Custom fields whose form type was either old item type are moved to the NonInventoryItem
        // form type. This keeps them attached to the converted items, whose CustomFields values
        // were copied across above.
        foreach (var field in objects.OfType<CustomField>().Where(x => x.Obsolete_FormType == Model.Object.GetGuidByType(typeof(SalesInvoiceItem25)) || x.Obsolete_FormType == Model.Object.GetGuidByType(typeof(PurchaseInvoiceItem25))).ToArray())
        {
            field.Obsolete_FormType = Model.Object.GetGuidByType(typeof(NonInventoryItem));
            results.Add(field);
        }

        return results;
    }

    #endregion

    #region Upgrade147

    /// <summary>
    /// This step changes nothing and returns null rather than an empty list.
    /// </summary>
    static IEnumerable<Model.Object> Upgrade147(ReadOnlyDatabase objects, string fileId)
    {
        return null;
    }

    #endregion

    #region Upgrade148

    /// <summary>
    /// For every journal entry, moves each line's Item into Obsolete_Item and clears Item. Only
    /// entries where some line had an Item are returned.
    /// </summary>
    static IEnumerable<Model.Object> Upgrade148(ReadOnlyDatabase objects, string fileId)
    {
        var objectsChanged = new List<Model.Object>();
        foreach (var journalEntry in objects.OfType<JournalEntry>().Where(x => x.Obsolete_Lines != null).ToArray())
        {
            bool modified = false;
            foreach (var line in journalEntry.Obsolete_Lines)
            {
                if (line != null && line.Item.HasValue)
                {
                    modified = true;
                    // Item.Value is read here before Item is nulled on the next line; swapping the
                    // two assignments would store nothing.
                    line.Obsolete_Item = line.Item.Value;
                    line.Item = null;
                }
            }
            if (modified)
                objectsChanged.Add(journalEntry);
        }
        return objectsChanged;
    }
    #endregion

    #region Upgrade149

    /// <summary>
    /// Every balance sheet account still flagged Obsolete_ControlAccount gets the BankAccounts
    /// control type and is returned. Accounts are matched by the flag alone, whatever control type
    /// they held before, and unflagged accounts are left alone.
    /// </summary>
    static IEnumerable<Model.Object> Upgrade149(ReadOnlyDatabase objects, string fileId)
    {
        var results = new List<Model.Object>();
        foreach (var controlAccount in objects.OfType<BalanceSheetAccount>().Where(x => x.Obsolete_ControlAccount).ToArray())
        {
            controlAccount.Obsolete_ControlAccountType = ControlAccountType.BankAccounts;
            results.Add(controlAccount);
        }
        return results;
    }

    #endregion

    #region Upgrade150
    /// <summary>
    /// Rewrites lines that still point at a built-in control account. Account takes the matching
    /// subsidiary key from the line's side field, and the control account key is saved in
    /// Obsolete_Account.
    /// </summary>
    static IEnumerable<Model.Object> Upgrade150(ReadOnlyDatabase objects, string fileId)
    {
        Func<TransactionLine[], bool> replaceControlAccounts
            = lines =>
        {
            var changed = false;
            if (lines != null)
            {
                foreach (var line in lines)
                {
                    // A line that already has Obsolete_Account set is skipped, so a line rewritten
                    // here is not rewritten again on a later pass. Example: Account =
                    // AccountsPayable with Obsolete_PurchaseInvoice = P becomes Account = P and
                    // Obsolete_Account = AccountsPayable.
                    if (line != null && !line.Obsolete_Account.HasValue)
                    {
                        if (line.Account == AccountKeys.InventoryOnHand)
                        {
                            changed = true;
                            // Obsolete_Account has to be set before Account is overwritten,
                            // because it copies the current control account key.
                            line.Obsolete_Account = line.Account;
                            line.Account = line.Obsolete_InventoryItem;
                        }
                        else if (line.Account == AccountKeys.AccountsPayable)
                        {
                            changed = true;
                            line.Obsolete_Account = line.Account;
                            line.Account = line.Obsolete_PurchaseInvoice;
                        }
                        else if (line.Account == AccountKeys.AccountsReceivable)
                        {
                            changed = true;
                            line.Obsolete_Account = line.Account;
                            line.Account = line.Obsolete_SalesInvoice;
                        }
                        else if (line.Account == AccountKeys.BillableExpensesAssetAccount)
                        {
                            // Billable expense lines keep their account. Only the customer is
                            // copied into BillableExpenseCustomer, and Obsolete_Account is left
                            // unset.
                            changed = true;
                            line.BillableExpenseCustomer = line.Obsolete_Customer;
                        }
                        else if (line.Account == AccountKeys.CapitalAccounts)
                        {
                            changed = true;
                            line.Obsolete_Account = line.Account;
                            line.Account = line.Obsolete_Member;
                        }
                        else if (line.Account == AccountKeys.Obsolete_CustomerCredits)
                        {
                            changed = true;
                            line.Obsolete_Account = line.Account;
                            line.Account = line.Obsolete_Customer;
                        }
                        else if (line.Account == AccountKeys.EmployeeClearingAccount)
                        {
                            changed = true;
                            line.Obsolete_Account = line.Account;
                            line.Account = line.Obsolete_Employee;
                        }
                        else if (line.Account == AccountKeys.ExpenseClaims)
                        {
                            changed = true;
                            line.Obsolete_Account = line.Account;
                            line.Account = line.Obsolete_ExpenseClaimPayer;
                        }
                        else if (line.Account == AccountKeys.FixedAssets)
                        {
                            changed = true;
                            line.Obsolete_Account = line.Account;
                            line.Account = line.Obsolete_FixedAsset;
                        }
                        else if (line.Account == AccountKeys.IntangibleAssets)
                        {
                            changed = true;
                            line.Obsolete_Account = line.Account;
                            line.Account = line.Obsolete_IntangibleAsset;
                        }
                        else if (line.Account == AccountKeys.Obsolete_SupplierCredits)
                        {
                            changed = true;
                            line.Obsolete_Account = line.Account;
                            line.Account = line.Obsolete_Supplier;
                        }
                    }
                }
            }
            return changed;
        };
        // Compared with Upgrade145, journal entries are scanned here, while quotes, orders,
        // delivery notes and purchase orders are not.
        var objectsChanged = new List<Model.Object>();
        foreach (var payment in objects.OfType<Payment33>().ToArray())
        {
            if (replaceControlAccounts(payment.Lines))
                objectsChanged.Add(payment);
        }
        foreach (var receipt in objects.OfType<Receipt33>().ToArray())
        {
            if (replaceControlAccounts(receipt.Lines))
                objectsChanged.Add(receipt);
        }
        foreach (var claim in objects.OfType<ExpenseClaim>().ToArray())
        {
            if (replaceControlAccounts(claim.Obsolete_Lines2))
                objectsChanged.Add(claim);
        }
        foreach (var invoice in objects.OfType<SalesInvoice>().ToArray())
        {
            if (replaceControlAccounts(invoice.Obsolete_Lines))
                objectsChanged.Add(invoice);
        }
        foreach (var creditNote in objects.OfType<CreditNote>().ToArray())
        {
            if (replaceControlAccounts(creditNote.Obsolete_Lines))
                objectsChanged.Add(creditNote);
        }
        foreach (var invoice in objects.OfType<PurchaseInvoice>().ToArray())
        {
            if (replaceControlAccounts(invoice.Obsolete_Lines))
                objectsChanged.Add(invoice);
        }
        foreach (var debitNote in objects.OfType<DebitNote>().ToArray())
        {
            if (replaceControlAccounts(debitNote.Obsolete_Lines))
                objectsChanged.Add(debitNote);
        }
        foreach (var journalEntry in objects.OfType<JournalEntry>().ToArray())
        {
            if (replaceControlAccounts(journalEntry.Obsolete_Lines))
                objectsChanged.Add(journalEntry);
        }
        return objectsChanged;
    }
    #endregion

    #region Upgrade151
    /// <summary>
    /// Turns lines whose Account holds an invoice key, such as receivable and payable lines after
    /// Upgrade150, into an Invoice reference. Account is then set to that invoice's Customer or
    /// Supplier. Bank rules that used the old customer and supplier credit accounts are also
    /// remapped.
    /// </summary>
    static IEnumerable<Model.Object> Upgrade151(ReadOnlyDatabase objects, string fileId)
    {
        // Sales and purchase invoices are indexed by key for lookup. ToDictionary throws if two
        // invoices of the same type share a key.
        var salesInvoices = objects.OfType<SalesInvoice>().ToDictionary(x => x.Key);
        var purchaseInvoices = objects.OfType<PurchaseInvoice>().ToDictionary(x => x.Key);

        Func<TransactionLine[], bool> convertLines
            = lines =>
              {
                  var changed = false;
                  if (lines != null)
                  {
                      foreach (var line in lines)
                      {
                          if (line != null && line.Account != null)
                          {
                              // Sales invoices are checked first, so a key found in both
                              // dictionaries is treated as a sales invoice. Example: Account = S,
                              // a sales invoice for customer C, becomes Invoice = S and Account =
                              // C.
                              if (salesInvoices.ContainsKey(line.Account.Value))
                              {
                                  changed = true;
                                  // Invoice is set before Account is overwritten, because it
                                  // copies the invoice key out of Account.
                                  line.Invoice = line.Account;
                                  line.Account = salesInvoices[line.Account.Value].Customer;
                              }
                              else if (purchaseInvoices.ContainsKey(line.Account.Value))
                              {
                                  changed = true;
                                  line.Invoice = line.Account;
                                  line.Account = purchaseInvoices[line.Account.Value].Supplier;
                              }
                          }
                      }
                  }
                  return changed;
              };
        // Only payments, receipts, expense claims and journal entries have their lines converted
        // here.
        var objectsChanged = new List<Model.Object>();
        foreach (var payment in objects.OfType<Payment33>().ToArray())
        {
            if (convertLines(payment.Lines))
                objectsChanged.Add(payment);
        }
        foreach (var receipt in objects.OfType<Receipt33>().ToArray())
        {
            if (convertLines(receipt.Lines))
                objectsChanged.Add(receipt);
        }
        foreach (var claim in objects.OfType<ExpenseClaim>().ToArray())
        {
            if (convertLines(claim.Obsolete_Lines2))
                objectsChanged.Add(claim);
        }
        foreach (var journalEntry in objects.OfType<JournalEntry>().ToArray())
        {
            if (convertLines(journalEntry.Obsolete_Lines))
                objectsChanged.Add(journalEntry);
        }
        // Bank rules using the old customer credits account now point at AccountsReceivable, and
        // those using the old supplier credits account point at AccountsPayable. Other rules are
        // not returned.
        foreach (var bankRule in objects.OfType<BankRule>().ToArray())
        {
            if (bankRule.Obsolete_GeneralLedgerAccount == AccountKeys.Obsolete_CustomerCredits)
            {
                bankRule.Obsolete_GeneralLedgerAccount = AccountKeys.AccountsReceivable;
                objectsChanged.Add(bankRule);
            }
            else if (bankRule.Obsolete_GeneralLedgerAccount == AccountKeys.Obsolete_SupplierCredits)
            {
                bankRule.Obsolete_GeneralLedgerAccount = AccountKeys.AccountsPayable;
                objectsChanged.Add(bankRule);
            }
        }
        return objectsChanged;
    }
    #endregion

}
