/*
 * Product row in SQLite with a catalogue price in CatPrc and up to six volume tiers. Each tier
 * pairs a quantity in VolqtyN with a price in VolpriceN. GetQtyForVolumeLevel and
 * GetPriceForVolumeLevel pick a tier by its 1-based number, so tiers can be read in a loop instead
 * of by naming each property.
 */
using System;
using SQLite;

namespace ScanOrders.PlantsLib
{
    public class Product: IHasId
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public string Pltno { get; set; }
        public string ServerProductId { get; set; }
        public string Pltnme { get; set; }
        public string ProdDescr { get; set; }
        public double CatPrc { get; set; }
        public string Upc { get; set; }
        public bool Volume { get; set; }
        public double Volqty1 { get; set; }
        public double Volqty2 { get; set; }
        public double Volqty3 { get; set; }
        public double Volqty4 { get; set; }
        public double Volqty5 { get; set; }
        public double Volqty6 { get; set; }
        public double Volprice1 { get; set; }
        public double Volprice2 { get; set; }
        public double Volprice3 { get; set; }
        public double Volprice4 { get; set; }
        public double Volprice5 { get; set; }
        public double Volprice6 { get; set; }
        public double Left { get; set; }

        public Product()
        {
            this.Clear();
        }

        /// <summary>
        /// Returns the tier quantity as an int. Any idx outside 1 to 6, including 0, falls through
        /// the switch and yields 0.
        /// </summary>
        public int GetQtyForVolumeLevel(int idx)
        {
            int rv = 0;

            switch (idx)
            {
                case 1:
                    // Convert.ToInt32 rounds to nearest with ties to even, so 2.5 becomes 2 and
                    // 3.5 becomes 4. A value beyond int range throws OverflowException.
                    rv = Convert.ToInt32(this.Volqty1);
                    break;
                case 2:
                    rv = Convert.ToInt32(this.Volqty2);
                    break;
                case 3:
                    rv = Convert.ToInt32(this.Volqty3);
                    break;
                case 4:
                    rv = Convert.ToInt32(this.Volqty4);
                    break;
                case 5:
                    rv = Convert.ToInt32(this.Volqty5);
                    break;
                case 6:
                    rv = Convert.ToInt32(this.Volqty6);
                    break;
            }

            return rv ;
        }

        /// <summary>
        /// Same 1-to-6 mapping as GetQtyForVolumeLevel, but the price comes back as stored. An
        /// out-of-range idx gives 0, which cannot be told apart from a tier priced at 0.
        /// </summary>
        public double GetPriceForVolumeLevel(int idx)
        {
            double rv = 0;

            switch (idx)
            {
                case 1:
                    rv = this.Volprice1;
                    break;
                case 2:
                    rv = this.Volprice2;
                    break;
                case 3:
                    rv = this.Volprice3;
                    break;
                case 4:
                    rv = this.Volprice4;
                    break;
                case 5:
                    rv = this.Volprice5;
                    break;
                case 6:
                    rv = this.Volprice6;
                    break;
            }

            return rv;
        }

        public void Clear()
        {
            // Clear resets the ids, names, CatPrc, Upc and Left, but not Volume or any tier field.
            // A reused instance therefore keeps its old volume pricing.
            Id = 0;
            this.ServerProductId = "";
            Pltno = "";
            Pltnme = "";
            ProdDescr = "";
            CatPrc = 0;
            Upc = "";
            Left = 0;
        }
    }
}
