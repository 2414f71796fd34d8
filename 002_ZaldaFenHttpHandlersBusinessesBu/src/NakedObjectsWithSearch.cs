using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Attributes;
using Filter = ZaldaFen.HttpHandlers.Businesses.Business.NakedTable30<object>.Filter;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// Keeps the rows whose shown text holds every word of the search term; or, in the advanced search,
/// the rows that match the filter set on each column (NakedTable30's Filter, keyed by the column's Guid).
/// </summary>
internal abstract class NakedObjectsWithSearch : NakedObjectsWithFutureDateWarning
{
    [InheritedProtoMember(250)] public string Term;
    [InheritedProtoMember(251)] public bool AdvancedSearch;
    [InheritedProtoMember(252)] public Dictionary<Guid, Filter> Filters;

    /// <summary>
    /// The Filter field that holds the operator for a column of each type, and the fields of the values
    /// that the operators (by number) ask for; a column of an enum type chooses its EnumValue.
    /// </summary>
    static readonly Dictionary<Type, (string Operator, (string Field, int[] When)[] Values)> Kinds = new()
    {
        [typeof(string)] = (nameof(Filter.StringFilter), [(nameof(Filter.Text), [1, 2])]),
        [typeof(decimal)] = (nameof(Filter.DecimalFilter), [(nameof(Filter.MaxDecimal), [1]), (nameof(Filter.MinDecimal), [2])]),
        [typeof(int)] = (nameof(Filter.NumberFilter), [(nameof(Filter.MaxNumber), [1]), (nameof(Filter.MinNumber), [2])]),
        [typeof(DateTime)] = (nameof(Filter.DateFilter), [(nameof(Filter.MinDate), [1, 4, 5]), (nameof(Filter.MaxDate), [1, 2, 3])]),
        [typeof(bool)] = (nameof(Filter.BooleanFilter), []),
    };

    static Type FilterType(Column column) => Nullable.GetUnderlyingType(column.Type) ?? column.Type;

    /// <summary>The shown columns that have a key and values of a kind a filter compares.</summary>
    static IEnumerable<Column> Filterable(Context context) =>
        context.Get<Column[]>().Where(x => x.IsDefault && x.Key != null && (Kinds.ContainsKey(FilterType(x)) || FilterType(x).IsEnum));

