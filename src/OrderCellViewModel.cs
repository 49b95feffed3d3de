using ScanOrders.PlantsLib;

namespace ScanOrders
{
    /// <summary>
    /// One row of the order list: the order and what the row shows of it.
    /// </summary>
    public class OrderCellViewModel
    {
        public Orderh Orderh { get; set; }

        public string Cusnme => Orderh?.Cusnme;

        public string Orderno => Orderh == null ? "" : "Order #" + Orderh.Orderno;

        /// <summary>
        /// "Needs upload" while the order has changes the server has not seen.
        /// </summary>
        public string UploadStatus =>
            Orderh != null && CPGlobals.PlantsLib.OrderRepository.NeedsUpload(Orderh) ? "Needs upload" : "";
    }
}
