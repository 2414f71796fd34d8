using System;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// Adds the checkbox column, made from a byte[] field or a byte[][] method: a checkbox named Item
/// on each row whose value is not null, holding that value in base64. NakedTable32's batch
/// operation posts the checked values and hands them back as byte[][]; the header checks them all.
/// </summary>
abstract class NakedTable25<T> : NakedTable24<T>
{
    public sealed class CheckboxColumn : Column<byte[]>
    {
        public override string GetClass() => "text-center w-px";
        public override bool CanCopyToClipboard() => false;
        public override string GetRowValueAsHtml(T row) => GetRowValue(row) is { } value ? $@"<input type=""checkbox"" name=""Item"" value=""{Convert.ToBase64String(value)}"">" : null;
        public override string GetRowValueAsPlainText(T row) => null;
        public override object GetAdvancedSearchRowValue(T row) => null;
        public override Type GetAdvancedSearchRowValueType() => null;
    }
}
