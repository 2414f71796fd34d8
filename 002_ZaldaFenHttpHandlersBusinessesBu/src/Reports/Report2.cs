/*
 * Renders tabular business reports: each concrete report builds a ViewModel of columns and rows,
 * and InnerGet2 turns it into an HTML page with a toolbar, optional record pagination, the report
 * table and an optional footer action. The path is GetViewModel, then a redirect script if it
 * returns null, then narrowing to one group when Subreport is set, then Cleanup pruning empty
 * rows, then the toolbar (skipped when ContentOnly), then InnerGet3 writing the table through the
 * recursive local writeRow. Leaf columns, found by flattening Columns, line up by index with each
 * SimpleRow's Cells. Every numeric cell is written twice: display text from GetText and a plain
 * number from GetTsvText, both passed to the cell's Td call.
 */
using HttpFramework;
using Markdig;
using Mjml.Net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Data;
using FastMember;
using MimeKit;
using ZaldaFen.Attributes;
using ClosedXML.Excel;
using TwoAccountsWebdotNet.Globalization;
using HttpFramework.Html;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports
{
    internal abstract partial class Report2 : BaseView
    {
        /// <summary>Indicates this report was obtained from the parent report</summary>
        [InheritedProtoMember(300)]
        public Guid? Subreport;

        /// <summary>Tab name</summary>
        public abstract string Name { get; }

        /// <summary>
        /// A link shown in the report toolbar; GetSecondaryButtons supplies them and InnerGet2
        /// renders each as an anchor to the handler's URL, labelled with Name.
        /// </summary>
        public sealed class TitleButton
        {
            /// <summary>
            /// Target whose ToUrl result becomes the link's href.
            /// </summary>
            public BusinessTemplate HttpHandler;
            /// <summary>Button text</summary>
            public string Name;
        }

        /// <summary>
        /// Used as ViewModel.CustomButton: InnerGet2 renders it as a form posting to HttpHandler's
        /// URL, with Data sent in a hidden field.
        /// </summary>
        public sealed class FormButton
        {
            public BusinessTemplate HttpHandler;
            /// <summary>
            /// Sent base64-encoded in a hidden input named "Form", so any byte payload survives as
            /// form text.
            /// </summary>
            public byte[] Data;
            /// <summary>Button text</summary>
            public string Name;
        }

        /// <summary>
        /// Everything GetViewModel returns for one render; InnerGet2 may replace Title and Rows for
        /// a subreport and always prunes Rows through Cleanup before drawing.
        /// </summary>
        public sealed class ViewModel
        {
            /// <summary>
            /// May mix Column and GroupColumn; InnerGet3 flattens them with GetColumns, and the
            /// presence of any GroupColumn adds an extra header row and centres the leaf headers.
            /// </summary>
            public List<BaseColumn> Columns = new List<BaseColumn>();
            /// <summary>
            /// Top-level rows in display order; a TotalRow here prints the sums of all SimpleRow
            /// and GroupRow entries that come before it.
            /// </summary>
            public List<BaseRow> Rows = new List<BaseRow>();
            /// <summary>
            /// When blank, the page header and table title fall back to the report's Name; a
            /// subreport view overwrites it with the chosen group's Name.
            /// </summary>
            public string Title;
            public string Subtitle;
            /// <summary>
            /// Written as its own centred header row only when not blank, and joined into the
            /// print/email subject.
            /// </summary>
            public string Subtitle2;
            /// <summary>
            /// Selects the rounding branch of GetText and GetTsvText for every cell, group total
            /// and grand total in the table.
            /// </summary>
            [JsonIgnore]
            public bool WholeNumbers;
            [JsonIgnore]
            public FormButton CustomButton;
            /// <summary>
            /// Shown in the footer only when CustomButton is null; only InventoryABCAnalysisView
            /// writes its text, every other report writes Strings.Balanced whenever this is
            /// non-null.
            /// </summary>
            [JsonIgnore]
            public string CustomMessage;
            /// <summary>
            /// Parsed as Markdown, with soft line breaks turned into hard breaks, and written into
            /// the table footer spanning all columns.
            /// </summary>
            public string Footer;

            /// <summary>Removes any rows with no values</summary>
            public void Cleanup()
            {
                // Iterates a snapshot because rows are removed from Rows inside the loop; removing
                // from the list being enumerated would throw.
                var rows = Rows.ToArray();

                foreach (var row in rows)
                {
                    // ExcludeIfZero rows
                    SimpleRow sr = row as SimpleRow;
                    // Rows without ExcludeIfZero are kept even when every value is null or zero.
                    if (sr != null && sr.ExcludeIfZero)
                    {
                        // Null and exact zero both count as empty; All returns true for an empty
                        // Cells list, so an ExcludeIfZero row with no cells is removed as well.
                        if (sr.Cells.All(x => x.Value == null || x.Value.Value == decimal.Zero))
                        {
                            Rows.Remove(row);
                            continue;
                        }
                    }
                    // Empty group rows
                    GroupRow gr = row as GroupRow;
                    if (gr != null)
                    {
                        // Children are pruned first, so a group whose rows all disappear becomes
                        // empty and is removed here; this cascades bottom-up through any depth.
                        // Unlike GroupRow.Cleanup, this top-level pass leaves HideIsLessPrefix
                        // alone, so only top-level groups keep the "Less:" prefix.
                        gr.Cleanup();
                        if (gr.Rows.Count == 0)
                        {
                            Rows.Remove(row);
                        }
                    }
                }
            }
        }

        /// <summary>'Column' or 'Column Group'</summary>
        public abstract class BaseColumn
        {
            /// <summary>
            /// Header text; for a GroupColumn it spans the header cells of all its leaf columns.
            /// </summary>
            public string Name;

            /// <summary>
            /// Returns the leaf columns this entry contributes, so callers can treat single columns
            /// and groups the same way when building the flat column list.
            /// </summary>
            public abstract Column[] GetColumns();
        }

        /// <summary>A collection of columns</summary>
        public sealed class GroupColumn : BaseColumn
        {
            /// <summary>Columns in this group</summary>
            public List<Column> Columns = new List<Column>();

            /// <summary>
            /// A group holds only Column instances, so flattening goes one level deep; an empty
            /// group contributes no leaf columns but still gets a zero-span header cell.
            /// </summary>
            public override Column[] GetColumns()
            {
                return Columns.ToArray();
            }
        }

        /// <summary>A column</summary>
        public sealed class Column : BaseColumn
        {
            public string Key;
            [JsonIgnore]
            public bool IsBold;
            /// <summary>
            /// Chooses the formatting branch in GetText and GetTsvText; the same value can read as
            /// "1,234", "(1,234)" or a Dr/Cr form depending on this.
            /// </summary>
            [JsonIgnore]
            public NumberStyle NumberStyle;
            /// <summary>
            /// When set, total cells for this column are left blank in TotalRow rows, group total
            /// rows and collapsed group rows; if every column sets it, group total rows are not
            /// written at all.
            /// </summary>
            [JsonIgnore]
            public bool HideTotals;

            /// <summary>Gets the value of the cell formatted appropriately for this column</summary>
            public string GetText(decimal? value, TwoAccountsWebdotNet.Model.Currency currency, bool wholeNumbers)
            {
                // Wraps a bare value in a Cell with empty TextValue so it always goes through
                // numeric formatting; used for totals and group sums.
                return GetText(new Cell { Value = value, TextValue = string.Empty }, currency, wholeNumbers);
            }
            /// <summary>
            /// Turns one cell into display text: a non-empty TextValue wins, null shows "-",
            /// otherwise the value is formatted by NumberStyle using the whole-number or decimal
            /// branch.
            /// </summary>
            public string GetText(Cell cell, TwoAccountsWebdotNet.Model.Currency currency, bool wholeNumbers)
            {
                // Text cells bypass NumberStyle and WholeNumbers entirely.
                if (!string.IsNullOrEmpty(cell.TextValue))
                {
                    return cell.TextValue;
                }
                if (cell.Value == null)
                {
                    return "-";
                }

                string text = null;
                // In whole-number mode the value is rounded with midpoint away from zero and
                // formatted with "N0" in the current thread culture; the currency argument is not
                // used in this branch.
                if (wholeNumbers)
                {
                    // normal
                    long value = (long)Math.Round(cell.Value.Value, 0, MidpointRounding.AwayFromZero);
                    // Anything that rounds to zero prints "-": 0.4 gives "-", while 0.5 rounds to
                    // 1 and -0.5 to -1.
                    if (value == 0L)
                    {
                        return "-";
                    }
                    switch (NumberStyle)
                    {
                        case NumberStyle.Currency: text = value.ToString("N0", Thread.CurrentThread.CurrentCulture); break;
                        // Negative values lose their sign and are wrapped in parentheses: -1234
                        // becomes "(1,234)" under a culture using comma grouping; positive values
                        // print plainly.
                        case NumberStyle.CurrencyParentheses: text = value < 0L ? "(" + (value * -1L).ToString("N0", Thread.CurrentThread.CurrentCulture) + ")" : value.ToString("N0", Thread.CurrentThread.CurrentCulture); break;
                        // Positive amounts fill the Strings.XXX_Dr template and negative ones fill
                        // Strings.XXX_Cr with the absolute value, so the sign is carried by the
                        // template instead of a minus.
                        case NumberStyle.DebitCredit: text = value > 0L ? string.Format(Strings.XXX_Dr, value.ToString("N0", Thread.CurrentThread.CurrentCulture)) : value < 0L ? string.Format(Strings.XXX_Cr, (value * -1L).ToString("N0", Thread.CurrentThread.CurrentCulture)) : value.ToString("N0", Thread.CurrentThread.CurrentCulture); break;
                        // The value is not scaled by 100; 12.4 is shown as "12" followed by the
                        // culture's percent symbol.
                        case NumberStyle.Percentage: text = value.ToString("N0", Thread.CurrentThread.CurrentCulture) + Thread.CurrentThread.CurrentCulture.NumberFormat.PercentSymbol; break;
                        case NumberStyle.Quantity: text = value.ToString("N0", Thread.CurrentThread.CurrentCulture); break;
                    }
                }
                else
                {
                    // decimals
                    switch (NumberStyle)
                    {
                        // Decimal mode delegates to the currency-aware extension methods with no
                        // currency symbol, so the file's base currency only influences output
                        // here.
                        case NumberStyle.Currency: text = cell.Value.Value.ToCurrencyString(currency, CurrencySymbol.None); break;
                        case NumberStyle.CurrencyParentheses: text = cell.Value.Value.ToCurrencyStringWithParentheses(currency, CurrencySymbol.None); break;
                        case NumberStyle.DebitCredit: text = cell.Value.Value.ToCurrencyStringAsDrCr(currency, CurrencySymbol.None); break;
                        // Percentages in decimal mode use ToNumberString plus the culture's
                        // percent symbol, again without scaling.
                        case NumberStyle.Percentage: text = cell.Value.Value.ToNumberString() + Thread.CurrentThread.CurrentCulture.NumberFormat.PercentSymbol; break;
                        case NumberStyle.Quantity: text = cell.Value.Value.ToNumberString(); break;
                    }
                }
                return text;
            }

            /// <summary>Gets the value of the cell formatted appropriately for this column</summary>
            public string GetTsvText(decimal? value, TwoAccountsWebdotNet.Model.Currency currency, bool wholeNumbers)
            {
                // Same wrapping as the GetText overload, so a bare value never takes the
                // text-override path.
                return GetTsvText(new Cell { Value = value, TextValue = string.Empty }, currency, wholeNumbers);
            }
            /// <summary>
            /// Produces the plain form of a cell that InnerGet3 passes to each Td alongside the
            /// display text: a TextValue still wins, null becomes an empty string, and Dr/Cr and
            /// parentheses styles collapse to a signed number.
            /// </summary>
            public string GetTsvText(Cell cell, TwoAccountsWebdotNet.Model.Currency currency, bool wholeNumbers)
            {
                if (!string.IsNullOrEmpty(cell.TextValue))
                {
                    return cell.TextValue;
                }
                if (cell.Value == null)
                {
                    return string.Empty;
                }

                string text = null;
                if (wholeNumbers)
                {
                    // normal
                    decimal value = Math.Round(cell.Value.Value, 0, MidpointRounding.AwayFromZero);
                    // Unlike GetText, a value rounding to zero is kept as a number rather than
                    // "-", and the rounded value stays decimal before ToNumberString.
                    switch (NumberStyle)
                    {
                        case NumberStyle.Currency:
                        case NumberStyle.DebitCredit:
                        case NumberStyle.CurrencyParentheses:
                            text = value.ToNumberString(); break;
                        case NumberStyle.Percentage: text = value.ToNumberString() + Thread.CurrentThread.CurrentCulture.NumberFormat.PercentSymbol; break;
                        case NumberStyle.Quantity: text = value.ToNumberString(); break;
                    }
                }
                else
                {
                    // decimals
                    switch (NumberStyle)
                    {
                        case NumberStyle.Currency:
                        case NumberStyle.DebitCredit:
                        case NumberStyle.CurrencyParentheses:
                            // All three currency styles share the plain currency format, so a
                            // negative amount keeps its sign instead of parentheses or Cr.
                            text = cell.Value.ToCurrencyString(currency, CurrencySymbol.None); break;
                        case NumberStyle.Percentage: text = cell.Value.ToNumberString() + Thread.CurrentThread.CurrentCulture.NumberFormat.PercentSymbol; break;
                        case NumberStyle.Quantity: text = cell.Value.ToNumberString(); break;
                    }
                }

                // If the formatted text starts with the character whose code is 8722, that first
                // character is swapped for an ASCII '-' and the rest kept; the null and length
                // checks come first because text stays null for a style no case handles.
                if (!string.IsNullOrWhiteSpace(text) && text.Length > 0 && text[0] == 8722)
                {
                    text = "-" + text.Substring(1);
                }

                return text;
            }

            /// <summary>
            /// A single column flattens to itself, which lets InnerGet3 call GetColumns on every
            /// BaseColumn uniformly.
            /// </summary>
            public override Column[] GetColumns()
            {
                return new[] { this };
            }
        }

        /// <summary>'Simple Row', 'Group Row' or 'Total Row'</summary>
        public abstract class BaseRow
        {
            /// <summary>
            /// Label written in the first, non-value column of the row.
            /// </summary>
            public string Name;

            /// <summary>
            /// For a SimpleRow returns a copy of its cells; any other row is cast to GroupRow, so
            /// calling this on a TotalRow throws InvalidCastException, and InnerGet3 only calls it
            /// for simple and group rows.
            /// </summary>
            public Cell[] GetCells()
            {
                var sr = this as SimpleRow;
                if (sr != null)
                {
                    return sr.Cells.ToArray();
                }

                var values = new List<Cell>();
                var gr = (GroupRow)this;
                // Sums child cells column by column, recursing through nested groups. IsLess is
                // not applied here: raw values are summed and negation happens only at display
                // time. Returned cells are new, with empty TextValue, so text cells contribute
                // nothing.
                foreach (var row in gr.Rows)
                {
                    var arr = row.GetCells();
                    for (int i = 0; i < arr.Length; i++)
                    {
                        // The result list grows one slot at a time as i reaches its length, so
                        // children with different cell counts still line up by index.
                        if (values.Count == i)
                        {
                            values.Add(new Cell());
                        }
                        // Nulls are skipped, so a column stays null only if every descendant is
                        // null: children [5, null] and [3, null] sum to [8, null].
                        if (arr[i].Value != null)
                        {
                            if (values[i].Value == null)
                            {
                                values[i].Value = decimal.Zero;
                            }
                            values[i].Value += arr[i].Value;
                        }
                    }
                }
                return values.ToArray();
            }

            /// <summary>
            /// Flattens a row tree into its SimpleRow leaves depth-first in display order; a
            /// TotalRow yields an empty array.
            /// </summary>
            public SimpleRow[] GetSimpleRows()
            {
                var sr = this as SimpleRow;
                if (sr != null)
                {
                    return new[] { sr };
                }

                var gr = this as GroupRow;
                if (gr != null)
                {
                    var lst = new List<SimpleRow>();
                    foreach (var row in gr.Rows)
                    {
                        // Direct SimpleRow children are added as-is; nested groups recurse so
                        // their leaves appear in place.
                        if (row is SimpleRow)
                        {
                            lst.Add(row as SimpleRow);
                        }
                        else
                        {
                            lst.AddRange(row.GetSimpleRows());
                        }
                    }
                    return lst.ToArray();
                }

                return new SimpleRow[0];
            }
        }

        /// <summary>A row with a header and continas rows</summary>
        public sealed class GroupRow : BaseRow
        {
            /// <summary>
            /// Adds the "Less:" header prefix and makes writeRow and InnerGet3 negate the displayed
            /// values of this group and everything under it, while totals still add the stored
            /// values: a Less group holding -40 shows 40 and the grand total adds -40.
            /// </summary>
            [JsonIgnore]
            public bool IsLess;
            /// <summary>
            /// Suppresses the "Less:" prefix; GroupRow.Cleanup sets it on every nested group, so
            /// after ViewModel.Cleanup only top-level groups show the prefix.
            /// </summary>
            [JsonIgnore]
            public bool HideIsLessPrefix;
            /// <summary>
            /// When set, no total row is written after the group's children even if it has several.
            /// </summary>
            [JsonIgnore]
            public bool HideGroupTotals;
            /// <summary>
            /// Forces a total row even for a single child and surrounds it with blank spacer rows
            /// and top/bottom borders.
            /// </summary>
            [JsonIgnore]
            public bool MakeTotalStandOut;
            /// <summary>
            /// Replaces the default "Total — Name" label on the group total row.
            /// </summary>
            [JsonIgnore]
            public string CustomTotalText;
            /// <summary>
            /// Draws the group as one row of summed cells instead of its children; the subreport
            /// view clears it so the chosen group expands.
            /// </summary>
            [JsonIgnore]
            public bool Collapse;
            /// <summary>
            /// Identifies the group for subreport navigation: a collapsed group with a key gets a
            /// header link opening this report with Subreport set to it, and InnerGet2 looks it up
            /// by this value.
            /// </summary>
            [JsonIgnore]
            public Guid? Key;

            /// <summary>Rows within this group</summary>
            public List<BaseRow> Rows = new List<BaseRow>();

            /// <summary>
            /// Returns Name, prefixed by Strings.Less and ": " when IsLess is set and the prefix is
            /// not hidden.
            /// </summary>
            public string GetHeader()
            {
                string header = Name;
                if (IsLess && !HideIsLessPrefix)
                {
                    header = Strings.Less + ": " + header;
                }
                return header;
            }

            /// <summary>
            /// Pre-order list of this group and every nested group, used by InnerGet2 to find the
            /// group matching Subreport.
            /// </summary>
            public GroupRow[] GetAllGroups()
            {
                var list = new List<GroupRow>();
                list.Add(this);
                foreach (var group in Rows.OfType<GroupRow>())
                {
                    list.AddRange(group.GetAllGroups());
                }
                return list.ToArray();
            }

            /// <summary>Removes any rows with no values</summary>
            public void Cleanup()
            {
                // Snapshot again, since Rows is modified during the loop.
                var rows = Rows.ToArray();

                foreach (var row in rows)
                {
                    // ExcludeIfZero rows
                    SimpleRow sr = row as SimpleRow;
                    if (sr != null && sr.ExcludeIfZero)
                    {
                        if (sr.Cells.All(x => x.Value == null || x.Value.Value == decimal.Zero))
                        {
                            Rows.Remove(row);
                            continue;
                        }
                    }
                    // Empty group rows
                    GroupRow gr = row as GroupRow;
                    if (gr != null)
                    {
                        // Set before recursing, so every nested group loses the prefix, including
                        // ones later removed for being empty.
                        gr.HideIsLessPrefix = true;
                        gr.Cleanup();
                        if (gr.Rows.Count == 0)
                        {
                            Rows.Remove(row);
                        }
                    }
                }
            }
        }

        /// <summary>A row with values</summary>
        public sealed class SimpleRow : BaseRow
        {
            [JsonIgnore]
            public Guid Key;
            /// <summary>
            /// Bolds and borders the whole row and adds blank spacer rows above and below it.
            /// </summary>
            [JsonIgnore]
            public bool MakeStandOut;
            /// <summary>
            /// Lets Cleanup drop the row when every cell is null or zero.
            /// </summary>
            [JsonIgnore]
            public bool ExcludeIfZero;

            /// <summary>Cell values</summary>
            public List<Cell> Cells = new List<Cell>();
        }

        /// <summary>A set of cell values summed together</summary>
        public sealed class TotalRow : BaseRow
        {
        }

        /// <summary>A single cell value</summary>
        public sealed class Cell
        {
            /// <summary>Contains a value of use by the view, such as the key of a related item</summary>
            [JsonIgnore]
            public HttpHandler HttpHandler;

            /// <summary>
            /// Null prints "-" in GetText, empty in GetTsvText, and is skipped when summing groups
            /// and totals.
            /// </summary>
            public decimal? Value;

            // if set this overrides the value of Value
            public string TextValue = string.Empty;
        }

        /// <summary>
        /// Write-only Newtonsoft.Json converter that serialises any HttpHandler subclass as the
        /// string returned by its ToUrl.
        /// </summary>
        public class HttpHandlerConverter : JsonConverter
        {
            /// <summary>
            /// Returning false makes Newtonsoft skip this converter when deserialising, so ReadJson
            /// is not reached through normal reading.
            /// </summary>
            public override bool CanRead => false;

            public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
            {
                HttpHandler httpHandler = (HttpHandler)value;
                writer.WriteValue(httpHandler.ToUrl());
            }

            /// <summary>
            /// IsSubclassOf is false for HttpHandler itself, so only derived handler types are
            /// converted.
            /// </summary>
            public override bool CanConvert(Type objectType)
            {
                return objectType.IsSubclassOf(typeof(HttpHandler));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        public enum NumberStyle
        {
            Currency,
            Quantity,
            Percentage,
            DebitCredit,
            CurrencyParentheses
        }

        public enum TextAlign
        {
            Center,
            Left,
            Right
        }

        /// <summary>Contains the data that will be shown on the view</summary>
        public abstract ViewModel GetViewModel();

        /// <summary>Handler for the back button</summary>
        public virtual BusinessTemplate ParentHandler { get { return null; } }

        /// <summary>Handler for the edit button</summary>
        public virtual BusinessTemplate EditHandler { get { return null; } }

        /// <summary>
        /// Default is no extra toolbar links; reports override this to add TitleButton entries.
        /// </summary>
        protected virtual TitleButton[] GetSecondaryButtons()
        {
            return new TitleButton[0];
        }

        /// <summary>
        /// Builds the full page for one request, writing HTML in document order: redirect or
        /// toolbar, pagination, the table via InnerGet3, then the optional custom footer.
        /// </summary>
        protected override void InnerGet2()
        {
            var vm = GetViewModel();

            // Bad key, no reports available.
            if (vm == null)
            {
                // With no view model nothing is rendered except a script sending the browser to
                // the parent report, or to the file's TwoAccountsInit page when there is no
                // parent.
                if (ParentHandler != null)
                {
                    using (Script(false))
                    {
                        Write("window.location.href = '" + ParentHandler.ToUrl() + "'");
                    }
                }
                else
                {
                    using (Script(false))
                    {
                        Write("window.location.href = '" + new TwoAccountsInit { FileID = FileID }.ToUrl() + "'");
                    }
                }
                return;
            }

            // Show parent group with all rows
            if (this.Subreport.HasValue)
            {
                // Searches top-level groups and all their nested groups for the key;
                // SingleOrDefault throws if two groups share it, and if none matches the full
                // report is shown unchanged.
                var group = vm.Rows.OfType<GroupRow>().SelectMany(x => x.GetAllGroups()).SingleOrDefault(x => x.Key == this.Subreport.Value);
                if (group != null)
                {
                    // The group is expanded, its name becomes the title, and it becomes the only
                    // row, so sibling rows and TotalRow entries are dropped from the subreport.
                    group.Collapse = false;
                    vm.Title = group.Name;
                    vm.Rows = new List<BaseRow> { group };
                }
            }

            // Remove empty values
            vm.Cleanup();

            // This page's URL, handed as Referrer to edit, history and row links so those pages
            // can return here.
            var breadcrumb = ToUrl();

            // Content-only requests get just the table, with a null referrer, so links inside it
            // carry no return address.
            if (ContentOnly ?? false)
            {
                InnerGet3(vm, null);
                return;
            }
            using (Panel("p-6"))
            {
                using (Div(null, null, null, null, null, null, "flex items-center flex-wrap space-x-4 rtl:space-x-reverse print:hidden"))
                {
                    using (Header())
                    {
                        Write(!string.IsNullOrWhiteSpace(vm.Title) ? vm.Title : Name);
                    }
                }
                Hr("margin-bottom: 15px;", "print:hidden");

                using (Div(null, null, null, null, null, null, "flex items-center flex-wrap space-x-4 rtl:space-x-reverse print:hidden"))
                {
                    // Fetched before the edit block so overrides run regardless of whether edit
                    // buttons appear.
                    var buttons = GetSecondaryButtons().ToList();

                    using (Div(null, null, null, null, null, null, null))
                    {
                        // Do not show edit/clone buttons when viewing a subreport
                        if (!Subreport.HasValue)
                        {
                            // Edit, history, inline-edit and clone controls are only written when
                            // the report supplies an EditHandler and this is not a subreport.
                            if (EditHandler != null)
                            {
                                using (Td(null, null, null, null, null, null, "padding: 0px 10px; white-space: nowrap; width: 1px; border-right: 1px solid #ddd"))
                                {
                                    // Deep-cloned through protobuf so setting Referrer changes the
                                    // copy only, not the instance returned by EditHandler.
                                    var editHandler = (BusinessTemplate)ProtoBuf.Serializer.NonGeneric.DeepClone(EditHandler);
                                    editHandler.Referrer = breadcrumb;
                                    using (A(editHandler.ToUrl(), null, null, null, "btn btn-sm btn-default", null, "font-weight: bold", null, null, null))
                                    {
                                        Write(Strings.Edit);
                                    }
                                    Write("&nbsp;");

                                    // History link for the object identified by this report's Key,
                                    // returning here afterwards.
                                    using (A(new History { FileID = FileID, Object = Key, Referrer = breadcrumb }.ToUrl(), null, null, null, "btn btn-default btn-sm", null, "font-weight: bold;", null, null, null))
                                    {
                                        Write(Strings.History);
                                    }

                                    // inline edit feature
                                    string setInlineTitle = "iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[0].innerText = iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[0].innerText + \" \u2060— " + Strings.InLineEdit + "\"; iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[1].style.color = 'transparent' ;";

                                    // Inline edit support: a hidden modal with an iframe; when the
                                    // iframe loads, the script removes print:hidden elements and
                                    // matching Delete links inside it, appends the inline-edit
                                    // label to its title, blocks its context menu and hides
                                    // several parent-page controls, which hideModal shows again.
                                    // Buttons and links are matched by exact inner text.
                                    Write("<style> #modalEdit { position: fixed; left: 10%; top: 10%; height: 530px; width: 80%; background-color: white; display: none; border: solid; border-width: 10px; border-radius: 12px; border-color: #484578a3; } .close { position: absolute; right: 15px; top: 0px; background-color: white; border-radius: 50%; border: 1px solid black; text-align: center; } iframe { width: 100%; height: 100%; } </style> <script> function showModal() { /* $('#modalEdit').hide(700); */ $('#modalEdit').fadeToggle('slow'); } function hideModal() { /* $('#modalEdit').hide(700); */ $('#modalEdit').fadeToggle('slow'); Array.from(document.getElementsByTagName('button')).forEach(function (element, index, array) { if (element.innerText== 'Copy to' || element.innerText== 'অনুলিপি') { element.style.display = 'block' } }); Array.from(document.getElementsByClassName('border-start-none')).forEach(function (element, index, array) { element.parentNode.style.display = 'block' }); Array.from(document.getElementsByClassName('fa-paperclip')).forEach(function (element, index, array) {element.parentElement.parentElement.style.display = 'block' }); } function onMyFrameLoad() { var iframeEdit = document.getElementById('myIFrame'); var iframeEditHtml = iframeEdit.contentDocument || iframeEdit.contentWindow.document; /* inLine html */ Array.from(iframeEditHtml.getElementsByClassName('print:hidden')).forEach( function(element, index, array) { element.remove() } );" + setInlineTitle + "; /* dlt btn */ Array.from(iframeEditHtml.getElementsByTagName('a')).forEach(function (element, index, array) { if (element.innerText== 'Delete' || element.innerText== 'মুছুন') { element.remove()} }); window.frames['myIFrame'].contentDocument.oncontextmenu = function(){ return false; }; Array.from(document.getElementsByTagName('button')).forEach(function (element, index, array) { if (element.innerText== 'Copy to' || element.innerText== 'অনুলিপি') { element.style.display = 'none' } }); Array.from(document.getElementsByClassName('border-start-none')).forEach(function (element, index, array) { element.parentNode.style.display = 'none' }); Array.from(document.getElementsByClassName('fa-paperclip')).forEach(function (element, index, array) {element.parentElement.parentElement.style.display = 'none' }); } </script>");
                                    // jQuery supplies the fadeToggle used by showModal and
                                    // hideModal.
                                    Script("resources/jquery/jquery-1-8-2-min.js");
                                    Write("<div id=\"modalEdit\"> <div class=\"close\" onClick=\"hideModal()\">&times;</div> <iframe name=\"modal_Edit\" src=\"\" onload=\"onMyFrameLoad(this)\" id=\"myIFrame\"></iframe> </div>");
                                    // The link targets the iframe named modal_Edit, so the edit
                                    // form opens inside the modal instead of replacing the page.
                                    string inlineEditLink = @"<a href=""" + editHandler.ToUrl() + @""" class=""btn btn-sm btn-default"" style=""font-weight: bold"" target=""modal_Edit"" onclick=""showModal()"">" + Strings.InLineEdit + "</a>";
                                    Write(inlineEditLink);
                                    Write("&nbsp;");

                                    // Show the clone button if the edit handled supports it
                                    if (EditHandler is Form)
                                    {
                                        // Cloning moves the record key into Clone and clears Key,
                                        // so the form URL carries the source record only through
                                        // Clone; its Referrer is this page's incoming Referrer,
                                        // not the breadcrumb.
                                        var cloneHandler = (Form)ProtoBuf.Serializer.NonGeneric.DeepClone(EditHandler);
                                        cloneHandler.Clone = cloneHandler.Key;
                                        cloneHandler.Key = null;
                                        cloneHandler.Referrer = Referrer;

                                        using (A(cloneHandler.ToUrl(), null, null, null, "btn btn-default btn-sm", null, "font-weight: bold; margin-right: 5px", null, null, null))
                                        {
                                            Write(Strings.Clone);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    using (Div(null, null, null, null, null, null, null))
                    {
                        // Joins FileID, title (or Name) and both subtitles with " - ", skipping
                        // blanks: "X", "Balance Sheet", blank, "Q1" gives "X - Balance Sheet -
                        // Q1".
                        var subject = string.Join(" - ", new[] { FileID, vm.Title.IfEmptyReplaceWith(Name), vm.Subtitle, vm.Subtitle2 }.Where(x => !string.IsNullOrWhiteSpace(x)));
                        PrintEmailButtons(subject, subject, key: Key);
                        ExportButton();
                    }

                    if (buttons != null && buttons.Count > 0)
                    {
                        using (Div(null, null, null, null, null, null, null))
                        {
                            foreach (TitleButton button in buttons)
                            {
                                using (A(button.HttpHandler.ToUrl(), null, null, null, "btn btn-default btn-sm", null, "font-weight: bold; margin-right: 5px"))
                                {
                                    Write(button.Name);
                                }
                            }
                        }
                    }

                    // Record navigation appears only when Position, MaxPosition and Referrer are
                    // all set.
                    using (Div(null, null, null, null, null, null, "paginationReports-container", "margin-left: auto; padding-left: 10px; text-align: right; white-space: nowrap; display: flex; align-items: center; justify-content: flex-end; gap: 2px; flex-wrap: wrap;"))
                    {
                        if (this.Position.HasValue && this.MaxPosition.HasValue && Referrer != null)
                        {
                            using (Style())
                            {
                                // The border classes flip with text direction so the joined edges
                                // of each button pair meet on the correct side.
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

                            // Responsive CSS for mobile portrait
                            Write("<style>@media (max-width: 576px) { .paginationReports-container { justify-content: center; margin-left: 0; padding-left: 0; width: 100%; margin-top: 8px; } .paginationReports-container .btn { padding: 0.25rem 0.5rem; min-width: 40px !important; } .paginationReports-container span { margin: 0 5px !important; } }</style>");

                            if (!string.IsNullOrWhiteSpace(Referrer))
                            {

                                // Get the URL pattern
                                var urlParts = Referrer.Split('?');
                                // The handler name is the path before '?' with its first character
                                // dropped, and the Array value is the text after "&Array=" up to
                                // the next '&': "/Foo?Key=1&Array=abc&X=2" gives "Foo" and "abc".
                                var handlerName = urlParts[0].Substring(1);
                                var arrayParam = Referrer.Contains("&Array=") ? Referrer.Split("&Array=")[1].Split("&")[0] : null;

                                if (arrayParam != null && Assembly.ContainsHttpHandler(handlerName))
                                {
                                    // Get the report handler type
                                    var t = Assembly.GetHttpHandlerType(handlerName);
                                    if (t != null)
                                    {
                                        // The Array value is deserialised into the referring
                                        // handler's type to rebuild the list the user came from,
                                        // then re-pointed at other positions.
                                        var table = Serialization.Deserialize2(t, arrayParam) as Table;
                                        if (table is Table)
                                        {
                                            // Table positions are 1-based: links go to 1,
                                            // Position-1, Position+1 and MaxPosition, with the
                                            // first pair disabled at position 1 and the last pair
                                            // at the maximum. Position 3 of 10 links to 1, 2, 4
                                            // and 10 and shows "3 / 10". The same object is
                                            // mutated between links, so each ToUrl captures the
                                            // value set just before it.
                                            table.Redirect = 1;
                                            using (A(table.ToUrl(), null, null, null, "btn btn-default btn-sm border-end-none" + (this.Position.Value <= 1 ? " disabled" : ""), null, "font-weight: bold; min-width: 60px"))
                                            {
                                                I("fas fa-step-backward");
                                            }
                                            table.Redirect = this.Position.Value - 1;
                                            using (A(table.ToUrl(), null, null, null, "btn btn-default btn-sm border-start-none" + (this.Position.Value <= 1 ? " disabled" : ""), null, "font-weight: bold; min-width: 60px"))
                                            {
                                                I("fas fa-backward");
                                            }
                                            using (Span(null, null, null, "font-size: 12px; color: #ccc; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; margin-left: 10px; margin-right: 10px"))
                                            {
                                                Write(this.Position.Value.ToString("N0", Thread.CurrentThread.CurrentCulture) + " / " + MaxPosition.Value.ToString("N0", Thread.CurrentThread.CurrentCulture));
                                            }
                                            table.Redirect = Position.Value + 1;
                                            using (A(table.ToUrl(), null, null, null, "btn btn-default btn-sm border-end-none" + (this.Position >= MaxPosition.Value ? " disabled" : ""), null, "font-weight: bold; min-width: 60px"))
                                            {
                                                I("fas fa-forward");
                                            }
                                            table.Redirect = MaxPosition.Value;
                                            using (A(table.ToUrl(), null, null, null, "btn btn-default btn-sm border-start-none" + (this.Position.Value >= MaxPosition.Value ? " disabled" : ""), null, "font-weight: bold; min-width: 60px"))
                                            {
                                                I("fas fa-step-forward");
                                            }
                                        }
                                        else
                                        {
                                            // Other handler types take part only if they expose a
                                            // public field named Redirect, which FastMember's
                                            // ObjectAccessor sets by name.
                                            if (t.GetField("Redirect") != null)
                                            {
                                                var template = Serialization.Deserialize2(t, arrayParam) as BusinessTemplate;
                                                if (template is BusinessTemplate)
                                                {
                                                    var accessor = ObjectAccessor.Create(template);
                                                    accessor["Redirect"] = 0;
                                                    // This path is 0-based: the first link goes to 0 and
                                                    // is disabled at position 0, and the counter adds
                                                    // one to both numbers, so position 0 of maximum 4
                                                    // shows "1 / 5".
                                                    using (A(template.ToUrl(), null, null, null, "btn btn-default btn-sm border-end-none" + (this.Position.Value <= 0 ? " disabled" : ""), null, "font-weight: bold; min-width: 60px"))
                                                    {
                                                        I("fas fa-step-backward");
                                                    }
                                                    accessor["Redirect"] = this.Position.Value - 1;
                                                    using (A(template.ToUrl(), null, null, null, "btn btn-default btn-sm border-start-none" + (this.Position.Value <= 0 ? " disabled" : ""), null, "font-weight: bold; min-width: 60px"))
                                                    {
                                                        I("fas fa-backward");
                                                    }
                                                    using (Span(null, null, null, "font-size: 12px; color: #ccc; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; margin-left: 10px; margin-right: 10px"))
                                                    {
                                                        Write(((this.Position.Value + 1).ToString("N0", Thread.CurrentThread.CurrentCulture)) + " / " + (((this.MaxPosition.Value + 1).ToString("N0", Thread.CurrentThread.CurrentCulture))));
                                                    }
                                                    accessor["Redirect"] = Position.Value + 1;
                                                    using (A(template.ToUrl(), null, null, null, "btn btn-default btn-sm border-end-none" + (this.Position >= MaxPosition.Value ? " disabled" : ""), null, "font-weight: bold; min-width: 60px"))
                                                    {
                                                        I("fas fa-forward");
                                                    }
                                                    accessor["Redirect"] = MaxPosition;
                                                    using (A(template.ToUrl(), null, null, null, "btn btn-default btn-sm border-start-none" + (this.Position.Value >= MaxPosition.Value ? " disabled" : ""), null, "font-weight: bold; min-width: 60px"))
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
            }

            using (Div(null, null, null, null, null, null, "lg:flex bg-neutral-100 border-t dark:bg-slate-800 shadow-inner p-0 lg:p-8 print:shadow-none print:p-0 print:border-0"))
            {
                // The report table sits in the element with id printable-content inside a
                // scrolling card.
                using (Div("printable-content", null, null, null, null, null, "bg-white border border-neutral-300 dark:bg-slate-900 shadow rounded-lg print:shadow-none print:grow p-8 print:p-0 print:border-0 overflow-x-auto lg:overflow-visible", "overflow: overlay; width: -webkit-fill-available; width: -moz-available; width: -ms-available; width: -o-available;font-size: 12px"))
                {
                    InnerGet3(vm, breadcrumb);
                }
            }

            // The footer bar appears when either a custom button or a custom message is set; the
            // button takes precedence over the message.
            if (vm.CustomButton != null || vm.CustomMessage != null)
            {
                using (Panel("panel-footer print:hidden"))
                {
                    using (Div(null, null, null, null, null, null, null, "display: flex; align-items: center"))
                    {
                        // The arrow is rotated 90 degrees, so the up arrow points right and the
                        // down arrow used for right-to-left layouts points left.
                        var image = "fa-arrow-alt-square-up";

                        if (Languages.IsRightToLeft())
                            image = "fa-arrow-alt-square-down";

                        I("fas fa-fw " + image, null, "transform: rotate(90deg); font-size: 32px; color: #2ca01c");
                        Write("&nbsp;&nbsp;&nbsp;");
                        if (vm.CustomButton != null)
                        {
                            using (Form(vm.CustomButton.HttpHandler.ToUrl()))
                            {
                                // The button posts its Data as base64 in the hidden "Form" field
                                // to the handler's URL.
                                InputHidden(null, null, "Form", Convert.ToBase64String(vm.CustomButton.Data));
                                InputSubmit(null, "btn btn-sm btn-default", "font-weight: bold", null, null, vm.CustomButton.Name);
                            }
                        }
                        else
                        {
                            using (Span(null, "whitespace-nowrap bg-neutral-400 text-white rounded font-semibold px-2.5 py-0.5", null, "font-size: 12px"))
                            {
                                // Only this report type prints its own message; others show the
                                // localised Balanced badge.
                                if (this is InventoryABCAnalysis.InventoryABCAnalysisView)
                                {
                                    Write(vm.CustomMessage);
                                }
                                else
                                {
                                    Write(Strings.Balanced);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the report table: a head with business name, title, subtitles and column headers;
        /// a body of rows from writeRow with TotalRow lines; and a foot with the Markdown footer
        /// and a page-counter placeholder. Every spanning cell uses leaf columns plus one for the
        /// label column.
        /// </summary>
        void InnerGet3(ViewModel viewModel, string referrer)
        {
            // Flat leaf columns, whose positions index SimpleRow.Cells and the summed arrays.
            var columns = viewModel.Columns.SelectMany(x => x.GetColumns()).ToArray();
            // The file's base currency is fetched once and passed to every formatting call.
            var currency = TwoAccountsWebdotNet.ApplicationData.Get(FileID).Single<TwoAccountsWebdotNet.Model.BaseCurrency>();

            using (Table(null, "print:w-full print:p-0 w-full lg:min-w-[600px] table-striped table-hover", null, null))
            {
                using (THead())
                {
                    // The business name heads the table, falling back to FileID when blank.
                    string title = TwoAccountsWebdotNet.ApplicationData.Get(FileID).Single<TwoAccountsWebdotNet.Model.BusinessDetails>().Name;
                    if (string.IsNullOrWhiteSpace(title))
                    {
                        title = FileID;
                    }
                    using (Tr())
                    {
                        using (Th(null, null, null, "font-weight: bold; font-size: 16px; text-align: center; padding-bottom: 10px", null, columns.Length + 1))
                        {
                            Write(title);
                        }
                    }
                    using (Tr())
                    {
                        using (Th(null, null, null, "font-weight: bold; font-size: 24px; text-align: center; padding-bottom: 10px", null, columns.Length + 1))
                        {
                            Write(!string.IsNullOrWhiteSpace(viewModel.Title) ? viewModel.Title : Name);
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(viewModel.Subtitle))
                    {
                        using (Tr())
                        {
                            using (Th(null, null, null, "font-weight: bold; font-size: 16px; text-align: center; padding-bottom: 10px", null, columns.Length + 1))
                            {
                                Write(viewModel.Subtitle);
                            }
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(viewModel.Subtitle2))
                    {
                        using (Tr())
                        {
                            using (Th(null, null, null, "font-weight: bold; font-size: 16px; text-align: center; padding-bottom: 10px", null, columns.Length + 1))
                            {
                                Write(viewModel.Subtitle2);
                            }
                        }
                    }

                    // Leaf headers are right-aligned to sit over numbers, but centred when a
                    // grouped header row is present.
                    bool right = true;
                    if (viewModel.Columns.Any(x => x is GroupColumn))
                    {
                        right = false;
                        using (Tr())
                        {
                            // Empty cell above the row-label column keeps the group headers
                            // aligned with their leaf columns.
                            using (Th())
                            {

                            }
                            foreach (var column in viewModel.Columns)
                            {
                                // Each group header spans as many cells as the leaf columns it
                                // holds; a plain Column spans one.
                                var colspan = column.GetColumns().Length;
                                using (Th(null, "border-b-black dark:border-b-neutral-100", null, "font-weight: bold; width: 80px; text-align: center; border-bottom-width: 1px; padding: 3px", null, colspan))
                                {
                                    Write(column.Name);
                                }
                            }
                        }
                    }

                    using (Tr())
                    {
                        using (Th(null, "border-b-black dark:border-b-neutral-100", null, "border-bottom-width: 1px"))
                        {

                        }
                        // Headers switch to left alignment when any top-level simple row, or any
                        // simple row directly inside a top-level group, has a text cell; deeper
                        // rows are not checked, and the result is the same for every column.
                        foreach (var column in columns)
                        {
                            // Left-align the headers when any row contains a text value
                            if (viewModel.Rows.Any(row =>
                            ((row as SimpleRow) != null && ((SimpleRow)row).Cells.Any(cell => !string.IsNullOrEmpty(cell.TextValue)))
                            || ((row as GroupRow) != null && ((GroupRow)row).Rows.Any(r => (r as SimpleRow) != null && ((SimpleRow)r).Cells.Any(cell => !string.IsNullOrEmpty(cell.TextValue)))))
                            )
                            {
                                using (Th(null, "border-b-black dark:border-b-neutral-100", null, "border-bottom-width: 1px; font-weight: bold; width: 80px; padding: 3px; vertical-align: bottom; text-align: left"))
                                {
                                    Write(column.Name);
                                }
                            }
                            else
                            {
                                using (Th(null, "border-b-black dark:border-b-neutral-100", null, "border-bottom-width: 1px; font-weight: bold; width: 80px; padding: 3px; vertical-align: bottom; text-align: " + (right ? "right" : "center")))
                                {
                                    Write(column.Name);
                                }
                            }
                        }
                    }
                    using (Tr())
                    {
                        using (Th(null, null, null, null, null, columns.Length + 1))
                        {
                            Write("&nbsp;");
                        }
                    }
                }

                using (TBody())
                {
                    // One running total per leaf column, null until a non-null value arrives, so
                    // columns with no numbers print "-".
                    var totals = new decimal?[columns.Length];
                    foreach (var row in viewModel.Rows)
                    {
                        // Write each simple row
                        if (row is SimpleRow || row is GroupRow)
                        {
                            // Top-level IsLess groups start negated; writeRow turns negation on
                            // for nested IsLess groups itself.
                            var multiplyByMinusOne = false;
                            if (row is GroupRow && ((GroupRow)row).IsLess) { multiplyByMinusOne = true; }
                            writeRow(row, 0, columns, currency, viewModel.WholeNumbers, multiplyByMinusOne, referrer);

                            // Calculate totals
                            var vals = row.GetCells().Select(x => x.Value).ToArray();
                            // Totals add the stored, un-negated sums, so IsLess affects display
                            // only; TotalRow entries contribute nothing.
                            for (int i = 0; i < vals.Length; i++)
                            {
                                if (vals[i] != null)
                                {
                                    if (totals[i] == null) { totals[i] = 0; }
                                    totals[i] += vals[i].Value;
                                }
                            }
                        }
                        // Write any totals row
                        if (row is TotalRow)
                        {
                            // The totals array is never reset, so each TotalRow prints everything
                            // above it, and a second TotalRow shows the cumulative sum including
                            // rows before the first.
                            var totalRow = (TotalRow)row;
                            using (Tr())
                            {
                                using (Td(null, null, null, null, null, null, null, null, columns.Length + 1))
                                {
                                    Write("&nbsp;");
                                }
                            }
                            using (Tr())
                            {
                                using (Td(null, null, "border-y border-black dark:border-neutral-100", null, null, null, "font-weight: bold; border-top-width: 1px; border-bottom-width: 1px; padding: 3px"))
                                {
                                    Write(totalRow.Name);
                                }
                                for (int i = 0; i < columns.Length; i++)
                                {
                                    Column column = columns[i];
                                    // Hidden-total columns get an empty cell with no plain-text
                                    // value; otherwise the plain and display forms come from the
                                    // same total.
                                    using (Td(null, null, "border-y border-black dark:border-neutral-100", null, null, null, "padding: 3px; border-top-width: 1px; border-bottom-width: 1px; white-space: nowrap; text-align: right" + (column.IsBold ? "; font-weight: bold" : null), null, null, null, !column.HideTotals ? column.GetTsvText(totals[i], currency, viewModel.WholeNumbers) : null))
                                    {
                                        if (!column.HideTotals)
                                        {
                                            var text = column.GetText(totals[i], currency, viewModel.WholeNumbers);
                                            Write(text);
                                        }
                                    }
                                }
                            }
                            using (Tr())
                            {
                                using (Td(null, null, null, null, null, null, null, null, columns.Length + 1))
                                {
                                    Write("&nbsp;");
                                }
                            }
                        }
                    }
                }

                using (TFoot())
                {
                    if (!string.IsNullOrWhiteSpace(viewModel.Footer))
                    {
                        // The Markdown pipeline is only built when there is a footer to render.
                        var pipeline = new MarkdownPipelineBuilder().UseSoftlineBreakAsHardlineBreak().Build();
                        using (Tr())
                        {
                            using (Td(null, null, null, null, null, null, "text-align: center; padding-top: 20px", null, columns.Length + 1))
                            {
                                Write(Markdown.ToHtml(viewModel.Footer, pipeline));
                            }
                        }
                    }

                    using (Tr())
                    {
                        using (Td(null, null, null, null, null, null, "text-align: center; padding-top: 20px", null, columns.Length + 1))
                        {
                            // A fixed HTML comment marker written as the last footer row.
                            Write("<!--Page Counter-->");
                        }
                    }
                }
            }



            // Writes a row of data
            void writeRow(BaseRow row, int level, Column[] columns, TwoAccountsWebdotNet.Model.Currency currency, bool wholeNumbers, bool multiplyByMinusOne, string breadcrumb)
            {
                // Indentation is applied on the reading-start side; each level adds 20px to a 5px
                // base, so level 2 gets 45px.
                var padding = "padding-left";
                if (Languages.IsRightToLeft())
                    padding = "padding-right";

                // Write group rows
                if (row is GroupRow)
                {
                    var group = (GroupRow)row;
                    // A collapsed group becomes one row: its header plus the summed cells of all
                    // its descendants.
                    bool noRows = group.Collapse;
                    if (noRows)
                    {
                        using (Tr())
                        {
                            using (Td(null, null, null, null, null, null, "padding: 3px; " + padding + ": " + (level * 20 + 5) + "px" + (level == 0 ? "; font-weight: bold" : null)))
                            {
                                // Top-level collapsed rows are bold, deeper ones are not.
                                var header = group.GetHeader();
                                if (group.Key.HasValue)
                                {
                                    // Use a link to a subreport if a key is set
                                    var handler = Activator.CreateInstance(GetType()) as Report2;
                                    // The link targets a fresh instance of this report's own type
                                    // with the same Key and FileID and Subreport set to the group,
                                    // so Activator.CreateInstance needs a public parameterless
                                    // constructor.
                                    handler.Key = Key;
                                    handler.FileID = FileID;
                                    handler.Subreport = group.Key.Value;
                                    handler.Referrer = breadcrumb;
                                    using (A(handler.ToUrl()))
                                    {
                                        Write(header);
                                    }
                                }
                                else
                                {
                                    Write(header);
                                }
                            }

                            // Write cell values
                            for (int i = 0; i < columns.Length; i++)
                            {
                                Column column = columns[i];
                                // Hidden-total columns get an empty cell to keep alignment.
                                if (column.HideTotals)
                                {
                                    using (Td()) { }
                                    continue;
                                }

                                // Support any IsLess rows
                                var cells = group.GetCells();


                                var value = (decimal?)null;
                                // A group with no cell-bearing descendants yields an empty array,
                                // so the value stays null and prints "-".
                                if (cells.Length > 0)
                                {
                                    value = cells[i].Value;
                                }
                                // The plain text is taken before IsLess negation is applied, while
                                // the visible text below is negated.
                                var tsvText = column.GetTsvText(value, currency, wholeNumbers);
                                using (Td(null, null, null, null, null, null, "padding: 3px; white-space: nowrap; text-align: right" + (column.IsBold ? "; font-weight: bold" : null), null, null, null, tsvText))
                                {
                                    if (multiplyByMinusOne && value != null)
                                    {
                                        value = value.Value * -1;
                                    }

                                    var text = column.GetText(value, currency, wholeNumbers);
                                    Write(text);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Write the group header
                        if (!string.IsNullOrWhiteSpace(group.Name))
                        {
                            // A nameless group writes no header row and does not indent its
                            // children.
                            using (Tr())
                            {
                                using (Td(null, null, null, null, null, null, "padding: 3px; " + padding + ": " + (level * 20 + 5) + "px; font-weight: bold", null, columns.Length + 1))
                                {
                                    var header = group.GetHeader();
                                    Write(header);
                                }
                            }
                        }

                        // Write other rows within
                        foreach (var iRow in group.Rows)
                        {
                            // Once any enclosing group is IsLess, negation stays on for all
                            // descendants; a nested IsLess group does not flip it back.
                            if (!multiplyByMinusOne && group.IsLess)
                            {
                                multiplyByMinusOne = true;
                            }

                            var childLevel = level;
                            if (!string.IsNullOrWhiteSpace(group.Name))
                            {
                                childLevel++;
                            }
                            writeRow(iRow, childLevel, columns, currency, wholeNumbers, multiplyByMinusOne, breadcrumb);
                        }

                        // A total row needs at least one column with totals, HideGroupTotals
                        // unset, and either more than one child or MakeTotalStandOut; a
                        // single-child group otherwise gets no total.
                        if (!columns.All(x => x.HideTotals) && !group.HideGroupTotals)
                        {
                            if (group.Rows.Count > 1 || group.MakeTotalStandOut)
                            {
                                if (group.MakeTotalStandOut)
                                {
                                    using (Tr())
                                    {
                                        using (Td(null, null, null, null, null, null, null, null, columns.Length + 1))
                                        {
                                            Write("&nbsp;");
                                        }
                                    }
                                }

                                // write the group total
                                using (Tr())
                                {
                                    string className = string.Empty;
                                    var clsstyle = string.Empty;
                                    if (group.MakeTotalStandOut)
                                    {
                                        clsstyle = "; padding-left: 5px; border-top-width: 1px; border-bottom-width: 1px";
                                        className = "border-y border-black dark:border-neutral-100";
                                    }
                                    // The total label is indented one level deeper than the group
                                    // header.
                                    using (Td(null, null, className, null, null, null, "padding: 3px; " + padding + ": " + ((level + 1) * 20 + 5) + "px" + clsstyle + "; font-weight: bold"))
                                    {
                                        // Default label is "Total — " plus the group name;
                                        // CustomTotalText replaces it when not blank.
                                        var totalText = Strings.Total + " — " + group.Name;
                                        if (!string.IsNullOrWhiteSpace(group.CustomTotalText))
                                        {
                                            totalText = group.CustomTotalText;
                                        }
                                        Write(totalText);
                                    }

                                    for (int i = 0; i < columns.Length; i++)
                                    {
                                        Column column = columns[i];
                                        if (column.HideTotals)
                                        {
                                            using (Td()) { }
                                            continue;
                                        }

                                        var cells = group.GetCells();
                                        var value = (decimal?)null;
                                        if (cells.Length > 0)
                                        {
                                            value = cells[i].Value;
                                        }
                                        // As for collapsed groups, the plain text uses the
                                        // un-negated sum and the display text the negated one.
                                        var textValue = column.GetTsvText(value, currency, wholeNumbers);
                                        using (Td(null, null, "border-y border-black dark:border-neutral-100", null, null, null, "padding: 3px; border-top-width: 1px; border-bottom-width: 1px; white-space: nowrap; text-align: right" + (column.IsBold ? "; font-weight: bold" : null), null, null, null, textValue))
                                        {
                                            if (multiplyByMinusOne && value != null)
                                            {
                                                value = value.Value * -1;
                                            }

                                            var text = column.GetText(value, currency, wholeNumbers);
                                            Write(text);
                                        }
                                    }
                                }
                                if (group.MakeTotalStandOut)
                                {
                                    using (Tr())
                                    {
                                        using (Td(null, null, null, null, null, null, null, null, columns.Length + 1))
                                        {
                                            Write("&nbsp;");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Write simple rows
                if (row is SimpleRow)
                {
                    var r = (SimpleRow)row;
                    if (r.MakeStandOut)
                    {
                        using (Tr())
                        {
                            using (Td(null, null, null, null, null, null, null, null, columns.Length + 1))
                            {
                                Write("&nbsp;");
                            }
                        }
                    }
                    using (Tr())
                    {
                        string className = string.Empty;
                        // Row label cell gets the level indent, plus bold and borders when the row
                        // stands out.
                        string str = "padding: 3px; " + padding + ": " + (level * 20 + 5) + "px";
                        if (r.MakeStandOut)
                        {
                            str += "; font-weight: bold; border-top-width: 1px; border-bottom-width: 1px";
                            className = "border-y border-black dark:border-neutral-100";
                        }
                        using (Td(null, null, className, null, null, null, str))
                        {
                            Write(row.Name);
                        }
                        for (int i = 0; i < columns.Length; i++)
                        {
                            Column column = columns[i];
                            // Cells are read by leaf column index, so every SimpleRow needs at
                            // least as many cells as there are leaf columns or this indexing
                            // throws.
                            Cell cell = r.Cells[i];

                            var style = "padding: 3px; text-align: right; white-space: nowrap";
                            // Text cells are left-aligned; numeric cells stay right-aligned.
                            if (!string.IsNullOrEmpty(cell.TextValue))
                            {
                                style = "padding: 3px; text-align: left; white-space: nowrap";
                            }
                            var addclass = string.Empty;
                            if (column.IsBold)
                            {
                                style += "; font-weight: bold";
                            }
                            if (r.MakeStandOut)
                            {
                                style += "; font-weight: bold; border-top-width: 1px; border-bottom-width: 1px";
                                addclass = "border-y border-black dark:border-neutral-100";
                            }
                            // The plain text uses the decimal? overload, so TextValue is ignored
                            // there and a text cell's plain value comes from Value alone.
                            using (Td(null, null, addclass, null, null, null, style, null, null, null, column.GetTsvText(cell.Value, currency, wholeNumbers)))
                            {
                                if (!string.IsNullOrEmpty(cell.TextValue))
                                {
                                    // Setting Referrer mutates the handler held by the view model
                                    // so the linked page can return here.
                                    var urlHandler = cell.HttpHandler as BusinessTemplate;
                                    if (urlHandler != null)
                                    {
                                        urlHandler.Referrer = breadcrumb;
                                    }
                                    if (cell.HttpHandler == null)
                                    {
                                        Write(cell.TextValue);
                                    }
                                    else
                                    {
                                        using (A(cell.HttpHandler.ToUrl(), null, null, null, "internal"))
                                        {
                                            Write(cell.TextValue);
                                        }
                                    }
                                }
                                else if (cell.Value != null)
                                {
                                    // Negation changes only this local copy; cell.Value and the
                                    // sums built from it are untouched.
                                    var value = cell.Value;
                                    if (multiplyByMinusOne)
                                    {
                                        value = value * -1;
                                    }

                                    var text = column.GetText(value, currency, wholeNumbers);
                                    var urlHandler = cell.HttpHandler as BusinessTemplate;
                                    if (urlHandler != null)
                                    {
                                        urlHandler.Referrer = breadcrumb;
                                    }

                                    // The zero test uses the stored value, so an exact zero prints
                                    // "-" even in decimal mode, where GetText would otherwise
                                    // format it, and keeps its link when there is one.
                                    if (cell.Value != 0M)
                                    {
                                        if (cell.HttpHandler == null)
                                        {
                                            Write(text);
                                        }
                                        else
                                        {
                                            using (A(cell.HttpHandler.ToUrl(), null, null, null, "internal"))
                                            {
                                                Write(text);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (cell.HttpHandler == null)
                                        {
                                            Write("-");
                                        }
                                        else
                                        {
                                            using (A(cell.HttpHandler.ToUrl(), null, null, null, "internal"))
                                            {
                                                Write("-");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (r.MakeStandOut)
                    {
                        using (Tr())
                        {
                            using (Td(null, null, null, null, null, null, null, null, columns.Length + 1))
                            {
                                Write("&nbsp;");
                            }
                        }
                    }
                }
            }

            // Writes one tab-separated line, doing nothing when given no values.
            void appendLine(StringBuilder sb, params string[] values)
            {
                if (values == null || values.Length == 0)
                {
                    return;
                }

                sb.AppendLine(string.Join("\t", values));
            }

            // write TsvRow
            void writeTsvRow(StringBuilder sb, BaseRow row, int level, Column[] columns)
            {
                // Write group rows
                if (row is GroupRow)
                {
                    // Groups write their header, then all children one level deeper; unlike
                    // writeRow, children are indented even under a nameless group.
                    var group = (GroupRow)row;
                    var header = group.GetHeader();
                    if (!string.IsNullOrWhiteSpace(header))
                    {
                        // PadLeft to name length plus four per level adds exactly four spaces per
                        // level: "Assets" at level 2 gets eight.
                        appendLine(sb, header.PadLeft(level * 4 + header.Length, ' '));
                    }
                    foreach (var iRow in group.Rows)
                    {
                        writeTsvRow(sb, iRow, level + 1, columns);
                    }
                }

                // Write simple rows
                if (row is SimpleRow)
                {
                    var r = (SimpleRow)row;

                    var arr = new List<string>();
                    // The label is indented like group headers, with a null name treated as empty.
                    var firstColumnValue = (row.Name ?? string.Empty).PadLeft(level * 4 + (row.Name ?? string.Empty).Length, ' ');
                    arr.Add(firstColumnValue);
                    for (int i = 0; i < columns.Length; i++)
                    {
                        Cell cell = r.Cells[i];
                        // Null values become 0 through GetValueOrDefault; TextValue, IsLess
                        // negation and column styles are not applied here.
                        var numVal = cell.Value.GetValueOrDefault().ToNumberString();
                        arr.Add(numVal);
                    }
                    appendLine(sb, arr.ToArray());
                }
            }
        }
    }
}
