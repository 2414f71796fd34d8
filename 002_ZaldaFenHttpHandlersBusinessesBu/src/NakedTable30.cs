using Microsoft.AspNetCore.Http;
using HttpFramework;
using Newtonsoft.Json;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;
using HttpFramework.Html;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

abstract class NakedTable30<T>: NakedTable29<T>
{
    [InheritedProtoMember(230)]
    public string Term;
    [InheritedProtoMember(231)]
    public bool AdvancedSearch;
    [InheritedProtoMember(232)]
    public Dictionary<Guid, Filter> Filters;

    protected override void InnerGet3()
    {
        if (AdvancedSearch)
        {
            CustomInnerGet();

            if (Filters is not null)
            {
                var activeFilters = Filters.Where(x => x.Value.IsActive()).ToDictionary(x => x.Key, x => x.Value);
                var columns = Columns.Where(x => x.GetKey() is not null && activeFilters.ContainsKey((Guid)x.GetKey())).ToArray();
                EnsureCells(columns, Rows);
                var filteredRows = new List<T>();

                foreach (var row in Rows)
                    if (columns.All(x => activeFilters[(Guid)x.GetKey()].IsMatch(x.GetAdvancedSearchRowValue(row))))
                        filteredRows.Add(row);

                Rows = filteredRows.ToArray();
            }
        }
        else if (!string.IsNullOrWhiteSpace(Term))
        {
            EnsureCells(Columns, Rows);
            var filters = Term.Split(' ').Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            var filteredRows = new List<T>();

            foreach (var row in Rows)
            {
                var d = string.Join(' ', Columns.Where(x => x.CanCopyToClipboard()).Select(x => x.GetRowValueAsPlainText(row)));

                if (filters.All(x => d.IndexOf(x, StringComparison.OrdinalIgnoreCase) != -1))
                    filteredRows.Add(row);
            }

            var excluded = Rows.Length - filteredRows.Count;

            if (excluded > 0)
                OnAfterHeader.Add(() => WriteExcludedNotice(excluded));

            Rows = filteredRows.ToArray();
        }

        OnHeaderEndSection = WriteHeaderEndSection;

        // By id: the script below marks "#markContainer td", and a lone string would be a class.
        using (Div(id: "markContainer"))
            base.InnerGet3();

        if (string.IsNullOrWhiteSpace(Term))
            return;

        Script("resources/mark/mark-min.js");
        using (Script(encode: false))
        {
            if (!string.IsNullOrWhiteSpace(Term))
            {
                Write($"var instance = new Mark(\"#markContainer td\");");
                Write($"instance.mark({Term.EncodeJsString()});");
            }
        }
    }

    protected sealed override async Task InnerPost()
    {
        if (Request.HasFormContentType)
        {
            var form = await Request.ReadFormAsync();

            if (form.ContainsKey(nameof(Term)))
            {
                Term = form[nameof(Term)];
                Skip = 0;
                Response.Redirect(ToUrl());
                return;
            }
            else if (form.ContainsKey(nameof(Filters)))
            {
                var filters = form[nameof(Filters)];
                Filters = JsonConvert.DeserializeObject<Dictionary<Guid, Filter>>(filters, new JsonSerializerSettings { Error = (sender, args) => {
                    if (args.ErrorContext.Error is JsonReaderException)
                        args.ErrorContext.Handled = true;
                }});
                Response.Redirect(ToUrl());
                return;
            }
        }

        await InnerPost2();
    }

    protected virtual Task InnerPost2()
    {
        return Task.CompletedTask;
    }

    void WriteExcludedNotice(int excluded)
    {
        using (Div(css: "bg-yellow-50 p-4 border border-t-0", style: "font-size: 12px"))
        {
            Write($"&nbsp;&nbsp;");
            var copy = (NakedTable30<T>)MemberwiseClone();
            copy.Skip = 0;
            copy.Term = null;

            using (A(href: copy.ToUrl(), css: "font-bold"))
                Write($"<b>Search result. &nbsp;&nbsp;</b>{TwoAccountsWebdotNet.Globalization.Strings.Undo}");
        }
    }

    void WriteHeaderEndSection()
    {
        if (AdvancedSearch)
            return;

        using (var f = Form(action: ToUrl(), @class: "flex items-center"))
        {
            var copy = (NakedTable30<T>)MemberwiseClone();
            copy.AdvancedSearch = true;
            using (A(copy.ToUrl(), style: "color: #999; font-size: 11px; white-space: nowrap"))
                Write(TwoAccountsWebdotNet.Globalization.Strings.AdvancedSearch);

            Write("&nbsp;&nbsp;&nbsp;");
            InputText(css: "form-control input-sm", placeholder: TwoAccountsWebdotNet.Globalization.Strings.Search, name: nameof(Term), value: Term);

            Write("&nbsp;");
            using (DefaultButton3())
                Write(TwoAccountsWebdotNet.Globalization.Strings.Search);
        }
    }

