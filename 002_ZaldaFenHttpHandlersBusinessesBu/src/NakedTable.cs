/*
 * Builds the column list for a data table of rows of type T by reflecting over the table's own
 * public methods and by adding one column per user-defined field placed on the table. GetColumns
 * picks each public instance method whose name starts with "Get", takes exactly a T[] and returns
 * an array, then asks GetColumn to map the array's element type, or failing that each public field
 * of the element type, to a column kind. GetCustomFieldColumns reads the field definitions for
 * FileID and points each new column at one of the private value readers below, passing the field's
 * key through MethodParameter. Each reader returns one value per row, in row order.
 */
#nullable enable
using System.Reflection;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

internal abstract class NakedTable<T> : NakedTable2<T>
{
    internal Column[] GetColumns()
    {
        var columns = new List<Column>();

        // OrderBy sorts false before true, so methods declared on base types come first and those
        // declared on the concrete table type come last. The sort is stable, so within each group
        // the order GetMethods returned is kept.
        foreach (var method in this.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).OrderBy(x => x.DeclaringType == this.GetType()))
        {
            // Non-public members are already excluded by the binding flags, so GetColumns and the
            // private value readers never reach this test. GetType passes it but has no parameters
            // and is dropped at the next check.
            if (method.Name.StartsWith("Get") == false)
            {
                continue;
            }

            var parameters = method.GetParameters();
            // Only single-argument methods qualify. GetCustomFieldColumns, for example, is public
            // and starts with "Get" but takes a Type, so it fails the row-type test.
            if (parameters.Length != 1)
            {
                continue;
            }

            var rowType = typeof(T).MakeArrayType();
            // The parameter type must equal T[] exactly. A method taking object[] or an array of a
            // base type is skipped.
            if (parameters[0].ParameterType != rowType)
            {
                continue;
            }

            // The array's element type is what GetColumn maps to a column, so a method returning a
            // single value is skipped.
            if (method.ReturnType.IsArray == false)
            {
                continue;
            }

            // A null field means the whole element type is tried first. For example, a method
            // returning string[] yields one StringColumn, and its fields are not examined.
            var column = this.GetColumn(method, null);

            if (column != null)
            {
                columns.Add(column);
                continue;
            }

            // The element type's public fields are tried one by one, each becoming its own column
            // if its type is recognised. A method returning an array of a type with a decimal and
            // a string field gives two columns. If no field matches, the method adds nothing.
            // Instance fields only: static ones (bool's TrueString, FalseString) made columns of the same value in every row.
            foreach (var field in method.ReturnType.GetElementType()!.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                column = this.GetColumn(method, field);
                if (column != null)
                {
                    columns.Add(column);
                }
            }
        }

