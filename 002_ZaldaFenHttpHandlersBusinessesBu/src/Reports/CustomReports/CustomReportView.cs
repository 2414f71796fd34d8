/*
 * Renders a user-defined report over general-ledger transactions and builds the data behind it.
 * GetViewModel runs the ledger query for the report's dates, filters the rows with each where
 * element, sorts them with the order-by elements, keeps the select columns whose members resolve,
 * and shapes the result as flat rows, collapsed summary rows or nested groups. InnerGet2 loads the
 * report by Key, builds that model, writes the toolbar, an inline-edit modal and an optional pager
 * rebuilt from Referrer, then the table; Print and PrintTotals walk the model recursively. Values
 * are read by member name through ObjectAccessor in the GetValue overloads, and
 * GetFieldTypeOrPropertyType uses reflection to pick which filters and sorts apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HttpFramework.Html;
using ProtoBuf;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Globalization;
using FastMember;
using HttpFramework;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports;
using static TwoAccountsWebdotNet.Model.CustomReport;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomReports
{
    [ProtoContract]
    internal sealed partial class CustomReportView : ZaldaFen.HttpHandlers.Businesses.Business.BaseView
    {
        /// <summary>
        /// Uses the stored report's name when it is not blank, and the generic custom report label
        /// otherwise, including when no report matches Key.
        /// </summary>
        internal override string GetTitle()
        {
            var name = ApplicationData.Get(FileID).SingleOrDefault<CustomReport>(Key)?.Name;
            if (!string.IsNullOrWhiteSpace(name)) return name;
            return Strings.CustomReport;
        }
        internal override void GetHtml()
        {
            Write("Not implemented");
        }

        /// <summary>
        /// Builds the whole page. A missing report, or any exception while the view model is built,
        /// sends the user back to the custom report list instead of rendering a partial page.
        /// </summary>
        protected override void InnerGet2()
        {
            var report = ApplicationData.Get(FileID).SingleOrDefault<CustomReport>(Key);
            if (report == null)
            {
                Response.Redirect(new CustomReports { FileID = FileID }.ToUrl());
                return;
            }


            // This page's own URL, passed as Referrer to the edit, inline-edit and clone form
            // links so the form can return here.
            string referrer = ToUrl();
            var view = new ViewModel();
            try
            {
                // All query, filter and grouping work happens here, so a failure anywhere in it
                // lands in the catch below.
                view = GetViewModel(report, FileID);
            }
            catch
            {
                Response.Redirect(new CustomReports { FileID = FileID }.ToUrl());
                return;
            }
            // Gives every element in the printable area a zero-width solid black border, so
            // PrintTotals only has to set border-top-width and border-bottom-width to draw its
            // rules.
            using (Style())
            {
                Write("#printable-content table { width: 100%; border-collapse: separate }");
                Write("#printable-content td, #printable-content th { padding: 0px; vertical-align: top; font-weight: normal }");
                Write("#printable-content * { border-width: 0px; border-color: #000; border-style: solid }");
            }
            using (Div())
            {
                using (Panel("p-6"))
                {
                    using (Div("flex items-center flex-wrap space-x-4 rtl:space-x-reverse print:hidden"))
                    {
                        using (Header())
                        {
                            Write(System.Net.WebUtility.HtmlEncode(!string.IsNullOrWhiteSpace(view.Name) ? view.Name : Strings.CustomReport));
                        }
                    }
                    // Hidden when printing, like the toolbar, so only the printable content
                    // reaches paper.
                    Hr("margin-bottom: 15px;", "print:hidden");
                    using (Div("flex items-center flex-wrap space-x-4 rtl:space-x-reverse print:hidden"))
                    {
                        using (Div("flex space-x-2 rtl:space-x-reverse"))
                        {
                            using (A(new CustomReportForm { FileID = FileID, Key = Key, Referrer = referrer }.ToUrl(), className: "btn btn-sm btn-default", style: "font-weight: bold"))
                            {
                                Write(Strings.Edit);
                            }
                            // Inline CSS and script for the edit modal. showModal and hideModal
                            // both toggle the modal's visibility. onMyFrameLoad works on the form
                            // loaded in the iframe: it removes every print:hidden element, appends
                            // the inline-edit label to the first heading and hides its neighbour,
                            // removes links matched by their Delete text, and blocks the frame's
                            // context menu. It also hides some buttons, attachment controls and
                            // pager groups on this page; hideModal shows them again.
                            Write(@"<style> #modalEdit { position: fixed; left: 10%; top: 10%; height: 530px; width: 80%; background-color: white; display: none; border: solid; border-width: 10px; border-radius: 12px; border-color: #484578a3; } .close { position: absolute; right: 15px; top: 0px; background-color: white; border-radius: 50%; border: 1px solid black; text-align: center; } iframe { width: 100%; height: 100%; } </style> <script> function showModal() { /* $('#modalEdit').hide(700); */ $('#modalEdit').fadeToggle('slow'); } function hideModal() { /* $('#modalEdit').hide(700); */ $('#modalEdit').fadeToggle('slow'); Array.from(document.getElementsByTagName('button')).forEach(function (element, index, array) { if (element.innerText== 'Copy to' || element.innerText== 'অনুলিপি') { element.style.display = 'block' } }); Array.from(document.getElementsByClassName('border-start-none')).forEach(function (element, index, array) { element.parentNode.style.display = 'block' }); Array.from(document.getElementsByClassName('fa-paperclip')).forEach(function (element, index, array) {element.parentElement.parentElement.style.display = 'block' }); } function onMyFrameLoad() { var iframeEdit = document.getElementById('myIFrame'); var iframeEditHtml = iframeEdit.contentDocument || iframeEdit.contentWindow.document; /* inLine html */ Array.from(iframeEditHtml.getElementsByClassName('print:hidden')).forEach( function(element, index, array) { element.remove() } );" +
                             "iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[0].innerText = iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[0].innerText + \" \u2060— " + Strings.InLineEdit + "\"; iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[1].style.color = 'transparent' ;" +
                             @"; /* dlt btn */ Array.from(iframeEditHtml.getElementsByTagName('a')).forEach(function (element, index, array) { if (element.innerText== 'Delete' || element.innerText== 'মুছুন') { element.remove()} }); window.frames['myIFrame'].contentDocument.oncontextmenu = function(){ return false; }; Array.from(document.getElementsByTagName('button')).forEach(function (element, index, array) { if (element.innerText== 'Copy to' || element.innerText== 'অনুলিপি') { element.style.display = 'none' } }); Array.from(document.getElementsByClassName('border-start-none')).forEach(function (element, index, array) { element.parentNode.style.display = 'none' }); Array.from(document.getElementsByClassName('fa-paperclip')).forEach(function (element, index, array) {element.parentElement.parentElement.style.display = 'none' }); } </script>");
                            // jQuery supplies fadeToggle. The functions above only call it when
                            // they run, so loading it after they are defined is enough.
                            Script("resources/jquery/jquery-1-8-2-min.js");

                            // The iframe named modal_Edit is the target of the inline-edit link
                            // below, and its onload handler runs onMyFrameLoad each time the frame
                            // loads a page.
                            Write(@"<div id=""modalEdit""> <div class=""close"" onClick=""hideModal()"">&times;</div> <iframe name=""modal_Edit"" src="""" onload=""onMyFrameLoad(this)"" id=""myIFrame""></iframe> </div>");

                            // Written as raw HTML because the anchor needs target and onclick
                            // attributes. It uses the same form URL as the Edit button, but loads
                            // it into the modal iframe while showModal reveals the modal.
                            var inlineEditLink = @"<a href=""" + new CustomReportForm { FileID = FileID, Key = Key, Referrer = referrer }.ToUrl() + @""" class=""btn btn-sm btn-default"" style=""font-weight: bold"" target=""modal_Edit"" onclick=""showModal()"">" + 
                                Strings.InLineEdit + @"</a>";
                            Write(inlineEditLink);
                            // Passing Key as Clone rather than Key asks the form for a copy of
                            // this report instead of an edit of it.
                            using (A(new CustomReportForm { FileID = FileID, Clone = Key, Referrer = referrer }.ToUrl(), className: "btn btn-sm btn-default", style: "font-weight: bold"))
                            {
                                Write(Strings.Clone);
                            }

                        }
                        using (Div())
                        {
                            // Joins the non-blank parts with " - ". For example, FileID "F1", name
                            // "Expenses" and a blank description give "F1 - Expenses". The same
                            // text is used for both PrintEmailButtons arguments.
                            var subject = string.Join(" - ",
                                new[] { FileID, view.Name, view.Description }.Where(x => !string.IsNullOrWhiteSpace(x)));
                            PrintEmailButtons(subject, subject, key: Key);
                            ExportButton();
                        }
                        using (Div(className: "paginationReports-container", style: "margin-left: auto; padding-left: 10px; text-align: right; white-space: nowrap; display: flex; align-items: center; justify-content: flex-end; gap: 2px; flex-wrap: wrap;"))
                        {
                            // The pager is drawn only when the request carries a position, a
                            // maximum and the referring list URL; without any of them this
                            // container stays empty.
                            if (Position != null && MaxPosition != null && Referrer != null)
                            {
                                using (Style())
                                {
                                    // Right-to-left pages remove the border on the opposite side,
                                    // so each pair of buttons still joins into one control.
                                    if (Languages.IsRightToLeft())
                                    {
                                        Write(".border-start-none { border-right: none; border-bottom-right-radius: 0px; border-top-right-radius: 0px }");
                                        Write(".border-end-none { border-bottom-left-radius: 0px; border-top-left-radius: 0px }");
                                    }
                                    else
                                    {
                                        Write(".border-start-none { border-left: none; border-bottom-left-radius: 0px; border-top-left-radius: 0px }");
                                        Write(".border-end-none { border-bottom-right-radius: 0px; border-top-right-radius: 0px }");
                                    }
                                }

                                // On narrow screens the pager is centred on its own line and its
                                // buttons shrink.
                                Write(@"<style>@media (max-width: 576px) { .paginationReports-container { justify-content: center; margin-left: 0; padding-left: 0; width: 100%; margin-top: 8px; } .paginationReports-container .btn { padding: 0.25rem 0.5rem; min-width: 40px !important; } .paginationReports-container span { margin: 0 5px !important; } }</style>");

                                var context = Referrer;
                                if (!string.IsNullOrWhiteSpace(context))
                                {
                                    // The handler name is the text before '?' without its first
                                    // character, and value is the text between "&Array=" and the
                                    // next '&'. For example, "/Reports?x=1&Array=abc&y=2" gives
                                    // host "Reports" and value "abc".
                                    var host = context.Split('?')[0].Substring(1);
                                    var value = context.Split("&Array=")[1].Split("&")[0];

                                    // Only handlers registered under that name are considered;
                                    // otherwise no pager buttons are written.
                                    if (Assembly.ContainsHttpHandler(host))
                                    {
                                        var type = Assembly.GetHttpHandlerType(host);
                                        if (type != null)
                                        {
                                            // The referring list is rebuilt from its serialized
                                            // state. For a Table, Redirect is a 1-based position.
                                            var table = Serialization.Deserialize2(type, value) as Table;
                                            if (table != null)
                                            {
                                                // Each link sets the shared Redirect value and calls
                                                // ToUrl right away, so every URL captures the value
                                                // set just before it. Reordering these steps would
                                                // mix up the targets. The targets are first 1,
                                                // previous Position-1, next Position+1 and last
                                                // MaxPosition.
                                                table.Redirect = 1;
                                                // First and previous are disabled at position 1 or
                                                // below. For example, at position 1 of 5 only next
                                                // and last stay active.
                                                using (A(table.ToUrl(), className: "btn btn-default btn-sm border-end-none" + (Position.Value <= 1 ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
                                                {
                                                    I("fas fa-step-backward");
                                                }
                                                table.Redirect = Position.Value - 1;
                                                using (A(table.ToUrl(), className: "btn btn-default btn-sm border-start-none" + (Position.Value <= 1 ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
                                                {
                                                    I("fas fa-backward");
                                                }
                                                using (Span(style: "font-size: 12px; color: #ccc; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; margin-left: 10px; margin-right: 10px"))
                                                {
                                                    // Shows position and maximum with the current
                                                    // culture's group separators, for example "1,234 /
                                                    // 5,000".
                                                    Write(Position.Value.ToString("N0", System.Threading.Thread.CurrentThread.CurrentCulture) + " / " + MaxPosition.Value.ToString("N0", System.Threading.Thread.CurrentThread.CurrentCulture));
                                                }
                                                table.Redirect = Position.Value + 1;
                                                using (A(table.ToUrl(), className: "btn btn-default btn-sm border-end-none" + ((Position >= MaxPosition) ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
                                                {
                                                    I("fas fa-forward");
                                                }
                                                table.Redirect = MaxPosition.Value;
                                                using (A(table.ToUrl(), className: "btn btn-default btn-sm border-start-none" + (Position.Value >= MaxPosition.Value ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
                                                {
                                                    I("fas fa-step-forward");
                                                }
                                            }
                                            else if (type.GetField("Redirect") != null)
                                            {
                                                // Reached only when the handler type is not a Table
                                                // but has a public Redirect field. Here the position
                                                // is 0-based and Redirect is set by name through an
                                                // ObjectAccessor.
                                                var reports = Serialization.Deserialize2(type, value) as BusinessTemplate;
                                                if (reports != null)
                                                {
                                                    var instance = ObjectAccessor.Create(reports);
                                                    instance["Redirect"] = 0;
                                                    using (A(reports.ToUrl(),
                                                        className: "btn btn-default btn-sm border-end-none" + (Position.Value <= 0 ? " disabled" : ""),
                                                        style: "font-weight: bold; min-width: 60px"))
                                                    {
                                                        I("fas fa-step-backward");
                                                    }

                                                    instance["Redirect"] = Position.Value - 1;
                                                    using (A(reports.ToUrl(),
                                                        className: "btn btn-default btn-sm border-start-none" + (Position.Value <= 0 ? " disabled" : ""),
                                                        style: "font-weight: bold; min-width: 60px"))
                                                    {
                                                        I("fas fa-backward");
                                                    }

                                                    // Adds one to both values because positions are
                                                    // 0-based in this branch. For example, Position 2
                                                    // and MaxPosition 9 display "3 / 10".
                                                    using (Span(style: "font-size: 12px; color: #ccc; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; margin-left: 10px; margin-right: 10px"))
                                                    {
                                                        Write((Position.Value + 1).ToString("N0", System.Threading.Thread.CurrentThread.CurrentCulture) + " / " +
                                                            (MaxPosition.Value + 1).ToString("N0", System.Threading.Thread.CurrentThread.CurrentCulture));
                                                    }

                                                    instance["Redirect"] = Position.Value + 1;
                                                    // Next and last are disabled once Position has
                                                    // reached MaxPosition. The lifted comparison is
                                                    // false if either is null, but both were checked
                                                    // above.
                                                    using (A(reports.ToUrl(),
                                                        className: "btn btn-default btn-sm border-end-none" + ((Position >= MaxPosition) ? " disabled" : ""),
                                                        style: "font-weight: bold; min-width: 60px"))
                                                    {
                                                        I("fas fa-forward");
                                                    }

                                                    instance["Redirect"] = MaxPosition;
                                                    using (A(reports.ToUrl(),
                                                        className: "btn btn-default btn-sm border-start-none" + (Position.Value >= MaxPosition.Value ? " disabled" : ""),
                                                        style: "font-weight: bold; min-width: 60px"))
                                                    {
                                                        I("fas fa-step-forward");
                                                    }

                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                using (Div(className: "lg:flex bg-neutral-100 border-t dark:bg-slate-800 shadow-inner p-0 lg:p-8 print:shadow-none print:p-0 print:border-0"))
                {
                    // The element with id printable-content holds the report itself. The CSS
                    // written at the start of the page is scoped to it.
                    using (Div(id: "printable-content",
                            className: "bg-white border border-neutral-300 dark:bg-slate-900 shadow rounded-lg print:shadow-none print:grow p-8 print:p-0 print:border-0 overflow-x-auto lg:overflow-visible",
                            style: "overflow: overlay; width: -webkit-fill-available; width: -moz-available; width: -ms-available; width: -o-available;font-size: 12px"))

                    {
                        using (var table = Table(className: "table-striped table-hover", style: "padding: 30px"))
                        {

                            using (THead())
                            {
                                // The business name heads the report; when it is blank the FileID
                                // is shown instead. All header text is HTML-encoded.
                                var name = ApplicationData.Get(FileID).Single<BusinessDetails>().Name;
                                if (string.IsNullOrWhiteSpace(name)) name = FileID;
                                // A colSpan of 99 lets title cells span the whole table whatever
                                // the column count.
                                using (Tr())
                                    using (Th(style: "font-weight: bold; font-size: 16px; text-align: center; padding-bottom: 10px", colSpan: 99))
                                        Write(System.Net.WebUtility.HtmlEncode(name));
                                using (Tr())
                                    using (Th(style: "font-weight: bold; font-size: 24px; text-align: center; padding-bottom: 10px", colSpan: 99))
                                        Write(System.Net.WebUtility.HtmlEncode(view.Name));
                                using (Tr())
                                    using (Th(style: "font-weight: bold; font-size: 16px; text-align: center; padding-bottom: 10px", colSpan: 99))
                                        Write(System.Net.WebUtility.HtmlEncode(view.Description));
                                using (Tr())
                                    using (Th(colSpan: 99))
                                        Write("&nbsp;");
                                // Column headers are drawn only when the model has columns.
                                // Decimal columns are right-aligned and 80px wide, so amounts line
                                // up with the totals.
                                if (view.Columns != null)
                                {
                                    using (Tr())
                                    {
                                        foreach (var column in view.Columns)
                                        {
                                            using (Th(style: "vertical-align: bottom; border-bottom: 1px solid #000; font-weight: bold; padding: 3px" + (column.IsDecimal ? "; text-align: right; width: 80px" : "")))
                                                Write(System.Net.WebUtility.HtmlEncode(column.Name));
                                        }
                                    }
                                    using (Tr())
                                    {
                                        using (Th(style: "padding: 3px", colSpan: 99))
                                            Write("&nbsp;");
                                    }
                                }
                            }

                            if (view.Columns != null)
                            {
                                using (TBody())
                                {
                                    // The columns are passed as an array because PrintTotals
                                    // addresses them by index alongside each row's decimals.
                                    Print(view.Groups, view.Columns.ToArray(), view.Rows, 0);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursive body writer. For each group it writes a bold header row indented 3 + level*20
        /// px (level 2 gives 43px), then its children at level+1, then a totals row over all of the
        /// group's descendant rows. At level 0, a grand-total row follows the groups and follows
        /// the flat rows.
        /// </summary>
        private void Print(IEnumerable<GroupRow> groups, Column[] columns, IEnumerable<Row> rows, int level)
        {
            if (groups != null)
            {
                foreach (var group in groups)
                {
                    using (Tr())
                    {
                        using (Td(style: "font-weight: bold; padding: 3px; padding-left: " + (3 + level * 20) + "px", colSpan: 99))
                        {
                            var value = GetText(group.Value);
                            // A blank group value shows as an italic Empty label. That text is
                            // markup and is not encoded, while real values are HTML-encoded.
                            if (string.IsNullOrWhiteSpace(value)) value = "<i>" + Strings.Empty + "</i>";
                            else value = System.Net.WebUtility.HtmlEncode(value);
                            Write(value);
                        }
                    }

                    Print(group.Groups, columns, group.Rows, level + 1);
                    // GetAllRows includes rows from every nested level, so a parent group's totals
                    // cover its subgroups.
                    PrintTotals(Strings.Total + " — " + GetText(group.Value), columns, group.GetAllRows(), level + 1, true);
                }

                // The grand total flattens every top-level group, so it adds up the same rows as
                // the group totals.
                if (level == 0)
                    PrintTotals(string.Empty, columns, groups.SelectMany(x => x.GetAllRows()), 0, true);
            }

            if (rows != null)
            {
                foreach (var row in rows)
                {
                    using (Tr())
                    {
                        // Only the first cell of a row carries the level indent. The style is
                        // reset after each cell, so right alignment added for a decimal cell does
                        // not leak into the next one.
                        var style = "padding: 3px; padding-left: " + (3 + level * 20) + "px";
                        foreach (var cell in row.Cells)
                        {
                            if (cell is decimal)
                                style += "; text-align: right";

                            using (Td(style: style))
                                Write(System.Net.WebUtility.HtmlEncode(GetText(cell)));

                            style = "padding: 3px";
                        }
                    }
                }

                if (level == 0)
                    PrintTotals(string.Empty, columns, rows, 0, true);
            }
        }

        /// <summary>
        /// Writes one totals row. For a level-0 highlighted total, a blank spacer row comes first.
        /// Decimal columns show the sum of that column's values, and the other columns get empty
        /// cells.
        /// </summary>
        private void PrintTotals(string name, Column[] columns, IEnumerable<Row> rows, int level, bool highlight)
        {
            if (level == 0 && highlight)
            {
                using (Tr())
                {
                    using (Td())
                        Write("&nbsp;");
                }
            }

            using (Tr())
            {

                var style = "padding: 3px; padding-left: " + (3 + level * 20) + "px";
                if (highlight) style += "; font-weight: bold";
                if (level == 0 && highlight) style += "; border-top-width: 1px; border-bottom-width: 1px";

                // Deferred: the GetDecimals projection runs again for each decimal column when Sum
                // enumerates it. x[i] relies on every row having one cell per column in column
                // order, which the GetRows methods produce.
                var decimals = rows.Select(x => x.GetDecimals());
                for (int i = 0; i < columns.Length; i++)
                {
                    string style2 = "padding: 3px; white-space: nowrap; text-align: right";
                    if (highlight)
                    {
                        // Rule borders go on every cell of a level-0 highlighted row, but only on
                        // the decimal cells of group totals.
                        if (columns[i].IsDecimal || level == 0)
                            style2 += "; border-top-width: 1px; border-bottom-width: 1px";
                    }

                    if (columns[i].IsDecimal)
                    {
                        // Sum over nullable decimals skips nulls and gives 0 when no row has a
                        // value, so the cell always shows a number.
                        var total = decimals.Sum(x => x[i]);
                        using (Td(style: style2))
                            Write(total.ToNumberString());
                    }
                    else
                    {
                        using (Td(style: style2))
                        { }
                    }
                }
            }
        }
        /// <summary>
        /// Turns a cell or group value into display text. Named objects use GetName, dates the
        /// local short display format, decimals the number format, and anything else ToString. Null
        /// becomes an empty string.
        /// </summary>
        private string GetText(object o)
        {
            if (o == null) return string.Empty;

            if (o is NamedObject)
            {
                return ((NamedObject)o).GetName();
            }
            else if (o is DateTime)
            {
                return ((DateTime)o).ToLocalShortDisplayString();
            }
            else if (o is decimal)
            {
                return ((decimal)o).ToNumberString();
            }
            else
            {
                return o.ToString();
            }
        }

        /// <summary>
        /// Builds the report data. The ledger is queried for the period, each where element narrows
        /// the transactions and each order-by element adds a sort key. Only select and group-by
        /// elements whose member path resolves on GeneralLedgerTransaction take part. The result
        /// fills Rows or Groups, never both.
        /// </summary>
        public static ViewModel GetViewModel(CustomReport report, string fileId)
        {
            var view = new ViewModel();
            view.Name = report.Name;
            view.Description = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString());

            var type = typeof(GeneralLedgerTransaction);
            var query = new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(fileId).CalculateInventoryCostOfGoodsSold().DisposeFixedAssets().DisposeIntangibleAssets().CalculateRealizedInvestmentGains();
            // On the cash basis, invoices are matched automatically and converted to cash basis
            // over a window that starts the day before FromDate.
            if (report.AccountingMethod == AccountingBasis.Cash)
            {
                //  POSTING INVOICES
                query = query.AutomaticallyMatchSalesInvoices().AutomaticallyMatchPurchaseInvoices()
                            .ConvertSalesInvoicesToCashBasis2(report.FromDate.AddDays(-1), report.ToDate)
                            .ConvertPurchaseInvoicesToCashBasis2(report.FromDate.AddDays(-1), report.ToDate);
            }

            // Foreign exchange accounts are revalued for the report period before filtering.
            query = query.RevaluateForeignExchangeAccounts(report.FromDate, report.ToDate);


            // Keeps entries dated inclusively between FromDate and ToDate that either have no
            // transaction or have a general-ledger one, in date order. Each entry is wrapped in an
            // ObjectAccessor so members can be read by name. Nothing runs until the sequence is
            // enumerated.
            var transactions = query.Where(x => x.Date >= report.FromDate && x.Date <= report.ToDate && (x.Transaction == null || x.Transaction.IsGeneralLedgerTransaction())).OrderBy(x => x.Date).Select(x => ObjectAccessor.Create(x));
            // Each where element adds a further filter. Elements whose member path does not
            // resolve are skipped, as are operators that do not fit the member type or lack their
            // operand. Each lambda captures its own loop element, so deferred execution still sees
            // the right one.
            if (report.HasWhere && report.Where != null)
            {
                foreach (var whereElement in report.Where)
                {
                    var memberType = GetFieldTypeOrPropertyType(type, whereElement.GetFullname());
                    if (memberType != null)
                    {
                        if (memberType == typeof(DateTime) || memberType == typeof(DateTime?))
                        {
                            if (whereElement.DateOperator == DateOperator.Between)
                            {
                                // A null date makes both lifted comparisons false, so entries
                                // without that date are excluded from Between.
                                transactions = transactions.Where(x => (GetValue(x, whereElement) as DateTime?) >= whereElement.StartDate && (GetValue(x, whereElement) as DateTime?) <= whereElement.EndDate);
                            }
                        }
                        if (memberType == typeof(decimal) || memberType == typeof(decimal?))
                        {
                            if (whereElement.DecimalOperator == DecimalOperator.LessThan && whereElement.Decimal != null)
                            {
                                // A missing decimal counts as 0. For example, with LessThan 100 an
                                // entry with no amount is kept, and with GreaterThan 0 it is
                                // dropped.
                                transactions = transactions.Where(x => ((GetValue(x, whereElement) as decimal?) ?? 0) < whereElement.Decimal.Value);
                            }
                            else if (whereElement.DecimalOperator == DecimalOperator.GreaterThan && whereElement.Decimal != null)
                            {
                                transactions = transactions.Where(x => ((GetValue(x, whereElement) as decimal?) ?? 0) > whereElement.Decimal.Value);
                            }
                            else if (whereElement.DecimalOperator == DecimalOperator.HasValue)
                            {
                                transactions = transactions.Where(x => ((GetValue(x, whereElement) as decimal?) ?? 0) != 0);
                            }
                            else if (whereElement.DecimalOperator == DecimalOperator.HasNoValue)
                            {
                                transactions = transactions.Where(x => ((GetValue(x, whereElement) as decimal?) ?? 0) == 0);
                            }
                        }
                        // Named objects are compared by Key. When the member is null, Equals
                        // excludes the entry and DoesNotEqual keeps it, because null differs from
                        // any key.
                        if (memberType.IsSubclassOf(typeof(NamedObject)))
                        {
                            if (whereElement.ObjectOperator == ObjectOperator.Equals && whereElement.Object != null)
                            {
                                transactions = transactions.Where(x => (GetValue(x, whereElement) as NamedObject)?.Key == whereElement.Object.Value);
                            }
                            else if (whereElement.ObjectOperator == ObjectOperator.DoesNotEqual && whereElement.Object != null)
                            {
                                transactions = transactions.Where(x => (GetValue(x, whereElement) as NamedObject)?.Key != whereElement.Object.Value);
                            }
                            else if (whereElement.ObjectOperator == ObjectOperator.HasNoValue)
                            {
                                transactions = transactions.Where(x => GetValue(x, whereElement) == null);
                            }
                            else if (whereElement.ObjectOperator == ObjectOperator.HasValue)
                            {
                                transactions = transactions.Where(x => GetValue(x, whereElement) != null);
                            }
                        }
                        if (memberType == typeof(bool))
                        {
                            // Only non-nullable bool members qualify. Is treats a missing value as
                            // false, and IsNot keeps only values that are exactly false.
                            if (whereElement.BooleanOperator == BooleanOperator.Is)
                            {
                                transactions = transactions.Where(x => (GetValue(x, whereElement) as bool?) ?? false);
                            }
                            else if (whereElement.BooleanOperator == BooleanOperator.IsNot)
                            {
                                transactions = transactions.Where(x => (GetValue(x, whereElement) as bool?) == false);
                            }
                        }
                        if (memberType == typeof(string))
                        {
                            if (whereElement.StringOperator == StringOperator.Contains && !string.IsNullOrWhiteSpace(whereElement.String))
                            {
                                // string.Contains is ordinal and case-sensitive. Null or
                                // non-string values fail Contains and pass DoesNotContain.
                                transactions = transactions.Where(x => GetValue(x, whereElement) is string && ((string)GetValue(x, whereElement)).Contains(whereElement.String));
                            }
                            else if (whereElement.StringOperator == StringOperator.DoesNotContain && !string.IsNullOrWhiteSpace(whereElement.String))
                            {
                                transactions = transactions.Where(x => !(GetValue(x, whereElement) is string) || !((string)GetValue(x, whereElement)).Contains(whereElement.String));
                            }
                            else if (whereElement.StringOperator == StringOperator.HasNoValue)
                            {
                                // Whitespace-only text counts as having no value.
                                transactions = transactions.Where(x => string.IsNullOrWhiteSpace(GetValue(x, whereElement) as string));
                            }
                            else if (whereElement.StringOperator == StringOperator.HasValue)
                            {
                                transactions = transactions.Where(x => !string.IsNullOrWhiteSpace(GetValue(x, whereElement) as string));
                            }
                        }
                    }
                }
            }
            // Sorting on a constant key keeps the date order from the query, because the sort is
            // stable. It also gives the IOrderedEnumerable that the ThenBy casts below require,
            // even when the report has no order-by.
            transactions = transactions.OrderBy(x => true);
            if (report.HasOrderBy && report.OrderBy != null)
            {
                foreach (var orderElement in report.OrderBy)
                {
                    var memberType = GetFieldTypeOrPropertyType(type, orderElement.GetFullname());
                    if (memberType != null)
                    {
                        // Named objects and ledger accounts sort by their display name, so they
                        // order alphabetically. Other members sort by their raw value.
                        if (!memberType.IsSubclassOf(typeof(NamedObject)) && memberType != typeof(IGeneralLedgerAccount))
                        {
                            if (orderElement.SortOrder != TwoAccountsWebdotNet.Model.Enums.SortOrder.Ascending)
                                transactions = ((IOrderedEnumerable<ObjectAccessor>)transactions).ThenByDescending(x => GetValue(x, orderElement));
                            else
                                transactions = ((IOrderedEnumerable<ObjectAccessor>)transactions).ThenBy(x => GetValue(x, orderElement));
                        }
                        else
                        {
                            if (orderElement.SortOrder != TwoAccountsWebdotNet.Model.Enums.SortOrder.Ascending)
                                transactions = ((IOrderedEnumerable<ObjectAccessor>)transactions).ThenByDescending(x => (GetValue(x, orderElement) as NamedObject)?.GetName());
                            else
                                transactions = ((IOrderedEnumerable<ObjectAccessor>)transactions).ThenBy(x => (GetValue(x, orderElement) as NamedObject)?.GetName());
                        }
                    }
                }
            }

            // Select elements whose member path does not resolve are dropped here, so the columns
            // and every row's cells stay aligned with each other.
            var columns = new List<SelectElement>();
            foreach (var selectedElement in report.Select)
            {
                var memberType = GetFieldTypeOrPropertyType(type, selectedElement.GetFullname());
                if (memberType != null)
                {
                    columns.Add(selectedElement);
                }
            }

            var columns2 = new List<Column>();
            foreach (var selectedElement in columns)
            {
                // An explicit display name wins. Otherwise the localized primary and secondary
                // field names are joined with a space, skipping blank parts. For example, primary
                // "Account" and secondary "Name" give their localized forms separated by a space.
                string fieldName = selectedElement.DisplayName;
                if (string.IsNullOrWhiteSpace(fieldName))
                {
                    var selectedPrimaryName = Strings.GetPropertyValue(selectedElement.SelectPrimaryField.Name);
                    string selectedSecondaryName = string.Empty;
                    if (selectedElement.SelectSecondaryField?.Name != null)
                    {
                        selectedSecondaryName = Strings.GetPropertyValue(selectedElement.SelectSecondaryField.Name);
                        // For a custom field, the part after the first dot of the looked-up text
                        // is parsed as a Guid, and that custom field's name is used. A missing
                        // field gives null, which the join below then skips.
                        if (selectedElement.SelectSecondaryField.Name.StartsWith("CustomFields."))
                        {
                            selectedSecondaryName = ApplicationData.Get(fileId).SingleOrDefault<CustomField>(Guid.Parse(selectedSecondaryName.Split('.')[1]))?.Name;
                        }
                    }
                    fieldName = string.Join(" ", new[] { selectedPrimaryName, selectedSecondaryName }.Where(x => !string.IsNullOrWhiteSpace(x)));
                }

                var memberType = GetFieldTypeOrPropertyType(type, selectedElement.GetFullname());

                // IsDecimal drives right alignment and whether PrintTotals sums the column.
                bool isDecimal = memberType == typeof(decimal) || memberType == typeof(decimal?);

                columns2.Add(new Column { Key = (selectedElement.SelectPrimaryField?.Name + selectedElement.SelectSecondaryField?.Name), Name = fieldName, IsDecimal = isDecimal });
            }
            view.Columns = columns2;

            if (string.IsNullOrWhiteSpace(view.Name)) view.Name = Strings.CustomReport;

            // Group-by elements are kept only when their member path resolves, in the report's
            // order, and they form the grouping hierarchy.
            var groupColumns = report.GroupBy.Where(x => GetFieldTypeOrPropertyType(type, x.GetFullname()) != null).ToArray();
            // One grouping level with collapsing produces one summary row per distinct value. Any
            // other grouping builds nested groups. No usable grouping produces one row per
            // transaction.
            if (report.HasGroupBy && groupColumns.Length == 1 && report.GroupsToCollapse)
            {
                view.Rows = GetRows(groupColumns[0], columns, transactions);
            }
            else if (report.HasGroupBy && groupColumns.Length > 0)
            {
                view.Groups = GetGroups(groupColumns, columns, transactions, report.GroupsToCollapse);
            }
            else
            {
                view.Rows = GetRows(columns, transactions);
            }

            return view;
        }

        /// <summary>
        /// Groups the transactions by the first hierarchy element's value; GroupBy keeps keys in
        /// first-appearance order. It recurses on the remaining elements. When collapsing and
        /// exactly one level remains, that level becomes summary rows. For example, [Account,
        /// Contact] with collapsing gives one group per account, each holding one row per contact.
        /// </summary>
        private static IEnumerable<GroupRow> GetGroups(IEnumerable<GroupByElement> hierarchy, IEnumerable<SelectElement> columns, IEnumerable<ObjectAccessor> transactions, bool collapseGroups)
        {
            var rows = new List<GroupRow>();

            foreach (var transactionGroup in transactions.GroupBy(x => GetValue(x, hierarchy.First())))
            {
                var row = new GroupRow();
                row.Value = transactionGroup.Key;

                var subHierarchy = hierarchy.Skip(1).ToArray();
                if (subHierarchy.Length == 1 & collapseGroups)
                {
                    row.Rows = GetRows(subHierarchy[0], columns, transactionGroup);
                }
                else if (subHierarchy.Length == 0)
                {
                    row.Rows = GetRows(columns, transactionGroup);
                }
                else
                {
                    row.Groups = GetGroups(subHierarchy, columns, transactionGroup, collapseGroups);
                }

                rows.Add(row);
            }

            return rows;
        }

        /// <summary>
        /// One row per transaction, with one cell per select column in column order.
        /// </summary>
        private static IEnumerable<Row> GetRows(IEnumerable<SelectElement> columns, IEnumerable<ObjectAccessor> transactions)
        {
            var rows = new List<Row>();

            foreach (var transaction in transactions)
            {
                var cells = new List<object>();
                foreach (var selectedElement in columns)
                {
                    cells.Add(GetValue(transaction, selectedElement));
                }

                rows.Add(new Row { Cells = cells });
            }

            return rows;
        }

        /// <summary>
        /// One summary row per distinct group value. Decimal cells are summed across the group, and
        /// other columns take the first transaction's value. For example, amounts 10, 20 and null
        /// give 30. A column with no decimal values falls back to the first transaction's value.
        /// </summary>
        private static IEnumerable<Row> GetRows(GroupByElement groupByElement, IEnumerable<SelectElement> columns, IEnumerable<ObjectAccessor> transactions)
        {
            var rows = new List<Row>();

            foreach (var transactionGroup in transactions.GroupBy(x => GetValue(x, groupByElement)))
            {
                var cells = new List<object>();

                foreach (var selectedElement in columns)
                {
                    decimal? total = null;
                    foreach (var transaction in transactionGroup)
                    {
                        var cell = GetValue(transaction, selectedElement);

                        if (cell is decimal)
                        {
                            if (total == null) total = 0;
                            total += (decimal)cell;
                        }
                    }

                    if (total != null)
                    {
                        cells.Add(total.Value);
                    }
                    else
                    {
                        cells.Add(GetValue(transactionGroup.First(), selectedElement));
                    }
                }

                rows.Add(new Row { Cells = cells });
            }

            return rows;
        }

        /// <summary>
        /// Each GetValue overload maps its element kind to a primary field name, an optional
        /// secondary name and an optional custom field Guid.
        /// </summary>
        private static object GetValue(ObjectAccessor objectAccessor, WhereElement whereElement)
        {
            return GetValue(objectAccessor, whereElement.WherePrimaryField?.Name, whereElement.WhereSecondaryField?.Name, whereElement.WhereCustomField);
        }

        private static object GetValue(ObjectAccessor objectAccessor, OrderByElement orderElement)
        {
            return GetValue(objectAccessor, orderElement.OrderByPrimaryField?.Name, orderElement.OrderBySecondaryField?.Name, orderElement.OrderByCustomField);
        }

        private static object GetValue(ObjectAccessor objectAccessor, SelectElement selectElement)
        {
            return GetValue(objectAccessor, selectElement.SelectPrimaryField?.Name, selectElement.SelectSecondaryField?.Name, selectElement.SelectCustomField);
        }

        private static object GetValue(ObjectAccessor objectAccessor, GroupByElement groupElement)
        {
            return GetValue(objectAccessor, groupElement.GroupByPrimaryField?.Name, groupElement.GroupBySecondaryField?.Name, groupElement.GroupByCustomField);
        }

        /// <summary>
        /// Reads the primary member by name and returns null if the name is blank or the value is
        /// null. For a secondary name of CustomFields, it looks up the Guid in the value's
        /// custom-field dictionary. A ledger account's Name goes through GetName. Any other
        /// secondary member is read by name, and any exception from that lookup yields null instead
        /// of stopping the report.
        /// </summary>
        private static object GetValue(ObjectAccessor objectAccessor, string name, string innerName, Guid? customField)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            var value = objectAccessor[name];
            if (value == null) return null;
            if (!string.IsNullOrWhiteSpace(innerName))
            {
                if (innerName == nameof(GeneralLedgerTransaction.CustomFields))
                {
                    var customFields = ObjectAccessor.Create(value)[nameof(GeneralLedgerTransaction.CustomFields)] as Dictionary<Guid, string>;
                    if (customFields == null) return null;
                    // A missing Guid or an absent dictionary entry gives null, which filters and
                    // grouping treat as no value.
                    if (customField.HasValue && customFields.ContainsKey(customField.Value))
                    {
                        return customFields[customField.Value];
                    }
                    else
                    {
                        return null;
                    }
                }

                if (innerName == nameof(IGeneralLedgerAccount.Name) && value is IGeneralLedgerAccount)
                {
                    return (value as IGeneralLedgerAccount).GetName();
                }

                try
                {
                    value = ObjectAccessor.Create(value)[innerName];
                }
                catch
                {
                    value = null;
                }
            }
            return value;
        }

        /// <summary>
        /// Resolves the declared type of a "Primary" or "Primary.Secondary" path on the given type;
        /// only the first two segments count. A property overrides a field of the same name. A
        /// CustomFields secondary is treated as string. Returns null if either member is not found,
        /// and callers use that to skip the element.
        /// </summary>
        private static Type GetFieldTypeOrPropertyType(Type type, string name)
        {
            var names = name.Split('.');
            string primaryMember = names[0];
            string secondaryMember = string.Empty;
            if (names.Length > 1) secondaryMember = names[1];

            Type memberType = null;

            if (type.GetField(primaryMember) != null)
                memberType = type.GetField(primaryMember).FieldType;
            if (type.GetProperty(primaryMember) != null)
                memberType = type.GetProperty(primaryMember).PropertyType;

            if (memberType == null) return null;
            if (string.IsNullOrWhiteSpace(secondaryMember)) return memberType;
            if (secondaryMember == nameof(GeneralLedgerTransaction.CustomFields))
                return typeof(string);

            Type memberType2 = null;

            if (memberType.GetField(secondaryMember) != null)
                memberType2 = memberType.GetField(secondaryMember).FieldType;
            if (memberType.GetProperty(secondaryMember) != null)
                memberType2 = memberType.GetProperty(secondaryMember).PropertyType;

            return memberType2;
        }

        /// <summary>
        /// Result of GetViewModel. Columns is always set there, and either Groups or Rows holds the
        /// data.
        /// </summary>
        public sealed class ViewModel
        {
            public string Name;
            public string Description;
            public IEnumerable<Column> Columns;
            public IEnumerable<GroupRow> Groups;
            public IEnumerable<Row> Rows;
        }

        /// <summary>
        /// Key joins the primary and secondary field names. Name is the header text, and IsDecimal
        /// selects alignment and totals.
        /// </summary>
        public sealed class Column
        {
            public string Key;
            public string Name;
            public bool IsDecimal;
        }

        /// <summary>
        /// One grouping node: Value is the group key, with either nested Groups or leaf Rows.
        /// </summary>
        public sealed class GroupRow
        {
            public object Value;
            public IEnumerable<GroupRow> Groups;
            public IEnumerable<Row> Rows;

            /// <summary>
            /// Flattens the subtree, placing rows from nested groups before this node's own rows.
            /// </summary>
            public IEnumerable<Row> GetAllRows()
            {
                var list = new List<Row>();
                if (Groups != null)
                {
                    list.AddRange(Groups.SelectMany(x => x.GetAllRows()));
                }
                if (Rows != null)
                {
                    list.AddRange(Rows);
                }
                return list;
            }
        }

        /// <summary>
        /// Cells follow the column order of the model's Columns.
        /// </summary>
        public sealed class Row
        {
            public IEnumerable<object> Cells;

            /// <summary>
            /// Maps each cell to itself when it is a decimal and to null otherwise, keeping the
            /// same length and order as Cells.
            /// </summary>
            public decimal?[] GetDecimals()
            {
                return Cells.Select(x => x is decimal ? (decimal?)x : null).ToArray();
            }
        }

        private sealed class Counter
        {
            public int Value;
        }
    }
}
