/*
 * Builds a printable report page from a saved ReportOptimization2 definition found by Key, and
 * adds the toolbar and scripts around it. InnerGet2 runs the whole request. It reads the period,
 * accounting basis and optional employee through GetReport, loads the general-ledger transactions,
 * and builds a ViewModel with plain rows, then per-supplier groups, then per-employee groups. It
 * writes that model out as an HTML table. GetRow chooses between a header row and a data row and
 * fills up to five Figure cells. GetCell turns each column's list of GUIDs into one value, an
 * optional drill-down handler and a combined key. Subclasses can override the edit, clone and
 * figures handlers and how the definition and report parameters are loaded.
 */
using HttpFramework;
using HttpFramework.Html;

using TwoAccountsWebdotNet;

using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;

using ZaldaFen.Extensions;

using ModelObject = TwoAccountsWebdotNet.Model.Object;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

using BusinessDetails = TwoAccountsWebdotNet.Model.BusinessDetails;

abstract partial class BaseReportOptimizationView : BaseView
{
    /// <summary>
    /// Writes only a placeholder; the real page body comes from the InnerGet2 override below.
    /// </summary>
    internal override void GetHtml()
        => Write("Not implemented");

    /// <summary>
    /// Returns null when no definition with this Key exists in the file, so callers must handle a
    /// missing title.
    /// </summary>
    internal override string GetTitle()
        => GetReportOptimization()?.Name;

    /// <summary>
    /// The edit form opens the existing definition itself by passing Key as its Key.
    /// </summary>
    protected virtual Form GetEditHandler()
        => new ReportOptimizationForm { FileID = FileID, Key = Key };

    /// <summary>
    /// Passing Key as Clone instead of Key makes the form start from a copy of this definition, so
    /// the original is left as it is.
    /// </summary>
    protected virtual Form GetCloneHandler()
        => new ReportOptimizationForm { FileID = FileID, Clone = Key };

    /// <summary>
    /// Gives the drill-down handler that GetCell attaches to numeric cells. Subclasses can return a
    /// different figures handler type.
    /// </summary>
    protected virtual BaseReportOptimizationFigures GetFiguresHandler()
        => new ReportOptimizationFigures();

    /// <summary>
    /// Never returns null. When the definition is missing it returns a Report with default dates,
    /// the default AccountingBasis value and no employee.
    /// </summary>
    protected virtual Report GetReport()
    {
        var result = new Report();

        var reportOptimization = GetReportOptimization();

        if (reportOptimization != null)
        {
            result.FromDate = reportOptimization.FromDate;
            result.ToDate = reportOptimization.ToDate;

            // The basis is copied only when the AccountingMethod flag is set. Otherwise the Report
            // keeps the default enum value.
            if (reportOptimization.AccountingMethod) result.AccountingBasis = reportOptimization.AccountingMethodOption;
            // The employee is looked up by its stored key in the same file's data and may come
            // back null.
            if (reportOptimization.HasEmployee) result.Employee = ApplicationData.Get(FileID).SingleOrDefault<Employee>(reportOptimization.Employee);
        }

        return result;
    }

    /// <summary>
    /// Looks up the definition by Key in this file's data and returns null when it is not found.
    /// </summary>
    protected virtual ReportOptimization2 GetReportOptimization()
        => ApplicationData.Get(FileID).SingleOrDefault<ReportOptimization2>(Key);

    /// <summary>
    /// Holds the report parameters that InnerGet2 passes on to GetRow and GetCell.
    /// </summary>
    public sealed class Report
    {
        public DateTime FromDate;
        public DateTime ToDate;

        public Employee Employee;
        public AccountingBasis AccountingBasis;
    }

    /// <summary>
    /// Rendering follows the field order: Rows first, then each supplier group, then each employee
    /// group.
    /// </summary>
    public sealed class ViewModel
    {
        public List<Row> Rows = new List<Row>();
        public List<Tuple<Employee, List<Row>>> EmployeeRows = new List<Tuple<Employee, List<Row>>>();
        public List<Tuple<Supplier, List<Row>>> SupplierRows = new List<Tuple<Supplier, List<Row>>>();
    }

    /// <summary>
    /// One table row. Header rows carry only Name, and data rows fill Figure1 onwards up to the
    /// configured column count.
    /// </summary>
    public sealed class Row
    {
        public string Name;
        public bool IsHeader;

        public Cell Figure1;
        public Cell Figure2;
        public Cell Figure3;
        public Cell Figure4;
        public Cell Figure5;

        /// <summary>
        /// Header rows are never hidden. A data row is hidden only when every figure is null or
        /// hidden, so a data row with no cells at all is hidden too.
        /// </summary>
        public bool Hidden
            => !IsHeader
               && ((Figure1 == null) || Figure1.Hidden)
               && ((Figure2 == null) || Figure2.Hidden)
               && ((Figure3 == null) || Figure3.Hidden)
               && ((Figure4 == null) || Figure4.Hidden)
               && ((Figure5 == null) || Figure5.Hidden);
    }

    /// <summary>
    /// Key is the combined figure GUID that PrintCell writes as a CSS class. HttpHandler, when set,
    /// turns a numeric value into a link.
    /// </summary>
    public sealed class Cell
    {
        public Guid? Key;
        public object Value;
        public HttpHandler HttpHandler;
        public bool HideIfEmpty;

        /// <summary>
        /// Hiding applies only when HideIfEmpty is set. For example, a decimal 0 or a
        /// whitespace-only string hides the cell, while a non-zero decimal or any DateTime keeps it
        /// visible.
        /// </summary>
        public bool Hidden
        {
            get
            {
                if (!HideIfEmpty) return false;
                if (Value == null) return true;
                if ((Value is decimal decimalValue) && (decimalValue == 0)) return true;
                if ((Value is string stringValue) && string.IsNullOrWhiteSpace(stringValue)) return true;

                return false;
            }
        }
    }

