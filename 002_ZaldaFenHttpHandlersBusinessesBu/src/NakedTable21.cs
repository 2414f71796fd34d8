/*
 * Defines typed table columns that cache one value per row and render it three ways: as HTML for
 * the page, as plain text for tab-separated clipboard copies, and as a raw value plus type for
 * advanced search. Column<T1> takes its key, its default and obsolete flags and its header label
 * from the Attributes array and the reflected member. Its row values are loaded once by AddValues
 * from an array parallel to the rows. Each sealed subclass fixes T1 and formats that value.
 * AddValues has to run before any row lookup, because the cell cache stays null until then.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Attributes;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.CustomerDashboard;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
  /// <summary>
  /// Row objects are of type T, so every nested column below keys its cells by the same row type as
  /// the table.
  /// </summary>
  internal abstract class NakedTable21<T> : NakedTable20<T>
  {
    /// <summary>
    /// T1 is the type of one cell value. Subclasses differ mainly in how they turn a T1 into HTML,
    /// clipboard text and a search value.
    /// </summary>
    public abstract class Column<T1> : NakedTable20<T>.Column
    {
      /// <summary>
      /// With a null array, GetKey returns null and GetIsDefault and GetIsObsolete return false,
      /// because those getters use ?. before OfType.
      /// </summary>
      public Attribute[] Attributes;
      /// <summary>
      /// When set, the text columns switch from a start-aligned cell to a narrow cell that does not
      /// wrap.
      /// </summary>
      public bool IsReference;
      public bool IsNoSum;
      /// <summary>
      /// Together with FieldInfo, this names the member whose values fill the column. GetMethod and
      /// GetField return it unchanged.
      /// </summary>
      public MethodInfo MethodInfo;
      public FieldInfo FieldInfo;
      public Guid? MethodParameter;

      /// <summary>
      /// Holds the per-row values. It stays null until the first AddValues call and is never
      /// replaced after that.
      /// </summary>
      private Dictionary<T, T1> cells;

      /// <summary>
      /// SingleOrDefault throws InvalidOperationException if the array holds more than one
      /// GuidAttribute. The same applies to the Default and Obsolete checks below.
      /// </summary>
      public sealed override Guid? GetKey() => Attributes?.OfType<NakedTable18.GuidAttribute>().SingleOrDefault()?.Value;
      public sealed override bool GetIsDefault() => Attributes?.OfType<NakedTable18.DefaultAttribute>().SingleOrDefault() != null;
      public sealed override bool GetIsObsolete() => Attributes?.OfType<NakedTable18.ObsoleteAttribute>().SingleOrDefault() != null;

      public sealed override string GetLabel()
      {
        // The fallback order is NameAttribute value, then field name, then method name minus its
        // first three characters, so a method "GetTotal" with no NameAttribute yields "Total".
        var label = Attributes?.OfType<NakedTable18.NameAttribute>().SingleOrDefault()?.Value
                    ?? FieldInfo?.Name
                    ?? MethodInfo.Name.Substring(3);

        // These four method names return an icon in place of the label, and they are checked
        // before the byte-array test. The label computed above is ignored for them.
        if (MethodInfo.Name == "GetView")
          return @"<i class=""fas fa-print text-neutral-300"" style=""font-size: 16px""></i>";
        if (MethodInfo.Name == "GetEdit")
          return @"<i class=""fas fa-edit text-neutral-300"" style=""font-size: 16px""></i>";
        if (MethodInfo.Name == "GetAttachments")
          return @"<i class=""fas fa-paperclip text-neutral-300"" style=""font-size: 16px""></i>";
        if (MethodInfo.Name == "GetImages")
          return @"<i class=""fas fa-camera text-neutral-300"" style=""font-size: 16px""></i>";
        // A byte[] field or a method returning byte[][] gets a select-all checkbox whose id is the
        // method name. The toggleAll script is emitted inline right after it.
        if (FieldInfo?.FieldType == typeof(byte[]) || MethodInfo.ReturnType == typeof(byte[][]))
          return "<input type=\"checkbox\" id=\"" + MethodInfo.Name + "\" onclick=\"toggleAll(this)\">" + WriteScript();
        // Only when none of the cases above matched does the resolved label go through
        // Strings.GetPropertyValue, the same lookup EnumColumn uses for enum names.
        return Strings.GetPropertyValue(label);
      }

      /// <summary>
      /// The script sets every element named "Item" to the checked state of the clicked box. It is
      /// emitted again each time GetLabel reaches that branch.
      /// </summary>
      private string WriteScript()
      {
        return "<script>function toggleAll(source) {\r\n  checkboxes = document.getElementsByName('Item');\r\n  for(var i=0, n=checkboxes.length;i<n;i++) checkboxes[i].checked = source.checked;\r\n}</script>";
      }

      /// <summary>
      /// rows and values are parallel, so values[i] is the cell for rows[i]. Array.GetValue lets
      /// any array element type be passed in. If values is shorter than rows, GetValue throws
      /// IndexOutOfRangeException.
      /// </summary>
      public override void AddValues(T[] rows, Array values)
      {
        // A second call is ignored, so the first set of values stays for the life of the column.
        if (cells != null)
          return;

        var dictionary = new Dictionary<T, T1>();

        for (int i = 0; i < rows.Length; i++)
        {
          T1 value;
          object obj = values.GetValue(i);
          // Anything not of type T1 is stored as default(T1), and that includes null, since "is"
          // is false for null. For a NumberColumn, a null element becomes a null int?, which
          // renders as an empty string.
          if (obj is T1)
          {
            value = (T1)obj;
            // Dictionary.Add throws ArgumentException if the same row, by T's equality, appears
            // twice in rows.
            dictionary.Add(rows[i], value);
          }
          else
          {
            dictionary.Add(rows[i], default(T1));
          }
        }

        // The cache is assigned only after the loop finishes. A throw during filling therefore
        // leaves cells null, and a later AddValues call will try again.
        cells = dictionary;
      }

      /// <summary>
      /// Boxes the typed value for callers that only know the base column type.
      /// </summary>
      public override object GetUnwrappedRowValue(T row) => GetRowValue(row);

      /// <summary>
      /// A row that was never added yields default(T1): null for reference and nullable types,
      /// DateTime.MinValue for the DateTime columns, and 0 for DecimalColumn.
      /// </summary>
      public T1 GetRowValue(T row)
      {
        if (cells.TryGetValue(row, out var result))
          return result;
        return default;
      }

      public override MethodInfo GetMethod() => MethodInfo;
      public override FieldInfo GetField() => FieldInfo;
      public override Guid? GetMethodParameter() => MethodParameter;
    }

    /// <summary>
    /// The cell holds a link target, and a non-null one renders as a small button labelled
    /// Strings.View. This column is not copyable, and it returns null for plain text, for the
    /// search value and for the search type.
    /// </summary>
    public sealed class ViewColumn : Column<BusinessTemplate>
    {
      public override string GetClass() => "text-center w-px";
      public override bool CanCopyToClipboard() => false;
      public override string GetRowValueAsHtml(T row)
      {
        var hyperlink = GetRowValue(row);
        if (hyperlink != null)
        {
          var cssClass = "bg-white border border-neutral-300 text-neutral-700 rounded py-1 px-4 whitespace-nowrap";
          cssClass += " hover:border-neutral-400 hover:text-neutral-800 hover:no-underline hover:bg-neutral-100 hover:shadow-inner";
          cssClass += " dark:focus:ring-gray-700 dark:bg-gray-800 dark:text-gray-400 dark:border-gray-600 dark:hover:text-white dark:hover:bg-gray-700";
          return $@"<a href=""{hyperlink.ToUrl()}"" class=""{cssClass}"" style=""font-size: 11px"">{Strings.View}</a>";
        }
        return null;
      }
      public override string GetRowValueAsPlainText(T row) => null;
      public override object GetAdvancedSearchRowValue(T row) => null;
      public override Type GetAdvancedSearchRowValueType() => null;
    }

    public sealed class StringColumn : Column<string>
    {
      /// <summary>
      /// When true, the encoded text is wrapped in a mark element. Encoding happens first, so the
      /// mark tags themselves are not escaped.
      /// </summary>
      public bool Highlight;

      public override string GetClass() => IsReference ? "whitespace-nowrap w-px" : "text-start";
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = WebUtility.HtmlEncode(GetRowValue(row));
        return Highlight ? "<mark>" + cell + "</mark>" : cell;
      }
      /// <summary>
      /// Prepares the value for tab-separated clipboard text. Quotes are doubled, tabs become
      /// spaces so they cannot split a cell, and a value containing a newline is wrapped in quotes.
      /// For example, a"b followed by a newline and c becomes "a""b&lt;newline&gt;c". Quotes are
      /// doubled even when no newline is present, so say "hi" becomes say ""hi"".
      /// </summary>
      public override string GetRowValueAsPlainText(T row)
      {
        var cell = GetRowValue(row);
        if (cell != null)
        {
          if (cell.Contains('\x22'))
            cell = cell.Replace("\x22", "\x22\x22");
          if (cell.Contains('\t'))
            cell = cell.Replace('\t', ' ');
          if (cell.Contains('\n'))
            cell = $"\x22{cell}\x22";
        }
        return cell;
      }
      /// <summary>
      /// A missing or null string is searched as the empty string.
      /// </summary>
      public override object GetAdvancedSearchRowValue(T row) => GetRowValue(row) ?? string.Empty;
      public override Type GetAdvancedSearchRowValueType() => typeof(string);
    }

    /// <summary>
    /// Item1 is the cell text, Item2 an optional link target, and Item3 the caption of the button
    /// that links to it.
    /// </summary>
    public sealed class StringWithButtonColumn : Column<Tuple<string, BusinessTemplate, string>>
    {
      public bool Highlight;

      public override string GetClass() => IsReference ? "whitespace-nowrap w-px" : "text-start";
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return null;

        var html = "<div>" + WebUtility.HtmlEncode(cell.Item1) + "</div>";
        // Highlight wraps the whole text div, not just the text inside it.
        if (Highlight)
          html = "<mark>" + html + "</mark>";

        // The button appears only when Item2 is non-null, and its caption is HTML-encoded like the
        // text.
        if (cell.Item2 != null)
        {
          var cssClass = "bg-white border border-neutral-300 text-neutral-700 rounded py-1 px-2 whitespace-nowrap";
          cssClass += " hover:border-neutral-400 hover:text-neutral-800 hover:no-underline hover:bg-neutral-100 hover:shadow-inner";
          cssClass += " dark:focus:ring-gray-700 dark:bg-gray-800 dark:text-gray-400 dark:border-gray-600 dark:hover:text-white dark:hover:bg-gray-700";
          html += $@"<div class=""mt-2""><a href=""{cell.Item2.ToUrl()}"" class=""{cssClass}"">{WebUtility.HtmlEncode(cell.Item3)}</a></div>";
        }
        return html;
      }
      /// <summary>
      /// Only Item1 is copied, with the same quote, tab and newline handling as StringColumn.
      /// </summary>
      public override string GetRowValueAsPlainText(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return null;

        var value = cell.Item1;
        if (value != null)
        {
          if (value.Contains('\x22'))
            value = value.Replace("\x22", "\x22\x22");
          if (value.Contains('\t'))
            value = value.Replace('\t', ' ');
          if (value.Contains('\n'))
            value = $"\x22{value}\x22";
        }
        return value;
      }
      public override object GetAdvancedSearchRowValue(T row) => GetRowValue(row)?.Item1 ?? string.Empty;
      public override Type GetAdvancedSearchRowValueType() => typeof(string);
    }

    /// <summary>
    /// The tuple pairs an old value (Item1) with a new one (Item2).
    /// </summary>
    public sealed class StringStringColumn : Column<Tuple<string, string>>
    {
      public bool Highlight;

      public override string GetClass() => IsReference ? "whitespace-nowrap w-px" : "text-start";
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return null;

        var item1 = WebUtility.HtmlEncode(cell.Item1);
        var item2 = WebUtility.HtmlEncode(cell.Item2);
        // The string != comparison is ordinal. ("a", "b") renders <del>a</del><ins>b</ins>, while
        // ("a", "a") renders a single grey span holding only Item1.
        return cell.Item1 != cell.Item2 ? $"<del>{item1}</del><ins>{item2}</ins>" : "<span class=\"text-gray-400\">" + item1 + "</span>";
      }
      public override string GetRowValueAsPlainText(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return null;

        var value = cell.Item1;
        // The new value wins unless it is null or whitespace, so ("old", " ") copies "old" and
        // ("old", "new") copies "new".
        if (!string.IsNullOrWhiteSpace(cell.Item2))
          value = cell.Item2;

        if (value != null)
        {
          if (value.Contains('\x22'))
            value = value.Replace("\x22", "\x22\x22");
          if (value.Contains('\t'))
            value = value.Replace('\t', ' ');
          if (value.Contains('\n'))
            value = $"\x22{value}\x22";
        }
        return value;
      }
      /// <summary>
      /// Search uses the escaped plain text, so it matches the same preferred value that is copied.
      /// </summary>
      public override object GetAdvancedSearchRowValue(T row) => GetRowValueAsPlainText(row) ?? string.Empty;
      public override Type GetAdvancedSearchRowValueType() => typeof(string);
    }

    public sealed class DateTimeColumn : Column<DateTime>
    {
      public override string GetClass() => "whitespace-nowrap text-center w-px";
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = GetRowValue(row);
        // A row that was never added still renders, as DateTime.MinValue. The time part comes from
        // ToLongTimeString, which follows the current culture.
        return cell.ToLocalShortDisplayString() + ", " + cell.ToLongTimeString();
      }
      public override string GetRowValueAsPlainText(T row)
      {
        var cell = GetRowValue(row);
        return cell.ToLocalShortDisplayString() + ", " + cell.ToLongTimeString();
      }
      public override object GetAdvancedSearchRowValue(T row) => GetRowValue(row);
      public override Type GetAdvancedSearchRowValueType() => typeof(DateTime);
    }

    public sealed class NullableDateTimeColumn : Column<DateTime?>
    {
      public override string GetClass() => "whitespace-nowrap text-center w-px";
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = GetRowValue(row);
        // A null value gives null for both HTML and text. The date part uses the
        // ToLocalShortDisplayString overload for DateTime?.
        if (cell.HasValue)
          return cell.ToLocalShortDisplayString() + ", " + cell.Value.ToLongTimeString();
        return null;
      }
      public override string GetRowValueAsPlainText(T row)
      {
        var cell = GetRowValue(row);
        if (cell.HasValue)
          return cell.ToLocalShortDisplayString() + ", " + cell.Value.ToLongTimeString();
        return null;
      }
      public override object GetAdvancedSearchRowValue(T row) => GetRowValue(row);
      /// <summary>
      /// The search type is DateTime rather than DateTime?, even though the value returned may be
      /// null.
      /// </summary>
      public override Type GetAdvancedSearchRowValueType() => typeof(DateTime);
    }

    public sealed class EnumColumn : Column<Enum>
    {
      public override string GetClass() => "text-center w-px";
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = GetRowValue(row);
        // The badge text is the enum name passed through Strings.GetPropertyValue, and it is
        // inserted into the span without HTML encoding.
        var value = Strings.GetPropertyValue(cell.ToString());

        string cssClass = null;
        // An inactive row always gets the grey badge. Otherwise the enum member is found by name
        // and its first matching attribute, checked in the order Danger, Success, Primary,
        // Warning, picks the colour. A combined flags value such as "A, B" matches no member, so
        // it falls through to grey.
        var inactive = row is TwoAccountsWebdotNet.Model.Object o && o.IsInactive();
        if (inactive)
          cssClass = "whitespace-nowrap bg-neutral-400 rounded font-semibold px-2.5 py-0.5 rounded";
        else if (cell.GetType().GetMember(cell.ToString()).FirstOrDefault()?.GetCustomAttribute<DangerAttribute>() != null)
          cssClass = "whitespace-nowrap bg-red-500 text-white rounded font-semibold px-2.5 py-0.5 rounded";
        else if (cell.GetType().GetMember(cell.ToString()).FirstOrDefault()?.GetCustomAttribute<SuccessAttribute>() != null)
          cssClass = "whitespace-nowrap bg-green-500 text-white rounded font-semibold px-2.5 py-0.5 rounded";
        else if (cell.GetType().GetMember(cell.ToString()).FirstOrDefault()?.GetCustomAttribute<PrimaryAttribute>() != null)
          cssClass = "whitespace-nowrap bg-blue-500 text-white rounded font-semibold px-2.5 py-0.5 rounded";
        else if (cell.GetType().GetMember(cell.ToString()).FirstOrDefault()?.GetCustomAttribute<WarningAttribute>() != null)
          cssClass = "whitespace-nowrap bg-amber-500 text-white rounded font-semibold px-2.5 py-0.5 rounded";
        else
          cssClass = "whitespace-nowrap bg-neutral-400 text-white rounded font-semibold px-2.5 py-0.5 rounded";

        return $@"<span class=""{cssClass}"">{value}</span>";
      }
      public override string GetRowValueAsPlainText(T row)
      {
        var cell = GetRowValue(row);
        return Strings.GetPropertyValue(cell.ToString());
      }
      public override object GetAdvancedSearchRowValue(T row)
      {
        return GetRowValue(row);
      }
      /// <summary>
      /// A field gives its declared type. A method gives the element type of its return type, so a
      /// method returning T1[] yields T1, and a method whose return type is not an array yields
      /// null.
      /// </summary>
      public override Type GetAdvancedSearchRowValueType()
      {
        if (GetField() != null)
          return GetField().FieldType;
        if (GetMethod() != null)
          return GetMethod().ReturnType.GetElementType();
        return null;
      }
    }

    /// <summary>
    /// Mirrors ViewColumn, but the button is labelled Strings.Edit. It is likewise kept out of
    /// clipboard text and search.
    /// </summary>
    public sealed class EditColumn : Column<BusinessTemplate>
    {
      public override string GetClass() => "text-center w-px";
      public override bool CanCopyToClipboard() => false;
      public override string GetRowValueAsHtml(T row)
      {
        var hyperlink = GetRowValue(row);
        if (hyperlink != null)
        {
          var cssClass = "bg-white border border-neutral-300 text-neutral-700 rounded py-1 px-4 whitespace-nowrap";
          cssClass += " hover:border-neutral-400 hover:text-neutral-800 hover:no-underline hover:bg-neutral-100 hover:shadow-inner";
          cssClass += " dark:focus:ring-gray-700 dark:bg-gray-800 dark:text-gray-400 dark:border-gray-600 dark:hover:text-white dark:hover:bg-gray-700";
          return $@"<a href=""{hyperlink.ToUrl()}"" class=""{cssClass}"" style=""font-size: 11px"">{Strings.Edit}</a>";
        }
        return null;
      }
      public override string GetRowValueAsPlainText(T row) => null;
      public override object GetAdvancedSearchRowValue(T row) => null;
      public override Type GetAdvancedSearchRowValueType() => null;
    }

    public sealed class DateColumn : Column<DateTime>
    {
      /// <summary>
      /// When set, dates after today are shown in red with a clock icon.
      /// </summary>
      public bool HasEmphasisIfFutureDate;

      public override string GetClass() => "text-center w-px";
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = GetRowValue(row);
        // DateTime.Today is midnight, so a value later on the current day, such as 10:00 today,
        // already counts as future and is emphasized.
        var emphasize = HasEmphasisIfFutureDate && cell > DateTime.Today;
        // Concatenating null adds nothing, so a date that is not emphasized gets just the
        // whitespace-nowrap class.
        var html = "<span class=\"whitespace-nowrap" + (emphasize ? " text-red-500" : null) + "\">";
        if (emphasize)
          html += "<i class=\"fas fa-clock\"></i> ";
        html += cell.ToLocalShortDisplayString();
        return html + "</span>";
      }
      public override string GetRowValueAsPlainText(T row) => GetRowValue(row).ToLocalShortDisplayString();
      public override object GetAdvancedSearchRowValue(T row) => GetRowValue(row);
      public override Type GetAdvancedSearchRowValueType() => typeof(DateTime);
    }

    public sealed class NullableDateColumn : Column<DateTime?>
    {
      public override string GetClass() => "text-center w-px";
      public override bool CanCopyToClipboard() => true;
      /// <summary>
      /// Null values go straight to the DateTime? overload of ToLocalShortDisplayString, so this
      /// method has no null check of its own.
      /// </summary>
      public override string GetRowValueAsHtml(T row) => "<span class=\"whitespace-nowrap\">" + GetRowValue(row).ToLocalShortDisplayString() + "</span>";
      public override string GetRowValueAsPlainText(T row) => GetRowValue(row).ToLocalShortDisplayString();
      public override object GetAdvancedSearchRowValue(T row) => GetRowValue(row);
      public override Type GetAdvancedSearchRowValueType() => typeof(DateTime);
    }

    public sealed class CurrencyAmountColumn : Column<Tuple<decimal, Currency>>
    {
      /// <summary>
      /// Adds font-bold to the amount span in the HTML output only.
      /// </summary>
      public bool IsBold;

      public override string GetClass() => "whitespace-nowrap text-right w-px";
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = GetRowValue(row);
        // A missing tuple renders as an empty string for both HTML and text, whereas the string
        // columns return null.
        if (cell == null)
          return string.Empty;

        // Classes under the observer: variant blur the amount until it is hovered. The same set is
        // used by every numeric column below.
        var cssClass = "observer:blur-sm observer:hover:blur-none observer:hover:transition";
        if (IsBold)
          cssClass += " font-bold";

        return $@"<span class=""{cssClass}"">{cell.Item1.ToCurrencyString(cell.Item2, CurrencySymbol.Short)}</span>";
      }
      public override string GetRowValueAsPlainText(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return string.Empty;
        return cell.Item1.ToCurrencyString(cell.Item2, CurrencySymbol.Short);
      }
      /// <summary>
      /// Search sees only the decimal amount, and the currency is dropped.
      /// </summary>
      public override object GetAdvancedSearchRowValue(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return null;
        return cell.Item1;
      }
      public override Type GetAdvancedSearchRowValueType() => typeof(decimal);
    }

    /// <summary>
    /// The outer tuple holds two amount-and-currency pairs, which are shown side by side.
    /// </summary>
    public sealed class MultiCurrencyAmountColumn : Column<Tuple<Tuple<decimal, Currency>, Tuple<decimal, Currency>>>
    {
      public bool IsBold;

      public override string GetClass() => "whitespace-nowrap text-right w-px";
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return string.Empty;

        var cssClass = "observer:blur-sm observer:hover:blur-none observer:hover:transition";
        if (IsBold)
          cssClass += " font-bold";

        // The output is "<first> = <second>". A null inner pair is skipped, so a single non-null
        // pair shows on its own with no separator.
        var text = GetCurrencyString(cell.Item1, cell.Item2);
        return $@"<span class=""{cssClass}"">{text}</span>";
      }
      public override string GetRowValueAsPlainText(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return string.Empty;

        return GetCurrencyString(cell.Item1, cell.Item2);
      }
      /// <summary>
      /// Each non-null pair is formatted with the short currency symbol. The params array is only
      /// null when a caller passes null explicitly.
      /// </summary>
      private string GetCurrencyString(params Tuple<decimal, Currency>[] currencyAmounts)
      {
        return currencyAmounts != null ? string.Join(" = ", currencyAmounts.Where(x => x != null).Select(x => x.Item1.ToCurrencyString(x.Item2, CurrencySymbol.Short))) : null;
      }
      public override object GetAdvancedSearchRowValue(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return null;
        // Search uses only the first pair's amount, and a null first pair gives no search value
        // even when the second pair is present.
        if (cell.Item1 == null)
          return null;
        return cell.Item1.Item1;
      }
      public override Type GetAdvancedSearchRowValueType() => typeof(decimal);
    }

    /// <summary>
    /// The formatted amount is itself the link to Item3, with no separate button.
    /// </summary>
    public sealed class CurrencyAmountWithHyperlinkColumn : Column<Tuple<decimal, Currency, BusinessTemplate>>
    {
      public bool IsBold;

      public override string GetClass() => "text-right w-px";
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return string.Empty;

        var cssClass = "whitespace-nowrap observer:blur-sm observer:hover:blur-none observer:hover:transition";
        if (IsBold)
          cssClass += " font-bold";

        // Inactive rows get muted text colours added on top of the blur and bold classes.
        var inactive = row is TwoAccountsWebdotNet.Model.Object o && o.IsInactive();
        if (inactive)
          cssClass += " text-sky-200 dark:text-slate-700";

        return $@"<a href=""{cell.Item3.ToUrl()}"" class=""{cssClass}"">{cell.Item1.ToCurrencyString(cell.Item2, CurrencySymbol.Short)}</a>";
      }
      public override string GetRowValueAsPlainText(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return string.Empty;

        return cell.Item1.ToCurrencyString(cell.Item2, CurrencySymbol.Short);
      }
      public override object GetAdvancedSearchRowValue(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return null;
        return cell.Item1;
      }
      public override Type GetAdvancedSearchRowValueType() => typeof(decimal);
    }

    /// <summary>
    /// A null int? renders as an empty string for both HTML and text.
    /// </summary>
    public sealed class NumberColumn : Column<int?>
    {
      public bool IsBold;

      public override string GetClass() => "text-center w-px";
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = GetRowValue(row);
        if (!(cell.HasValue))
          return string.Empty;

        var cssClass = "whitespace-nowrap observer:blur-sm observer:hover:blur-none observer:hover:transition";
        if (IsBold)
          cssClass += " font-bold";

        return $@"<span class=""{cssClass}"">{cell.Value.ToString()}</span>";
      }
      public override string GetRowValueAsPlainText(T row)
      {
        var cell = GetRowValue(row);
        if (!(cell.HasValue))
          return string.Empty;

        return cell.Value.ToString();
      }
      public override object GetAdvancedSearchRowValue(T row) => GetRowValue(row);
      /// <summary>
      /// The declared search type is int even though the returned value is a possibly null int?.
      /// </summary>
      public override Type GetAdvancedSearchRowValueType() => typeof(int);
    }

    /// <summary>
    /// Item1 is the displayed number and Item2 the link it points to. Inactive rows are muted in
    /// the same way as in the currency link column.
    /// </summary>
    public sealed class NumberWithHyperlinkColumn : Column<Tuple<int, BusinessTemplate>>
    {
      public bool IsBold;

      public override string GetClass() => "text-center w-px";
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return string.Empty;

        var cssClass = "whitespace-nowrap observer:blur-sm observer:hover:blur-none observer:hover:transition";
        if (IsBold)
          cssClass += " font-bold";

        var inactive = row is TwoAccountsWebdotNet.Model.Object o && o.IsInactive();
        if (inactive)
          cssClass += " text-sky-200 dark:text-slate-700";

        // The int is interpolated with its default ToString, unlike the decimal link column, which
        // uses ToNumberString.
        return $@"<a href=""{cell.Item2.ToUrl()}"" class=""{cssClass}"">{cell.Item1}</a>";
      }
      public override string GetRowValueAsPlainText(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return string.Empty;

        return cell.Item1.ToString();
      }

      public override object GetAdvancedSearchRowValue(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return null;
        return cell.Item1;
      }

      public override Type GetAdvancedSearchRowValueType() => typeof(int);
    }

    /// <summary>
    /// Same as NumberWithHyperlinkColumn, but Item1 is a decimal and is formatted with
    /// ToNumberString.
    /// </summary>
    public sealed class DecimalWithHyperlinkColumn : Column<Tuple<decimal, BusinessTemplate>>
    {
      public bool IsBold;

      public override string GetClass() => "text-center w-px";
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return string.Empty;

        var cssClass = "whitespace-nowrap observer:blur-sm observer:hover:blur-none observer:hover:transition";
        if (IsBold)
          cssClass += " font-bold";

        var inactive = row is TwoAccountsWebdotNet.Model.Object o && o.IsInactive();
        if (inactive)
          cssClass += " text-sky-200 dark:text-slate-700";

        return $@"<a href=""{cell.Item2.ToUrl()}"" class=""{cssClass}"">{cell.Item1.ToNumberString()}</a>";
      }
      public override string GetRowValueAsPlainText(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return string.Empty;

        return cell.Item1.ToNumberString();
      }
      public override object GetAdvancedSearchRowValue(T row)
      {
        var cell = GetRowValue(row);
        if (cell == null)
          return null;
        return cell.Item1;
      }
      public override Type GetAdvancedSearchRowValueType() => typeof(decimal);
    }

    public sealed class DecimalColumn : Column<decimal>
    {
      public bool IsBold;
      public bool IsPercentage;

      public override string GetClass()
      {
        // A CenterAttribute in Attributes switches the cell from right-aligned and non-wrapping to
        // centred.
        if (Attributes.OfType<NakedTable18.CenterAttribute>().Any())
          return "text-center w-px";
        return "whitespace-nowrap text-right w-px";
      }
      public override bool CanCopyToClipboard() => true;
      /// <summary>
      /// Returns " %" only when IsPercentage is set. The sign is added only in the HTML.
      /// </summary>
      private string GetPercentageSign()
      {
        if (IsPercentage)
          return " %";
        return null;
      }
      public override string GetRowValueAsHtml(T row)
      {
        var cssClass = "observer:blur-sm observer:hover:blur-none observer:hover:transition";
        if (IsBold)
          cssClass += " font-bold";

        return $@"<span class=""{cssClass}"">{GetRowValue(row).ToNumberString() + GetPercentageSign()}</span>";
      }
      /// <summary>
      /// Copied text carries no percent sign, so a percentage column copies only the bare number.
      /// </summary>
      public override string GetRowValueAsPlainText(T row) => GetRowValue(row).ToNumberString();
      public override object GetAdvancedSearchRowValue(T row) => GetRowValue(row);
      public override Type GetAdvancedSearchRowValueType() => typeof(decimal);

    }

    public sealed class NullableDecimalColumn : Column<decimal?>
    {
      public bool IsBold;

      /// <summary>
      /// The alignment rule is the same as DecimalColumn: centred only when a CenterAttribute is
      /// present.
      /// </summary>
      public override string GetClass()
      {
        if (Attributes.OfType<NakedTable18.CenterAttribute>().Any())
          return "text-center w-px";
        return "whitespace-nowrap text-right w-px";
      }
      public override bool CanCopyToClipboard() => true;
      public override string GetRowValueAsHtml(T row)
      {
        var cell = GetRowValue(row);
        // A null value renders as empty HTML, while plain text passes the null value on to the
        // decimal? overload of ToNumberString.
        if (!(cell.HasValue))
          return string.Empty;

        var cssClass = "observer:blur-sm observer:hover:blur-none observer:hover:transition";
        if (IsBold)
          cssClass += " font-bold";

        return $@"<span class=""{cssClass}"">{cell.ToNumberString()}</span>";
      }
      public override string GetRowValueAsPlainText(T row) => GetRowValue(row).ToNumberString();
      public override object GetAdvancedSearchRowValue(T row) => GetRowValue(row);
      public override Type GetAdvancedSearchRowValueType() => typeof(decimal);

    }
  }
}
