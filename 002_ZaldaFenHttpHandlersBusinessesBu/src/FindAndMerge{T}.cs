/*
 * Finds items of type T in the current file's data that share the same non-blank code, shows one
 * such group side by side, and merges the group on POST. On GET, InnerGet2 groups items by
 * GetCode, takes the first code used more than once, and renders each item through PrintTable and
 * GetText with a form that posts that code back. On POST, InnerPost collects every T with the
 * posted code and scans model objects for Guid? references to them, including those inside array
 * elements. It keeps the duplicate with the most distinct referrers, deletes the rest, and
 * repoints references on DeepClone results. All deletes and updates go to ApplicationData.Process
 * in one call, and the request then redirects back to this page.
 */
using System.Net;
using HttpFramework.Html;
using static TwoAccountsWebdotNet.ApplicationData;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
    /// <summary>
    /// Derived classes choose T. T must be both a NamedObject and an IItem, and its GetCode value
    /// is the only criterion deciding which items count as duplicates.
    /// </summary>
    abstract class FindAndMerge<T>:FindAndMerge
        where T:NamedObject, IItem
    {
        internal override string GetTitle()
        {
            return Strings.FindAndMerge;
        }

        /// <summary>
        /// Shows one duplicate group per request. Once it is merged only one item keeps that code,
        /// so after the redirect the page shows the next duplicated code, or the empty message when
        /// none is left.
        /// </summary>
        protected override void InnerGet2()
        {
            // Blank or whitespace codes are dropped so uncoded items are never offered for
            // merging, and Count() > 1 keeps only codes used at least twice; GroupBy yields groups
            // in order of first appearance, so the earliest such code wins.
            var group =
                ApplicationData.Get(FileID)
                    .OfType<T>()
                    .GroupBy(x => x.GetCode())
                    .Where(x => !string.IsNullOrWhiteSpace(x.Key))
                    .Where(x => x.Count() > 1)
                    .FirstOrDefault();
            using (Div(null, null, null, null, null, null, "panel panel-default"))
            {
                using (Div(null, null, null, null, null, null, "panel-heading"))
                {
                    using (Span(null, "header"))
                    {
                        Write(GetTitle());
                    }
                }
                // A null group means no duplicated code exists; the else branch renders the
                // Strings.Empty placeholder instead of panels and a form.
                if (group != null)
                {
                    using (Div(null, null, null, null, null, null, "panel-body well"))
                    {
                        // Each duplicate gets its own panel. PrintTable is called with no "before"
                        // object, so every non-blank value prints as plain text and nothing is
                        // struck through.
                        foreach (var item in group)
                        {
                            using (Div("printable-content", null, null, null, null, null, "panel float-left", "min-width: 800px; font-size: 12px; padding: 30px; border-radius: 0px"))
                            {
                                using (Div(null, null, null, null, null, null, null, "font-weight: bold; font-size: 18px; border-bottom: 1px solid #000; padding: 5px; margin-bottom: 10px; padding-bottom: 10px"))
                                {
                                    Write(WebUtility.HtmlEncode(item.GetCode()));
                                }
                                PrintTable(null, item);
                            }
                        }
                    }
                    using (Div(null, null, null, null, null, null, "panel-footer", "padding: 15px 30px"))
                    {
                        using (var form = Form(null, null, "POST", null, null, null, null, null, null, null, null))
                        {
                            // Only the shared code is posted, not the item keys. InnerPost
                            // rematches by code, so the merge covers whatever items carry that
                            // code at submit time.
                            InputHidden(null, null, "Name", group.Key, null);
                            var value = Strings.Merge;
                            // The JS-encoded confirmation text has its double quotes replaced by
                            // single quotes before being embedded in the onclick attribute.
                            // Returning confirm's result cancels the submit when the user
                            // declines.
                            var onclick = "return confirm(" + Strings.Are_you_sure.EncodeJsString().Replace('"', '\'') + ");";
                            InputSubmit(null, "btn btn-danger", "font-weight: bold", null, null, value, null, onclick, null);
                        }
                    }
                }
                else
                {
                    using (Div(null, null, null, null, null, null, "panel-body well", "padding: 50px; text-align: center"))
                    {
                        using (Span(null, null, null, "color: #ccc; font-size: 18px; font-weight: bold; text-shadow: 1px 1px 0px #fff"))
                        {
                            Write(Strings.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders a two-sided table of the public fields of one or two objects, striking through
        /// "before" values that differ from "after". The type comes from objectBefore when present,
        /// else from objectAfter, so at least one must be non-null. Fields named Key or Timestamp,
        /// or starting with Obsolete_, are never shown.
        /// </summary>
        private void PrintTable(object objectBefore, object objectAfter)
        {
            var type = objectBefore?.GetType() ?? objectAfter.GetType();
            using (Table())
            {
                var fields = type.GetFields();
                foreach (var field in fields)
                {
                    if (field.Name.StartsWith("Obsolete_")) continue;
                    if (field.Name == "Key") continue;
                    if (field.Name == "Timestamp") continue;
                    // Array fields become a nested grid: one column per element field that has any
                    // non-blank text, and one row per array index.
                    if (field.FieldType.IsArray)
                    {
                        var arrayBefore = objectBefore == null ? null : field.GetValue(objectBefore) as Array;
                        var arrayAfter = objectAfter == null ? null : field.GetValue(objectAfter) as Array;
                        // count takes the longer array's length so elements present on only one
                        // side still show. For example, before length 2 and after length 3 give
                        // count 3, and index 2 is compared with a null oBefore.
                        var count = 0;
                        if (arrayBefore != null)
                        {
                            count = arrayBefore.Length;
                        }
                        if (arrayAfter != null && arrayAfter.Length > count)
                        {
                            count = arrayAfter.Length;
                        }
                        var fieldsInArray =
                            field
                            .FieldType
                            .GetElementType()
                            .GetFields()
                            .Where(x => !x.Name.StartsWith("Obsolete_"))
                            .ToArray();
                        // Each entry is (index, element field name, before text, after text).
                        // Cells where both sides are blank are never added, so they neither create
                        // columns nor rows.
                        var ic = new List<Tuple<int, string, string, string>>();

                        for (var ii = 0; ii < count; ii++)
                        {
                            var oBefore = arrayBefore != null && arrayBefore.Length > ii ? arrayBefore.GetValue(ii) : null;
                            var oAfter = arrayAfter != null && arrayAfter.Length > ii ? arrayAfter.GetValue(ii) : null;
                            foreach (var fieldInArray in fieldsInArray)
                            {
                                var tb = oBefore == null ? null : GetText(fieldInArray.GetValue(oBefore));
                                var ta = oAfter == null ? null : GetText(fieldInArray.GetValue(oAfter));
                                if (string.IsNullOrWhiteSpace(tb) && string.IsNullOrWhiteSpace(ta)) continue;
                                ic.Add(new Tuple<int, string, string, string>(ii, fieldInArray.Name, tb, ta));
                            }
                        }

                        // Column headers follow the order in which field names first produce
                        // non-blank text, and each name appears once.
                        var propertyNames = ic.Select(x => x.Item2).Distinct().ToArray();
                        if (ic.Any())
                        {
                            using (Tr())
                            {
                                using (Td(null, null, null, null, null, null, "padding: 10px 0px", null, 2))
                                {
                                    using (Table())
                                    {
                                        using (Tr())
                                        {
                                            foreach (var propertyName in propertyNames)
                                            {
                                                using (Td(null, null, null, null, null, null, "font-weight: bold; padding: 5px 10px; border: 1px solid #000"))
                                                {
                                                    Write(propertyName.GetPropertyValue());
                                                }
                                            }
                                        }

                                        // Rows run from index 0 to the highest index that produced
                                        // an entry. Entries at indices 0 and 2 give max 2 and
                                        // length 3, with row 1 rendered as empty cells; trailing
                                        // indices whose values are all blank produce no row.
                                        var max = ic.Max(x => x.Item1);
                                        var length = max;
                                        length++;
                                        for (var i = 0; i < length; i++)
                                        {
                                            using (Tr())
                                            {
                                                foreach (var propertyName in propertyNames)
                                                {
                                                    using (Td(null, null, null, null, null, null, "padding: 5px 10px; border: 1px solid #000; border-bottom: none; border-top: none"))
                                                    {
                                                        // A cell with no entry is left empty. The continue
                                                        // leaves the using block, so the Td is still closed.
                                                        var s = ic.SingleOrDefault(x => x.Item1 == i && x.Item2 == propertyName);
                                                        if (s == null) continue;

                                                        // Unchanged text is shown muted; otherwise the old
                                                        // text is struck through in red, followed by the new
                                                        // text, and either part is omitted when blank.
                                                        if (s.Item3 == s.Item4)
                                                        {
                                                            using (Span(null, "text-muted"))
                                                            {
                                                                Write(WebUtility.HtmlEncode(s.Item3));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (!string.IsNullOrWhiteSpace(s.Item3))
                                                            {
                                                                using (Span(null, "text-danger", null, "text-decoration: line-through; margin-right: 5px"))
                                                                {
                                                                    Write(WebUtility.HtmlEncode(s.Item3));
                                                                }
                                                            }
                                                            if (!string.IsNullOrWhiteSpace(s.Item4))
                                                            {
                                                                Write(WebUtility.HtmlEncode(s.Item4));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // Data cells drop their top and bottom borders, so this
                                        // row of blank cells draws the grid's closing bottom
                                        // border.
                                        using (Tr())
                                        {
                                            foreach (var propertyName in propertyNames)
                                            {
                                                using (Td(null, null, null, null, null, null, "border: 1px solid #000; border-top: none"))
                                                {
                                                    Write("&nbsp;");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A missing side counts as an empty string. If both sides are blank the
                        // field gets no row, which hides zero, false, default and unsupported
                        // values as well as nulls.
                        var b = objectBefore == null ? string.Empty : GetText(field.GetValue(objectBefore));
                        var a = objectAfter == null ? string.Empty : GetText(field.GetValue(objectAfter));
                        if (string.IsNullOrWhiteSpace(b) && string.IsNullOrWhiteSpace(a)) continue;
                        using (Tr())
                        {
                            using (Td(null, null, null, null, null, null, "padding: 5px; font-weight: bold; width: 1px; white-space: nowrap"))
                            {
                                Write(field.Name.GetPropertyValue());
                            }
                            using (Td(null, null, null, null, null, null, "padding: 5px"))
                            {
                                if (b == a)
                                {
                                    using (Span(null, "text-muted"))
                                    {
                                        Write(WebUtility.HtmlEncode(b));
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrWhiteSpace(b))
                                    {
                                        using (Span(null, "text-danger", null, "text-decoration: line-through; margin-right: 5px"))
                                        {
                                            Write(WebUtility.HtmlEncode(b));
                                        }
                                    }
                                    if (!string.IsNullOrWhiteSpace(a))
                                    {
                                        Write(WebUtility.HtmlEncode(a));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts a field value to display text and returns an empty string for null, false,
        /// zero, default DateTime and enum value 0, so PrintTable treats them as blank. Types not
        /// listed here, such as long or nested objects, also yield an empty string and are
        /// therefore never displayed.
        /// </summary>
        private string GetText(object o)
        {
            if (o == null) return string.Empty;
            if (o is string) return o.ToString();
            if (o is bool)
            {
                if (!((bool)o)) return string.Empty;
                return Strings.IsChecked;
            }

            if (o is DateTime)
            {
                if ((DateTime)o == default) return string.Empty;
                return ((DateTime)o).ToLocalShortDisplayString();
            }

            if (o is decimal)
            {
                if ((decimal)o == decimal.Zero) return string.Empty;
                return ((decimal)o).ToNumberString();
            }

            if (o is int)
            {
                if ((int)o == 0) return string.Empty;
                return ((int)o).ToString("N0");
            }

            if (o is Enum)
            {
                if ((int)o == 0) return string.Empty;
                return o.ToString();
            }

            // A boxed Guid? arrives here as a Guid or null. The Guid is shown as the name of the
            // NamedObject with that key in the same file, or as blank when no such object exists.
            if (o is Guid)
            {
                return ApplicationData.Get(FileID).SingleOrDefault<NamedObject>((Guid)o)?.GetName() ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Performs the merge for the code posted in the Name field, then redirects to this page's
        /// URL.
        /// </summary>
        protected override async Task InnerPost()
        {
            var form = await Request.ReadFormAsync();
            var name = form["Name"];
            // Keys of every T whose code equals the posted value; these are the merge candidates,
            // including the one that will survive.
            var alikes =
                new HashSet<Guid>(
                    ApplicationData.Get(FileID)
                        .OfType<T>()
                        .Where(x => x.GetCode() == name)
                        .Select(x => x.Key)
                );

            // Only objects whose runtime type is in the Model.Object namespace are scanned for
            // references. Each is wrapped in a FastMember ObjectAccessor so members can be read
            // and written by name.
            var allObjects =
                ApplicationData.Get(FileID)
                .OfType<Model.Object>()
                .Where(x => x.GetType().Namespace == typeof(Model.Object).Namespace)
                .Select(x => FastMember.ObjectAccessor.Create(x))
                .ToArray();
            // One TypeAccessor per distinct runtime type of every Model.Object in the file. The
            // later lookups by o.Target.GetType() always find an entry, because scanned objects
            // are a subset of these.
            var allTypes =
                ApplicationData.Get(FileID)
                .OfType<Model.Object>()
                .Select(x => x.GetType())
                .Distinct()
                .ToDictionary(x => x, x => FastMember.TypeAccessor.Create(x));

            // Every candidate is seeded with an empty list so unreferenced duplicates still take
            // part in choosing the primary and still get deleted.
            var linkedObjects = new Dictionary<Guid, List<Model.Object>>();
            foreach (var alike in alikes)
            {
                linkedObjects.Add(alike, new List<Model.Object>());
            }
            foreach (var o in allObjects)
            {
                var type = allTypes[o.Target.GetType()];
                // A top-level reference is any Guid? member other than Key. An object pointing at
                // the same candidate through several members is added several times; Distinct
                // later counts it once.
                var nullableGuidProperties = type.GetMembers().Where(x => x.Name != nameof(Model.Object.Key) && x.Type == typeof(Guid?));
                foreach (var nullableGuidProperty in nullableGuidProperties)
                {
                    var value = (Guid?)o[nullableGuidProperty.Name];
                    if (value.HasValue && alikes.Contains(value.Value))
                    {
                        linkedObjects[value.Value].Add((Model.Object)o.Target);
                    }
                }
                // Any array member is scanned. Each non-null element's Guid? members are checked,
                // and a match links the top-level owner object rather than the element itself.
                var guidArrayProperties = type.GetMembers().Where(x => x.Type.IsArray);
                foreach (var guidArrayProperty in guidArrayProperties)
                {
                    var array = o[guidArrayProperty.Name] as Array;
                    if (array != null)
                    {
                        for (var i = 0; i < array.Length; i++)
                        {
                            var item = array.GetValue(i);
                            if (item == null) continue;
                            var t = FastMember.TypeAccessor.Create(item.GetType());
                            var guidProperties = t.GetMembers().Where(x => x.Type == typeof(Guid?));
                            foreach (var guidProperty in guidProperties)
                            {
                                var value = (Guid?)FastMember.ObjectAccessor.Create(item)[guidProperty.Name];
                                if (value.HasValue && alikes.Contains(value.Value))
                                {
                                    linkedObjects[value.Value].Add((Model.Object)o.Target);
                                }
                            }
                        }
                    }
                }
            }

            // The candidate with the most distinct referring objects becomes the survivor. For
            // example, references from 3, 1 and 0 objects keep the first; ties go to whichever
            // entry the dictionary enumerates first. If no T matches the posted code,
            // linkedObjects is empty and First throws InvalidOperationException.
            var primaryKey = linkedObjects.OrderByDescending(x => x.Value.Distinct().Count()).First().Key;

            // Every candidate except the survivor is removed, whether or not anything references
            // it.
            var alikesToBeDeleted = new HashSet<Guid>(linkedObjects.Where(x => x.Key != primaryKey).Select(x => x.Key));

            var actions = new List<ApplicationData.Action>();

            // Delete actions are queued before any update, so the list passes to Process with all
            // deletes first.
            foreach (var alikeToDelete in alikesToBeDeleted)
            {
                actions.Add(new DeleteAction(alikeToDelete));
            }
            
            // Objects referring to any deleted candidate are taken once each, even if they refer
            // to several. The DeepClone result, not the scanned object, is edited and submitted.
            // References these objects hold to the survivor stay as they are.
            foreach (var o in linkedObjects.Where(x => x.Key != primaryKey).SelectMany(x => x.Value).Distinct().Select(x => x.DeepClone()).Select(x => FastMember.ObjectAccessor.Create(x)))
            {
                var type = allTypes[o.Target.GetType()];

                // Mirrors the scan above: top-level Guid? members other than Key that point to a
                // deleted candidate are set to the survivor's key.
                var guidPropertiesPossiblyToBeChanged = type.GetMembers().Where(x => x.Name != nameof(Model.Object.Key) && x.Type == typeof(Guid?));
                foreach (var guidPropertyPossiblyToBeChanged in guidPropertiesPossiblyToBeChanged)
                {
                    var value = (Guid?)o[guidPropertyPossiblyToBeChanged.Name];
                    if (value.HasValue && alikesToBeDeleted.Contains(value.Value))
                    {
                        o[guidPropertyPossiblyToBeChanged.Name] = primaryKey;
                    }
                }
                var guidArrayProperties = type.GetMembers().Where(x => x.Type.IsArray);
                foreach (var guidArrayProperty in guidArrayProperties)
                {
                    // References inside array elements are rewritten in place on the element read
                    // from the array of the cloned object.
                    var array = o[guidArrayProperty.Name] as Array;
                    if (array != null)
                    {
                        for (var i = 0; i < array.Length; i++)
                        {
                            var item = array.GetValue(i);
                            if (item == null) continue;
                            {
                                var t = FastMember.TypeAccessor.Create(item.GetType());
                                var guidProperties = t.GetMembers().Where(x => x.Type == typeof(Guid?));
                                foreach (var guidProperty in guidProperties)
                                {
                                    var o2 = FastMember.ObjectAccessor.Create(item);
                                    var value = (Guid?)o2[guidProperty.Name];
                                    if (value.HasValue && alikesToBeDeleted.Contains(value.Value))
                                    {
                                        o2[guidProperty.Name] = primaryKey;
                                    }
                                }
                            }
                        }
                    }
                }

                // The whole rewritten object is queued for create-or-update, even if only one
                // reference in it changed.
                actions.Add(new CreateOrUpdateAction((Model.Object)o.Target));
            }
            // Deletes and updates go to Process together in one call, tagged with the current user
            // name. The redirect then re-renders the page, which moves on to the next duplicated
            // code.
            ApplicationData.Process(FileID, actions.ToArray(), GetUserName());
            Response.Redirect(this.ToUrl());
        }
    }
}
