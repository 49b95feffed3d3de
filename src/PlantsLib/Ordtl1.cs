/*
 * Order line row in SQLite, tied to a header by OrderId and to a product both by local ProductId
 * and by ServerProdId. Changed compares Qty with PrevQty to tell whether the quantity moved, and
 * NeedsCalc starts true for every new or cleared line.
 */
using System;
using SQLite;

namespace ScanOrders.PlantsLib
{
    public class Ordtl1: IHasId
    {
        [AutoIncrement]
        [PrimaryKey]
        public int Id { get; set; }

        public int OrderId { get; set; }
        public int Linenumber { get; set; }
        public int ProductId { get; set; }
        public string ServerProdId { get; set; }
        public string Pltno { get; set; }
        public double Qty { get; set; }
        public double PrevQty { get; set; }
        public double PrcChg { get; set; }

        // app-level properties
        public string PriceOrigin { get; set; }
        public bool NeedsCalc { get; set; }
        public bool Changed
        {
            get
            {
                // Uses exact double equality: 3 against 3 is unchanged, but 3 against 3.0000001
                // counts as changed. Both start at 0 after Clear, so a fresh line reports
                // unchanged.
                if ( this.Qty.Equals(this.PrevQty) )
                    return false;
                else
                    return true;
            }
        }

        public Ordtl1()
        {
            this.Clear();
        }

        public void Clear()
        {
            ServerProdId = "";
            ProductId = 0;
            Qty = 0;
            PrevQty = 0;
            PrcChg = 0;
            // OrderId and Linenumber reset to -1, while Id is left alone. Pltno is not reset
            // either, so it keeps its old value, or null on a new instance.
            OrderId = -1;
            Linenumber = -1;
            PriceOrigin = "";
            NeedsCalc = true;
        }
    }
}
