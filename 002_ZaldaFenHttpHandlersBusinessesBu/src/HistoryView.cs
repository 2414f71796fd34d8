/*
 * Renders one commit's changes for a file as a before/after comparison and lets a user with full
 * access undo that commit. InnerGet2 reads every Change row whose Commit equals Key from the
 * file's SQLite database and deserializes its before and after snapshots. It passes them to
 * PrintTable, which walks public fields by reflection and formats each value through GetText.
 * Scalar fields become label/value rows, and array fields become a nested grid indexed by element
 * position. The page's form posts back to InnerPost, which calls ApplicationData.Undo with the
 * same FileID and Key and redirects according to the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using HttpFramework.Html;
using ProtoBuf;
using SQLite;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
    /// <summary>
    /// Members marked ProtoMember are serialized with protobuf-net; in this class that is only
    /// TimezoneOffset, as contract member 1.
    /// </summary>
    [ProtoContract]
    internal sealed class HistoryView : BaseView
    {
        [ProtoMember(1)]
        public int TimezoneOffset;

        internal override void GetHtml()
        {
            Write("Not implemented");
        }

        internal override string GetTitle()
        {
            return Strings.History;
        }

        protected override void InnerGet2()
        {
            // Without full access the method returns before writing anything, so the response body
            // stays empty rather than showing an error message.
            var userPermissions = GetCurrentUserPermissions(FileID);

            if (!userPermissions.FullAccess)
            {
                return;
            }

            using (Div(className: "panel panel-default"))
            {
                using (Div(className: "box-shadow-inset panel-heading print:hidden"))
                using (Table(style: "border-collapse: separate; width: 100%"))
                using (Tr())
                {
                    using (Td(style: "width: 1px; white-space: nowrap; padding-right: 10px")) using (Header()) Write(GetTitle());
                    using (Td(style: "white-space: nowrap")) using (A("javascript:print()", style: "font-weight: bold; margin-right: 5px", className: "btn btn-default btn-sm")) Write(Strings.Print);
                }

                // The class list is built in four parts that join into one space-separated string
                // of plain, responsive (lg:), print: and dark: utility classes.
                var className = "p-0 bg-neutral-100 border border-neutral-200 border-b-0 print:bg-transparent";
                className = className + " lg:p-8 lg:flex lg:shadow-inner print:lg:shadow-none";
                className = className + " dark:shadow-none dark:border-slate-700 dark:bg-slate-800";
                className = className + " print:shadow-none print:p-0 print:border-0 lg:print:p-0";

                // ToArray reads all matching Change rows before rendering starts, and the
                // connection is disposed once the loop ends.
                using (Div(className: className, style: "background: #e4f2ff;display: block"))
                    using (var db = TwoAccountsWebdotNet.ApplicationData.SQLiteConnection(FileID))
                foreach (var change in db.Table<TwoAccountsWebdotNet.ApplicationData.Change>().Where(x => x.Commit == Key).ToArray())
                {
                    using (Div(className: "lg:border lg:shadow lg:rounded-lg bg-white lg:print:border-0 lg:print:shadow-none lg:min-w-[800px]", style: "overflow: overlay;width: -webkit-fill-available;width: -moz-available;width: -ms-available;width: -o-available;font-size: 12px;margin-bottom: 10px"))
                        using (Div(style: "padding: 30px"))
                    {
                        // An empty content-type Guid means that side has no snapshot: an empty
                        // before marks an inserted object and an empty after marks a deleted one.
                        var objectBefore = change.ContentTypeBefore != Guid.Empty ? TwoAccountsWebdotNet.ApplicationData.Deserialize(change.ContentTypeBefore, change.ContentBefore) : null;
                        var objectAfter = change.ContentTypeAfter != Guid.Empty ? TwoAccountsWebdotNet.ApplicationData.Deserialize(change.ContentTypeAfter, change.ContentAfter) : null;

                        // Inserted object: the heading names the new object's type in normal
                        // styling, and every non-blank field shows as a new value.
                        if (objectBefore == null && objectAfter != null)
                        {
                            using (Div(style: "font-weight: bold; font-size: 18px; border-bottom: 1px solid #000; padding: 5px; margin-bottom: 10px; padding-bottom: 10px"))
                                Write(Strings.GetPropertyValue(objectAfter.GetType().Name));

                            PrintTable(objectBefore, objectAfter);
                        }
                        else if (objectBefore != null && objectAfter == null)
                        {
                            // Deleted object: the heading is red and struck through, and every
                            // field shows as a removed value.
                            using (Div(className: "text-danger", style: "font-weight: bold; text-decoration: line-through; font-size: 18px; padding: 5px; border-bottom: 1px solid #000; margin-bottom: 10px; padding-bottom: 10px"))
                                Write(Strings.GetPropertyValue(objectBefore.GetType().Name));

                            PrintTable(objectBefore, objectAfter);
                        }
                        else if (objectBefore.GetType() == objectAfter.GetType())
                        {
                            // Same type on both sides is a modification, so one table shows each
                            // field's old and new value together.
                            using (Div(style: "font-weight: bold; font-size: 18px; border-bottom: 1px solid #000; padding: 5px; margin-bottom: 10px; padding-bottom: 10px"))
                                Write(Strings.GetPropertyValue(objectAfter.GetType().Name));

                            PrintTable(objectBefore, objectAfter);
                        }
                        else
                        {
                            // When the types differ, the old object is drawn as fully removed and
                            // the new one as fully added, in two tables with no heading.
                            PrintTable(objectBefore, null);
                            PrintTable(null, objectAfter);
                        }
                    }
                }

                using (Div(className: "panel-footer print:hidden", style: "padding: 15px 30px"))
                using (Form())
                {
                    var src = Strings.Undo;
                    // The confirm text is JavaScript-encoded and its double quotes are swapped for
                    // single quotes, so the literal holds no double quotes inside the onclick
                    // attribute. A false return from confirm cancels the submit.
                    var onclick = "return confirm(" + Strings.Are_you_sure.EncodeJsString().Replace('"', '\'') + ");";
                    InputSubmit(className: "btn btn-danger", style: "font-weight: bold", value: src, onclick: onclick);
                }
            }
        }

        /// <summary>
        /// The type is taken from whichever argument is not null, so at least one must be non-null.
        /// Fields named with the Obsolete_ prefix, Key and Timestamp are skipped.
        /// </summary>
        private void PrintTable(object objectBefore, object objectAfter)
        {
            var type = objectBefore?.GetType() ?? objectAfter.GetType();

            using (Table())
            {
                var fields = type.GetFields();
                
                foreach (var fieldInfo in fields)
                {
                    if (fieldInfo.Name.StartsWith("Obsolete_"))
                    {
                        continue;
                    }

                    if (fieldInfo.Name == nameof(NamedObject.Key) || fieldInfo.Name == nameof(NamedObject.Timestamp))
                    {
                        continue;
                    }

                    if (fieldInfo.FieldType.IsArray)
                    {
                        var arrayBefore = objectBefore != null ? fieldInfo.GetValue(objectBefore) as Array : null;
                        var arrayAfter = objectAfter != null ? fieldInfo.GetValue(objectAfter) as Array : null;
                        // The row count is the longer of the two arrays; for example, 2 items
                        // before and 3 after gives max 3, and index 2 compares a missing before
                        // item with the third after item.
                        var max = 0;

                        if (arrayBefore != null)
                        {
                            max = arrayBefore.Length;
                        }

                        if (arrayAfter != null && arrayAfter.Length > max)
                        {
                            max = arrayAfter.Length;
                        }

                        // Element fields drop only the Obsolete_ prefix; Key and Timestamp of
                        // array elements are not filtered here.
                        var arrayFields = fieldInfo.FieldType.GetElementType().GetFields().Where(x => !x.Name.StartsWith("Obsolete_")).ToArray();
                        var list = new List<Tuple<int, string, string, string>>();

                        for (var i = 0; i < max; i++)
                        {
                            var objectBeforeArrayItem = arrayBefore != null && arrayBefore.Length > i ? arrayBefore.GetValue(i) : null;
                            var objectAfterArrayItem = arrayAfter != null && arrayAfter.Length > i ? arrayAfter.GetValue(i) : null;

                            foreach (var arrayField in arrayFields)
                            {
                                var beforeValue = objectBeforeArrayItem != null ? GetText(arrayField.GetValue(objectBeforeArrayItem)) : null;
                                var afterValue = objectAfterArrayItem != null ? GetText(arrayField.GetValue(objectAfterArrayItem)) : null;

                                // Cells blank on both sides are not recorded, so a column header
                                // appears only if at least one element has a value for that field.
                                if (string.IsNullOrWhiteSpace(beforeValue) && string.IsNullOrWhiteSpace(afterValue))
                                {
                                    continue;
                                }

                                list.Add(new Tuple<int, string, string, string>(i, arrayField.Name, beforeValue, afterValue));
                            }
                        }

                        // Headers keep the order in which each field name first appears in the
                        // list.
                        var headers = list.Select(x => x.Item2).Distinct().ToArray();

                        if (list.Any())
                        {
                            using (Tr())
                            using (Td(style: "padding: 10px 0px", colspan: 2))
                                using (Table())
                            {
                                using (Tr())
                                    foreach (var header in headers)
                                    using (Td(style: "font-weight: bold; padding: 5px 10px; border: 1px solid #000"))
                                    Write(Strings.GetPropertyValue(header));


                                // Rows run from index 0 to the highest index that has any entry.
                                // An index below that with no entries still yields a row of empty
                                // cells.
                                for (var i = 0; i <= list.Max(x => x.Item1); i++)
                                {
                                    using (Tr())
                                        foreach (var header in headers)
                                        using (Td(style: "padding: 5px 10px; border: 1px solid #000; border-bottom: none; border-top: none"))
                                        {
                                            // Each (index, field) pair is added at most once,
                                            // because every field is visited once per index, so
                                            // SingleOrDefault finds zero or one entry.
                                            var item = list.SingleOrDefault(x => x.Item1 == i && x.Item2 == header);

                                            if (item == null)
                                                continue;

                                            if (item.Item3 == item.Item4)
                                            {
                                                using (var span = Span(@class: "text-muted"))
                                                    Write(WebUtility.HtmlEncode(item.Item3));

                                                continue;
                                            }

                                            if (!string.IsNullOrWhiteSpace(item.Item3))
                                            {
                                                using (var span = Span(@class: "text-danger", style: "text-decoration: line-through; margin-right: 5px"))
                                                    Write(WebUtility.HtmlEncode(item.Item3));
                                            }

                                            if (!string.IsNullOrWhiteSpace(item.Item4))
                                                Write(WebUtility.HtmlEncode(item.Item4));
                                        }
                                }

                                // Data cells have no top or bottom border, so this trailing row of
                                // non-breaking spaces closes the bottom of each column.
                                using (Tr())
                                    foreach (var header in headers)
                                    using (Td(style: "border: 1px solid #000; border-top: none"))
                                    Write("&nbsp;");
                            }
                        }

                        continue;
                    }

                    // A missing side counts as an empty string, so a field present only after the
                    // change renders as a plain new value with nothing struck through.
                    var before = objectBefore != null ? GetText(fieldInfo.GetValue(objectBefore)) : string.Empty;
                    var after = objectAfter != null ? GetText(fieldInfo.GetValue(objectAfter)) : string.Empty;

                    if (string.IsNullOrWhiteSpace(before) && string.IsNullOrWhiteSpace(after))
                    {
                        continue;
                    }

                    // Stored values are never printed. Equal values get identical masks and show
                    // muted. Different values get masks of seven and eight asterisks, so the
                    // strings differ and the row renders as changed without revealing either
                    // value.
                    if (fieldInfo.Name == "Password")
                    {
                        if (before == after)
                        {
                            before = "********";
                            after = "********";
                        }
                        else
                        {
                            before = "*******";
                            after = "********";
                        }
                    }

                    using (Tr())
                    {
                        using (Td(style: "padding: 5px; font-weight: bold; width: 1px; white-space: nowrap"))
                            Write(Strings.GetPropertyValue(fieldInfo.Name));

                        using (Td(style: "padding: 5px"))
                        {
                            // Unchanged values are shown muted. The continue moves to the next
                            // field after the Span, Td and Tr are disposed.
                            if (before == after)
                            {
                                using (Span(@class: "text-muted"))
                                    Write(WebUtility.HtmlEncode(before));

                                continue;
                            }

                            // A changed value shows the old text struck through in red, followed
                            // by the new text; a blank side is simply omitted.
                            if (!string.IsNullOrWhiteSpace(before))
                            {
                                using (Span(@class: "text-danger", style: "text-decoration: line-through; margin-right: 5px"))
                                    Write(WebUtility.HtmlEncode(before));
                            }

                            if (!string.IsNullOrWhiteSpace(after))
                                Write(WebUtility.HtmlEncode(after));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts a field value to display text. Null, false, default DateTime, zero decimal,
        /// zero int and a zero enum all become empty, and PrintTable treats an empty value as
        /// absent. Types not listed, such as long or double, also return empty and are never shown.
        /// </summary>
        private string GetText(object o)
        {
            if (o == null)
            {
                return string.Empty;
            }

            if (o is string)
            {
                return o.ToString();
            }

            if (o is bool)
            {
                if (!(bool)o)
                {
                    return string.Empty;
                }
                else
                {
                    // A true flag is shown as the localized HasBeenMarked text rather than "True".
                    return Strings.HasBeenMarked;
                }
            }

            if (o is DateTime)
            {
                if ((DateTime)o != default(DateTime))
                {
                    return ((DateTime)o).ToLocalShortDisplayString();
                }
                else
                {
                    return string.Empty;
                }
            }

            if (o is decimal)
            {
                if ((decimal)o != 0.0m)
                {
                    return ((decimal)o).ToNumberString();
                }
                else
                {
                    return string.Empty;
                }
            }

            if (o is int)
            {
                if ((int)o != 0)
                {
                    // N0 uses the current thread culture; for example, 1234 becomes "1,234" under
                    // en-US.
                    return ((int)o).ToString("N0", Thread.CurrentThread.CurrentCulture);
                }
                else
                {
                    return string.Empty;
                }
            }

            if (o is Enum)
            {
                // The enum is unboxed as int, so its zero member is shown as blank and other
                // members by name.
                if ((int)o != 0)
                {
                    return o.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }

            if (o is Guid)
            {
                // A Guid is treated as a reference and shown as the name of the matching
                // NamedObject in the file's data, or empty when none is found.
                return TwoAccountsWebdotNet.ApplicationData.Get(FileID).SingleOrDefault<NamedObject>(((Guid)o))?.GetName() ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Repeats the full-access check, then undoes the commit named by Key in FileID.
        /// </summary>
        protected override Task InnerPost()
        {
            if (!GetCurrentUserPermissions(FileID).FullAccess)
            {
                return Task.CompletedTask;
            }

            // On success the user returns to the referring page if one was sent, otherwise to the
            // file's History view; on failure this same view is reloaded through its own URL.
            if (TwoAccountsWebdotNet.ApplicationData.Undo(FileID, Key))
            {
                if (Referrer != null && Referrer.Length > 0)
                {
                    Response.Redirect(Referrer);
                }
                else
                {
                    Response.Redirect(new History { FileID = FileID }.ToUrl());
                }
            }
            else
            {
                Response.Redirect(ToUrl());
            }

            return Task.CompletedTask;
        }
    }
}