    void CustomInnerGet()
    {
        using (Div("v-model-form", css: "mb-4 print:hidden"))
        {
            using (Panel("p-6"))
            {
                using (Div(css: "flex justify-between space-x-8 rtl:space-x-reverse"))
                using (Div(css: "flex items-center space-x-6 rtl:space-x-reverse"))
                using (Header())
                    Write(TwoAccountsWebdotNet.Globalization.Strings.AdvancedSearch);
            }

            using (Div(css: "p-8 bg-neutral-50 border border-y-0 box-shadow-inset dark:bg-slate-700 dark:border-slate-600"))
            {
                foreach (var x in Columns)
                {
                    if (x.GetKey() is not null)
                    {
                        using (Div(css: "mb-4"))
                        {
                            using (Label(style: "font-size: 12px"))
                                Write(x.GetLabel());

                            var type = x.GetAdvancedSearchRowValueType();

                            if (type == typeof(string))
                            {
                                using (Div(css: "flex gap-2"))
                                {
                                    VSelect(x.GetKey().Value, nameof(Filter.StringFilter));
                                    InputText(css: "form-control input-sm", style: "width: 200px", v_if: $"filters['{x.GetKey()}'].{nameof(Filter.StringFilter)} == 1 || filters['{x.GetKey()}'].{nameof(Filter.StringFilter)} == 2", v_model: $"filters['{x.GetKey()}'].{nameof(Filter.Text)}");
                                }
                            }
                            else if (type == typeof(decimal))
                            {
                                using (Div(css: "flex gap-2"))
                                {
                                    VSelect(x.GetKey().Value, nameof(Filter.DecimalFilter));
                                    InputText(css: "form-control input-sm", style: "width: 100px", v_if: $"filters['{x.GetKey()}'].{nameof(Filter.DecimalFilter)} == 2", v_model: $"filters['{x.GetKey()}'].{nameof(Filter.MinDecimal)}");
                                    InputText(css: "form-control input-sm", style: "width: 100px", v_if: $"filters['{x.GetKey()}'].{nameof(Filter.DecimalFilter)} == 1", v_model: $"filters['{x.GetKey()}'].{nameof(Filter.MaxDecimal)}");
                                }
                            }
                            else if (type == typeof(int))
                            {
                                using (Div(css: "flex gap-2"))
                                {
                                    VSelect(x.GetKey().Value, nameof(Filter.NumberFilter));
                                    InputText(css: "form-control input-sm", style: "width: 100px", v_if: $"filters['{x.GetKey()}'].{nameof(Filter.NumberFilter)} == 2", v_model: $"filters['{x.GetKey()}'].{nameof(Filter.MinNumber)}");
                                    InputText(css: "form-control input-sm", style: "width: 100px", v_if: $"filters['{x.GetKey()}'].{nameof(Filter.NumberFilter)} == 1", v_model: $"filters['{x.GetKey()}'].{nameof(Filter.MaxNumber)}");
                                }
                            }
                            else if (type == typeof(DateTime))
                            {
                                using (Div(css: "flex gap-2"))
                                {
                                    VSelect(x.GetKey().Value, nameof(Filter.DateFilter));
                                    VInputDate(fieldName: $"filters['{x.GetKey()}'].{nameof(Filter.MinDate)}", v_if: $"filters['{x.GetKey()}'].{nameof(Filter.DateFilter)} == 1 || filters['{x.GetKey()}'].{nameof(Filter.DateFilter)} == 4 || filters['{x.GetKey()}'].{nameof(Filter.DateFilter)} == 5");
                                    VInputDate(fieldName: $"filters['{x.GetKey()}'].{nameof(Filter.MaxDate)}", v_if: $"filters['{x.GetKey()}'].{nameof(Filter.DateFilter)} == 1 || filters['{x.GetKey()}'].{nameof(Filter.DateFilter)} == 2 || filters['{x.GetKey()}'].{nameof(Filter.DateFilter)} == 3");
                                }
                            }
                            else if (type == typeof(bool))
                            {
                                using (Div(css: "flex gap-2"))
                                {
                                    VSelect(x.GetKey().Value, nameof(Filter.BooleanFilter));
                                }
                            }
                            else if (type.IsEnum)
                            {
                                using (Div())
                                // The selects are bound to app.$data.filters (v-model), whose JSON the form posts.
                                using (Element("select", ("name", $"filters['{x.GetKey()}'].{nameof(Filter.EnumValue)}"), ("v-model", $"filters['{x.GetKey()}'].{nameof(Filter.EnumValue)}"), ("class", "form-control input-sm"), ("style", "width: auto")))
                                {
                                    Option();

                                    foreach (var value in Enum.GetValues(type))
                                    {
                                        var valueString = ((int)value).ToString();
                                        var text = TwoAccountsWebdotNet.Globalization.Strings.GetPropertyValue(value.ToString());
                                        Option(value: valueString, text: text);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            using (Div(css: "p-8 bg-neutral-100 box-shadow-inset border rounded-b-lg"))
            using (var f = Form())
            {
                InputHidden(name: "Filters");
                InputSubmit(css: "btn btn-success", style: "font-weight: bold", value: TwoAccountsWebdotNet.Globalization.Strings.Search, onclick: "document.getElementsByName('Filters')[0].value = JSON.stringify(app.$data.filters)");
                Write("&nbsp;&nbsp;");
                var copy = (NakedTable30<T>)MemberwiseClone();
                copy.AdvancedSearch = false;

                using (A(copy.ToUrl(), css: "btn btn-default", style: "font-weight: bold"))
                    Write(TwoAccountsWebdotNet.Globalization.Strings.Cancel);
            }
        }

        Script($"resources/vue/vue.js?v={typeof(Template).Assembly.GetName().Version.ToString()}");
        Script($"resources/datepicker/date-picker.js?v={typeof(Template).Assembly.GetName().Version.ToString()}");
        Link("stylesheet", "text/css", $"resources/datepicker/date-picker.css?{typeof(Template).Assembly.GetName().Version.ToString()}");

        using (Style())
        {
            Write(".mx-datepicker { width: 120px }");
            Write(".mx-input { font-size: 12px; height: 30px; border-radius: 3px }");
        }

        using (Script(encode: false))
        {
            var filters = Filters ?? new Dictionary<Guid, Filter>();

            foreach (var x in Columns)
            {
                Guid? key = x.GetKey();

                if (key is not null && !filters.ContainsKey((Guid)key))
                    filters.Add((Guid)key, new Filter());
            }

            var filtersString = JsonConvert.SerializeObject(new { filters = filters }, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
            Write($"app = new Vue({{ el: \"#v-model-form\", data: {filtersString} }})");
        }
    }

    void VInputDate(string fieldName, string v_if)
    {
        string format = "";
        var dateParts = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.ToLowerInvariant().Where(x => x == 'd' || x == 'm' || x == 'y').GroupBy(x => x);

        if (dateParts.Count() != 3)
        {
            format = "yyyy-mm-dd";
        }
        else
        {
            var list = new List<string>();

            foreach (var g in dateParts)
            {
                if (g.Key == 'y')
                    list.Add("YYYY");
                else if (g.Key == 'm')
                    list.Add("M");
                else if (g.Key == 'd')
                    list.Add("D");
            }

            string sep = " ";
            var shortDatePattern = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;

            if (shortDatePattern.Contains('/'))
                sep = "/";
            else if (shortDatePattern.Contains('-'))
                sep = "-";
            else if (shortDatePattern.Contains('.'))
                sep = ".";

            format = string.Join(sep, list.ToArray());
        }

        using (Div())
            Write($"<date-picker v-if=\"{v_if}\" v-model=\"{fieldName}\" :lang=\"{{ formatLocale: {{ firstDayOfWeek: {((int)Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek).ToString()} }} }}\" partial-update=\"true\" type=\"date\" value-type=\"YYYY-M-D\" format=\"{format}\"></date-picker>");
    }

    void VSelect(Guid key, string field)
    {
        using (Element("select", ("name", $"filters['{key}'].{field}"), ("v-model", $"filters['{key}'].{field}"), ("class", "form-control input-sm"), ("style", "width: auto")))
        {
            foreach (var value in Enum.GetValues(typeof(Filter).GetField(field).FieldType))
            {
                var valueInt = (int)value;

                if (valueInt == 0)
                    Option(value: valueInt.ToString());
                else
                {
                    var valueString = valueInt.ToString();
                    var text = TwoAccountsWebdotNet.Globalization.Strings.GetPropertyValue(value.ToString());
                    Option(value: valueString, text: text);
                }
            }
        }
    }

    public enum StringOperator { None, Contains, DoesNotContain, IsEmpty, IsNotEmpty }
    public enum DecimalOperator { None, IsLessThan, IsMoreThan, IsNotZero, IsZero }
    public enum NumberOperator { None, IsLessThan, IsMoreThan, IsNotZero, IsZero }
    public enum BooleanOperator { None, IsChecked, IsNotChecked }
    public enum DateOperator { None, IsBetween, IsAfter, IsOnOrAfter, IsBefore, IsBeforeOrOn }

    [ProtoContract()]
    public sealed class Filter
    {
        [ProtoMember(1)]
        public StringOperator StringFilter;

        [ProtoMember(2)]
        public DecimalOperator DecimalFilter;

        [ProtoMember(3)]
        public NumberOperator NumberFilter;

        [ProtoMember(4)]
        public BooleanOperator BooleanFilter;

        [ProtoMember(5)]
        public DateOperator DateFilter;

        [ProtoMember(6)]
        public string Text;

        [ProtoMember(7)]
        public DateTime? MinDate;

        [ProtoMember(8)]
        public DateTime? MaxDate;

        [ProtoMember(9)]
        public decimal? MinDecimal;

        [ProtoMember(10)]
        public decimal? MaxDecimal;

        [ProtoMember(11)]
        public int? MinNumber;

        [ProtoMember(12)]
        public int? MaxNumber;

        [ProtoMember(13)]
        public int? EnumValue;

        public string GetText() => Text ?? string.Empty;
        public DateTime GetMinDate() => MinDate is null ? DateTime.MinValue : (DateTime)MinDate;
        public DateTime GetMaxDate() => MaxDate is null ? DateTime.MaxValue : (DateTime)MaxDate;
        public decimal GetMinDecimal() => MinDecimal ?? decimal.MinValue;
        public decimal GetMaxDecimal() => MaxDecimal ?? decimal.MaxValue;
        public int GetMinNumber() => MinNumber ?? int.MinValue;
        public int GetMaxNumber() => MaxNumber ?? int.MaxValue;

        public bool IsActive()
        {
            if (StringFilter != StringOperator.None) return true;
            if (DecimalFilter != DecimalOperator.None) return true;
            if (DateFilter != DateOperator.None) return true;
            if (BooleanFilter != BooleanOperator.None) return true;
            if (NumberFilter != NumberOperator.None) return true;
            if (EnumValue is not null) return true;
            return false;
        }

        public bool IsMatch(object value)
        {
            if (value is null && StringFilter != StringOperator.None)
                value = string.Empty;

            if (value is string stringField)
            {
                if (StringFilter == StringOperator.Contains && stringField.Contains(GetText(), StringComparison.OrdinalIgnoreCase))
                    return true;
                if (StringFilter == StringOperator.DoesNotContain && !stringField.Contains(GetText(), StringComparison.OrdinalIgnoreCase))
                    return true;
                if (StringFilter == StringOperator.IsEmpty && string.IsNullOrWhiteSpace(stringField))
                    return true;
                if (StringFilter == StringOperator.IsNotEmpty && !string.IsNullOrWhiteSpace(stringField))
                    return true;
            }
            else if (value is DateTime dateField)
            {
                if (DateFilter == DateOperator.IsBetween && dateField >= GetMinDate() && dateField <= GetMaxDate())
                    return true;
                if (DateFilter == DateOperator.IsAfter && dateField > GetMaxDate())
                    return true;
                if (DateFilter == DateOperator.IsOnOrAfter && dateField >= GetMaxDate())
                    return true;
                if (DateFilter == DateOperator.IsBefore && dateField < GetMinDate())
                    return true;
                if (DateFilter == DateOperator.IsBeforeOrOn && dateField <= GetMinDate())
                    return true;
            }
            else if (value is decimal decimalField)
            {
                if (DecimalFilter == DecimalOperator.IsZero && decimalField == 0)
                    return true;
                if (DecimalFilter == DecimalOperator.IsNotZero && decimalField != 0)
                    return true;
                if (DecimalFilter == DecimalOperator.IsLessThan && decimalField < GetMaxDecimal())
                    return true;
                if (DecimalFilter == DecimalOperator.IsMoreThan && decimalField > GetMinDecimal())
                    return true;
            }
            else if (value is int intField)
            {
                if (NumberFilter == NumberOperator.IsZero && intField == 0)
                    return true;
                if (NumberFilter == NumberOperator.IsNotZero && intField != 0)
                    return true;
                if (NumberFilter == NumberOperator.IsLessThan && intField < GetMaxNumber())
                    return true;
                if (NumberFilter == NumberOperator.IsMoreThan && intField > GetMinNumber())
                    return true;
            }
            else if (value is bool boolField)
            {
                if (BooleanFilter == BooleanOperator.IsChecked && boolField)
                    return true;
                if (BooleanFilter == BooleanOperator.IsNotChecked && !boolField)
                    return true;
            }
            else if (value is Enum)
            {
                var enumValue = (int)value;

                if (enumValue == EnumValue.Value)
                    return true;
            }

            return false;
        }
    }
}
