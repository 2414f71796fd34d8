/*
 * Shows payments still posted to suspense, suggests a bank rule rewrite for each and lets the user
 * apply many suggestions at once. InnerGet3 loads the filtered rows, puts checkbox columns first
 * and enables a batch button before the base table renders. GetRows matches each payment against
 * the payment rules and serializes the rewritten payment into the row's Checkbox bytes.
 * OnBatchOperation reads back only the keys from the submitted checkboxes, recomputes each
 * suggestion from current data through GetRows and saves the results in one Process call.
 */
using ProtoBuf;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.BankRules.PaymentRules;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Payments
{
    [ProtoContract]
    [Guid("0450a057-2c81-42b3-9633-8e52abad9008")]
    [Title(nameof(Strings.UncategorizedPayments))]
    sealed class UncategorizedPayments : NakedTable<Payment>
    {
        /// <summary>
        /// Optional filter, serialized as proto member 1. When set, only payments paid from this
        /// bank or cash account are listed.
        /// </summary>
        [ProtoMember(1)]
        public Guid? BankAccount;

        protected override void InnerGet3()
        {
            using (Style())
            {
                Write("del { color: red }");
                Write("ins { color: green; text-decoration: none; margin-left: 5px; margin-right: 5px }");
            }

            Rows = GetUncategorizedRows().ToArray();

            // BatchOperation
            Columns = GetColumns().OrderByDescending(x => x is CheckboxColumn).ToArray();
            BatchOperation = new BatchOperationConfiguration()
            {
                Button = Strings.BatchUpdate
            };

            base.InnerGet3();
        }

        /// <summary>
        /// Builds the visible set in three steps: all payments, narrowed by the user's bank account
        /// permissions, then to uncategorized ones, then by the optional BankAccount filter.
        /// OnBatchOperation calls it again, so submitted keys are checked against the same rules.
        /// </summary>
        private IEnumerable<Payment> GetUncategorizedRows()
        {
            IEnumerable<Payment> rows = ApplicationData.Get(FileID).OfType<Payment>();
            var permissions = GetCurrentUserPermissions(FileID);
            // Users with full access skip account filtering. For other users, a non-empty
            // permitted account list limits rows to payments whose PaidFrom is in that list.
            // Payments without a PaidFrom are dropped.
            if (!permissions.FullAccess)
            {
                var accounts = permissions.GetBankCashAccounts().ToList();
                var allowAll = true;
                // With no permitted accounts, the list is filled with every bank or cash account,
                // but allowAll is cleared. The Where below is then skipped, so no rows are removed
                // by account.
                if (!accounts.Any())
                {
                    allowAll = false;
                    var allAccounts = ApplicationData.Get(FileID).OfType<BankOrCashAccount>();
                    foreach (var allAccount in allAccounts)
                    {
                        accounts.Add(allAccount.Key);
                    }
                }

                if (allowAll)
                    rows = rows.Where(x => x.PaidFrom.HasValue && accounts.Contains(x.PaidFrom.Value)).ToArray();
            }
            
            rows = rows.Where(x => x.IsUncategorized()).ToArray();

            if (BankAccount.HasValue)
                rows = rows.Where(x => x.PaidFrom == BankAccount).ToArray();

            return rows;
        }

        internal override string GetTitle()
        {
            return Strings.UncategorizedPayments;
        }

        /// <summary>
        /// Each row gets an edit form for that payment, carrying the current page URL as its
        /// referrer.
        /// </summary>
        public BusinessTemplate[] GetEdit(Payment[] rows)
        {
            var referrer = ToUrl();

            var result = rows.Select(x => new PaymentForm()
            {
                FileID = FileID,
                Key = x.Key,
                Referrer = referrer,
            }).ToArray();
            return result;
        }

        /// <summary>
        /// Same shape as GetEdit, but returns a PaymentView for each payment instead of a form.
        /// </summary>
        public BusinessTemplate[] GetView(Payment[] rows)
        {
            var referrer = ToUrl();

            var result = rows.Select(x => new PaymentView()
            {
                FileID = FileID,
                Key = x.Key,
                Referrer = referrer,
            }).ToArray();
            return result;
        }

        public Row[] GetRows(Payment[] rows)
        {
            var referrer = ToUrl();
            var database = ApplicationData.Get(FileID);
            var rules = database.OfType<PaymentRule>().ToArray();
            var currency = database.Single<BaseCurrency>();
            var result = new List<Row>();
            foreach (var row in rows)
            {
                // Decimal places default to the base currency. They switch to the bank account's
                // foreign currency when the account has one, and they govern the rounding of
                // percentage lines.
                var dp = currency.GetDecimalPlaces();
                var bankAccount = ApplicationData.Get(FileID).SingleOrDefault<BankOrCashAccount>(row.PaidFrom);
                if (bankAccount is not null)
                {
                    var currency2 = ApplicationData.Get(FileID).SingleOrDefault<ForeignCurrency>(bankAccount.Currency);
                    if (currency2 is not null)
                    {
                        dp = currency2.GetDecimalPlaces();
                    }
                }
                // The balancing transaction is the payment's bank-side posting. Its amount is
                // negated for rule matching and reversed for display.
                var paymentTransaction = row.GetGeneralLedgerTransactions(database)?.FirstOrDefault(x => x.IsBalancing);
                // A rule matches on bank account, description and amount. When several rules
                // match, the one with the greatest GetRuleLength wins, and ties keep the earlier
                // rule in the order of the rules array.
                var rule = rules
                    .Where(x => x.IsMatch(paymentTransaction?.BankAccount?.Key, row.Description, paymentTransaction!.AccountAmount * decimal.MinusOne))
                    .OrderByDescending(x => x.GetRuleLength())
                    .FirstOrDefault();
                string checkbox;
                GeneralLedgerTransaction? contraTransaction;
                if (rule is not null)
                {
                    // The first existing line's amount is captured before the clone is rewritten.
                    // A single-line rule therefore changes account details but not the amount.
                    var originalAmount = paymentTransaction!.Payment!.Lines[0].Amount;
                    // All changes go onto a deep clone, so the stored payment is untouched until a
                    // batch save.
                    var convert = (Payment)row.DeepClone();
                    convert.Payee = rule.Payee;
                    convert.Customer = rule.Customer;
                    convert.Supplier = rule.Supplier;
                    convert.Contact = rule.OtherContact;
                    convert.QuantityColumn = rule.QuantityColumn;
                    convert.HasLineDescription = rule.DescriptionColumn;
                    if (rule.Lines.Length == 1)
                    {
                        Copy(rule.Lines[0], convert.Lines[0]);
                        convert.Lines[0].Amount = originalAmount;
                    }
                    else
                    {
                        // Multi-line rules rebuild the lines. Fixed-amount rule lines come first,
                        // then percentage lines share what is left, each rounded to dp away from
                        // zero.
                        var newLines = new List<Payment.Line>();
                        foreach (var line in rule.Lines.Where(x => x.Amount == DiscountType.Amount))
                        {
                            var l = new Payment.Line();
                            Copy(line, l);
                            l.Amount = line.ExactAmount;
                            newLines.Add(l);
                        }
                        var remainingAmount = convert.Lines[0].Amount - newLines.Sum(x => x.Amount);
                        if (remainingAmount != 0)
                        {
                            foreach (var line in rule.Lines.Where(x => x.Amount == DiscountType.Percentage))
                            {
                                var l = new Payment.Line();
                                Copy(line, l);
                                l.Amount = decimal.Round(remainingAmount / 100 * line.Percentage, dp, MidpointRounding.AwayFromZero);
                                newLines.Add(l);
                            }
                        }
                        // Handles the leftover after rounding. If the percentage lines total
                        // exactly 100, the difference goes onto the last line: for example, 100.01
                        // split 50/50 gives 50.01 and 50.01, leaving -0.01, so the last line
                        // becomes 50.00. Otherwise any remainder, such as the 40 left from 100 by
                        // a single 60% line, becomes an extra line that has only an amount.
                        remainingAmount = convert.Lines[0].Amount - newLines.Sum(x => x.Amount);
                        if (remainingAmount != 0 && newLines.Any() && rule.Lines.Where(x => x.Amount == DiscountType.Percentage).Sum(x => x.Percentage) == 100m)
                        {
                            newLines.Last().Amount += remainingAmount;
                        }
                        else if (remainingAmount != 0)
                        {
                            newLines.Add(new Payment.Line() { Amount = remainingAmount });
                        }
                        convert.Lines = newLines.ToArray();
                    }

                    using var mem = new MemoryStream();
                    // The contra transaction of the rewritten payment supplies the proposed
                    // accounts and contact shown in the row.
                    contraTransaction = convert.GetGeneralLedgerTransactions(database)?.FirstOrDefault(x => x.IsBalancing);
                    // The Checkbox bytes carry the original key together with the proposed
                    // payment. OnBatchOperation reads only the key back.
                    Serializer.Serialize(mem, new Tuple<Guid, Payment>(row.Key, convert));
                    result.Add(new Row()
                    {
                        Checkbox = mem.ToArray(),
                        Date = row.Date,
                        Description = new(row.Description, new PaymentRuleForm()
                        {
                            FileID = FileID,
                            Referrer = referrer,
                            Key = rule.Key,
                        }, Strings.EditBankRule),
                        Account = new(Strings.Suspense, string.Join(", ", contraTransaction?.ContraTransactions.Select(x => x.Account).Distinct())),
                        Payee = new(null, contraTransaction!.Contact),
                        Amount = paymentTransaction.GetReversedTransactionAmountWithCurrency(),
                        BankOrCashAccount = paymentTransaction.BankAccount?.Name,
                    });
                }
                else
                {
                    // Without a matching rule the row has no Checkbox data. Its description links
                    // instead to a new rule prefilled with the payment's bank account and
                    // description.
                    result.Add(new Row()
                    {
                        Checkbox = null,
                        Date = row.Date,
                        Description = new(row.Description, new PaymentRuleForm()
                        {
                            FileID = FileID,
                            Referrer = referrer,
                            BankAccount = row.PaidFrom,
                            Description = row.Description,
                        }, Strings.NewPaymentRule),
                        Account = new(Strings.Suspense, Strings.Suspense),
                        Amount = paymentTransaction.GetReversedTransactionAmountWithCurrency(),
                        BankOrCashAccount = paymentTransaction.BankAccount?.Name,
                    });
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Re-derives every suggestion on the server. A key is skipped if it is not in the current
        /// uncategorized set, if it repeats (Remove yields each key only once), or if no rule
        /// matches its payment any more.
        /// </summary>
        protected override BusinessTemplate OnBatchOperation(byte[][] data)
        {
            var available = GetUncategorizedRows().ToDictionary(x => x.Key);
            var rows = new List<Payment>();
            foreach (var item in data)
            {
                Guid key;
                using (var selected = new MemoryStream(item))
                {
                    key = Serializer.Deserialize<Tuple<Guid, Payment>>(selected).Item1;
                }
                if (!available.Remove(key, out var payment))
                    continue;
                var suggestion = GetRows(new[] { payment })[0].Checkbox;
                if (suggestion is null)
                    continue;
                using var mem = new MemoryStream(suggestion);
                var save = Serializer.Deserialize<Tuple<Guid, Payment>>(mem);
                // The saved payment takes its Key from the tuple, so it carries the original
                // payment's key.
                save.Item2.Key = save.Item1;
                rows.Add(save.Item2);
            }
            ApplicationData.Process(FileID, rows.ToArray(), GetUserName());
            return this;
        }

        /// <summary>
        /// One display row per payment. Checkbox holds the serialized suggestion, or null when no
        /// rule applies.
        /// </summary>
        public sealed class Row
        {
            public byte[]? Checkbox;

            [Guid("d353ddc7-7407-4f62-9d5a-97ec7656a145")]
            [Default]
            public DateTime Date;

            [Guid("168c9d9a-ab24-4955-b895-4694ea486d5b")]
            [Default]
            public Tuple<string, string> Account = default!;

            [Guid("b5dacbb5-1d07-489b-afd4-ea39361709ba")]
            [Default]
            public Tuple<string?, string?> Payee = default!; // item1 name or null, item2 additional tag if any

            [Guid("0c06f373-813b-48da-a952-d65d3cb4bbb2")]
            [Default]
            public string BankOrCashAccount = default!;

            /// <summary>
            /// Holds the description text, the rule form it links to and the link's label.
            /// </summary>
            [Guid("8e2f6a0b-3faf-415e-9021-55c61a782c54")]
            [Default]
            public Tuple<string, BusinessTemplate, string> Description = default!;

            /// <summary>
            /// The reversed amount of the balancing transaction, together with its currency.
            /// </summary>
            [Guid("0c265140-c82b-4d67-ab7d-bc62b6ae59a4")]
            [Default]
            [Bold]
            public Tuple<decimal, Currency> Amount = default!;
        }
    }
}
