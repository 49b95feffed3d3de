/*
 * SQLite row for one tracked item of a product. It names the product and its source, each by local
 * id and by server id, and adds a location segment, plant and sell dates, a Forsale amount and a
 * UPC. The constructor runs Clear so most strings start empty instead of null.
 */
using SQLite;

namespace ScanOrders.PlantsLib
{
    public class Prdtl2: IHasId
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public string Trackid { get; set; }
        public int ProductId { get; set; }
        public string ServerProductId { get; set; }
        public string Pltno { get; set; }

        public string Pltnme { get; set; }
        public int SourceId { get; set; }
        public string ServerSourceId { get; set; }
        public string Locseg { get; set; }
        public string Plantdate { get; set; }
        public string Selldate { get; set; }
        public double Forsale { get; set; }
        public string Upc { get; set; }

        public Prdtl2()
        {
            this.Clear();
        }

        public void Clear()
        {
            Id = 0;
            Trackid = "";
            this.ServerProductId = "";
            // ProductId and SourceId reset to -1 while Id resets to 0. Plantdate and Selldate are
            // not touched by Clear and stay null on a new instance.
            ProductId = -1;
            Pltno = "";
            Pltnme = "";
            SourceId = -1;
            this.ServerSourceId = "";
            Locseg = "";
            Forsale = 0;
            Upc = "";
        }
    }
}
