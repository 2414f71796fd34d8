/*
 * Lists the saved inventory price list reports in a business file and supplies the form used to
 * create or edit them. Rows come from every InventoryPriceList object in the file's data, sorted
 * by name, and each row's edit and view handlers carry the file ID and that object's key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryPriceList
{
    #region InventoryPriceListList

    [ProtoContract]
    sealed class InventoryPriceListList : Table
    {
        internal override string GetTitle()
        {
            return Strings.InventoryPriceList;
        }
        protected override Column[] GetColumns()
        {
            return
            [
                new Column("name") { Name = Strings.Name, Type = typeof(string) },
                new Column("filter") { Name = Strings.Filter, Type = typeof(string), IsOptional = true }
            ];
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return
            [
                new TitleButton() { Name = Strings.NewReport, HttpHandler = new InventoryPriceListForm() { FileID = this.FileID } }
            ];
        }

        protected override IEnumerable<Table.Row> GetRows()
        {
            return ApplicationData.Get(this.FileID).OfType<TwoAccountsWebdotNet.Model.InventoryPriceList>().OrderBy(x => x.Name).Select(x => new Table.Row()
            {
                Edit = new InventoryPriceListForm() { FileID = this.FileID, Key = x.Key },
                View = new InventoryPriceListView() { FileID = this.FileID, Key = x.Key },
                Cells =
                [
                    new() { Value = x.Name },
                    new() { Value = x.FilterByCustomField && x.CustomField is not null ? x.Filter : default },
                ]
            }).ToArray();
        }
    }
    #endregion

    #region InventoryPriceListForm

    /// <summary>
    /// The form declares no members of its own, so all editing behaviour comes from the generic
    /// base class for the model type.
    /// </summary>
    [ProtoContract]
    sealed class InventoryPriceListForm : NakedVueForm<TwoAccountsWebdotNet.Model.InventoryPriceList>
    {
    }
    #endregion
}
