/*
 * Holds Ordtl1 line items in Ordtl1.db3, each tied to an order through OrderId and to a product
 * through ServerProdId. Queries return lists that are fully built under the base locker, and
 * DeleteOrder reuses GetOrderItems to remove an order's lines one at a time.
 */
using SQLite;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ScanOrders.PlantsLib
{
    public class Ordtl1Database : BaseDatabase
    {
        public Ordtl1Database(string dbpath) 
                : base(Path.Combine(dbpath, "Ordtl1.db3"))
        {
            CreateTable<Ordtl1>(CreateFlags.None);
        }

        /// <summary>
        /// Returns the order items for a given order.
        /// </summary>
        public IEnumerable<Ordtl1> GetOrderItems(int orderId)
        {
            lock (locker)
            {
                return Table<Ordtl1>().Where(i => i.OrderId == orderId).ToList();
            }
        }

        /// <summary>
        /// Runs the same OrderId query as GetOrderItems; an order with no lines gives an empty list
        /// rather than null.
        /// </summary>
        public IEnumerable<Ordtl1> GetAllOrderItems(int orderId)
        {
            lock (locker)
            {
                return Table<Ordtl1>().Where(i => i.OrderId == orderId).ToList();
            }
        }

        public Ordtl1 FindOrderItem(int orderId, string productId)
        {
            lock (locker)
            {
                return Table<Ordtl1>().FirstOrDefault(x =>x.OrderId == orderId && x.ServerProdId == productId);
            }
        }

        public void DeleteOrder(int orderId)
        {
            lock (locker)
            {
                // The nested lock on locker works because C# locks are re-entrant on the same
                // thread, and ToList has read every row before the first delete.
                var items = GetOrderItems(orderId);
                foreach (Ordtl1 o in items)
                {
                    DeleteElement<Ordtl1>(o.Id);
                }
            }
        }

        public void Clear()
        {
            lock (locker)
            {
                DeleteAll<Ordtl1>();
                Execute("update sqlite_sequence set seq = 0 where name = 'Ordtl1';");
            }
        }
    }
}
