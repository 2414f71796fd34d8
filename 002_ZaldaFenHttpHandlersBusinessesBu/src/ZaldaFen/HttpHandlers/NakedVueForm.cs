using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using ZaldaFen.HttpHandlers.Businesses.Business;

namespace ZaldaFen.HttpHandlers
{
    /// <summary>
    /// The form of a record of type T, made from its fields: a new one, one to edit (Key), a copy of
    /// one (Clone) or one filled from another record (Source), with its lines. The browser edits the
    /// record as JSON (Vue) and posts it back in the field Json; saving and deleting go through
    /// ApplicationData.Process.
    /// </summary>
    internal abstract class NakedVueForm<T> : VueForm<T> where T : TwoAccountsWebdotNet.Model.Object, new()
    {
        static readonly JsonSerializerSettings json = new() { Converters = { new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd" }, new StringEnumConverter() } };

        internal override string GetTitle() => Strings.GetPropertyValue(typeof(T).Name);

        protected virtual bool CanHaveImage() => false;

        /// <summary>Fills a new record from the record it is made from.</summary>
        protected virtual void OnSource(T form, TwoAccountsWebdotNet.Model.Object source)
        {
        }

        /// <summary>Writes what the form shows below its fields.</summary>
        protected virtual void InnerGet4()
        {
        }

        /// <summary>
        /// Copies the fields that <paramref name="to"/> has of the same name and type, and the lines
        /// of another kind of document (a quote's lines into an order) field by field of the same name.
        /// </summary>
        protected static void Copy(object from, object to)
        {
            foreach (var field in from.GetType().GetFields())
                if (to.GetType().GetField(field.Name) is { } target && field.Name != nameof(Key))
                    if (target.FieldType == field.FieldType)
                        target.SetValue(to, field.GetValue(from));
                    else if (target.FieldType.IsArray && field.FieldType.IsArray && field.GetValue(from) is { } lines)
                        target.SetValue(to, JsonConvert.DeserializeObject(JsonConvert.SerializeObject(lines, json), target.FieldType, json));
        }

        T GetRecord()
        {
            var database = ApplicationData.Get(FileID);
            var stored = database.SingleOrDefault<T>(Key ?? Clone);
            var record = stored == null ? new T() : ProtoBuf.Serializer.DeepClone(stored);
            // A page may hand a new record it has filled (Data), such as the delivery note of what an order has left to deliver.
            if (Key == null && Data != null)
                record = ProtoBuf.Serializer.Deserialize<T>(new System.IO.MemoryStream(Data));
            if (Key == null)
            {
                record.Key = default;
                // A new record takes its defaults, and what it copies from its source where it has one.
                OnSource(record, Source != null ? database.SingleOrDefault(Source) : null);
                // A new report starts with the one period its view reads: this year to date.
                if (typeof(T).GetField("Periods") is { } periods && periods.GetValue(record) is null or Array { Length: 0 })
                {
                    var period = Activator.CreateInstance(periods.FieldType.GetElementType());
                    foreach (var date in period.GetType().GetFields().Where(x => x.FieldType == typeof(DateTime)))
                        date.SetValue(period, NewDate(date));
                    var array = Array.CreateInstance(period.GetType(), 1);
                    array.SetValue(period, 0);
                    periods.SetValue(record, array);
                }
                // Its dates that neither its source nor the page gave start as a report's period does.
                foreach (var field in GetFields(typeof(T)).Where(x => x.FieldType == typeof(DateTime) && (DateTime)x.GetValue(record) == default))
                    field.SetValue(record, NewDate(field));
            }
            return record;
        }

        /// <summary>What a new record's date starts at: today, or the start of this year for the start of a range.</summary>
        static DateTime NewDate(FieldInfo field) => field.Name == "FromDate" ? new DateTime(DateTime.Today.Year, 1, 1) : DateTime.Today;

        protected override void InnerGet2()
        {
            var record = GetRecord();
            // Lines start as empty lists, so the browser can add to them.
            foreach (var field in typeof(T).GetFields().Where(x => x.FieldType.IsArray && x.GetValue(record) == null))
                field.SetValue(record, Array.CreateInstance(field.FieldType.GetElementType(), 0));
            // Custom fields start with a value each, so the browser sees every one it edits (a document keeps them as the Strings of its CustomFields).
            foreach (var field in typeof(T).GetFields().Where(IsCustomFields))
            {
                var value = field.GetValue(record) ?? Activator.CreateInstance(field.FieldType);
                var values = value as Dictionary<Guid, string> ?? (((TwoAccountsWebdotNet.Model.CustomFields)value).Strings ??= []);
                foreach (var customField in GetCustomFields())
                    values.TryAdd(customField.Key, "");
                field.SetValue(record, value);
            }
            Script("resources/vue/vue.js");
            using (Div(id: "app"))
            using (PostForm())
            {
                using (Table())
                    foreach (var field in GetFields(typeof(T)))
                        using (Tr())
                        {
                            using (Td())
                                Write(Strings.GetPropertyValue(field.Name));
                            using (Td())
                                // A list of keys is a list box of the records of the type it names (InventoryLocations: InventoryLocation).
                                if (field.FieldType == typeof(Guid[]))
                                    using (Element("select", ("multiple", "multiple"), ("v-model", "model." + field.Name)))
                                        foreach (var (key, name) in GetReferences(field.Name.TrimEnd('s')))
                                            Option(value: key.ToString(), text: name);
                                else if (field.FieldType.IsArray)
                                    WriteLines(field);
                                else
                                    WriteInput(field, "model." + field.Name);
                        }
                InnerGet4();
                InputHidden("Json");
                using (Button(@class: "btn btn-success", onclick: "document.getElementsByName('Json')[0].value = JSON.stringify(app.$data.model)"))
                    Write(Key == null ? "Create" : "Update");
                if (Key != null)
                    using (Button(@class: "btn btn-danger", name: "Delete", value: "true"))
                        Write("Delete");
            }
            var model = HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(record, json), true);
            using (Script())
                Write($"var app = new Vue({{ el: '#app', data: {{ model: JSON.parse({model}) }} }});");
        }

        /// <summary>Whether a field holds a record's custom field values: as a dictionary, or as the CustomFields of a document.</summary>
        protected static bool IsCustomFields(FieldInfo field) => field.FieldType == typeof(Dictionary<Guid, string>) || field.FieldType == typeof(TwoAccountsWebdotNet.Model.CustomFields) && field.Name == nameof(TwoAccountsWebdotNet.Model.SalesInvoice.CustomFields);

        static FieldInfo[] GetFields(Type type) => type.GetFields().Where(x => !x.Name.StartsWith("Obsolete_") && x.Name != nameof(Key) && x.Name != "Timestamp").ToArray();

        /// <summary>The lines of a record: one row each, with a button that adds one.</summary>
        void WriteLines(FieldInfo field)
        {
            var lineType = field.FieldType.GetElementType();
            var path = "model." + field.Name;
            using (Table())
            {
                using (Tr())
                    foreach (var column in GetFields(lineType))
                        using (Td())
                            Write(Strings.GetPropertyValue(column.Name));
                using (Element("tr", ("v-for", $"(line, i) in {path}")))
                {
                    foreach (var column in GetFields(lineType))
                        using (Td())
                            WriteInput(column, "line." + column.Name);
                    using (Td())
                    using (Element("button", ("type", "button"), ("class", "btn btn-default"), ("v-on:click", $"{path}.splice(i, 1)")))
                        Write("&times;");
                }
            }
            var line = HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(Activator.CreateInstance(lineType), json), true);
            using (Element("button", ("type", "button"), ("class", "btn btn-default"), ("v-on:click", $"{path}.push(JSON.parse({line}))")))
                Write("+");
        }

