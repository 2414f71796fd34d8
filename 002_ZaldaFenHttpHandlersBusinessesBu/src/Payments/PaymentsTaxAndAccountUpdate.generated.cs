/*
 * Lists and bulk-edits the lines of payments that are not linked to an item, so one account and/or
 * tax code can be set on many lines at once. InnerGet2 builds one Row per matching payment line,
 * sorts the rows by date, filters them by the search keywords and takes one page. It then writes
 * the search form, a table of checkbox rows with a bulk-update footer, and the paging controls.
 * InnerPost either reloads with a new search term or applies the chosen account and tax code to
 * each ticked line and saves the changed payments. The public fields carry the filter and paging
 * state between requests, and FormData mirrors the posted bulk form.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Payments
{
    [global::ProtoBuf.ProtoContract]
    internal sealed partial class PaymentsTaxAndAccountUpdate
        : global::ZaldaFen.HttpHandlers.Businesses.Business.BusinessTemplate
    {
        /// <summary>
        /// Limits the list to payments paid from this bank or cash account; when null, every
        /// visible account is listed and an extra bank account column is shown.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1)]
        public global::System.Guid? BankAccount;

        /// <summary>
        /// Number of search-filtered, date-sorted rows to pass over before the current page starts.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2)]
        public int Skip;

        /// <summary>
        /// Page size. Null means 50, and InnerGet2 writes 50 back into this field before paging.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3)]
        public int? Take;

        /// <summary>
        /// Space-separated keywords. A row is kept only when every keyword appears in its date,
        /// bank account, description, account or tax text.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4)]
        public string Term;

        internal override string GetTitle()
        {
            return global::TwoAccountsWebdotNet.Globalization.Strings.TaxAndAccountUpdate;
        }

        /// <summary>
        /// Gathers the rows and renders the whole page. The rows are built, then sorted, then
        /// counted, then filtered, then paged, and the count before filtering is later used to
        /// report how many rows the search hid.
        /// </summary>
        protected override void InnerGet2()
        {
            // Chart accounts keyed by Key; only their names are used, copied into the accounts map
            // below.
            var generalLedgerAccounts = global::TwoAccountsWebdotNet.Query.GeneralLedgerAccounts.GetAccounts(FileID).ToDictionary(x => x.Key);
            var taxCodes = global::TwoAccountsWebdotNet.ApplicationData.Get(FileID).OfType<global::TwoAccountsWebdotNet.Model.TaxCode>().ToDictionary(x => x.Key, x => x.Name);
            var bankOrCashAccounts = global::TwoAccountsWebdotNet.ApplicationData.Get(FileID).OfType<global::TwoAccountsWebdotNet.Model.BankOrCashAccount>().ToDictionary(x => x.Key, x => x.Name);

            // A non-empty permission list narrows the bank and cash accounts to those the user may
            // see. An empty list leaves all of them visible.
            var userPermissions = GetCurrentUserPermissions(FileID).GetBankCashAccounts();
            if (userPermissions.Length != 0)
            {
                bankOrCashAccounts = global::TwoAccountsWebdotNet.ApplicationData.Get(FileID).OfType<global::TwoAccountsWebdotNet.Model.BankOrCashAccount>().Where(x => userPermissions.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Name);
            }

            var currencyProvider = global::TwoAccountsWebdotNet.Query.Currencies.GetCurrencyProvider(FileID);

            var accounts = new Dictionary<global::System.Guid, string>();
            foreach (var account in generalLedgerAccounts.Values)
            {
                accounts.Add(account.Key, account.Name);
            }

            var accountUpdates = new List<Row>();

            var payments = global::TwoAccountsWebdotNet.ApplicationData.Get(FileID).OfType<global::TwoAccountsWebdotNet.Model.Payment>();
            foreach (var payment in payments)
            {
                // A payment qualifies only when it has a PaidFrom account the user can see, that
                // account matches the BankAccount filter when one is set, and it has lines.
                if (payment.PaidFrom.HasValue && bankOrCashAccounts.ContainsKey(payment.PaidFrom.Value) && (BankAccount == null || payment.PaidFrom.Value == BankAccount.Value) && payment.Lines != null)
                {
                    for (int index = 0; index < payment.Lines.Length; index++)
                    {
                        // Only lines without an Item become rows. Lines posted to an item are left
                        // out of this list.
                        if (payment.Lines[index] != null && payment.Lines[index].Item == null)
                        {

                            // A line with no account, or with an account key not in the chart, is
                            // shown as Suspense.
                            string accountName = global::TwoAccountsWebdotNet.Globalization.Strings.Suspense;
                            if (payment.Lines[index].Account.HasValue && accounts.ContainsKey(payment.Lines[index].Account.Value))
                            {
                                accountName = accounts[payment.Lines[index].Account.Value];
                            }

                            // Lines without a known tax code show "-".
                            string taxCodeName = "-";
                            if (payment.Lines[index].TaxCode.HasValue && taxCodes.ContainsKey(payment.Lines[index].TaxCode.Value))
                            {
                                taxCodeName = taxCodes[payment.Lines[index].TaxCode.Value];
                            }

                            // Key and Index together identify a single payment line. The bulk form
                            // posts them back so InnerPost can find the same line.
                            accountUpdates.Add(new Row
                            {
                                Key = payment.Key,
                                Index = index,
                                BankAccount = bankOrCashAccounts[payment.PaidFrom.Value],
                                Account = accountName,
                                Tax = taxCodeName,
                                Amount = payment.Lines[index].Amount,
                                Date = payment.Date,
                                Description = (!string.IsNullOrWhiteSpace(payment.Lines[index].LineDescription)) ? payment.Lines[index].LineDescription : payment.Description,
                            });
                        }
                    }
                }
            }

            // Newest first. OrderByDescending is stable, so rows with the same date keep the order
            // they were read in, and lines of one payment stay together.
            accountUpdates = accountUpdates.OrderByDescending(x => x.Date).ToList();
            // Count before the search filter; subtracting the filtered count later gives the
            // number of hidden rows.
            var total = accountUpdates.Count;

            if (!string.IsNullOrWhiteSpace(Term))
            {
                // Repeated spaces give empty entries, which are dropped. For example "rent  march"
                // becomes two keywords.
                var keywords = Term.Split(' ').Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
                // The matched text joins the displayed fields with spaces. For example "rent
                // march" keeps a row whose description is "March office rent", because both words
                // occur, ignoring case.
                accountUpdates = accountUpdates.Where(x => ContainsKeywords(x.Date.ToLocalShortDisplayString() + " " + x.BankAccount + " " + x.Description + " " + x.Account + " " + x.Tax, keywords)).ToList();
            }

            if (Take == null)
            {
                Take = 50;
            }

            // A Skip past the end of the list yields no rows, and the empty message is shown.
            var rows = accountUpdates.Skip(Skip).Take((int)Take).ToArray();

            // The assembly version is appended to each resource URL, so a new build changes the
            // URL and browsers fetch fresh files.
            Script("resources/jquery/jquery-1-8-2-min.js?v=" + typeof(global::ZaldaFen.HttpHandlers.Template).Assembly.GetName().Version.ToString());
            Script("resources/select2/select2.js?v=" + typeof(global::ZaldaFen.HttpHandlers.Template).Assembly.GetName().Version.ToString());
            Script("resources/typeahead/typeahead-min.js?v=" + typeof(global::ZaldaFen.HttpHandlers.Template).Assembly.GetName().Version.ToString());

            Link("stylesheet", "text/css", "resources/select2/select2.css?" + typeof(global::ZaldaFen.HttpHandlers.Template).Assembly.GetName().Version.ToString());
            Link("stylesheet", "text/css", "resources/typeahead/typeahead.css?" + typeof(global::ZaldaFen.HttpHandlers.Template).Assembly.GetName().Version.ToString());

            // Turns the Account and TaxCode selects into select2 boxes whose empty choice means
            // "do not update", and makes the header checkbox tick or untick every row checkbox.
            using (Script(false))
            {
                Write("$(function() {");
                Write("$('select[name=Account]').select2({ allowClear: true, placeholder: " + global::ZaldaFen.Extensions.StringExtensions.EncodeJsString(global::TwoAccountsWebdotNet.Globalization.Strings.DoNotTaxAndAccountUpdate) + ", width: '250px' });");
                Write("$('select[name=TaxCode]').select2({ allowClear: true, placeholder: " + global::ZaldaFen.Extensions.StringExtensions.EncodeJsString(global::TwoAccountsWebdotNet.Globalization.Strings.DoNotTaxAndAccountUpdate) + ", width: '150px' });");
                Write("$('#checkAll').click(function(){ $('input.bulk').not(this).prop('checked', this.checked); });");
                Write("                });");
            }

            using (Style())
            {
                Write(".input-group .select2-container .select2-choice { border-bottom-left-radius: 0; border-top-left-radius: 0 }");
                Write(".select2-container .select2-choice { height: 30px; line-height: 30px }");
                Write(".select2-container .select2-choice .select2-chosen { font-size: 12px; color: #555 }");
                Write(".select2-container .select2-choice.select2-default .select2-chosen { color: #ccc }");
                // Uses the font family for the current language when one is defined, otherwise a
                // default sans-serif stack.
                var fontFamily = global::TwoAccountsWebdotNet.Globalization.FontFamilies.GetFontFamily(global::TwoAccountsWebdotNet.Globalization.Strings.CurrentLanguage.Value);
                if (!string.IsNullOrWhiteSpace(fontFamily))
                {
                    Write(".select2-container, .select2-drop { font-size: 12px; font-family: " + fontFamily + " }");
                }
                else
                {
                    Write(".select2-container, .select2-drop { font-size: 12px; font-family: \"Helvetica Neue\",Helvetica,Arial,sans-serif; }");
                }
                Write(".select2-container .select2-choice { background-image: none; box-shadow: 0 1px 1px rgba(0, 0, 0, 0.075) inset }");
                Write(".select2-container .select2-choice { border: 1px solid #ccc }");
                Write(".select2-container-active .select2-choice { border: 1px solid #5897FB }");
                Write(".select2-container .select2-choice .select2-arrow { background: none; border-left: none }");
                Write("table.input td input, table.input td select, table.input td .select2-container { margin-bottom: 0px }");
                Write(".tt-suggestions { font-size: 12px; }");
            }

            using (Div("panel panel-default"))
            {
                // Search form. It posts a Term field, which InnerPost takes as a search request
                // rather than a bulk update.
                using (var form = Form(ToUrl(), null, "POST", FormStyle: "form-inline"))
                {
                    using (Div("panel-heading", Style: "border-bottom: 1px solid #ddd"))
                    {
                        using (Span("header", Style: "margin-right: 10px"))
                        {
                            Write(global::TwoAccountsWebdotNet.Globalization.Strings.TaxAndAccountUpdate);
                        }

                        using (Div("form-group"))
                        {
                            InputText(Label: global::TwoAccountsWebdotNet.Globalization.Strings.Search, Name: "Term", Value: Term, CssClass: "form-control input-sm");
                        }
                        Write("&nbsp;");
                        using (var button = Button(CssClass: "btn btn-default btn-sm"))
                        {
                            Write(global::TwoAccountsWebdotNet.Globalization.Strings.Search);
                        }
                    }
                }

                var hidden = total - accountUpdates.Count;
                // The undo link rebuilds the URL from only BankAccount and FileID, so Term, Skip
                // and Take go back to their defaults.
                HiddenRows(Term, hidden, new PaymentsTaxAndAccountUpdate { BankAccount = BankAccount, FileID = FileID }.ToUrl());

                if (rows.Length == 0)
                {
                    using (Div("well", Style: "text-align: center; padding: 50px"))
                    {
                        using (Span(Style: "color: #ccc; font-size: 18px; font-weight: bold; text-shadow: 1px 1px 0px #fff"))
                        {
                            Write(global::TwoAccountsWebdotNet.Globalization.Strings.Empty);
                        }
                    }
                }
                else
                {
                    // Bulk update form. Each row posts its key and line index, and the footer
                    // posts the chosen account and tax code.
                    using (var form = Form(ToUrl(), null, "POST"))
                    {
                        // Counts rendered rows. It numbers the Items[n] fields and is posted at
                        // the end as the item count.
                        int index = 0;
                        using (var table = Table(CssClass: "table table-striped", Style: "margin-bottom: 0px"))
                        {
                            using (var thead = THead())
                            {
                                using (Tr())
                                {
                                    using (var th = Th(Style: "text-align: center"))
                                    {
                                        InputCheckbox("checkAll", Label: null);
                                    }
                                    using (Th(Style: "text-align: center"))
                                    {
                                        I("fas fa-edit", Style: "font-size: 16px; opacity: 0.25");
                                    }
                                    using (Th(Style: "text-align: center"))
                                    {
                                        Write(global::TwoAccountsWebdotNet.Globalization.Strings.Date);
                                    }
                                    // The bank account column appears only when no single bank
                                    // account is selected. The row cells below test the same
                                    // condition, so header and body stay aligned.
                                    if (BankAccount == null)
                                    {
                                        using (Th())
                                        {
                                            Write(global::TwoAccountsWebdotNet.Globalization.Strings.BankAccount);
                                        }
                                    }
                                    using (Th())
                                    {
                                        Write(global::TwoAccountsWebdotNet.Globalization.Strings.Account);
                                    }
                                    // The tax column, its cells and the tax selector in the footer
                                    // are all shown only when the file has tax codes.
                                    if (taxCodes.Any())
                                    {
                                        using (Th(Style: "text-align: center"))
                                        {
                                            Write(global::TwoAccountsWebdotNet.Globalization.Strings.Tax);
                                        }
                                    }
                                    using (Th())
                                    {
                                        Write(global::TwoAccountsWebdotNet.Globalization.Strings.Description);
                                    }
                                    using (Th(Style: "text-align: right"))
                                    {
                                        Write(global::TwoAccountsWebdotNet.Globalization.Strings.Amount);
                                    }
                                }
                            }

                            // Computed once and passed as Referrer to each edit link.
                            var returnUrl = ToUrl();

                            foreach (var row in rows)
                            {
                                using (Tr())
                                {
                                    using (Td(Style: "width: 1px"))
                                    {
                                        // Browsers submit a checkbox only when it is ticked, but
                                        // the hidden Index is always sent. An unticked row
                                        // therefore comes back with no Key, and InnerPost skips
                                        // any item whose Key is null.
                                        InputCheckbox(CssClass: "bulk", Name: "Items[" + index.ToString() + "].Key", Value: row.Key.ToString());
                                        InputHidden(Name: "Items[" + index.ToString() + "].Index", Value: row.Index.ToString());
                                        index++;
                                    }
                                    using (Td(Style: "width: 1px"))
                                    {
                                        // Opens the payment editor for the whole payment, with
                                        // this page as the referrer.
                                        var edit = new PaymentForm { FileID = this.FileID, Key = row.Key, Referrer = returnUrl }.ToUrl();

                                        using (A(edit, CssClass: "btn btn-default btn-xs"))
                                        {
                                            Write(global::TwoAccountsWebdotNet.Globalization.Strings.Edit);
                                        }
                                    }
                                    using (Td(CssClass: "content", Style: "text-align: center; width: 1px; white-space: nowrap"))
                                    {
                                        Write(row.Date.ToLocalShortDisplayString());
                                    }
                                    if (BankAccount == null)
                                    {
                                        using (Td(CssClass: "content"))
                                        {
                                            // Values are HTML-encoded before writing; null becomes
                                            // an empty cell.
                                            Write(global::System.Net.WebUtility.HtmlEncode(row.BankAccount ?? ""));
                                        }
                                    }
                                    using (Td(CssClass: "content"))
                                    {
                                        // Encoding runs before newlines are replaced, so only the
                                        // inserted br tags are live markup.
                                        Write(global::System.Net.WebUtility.HtmlEncode(row.Account ?? "").Replace("\n", "<br />"));
                                    }
                                    if (taxCodes.Any())
                                    {
                                        using (Td(CssClass: "content", Style: "text-align: center"))
                                        {
                                            Write(global::System.Net.WebUtility.HtmlEncode(row.Tax ?? "").Replace("\n", "<br />"));
                                        }
                                    }
                                    using (Td(CssClass: "content"))
                                    {
                                        Write(global::System.Net.WebUtility.HtmlEncode(row.Description ?? "").Replace("\n", "<br />"));
                                    }
                                    using (Td(CssClass: "content", Style: "font-weight: bold; width: 100px; white-space: nowrap; text-align: right"))
                                    {
                                        // Negative amounts are shown in red.
                                        using (Span(Style: row.Amount < 0 ? "color: red" : null))
                                        {
                                            Write(row.Amount.ToCurrencyString(currencyProvider.Get(), global::ZaldaFen.Extensions.CurrencySymbol.Long));
                                        }
                                    }
                                }
                            }
                        }

                        using (Div("panel-footer"))
                        {
                            using (Table())
                            {
                                using (Tr())
                                {
                                    using (Td(Style: "vertical-align: bottom"))
                                    {
                                        // The arrow points from the footer toward the table; its
                                        // direction flips for right-to-left languages.
                                        var arrow = "fa-arrow-alt-square-up";
                                        if (global::TwoAccountsWebdotNet.Globalization.Languages.IsRightToLeft()) { arrow = "fa-arrow-alt-square-down"; }
                                        I("fas fa-fw " + arrow, Style: "transform: rotate(90deg); font-size: 32px; color: #2ca01c");
                                    }
                                    using (Td(Style: "padding-left: 5px"))
                                    {
                                        using (Label(Style: "margin-bottom: 2px"))
                                        {
                                            Write(global::TwoAccountsWebdotNet.Globalization.Strings.Account);
                                        }
                                        using (Div())
                                        {
                                            using (var select = Select(Name: "Account"))
                                            {
                                                // The blank first option is the select2 placeholder.
                                                // It posts no account, and the lines' accounts are
                                                // then left unchanged.
                                                Option();

                                                using (OptGroup(null, global::TwoAccountsWebdotNet.Globalization.Strings.ProfitAndLossStatement))
                                                {
                                                    // Profit and loss accounts, listed by name.
                                                    foreach (var pandl in global::TwoAccountsWebdotNet.ApplicationData.Get(FileID).OfType<global::TwoAccountsWebdotNet.Model.ProfitAndLossStatementAccount>().OrderBy(x => x.Name))
                                                    {
                                                        var value = pandl.Key.ToString();
                                                        var text = pandl.Name;
                                                        Option(null, value, text);
                                                    }
                                                }

                                                using (OptGroup(null, global::TwoAccountsWebdotNet.Globalization.Strings.BalanceSheet))
                                                {
                                                    foreach (var bs in global::TwoAccountsWebdotNet.ApplicationData.Get(FileID).OfType<global::TwoAccountsWebdotNet.Model.BalanceSheetAccount>().OrderBy(x => x.Name))
                                                    {
                                                        // These control accounts are left out of the
                                                        // choices, so lines cannot be moved into them here.
                                                        if (bs.Key == global::TwoAccountsWebdotNet.Model.Master.AccountKeys.AccountsPayable) { continue; }
                                                        if (bs.Key == global::TwoAccountsWebdotNet.Model.Master.AccountKeys.AccountsReceivable) { continue; }
                                                        if (bs.Key == global::TwoAccountsWebdotNet.Model.Master.AccountKeys.CashAtBank) { continue; }
                                                        if (bs.Key == global::TwoAccountsWebdotNet.Model.Master.AccountKeys.RetainedEarnings) { continue; }

                                                        var value = bs.Key.ToString();
                                                        var text = bs.Name;
                                                        Option(null, value, text);
                                                    }
                                                    {
                                                        var value = global::TwoAccountsWebdotNet.Model.Master.AccountKeys.Suspense.ToString();
                                                        var text = global::TwoAccountsWebdotNet.Globalization.Strings.Suspense;
                                                        Option(null, value, text);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (taxCodes.Any())
                                    {
                                        using (Td(Style: "padding-left: 5px"))
                                        {
                                            using (Label(Style: "margin-bottom: 2px"))
                                            {
                                                Write(global::TwoAccountsWebdotNet.Globalization.Strings.Tax);
                                            }
                                            using (Div())
                                            {
                                                using (var select = Select(Name: "TaxCode"))
                                                {
                                                    // The blank option leaves tax codes unchanged. The
                                                    // "No tax" option posts Guid.Empty, which InnerPost
                                                    // turns into a null tax code.
                                                    Option();
                                                    {
                                                        var value = global::System.Guid.Empty.ToString();
                                                        var text = global::TwoAccountsWebdotNet.Globalization.Strings.NoTax;
                                                        Option(null, value, text);
                                                    }
                                                    // Tax codes listed by name.
                                                    foreach (var taxCode in taxCodes.OrderBy(x => x.Value))
                                                    {
                                                        var value = taxCode.Key.ToString();
                                                        var text = taxCode.Value;
                                                        Option(null, value, text);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    using (Td(Style: "padding-left: 10px; vertical-align: bottom"))
                                    {
                                        // Number of rows rendered, which matches the number of
                                        // Items[n] field pairs above.
                                        InputHidden(Name: "Items", Value: index.ToString());
                                        InputSubmit(CssClass: "btn btn-success", Style: "font-weight: bold", Label: global::TwoAccountsWebdotNet.Globalization.Strings.BulkUpdate);
                                    }
                                }
                            }
                        }
                    }
                }

                using (Panel("p-6"))
                {
                    // Pages over the filtered list, not the pre-search total.
                    Pagination(accountUpdates.Count);
                }

                // When searching, highlights the search terms inside the content cells with
                // mark.js.
                if (!string.IsNullOrWhiteSpace(Term))
                {
                    Script("resources/mark/mark-min.js");
                    using (Script(false))
                    {
                        Write("var instance = new Mark(\"td.content\");");
                        Write("instance.mark(" + global::ZaldaFen.Extensions.StringExtensions.EncodeJsString(Term) + ");");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when every keyword occurs in value, compared ordinally and ignoring
        /// case. An empty keyword array returns true and a null value returns false.
        /// </summary>
        private bool ContainsKeywords(string value, string[] keywords)
        {
            if (value == null) { return false; }
            foreach (var keyword in keywords)
            {
                if (value.IndexOf(keyword, global::System.StringComparison.OrdinalIgnoreCase) == -1)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes a bar with a link that clears the search, but only when a term is set and it hid
        /// at least one row.
        /// </summary>
        private void HiddenRows(string term, int hidden, string undoUrl)
        {
            if (string.IsNullOrWhiteSpace(term) || hidden <= 0)
            {
                return;
            }

            using (Div(Style: "background-color: #ffffee; padding: 5px 10px; font-size: 11px; border-bottom: 1px solid #ddd"))
            {
                Write(".&nbsp;");
                using (A(undoUrl, Style: "font-weight: bold"))
                {
                    Write("<b>" + "Search result. &nbsp;&nbsp;" + "</b>" + global::TwoAccountsWebdotNet.Globalization.Strings.Undo);
                }
            }
        }

        /// <summary>
        /// Writes first, previous, next and last links plus "page X of Y". It writes nothing when
        /// everything fits on one page and the view starts at the first row.
        /// </summary>
        private void Pagination(int total)
        {
            var count = Take ?? 50;
            // Each link is built from a copy, so changing its Skip leaves this page's own state
            // alone. The copy keeps Term, BankAccount and Take.
            var undo = (PaymentsTaxAndAccountUpdate)MemberwiseClone();

            if (total > count || Skip > 0)
            {
                int pages, thisPage, page = 1;
                // DivRem returns the full pages and puts the remainder in thisPage. For example,
                // total 120 and count 50 give pages 2 and remainder 20, so pages becomes 3 and the
                // last page holds 20 rows. With total 100 the remainder is 0, so thisPage becomes
                // 50.
                pages = System.Math.DivRem(total, count, out thisPage);
                if (thisPage > 0) { pages++; }
                if (thisPage == 0) { thisPage = count; }

                if (Skip > 0)
                {
                    // Skip 50 with count 50 gives page 2; Skip 0 stays on page 1.
                    page = (Skip / count) + 1;
                }

                using (Div(CssClass: "text-center"))
                {
                    using (Div(CssClass: "btn-group"))
                    {
                        undo.Skip = 0;
                        using (var first = A(undo.ToUrl(), CssClass: "btn btn-default btn-sm" + ((page <= 1) ? " disabled" : ""), Style: "font-weight: bold; min-width: 60px"))
                        {
                            I("fas fa-step-backward");
                        }
                        // On page 2 with count 50 this gives Skip 0. On page 1 it would be
                        // negative, but that link is disabled.
                        undo.Skip = (page - 2) * count;
                        using (var prev = A(undo.ToUrl(), CssClass: "btn btn-default btn-sm" + ((page <= 1) ? " disabled" : ""), Style: "font-weight: bold; min-width: 60px"))
                        {
                            I("fas fa-backward");
                        }
                    }

                    using (Span(Style: "font-size: 12px; color: #ccc; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; margin-left: 10px; margin-right: 10px"))
                    {
                        Write(string.Format(global::TwoAccountsWebdotNet.Globalization.Strings.Page_XXX_of_XXX, page.ToString(), pages.ToString()));
                    }

                    using (Div(CssClass: "btn-group"))
                    {
                        // Page 2 of 3 with count 50 gives Skip 100.
                        undo.Skip = page * count;
                        using (var next = A(undo.ToUrl(), CssClass: "btn btn-default btn-sm" + ((page >= pages) ? " disabled" : ""), Style: "font-weight: bold; min-width: 60px"))
                        {
                            I("fas fa-forward");
                        }
                        // Starts the last page at its first row: 120 - 20 = 100, or 100 - 50 = 50
                        // when the total divides evenly.
                        undo.Skip = total - thisPage;
                        using (var last = A(undo.ToUrl(), CssClass: "btn btn-default btn-sm" + ((page >= pages) ? " disabled" : ""), Style: "font-weight: bold; min-width: 60px"))
                        {
                            I("fas fa-step-forward");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles both posted forms. A Term field means a search: the term is stored, paging is
        /// reset and the browser is sent back to the list. Otherwise each posted item is looked up
        /// by payment key, checked against the user's bank account permissions and updated. All
        /// changed payments are then passed to ApplicationData.Process in a single call, and the
        /// browser is sent back to the list.
        /// </summary>
        protected override async Task InnerPost()
        {
            var suspense = global::TwoAccountsWebdotNet.ApplicationData.Get(FileID).Single<global::TwoAccountsWebdotNet.Model.BalanceSheetSuspenseAccount>();
            var form = await Request.ReadFormAsync();
            if (form.ContainsKey("Term"))
            {
                Term = form["Term"].ToString();
                // A new search starts from the first page.
                Skip = 0;
                Response.Redirect(ToUrl());
                return;
            }

            var data = HttpFramework.Serialization.Parse<FormData>(form);
            var payments = global::TwoAccountsWebdotNet.ApplicationData.Get(FileID).OfType<global::TwoAccountsWebdotNet.Model.Payment>().ToDictionary(x => x.Key);
            var payments2 = new global::System.Collections.Generic.List<global::TwoAccountsWebdotNet.Model.Payment>();
            var userPermissions = GetCurrentUserPermissions(FileID).GetBankCashAccounts();

            var items = data.Items;
            foreach (var item in items)
            {
                if (item.Key != null && payments.ContainsKey(item.Key.Value))
                {
                    var payment = payments[item.Key.Value];
                    // With a non-empty permission list, lines of payments paid from other
                    // accounts, or with no PaidFrom, are ignored, matching what the list shows.
                    if (userPermissions.Length != 0 && !(payment.PaidFrom.HasValue && userPermissions.Contains(payment.PaidFrom.Value)))
                    {
                        continue;
                    }
                    // Setting an account also clears the line's Item. The Suspense choice is
                    // stored as a null account.
                    if (data.Account.HasValue)
                    {
                        payment.Lines[item.Index].Item = null;
                        if (data.Account == suspense.Key)
                        {
                            payment.Lines[item.Index].Account = null;
                        }
                        else
                        {
                            payment.Lines[item.Index].Account = data.Account;
                        }
                    }
                    // Guid.Empty, the "No tax" option, clears the tax code. Any other value is
                    // stored as given.
                    if (data.TaxCode.HasValue)
                    {
                        if (data.TaxCode.Value == global::System.Guid.Empty)
                        {
                            payment.Lines[item.Index].TaxCode = null;
                        }
                        else
                        {
                            payment.Lines[item.Index].TaxCode = data.TaxCode.Value;
                        }
                    }
                    // A payment with several ticked lines is added once per line, and Distinct
                    // below collapses the repeats so each is processed once.
                    payments2.Add(payment);
                }
            }

            if (payments2.Any())
            {
                global::TwoAccountsWebdotNet.ApplicationData.Process(FileID, payments2.Distinct().ToArray(), GetUserName());
            }

            // Returns to the list with the current filter and paging.
            Response.Redirect(ToUrl());
        }

        /// <summary>
        /// Shape of the bulk form: the chosen account and tax code, each null when left blank, and
        /// one Item per rendered row.
        /// </summary>
        public sealed class FormData
        {
            public global::System.Guid? Account;

            public global::System.Guid? TaxCode;

            public Item[] Items;

            /// <summary>
            /// Key is the payment key and Index the position of the line in that payment's Lines
            /// array.
            /// </summary>
            public sealed class Item
            {
                public global::System.Guid? Key;
                public int Index;
            }
        }

        /// <summary>
        /// One displayed payment line. Key and Index locate the line, and the string fields hold
        /// the display names already resolved in InnerGet2.
        /// </summary>
        public sealed class Row
        {
            public global::System.Guid Key;
            public int Index;
            public global::System.DateTime? Date;
            public string BankAccount;
            public string Account;
            public string Tax;
            public decimal Amount;
            public string Description;
        }
    }
}
