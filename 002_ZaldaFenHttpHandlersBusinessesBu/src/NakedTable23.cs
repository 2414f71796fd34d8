using System;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// Adds the attachment column, made from a method bool[] GetAttachments(T[] rows): a paperclip on
/// each row that has files attached. NakedTable28 sorts by it when its header is clicked.
/// </summary>
abstract class NakedTable23<T> : NakedTable21<T>
{
    public sealed class AttachmentColumn : Column<bool>
    {
        public override string GetClass() => "text-center w-px";
        public override bool CanCopyToClipboard() => false;
        public override string GetRowValueAsHtml(T row) => GetRowValue(row) ? @"<i class=""fas fa-paperclip text-neutral-500""></i>" : null;
        public override string GetRowValueAsPlainText(T row) => null;
        public override object GetAdvancedSearchRowValue(T row) => GetRowValue(row);
        public override Type GetAdvancedSearchRowValueType() => typeof(bool);
    }
}
