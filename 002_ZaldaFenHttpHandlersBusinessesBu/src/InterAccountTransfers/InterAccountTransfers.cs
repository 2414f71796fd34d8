/*
 * Turns a stored inter-account transfer into a read-only view and an edit form for one data file,
 * identified by FileID and Key. The view's GetViewData resolves the paid-from and received-in bank
 * or cash accounts and lays out a two-row outflow and inflow table. When the two accounts use
 * different currencies, it also adds an exchange-rate field worked out from the credit and debit
 * amounts. The view hands editing to the form by passing on its FileID and Key.
 */
using System.Collections.Generic;
using System;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Query;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InterAccountTransfers
{
    [ProtoBuf.ProtoContract]
    sealed class InterAccountTransferForm : NakedVueForm<InterAccountTransfer>
    {
        protected override bool CanHaveImage()
        {
            return true;
        }

        /// <summary>
        /// A source of any other type is ignored, so the form's fields stay as they were.
        /// </summary>
        protected override void OnSource(InterAccountTransfer form, TwoAccountsWebdotNet.Model.Object source)
        {
            if (source is InterAccountTransfer source1)
                Copy(source1, form);
        }
    }

    [ProtoBuf.ProtoContract]
    sealed class InterAccountTransferView : View<InterAccountTransfer>
    {
        protected override Form GetEditHandler()
        {
            return new InterAccountTransferForm { FileID = FileID, Key = Key };
        }

        protected override CopyToOptions GetCopyToOptions()
        {
            return new CopyToOptions
            {
                InterAccountTransfers = true,
                RecurringInterAccountTransfers = true,
            };
        }

        /// <summary>
        /// A stored theme is used only when the transfer exists, has CustomTheme set and carries a
        /// theme value; otherwise Guid.Empty is returned.
        /// </summary>
        protected override Guid GetTheme()
        {
            var t = ApplicationData.Get(FileID).SingleOrDefault<InterAccountTransfer>(Key);

            if (t is not null && t.CustomTheme && t.Theme.HasValue)
                return t.Theme.Value;

            return Guid.Empty;
        }

        protected override ViewData GetViewData(InterAccountTransfer o)
        {
            var currencyProvider = Currencies.GetCurrencyProvider(FileID);

            var viewData = new ViewData();
            viewData.title = Strings.InterAccountTransfer;
            viewData.reference = o.Reference;
            viewData.description = o.Description;

            viewData.fields.Add(new ViewData.Field { label = Strings.Date, text = o.Date.ToLocalShortDisplayString() });

            if (!String.IsNullOrWhiteSpace(o.Reference))
                viewData.fields.Add(new ViewData.Field { label = Strings.Reference, text = o.Reference });

            // Maps each bank or cash account key to its name and currency so both sides of the
            // transfer can be resolved. A side whose key is unset or not found stays null, which
            // gives a blank name and a null currency.
            var accounts = new Dictionary<Guid, Account>();

            foreach (var a in ApplicationData.Get(FileID).OfType<BankOrCashAccount>())
                accounts.Add(a.Key, new Account { Name = a.Name, Currency = a.Currency });

            Account paidFrom = null;

            if (o.PaidFrom.HasValue && accounts.ContainsKey(o.PaidFrom.Value))
                paidFrom = accounts[o.PaidFrom.Value];

            var currency1 = paidFrom?.Currency;

            Account receivedIn = null;

            if (o.ReceivedIn.HasValue && accounts.ContainsKey(o.ReceivedIn.Value))
                receivedIn = accounts[o.ReceivedIn.Value];

            var currency2 = receivedIn?.Currency;

            viewData.table.columns.Add(new ViewData.Column { label = Strings.Account });
            viewData.table.columns.Add(new ViewData.Column { label = Strings.Outflows, align = "center", nowrap = true });
            viewData.table.columns.Add(new ViewData.Column { label = Strings.Inflows, align = "center", nowrap = true });

            {
                var row = new ViewData.Row();

                row.cells.Add(new ViewData.Cell { text = paidFrom?.Name });
                // The paid-from row shows CreditAmount under outflows, formatted in the paid-from
                // currency.
                row.cells.Add(new ViewData.Cell { value = o.CreditAmount, text = o.CreditAmount.ToCurrencyString(currencyProvider.Get(currency1)) });
                row.cells.Add(new ViewData.Cell { });

                viewData.table.rows.Add(row);
            }

            {
                var row = new ViewData.Row();

                row.cells.Add(new ViewData.Cell { text = receivedIn?.Name });
                row.cells.Add(new ViewData.Cell { });

                // When both currencies match, including when both are null, the inflow is
                // CreditAmount as well. Otherwise the received side shows DebitAmount in its own
                // currency.
                if (currency1 == currency2)
                    row.cells.Add(new ViewData.Cell { value = o.CreditAmount, text = o.CreditAmount.ToCurrencyString(currencyProvider.Get(currency1)) });
                else
                    row.cells.Add(new ViewData.Cell { value = o.DebitAmount, text = o.DebitAmount.ToCurrencyString(currencyProvider.Get(currency2)) });

                viewData.table.rows.Add(row);
            }

            if (currency1 != currency2)
            {
                var s = decimal.One.ToCurrencyString(currencyProvider.Get(currency1));

                s += " = ";

                // A zero on either side gives a rate of zero and avoids dividing by zero. For
                // example, CreditAmount 100 and DebitAmount 85 give "1 = 0.85" (rounded to 4
                // places), then "100 = 85" on the next line.
                if ((o.DebitAmount == 0M) || (o.CreditAmount == 0M))
                    s += decimal.Zero.ToCurrencyString(currencyProvider.Get(currency2));
                else
                    s += Decimal.Round(o.DebitAmount / o.CreditAmount, 4).ToCurrencyString(currencyProvider.Get(currency2));

                s += "\n";

                s += o.CreditAmount.ToCurrencyString(currencyProvider.Get(currency1));

                s += " = ";

                s += o.DebitAmount.ToCurrencyString(currencyProvider.Get(currency2));

                viewData.custom_fields.Add(new ViewData.CustomField { label = Strings.ExchangeRate, text = s });
            }

            return viewData;
        }

        /// <summary>
        /// Holds only the name and currency of a bank or cash account, for building the table.
        /// </summary>
        public sealed class Account
        {
            public String Name;
            public Guid? Currency;
        }
    }
}