        return columns.ToArray();
    }

    /// <summary>
    /// Maps a type to a column by exact type equality, so DateTime and DateTime? are separate
    /// cases. A null result tells GetColumns to fall back to the element's fields, or to skip the
    /// field.
    /// </summary>
    private Column? GetColumn(MethodInfo method, FieldInfo? field)
    {
        var attributes = method.GetCustomAttributes().ToArray();

        var type = method.ReturnType.GetElementType()!;
        var reference = method.GetCustomAttribute<ReferenceAttribute>() != null;
        var bold = method.GetCustomAttribute<BoldAttribute>() != null;
        var noSum = method.GetCustomAttribute<NoSumAttribute>() != null;
        var futureDate = method.GetCustomAttribute<FutureDateAttribute>() != null;
        var percentage = method.GetCustomAttribute<PercentageAttribute>() != null;

        // When a field is given, the attributes, type, bold and no-sum flags come from the field.
        // The reference, future-date and percentage flags are still taken from the method.
        if (field is not null)
        {
            attributes = field.GetCustomAttributes().ToArray();
            type = field.FieldType;
            bold = field.GetCustomAttribute<BoldAttribute>() != null;
            noSum = field.GetCustomAttribute<NoSumAttribute>() != null;
        }

        if (type == typeof(DateTime))
        {
            return new DateColumn { Attributes = attributes, HasEmphasisIfFutureDate = futureDate, MethodInfo = method, FieldInfo = field };
        }

        if (type == typeof(DateTime?))
        {
            return new NullableDateColumn { Attributes = attributes, MethodInfo = method, FieldInfo = field };
        }

        if (type == typeof(byte[]))
        {
            return new CheckboxColumn { Attributes = attributes, MethodInfo = method, FieldInfo = field };
        }

        if (type == typeof(string))
        {
            return new StringColumn { Attributes = attributes, IsReference = reference, MethodInfo = method, FieldInfo = field };
        }

        if (type == typeof(Tuple<string, string>))
        {
            return new StringStringColumn { Attributes = attributes, IsReference = reference, MethodInfo = method, FieldInfo = field };
        }

        if (type == typeof(Tuple<string, BusinessTemplate, string>))
        {
            return new StringWithButtonColumn { Attributes = attributes, IsReference = reference, MethodInfo = method, FieldInfo = field };
        }

        if (type == typeof(decimal))
        {
            return new DecimalColumn { Attributes = attributes, IsPercentage = percentage, IsNoSum = noSum, IsBold = bold, MethodInfo = method, FieldInfo = field };
        }

        if (type == typeof(decimal?))
        {
            return new NullableDecimalColumn { Attributes = attributes, IsNoSum = noSum, IsBold = bold, MethodInfo = method, FieldInfo = field };
        }

        if (type == typeof(int?))
        {
            return new NumberColumn { Attributes = attributes, IsNoSum = noSum, IsBold = bold, MethodInfo = method, FieldInfo = field };
        }

        // A long? element becomes an image column only for a method named GetImages. That column
        // carries only the MethodInfo, with no attributes or field.
        if (type == typeof(long?) && method.Name == "GetImages")
        {
            return new ImageColumn { MethodInfo = method };
        }

        if (type == typeof(Tuple<decimal, Currency>))
        {
            return new CurrencyAmountColumn { Attributes = attributes, IsNoSum = noSum, IsBold = bold, MethodInfo = method, FieldInfo = field };
        }

        if (type == typeof(Tuple<Tuple<decimal, Currency>, Tuple<decimal, Currency>>))
        {
            return new MultiCurrencyAmountColumn { Attributes = attributes, IsNoSum = noSum, IsBold = bold, MethodInfo = method, FieldInfo = field };
        }

        if (type == typeof(Tuple<decimal, BusinessTemplate>))
        {
            return new DecimalWithHyperlinkColumn { Attributes = attributes, IsNoSum = noSum, IsBold = bold, MethodInfo = method, FieldInfo = field };
        }

        if (type == typeof(Tuple<decimal, Currency, BusinessTemplate>))
        {
            return new CurrencyAmountWithHyperlinkColumn { Attributes = attributes, IsNoSum = noSum, IsBold = bold, MethodInfo = method, FieldInfo = field };
        }

        if (type == typeof(Tuple<int, BusinessTemplate>))
        {
            return new NumberWithHyperlinkColumn { Attributes = attributes, IsNoSum = noSum, IsBold = bold, MethodInfo = method, FieldInfo = field };
        }

        // A BusinessTemplate element becomes an edit or view column only for GetEdit or GetView.
        // Any other method name falls through to the remaining checks, which do not match it, so
        // the result is null.
        if (type == typeof(BusinessTemplate))
        {
            if (method.Name == "GetEdit")
            {
                return new EditColumn { MethodInfo = method };
            }

            if (method.Name == "GetView")
            {
                return new ViewColumn { MethodInfo = method };
            }
        }

        // Matches any enum type, so every enum-typed element or field gets an EnumColumn.
        if (type.IsEnum)
        {
            return new EnumColumn { Attributes = attributes, MethodInfo = method, FieldInfo = field };
        }

        // A bool element is only used for a method named GetAttachments. Other bool elements or
        // fields produce no column.
        if (type == typeof(bool) && method.Name == "GetAttachments")
        {
            return new AttachmentColumn { MethodInfo = method };
        }

        return null;
    }

    /// <summary>
    /// The type must carry the model GuidAttribute, because its Value is what field placements are
    /// matched against. The null-forgiving operator only silences the compiler warning. The value
    /// readers are looked up on NakedTable&lt;T&gt; rather than on GetType() because they are
    /// private here, and GetMethod does not return private members declared on a base class.
    /// </summary>
    public Column[] GetCustomFieldColumns(Type type)
    {
        var guidAttribute = new GuidAttribute(type.GetCustomAttribute<System.Runtime.InteropServices.GuidAttribute>()!.Value);
        var tableType = typeof(NakedTable<T>);

        var columns = new List<Column>();

        // The readers cast every row to ICustomFields, so custom-field columns are only built when
        // T implements it. Otherwise the result is empty.
        if (typeof(T).IsAssignableTo(typeof(ICustomFields)))
        {
            // Each field kind is fetched separately from the same data, keeping only fields whose
            // Placement exists and contains this table's guid value. Columns are then added in
            // kind order: text, date, multiple-value, checkbox, number, classic.
            var textCustomFields = ApplicationData.Get(FileID).OfType<TextCustomField>().Where(x => x.Placement != null && x.Placement.Contains(guidAttribute.Value)).ToArray();
            var dateCustomFields = ApplicationData.Get(FileID).OfType<DateCustomField>().Where(x => x.Placement != null && x.Placement.Contains(guidAttribute.Value)).ToArray();
            var multipleValueCustomFields = ApplicationData.Get(FileID).OfType<MultipleValueCustomField>().Where(x => x.Placement != null && x.Placement.Contains(guidAttribute.Value)).ToArray();
            var checkboxCustomFields = ApplicationData.Get(FileID).OfType<CheckboxCustomField>().Where(x => x.Placement != null && x.Placement.Contains(guidAttribute.Value)).ToArray();
            var numberCustomFields = ApplicationData.Get(FileID).OfType<NumberCustomField>().Where(x => x.Placement != null && x.Placement.Contains(guidAttribute.Value)).ToArray();
            var classicCustomFields = ApplicationData.Get(FileID).OfType<CustomField>().Where(x => x.Placement != null && x.Placement.Contains(guidAttribute.Value)).ToArray();

            foreach (var customField in textCustomFields)
            {
                // Each column gets the field's key as a GuidAttribute and its display name as a
                // NameAttribute. MethodParameter carries the same key as a Guid, matching the
                // reader's second parameter.
                var attributes = new List<Attribute>();
                attributes.Add(new GuidAttribute(customField.Key.ToString()));
                attributes.Add(new NameAttribute(customField.Name));
                columns.Add(new StringColumn
                    { Attributes = attributes.ToArray(), MethodInfo = tableType.GetMethod("GetStringCustomFieldValues", BindingFlags.Instance | BindingFlags.NonPublic)!, MethodParameter = customField.Key });
            }

            foreach (var customField in dateCustomFields)
            {
                var attributes = new List<Attribute>();
                attributes.Add(new GuidAttribute(customField.Key.ToString()));
                attributes.Add(new NameAttribute(customField.Name));
                columns.Add(new NullableDateColumn
                    { Attributes = attributes.ToArray(), MethodInfo = tableType.GetMethod("GetDateCustomFieldValues", BindingFlags.Instance | BindingFlags.NonPublic)!, MethodParameter = customField.Key });
            }

            foreach (var customField in multipleValueCustomFields)
            {
                var attributes = new List<Attribute>();
                attributes.Add(new GuidAttribute(customField.Key.ToString()));
                attributes.Add(new NameAttribute(customField.Name));
                columns.Add(new StringColumn
                    { Attributes = attributes.ToArray(), MethodInfo = tableType.GetMethod("GetMultipleValueCustomFieldValues", BindingFlags.Instance | BindingFlags.NonPublic)!, MethodParameter = customField.Key });
            }

            foreach (var customField in checkboxCustomFields)
            {
                var attributes = new List<Attribute>();
                attributes.Add(new GuidAttribute(customField.Key.ToString()));
                attributes.Add(new NameAttribute(customField.Name));
                // Checkbox fields are shown as text columns, because their reader returns strings
                // rather than booleans.
                columns.Add(new StringColumn
                    { Attributes = attributes.ToArray(), MethodInfo = tableType.GetMethod("GetCheckboxCustomFieldValues", BindingFlags.Instance | BindingFlags.NonPublic)!, MethodParameter = customField.Key });
            }

            foreach (var customField in numberCustomFields)
            {
                var attributes = new List<Attribute>();
                attributes.Add(new GuidAttribute(customField.Key.ToString()));
                attributes.Add(new NameAttribute(customField.Name));
                // For number fields, HideTotalAmount on the field definition becomes the column's
                // IsNoSum flag.
                columns.Add(new NullableDecimalColumn
                    { Attributes = attributes.ToArray(), IsNoSum = customField.HideTotalAmount, MethodInfo = tableType.GetMethod("GetNumberCustomFieldValues", BindingFlags.Instance | BindingFlags.NonPublic)!, MethodParameter = customField.Key });
            }

            foreach (var customField in classicCustomFields)
            {
                var attributes = new List<Attribute>();
                attributes.Add(new GuidAttribute(customField.Key.ToString()));
                attributes.Add(new NameAttribute(customField.Name));
                columns.Add(new StringColumn
                    { Attributes = attributes.ToArray(), MethodInfo = tableType.GetMethod("GetClassicCustomFieldValues", BindingFlags.Instance | BindingFlags.NonPublic)!, MethodParameter = customField.Key});
            }
        }

        return columns.ToArray();
    }

    /// <summary>
    /// Returns one string per row, never null. A row with no CustomFields, no Booleans, or no entry
    /// for the key gets false.ToString(), which is "False".
    /// </summary>
    private string?[] GetCheckboxCustomFieldValues(T[] rows, Guid key)
    {
        var result = new List<string?>();

        // Cast throws for a row that does not implement ICustomFields. GetCustomFieldColumns only
        // creates these columns when T is assignable to it. Every branch adds exactly one entry,
        // so result index i always belongs to rows[i].
        foreach (var row in rows.Cast<ICustomFields>())
        {
            if (row.CustomFields?.Booleans != null && row.CustomFields.Booleans.TryGetValue(key, out var value))
            {
                result.Add(value.ToString());
            }
            else
            {
                result.Add(false.ToString());
            }
        }

        return result.ToArray();
    }

    private DateTime?[] GetDateCustomFieldValues(T[] rows, Guid key)
    {
        var result = new List<DateTime?>();

        foreach (var row in rows.Cast<ICustomFields>())
        {
            // The null-conditional operator sends a row whose CustomFields is null to the else
            // branch instead of throwing.
            if (row.CustomFields?.Dates != null && row.CustomFields.Dates.TryGetValue(key, out var value))
            {
                result.Add(value);
            }
            else
            {
                // A null entry marks a missing date, which is why the column built for this reader
                // is a NullableDateColumn.
                result.Add(null);
            }
        }

        return result.ToArray();
    }

    private string?[] GetStringCustomFieldValues(T[] rows, Guid key)
    {
        var result = new List<string?>();

        foreach (var row in rows.Cast<ICustomFields>())
        {
            if (row.CustomFields?.Strings != null && row.CustomFields.Strings.TryGetValue(key, out var value))
            {
                result.Add(value);
            }
            else
            {
                result.Add(null);
            }
        }

        return result.ToArray();
    }

    private string?[] GetMultipleValueCustomFieldValues(T[] rows, Guid key)
    {
        var result = new List<string?>();

        foreach (var row in rows.Cast<ICustomFields>())
        {
            if (row.CustomFields?.StringArrays != null && row.CustomFields.StringArrays.TryGetValue(key, out var value))
            {
                // Stored values are joined with a comma and a space, so ["Red","Blue"] becomes
                // "Red, Blue". A stored empty array gives "" rather than null.
                result.Add(string.Join(", ", value));
            }
            else
            {
                result.Add(null);
            }
        }

        return result.ToArray();
    }

    private decimal?[] GetNumberCustomFieldValues(T[] rows, Guid key)
    {
        var result = new List<decimal?>();

        foreach (var row in rows.Cast<ICustomFields>())
        {
            if (row.CustomFields?.Decimals != null && row.CustomFields.Decimals.TryGetValue(key, out var value))
            {
                result.Add(value);
            }
            else
            {
                // Missing numbers are null rather than zero, so the column can leave the cell
                // empty.
                result.Add(null);
            }
        }

        return result.ToArray();
    }

    private string?[] GetClassicCustomFieldValues(T[] rows, Guid key)
    {
        var result = new List<string?>();

        foreach (var row in rows.Cast<ICustomFields>())
        {
            // Classic values are read from the row's own ClassicCustomFields dictionary, not from
            // CustomFields like the other kinds.
            if (row.ClassicCustomFields != null && row.ClassicCustomFields.TryGetValue(key, out var value))
            {
                result.Add(value);
            }
            else
            {
                result.Add(null);
            }
        }

        return result.ToArray();
    }
}