        void WriteInput(FieldInfo field, string model)
        {
            var type = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
            if (type == typeof(Guid))
                using (Element("select", ("v-model", model)))
                {
                    Option(value: "", text: "");
                    foreach (var (key, name) in GetReferences(field.Name))
                        Option(value: key.ToString(), text: name);
                }
            else if (type == typeof(bool))
                Tag("input", ("type", "checkbox"), ("v-model", model));
            else if (type == typeof(DateTime))
                Tag("input", ("type", "date"), ("v-model", model));
            else if (IsCustomFields(field))
                foreach (var customField in model.StartsWith("model.") ? GetCustomFields() : [])
                    using (Div())
                    {
                        Write(HttpUtility.HtmlEncode(customField.Name) + " ");
                        Tag("input", ("type", "text"), ("v-model", $"{model}{(type == typeof(Dictionary<Guid, string>) ? "" : ".Strings")}['{customField.Key}']"));
                    }
            else if (type.IsEnum)
                using (Element("select", ("v-model", model)))
                    foreach (var name in Enum.GetNames(type))
                        Option(value: name, text: Strings.GetPropertyValue(name));
            else if (type == typeof(decimal) || type == typeof(int) || type == typeof(long))
                Tag("input", ("type", "number"), ("step", "any"), ("v-model.number", model));
            else
                Tag("input", ("type", "text"), ("v-model", model));
        }

