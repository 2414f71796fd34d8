/*
 * Shows the Mushak621 records of one file as a table sorted by start date, with columns for the
 * date range, the item name and the description. Each row links to a Mushak621Form for editing and
 * a Mushak621View for viewing, both keyed by the record's Key and given this table's FileID. The
 * primary button opens a Mushak621Form with no Key, for a new record.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak621s;

[ProtoContract]
[NamespaceEntry]
sealed class Mushak621s : Table
{
    internal override string GetTitle()
    {
        return Strings.Mushak621s;
    }

    /// <summary>
    /// The tabs argument is not used; the result depends only on whether the file's data holds any
    /// Mushak621.
    /// </summary>
    internal override bool IsEmpty(TabsExtensions.Item[] tabs)
    {
        return !ApplicationData.Get(FileID).OfType<Mushak621>().Any();
    }

    override protected TitleButton[] GetPrimaryButtons()
    {
        return
        [
            new()
            {
                Name = Strings.NewMushak621,
                HttpHandler = new Mushak621Form
                {
                    FileID = FileID
                }
            },
        ];
    }

    override protected Column[] GetColumns()
    {
        return
        [
            new("from") { Name = Strings.FromDate },
            new("to") { Name = Strings.ToDate },
            new("itemname") { Name = Strings.ItemName },
            new("description") { Name = Strings.Description },
        ];
    }

    override protected IEnumerable<Row> GetRows()
    {
        // Sorting by FromDate sets the row order, and records with equal start dates keep their
        // stored order because OrderBy is stable.
        var mushak621s = ApplicationData.Get(FileID)
            .OfType<Mushak621>()
            .OrderBy(x => x.FromDate)
            .ToArray();

        var rows = new Row[mushak621s.Length];

        for (var index = 0; index < rows.Length; index++)
        {
            var database = ApplicationData.Get(FileID);

            // The record's Item key is looked up as three kinds of item, and the name cell below
            // takes the first match in the order inventory item, kit, non-inventory item.
            var item = database.SingleOrDefault<InventoryItem>(mushak621s[index].Item);
            var nonInventoryItem = database.SingleOrDefault<NonInventoryItem>(mushak621s[index].Item);
            var kit = database.SingleOrDefault<InventoryKit>(mushak621s[index].Item);
            // The freight-in item is found by comparing Item with a fixed Guid rather than by a
            // lookup, and Single expects exactly one FreightInItem when that Guid appears.
            var freightItem = mushak621s[index].Item == new Guid("4113e702-25b2-4673-b99f-5f26efe31097") ? database.Single<FreightInItem>() : null;

            // If none of the four sources matches, the item name cell gets null.
            rows[index] = new()
            {
                Edit = new Mushak621Form
                {
                    FileID = FileID,
                    Key = mushak621s[index].Key
                },

                View = new Mushak621View
                {
                    FileID = FileID,
                    Key = mushak621s[index].Key
                },

                Cells =
                [
                    new()
                    {
                        Value = mushak621s[index].FromDate
                    },

                    new()
                    {
                        Value = mushak621s[index].ToDate
                    },

                    new()
                    {
                        Value = item?.NameWithCode ?? kit?.NameWithCode ?? nonInventoryItem?.NameWithCode ?? freightItem?.GetNameWithCode()
                    },

                    new()
                    {
                        Value = mushak621s[index].Description
                    },
                ]
            };
        }

        return rows;
    }
}
