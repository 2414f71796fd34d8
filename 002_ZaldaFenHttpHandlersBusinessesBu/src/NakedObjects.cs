using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// A list page whose columns are its public methods <c>X[] GetName(Row[] rows)</c>, one value a row.
/// Each layer of the chain works on a Context (the rows as an Array, the columns, the Total) in
/// InnerGet4 and hands it to its base; this root writes the table.
/// </summary>
internal abstract class NakedObjects : BusinessTemplateWithTimezone
{
    /// <summary>How many rows the pages before this one hold.</summary>
    [InheritedProtoMember(240)] public int Skip;

    public sealed class DefaultAttribute : Attribute;
    public sealed class CenterAttribute : Attribute;
    public sealed class RightAttribute : Attribute;
    public sealed class BoldAttribute : Attribute;
    public sealed class MinWidthAttribute : Attribute;
    public sealed class WhitespaceNoWrapAttribute : Attribute;

    /// <summary>The identity of a page or a column.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class GuidAttribute(string value) : Attribute
    {
        public Guid Value { get; } = new(value);
    }

    /// <summary>Columns are shown in ascending priority, then in the order of their methods.</summary>
    public sealed class PriorityAttribute(int value) : Attribute
    {
        public int Value { get; } = value;
    }

    public sealed class Total
    {
        public int Value;
    }

    /// <summary>What the layers of a list page hand each other, one value a type.</summary>
    public sealed class Context
    {
        readonly Dictionary<Type, object> values = new();

        public T Get<T>() => values.TryGetValue(typeof(T), out var value) ? (T)value : default;

        public void Set<T>(T value) => values[typeof(T)] = value;
    }

    public sealed class Column(object page, MethodInfo method)
    {
        public readonly Attribute[] Attributes = method.GetCustomAttributes().ToArray();
        readonly Dictionary<object, object> cells = new(ReferenceEqualityComparer.Instance);

        public string Label => Strings.GetPropertyValue(method.Name[3..]);
        public string MergeTag => method.Name[3..];
        public int Priority => Attributes.OfType<PriorityAttribute>().SingleOrDefault()?.Value ?? 0;
        public bool IsDefault => Attributes.OfType<DefaultAttribute>().Any();
        public Guid? Key => Attributes.OfType<GuidAttribute>().SingleOrDefault()?.Value;
        /// <summary>The type of the column's values.</summary>
        public Type Type => method.ReturnType.GetElementType();
        public bool CanConvertToPlainText => !typeof(BusinessTemplate).IsAssignableFrom(method.ReturnType.GetElementType());

        /// <summary>Works out the values of these rows, once, by calling the column's method.</summary>
        public void EnsureCells(Array rows)
        {
            var missing = rows.Cast<object>().Where(x => !cells.ContainsKey(x)).ToArray();
            if (missing.Length == 0) return;
            var argument = Array.CreateInstance(method.GetParameters()[0].ParameterType.GetElementType(), missing.Length);
            Array.Copy(missing, argument, missing.Length);
            var values = (Array)method.Invoke(page, [argument]);
            for (var i = 0; i < missing.Length; i++)
                cells[missing[i]] = values.GetValue(i);
        }

        public object GetValue(object row) => cells[row];

        public string GetValueAsPlainText(object row) => GetValue(row) switch
        {
            null => "",
            DateTime date => date.ToLocalShortDisplayString(),
            decimal number => number.ToNumberString(),
            Tuple<decimal, TwoAccountsWebdotNet.Model.Currency> amount => amount.Item1.ToCurrencyString(amount.Item2),
            Tuple<int, BusinessTemplate> count => count.Item1.ToString(),
            Tuple<decimal, BusinessTemplate> qty => qty.Item1.ToNumberString(),
            Tuple<decimal, TwoAccountsWebdotNet.Model.Currency, BusinessTemplate> amount => amount.Item1.ToCurrencyString(amount.Item2),
            bool flag => flag ? "✓" : "",
            TwoAccountsWebdotNet.Model.NamedObject named => named.NameWithCode,
            var value => value.ToString(),
        };
    }

    /// <summary>The names of the page's Title attribute, else of its class, in words.</summary>
    internal override string GetTitle() =>
        string.Join(" — ", (GetType().GetCustomAttribute<TwoAccountsWebdotNet.Attributes.TitleAttribute>()?.Names ?? [GetType().Name]).Select(Strings.GetPropertyValue));

    /// <summary>The page's columns: its public methods that take the rows and give a value for each.</summary>
    internal virtual Column[] GetColumns() => GetType().GetMethods()
        .Where(x => x.Name.StartsWith("Get") && x.ReturnType.IsArray && x.GetParameters() is [{ ParameterType.IsArray: true }])
        .Select(x => new Column(this, x))
        .OrderBy(x => x.Priority)
        .ToArray();

    protected override void InnerGet3()
    {
        var context = new Context();
        context.Set(GetColumns());
        InnerGet4(context);
    }

    protected virtual void InnerGet4(Context context)
    {
        var rows = context.Get<Array>() ?? Array.Empty<object>();
        var columns = context.Get<Column[]>().Where(x => x.IsDefault).ToArray();
        OnHeaderSection(context);
        using (Table(@class: "table"))
        {
            using (Tr())
                foreach (var column in columns)
                    using (Th(@class: column.CanConvertToPlainText ? null : "print:hidden"))
                        OnColumnHeader(column);
            foreach (var column in columns)
                column.EnsureCells(rows);
            foreach (var row in rows)
                using (Tr())
                    foreach (var column in columns)
                        using (Td(style: GetStyle(column)))
                            WriteCell(column, row);
            OnFooterSection(context, columns, rows);
        }
        OnFooterEndSection(context);
    }

    /// <summary>Writes above the table.</summary>
    protected virtual void OnHeaderSection(Context context)
    {
    }

    protected virtual void OnColumnHeader(Column column) => Write(WebUtility.HtmlEncode(column.Label));

    /// <summary>Writes the last rows of the table.</summary>
    protected virtual void OnFooterSection(Context context, Column[] columns, Array rows)
    {
    }

    /// <summary>Writes below the table.</summary>
    protected virtual void OnFooterEndSection(Context context)
    {
    }

    static string GetStyle(Column column)
    {
        var style = string.Concat(column.Attributes.Select(x => x switch
        {
            RightAttribute => "text-align: right;",
            CenterAttribute => "text-align: center;",
            BoldAttribute => "font-weight: bold;",
            MinWidthAttribute => "min-width: 100px;",
            WhitespaceNoWrapAttribute => "white-space: nowrap;",
            _ => "",
        }));
        return style.Length > 0 ? style : null;
    }

    protected virtual void WriteCell(Column column, object row)
    {
        if (column.GetValue(row) is BusinessTemplate page)
            using (A(page.ToUrl()))
                Write(column.Label);
        else if (column.GetValue(row) is Tuple<int, BusinessTemplate> count)
            using (A(count.Item2.ToUrl()))
                Write(count.Item1.ToString());
        // A figure with the page that adds it up (a quantity, an amount) links to that page.
        else if (column.GetValue(row) is System.Runtime.CompilerServices.ITuple { Length: > 1 } figure && figure[figure.Length - 1] is BusinessTemplate link)
            using (A(link.ToUrl()))
                Write(WebUtility.HtmlEncode(column.GetValueAsPlainText(row)));
        else
            Write(WebUtility.HtmlEncode(column.GetValueAsPlainText(row)));
    }
}