    protected override void InnerGet2()
    {
        // Captures this page's URL so the edit form and the drill-down links can return to it.
        var referrer = ToUrl();

        var report = GetReport();
        var reportOptimization = GetReportOptimization();

        // Both must exist to render. Otherwise the response redirects to the TwoAccountsInit
        // handler for this file and writes nothing more.
        if (report == null || reportOptimization == null)
        {
            Response.Redirect(new TwoAccountsInit { FileID = FileID }.ToUrl());

            return;
        }

        // The selected employee's email becomes the default recipient for the email buttons. It is
        // null when no employee is set.
        var email = report.Employee?.Email;

        using (Panel("p-6"))
        {
            using (Div(@class: "flex items-center flex-wrap space-x-4 rtl:space-x-reverse print:hidden"))
            {
                using (Header())
                {
                    // A blank or whitespace-only name falls back to GetTitle, which subclasses may
                    // override.
                    Write(!string.IsNullOrWhiteSpace(reportOptimization.Name) ? reportOptimization.Name : GetTitle());
                }
            }

            Hr(style: "margin-bottom: 15px;", @class: "print:hidden");

            using (Div(@class: "flex space-x-4 rtl:space-x-reverse items-center print:hidden"))
            {
                using (Div(@class: "flex space-x-2 rtl:space-x-reverse"))
                {
                    var editHandler = GetEditHandler();

                    editHandler.Referrer = referrer;

                    // The plain Edit link replaces the whole page with the edit form.
                    using (A(editHandler.ToUrl(), @class: "btn btn-sm btn-default", style: "font-weight: bold")) Write(Strings.Edit);
                    // This JavaScript fragment runs after the framed form loads. It appends the
                    // InLineEdit label to the form's heading text and makes the heading's second
                    // child transparent.
                    var inlineEdit = $"iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[0].innerText = iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[0].innerText + \" \u2060— {Strings.InLineEdit}\"; iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[1].style.color = 'transparent' ;";
                    // Defines the modal and its script. showModal and hideModal toggle #modalEdit.
                    // onMyFrameLoad strips print:hidden elements and Delete links from the framed
                    // form and turns off its context menu. While the modal is open it also hides
                    // the host page's copy buttons, the border-start-none pagination buttons and
                    // the attachment controls, and hideModal shows them again.
                    Write($"<style> #modalEdit {{ position: fixed; left: 10%; top: 10%; height: 530px; width: 80%; background-color: white; display: none; border: solid; border-width: 10px; border-radius: 12px; border-color: #484578a3; }} .close {{ position: absolute; right: 15px; top: 0px; background-color: white; border-radius: 50%; border: 1px solid black; text-align: center; }} iframe {{ width: 100%; height: 100%; }} </style> <script> function showModal() {{ /* $('#modalEdit').hide(700); */ $('#modalEdit').fadeToggle('slow'); }} function hideModal() {{ /* $('#modalEdit').hide(700); */ $('#modalEdit').fadeToggle('slow'); Array.from(document.getElementsByTagName('button')).forEach(function (element, index, array) {{ if (element.innerText== 'Copy to' || element.innerText== 'অনুলিপি') {{ element.style.display = 'block' }} }}); Array.from(document.getElementsByClassName('border-start-none')).forEach(function (element, index, array) {{ element.parentNode.style.display = 'block' }}); Array.from(document.getElementsByClassName('fa-paperclip')).forEach(function (element, index, array) {{element.parentElement.parentElement.style.display = 'block' }}); }} function onMyFrameLoad() {{ var iframeEdit = document.getElementById('myIFrame'); var iframeEditHtml = iframeEdit.contentDocument || iframeEdit.contentWindow.document; /* inLine html */ Array.from(iframeEditHtml.getElementsByClassName('print:hidden')).forEach( function(element, index, array) {{ element.remove() }} );{inlineEdit}; /* dlt btn */ Array.from(iframeEditHtml.getElementsByTagName('a')).forEach(function (element, index, array) {{ if (element.innerText== 'Delete' || element.innerText== 'মুছুন') {{ element.remove()}} }}); window.frames['myIFrame'].contentDocument.oncontextmenu = function(){{ return false; }}; Array.from(document.getElementsByTagName('button')).forEach(function (element, index, array) {{ if (element.innerText== 'Copy to' || element.innerText== 'অনুলিপি') {{ element.style.display = 'none' }} }}); Array.from(document.getElementsByClassName('border-start-none')).forEach(function (element, index, array) {{ element.parentNode.style.display = 'none' }}); Array.from(document.getElementsByClassName('fa-paperclip')).forEach(function (element, index, array) {{element.parentElement.parentElement.style.display = 'none' }}); }} </script>");
                    // The modal functions call jQuery's $, which this include provides.
                    Script("resources/jquery/jquery-1-8-2-min.js");
                    // The iframe is named modal_Edit, so links that target that name load inside
                    // the modal.
                    Write($"<div id=\"modalEdit\"> <div class=\"close\" onClick=\"hideModal()\">&times;</div> <iframe name=\"modal_Edit\" src=\"\" onload=\"onMyFrameLoad(this)\" id=\"myIFrame\"></iframe> </div>");
                    // Uses the same edit URL as the plain Edit link, but targets the modal iframe
                    // and opens the modal on click.
                    var inlineEditLink = $"<a href=\"{editHandler.ToUrl()}\" class=\"btn btn-sm btn-default\" style=\"font-weight: bold\" target=\"modal_Edit\" onclick=\"showModal()\">{Strings.InLineEdit}</a>";
                    Write(inlineEditLink);


                    var cloneHandler = GetCloneHandler();

                    cloneHandler.Referrer = Referrer;

                    using (A(cloneHandler.ToUrl(), @class: "btn btn-sm btn-default", style: "font-weight: bold")) Write(Strings.Clone);
                }

                using (Div())
                {
                    // Joins FileID and the title with " - ", dropping blank parts. For example,
                    // FileID "abc" with a null title gives just "abc".
                    var subject = string.Join(" - ", new[] { FileID, GetTitle() }.Where(x => !string.IsNullOrWhiteSpace(x)));

                    // The same subject string is passed as both of the first two arguments.
                    PrintEmailButtons(subject, subject, email, null, Key);

                    ExportButton();
                }

                // The export form starts hidden. The script at the end of InnerGet2 shows it only
                // when the content textarea has text.
                using (Div(id: "exportButton", @class: "border border-b-0 box-shadow-inset bg-neutral-100 p-4 print:hidden", @style: "display: none; padding: 0px"))
                {
                    using (Form(new DownloadContent().ToUrl(), null, "POST"))
                    {
                        // The download is named after the definition, so a definition named Sales
                        // exports as "Sales.csv".
                        InputHidden(name: "filename", value: reportOptimization.Name + ".csv");

                        // Starts empty. Only page script that fills this textarea makes the export
                        // form appear and gives it something to post.
                        Textarea(name: "content", @style: "display: none");

                        var value = Strings.Export;

                        InputSubmit(@class: "btn btn-default btn-sm", @style: "font-weight: bold", value: value);
                    }
                }

                using (Div(@class: "paginationReports-container", @style: "margin-left: auto; padding-left: 10px; text-align: right; white-space: nowrap; display: flex; align-items: center; justify-content: flex-end; gap: 2px; flex-wrap: wrap;"))
                { 
                    // Record navigation appears only when Position, MaxPosition and Referrer are
                    // all set.
                    if (Position != null && MaxPosition != null && Referrer != null)
                    {
                        // These classes square off the inner corners so each pair of buttons looks
                        // joined. In right-to-left languages the sides are swapped.
                        using (Style())
                        {
                            if (!Languages.IsRightToLeft())
                            {
                                Write(".border-start-none { border-left: none; border-bottom-left-radius: 0px; border-top-left-radius: 0px }");
                                Write(".border-end-none { border-bottom-right-radius: 0px; border-top-right-radius: 0px }");
                            }
                            else
                            {
                                Write(".border-start-none { border-right: none; border-bottom-right-radius: 0px; border-top-right-radius: 0px }");
                                Write(".border-end-none { border-bottom-left-radius: 0px; border-top-left-radius: 0px }");
                            }
                        }

                        // On narrow screens the pagination block is centred on its own line with
                        // smaller buttons.
                        Write("<style>@media (max-width: 576px) { .paginationReports-container { justify-content: center; margin-left: 0; padding-left: 0; width: 100%; margin-top: 8px; } .paginationReports-container .btn { padding: 0.25rem 0.5rem; min-width: 40px !important; } .paginationReports-container span { margin: 0 5px !important; } }</style>");

                        var referrerUrl = Referrer;

                        if (!string.IsNullOrWhiteSpace(referrerUrl))
                        {
                            // The referrer is read as "/Handler?...&Array=...&...". For
                            // "/x?FileID=f&Array=abc&y=1", handlerName is "x" and arrayParam is
                            // "abc".
                            var referrerArray = referrerUrl.Split('?');

                            var handlerName = referrerArray[0].Substring(1);

                            var arrayParam = referrerUrl.Split("&Array=")[1].Split("&")[0];

                            if (Assembly.ContainsHttpHandler(handlerName))
                            {
                                var type = Assembly.GetHttpHandlerType(handlerName);

                                if (type != null)
                                {
                                    // Rebuilds the referring listing's state from its serialized
                                    // Array parameter, so each link reopens that listing at a
                                    // chosen record.
                                    var table = Serialization.Deserialize2(type, arrayParam) as Table;

                                    // Table listings count Redirect from 1. Each link's URL is
                                    // taken right after Redirect is set, so the order of these
                                    // assignments decides where each button goes. For example, at
                                    // Position 1 of 5 the first and back buttons are disabled and
                                    // the counter reads "1 / 5".
                                    if (table != null)
                                    {
                                        table.Redirect = 1;

                                        using (A(table.ToUrl(), @class: $"btn btn-default btn-sm border-end-none{(Position.Value <= 1 ? " disabled" : "")}", style: "font-weight: bold; min-width: 60px")) I("fas fa-step-backward");

                                        table.Redirect = Position.Value - 1;

                                        using (A(table.ToUrl(), @class: $"btn btn-default btn-sm border-start-none{(Position.Value <= 1 ? " disabled" : "")}", style: "font-weight: bold; min-width: 60px")) I("fas fa-backward");

                                        using (Span(@style: "font-size: 12px; color: #ccc; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; margin-left: 10px; margin-right: 10px")) Write($"{Position.Value.ToString("N0", Thread.CurrentThread.CurrentCulture)} / {MaxPosition.Value.ToString("N0", Thread.CurrentThread.CurrentCulture)}");

                                        table.Redirect = Position.Value + 1;

                                        using (A(table.ToUrl(), @class: $"btn btn-default btn-sm border-end-none{(Position >= MaxPosition ? " disabled" : "")}", style: "font-weight: bold; min-width: 60px")) I("fas fa-forward");

                                        table.Redirect = MaxPosition.Value;

                                        using (A(table.ToUrl(), @class: $"btn btn-default btn-sm border-start-none{(Position.Value >= MaxPosition.Value ? " disabled" : "")}", style: "font-weight: bold; min-width: 60px")) I("fas fa-step-forward");
                                    }
                                    else if (type.GetField("Redirect") != null)
                                    {
                                        var template = Serialization.Deserialize2(type, arrayParam) as BusinessTemplate;

                                        if (template != null)
                                        {
                                            // Redirect is set by name through FastMember because
                                            // the field is found only on the runtime type.
                                            var accessor = FastMember.ObjectAccessor.Create(template);

                                            accessor["Redirect"] = 0;

                                            using (A(template.ToUrl(), @class: $"btn btn-default btn-sm border-end-none{(Position.Value <= 0 ? " disabled" : "")}", style: "font-weight: bold; min-width: 60px")) I("fas fa-step-backward");

                                            accessor["Redirect"] = Position.Value - 1;

                                            using (A(template.ToUrl(), @class: $"btn btn-default btn-sm border-start-none{(Position.Value <= 0 ? " disabled" : "")}", style: "font-weight: bold; min-width: 60px")) I("fas fa-backward");

                                            using (Span(@style: "font-size: 12px; color: #ccc; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; margin-left: 10px; margin-right: 10px")) Write($"{(Position.Value + 1).ToString("N0", Thread.CurrentThread.CurrentCulture)} / {(MaxPosition.Value + 1).ToString("N0", Thread.CurrentThread.CurrentCulture)}");

                                            accessor["Redirect"] = Position.Value + 1;

                                            using (A(template.ToUrl(), @class: $"btn btn-default btn-sm border-end-none{(Position >= MaxPosition ? " disabled" : "")}", style: "font-weight: bold; min-width: 60px")) I("fas fa-forward");

                                            accessor["Redirect"] = MaxPosition;

                                            using (A(template.ToUrl(), @class: $"btn btn-default btn-sm border-start-none{(Position.Value >= MaxPosition.Value ? " disabled" : "")}", style: "font-weight: bold; min-width: 60px")) I("fas fa-step-forward");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var viewModel = new ViewModel();

            var transactions = new GeneralLedgerTransaction[0];

            // Uses the full ledger unless the definition has an accounting method and the basis is
            // Cash. In that case sales invoices, then purchase invoices, are matched and converted
            // to cash basis, with the day before FromDate and ToDate as the boundary dates.
            transactions = (!reportOptimization.HasAccountingMethod || (report.AccountingBasis != AccountingBasis.Cash))
                ? new GeneralLedger(FileID).ToArray()
                : new GeneralLedger(FileID).AutomaticallyMatchSalesInvoices().ConvertSalesInvoicesToCashBasis2(new[] { report.FromDate.AddDays(-1), report.ToDate }).AutomaticallyMatchPurchaseInvoices().ConvertPurchaseInvoicesToCashBasis2(new[] { report.FromDate.AddDays(-1), report.ToDate }).ToArray();

            Employee employee = null;

            // With the employee option on, only transactions for the selected employee are kept,
            // and transactions without an employee are dropped. The employee also flows into
            // GetCell for name and custom-field lookups.
            if (reportOptimization.HasEmployee)
            {
                employee = report.Employee;

                transactions = transactions.Where(x => (x.Employee != null) && (x.Employee.Key == report.Employee?.Key)).ToArray();
            }

            // GetCell needs the business details for the country-specific figure lookup, custom
            // fields and the business name.
            var businessDetails = ApplicationData.Get(FileID).Single<BusinessDetails>();

            // When the definition has no items, the ViewModel stays empty, including the supplier
            // and employee sections nested inside this block.
            if ((reportOptimization.Items2 != null) && (reportOptimization.Items2.Length != 0))
            {
                foreach (var item in reportOptimization.Items2)
                {
                    viewModel.Rows.Add(GetRow(FileID, item, transactions, reportOptimization.Columns, report.FromDate, report.ToDate, report.AccountingBasis, null, employee, businessDetails));
                }

                if (reportOptimization.Suppliers)
                {
                    // Supplier groups are listed in order of supplier name.
                    foreach (var supplierGrouping in transactions.Where(x => x.Supplier != null).GroupBy(x => x.Supplier).OrderBy(x => x.Key.Name))
                    {
                        var supplierRows = new List<Row>();

                        // When a supplier custom field is configured, a supplier is kept only if
                        // that field's value equals SupplierCustomFieldValue. Without one, every
                        // supplier qualifies.
                        if (!reportOptimization.SupplierCustomField.HasValue || ((supplierGrouping.Key.CustomFields != null) && supplierGrouping.Key.CustomFields.ContainsKey(reportOptimization.SupplierCustomField.Value) && (supplierGrouping.Key.CustomFields[reportOptimization.SupplierCustomField.Value] == reportOptimization.SupplierCustomFieldValue)))
                        {
                            var items = supplierGrouping.ToArray();

                            // Groups with no transaction inside the period are skipped. Kept
                            // groups pass all their transactions on, because GetCell applies its
                            // own date window, which can start before FromDate.
                            if (items.Any(x => (x.Date >= report.FromDate) && (x.Date <= report.ToDate)))
                            {
                                foreach (var item in reportOptimization.ForEachSupplier)
                                {
                                    supplierRows.Add(GetRow(FileID, item, items, reportOptimization.Columns, report.FromDate, report.ToDate, report.AccountingBasis, supplierGrouping.Key, null, businessDetails));
                                }

                                viewModel.SupplierRows.Add(new Tuple<Supplier, List<Row>>(supplierGrouping.Key, supplierRows));
                            }
                        }
                    }
                }

                if (reportOptimization.Employees)
                {
                    // Employee groups follow the same period rule as suppliers but have no
                    // custom-field filter.
                    foreach (var employeeGrouping in transactions.Where(x => x.Employee != null).GroupBy(x => x.Employee).OrderBy(x => x.Key.Name))
                    {
                        var employeeRows = new List<Row>();

                        var items = employeeGrouping.ToArray();

                        if (items.Any(x => (x.Date >= report.FromDate) && (x.Date <= report.ToDate)))
                        {
                            foreach (var item in reportOptimization.ForEachEmployee)
                            {
                                employeeRows.Add(GetRow(FileID, item, items, reportOptimization.Columns, report.FromDate, report.ToDate, report.AccountingBasis, null, employeeGrouping.Key, businessDetails));
                            }

                            viewModel.EmployeeRows.Add(new Tuple<Employee, List<Row>>(employeeGrouping.Key, employeeRows));
                        }
                    }
                }
            }

            using (Div(@class: "flex border border-b-0 bg-neutral-100 dark:bg-slate-800 shadow-inner p-8 print:shadow-none print:p-0"))
            {
                Write("<style>.border-b-0 { border-bottom-width: 1px; }</style>");

                using (Div(id: "printable-content", @class: "bg-white border border-neutral-200 dark:bg-slate-900 shadow rounded-lg dark:ring-1 dark:ring-white/10 dark:ring-inset print:border-none print:shadow-none print:grow p-8 print:p-0", style: "overflow: overlay; width: -webkit-fill-available; width: -moz-available; width: -ms-available; width: -o-available;font-size: 12px"))
                {
                    using (Table(@class: "print:w-full table-striped table-hover", style: "padding: 30px"))
                    {
                        using (THead())
                        {
                            // The heading uses the business name, or FileID when the name is
                            // blank. The colspan of 99 spans any column count.
                            var title = businessDetails.Name;

                            if (string.IsNullOrWhiteSpace(title)) title = FileID;

                            using (Tr()) using (Th(@style: "font-weight: bold; font-size: 16px; text-align: center; padding-bottom: 10px", colspan: 99)) Write(title);
                            using (Tr()) using (Th(@style: "font-weight: bold; font-size: 24px; text-align: center; padding-bottom: 10px", colspan: 99)) Write(reportOptimization.Name);
                            using (Tr()) using (Th(@style: "font-weight: bold; font-size: 16px; text-align: center; padding-bottom: 10px", colspan: 99)) Write(string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString()));
                            // The accounting basis line is printed only when the definition has an
                            // accounting method.
                            if (reportOptimization.HasAccountingMethod) using (Tr()) using (Th(@style: "font-weight: bold; font-size: 16px; text-align: center; padding-bottom: 10px", colspan: 99)) Write(Strings.GetPropertyValue(report.AccountingBasis.ToString()));
                            using (Tr()) using (Th(colspan: 99)) Write("&nbsp;");
                        }

                        using (TBody())
                        {
                            foreach (var row in viewModel.Rows)
                            {
                                PrintRow(row, reportOptimization.Columns);
                            }

                            foreach (var supplierRow in viewModel.SupplierRows)
                            {
                                // Each group gets its own tbody, with the party's GUID in "N" form
                                // (32 hex digits, no hyphens) as its id and "supplier" or
                                // "employee" as its class.
                                using (TBody(id: supplierRow.Item1.Key.ToString("N"), @class: "supplier"))
                                {
                                    // The group heading shows the party's code and name,
                                    // HTML-encoded.
                                    using (Tr()) using (Td(colspan: 99, style: "background-color: #7aa6cf;color: #fff;padding: 6px;font-weight: bold")) Write(System.Net.WebUtility.HtmlEncode(supplierRow.Item1.GetCodeAndName()));

                                    foreach (var row in supplierRow.Item2)
                                    {
                                        PrintRow(row, reportOptimization.Columns);
                                    }
                                }
                            }

                            foreach (var employeeRow in viewModel.EmployeeRows)
                            {
                                using (TBody(id: employeeRow.Item1.Key.ToString("N"), @class: "employee"))
                                {
                                    using (Tr()) using (Td(colspan: 99, style: "background-color: #7aa6cf;color: #fff;padding: 6px;font-weight: bold")) Write(System.Net.WebUtility.HtmlEncode(employeeRow.Item1.GetCodeAndName()));

                                    foreach (var row in employeeRow.Item2)
                                    {
                                        PrintRow(row, reportOptimization.Columns);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The instructions panel appears only when the option is on and there is at least one
            // line. It is marked print:hidden, so it stays off printed output.
            if (reportOptimization.Instructions && (reportOptimization.InstructionLines != null) && (reportOptimization.InstructionLines.Length != 0))
            {
                using (Div(@class: "border rounded-b-lg box-shadow-inset bg-neutral-100 p-4 print:hidden", style: "background: transparent"))
                {
                    using (Div(@style: "padding: 6px; background-color: aliceblue; border: 1px solid #ccc; font-size: 12px"))
                    {
                        Write($"<div style=\"font-size: 18px; padding-bottom: 10px; font-weight: bold;\">Instructions</div>");

                        using (Ol(@style: "margin: 0px; padding: 0px 20px; padding-bottom: 18px"))
                        {
                            foreach (var instructionLine in reportOptimization.InstructionLines)
                            {
                                using (Li(@style: "padding: 3px")) Write(instructionLine.Text);
                            }
                        }
                    }
                }
            }
        }

        using (Script(includeA_disabler: false))
        {
            // Adds helpers for report scripts. getText returns the first element's innerText, or
            // '' for an empty collection. getValue returns the first element's data-value.
            Write("HTMLCollection.prototype.getText = function () {\nif (this.length == 0) return '';\nreturn this[0].innerText;\n            }; ");
            // defaultValue swaps an empty string for the given fallback and returns any other
            // string unchanged.
            Write("String.prototype.defaultValue = function (value) {\nif (this == '') return value;\nreturn this;\n            }; ");
            Write("HTMLCollection.prototype.getValue = function () {\nif (this.length == 0) return '';\nreturn this[0].dataset.value;\n            }; ");
        }

        // PapaParse is loaded before the definition's own script so that script can use it.
        if (reportOptimization.Script)
        {
            Script("resources/papaparse/papaparse.js");

            using (Script(includeA_disabler: false)) Write(reportOptimization.CustomScript);
        }

        // Emitted after the custom script so it sees any content that script wrote into the export
        // textarea.
        using (Script(includeA_disabler: false)) Write("if (document.getElementsByName('content')[0].value.length > 0) document.getElementById('exportButton').style.display = 'block';");
    }

    /// <summary>
    /// Hidden rows are still written, with display:none. The column cascade must match GetRow's:
    /// Zero writes one figure cell, One writes two, and so on up to Four, which writes five.
    /// </summary>
    private void PrintRow(Row row, ReportOptimization2.ColumnCount columnCount)
    {
        using (Tr(@style: row.Hidden ? "display: none" : null))
        {
            if (row.IsHeader)
            {
                using (Td(colspan: 99, style: "background-color: #7aa6cf;color: #fff;padding: 6px;font-weight: bold")) Write(row.Name);
            }
            else
            {
                using (Td(style: "padding: 3px")) using (Div(@class: "rowName", style: "padding: 3px")) Write(row.Name);
                if ((columnCount == ReportOptimization2.ColumnCount.Zero) || (columnCount == ReportOptimization2.ColumnCount.One) || (columnCount == ReportOptimization2.ColumnCount.Two) || (columnCount == ReportOptimization2.ColumnCount.Three) || (columnCount == ReportOptimization2.ColumnCount.Four)) using (Td(@style: "padding: 3px; width: 150px")) PrintCell(row.Figure1);
                if ((columnCount == ReportOptimization2.ColumnCount.One) || (columnCount == ReportOptimization2.ColumnCount.Two) || (columnCount == ReportOptimization2.ColumnCount.Three) || (columnCount == ReportOptimization2.ColumnCount.Four)) using (Td(@style: "padding: 3px; width: 150px")) PrintCell(row.Figure2);
                if ((columnCount == ReportOptimization2.ColumnCount.Two) || (columnCount == ReportOptimization2.ColumnCount.Three) || (columnCount == ReportOptimization2.ColumnCount.Four)) using (Td(@style: "padding: 3px; width: 150px")) PrintCell(row.Figure3);
                if ((columnCount == ReportOptimization2.ColumnCount.Three) || (columnCount == ReportOptimization2.ColumnCount.Four)) using (Td(@style: "padding: 3px; width: 150px")) PrintCell(row.Figure4);
                if (columnCount == ReportOptimization2.ColumnCount.Four) using (Td(@style: "padding: 3px; width: 150px")) PrintCell(row.Figure5);
            }
        }
    }

    /// <summary>
    /// Numbers are right-aligned and may link to a drill-down handler. Dates show in local short
    /// form, and any other value is written as text. Every cell element carries the cell's Key as
    /// its class.
    /// </summary>
    private void PrintCell(Cell cell)
    {
        var value = cell?.Value;

        if (value is decimal decimalValue)
        {
            using (Div(style: "padding: 3px; text-align: right; white-space: nowrap"))
            {
                var referrer = ToUrl();

                var parameters = new List<Tuple<string, string>>();

                // The raw value is passed in invariant culture, so 1234.5 becomes "1234.5"
                // whatever the display format is.
                parameters.Add(new Tuple<string, string>("value", decimalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)));

                if (cell.HttpHandler != null)
                {
                    // Only BusinessTemplate handlers get the referrer, so the drill-down page can
                    // link back to this report.
                    if (cell.HttpHandler is BusinessTemplate httpHandler) httpHandler.Referrer = referrer;

                    using (A(href: cell.HttpHandler.ToUrl(), @class: cell.Key?.ToString("N"), parameters: parameters.ToArray())) Write(decimalValue.ToNumberString());
                }
                else
                {
                    using (Span(@class: cell.Key?.ToString("N"), parameters: parameters.ToArray())) Write(decimalValue.ToNumberString());
                }
            }
        }
        else if (value is DateTime dateTimeValue)
        {
            var @class = cell.Key?.ToString("N");
            // The value parameter keeps a sortable yyyy-MM-dd form, while the visible text uses
            // the local short date.
            var parameters = new[] { $"value={dateTimeValue.ToString("yyyy-MM-dd")}" };

            using (Div(style: "padding: 3px", @class: @class, parameters: parameters)) Write(dateTimeValue.ToLocalShortDisplayString());
        }
        else
        {
            var @class = cell.Key?.ToString("N");
            // A null value gives "value=" and empty text.
            var parameters = new[] { $"value={value}" };

            using (Div(style: "padding: 3px", @class: @class, parameters: parameters)) Write(value?.ToString());
        }
    }

    /// <summary>
    /// Turns one configured item into a Row. A header row stops here, and a data row computes only
    /// as many cells as the column count allows.
    /// </summary>
    private Row GetRow(string fileId, ReportOptimization2.Item item, GeneralLedgerTransaction[] transactions, ReportOptimization2.ColumnCount columnCount, DateTime from, DateTime to, AccountingBasis accountingBasis, Supplier supplier = null, Employee employee = null, BusinessDetails businessDetails = null)
    {
        var result = new Row();

        result.Name = item.Name;

        // A name whose last trimmed line is all dashes marks a header, and that line is dropped.
        // For example, "Income\n---" becomes the header "Income", and a lone "---" becomes a
        // header with an empty name.
        if (!string.IsNullOrWhiteSpace(item.Name) && item.Name.Trim().Split('\n').Last().All(x => (x == '-')))
        {
            result.Name = string.Join('\n', item.Name.Trim().Split('\n').Reverse().Skip(1).Reverse());
            result.IsHeader = true;

            return result;
        }

        // Uses the same cascade as PrintRow: One fills Figure1 and Figure2, and Four fills all
        // five.
        if ((columnCount == ReportOptimization2.ColumnCount.Zero) || (columnCount == ReportOptimization2.ColumnCount.One) || (columnCount == ReportOptimization2.ColumnCount.Two) || (columnCount == ReportOptimization2.ColumnCount.Three) || (columnCount == ReportOptimization2.ColumnCount.Four)) result.Figure1 = GetCell(fileId, item.Column1, transactions, from, to, supplier, employee, businessDetails, accountingBasis);
        if ((columnCount == ReportOptimization2.ColumnCount.One) || (columnCount == ReportOptimization2.ColumnCount.Two) || (columnCount == ReportOptimization2.ColumnCount.Three) || (columnCount == ReportOptimization2.ColumnCount.Four)) result.Figure2 = GetCell(fileId, item.Column2, transactions, from, to, supplier, employee, businessDetails, accountingBasis);
        if ((columnCount == ReportOptimization2.ColumnCount.Two) || (columnCount == ReportOptimization2.ColumnCount.Three) || (columnCount == ReportOptimization2.ColumnCount.Four)) result.Figure3 = GetCell(fileId, item.Column3, transactions, from, to, supplier, employee, businessDetails, accountingBasis);
        if ((columnCount == ReportOptimization2.ColumnCount.Three) || (columnCount == ReportOptimization2.ColumnCount.Four)) result.Figure4 = GetCell(fileId, item.Column4, transactions, from, to, supplier, employee, businessDetails, accountingBasis);
        if (columnCount == ReportOptimization2.ColumnCount.Four) result.Figure5 = GetCell(fileId, item.Column5, transactions, from, to, supplier, employee, businessDetails, accountingBasis);

        return result;
    }

    /// <summary>
    /// XORs the 16 bytes of two GUIDs. Because XOR is commutative and associative, combining the
    /// same GUIDs in any order gives the same result.
    /// </summary>
    public static Guid Xor(Guid a, Guid b)
    {
        byte[] aBytes = a.ToByteArray();
        byte[] bBytes = b.ToByteArray();
        byte[] xorBytes = new byte[aBytes.Length];

        for (int i = 0; i < xorBytes.Length; ++i)
        {
            xorBytes[i] = (byte)(aBytes[i] ^ bBytes[i]);
        }

        return new Guid(xorBytes);
    }

    /// <summary>
    /// Resolves one column's GUID list. Some GUIDs are marker flags and the rest are figures, such
    /// as custom fields, reporting categories, labels or built-in name and date fields. Their
    /// values are merged into one Cell, and the result type depends on the mix of values.
    /// </summary>
    private Cell GetCell(string fileId, Guid[] figures, GeneralLedgerTransaction[] transactions, DateTime from, DateTime to, Supplier supplier, Employee employee, BusinessDetails businessDetails, AccountingBasis accountingBasis)
    {
        var values = new List<object>();
        var uidValues = new List<Guid>();
        var hideIfEmpty = false;
        var hideIfNegative = false;
        var fromDate = from;
        var reportingCategorySales = false;
        var reportingCategoryPurchases = false;

        if (figures != null)
        {
            // Each of these flags is on when its marker GUID appears anywhere in the list. The
            // markers themselves resolve to no value.
            hideIfNegative = figures.Any(x => x == ModelObject.GetGuidByType(typeof(SetZeroIfNegativeReportingCategory)));
            hideIfEmpty = figures.Any(x => x == ModelObject.GetGuidByType(typeof(HideIfEmptyReportingCategory)));
            reportingCategorySales = figures.Any(x => x == ModelObject.GetGuidByType(typeof(ReportOptimizationTaxSales)));
            reportingCategoryPurchases = figures.Any(x => x == ModelObject.GetGuidByType(typeof(ReportOptimizationTaxPurchases)));

            // Moves the window start to the most recent 1 July on or before `to`. For example, a
            // `to` in March of year Y gives 1 July of Y-1, and a `to` in September gives 1 July of
            // Y.
            if (figures.Any(x => x == ModelObject.GetGuidByType(typeof(ReportOptimizationFromDateLastJuly))))
            {
                fromDate = new DateTime(to.Year, 7, 1);
                if (fromDate > to) fromDate = new DateTime(to.Year - 1, 7, 1);
            }

            foreach (var figure in figures)
            {
                // Looks in the file's own data first, then in the localization for the business
                // country when a country is set.
                var model = ApplicationData.Get(fileId).SingleOrDefault<NamedObject>(figure);

                if ((model == null) && !string.IsNullOrWhiteSpace(businessDetails.Country))
                {
                    model = TwoAccountsWebdotNet.Localizations.Localizations.Get(businessDetails.Country).SingleOrDefault(x => x.Key == figure) as NamedObject;
                }

                if (model != null)
                {
                    if (model is CustomField customField)
                    {
                        object value = null;

                        // Employee, then supplier, then business details are checked. A later
                        // match overwrites an earlier one, so the business value wins.
                        if ((employee != null) && customField.Contains(typeof(Employee)) && (employee.CustomFields != null) && employee.CustomFields.TryGetValue(customField.Key, out string employeeValue)) value = employeeValue;
                        if ((supplier != null) && customField.Contains(typeof(Supplier)) && (supplier.CustomFields != null) && supplier.CustomFields.TryGetValue(customField.Key, out string supplierValue)) value = supplierValue;
                        if (customField.Contains(typeof(BusinessDetails)) && (businessDetails.CustomFields != null) && businessDetails.CustomFields.TryGetValue(customField.Key, out string businessValue)) value = businessValue;

                        if (value != null)
                        {
                            // The "yyyy-M-d" format also accepts unpadded months and days. A value
                            // that does not parse stays a string, which turns the whole cell into
                            // text.
                            if ((customField.Type == CustomFieldStyle.Date) && DateTime.TryParseExact((string)value, "yyyy-M-d", null, System.Globalization.DateTimeStyles.None, out var dateTimeValue)) value = dateTimeValue;

                            values.Add(value);
                        }
                    }
                    else if (model is IReportingCategory category && category.ContainsGeneralLedgerTransactions)
                    {
                        // Sums BaseAmount of in-window transactions whose reporting category or
                        // reversed category is this figure.
                        var value = transactions.Where(x => ((x.Date >= fromDate) && (x.Date <= to)) && ((x.ReportingCategory == figure) || (x.ReportingCategoryReversed == figure)));

                        // Transactions without a tax code are kept by both the sales filter and
                        // the purchases filter.
                        if (reportingCategorySales) value = value.Where(x => (x.TaxCode == null) || x.IsSale);
                        if (reportingCategoryPurchases) value = value.Where(x => (x.TaxCode == null) || !x.IsSale);

                        decimal result = value.Sum(x => x.BaseAmount);

                        // Amounts for reversed tax-code categories are negated before they are
                        // added.
                        if (category is TaxCodeReversedReportingCategory) result *= -1;

                        values.Add(result);
                        // Only reporting-category keys are collected here. They become the
                        // drill-down handler's ReportingCategories.
                        uidValues.Add(model.Key);
                    }
                    else if (model is ReportOptimizationLabel label)
                    {
                        values.Add(label.Name);
                    }
                }
                else if (figure == ModelObject.GetGuidByType(typeof(EmployeeNameField)))
                {
                    values.Add(employee?.Name);
                }
                else if (figure == ModelObject.GetGuidByType(typeof(EmployeeEmailField)))
                {
                    values.Add(employee?.Email);
                }
                else if (figure == ModelObject.GetGuidByType(typeof(SupplierNameField)))
                {
                    values.Add(supplier?.Name);
                }
                else if (figure == ModelObject.GetGuidByType(typeof(BusinessDetailsNameField)))
                {
                    values.Add(businessDetails.Name);
                }
                else if (figure == ModelObject.GetGuidByType(typeof(ReportTranformationFromDate)))
                {
                    values.Add(fromDate);
                }
                else if (figure == ModelObject.GetGuidByType(typeof(ReportTranformationToDate)))
                {
                    values.Add(to);
                }
            }
        }

        Guid? uid = null;

        if (figures != null)
        {
            // Builds the cell key from all the GUIDs except the HideIfEmpty marker, so switching
            // hiding on or off keeps the same CSS class.
            foreach (var figure in figures.OrderBy(x => x))
            {
                if (figure == ModelObject.GetGuidByType(typeof(HideIfEmptyReportingCategory))) continue;
                uid = (uid != null) ? Xor(uid.Value, figure) : figure;
            }
        }

        // With no values, the cell is empty and is hidden when hideIfEmpty is set.
        if (values.Count == 0) return new Cell { Key = uid, HideIfEmpty = hideIfEmpty };

        // Any string makes the whole cell text. For example, a label "Total" plus 100m gives
        // "Total 100".
        if (values.Any(x => x is string)) return new Cell { Value = string.Join(' ', values.Select(x => x?.ToString())), Key = uid, HideIfEmpty = hideIfEmpty };

        // When every value is a number, the cell holds their sum. The drill-down handler is set up
        // with the same window, parties, basis and categories.
        if (values.All(x => x is decimal))
        {
            var figureHandler = GetFiguresHandler();

            figureHandler.FileID = fileId;
            figureHandler.From = fromDate;
            figureHandler.To = to;
            figureHandler.Employee = employee?.Key;
            figureHandler.Supplier = supplier?.Key;
            figureHandler.AccountingMethod = accountingBasis;
            figureHandler.ReportingCategories = uidValues.ToArray();
            if (reportingCategorySales) figureHandler.Sales = reportingCategorySales;
            if (reportingCategoryPurchases) figureHandler.Purchases = reportingCategoryPurchases;

            var result = values.Select(x => (decimal)x).Sum();

            // The sign flag negates the result and tells the drill-down handler to reverse signs
            // too.
            if (figures.Any(x => x == ModelObject.GetGuidByType(typeof(ReverseSignReportingCategory))))
            {
                figureHandler.ReverseSigns = true;
                result *= -1;
            }

            // A negative result becomes 0 and loses its link. For example, -50 shows as 0, and
            // with hideIfEmpty also set that cell is hidden.
            if (hideIfNegative && (result < 0))
            {
                result = 0;
                figureHandler = null;
            }

            return new Cell { Value = result, HttpHandler = figureHandler, Key = uid, HideIfEmpty = hideIfEmpty };
        }

        // A single date stays a DateTime so PrintCell formats it as a date.
        if ((values.Count == 1) && (values[0] is DateTime)) return new Cell { Value = values[0], Key = uid, HideIfEmpty = hideIfEmpty };

        // Any other mix, such as two dates or a date with a number, is joined as text. A lone null
        // value becomes "", which counts as empty.
        return new Cell { Value = string.Join(' ', values.Select(x => x?.ToString())), Key = uid, HideIfEmpty = hideIfEmpty };
    }

}
