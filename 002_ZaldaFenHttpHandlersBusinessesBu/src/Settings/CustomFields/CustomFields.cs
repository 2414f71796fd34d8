using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.CustomFields;

/// <summary>The custom fields of the business: each is a box of the forms of the record types it is placed on, and a figure of reports.</summary>
[ProtoContract]
[Guid("12b82dc2-21ee-4aeb-b10d-537158c6a989")]
[SettingsItemScreenshot("fa-list-alt", nameof(CustomFields))]
sealed class CustomFields : NamedRecords<CustomField>
{
}

/// <summary>The form of a custom field; its placement is a list of the record types whose forms hold custom fields.</summary>
[ProtoContract]
sealed class CustomFieldForm : NakedVueForm<CustomField>
{
    protected override (Guid, string)[] GetReferences(string field) => field != nameof(CustomField.Placement) ? base.GetReferences(field) : typeof(CustomField).Assembly.GetTypes()
        .Where(x => x.Namespace == typeof(CustomField).Namespace && x.IsDefined(typeof(System.Runtime.InteropServices.GuidAttribute), false) && x.GetField(nameof(SalesInvoice.CustomFields)) is { } values && IsCustomFields(values))
        .Select(x => (TwoAccountsWebdotNet.Model.Object.GetGuidByType(x), Strings.GetPropertyValue(x.Name))).OrderBy(x => x.Item2).ToArray();
}
