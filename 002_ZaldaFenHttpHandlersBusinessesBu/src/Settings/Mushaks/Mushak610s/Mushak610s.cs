/*
 * Shows the Mushak610 records stored under FileID as a settings table, sorted by FromDate. It
 * offers a button to create a new record, and each row has its own edit and view handlers. The
 * emptiness check and the rows read the same file's data. Each handler gets FileID, and row
 * handlers also get the record Key.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using static ZaldaFen.Extensions.TabsExtensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak610s;

[ProtoContract]
[Attributes.NamespaceEntry]
sealed class Mushak610s : Table
{
    internal override string GetTitle() => Strings.Mushak610s;
    /// <summary>
    /// Counts as empty only when no Mushak610 exists in the file, because OfType skips other item
    /// types stored there.
    /// </summary>
    internal override bool IsEmpty(Item[] tabs) => ApplicationData.Get(FileID).OfType<Mushak610>().Any() == false;

    protected override TitleButton[] GetPrimaryButtons() => new[]
    {
        new TitleButton
        {
            Name = Strings.NewMushak610,
            HttpHandler = new Mushak610Form
            {
                FileID = FileID
            }
        }
    };

    protected override Column[] GetColumns() => new[]
    {
        new Column("description") { Name = Strings.Description },
        new Column("fromdate") { Name = Strings.FromDate },
        new Column("todate") { Name = Strings.ToDate }
    };

    protected override IEnumerable<Row> GetRows()
    {
        // The array sets the row count, and index k picks the same record for every handler and
        // cell in a row.
        var Mushak610s = ApplicationData.Get(FileID).OfType<Mushak610>()
            .OrderBy(x => x.FromDate)
            .ToArray();
        var rows = new Row[Mushak610s.Length];
        for (int k = 0; k < rows.Length; k++)
        {
            // Cell values must stay in the GetColumns order: description, fromdate, todate.
            rows[k] = new()
            {
                Edit = new Mushak610Form
                {
                    FileID = FileID,
                    Key = Mushak610s[k].Key
                },
                View = new Mushak610View
                {
                    FileID = FileID,
                    Key = Mushak610s[k].Key
                },
                Cells =
                [
                    new()
                    {
                        Value = Mushak610s[k].Description
                    },
                    new()
                    {
                        Value = Mushak610s[k].FromDate
                    },
                    new()
                    {
                        Value = Mushak610s[k].ToDate
                    }
                ]
            };
        }
        return rows;
    }
}
