using System;
using System.Linq;
using System.Net;
using System.Reflection;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model.Attributes;
using ZaldaFen.Extensions;
// The builder Form() of HttpHandler hides the Form page class in expressions.
using FormPage = ZaldaFen.HttpHandlers.Businesses.Business.Form;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// The base of NakedTable&lt;T&gt; (NakedTable.cs), where NakedTable34 has NakedTable33. It carries
/// over what only NakedTable.3.cs, the repeat of NakedTable&lt;T&gt; left out of the build, adds: a
/// subclass that sets neither Rows nor Columns lists the records of type T under a button that
/// makes a new one (GetButton), each with its edit link, its view (GetViewHandler) and its fields
/// marked [TableColumn].
/// </summary>
abstract class NakedTable2<T> : NakedTable33<T>
{
    /// <summary>The text of the button that makes a new record: "New" and the type's name, e.g. NewCustomer.</summary>
    internal virtual string GetButton() => Strings.GetPropertyValue("New" + typeof(T).Name);

    protected virtual BaseView GetViewHandler(Guid key) => null;

    /// <summary>Empty while no record of type T is stored but the one whose key is the type's own Guid.</summary>
    internal override bool IsEmpty(TabsExtensions.Item[] tabs) =>
        !ApplicationData.Get(FileID).OfType<T>().OfType<Model.Object>().Any(x => x.Key != Model.Object.GetGuidByType(typeof(T)));

    protected override void InnerGet3()
    {
        if (Rows == null && Columns == null)
        {
            Rows = ApplicationData.Get(FileID).OfType<T>();
            var records = GetLoader(nameof(GetRecords));
            var fields = typeof(T).GetFields().Where(x => x.GetCustomAttribute<TableColumnAttribute>() != null);
            Columns = [
                new EditColumn { MethodInfo = GetLoader(nameof(GetEdit)) },
                // The view column only where a subclass gives views.
                .. GetType().GetMethod(nameof(GetViewHandler), BindingFlags.Instance | BindingFlags.NonPublic)!.DeclaringType != typeof(NakedTable2<T>) ? [new ViewColumn { MethodInfo = GetLoader(nameof(GetView)) }] : Array.Empty<Column>(),
                .. fields.Select(x => x.FieldType == typeof(DateTime) ? new DateColumn { MethodInfo = records, FieldInfo = x } : (Column)new FieldColumn { MethodInfo = records, FieldInfo = x, Format = Format }),
            ];
            OnHeaderStartSection = WriteNewButton;
        }
        base.InnerGet3();
    }

    MethodInfo GetLoader(string name) => typeof(NakedTable2<T>).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)!;

    T[] GetRecords(T[] rows) => rows;

    BusinessTemplate[] GetEdit(T[] rows) => rows.Select(x => (BusinessTemplate)FormPage.GetEdit(x as Model.Object, FileID, ToUrl())).ToArray();

    BusinessTemplate[] GetView(T[] rows) => rows.Select(x =>
    {
        var view = GetViewHandler(((Model.Object)(object)x!).Key);
        if (view != null)
            view.FileID = FileID;
        return (BusinessTemplate)view;
    }).ToArray();

    void WriteNewButton()
    {
        if (FormPage.GetEdit(Activator.CreateInstance(typeof(T)) as Model.Object, FileID, ToUrl()) is { } form)
        {
            form.Key = null;
            using (A(form.ToUrl(), @class: "btn btn-success"))
                Write(GetButton());
        }
    }

    /// <summary>
    /// A field as text: a key as the name of the record it refers to (the key itself when there is
    /// none), keys of record types as the names of those types, a list joined by spaces, an enum
    /// member by its text.
    /// </summary>
    string Format(object value) => value switch
    {
        null => null,
        Guid key => (ApplicationData.Get(FileID).SingleOrDefault(key) as Model.NamedObject)?.Name ?? key.ToString(),
        Guid[] keys => string.Join(", ", keys.Select(x => typeof(Model.Object).Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<System.Runtime.InteropServices.GuidAttribute>()?.Value == x.ToString()) is { } type ? Strings.GetPropertyValue(type.Name) : x.ToString())),
        Array array => string.Join(" ", array.Cast<object>()),
        Enum => Strings.GetPropertyValue(value.ToString()),
        _ => value.ToString(),
    };

    /// <summary>A field of the records shown as the text Format makes of it.</summary>
    public sealed class FieldColumn : Column<string>
    {
        public Func<object, string> Format;

        public override void AddValues(T[] rows, Array values) => base.AddValues(rows, values.Cast<object>().Select(Format).ToArray());
        public override string GetClass() => "text-start";
        public override bool CanCopyToClipboard() => true;
        public override string GetRowValueAsHtml(T row) => WebUtility.HtmlEncode(GetRowValue(row));
        public override string GetRowValueAsPlainText(T row) => GetRowValue(row);
        public override object GetAdvancedSearchRowValue(T row) => GetRowValue(row) ?? string.Empty;
        public override Type GetAdvancedSearchRowValueType() => typeof(string);
    }
}
