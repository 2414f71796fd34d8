/*
 * Renders a single receipt as a printable view and lists uncategorized receipts, each with a
 * categorization proposed by receipt rules. ReceiptView builds ViewData from the receipt: title,
 * recipient, date and reference fields, the line table, custom fields from the payer and the bank
 * or cash account, and optionally the total in words. UncategorizedReceipts filters receipts by
 * the user's permitted bank or cash accounts and an optional account. For each receipt it picks
 * the longest matching rule, applies it to a deep clone and serializes the original key with the
 * clone as that row's checkbox payload. A batch operation recomputes those payloads and processes
 * only submitted items that match one byte for byte.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Receipts
{
    using ProtoBuf;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using TwoAccountsWebdotNet;
    using TwoAccountsWebdotNet.Attributes;
    using TwoAccountsWebdotNet.Globalization;
    using TwoAccountsWebdotNet.Model;
    using TwoAccountsWebdotNet.Model.Enums;
    using TwoAccountsWebdotNet.Query;
    using ZaldaFen.Extensions;
    using WrittenNumber;
    using WrittenNumber.Models;

    [ProtoContract]
    internal sealed class ReceiptView : View<Receipt>
    {
        protected override IEmailTemplate GetEmailTemplate()
        {
            // Single expects exactly one EmailTemplateForReceipt in the file's data.
            var r = ApplicationData.Get(FileID).Single<EmailTemplateForReceipt>();
            return r;
        }

        protected override Form GetEditHandler()
        {
            return new ReceiptForm { FileID = FileID, Key = Key };
        }

        protected override Guid GetTheme()
        {
            // A custom theme is used only when the receipt exists, its CustomTheme flag is set and
            // a theme key is stored; otherwise Guid.Empty is returned.
            var receipt = ApplicationData.Get(FileID).SingleOrDefault<Receipt>(Key);
            if (receipt != null && receipt.CustomTheme && receipt.ReceiptCustomTheme.HasValue)
                return receipt.ReceiptCustomTheme.Value;
            return Guid.Empty;
        }

        protected override CopyToOptions GetCopyToOptions() => new CopyToOptions { Receipts = true, Payments = true, RecurringReceipts = true };

        protected override ViewData GetViewData(Receipt o)
        {
            // Null when the receipt has no ReceivedIn account or that account is not found;
            // provider.Get receives it below when the total is written in words.
            var currencyCode = o.ReceivedIn.HasValue ? ApplicationData.Get(FileID).SingleOrDefault<BankOrCashAccount>(o.ReceivedIn.Value)?.Currency : default(Guid?);
            var d = new ViewData();
            d.title = Strings.Receipt;
            // The custom title replaces the default only when its flag is set and the text is not
            // blank.
            if (o.HasReceiptCustomTitle && !string.IsNullOrWhiteSpace(o.ReceiptCustomTitle))
                d.title = o.ReceiptCustomTitle;
            d.reference = o.Reference;
            d.description = o.Description;
            // Recipient fields depend on PaidBy: a customer gives its BillingAddress, a supplier
            // its Address, and Others only a name taken from Contact. If the referenced customer
            // or supplier is missing, the recipient stays unfilled.
            if (o.PaidBy == PayerPayeeType.Customer)
            {
                var customer = ApplicationData.Get(FileID).SingleOrDefault<Customer>(o.Customer);
                if (customer != null)
                {
                    d.recipient.code = customer.Code;
                    d.recipient.name = customer.Name;
                    d.recipient.address = customer.BillingAddress;
                    d.recipient.email = customer.Email;
                    d.custom_fields.AddRange(GetCustomFields(typeof(Customer), customer.CustomFields));
                    d.custom_fields.AddRange(GetCustomFields2(typeof(Customer), customer.CustomFields2));
                }
            }
            if (o.PaidBy == PayerPayeeType.Supplier)
            {
                var supplier = ApplicationData.Get(FileID).SingleOrDefault<Supplier>(o.Supplier);
                if (supplier != null)
                {
                    d.recipient.code = supplier.Code;
                    d.recipient.name = supplier.Name;
                    d.recipient.address = supplier.Address;
                    d.recipient.email = supplier.Email;
                    d.custom_fields.AddRange(GetCustomFields(typeof(Supplier), supplier.CustomFields));
                    d.custom_fields.AddRange(GetCustomFields2(typeof(Supplier), supplier.CustomFields2));
                }
            }
            if (o.PaidBy == PayerPayeeType.Others)
            {
                d.recipient.name = o.Contact;
            }
            d.fields.Add(new ViewData.Field { label = Strings.Date, text = o.Date.ToLocalShortDisplayString() });
            if (!string.IsNullOrWhiteSpace(o.Reference))
                d.fields.Add(new ViewData.Field { label = Strings.Reference, text = o.Reference });
            // The line table shows line descriptions always, and tax amounts and line numbers only
            // as the receipt's own flags say.
            d.table = GetTable(FileID, o, o.ShowTaxAmountColumn, showLineDescription: true, false, showLineNumber: o.HasLineNumber, false);
            // The bank or cash account's custom fields are appended after the payer's.
            if (o.ReceivedIn.HasValue)
            {
                var receivedIn = ApplicationData.Get(FileID).SingleOrDefault<BankOrCashAccount>(o.ReceivedIn.Value);
                if (receivedIn != null)
                {
                    d.custom_fields.AddRange(GetCustomFields(typeof(BankOrCashAccount), receivedIn.CustomFields));
                }
            }

            if (o.TotalAmountInWords)
            {
                // Uses the last totals row labelled Total; if there is none, no amount-in-words
                // field is added.
                var total = d.table.totals.LastOrDefault(x => x.label == Strings.Total);
                if (total != null)
                {
                    string text = string.Empty;
                    var provider = Currencies.GetCurrencyProvider(FileID);
                    var currency = provider.Get(currencyCode);

                    // The Bengali branch is checked first, so it wins whenever the currency
                    // prefix, the BDT code or the current language matches, even for a rupee
                    // amount.
                    if (currency.GetPrefix() == "৳" || currency.GetCode() == "BDT" || Languages.GetLanguage() == "bn")
                    {
                        text = total.number.spell_out_bengali(currency.GetDecimalPlaces(), true);
                    }
                    else if (currency.GetPrefix() == "₹" || currency.GetCode() == "INR")
                    {
                        text += $"{total.number.spell_out_rupees()} Rupees";
                        // Paise are the first two decimals, e.g. 1234.56 → 123456 % 100 = 56 → "
                        // and " + spelled 56 + " Paise"; 1234.00 gives " Only" and 1234.01 gives "
                        // and One Paisa".
                        decimal num = (long)((total.number * 100) % 100);
                        text += num == 0 ? " Only" : num == 1 ? " and One Paisa" : " and " + num.spell_out_rupees() + " Paise";
                    }
                    else
                    {
                        try
                        {
                            // factor becomes 10 to the power of the currency's decimal places,
                            // e.g. 2 places → 100.
                            var DecimalPlaces = currency.GetDecimalPlaces();
                            long factor = 1;
                            for (int i = 0; i < DecimalPlaces; i++)
                            {
                                factor *= 10;
                            }
                            var option = new Option() { Language = Languages.GetLanguage(), Currency = currency.GetCode() };
                            // Only the whole part is spelled out, since the cast to long drops the
                            // fraction; the WrittenNumber library uses the current language and
                            // currency code.
                            string strTotal = NumberExtension.WrittenNumber((long)total.number, option);
                            if (strTotal.Length > 0)
                            {
                                // Capitalizes the first character so the phrase starts like a
                                // sentence.
                                var ch = Char.ToUpper(strTotal[0]);
                                strTotal = $"{ch}{strTotal.Substring(1)}";
                            }
                            text += strTotal;
                            // Example: 1234.56 with 2 places → 123456 % 100 = 56, written as "and
                            // 56/100 only"; PadLeft on an empty string yields exactly
                            // DecimalPlaces zeros after the "1".
                            var fraction = (long)(total.number * factor) % factor;
                            if (fraction > 0)
                            {
                                text += $" {Strings.And} {fraction.ToString()}/1" + string.Empty.PadLeft(DecimalPlaces, '0') + " only";
                            }
                            else
                            {
                                text += " only";
                            }
                        }
                        catch (OverflowException oe)
                        {
                            // An overflow replaces the whole text with the exception message
                            // instead of failing the view.
                            text = oe.Message;
                        }

                    }

                    // The words appear as a custom field, not inside the totals table.
                    d.custom_fields.Add(new ViewData.CustomField { label = Strings.TotalAmountInWords, text = text });
                }
            }

            return d;
        }
    }

    /// <summary>
    /// Table of receipts still uncategorized, with a rule-based proposal per row that the user can
    /// apply in bulk through the batch update.
    /// </summary>
    [ProtoContract]
    [Title(nameof(Strings.UncategorizedReceipts))]
    internal sealed class UncategorizedReceipts : NakedTable34<Receipt>
    {
        /// <summary>
        /// Optional filter to one bank or cash account, serialized as ProtoBuf member 1.
        /// </summary>
        [ProtoMember(1)]
        public Guid? BankAccount;

        internal override string GetTitle() => Strings.UncategorizedReceipts;

        /// <summary>
        /// Styles del in red and ins in green, fills rows and columns with checkbox columns first,
        /// and enables the batch button before the base class renders.
        /// </summary>
        protected override void InnerGet3()
        {
            using (Style())
            {
                Write("del { color: red }");
                Write("ins { color: green; text-decoration: none; margin-left: 5px; margin-right: 5px }");
            }
            Rows = GetPermittedUncategorizedReceipts();
            Columns = GetColumns().OrderByDescending(x => x is CheckboxColumn).ToArray();
            BatchOperation = new BatchOperationConfiguration
            {
                Button = Strings.BatchUpdate
            };
            base.InnerGet3();
        }

        /// <summary>
        /// Users without full access see only receipts received into their permitted accounts. If
        /// they have no permitted accounts, hasAccounts stays false and no account filter is
        /// applied.
        /// </summary>
        private Receipt[] GetPermittedUncategorizedReceipts()
        {
            IEnumerable<Receipt> rows = ApplicationData.Get(FileID).OfType<Receipt>();
            var userPermissions = GetCurrentUserPermissions(FileID);
            if (!userPermissions.FullAccess)
            {
                var accounts = userPermissions.GetBankCashAccounts().ToList();
                bool hasAccounts = true;
                if (accounts.Count == 0)
                {
                    hasAccounts = false;
                    var bankAccounts = ApplicationData.Get(FileID).OfType<BankOrCashAccount>();
                    foreach (var bankAccount in bankAccounts)
                        accounts.Add(bankAccount.Key);
                }
                if (hasAccounts)
                {
                    // Under this restriction, receipts with no ReceivedIn account are dropped.
                    rows = rows.Where(x => x.ReceivedIn.HasValue && accounts.Contains(x.ReceivedIn.Value))
                        .ToArray();
                }
            }
            // The uncategorized test and the optional BankAccount filter apply to every user,
            // including full access.
            rows = rows.Where(x => x.IsUncategorized()).ToArray();
            if (BankAccount.HasValue)
                rows = rows.Where(x => x.ReceivedIn == BankAccount).ToArray();
            return rows.ToArray();
        }

        /// <summary>
        /// Each edit form carries the table's current URL as Referrer.
        /// </summary>
        public BusinessTemplate[] GetEdit(Receipt[] rows)
        {
            var referrer = ToUrl();
            var r = rows.Select(x => new ReceiptForm
            {
                FileID = FileID,
                Key = x.Key,
                Referrer = referrer
            }).ToArray();
            return r;
        }

        /// <summary>
        /// Same as GetEdit, but opens the read-only view for each receipt.
        /// </summary>
        public BusinessTemplate[] GetView(Receipt[] rows)
        {
            var referrer = ToUrl();
            var r = rows.Select(x => new ReceiptView
            {
                FileID = FileID,
                Key = x.Key,
                Referrer = referrer
            }).ToArray();
            return r;
        }

        /// <summary>
        /// Builds one row per receipt; only rows with a matching rule get a checkbox payload.
        /// </summary>
        public Row[] GetRows(Receipt[] rows)
        {
            var referrer = ToUrl();
            var database = ApplicationData.Get(FileID);
            var receiptRules = database.OfType<ReceiptRule>().ToArray();
            var baseCurrency = database.Single<BaseCurrency>();
            var list = new List<Row>();
            foreach (var receipt in rows)
            {
                // Amounts are rounded to the base currency's decimal places unless the receipt's
                // account uses a foreign currency, whose places then apply.
                var tallying = baseCurrency.GetDecimalPlaces();
                var bankAccount = ApplicationData.Get(FileID).SingleOrDefault<BankOrCashAccount>(receipt.ReceivedIn);
                if (bankAccount is not null)
                {
                    var forex = ApplicationData.Get(FileID).SingleOrDefault<ForeignCurrency>(bankAccount.Currency);
                    if (forex != null) tallying = forex.GetDecimalPlaces();
                }
                var transactions = receipt.GetGeneralLedgerTransactions(database);
                var receiptTransaction = transactions?.FirstOrDefault(x => x.IsBalancing);
                // A rule must match the balancing transaction's bank account, the description and
                // the amount; the rule with the greatest GetRuleLength wins, and on ties the
                // earliest stored rule, since OrderByDescending keeps order.
                var matchedRule = receiptRules.Where(x => x.IsMatch(receiptTransaction.BankAccount?.Key, receipt.Description, receiptTransaction.AccountAmount))
                    .OrderByDescending(x => x.GetRuleLength()).FirstOrDefault();
                if (matchedRule != null)
                {
                    // The full amount is read from the original receipt's first line before the
                    // clone is changed.
                    var amount = receiptTransaction.Receipt.Lines[0].Amount;
                    // The rule is applied to a deep clone, so the stored receipt stays unchanged
                    // until a batch operation saves the proposal.
                    var clone = (Receipt)receipt.DeepClone();
                    clone.PaidBy = matchedRule.PaidBy;
                    clone.Customer = matchedRule.Customer;
                    clone.Supplier = matchedRule.Supplier;
                    clone.Contact = matchedRule.OtherContact;
                    clone.QuantityColumn = matchedRule.QuantityColumn;
                    clone.HasLineDescription = matchedRule.DescriptionColumn;
                    // With one rule line, its settings are copied and it keeps the receipt's whole
                    // amount.
                    if (matchedRule.Lines.Length == 1)
                    {
                        Copy(matchedRule.Lines[0], clone.Lines[0]);
                        clone.Lines[0].Amount = amount;
                    }
                    else
                    {
                        // Rule lines compared against DiscountType.AmountInCents are added first
                        // with their ExactAmount. Percentage lines then split whatever is left,
                        // e.g. 1000 with a fixed 200 and 60%/40% gives 200, 480 and 320.
                        var lines = new List<Receipt.Line>();
                        foreach (var matchedRuleLine in matchedRule.Lines.Where(x => x.Amount == DiscountType.AmountInCents))
                        {
                            var receiptLine = new Receipt.Line();
                            Copy(matchedRuleLine, receiptLine);
                            receiptLine.Amount = matchedRuleLine.ExactAmount;
                            lines.Add(receiptLine);
                        }
                        var remainingAmount = clone.Lines[0].Amount - lines.Sum(x => x.Amount);
                        if (remainingAmount != decimal.Zero)
                        {
                            foreach (var matchedRuleLine in matchedRule.Lines.Where(x => x.Amount == DiscountType.Percentage))
                            {
                                var receiptLine = new Receipt.Line();
                                Copy(matchedRuleLine, receiptLine);
                                // Each percentage share is rounded away from zero to the
                                // currency's places, e.g. 100.01 split 50/50 gives 50.005, rounded
                                // to 50.01 twice.
                                receiptLine.Amount = Math.Round(remainingAmount / 100 * matchedRuleLine.Percentage, tallying, MidpointRounding.AwayFromZero);
                                lines.Add(receiptLine);
                            }
                        }

                        remainingAmount = clone.Lines[0].Amount - lines.Sum(x => x.Amount);
                        // The rounding difference (-0.01 in that example) goes to the last line
                        // only when the percentages total exactly 100; any other leftover becomes
                        // a new line with only an amount.
                        if (remainingAmount != decimal.Zero && lines.Any()
                            && matchedRule.Lines.Where(x => x.Amount == DiscountType.Percentage).Sum(x => x.Percentage) == 100)
                        {
                            lines.Last().Amount += remainingAmount;
                        }
                        else if (remainingAmount != 0)
                        {
                            lines.Add(new Receipt.Line { Amount = remainingAmount });
                        }
                        // The clone's lines are replaced only in the multi-line case.
                        clone.Lines = lines.ToArray();
                    }
                    using (var stream = new MemoryStream())
                    {
                        var balancingTransaction = clone.GetGeneralLedgerTransactions(database)?.FirstOrDefault(x => x.IsBalancing);
                        // The payload pairs the original key with the proposed receipt;
                        // OnBatchOperation later compares and decodes these exact bytes.
                        Serializer.Serialize(stream, new Tuple<Guid, Receipt>(receipt.Key, clone));
                        // The Account column shows Suspense moving to the distinct contra accounts
                        // of the proposal's balancing transaction, and Payer shows that
                        // transaction's contact.
                        list.Add(new Row
                        {
                            Checkbox = stream.ToArray(),
                            Date = receipt.Date,
                            Description = new Tuple<string, BusinessTemplate, string>(receipt.Description, new ZaldaFen.HttpHandlers.Businesses.Business.Settings.BankRules.ReceiptRules.ReceiptRuleForm
                            {
                                FileID = FileID,
                                Referrer = referrer,
                                Key = matchedRule.Key
                            }, Strings.EditBankRule),
                            Account = new Tuple<string, string>(Strings.Suspense, string.Join(", ", balancingTransaction != null ? balancingTransaction.ContraTransactions.Select(x => x.Account).Distinct() : null)),
                            Payer = new Tuple<string, string>(null, balancingTransaction.Contact),
                            Amount = receiptTransaction.GetTransactionAmountWithCurrency(),
                            BankOrCashAccount = receiptTransaction.BankAccount?.Name
                        });
                    }
                }
                else
                {
                    // No rule matched: the null checkbox leaves the row out of batch updates, and
                    // the link opens a new rule form prefilled with the receipt's account and
                    // description.
                    list.Add(new Row
                    {
                        Checkbox = null,
                        Date = receipt.Date,
                        Description = new Tuple<string, BusinessTemplate, string>(receipt.Description, new ZaldaFen.HttpHandlers.Businesses.Business.Settings.BankRules.ReceiptRules.ReceiptRuleForm
                        {
                            FileID = FileID,
                            Referrer = referrer,
                            BankAccount = receipt.ReceivedIn,
                            Description = receipt.Description,
                        }, Strings.NewReceiptRule),
                        Account = new Tuple<string, string>(Strings.Suspense, Strings.Suspense),
                        Amount = receiptTransaction.GetTransactionAmountWithCurrency(),
                        BankOrCashAccount = receiptTransaction.BankAccount?.Name
                    });
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Builds the proposals again from current data, so an item is applied only if it equals a
        /// proposal the user could see now.
        /// </summary>
        protected override BusinessTemplate OnBatchOperation(byte[][] data)
        {
            var records = new List<Receipt>();
            var proposals = GetRows(GetPermittedUncategorizedReceipts())
                .Select(x => x.Checkbox)
                .Where(x => x != null)
                .ToList();
            foreach (var item in data)
            {
                // Null items and bytes that differ from every current proposal are skipped.
                if (item == null || !proposals.Any(p => p.SequenceEqual(item)))
                    continue;
                using (var stream = new MemoryStream(item))
                {
                    var tuple = Serializer.Deserialize<Tuple<Guid, Receipt>>(stream);
                    // The key from the tuple is assigned to the deserialized receipt so processing
                    // targets the original receipt.
                    tuple.Item2.Key = tuple.Item1;
                    records.Add(tuple.Item2);
                }
            }
            // All accepted receipts are processed in a single call under the current user's name,
            // and the table itself is returned.
            ApplicationData.Process(FileID, records.ToArray(), GetUserName());
            return this;
        }

        public sealed class Row
        {
            /// <summary>
            /// The serialized key-and-receipt proposal for this row, or null when no rule matched.
            /// </summary>
            public byte[] Checkbox;
            [Guid("3cc65036-7d3e-4639-8db6-b20139221b18")]
            [Default]
            public DateTime Date;
            [Guid("d0b662e2-7325-4494-be99-9e1e67f27741")]
            [Default]
            public Tuple<string, string> Account;
            [Guid("21748eb2-ab7c-41f0-8ece-55f7f8107f47")]
            [Default]
            public Tuple<string, string> Payer;
            [Guid("5f6bf848-460e-438d-8f1c-57b02f21b718")]
            [Default]
            public string BankOrCashAccount;
            [Guid("ece0ec28-c400-4a86-bfef-247a2f67e7e8")]
            [Default]
            public Tuple<string, BusinessTemplate, string> Description;
            [Guid("f8aa12ba-de36-4da2-96d7-877cb0126206")]
            [Default]
            [Bold]
            public Tuple<decimal, Currency> Amount;
        }
    }
}
