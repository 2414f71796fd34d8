/*
 * Defines the columns of the inventory write-off list. Each attributed getter receives the whole
 * batch of rows and returns one value per row, in the same order. Attributes control default
 * visibility, alignment, sorting and warnings. Most columns copy a field straight from the
 * write-off. The location column resolves a stored key against the application data for the
 * current FileID.
 */
using System;
using System.Linq;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryWriteOffs
{
    [ProtoContract(ImplicitFields=ImplicitFields.AllPublic)]
    [NamespaceEntry]
    [Title("InventoryWriteOffs")]
    [Guid("8f222790-a806-446e-b643-6433d326993f")]
    [TabScreenshot("fa-eraser", "InventoryWriteOffs")]
    [HeroButtonScreenshot("InventoryWriteOffs", "NewInventoryWriteOff")]
    [Columns]
    internal sealed class InventoryWriteOffs : NakedObjectsWithAutomaticRows<InventoryWriteOff>
    {
        [Default]
        [WarnIfFutureDate]
        [Center]
        [MinWidth]
        [WhitespaceNoWrap]
        [Guid("9fad5931-f35c-4b78-8e8f-671437436001")]
        public DateTime[] GetDate(InventoryWriteOff[] rows)
        {
            // The output keeps the input order, so index i of the result always belongs to
            // rows[i].
            return rows.Select(x => x.Date).ToArray();
        }

        [PaddedSorting]
		[WarnIfNotUnique]
        [Guid("b1783cbd-877e-4c3c-820d-c2829f924851")]
        public string[] GetReference(InventoryWriteOff[] rows)
        {
            // A null Reference stays null in the output rather than being replaced by an empty
            // string.
            return rows.Select(x => x.Reference).ToArray();
        }

        [Guid("ed351bd9-6a5b-43df-9e03-93b8600a01c9")]
        public string[] GetInventoryLocation(InventoryWriteOff[] rows)
        {
            // The database is fetched once, outside the lambda, so the per-row lookups below share
            // it.
            var database = ApplicationData.Get(FileID);
            // SingleOrDefault returns null for an unknown or missing location key, and the
            // null-conditional then leaves that cell null instead of throwing.
            return rows.Select(x => database.SingleOrDefault<InventoryLocation>(x.InventoryLocation)?.Name).ToArray();
        }

        [Default]
        [Guid("6823e379-24e8-47f4-87d7-1ea02d42352d")]
        public string[] GetDescription(InventoryWriteOff[] rows)
        {
            // Returns the description as stored, with no trimming or default text.
            return rows.Select(x => x.Description).ToArray();
        }
    }
}