        /// <summary>
        /// The records a key field may name: the accounts for a field named …Account, the records of
        /// the type the field is named after, else every named record; a document shows by its reference and description.
        /// </summary>
        protected virtual (Guid, string)[] GetReferences(string field)
        {
            // Fields named for what they hold: the bank or cash account money leaves, reaches or comes
            // through; who paid an expense claim (a payer, an employee or a capital account); the chart's
            // groups, the built-in Assets, Liabilities and Equity among them.
            if (field is "PaidFrom" or "ReceivedIn" or "IfBankAccountIs")
                field = nameof(BankOrCashAccount);
            if (field == "PaidBy")
                return [.. GetReferences(nameof(ExpenseClaimsPayer)), .. GetReferences(nameof(Employee)), .. GetReferences(nameof(CapitalAccount))];
            if (field == "GroupsToCollapse")
            {
                var chart = new TwoAccountsWebdotNet.Query.GeneralLedger.ChartOfAccountsModel(FileID);
                return Groups(chart.BalanceSheet.Concat(chart.ProfitAndLossStatement)).Select(x => (x.Key, x.Name)).ToArray();
            }
            // A field named after a record type that ends in Account (CapitalAccount) names those records.
            var type = typeof(TwoAccountsWebdotNet.Model.Object).Assembly.GetType(typeof(TwoAccountsWebdotNet.Model.Object).Namespace + "." + field, false, true);
            if (field.EndsWith("Account") && type == null)
                return GeneralLedgerAccounts.GetAccounts(FileID).Select(x => (x.Key, x.GetCodeAndName())).ToArray();
            // A field may have words before its type (ToInventoryLocation, DefaultTaxCode, PurchaseInvoiceCustomTheme, CapitalSubaccount: SubAccount), be in lower case (employee) or name an interface (Item: IItem).
            for (var i = 1; type == null && i < field.Length; i++)
                if (char.IsUpper(field[i]))
                    type = typeof(TwoAccountsWebdotNet.Model.Object).Assembly.GetType(typeof(TwoAccountsWebdotNet.Model.Object).Namespace + "." + field[i..], false, true);
            type ??= typeof(TwoAccountsWebdotNet.Model.Object).Assembly.GetType(typeof(TwoAccountsWebdotNet.Model.Object).Namespace + ".I" + field);
            var records = ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.Object>().Where(x => type != null && (type.IsInterface || type.IsSubclassOf(typeof(TwoAccountsWebdotNet.Model.Object))) ? type.IsInstanceOfType(x) : x is NamedObject);
            return records.Select(x => (x.Key, (x as NamedObject)?.GetCodeAndName() ?? (string.Join(" - ", new[] { "Reference", "Description" }.Select(y => x.GetType().GetField(y)?.GetValue(x) as string).Where(y => !string.IsNullOrEmpty(y))) is { Length: > 0 } text ? text : x.Key.ToString()))).OrderBy(x => x.Item2).ToArray();
        }

        static IEnumerable<TwoAccountsWebdotNet.Query.GeneralLedger.ChartOfAccountsModel.Group> Groups(IEnumerable<TwoAccountsWebdotNet.Query.GeneralLedger.ChartOfAccountsModel.Item> items) =>
            items.OfType<TwoAccountsWebdotNet.Query.GeneralLedger.ChartOfAccountsModel.Group>().SelectMany(x => Groups(x.Items).Prepend(x));

        /// <summary>The custom fields placed on this kind of record.</summary>
        TwoAccountsWebdotNet.Model.CustomField[] GetCustomFields() => ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.CustomField>()
            .Where(x => x.Contains(typeof(T))).OrderBy(x => x.Position).ToArray();

        void Tag(string name, params (string, object)[] attributes) => Write(HttpFramework.Html.Element.StartTag(name, attributes));

        protected override async Task InnerPost()
        {
            var form = await Request.ReadFormAsync();
            // A report's button posts the new record it has filled (Form, base64 protobuf): the form opens with it (Data).
            if (form.ContainsKey("Form"))
            {
                Data = Convert.FromBase64String(form["Form"]);
                Response.Redirect(ToUrl());
                return;
            }
            if (Key != null && form["Delete"] == "true")
                ApplicationData.Process(FileID, Key.Value, GetUserName());
            else
            {
                var record = JsonConvert.DeserializeObject<T>(form["Json"], json);
                record.Key = Key ?? Guid.NewGuid();
                ApplicationData.Process(FileID, record, GetUserName());
            }
            Response.Redirect(Referrer ?? new TwoAccountsInit { FileID = FileID }.ToUrl());
        }
    }
}
