/*
 * Builds table column descriptors for rows of type T by reflecting over the runtime subclass's
 * public instance methods that start with Get, take a T[] and return an array. GetColumn maps each
 * method's element type to one column kind, or, when nothing fits, maps each public instance field
 * of that element type instead. Attributes on the method or field set flags such as bold or
 * no-sum. GetCustomFieldColumns adds columns for custom fields of FileID whose Placement holds a
 * type's GUID, and each of them calls one of the private getters here with the field key as
 * MethodParameter.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
	/// <summary>
	/// Reflection goes through GetType(), so it sees the concrete subclass's Get methods and not
	/// only those declared here.
	/// </summary>
	abstract class NakedTable34<T> : NakedTable33<T>
	{
		/// <summary>
		/// Columns come out in method order: the orderby key is false for inherited methods and
		/// true for the runtime type's own, so inherited methods sort first. The sort is stable, so
		/// each group keeps the order that reflection returned.
		/// </summary>
		internal NakedTable20<T>.Column[] GetColumns()
		{
			var columns = new List<NakedTable20<T>.Column>();

			var methods =
				from x in GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				orderby x.DeclaringType == GetType()
				select x;

			foreach (var method in methods)
			{
				// GetCustomFieldColumns passes this name test but is dropped by the parameter test
				// below; GetColumns is internal, so BindingFlags.Public never returns it.
				if (method.Name.StartsWith("Get") == false) continue;

				var parameters = method.GetParameters();
				if (parameters.Length != 1) continue;

				// The match is exact, so a method taking an array of a base type of T, or an
				// IEnumerable<T>, is not picked up.
				var arrayType = typeof(T).MakeArrayType();
				if (parameters[0].ParameterType != arrayType) continue;
				// GetColumn calls GetElementType on the return type, which would give null for a
				// non-array return.
				if (method.ReturnType.IsArray == false) continue;

				// The whole element type is tried first. For example, Tuple<decimal, Currency>[]
				// yields one CurrencyAmountColumn, but an element type that fits no kind, with a
				// decimal and a string field, yields two columns, one per field.
				var column = GetColumn(method, null);
				if (column != null)
				{
					columns.Add(column);
				}
				else
				{
					var elementType = method.ReturnType.GetElementType();

					// Fields whose type maps to no column are skipped, so an element type with no
					// matching fields adds nothing.
					// Instance fields only: static ones (bool's TrueString, FalseString) made columns of the same value in every row.
					var fields = elementType.GetFields(BindingFlags.Public | BindingFlags.Instance);

					foreach (var field in fields)
					{
						column = GetColumn(method, field);
						if (column != null)
						{
							columns.Add(column);
						}
					}
				}
			}

			return columns.ToArray();
		}

		/// <summary>
		/// Returns null when no kind fits the type. For long?, BusinessTemplate and bool, it also
		/// returns null unless the method has one of the expected names.
		/// </summary>
		private NakedTable20<T>.Column GetColumn(MethodInfo method, FieldInfo field)
		{
			// Holds the method's attributes, which are replaced by the field's attributes when a
			// field is given.
			var attributes = method.GetCustomAttributes().ToArray();

			var type = method.ReturnType.GetElementType();

			// Reference, future-date and percentage flags are read only from the method, even in
			// the field case. Bold and no-sum are read again from the field below, so a method's
			// Bold does not carry over to a field that lacks it.
			var isReference = method.GetCustomAttribute<NakedTable18.ReferenceAttribute>() is not null;
			var isBold = method.GetCustomAttribute<NakedTable18.BoldAttribute>() is not null;
			var isNoSum = method.GetCustomAttribute<NakedTable18.NoSumAttribute>() is not null;
			var hasEmphasisIfFutureDate = method.GetCustomAttribute<NakedTable18.FutureDateAttribute>() is not null;
			var isPercentage = method.GetCustomAttribute<NakedTable18.PercentageAttribute>() is not null;

			if (field is not null)
			{
				attributes = field.GetCustomAttributes().ToArray();

				type = field.FieldType;
				isBold = field.GetCustomAttribute<NakedTable18.BoldAttribute>() is not null;
				isNoSum = field.GetCustomAttribute<NakedTable18.NoSumAttribute>() is not null;
			}

			// Each test compares the type exactly, so at most one branch can match. A nullable
			// enum is not IsEnum and falls through to null.
			if (type == typeof(DateTime))
			{
				return new NakedTable21<T>.DateColumn
				{
					Attributes = attributes,
					HasEmphasisIfFutureDate = hasEmphasisIfFutureDate,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(DateTime?))
			{
				return new NakedTable21<T>.NullableDateColumn
				{
					Attributes = attributes,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(byte[]))
			{
				return new NakedTable25<T>.CheckboxColumn
				{
					Attributes = attributes,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(string))
			{
				return new NakedTable21<T>.StringColumn
				{
					Attributes = attributes,
					IsReference = isReference,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(Tuple<string, string>))
			{
				return new NakedTable21<T>.StringStringColumn
				{
					Attributes = attributes,
					IsReference = isReference,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(Tuple<string, BusinessTemplate, string>))
			{
				return new NakedTable21<T>.StringWithButtonColumn
				{
					Attributes = attributes,
					IsReference = isReference,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(decimal))
			{
				return new NakedTable21<T>.DecimalColumn
				{
					Attributes = attributes,
					IsPercentage = isPercentage,
					IsNoSum = isNoSum,
					IsBold = isBold,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(decimal?))
			{
				return new NakedTable21<T>.NullableDecimalColumn
				{
					Attributes = attributes,
					IsNoSum = isNoSum,
					IsBold = isBold,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(int?))
			{
				return new NakedTable21<T>.NumberColumn
				{
					Attributes = attributes,
					IsNoSum = isNoSum,
					IsBold = isBold,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(long?))
			{
				// Only MethodInfo is set here, so an image column carries no attributes or field,
				// even when it is reached through a field.
				if (method.Name == "GetImages")
				{
					return new NakedTable24<T>.ImageColumn
					{
						MethodInfo = method,
					};
				}
			}
			else if (type == typeof(Tuple<decimal, Currency>))
			{
				return new NakedTable21<T>.CurrencyAmountColumn
				{
					Attributes = attributes,
					IsNoSum = isNoSum,
					IsBold = isBold,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(Tuple<Tuple<decimal, Currency>, Tuple<decimal, Currency>>))
			{
				return new NakedTable21<T>.MultiCurrencyAmountColumn
				{
					Attributes = attributes,
					IsNoSum = isNoSum,
					IsBold = isBold,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(Tuple<decimal, BusinessTemplate>))
			{
				return new NakedTable21<T>.DecimalWithHyperlinkColumn
				{
					Attributes = attributes,
					IsNoSum = isNoSum,
					IsBold = isBold,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(Tuple<decimal, Currency, BusinessTemplate>))
			{
				return new NakedTable21<T>.CurrencyAmountWithHyperlinkColumn
				{
					Attributes = attributes,
					IsNoSum = isNoSum,
					IsBold = isBold,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(Tuple<int, BusinessTemplate>))
			{
				return new NakedTable21<T>.NumberWithHyperlinkColumn
				{
					Attributes = attributes,
					IsNoSum = isNoSum,
					IsBold = isBold,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(BusinessTemplate))
			{
				// A BusinessTemplate element becomes an edit or view column only for these two
				// method names; any other method returns null.
				if (method.Name == "GetEdit")
				{
					return new NakedTable21<T>.EditColumn
					{
						MethodInfo = method,
					};
				}
				else if (method.Name == "GetView")
				{
					return new NakedTable21<T>.ViewColumn
					{
						MethodInfo = method,
					};
				}
			}
			else if (type.IsEnum)
			{
				return new NakedTable21<T>.EnumColumn
				{
					Attributes = attributes,
					MethodInfo = method,
					FieldInfo = field,
				};
			}
			else if (type == typeof(bool))
			{
				// A bool becomes a column only for GetAttachments, so a bool field under any other
				// method produces no column.
				if (method.Name == "GetAttachments")
				{
					return new NakedTable23<T>.AttachmentColumn
					{
						MethodInfo = method,
					};
				}
			}

			return null;
		}

		/// <summary>
		/// The type must carry a GuidAttribute; GetCustomAttribute returns null when it is absent,
		/// and reading Value on that null throws.
		/// </summary>
		public NakedTable20<T>.Column[] GetCustomFieldColumns(Type type)
		{
			var key = type.GetCustomAttribute<GuidAttribute>().Value;

			// The getters are private to this class, and GetMethod with NonPublic does not find
			// private methods declared on a base type, so the lookup uses this class rather than
			// GetType().
			var thisType = typeof(NakedTable34<T>);

			var columns = new List<NakedTable20<T>.Column>();

			// The value getters cast every row to ICustomFields, so when T does not implement it
			// the method returns an empty array.
			if (typeof(T).IsAssignableTo(typeof(ICustomFields)))
			{
				// Each query keeps only fields whose non-null Placement contains this type's key.
				// Output is grouped by kind in this order: text, date, multiple-value, checkbox,
				// number, then CustomField.
				var textCustomFields = ApplicationData.Get(FileID).OfType<TextCustomField>().Where(x => x.Placement is not null && x.Placement.Contains(key)).ToArray();
				var dateCustomFields = ApplicationData.Get(FileID).OfType<DateCustomField>().Where(x => x.Placement is not null && x.Placement.Contains(key)).ToArray();
				var multipleValueCustomFields = ApplicationData.Get(FileID).OfType<MultipleValueCustomField>().Where(x => x.Placement is not null && x.Placement.Contains(key)).ToArray();
				var checkboxCustomFields = ApplicationData.Get(FileID).OfType<CheckboxCustomField>().Where(x => x.Placement is not null && x.Placement.Contains(key)).ToArray();
				var numberCustomFields = ApplicationData.Get(FileID).OfType<NumberCustomField>().Where(x => x.Placement is not null && x.Placement.Contains(key)).ToArray();
				var customFields = ApplicationData.Get(FileID).OfType<CustomField>().Where(x => x.Placement is not null && x.Placement.Contains(key)).ToArray();

				foreach (var textCustomField in textCustomFields)
				{
					// These columns have no member to read attributes from, so the key and display
					// name are supplied as attribute objects.
					var attributes = new List<Attribute>();
					attributes.Add(new NakedTable18.GuidAttribute(textCustomField.Key.ToString()));
					attributes.Add(new NakedTable18.NameAttribute(textCustomField.Name));

					columns.Add(new NakedTable21<T>.StringColumn
					{
						Attributes = attributes.ToArray(),
						MethodInfo = thisType.GetMethod("GetStringCustomFieldValues", BindingFlags.Instance | BindingFlags.NonPublic),
						MethodParameter = textCustomField.Key,
					});
				}
				foreach (var dateCustomField in dateCustomFields)
				{
					var attributes = new List<Attribute>();
					attributes.Add(new NakedTable18.GuidAttribute(dateCustomField.Key.ToString()));
					attributes.Add(new NakedTable18.NameAttribute(dateCustomField.Name));

					columns.Add(new NakedTable21<T>.NullableDateColumn
					{
						Attributes = attributes.ToArray(),
						MethodInfo = thisType.GetMethod("GetDateCustomFieldValues", BindingFlags.Instance | BindingFlags.NonPublic),
						MethodParameter = dateCustomField.Key,
					});
				}
				foreach (var multipleValueCustomField in multipleValueCustomFields)
				{
					var attributes = new List<Attribute>();
					attributes.Add(new NakedTable18.GuidAttribute(multipleValueCustomField.Key.ToString()));
					attributes.Add(new NakedTable18.NameAttribute(multipleValueCustomField.Name));

					columns.Add(new NakedTable21<T>.StringColumn
					{
						Attributes = attributes.ToArray(),
						MethodInfo = thisType.GetMethod("GetMultipleValueCustomFieldValues", BindingFlags.Instance | BindingFlags.NonPublic),
						MethodParameter = multipleValueCustomField.Key,
					});
				}
				foreach (var checkboxCustomField in checkboxCustomFields)
				{
					var attributes = new List<Attribute>();
					attributes.Add(new NakedTable18.GuidAttribute(checkboxCustomField.Key.ToString()));
					attributes.Add(new NakedTable18.NameAttribute(checkboxCustomField.Name));

					// Checkbox values reach the table as the strings produced by bool.ToString, so
					// they use a string column and not CheckboxColumn.
					columns.Add(new NakedTable21<T>.StringColumn
					{
						Attributes = attributes.ToArray(),
						MethodInfo = thisType.GetMethod("GetCheckboxCustomFieldValues", BindingFlags.Instance | BindingFlags.NonPublic),
						MethodParameter = checkboxCustomField.Key,
					});
				}
				foreach (var numberCustomField in numberCustomFields)
				{
					var attributes = new List<Attribute>();
					attributes.Add(new NakedTable18.GuidAttribute(numberCustomField.Key.ToString()));
					attributes.Add(new NakedTable18.NameAttribute(numberCustomField.Name));

					// Whether a number column gets a total comes from the custom field's
					// HideTotalAmount setting.
					columns.Add(new NakedTable21<T>.NullableDecimalColumn
					{
						Attributes = attributes.ToArray(),
						IsNoSum = numberCustomField.HideTotalAmount,
						MethodInfo = thisType.GetMethod("GetNumberCustomFieldValues", BindingFlags.Instance | BindingFlags.NonPublic),
						MethodParameter = numberCustomField.Key,
					});
				}
				foreach (var customField in customFields)
				{
					var attributes = new List<Attribute>();
					attributes.Add(new NakedTable18.GuidAttribute(customField.Key.ToString()));
					attributes.Add(new NakedTable18.NameAttribute(customField.Name));

					columns.Add(new NakedTable21<T>.StringColumn
					{
						Attributes = attributes.ToArray(),
						MethodInfo = thisType.GetMethod("GetClassicCustomFieldValues", BindingFlags.Instance | BindingFlags.NonPublic),
						MethodParameter = customField.Key,
					});
				}
			}

			return columns.ToArray();
		}

		/// <summary>
		/// Returns one string per row, in row order. For example, a row whose Booleans has key set
		/// to true and a row with null CustomFields give ["True", "False"], so a missing value
		/// reads the same as unchecked.
		/// </summary>
		private string[] GetCheckboxCustomFieldValues(T[] rows, Guid key)
		{
			var values = new List<string>();

			var customFields = rows.Cast<ICustomFields>();

			foreach (var customField in customFields)
			{
				if (customField.CustomFields?.Booleans is not null && customField.CustomFields.Booleans.TryGetValue(key, out var value))
				{
					values.Add(value.ToString());
				}
				else
				{
					values.Add(false.ToString());
				}
			}

			return values.ToArray();
		}

		/// <summary>
		/// A row with no Dates dictionary, or with no entry for the key, gives null, which fits the
		/// NullableDateColumn.
		/// </summary>
		private DateTime?[] GetDateCustomFieldValues(T[] rows, Guid key)
		{
			var values = new List<DateTime?>();

			var customFields = rows.Cast<ICustomFields>();

			foreach (var customField in customFields)
			{
				if (customField.CustomFields?.Dates is not null && customField.CustomFields.Dates.TryGetValue(key, out var value))
				{
					values.Add(value);
				}
				else
				{
					values.Add(null);
				}
			}

			return values.ToArray();
		}

		/// <summary>
		/// Missing values become null rather than an empty string.
		/// </summary>
		private string[] GetStringCustomFieldValues(T[] rows, Guid key)
		{
			var values = new List<string>();

			var customFields = rows.Cast<ICustomFields>();

			foreach (var customField in customFields)
			{
				if (customField.CustomFields?.Strings is not null && customField.CustomFields.Strings.TryGetValue(key, out var value))
				{
					values.Add(value);
				}
				else
				{
					values.Add(null);
				}
			}

			return values.ToArray();
		}

		/// <summary>
		/// Values are joined with ", ", so ["a", "b"] gives "a, b". An empty array gives an empty
		/// string, while a missing key gives null.
		/// </summary>
		private string[] GetMultipleValueCustomFieldValues(T[] rows, Guid key)
		{
			var values = new List<string>();

			var customFields = rows.Cast<ICustomFields>();

			foreach (var customField in customFields)
			{
				if (customField.CustomFields?.StringArrays is not null && customField.CustomFields.StringArrays.TryGetValue(key, out var value))
				{
					values.Add(string.Join(", ", value));
				}
				else
				{
					values.Add(null);
				}
			}

			return values.ToArray();
		}

		/// <summary>
		/// A missing value gives null, not zero, so such a row stays blank rather than showing 0.
		/// </summary>
		private decimal?[] GetNumberCustomFieldValues(T[] rows, Guid key)
		{
			var values = new List<decimal?>();

			var customFields = rows.Cast<ICustomFields>();

			foreach (var customField in customFields)
			{
				if (customField.CustomFields?.Decimals is not null && customField.CustomFields.Decimals.TryGetValue(key, out var value))
				{
					values.Add(value);
				}
				else
				{
					values.Add(null);
				}
			}

			return values.ToArray();
		}

		/// <summary>
		/// Reads ClassicCustomFields directly on the row rather than through its CustomFields
		/// property.
		/// </summary>
		private string[] GetClassicCustomFieldValues(T[] rows, Guid key)
		{
			var values = new List<string>();

			var customFields = rows.Cast<ICustomFields>();

			foreach (var customField in customFields)
			{
				if (customField.ClassicCustomFields is not null && customField.ClassicCustomFields.TryGetValue(key, out var value))
				{
					values.Add(value);
				}
				else
				{
					values.Add(null);
				}
			}

			return values.ToArray();
		}
	}
}
