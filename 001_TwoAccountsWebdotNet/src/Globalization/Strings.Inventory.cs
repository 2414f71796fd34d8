namespace TwoAccountsWebdotNet.Globalization
{
    public static partial class Strings
    {
        public static string InventoryCost => "Inventory - cost";
        public static string TotalCost => "Total cost";
        public static string InsufficientQty => "Insufficient qty";
        public static string AverageCost => "Average cost";
        public static string UnspecifiedLocation => "Unspecified location";
        public static string BasedOnEnteredProductionOrders => "Based on entered production orders";
        public static string ItemCode => "Item code";
        public static string ItemName => "Item name";
        public static string ProductionStage => "Production stage";
        public static string DeliveryNotes => "Delivery Notes";
        public static string GoodsReceipts => "Goods Receipts";
        public static string InventoryTransfer => "Inventory Transfer";
        public static string InventoryWriteOff => "Inventory Write-off";
        public static string Code => "Code";
        public static string NewInventoryWriteOff => "New Inventory Write-off";
        public static string QtyOnHandByLocation => "Qty on hand by location";
        public static string QtyToDeliverByCustomer => "Qty to deliver by customer";
        public static string QtyToReceiveBySupplier => "Qty to receive by supplier";
        public static string InventoryLocations => "Inventory Locations";
        public static string NewInventoryLocation => "New Inventory Location";
        public static string NonInventoryItems => "Non-Inventory Items";
        public static string NewNonInventoryItem => "New Non-Inventory Item";
    }
}
