/*
 * Stores Product rows in Product.db3 and looks them up by row id, server product id or UPC. It
 * also lists products by plant number or by product id prefix, ordered by Pltnme.
 * cpProductRepository uses FindProduct to skip products that are already stored during a download.
 */
using SQLite;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ScanOrders.PlantsLib
{
    public class ProductDatabase : BaseDatabase
    {
        public ProductDatabase(string dbpath) 
                : base(Path.Combine(dbpath, "Product.db3"))
        {
            CreateTable<Product>(CreateFlags.None);
        }

        public Product GetProduct(int id)
        {
            lock (locker)
            {
                return Table<Product>().FirstOrDefault(x => x.Id == id);
            }
        }

        public Product FindProduct(string product)
        {
            lock (locker)
            {
                return Table<Product>().FirstOrDefault(x => x.ServerProductId == product);
            }
        }

        public Product FindUpc(string upc)
        {
            lock (locker)
            {
                // Returns the first product carrying this UPC, or null when no product has it.
                return Table<Product>().FirstOrDefault(x => x.Upc == upc);
            }
        }

        public List<Product> GetProductsForPltno(string pltno)
        {
            lock (locker)
            {
                return Table<Product>().Where(i => i.Pltno == pltno).OrderBy(x => x.Pltnme).ToList();
            }
        }

        public List<Product> GetFilteredProducts(string prod)
        {
            lock (locker)
            {
                // Prefix match on the server product id, e.g. '1000' matches '10001A1' and
                // '10001B1'. No StringComparison is passed here, unlike the plant name filter.
                return Table<Product>().Where(i => i.ServerProductId.StartsWith(prod)).OrderBy(x => x.Pltnme).ToList();
            }
        }

        public void Clear()
        {
            lock (locker)
            {
                DeleteAll<Product>();
                Execute("update sqlite_sequence set seq = 0 where name = 'Product';");
            }
        }
    }
}
