using System;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// Adds the image column, made from a method long?[] GetImages(T[] rows) that gives when each
/// row's image was stored (Database.GetImage), or null: a camera on each row that has an image.
/// </summary>
abstract class NakedTable24<T> : NakedTable23<T>
{
    public sealed class ImageColumn : Column<long?>
    {
        public override string GetClass() => "text-center w-px";
        public override bool CanCopyToClipboard() => false;
        public override string GetRowValueAsHtml(T row) => GetRowValue(row).HasValue ? @"<i class=""fas fa-camera text-neutral-500""></i>" : null;
        public override string GetRowValueAsPlainText(T row) => null;
        public override object GetAdvancedSearchRowValue(T row) => null;
        public override Type GetAdvancedSearchRowValueType() => null;
    }
}
