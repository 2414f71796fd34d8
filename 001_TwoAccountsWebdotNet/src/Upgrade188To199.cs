/*
 * Moves stored records through a run of format steps. Each step is a static method that reads the
 * whole read-only database, edits matching objects in place or builds new ones, and returns every
 * object it touched or created in a list. Every in-place edit is followed by adding that object,
 * so the list holds all of a step's changes. The steps assume they run in ascending order.
 * Upgrade188 flags the balance sheet accounts that Upgrade189 must skip and zeroes quantities that
 * Upgrade193 would otherwise wrap. Upgrade196 fills the old reference field that Upgrade199 reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete43;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete66;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        /// <summary>
        /// For each kind of record whose starting balance flag is not set, moves the value in the
        /// second starting balance field into the first and zeroes the second, so the amount ends
        /// up in one place. Records whose second field is already zero are left out of the result.
        /// Customers and suppliers also qualify with the flag set when their balance type is
        /// PaidInAdvance or AmountToPay respectively.
        /// </summary>
        static IEnumerable<Model.Object> Upgrade188(ReadOnlyDatabase objects,
                                                         string fileId)
        {
            var changes = new List<Model.Object>();

            foreach (var obj in objects.OfType<Model.BalanceSheetAccount>().Where(x => !x.Obsolete_HasStartingBalance))
            {
                if (obj.Obsolete_StartingBalance2 != 0)
                {
                    // Marks the account as already moved, because Upgrade189 skips flagged
                    // accounts. Without the mark, an account with StartingBalance2 of 500 would
                    // leave here with StartingBalance 500 and StartingBalance2 0, and Upgrade189
                    // would copy the 500 straight back into StartingBalance2.
                    obj.Obsolete_DoNotReverse = true;
                    obj.Obsolete_StartingBalance = obj.Obsolete_StartingBalance2;
                    obj.Obsolete_StartingBalance2 = 0;
                    changes.Add(obj);
                }
            }

#pragma warning disable 0618
            // Same move for the built-in account type, but the do-not-reverse flag is not set on
            // these.
            foreach (var obj in objects.OfType<Model.Obsolete.Obsolete63.BalanceSheetBuiltInAccount>().Where(x => !x.Obsolete_HasStartingBalance))
            {
                if (obj.Obsolete_StartingBalance2 != 0)
                {
                    obj.Obsolete_StartingBalance = obj.Obsolete_StartingBalance2;
                    obj.Obsolete_StartingBalance2 = 0;
                    changes.Add(obj);
                }
            }
#pragma warning restore 0618

            // Unlike the other kinds, a customer with the starting balance flag set still
            // qualifies when its balance type is PaidInAdvance; only the amount moves, and the
            // type is left as it was.
            foreach (var obj in objects.OfType<Model.Customer>().Where(x => !x.Obsolete_HasStartingBalance || x.Obsolete_StartingBalanceType == Model.Enums.StartingBalanceType.PaidInAdvance))
            {
                if (obj.Obsolete_StartingBalance2 != 0)
                {
                    obj.Obsolete_StartingBalance = obj.Obsolete_StartingBalance2;
                    obj.Obsolete_StartingBalance2 = 0;
                    changes.Add(obj);
                }
            }

            // Suppliers follow the customer rule, with AmountToPay as the balance type that
            // qualifies despite the flag.
            foreach (var obj in objects.OfType<Model.Supplier>().Where(x => !x.Obsolete_HasStartingBalance || x.Obsolete_StartingBalanceType == Model.Enums.StartingBalanceType.AmountToPay))
            {
                if (obj.Obsolete_StartingBalance2 != 0)
                {
                    obj.Obsolete_StartingBalance = obj.Obsolete_StartingBalance2;
                    obj.Obsolete_StartingBalance2 = 0;
                    changes.Add(obj);
                }
            }

            foreach (var obj in objects.OfType<Model.BankOrCashAccount>().Where(x => !x.Obsolete_HasStartingBalance))
            {
                if (obj.Obsolete_StartingBalance2 != 0)
                {
                    obj.Obsolete_StartingBalance = obj.Obsolete_StartingBalance2;
                    obj.Obsolete_StartingBalance2 = 0;
                    changes.Add(obj);
                }
            }

#pragma warning disable 0618
            // This older cash account type keeps its amount in StartingBalance rather than in a
            // second obsolete field, so that is the field moved and zeroed.
            foreach (var obj in objects.OfType<Model.Obsolete.Obsolete78.CashAccount>().Where(x => !x.Obsolete_HasStartingBalance))
            {
                if (obj.StartingBalance != 0)
                {
                    obj.Obsolete_StartingBalance = obj.StartingBalance;
                    obj.StartingBalance = 0;
                    changes.Add(obj);
                }
            }
#pragma warning restore 0618

            foreach (var obj in objects.OfType<Model.FixedAsset>().Where(x => !x.Obsolete_HasStartingBalance))
            {
                // A nonzero value in either field moves both. An asset with cost 1000 and
                // depreciation 0 ends with cost 1000, depreciation 0, and both second fields zero.
                if (obj.Obsolete_StartingBalanceAcquisitionCost2 != 0 ||
                    obj.Obsolete_StartingBalanceAccumulatedDepreciation2 != 0)
                {
                    obj.Obsolete_StartingBalanceCost = obj.Obsolete_StartingBalanceAcquisitionCost2;
                    obj.Obsolete_StartingBalanceAccumulatedDepreciation = obj.Obsolete_StartingBalanceAccumulatedDepreciation2;
                    obj.Obsolete_StartingBalanceAcquisitionCost2 = 0;
                    obj.Obsolete_StartingBalanceAccumulatedDepreciation2 = 0;
                    changes.Add(obj);
                }
            }

            foreach (var obj in objects.OfType<Model.IntangibleAsset>().Where(x => !x.Obsolete_HasStartingBalance))
            {
                // The second starting balance goes into the cost field, and as with fixed assets a
                // nonzero value in either field moves the pair.
                if (obj.Obsolete_StartingBalance2 != 0 ||
                    obj.Obsolete_StartingBalanceAccumulatedAmortization2 != 0)
                {
                    obj.Obsolete_StartingBalanceCost = obj.Obsolete_StartingBalance2;
                    obj.Obsolete_StartingBalanceAccumulatedAmortization = obj.Obsolete_StartingBalanceAccumulatedAmortization2;
                    obj.Obsolete_StartingBalance2 = 0;
                    obj.Obsolete_StartingBalanceAccumulatedAmortization2 = 0;
                    changes.Add(obj);
                }
            }

            foreach (var obj in objects.OfType<Model.CapitalAccount>().Where(x => !x.Obsolete_HasStartingBalance))
            {
                if (obj.Obsolete_StartingBalanceAmount2 != 0)
                {
                    obj.Obsolete_StartingBalance = obj.Obsolete_StartingBalanceAmount2;
                    obj.Obsolete_StartingBalanceAmount2 = 0;
                    changes.Add(obj);
                }
            }

            foreach (var obj in objects.OfType<Model.SpecialAccount>().Where(x => !x.Obsolete_HasStartingBalance))
            {
                if (obj.Obsolete_StartingBalance2 != 0)
                {
                    obj.Obsolete_StartingBalance = obj.Obsolete_StartingBalance2;
                    obj.Obsolete_StartingBalance2 = 0;
                    changes.Add(obj);
                }
            }

            foreach (var obj in objects.OfType<Model.Employee>().Where(x => !x.Obsolete_HasStartingBalance))
            {
                if (obj.Obsolete_StartingBalanceAmount2 != 0)
                {
                    obj.Obsolete_StartingBalance = obj.Obsolete_StartingBalanceAmount2;
                    obj.Obsolete_StartingBalanceAmount2 = 0;
                    changes.Add(obj);
                }
            }

            foreach (var obj in objects.OfType<Model.InventoryItem>().Where(x => !x.Obsolete_HasStartingBalance))
            {
                // Average cost lands in the cost field. Any item here with a positive second
                // quantity has it zeroed, so if this step runs first, Upgrade193 finds none of
                // these items.
                if (obj.Obsolete_StartingBalanceAverageCost2 != 0 ||
                    obj.Obsolete_StartingBalanceQty2 != 0)
                {
                    obj.Obsolete_StartingBalanceCost = obj.Obsolete_StartingBalanceAverageCost2;
                    obj.Obsolete_StartingBalanceQty = obj.Obsolete_StartingBalanceQty2;
                    obj.Obsolete_StartingBalanceAverageCost2 = 0;
                    obj.Obsolete_StartingBalanceQty2 = 0;
                    changes.Add(obj);
                }
            }

            return changes;
        }

        /// <summary>
        /// Copies the first starting balance into the empty second field of balance sheet accounts,
        /// skipping those Upgrade188 flagged. An account whose first field is zero, or whose second
        /// field is already set, is left alone, so a second run changes nothing.
        /// </summary>
        static IEnumerable<Model.Object> Upgrade189(ReadOnlyDatabase objects,
                                                         string fileId)
        {
            var changes = new List<Model.Object>();

            foreach (var obj in objects.OfType<Model.BalanceSheetAccount>().Where(x => !x.Obsolete_DoNotReverse))
            {
                if (obj.Obsolete_StartingBalance != 0 && obj.Obsolete_StartingBalance2 == 0)
                {
                    obj.Obsolete_StartingBalance2 = obj.Obsolete_StartingBalance;
                    changes.Add(obj);
                }
            }

            return changes;
        }

        /// <summary>
        /// Writes each inventory write-off's old reference, in string form, into the new Reference
        /// field. Write-offs without a value are skipped, and the old field is kept rather than
        /// cleared.
        /// </summary>
        static IEnumerable<Model.Object> Upgrade190(ReadOnlyDatabase objects,
                                                         string fileId)
        {
            var changes = new List<Model.Object>();

            foreach (var obj in objects.OfType<Model.InventoryWriteOff>().Where(x => x.Obsolete_Reference.HasValue))
            {
                obj.Reference = obj.Obsolete_Reference.Value.ToString();
                changes.Add(obj);
            }

            return changes;
        }

        /// <summary>
        /// Sets the custom title flag only for quotes whose title holds visible text; a null, empty
        /// or whitespace-only title leaves the flag as it was.
        /// </summary>
        static IEnumerable<Model.Object> Upgrade191(ReadOnlyDatabase objects,
                                                         string fileId)
        {
            var changes = new List<Model.Object>();

            foreach (var obj in objects.OfType<Model.SalesQuote>().Where(x => !string.IsNullOrWhiteSpace(x.SalesQuoteCustomTitle)))
            {
                obj.HasSalesQuoteCustomTitle = true;
                changes.Add(obj);
            }

            return changes;
        }

        /// <summary>
        /// Turns each user's stored session token into a session key. The token is rewritten from
        /// the URL-safe base64 alphabet to the standard one and padded with two equals signs, so a
        /// 22-character token decodes to the 16 bytes a Guid needs. A token of another length or
        /// with other characters makes the conversion throw, which ends the step.
        /// </summary>
        static IEnumerable<Model.Object> Upgrade192(ReadOnlyDatabase objects,
                                                         string fileId)
        {
            var changes = new List<Model.Object>();

#pragma warning disable 0618
            foreach (var user in objects.OfType<Model.User>())
            {
                if (!string.IsNullOrWhiteSpace(user.Obsolete_Session))
                {
                    var session = new Guid(Convert.FromBase64String(user.Obsolete_Session.Replace("_", "/").Replace("-", "+") + "=="));
                    // Replaces any existing session list rather than appending, so each converted
                    // user leaves with exactly one session.
                    user.Sessions = new List<Model.Session>();
                    user.Sessions.Add(new Model.Session
                    {
                        Key = session,
                    });
                    changes.Add(user);
                }
            }
#pragma warning restore 0618

            return changes;
        }

        /// <summary>
        /// Wraps each inventory item's single starting quantity into a one-entry array that pairs
        /// it with the item's starting location. Only positive quantities qualify, so items with
        /// zero or negative quantities are not touched.
        /// </summary>
        static IEnumerable<Model.Object> Upgrade193(ReadOnlyDatabase objects,
                                                         string fileId)
        {
            var changes = new List<Model.Object>();

            foreach (var item in objects.OfType<Model.InventoryItem>().Where(x => x.Obsolete_StartingBalanceQty2 > 0))
            {
                item.Obsolete_StartingBalance2 = new Model.InventoryItem.Obsolete_StartingBalanceQuantity[]
                    {
                        new Model.InventoryItem.Obsolete_StartingBalanceQuantity
                        {
                            InventoryLocation = item.Obsolete_StartingBalanceInventoryLocation,
                            Qty = item.Obsolete_StartingBalanceQty2,
                        },
                    };
#pragma warning restore 0618
                changes.Add(item);
            }

            return changes;
        }

        /// <summary>
        /// Gives every old bank rule, with no filter, a single transaction line built from its own
        /// account, tax code, tracking code and capital subaccount. This replaces any lines the
        /// rule already held, and every rule is returned.
        /// </summary>
        static IEnumerable<Model.Object> Upgrade194(ReadOnlyDatabase objects,
                                                         string fileId)
        {
            var changes = new List<Model.Object>();

#pragma warning disable 0618
            foreach (var rule in objects.OfType<Model.Obsolete.Obsolete67.BankRule>())
            {
                rule.Obsolete_Lines = new Model.Obsolete.Obsolete76.TransactionLine[]
                    {
                        new Model.Obsolete.Obsolete76.TransactionLine
                        {
                            Account = rule.Obsolete_GeneralLedgerAccount,
                            TaxCode = rule.Obsolete_TaxCode,
                            TrackingCode = rule.Obsolete_TrackingCode,
                            MemberAccount= rule.Obsolete_CapitalSubAccount,
                        },
                    };
#pragma warning restore 0618
                changes.Add(rule);
            }

            return changes;
        }

        /// <summary>
        /// Only the monthly-charge setting becomes a true late payment flag; invoices with any
        /// other setting are not touched and keep their current flag.
        /// </summary>
        static IEnumerable<Model.Object> Upgrade195(ReadOnlyDatabase objects,
                                                         string fileId)
        {
            var changes = new List<Model.Object>();

#pragma warning disable 0618
            foreach (var inv in objects.OfType<Model.SalesInvoice>())
            {
                if (inv.Obsolete_LatePaymentFees == Model.Enums.LatePaymentFeesType.ChargeMonthly)
                {
                    inv.LatePaymentFees = true;
                    changes.Add(inv);
                }
            }
#pragma warning restore 0618

            return changes;
        }

        /// <summary>
        /// Rebuilds every bank receipt and bank payment as a receipt-or-payment record that reuses
        /// the old key, so the new record carries the same identity as the one it comes from.
        /// Receipts are listed before payments. In both loops, the record whose key equals the Guid
        /// of its own type is skipped.
        /// </summary>
        static IEnumerable<Model.Object> Upgrade196(ReadOnlyDatabase objects,
                                                         string fileId)
        {
            var changes = new List<Model.Object>();

            foreach (var receipt in objects.OfType<Model.Obsolete.Obsolete42.BankReceipt42>().Where(x => x.Key != Model.Object.GetGuidByType(typeof(Model.Obsolete.Obsolete42.BankReceipt42))))
            {
#pragma warning disable 0618
                // A missing date is stored as DateTime.MinValue. The payer becomes the contact,
                // and the reference goes into the old-style reference field that Upgrade199 later
                // copies to Reference.
                changes.Add(new Model.Obsolete.Obsolete66.ReceiptOrPayment
                {
                    Key = receipt.Key,
                    AmountsIncludeTax = receipt.AmountsIncludeTax,
                    BankAccount = receipt.BankAccount,
                    BankClearDate = receipt.BankClearDate,
                    BankClearStatus = receipt.BankClearStatus,
                    CustomFields = receipt.CustomFields,
                    CustomTheme = receipt.CustomTheme,
                    Date = receipt.Date ?? DateTime.MinValue,
                    Description = receipt.Description,
                    InventoryLocation = receipt.InventoryLocation,
                    Lines = receipt.Lines,
                    Contact = receipt.Payer,
                    Obsolete_Reference = receipt.Reference,
                    Theme = receipt.Theme,
                    Timestamp = receipt.Timestamp,

                    Type = ReceiptOrPaymentType.Receipt,
                });
#pragma warning restore 0618
            }

            foreach (var payment in objects.OfType<Model.Obsolete.Obsolete42.BankPayment42>().Where(x => x.Key != Model.Object.GetGuidByType(typeof(Model.Obsolete.Obsolete42.BankPayment42))))
            {
#pragma warning disable 0618
                // Same mapping as for receipts, with the payee as contact and the type set to
                // payment.
                changes.Add(new Model.Obsolete.Obsolete66.ReceiptOrPayment
                {
                    Key = payment.Key,
                    AmountsIncludeTax = payment.AmountsIncludeTax,
                    BankAccount = payment.BankAccount,
                    BankClearDate = payment.BankClearDate,
                    BankClearStatus = payment.BankClearStatus,
                    CustomFields = payment.CustomFields,
                    CustomTheme = payment.CustomTheme,
                    Date = payment.Date ?? DateTime.MinValue,
                    Description = payment.Description,
                    InventoryLocation = payment.InventoryLocation,
                    Lines = payment.Lines,
                    Contact = payment.Payee,
                    Obsolete_Reference = payment.Reference,
                    Theme = payment.Theme,
                    Timestamp = payment.Timestamp,

                    Type = ReceiptOrPaymentType.Payment,
                });
#pragma warning restore 0618
            }

            return changes;
        }

        /// <summary>
        /// Rebuilds cash receipts as deposits and cash payments as withdrawals in the unified cash
        /// transaction type. Each key is reused, and the record keyed by its own type's Guid is
        /// skipped. Unlike the bank step, the date and reference are copied as they are.
        /// </summary>
        static IEnumerable<Model.Object> Upgrade197(ReadOnlyDatabase objects,
                                                         string fileId)
        {
            var changes = new List<Model.Object>();

#pragma warning disable 0618
            foreach (var receipt in objects.OfType<CashReceipt43>().Where(x => x.Key != Model.Object.GetGuidByType(typeof(CashReceipt43))))
            {
                changes.Add(new Model.Obsolete.Obsolete44.CashTransaction44
                {
                    Key = receipt.Key,
                    AmountsIncludeTax = receipt.AmountsIncludeTax,
                    CashAccount = receipt.CashAccount,
                    CustomFields = receipt.CustomFields,
                    CustomTheme = receipt.CustomTheme,
                    Date = receipt.Date,
                    Description = receipt.Description,
                    InventoryLocation = receipt.InventoryLocation,
                    Lines = receipt.Lines,
                    Contact = receipt.Payer,
                    Reference = receipt.Reference,
                    Theme = receipt.Theme,
                    Timestamp = receipt.Timestamp,

                    Type = Model.Obsolete.Obsolete44.CashTransactionType.Deposit,
                });
            }

            foreach (var payment in objects.OfType<CashPayment43>().Where(x => x.Key != Model.Object.GetGuidByType(typeof(CashPayment43))))
            {
                changes.Add(new Model.Obsolete.Obsolete44.CashTransaction44
                {
                    Key = payment.Key,
                    AmountsIncludeTax = payment.AmountsIncludeTax,
                    CashAccount = payment.CashAccount,
                    CustomFields = payment.CustomFields,
                    CustomTheme = payment.CustomTheme,
                    Date = payment.Date,
                    Description = payment.Description,
                    InventoryLocation = payment.InventoryLocation,
                    Lines = payment.Lines,
                    Contact = payment.Payee,
                    Reference = payment.Reference,
                    Theme = payment.Theme,
                    Timestamp = payment.Timestamp,

                    Type = Model.Obsolete.Obsolete44.CashTransactionType.Withdrawal,
                });
            }
#pragma warning restore 0618

            return changes;
        }

        /// <summary>
        /// Adds one record keyed by the Guid of the receipt-or-payment type, with amounts including
        /// tax and a cleared bank status. It reads nothing from the database, so every run returns
        /// a fresh copy of the same record.
        /// </summary>
        static IEnumerable<Model.Object> Upgrade198(ReadOnlyDatabase objects,
                                                         string fileId)
        {
            var changes = new List<Model.Object>();

            changes.Add(new ReceiptOrPayment
            {
                Key = Model.Object.GetGuidByType(typeof(ReceiptOrPayment)),
                AmountsIncludeTax = true,
                BankClearStatus = Model.Enums.BankClearStatus.Cleared,
            });

            return changes;
        }

        /// <summary>
        /// Copies the old reference into Reference for every receipt or payment whose old reference
        /// holds visible text. Blank ones are skipped, and the old field stays set.
        /// </summary>
        static IEnumerable<Model.Object> Upgrade199(ReadOnlyDatabase objects,
                                                         string fileId)
        {
            var changes = new List<Model.Object>();

#pragma warning disable 0618
            foreach (var obj in objects.OfType<ReceiptOrPayment>().Where(x => !string.IsNullOrWhiteSpace(x.Obsolete_Reference)))
            {
                obj.Reference = obj.Obsolete_Reference;
                changes.Add(obj);
            }
#pragma warning restore 0618

            return changes;
        }
    }
}
