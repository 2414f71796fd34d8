using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

/// <summary>What the Mushak forms read of any document line: its item, quantity and discounts.</summary>
public static class MushakExtensions
{
    extension(ITransactionLine line)
    {
        public Guid? GetItem() => line switch
        {
            SalesLine x => x.Item,
            PurchaseLine x => x.Item,
            BankLine x => x.Item,
            JournalEntry.Line x => x.InventoryItem,
            _ => null,
        };

        public decimal? GetQty(Transaction transaction) => line switch
        {
            SalesLine x => x.Qty,
            PurchaseLine x => x.Qty,
            BankLine x => x.Qty,
            JournalEntry.Line x => x.Qty,
            _ => null,
        };

        public decimal GetDiscountPercentage(Transaction transaction) => line switch
        {
            SalesLine x => x.DiscountPercentage,
            PurchaseLine x => x.DiscountPercentage,
            _ => 0,
        };

        public decimal GetDiscountAmount(Transaction transaction) => line switch
        {
            SalesLine x => x.DiscountAmount,
            PurchaseLine x => x.DiscountAmount,
            _ => 0,
        };
    }

    extension(IItem item)
    {
        public string GetUnitName() => item switch
        {
            InventoryItem x => x.UnitName,
            InventoryKit x => x.UnitName,
            NonInventoryItem x => x.UnitName,
            _ => null,
        };
    }

    extension(SalesInvoice invoice)
    {
        /// <summary>A line gives a discount.</summary>
        public bool Discount => (invoice.Lines ?? []).Any(x => x != null && (x.DiscountPercentage != 0 || x.DiscountAmount != 0));

        /// <summary>How the lines give their discounts: a fixed amount where a line gives one, else a percentage.</summary>
        public Enums.DiscountType GetLineDicountType() =>
            (invoice.Lines ?? []).Any(x => x != null && x.DiscountAmount != 0) ? Enums.DiscountType.Amount : Enums.DiscountType.Percentage;
    }

    extension(GeneralLedgerTransaction line)
    {
        public NonInventoryItem NonInventoryItem => line.Item as NonInventoryItem;

        public InventoryKit InventoryKit => line.Item as InventoryKit;

        /// <summary>The line's description, else its document's.</summary>
        public string Description => line.TransactionLine?.GetDescriptionOrNull(line.Transaction) ?? line.Transaction?.GetDescriptionOrNull();
    }

    extension(TaxCode taxCode)
    {
        /// <summary>The VAT rate (percent) a Mushak form prints: the rate, or the sum of the components' rates.</summary>
        public decimal GetTaxRateMushak() => taxCode.Type == Enums.TaxRateType.MultipleRates
            ? (taxCode.Components ?? []).Sum(x => x.ComponentRate)
            : taxCode.TaxRate == Enums.TaxRate.ZeroRate ? 0 : taxCode.Rate;
    }
}
