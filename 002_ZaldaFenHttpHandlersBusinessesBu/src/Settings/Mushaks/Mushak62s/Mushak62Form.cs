/*
 * Declares the protobuf-serializable form for one Mushak62 entry, relying on NakedVueForm for all
 * request handling.
 */
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses.Business.Inventory.InventoryItems;
using ZaldaFen.HttpHandlers.Businesses.Business.Inventory.NonInventoryItems;
using ZaldaFen.HttpHandlers.Businesses.Business.Inventory.InventoryKits;
using ProtoBuf;
using System.Threading.Tasks;
using ZaldaFen.HttpHandlers.Businesses.Business.Inventory.FreightInItems;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak62s
{
    [ProtoContract]
    sealed class Mushak62Form : NakedVueForm<Mushak62>
    {
        /// <summary>
        /// Only delegates to the base, so processing matches NakedVueForm.
        /// </summary>
        public override Task ProcessRequest() => base.ProcessRequest();
    }
}