    protected override void InnerGet4(Context context)
    {
        var words = (Term ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var active = AdvancedSearch ? Filters?.Where(x => x.Value?.IsActive() == true).ToDictionary(x => x.Key, x => x.Value) : null;
        if (active?.Count > 0 || !AdvancedSearch && words.Length > 0)
        {
            var rows = context.Get<Array>();
            var columns = AdvancedSearch
                ? Filterable(context).Where(x => active.ContainsKey(x.Key.Value)).ToArray()
                : context.Get<Column[]>().Where(x => x.IsDefault && x.CanConvertToPlainText).ToArray();
            foreach (var column in columns)
                column.EnsureCells(rows);
            // In the advanced search a text column without a value is compared as empty text.
            bool IsMatch(object row) => AdvancedSearch
                ? columns.All(x => active[x.Key.Value].IsMatch(x.GetValue(row) ?? (x.Type == typeof(string) ? "" : null)))
                : string.Join(' ', columns.Select(x => x.GetValueAsPlainText(row))) is var text && words.All(x => text.Contains(x, StringComparison.OrdinalIgnoreCase));
            var found = rows.Cast<object>().Where(IsMatch).ToArray();
            var array = Array.CreateInstance(rows.GetType().GetElementType(), found.Length);
            Array.Copy(found, array, found.Length);
            context.Set(array);
            context.Set(new Total { Value = found.Length });
        }
        base.InnerGet4(context);
    }

    protected override void OnHeaderSection(Context context)
    {
        if (AdvancedSearch)
            WriteAdvancedSearch(context);
        else
            using (Div(@class: "mb-4 print:hidden"))
            using (Form(ToUrl(), "flex items-center"))
            {
                InputText(name: nameof(Term), value: Term, placeholder: Strings.Search);
                using (DefaultButton3())
                    Write(Strings.Search);
                var term = Term;
                if (!string.IsNullOrWhiteSpace(Term))
                {
                    Term = null;
                    using (A(ToUrl()))
                        Write(Strings.Undo);
                }
                (Term, AdvancedSearch) = (null, true);
                using (A(ToUrl(), style: "color: #999; font-size: 11px; white-space: nowrap"))
                    Write(Strings.AdvancedSearch);
                (Term, AdvancedSearch) = (term, false);
            }
        base.OnHeaderSection(context);
    }

    /// <summary>
    /// A Vue app whose data is a Filter for each filterable column: the selects and inputs edit it
    /// (v-model), and Search posts all of them as JSON in the field Filters.
    /// </summary>
    void WriteAdvancedSearch(Context context)
    {
        var filters = new Dictionary<Guid, Filter>(Filters ?? []);
        using (Div(id: "advanced-search", @class: "mb-4 print:hidden"))
        {
            using (Header())
                Write(Strings.AdvancedSearch);
            foreach (var column in Filterable(context))
            {
                var key = column.Key.Value;
                var path = $"filters['{key}'].";
                filters.TryAdd(key, new Filter());
                using (Div(@class: "mb-4"))
                {
                    using (Label(style: "font-size: 12px"))
                        Write(WebUtility.HtmlEncode(column.Label));
                    var type = FilterType(column);
                    if (type.IsEnum)
                    {
                        WriteSelect(path + nameof(Filter.EnumValue), type, false);
                        continue;
                    }
                    var (field, values) = Kinds[type];
                    WriteSelect(path + field, typeof(Filter).GetField(field).FieldType, true);
                    foreach (var (value, when) in values)
                        Write(HttpFramework.Html.Element.StartTag("input", ("type", type == typeof(DateTime) ? "date" : "text"), ("v-model", path + value),
                            ("v-if", string.Join(" || ", when.Select(x => $"{path}{field} == {x}")))));
                }
            }
            using (Form(ToUrl()))
            {
                InputHidden(name: nameof(Filters));
                InputSubmit(@class: "btn btn-success", value: Strings.Search, onclick: $"document.getElementsByName('{nameof(Filters)}')[0].value = JSON.stringify(app.$data.filters)");
                AdvancedSearch = false;
                using (A(ToUrl(), @class: "btn btn-default"))
                    Write(Strings.Cancel);
                AdvancedSearch = true;
            }
        }
        Script("resources/vue/vue.js");
        using (Script())
            Write($"var app = new Vue({{ el: '#advanced-search', data: {JsonConvert.SerializeObject(new { filters }, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml, DateFormatString = "yyyy-MM-dd" })} }});");
    }

    /// <summary>A select bound to a Filter field, an option for each value of the enum type (by number): an operator's None is
    /// the empty option, a column's enum has an empty option before its values.</summary>
    void WriteSelect(string model, Type type, bool isOperator)
    {
        using (Element("select", ("v-model", model)))
        {
            if (!isOperator)
                Option(value: "");
            foreach (Enum value in Enum.GetValues(type))
                Option(value: Convert.ToInt32(value).ToString(), text: isOperator && Convert.ToInt32(value) == 0 ? "" : Strings.GetPropertyValue(value.ToString()));
        }
    }

    protected override async Task InnerPost()
    {
        var form = await Request.ReadFormAsync();
        if (form.ContainsKey(nameof(Term)))
            (Term, Skip) = (form[nameof(Term)], 0);
        else if (form.ContainsKey(nameof(Filters)))
            // As NakedTable30: a value that is no number or date is left out rather than refused.
            (Filters, Skip) = (JsonConvert.DeserializeObject<Dictionary<Guid, Filter>>(form[nameof(Filters)], new JsonSerializerSettings
                { Error = (_, args) => args.ErrorContext.Handled = args.ErrorContext.Error is JsonReaderException }), 0);
        else
        {
            await base.InnerPost();
            return;
        }
        Response.Redirect(ToUrl());
    }
}
