/*
 * Builds the attachments table for a business, newest first. Each row links to AttachmentForm for
 * editing and to ViewAttachment for display. It shows the date, what the attachment belongs to,
 * its name, its raw size in bytes and that size in a readable unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Attachments;

[ProtoContract]
internal sealed class Attachments : Table
{
    internal override string GetTitle()
    {
        return Strings.Attachments;
    }

    protected override Column[] GetColumns()
    {
        return new[]
        {
            new Column("date")
                { Name = Strings.Date, Type = typeof(DateTime) },
            new Column("type")
                { Name = Strings.Type },
            new Column("name")
                { Name = Strings.Name },
            new Column("bytes")
                { Name = "Bytes" },
            new Column("size")
                { Name = "Unit" },
        };
    }

    protected override IEnumerable<Row> GetRows()
    {
        // Users without full access get an empty table rather than an error.
        if (!GetCurrentUserPermissions(FileID).FullAccess)
        {
            return Array.Empty<Row>();
        }

        var database = ApplicationData.Get(FileID);

        var rows = new List<Row>();

        foreach (var item in database.OfType<Attachment>().OrderByDescending(x => x.Date))
        {
            var parts = new List<string>();
            parts.Add(Strings.GetPropertyValue(database.SingleOrDefault<NamedObject>(item.Object)?.GetType().Name));
            parts.Add(database.SingleOrDefault<NamedObject>(item.Object)?.GetName());
            // Blank parts and repeats are dropped before joining with " - ", so when one part is
            // missing only the other one shows.
            var objectName = string.Join(" - ", parts.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct());
            string[] sizeUnits = ["B", "KB", "MB", "GB", "TB"];
            double size = item.Size;
            int sizeUnitIndex = 0;
            // Divides by 1024 until the value is under 1024 or the last unit, TB, is reached. For
            // example, 1,536,000 bytes becomes 1500 KB and then about 1.46 MB.
            while (size >= 1024 && sizeUnitIndex < sizeUnits.Length - 1)
            {
                size /= 1024;
                sizeUnitIndex++;
            }

            // The 0.## format keeps at most two decimals and drops trailing zeros, so 2048 bytes
            // shows as "2 KB".
            var sizeText = $"{size:0.##} {sizeUnits[sizeUnitIndex]}";

            rows.Add(new Row
            {
                Edit = new AttachmentForm { FileID = FileID, Key = item.Key },
                View2 = new ViewAttachment { FileID = FileID, Key = item.Key },
                Cells =
                [
                    new Cell { Value = item.Date },
                    new Cell { Value = objectName },
                    new Cell { Value = item.Name },
                    new Cell { Value = item.Size },
                    new Cell { Value = sizeText },
                ]
            });
        }

        return rows;
    }
}
