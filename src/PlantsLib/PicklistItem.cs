using SQLite;

namespace ScanOrders.PlantsLib
{
    /// <summary>
    /// How many plants of one trackid (stock lot) were picked for one order. An order line
    /// (Ordtl1) sums the picks of its product.
    /// </summary>
    public class PicklistItem : IHasId
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int OrderId { get; set; }
        public string Orderno { get; set; }
        public int Ordtl1Id { get; set; }
        public int Prdtl2Id { get; set; }
        public int ProductId { get; set; }
        public string Trackid { get; set; }
        public double Picked { get; set; }

        // app-level properties
        public bool Changed { get; set; }

        public PicklistItem()
        {
            this.Clear();
        }

        public void Clear()
        {
            Id = 0;
            OrderId = -1;
            Orderno = "";
            Ordtl1Id = -1;
            Prdtl2Id = -1;
            ProductId = -1;
            Trackid = "";
            Picked = 0;
            Changed = false;
        }
    }
}
