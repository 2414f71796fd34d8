using System;
using System.Collections.Generic;
using System.Linq;
using LanlaToWebdotNet;
using ZaldaFen.HttpHandlers.Shared.Sales.Assignment;
using LanlaToWebdotNet.Globalization;
using LanlaToWebdotNet.Model;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Builders;
using ZaldaFen.HttpHandlers.Banking.Utilities.EFTSettings.Shared;
using LanlaToWebdotNet.Model.Validators;
using LanlaToWebdotNet.Globalization.Validation;
using LanlaToWebdotNet.Collections;
using ZaldaFen.HttpHandlers.Builders.Forms;
using LanlaToWebdotNet.Angular;
using LanlaToWebdotNet.Model.SalesSettings;
using LanlaToWebdotNet.HttpFramework;
using ZaldaFen.HttpHandlers.Shared.Purchases.Assignment;
using ZaldaFen.HttpHandlers.Shared.Services.Reports;
using ZaldaFen.HttpHandlers.Shared.Businesses.Business.Services.Reports;
using LanlaToWebdotNet.Registering;
using LanlaToWebdotNet.Query.ItemCode;
using LanlaToWebdotNet.Query.ItemBarcode;
using ZaldaFen.HttpHandlers.Uploads;
using ZaldaFen.HttpHandlers.Shared.Items.Stock.Item.Settings.DefaultPricing;
using ZaldaFen.HttpHandlers.Uploads.Base.Base;
using LanlaToWebdotNet.FileSystem;
using LanlaToWebdotNet.Components.Search.ItemSearch;
using ZaldaFen.HttpHandlers.Businesses.AddBusinesses.AddShortcut;
using ZaldaFen.HttpHandlers.Builders.Columns;
using LanlaToWebdotNet.Model.TaxReturns.IncomeTax.Segments.QualifyingEducation;
using LanlaToWebdotNet.Model.TaxReturns.Other.Segments.Formations;
using LanlaToWebdotNet.Model.TaxReturns.Other.Segments.Restated;
using LanlaToWebdotNet.Query.Department;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierSummary
{
    [ProtoBuf.ProtoContract]
    internal sealed class SupplierSummaryList : Table
    {

        internal override string GetTitle()
        {
            return Strings.SupplierSummary;
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column("from")
                {
                    Name = Strings.FromDate,
                    Type = typeof(DateTime)
                },
                new Column("to")
                {
                    Name = Strings.ToDate,
                    Type = typeof(DateTime)
                },
                new Column("division")
                {
                    Name = Strings.Division,
                    Type = typeof(string),
                    IsOptional = true
                },
                new Column("description")
                {
                    Name = null,
                    Type = typeof(string)
                },
            };
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[]
            {
                new TitleButton
                {
                    // The form gets only the FileID, with no Key, so it opens for a new report
                    // instead of editing an existing one.
                    Name = Strings.NewReport,
                    HttpHandler = new SupplierSummaryForm
                    {
                        FileID = this.FileID
                    }
                }
            };
        }

        protected override IEnumerable<Row> GetRows()
        {
            // Every saved supplier summary in the file is listed, earliest starting period first;
            // the order among reports with the same FromDate is left to OrderBy's stable sort.
            var reports = ApplicationData.Get(FileID).OfType<LanlaToWebdotNet.Model.SupplierSummary>().OrderBy(x => x.FromDate);

            return reports.Select(x => new Row()
            {
                Edit = new SupplierSummaryForm
                {
                    FileID = FileID,
                    Key = x.Key
                },
                View = new SupplierSummaryView
                {
                    FileID = FileID,
                    Key = x.Key
                },
                Cells = new Cell[]
                {
                    new Cell() { Value = x.FromDate },
                    new Cell() { Value = x.ToDate },
                    new Cell() { Value = ApplicationData.Get(FileID).SingleOrDefault<Division>(x.Division)?.Name },
                    new Cell() { Value = string.Empty },
                }
            }).ToArray();
        }
    }
}
