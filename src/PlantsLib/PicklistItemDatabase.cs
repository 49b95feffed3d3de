/*
 * Keeps PicklistItem rows in a SQLite file named Picklist.db3 under the given folder. It answers
 * queries by order and trackid, by order and product, or by order alone, and can delete one
 * order's rows or all of them. Each query holds the base class's locker, so calls from different
 * threads on the same instance don't interleave.
 */
using SQLite;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ScanOrders.PlantsLib
{
    /// <summary>
    /// Local pick list store in Picklist.db3.
    /// </summary>
    public class PicklistItemDatabase : BaseDatabase
    {
        public PicklistItemDatabase(string dbpath)
                : base(Path.Combine(dbpath, "Picklist.db3"))
        {
            // Creates the table when it is missing, so a new file is ready to use at once.
            CreateTable<PicklistItem>(CreateFlags.None);
        }

        public PicklistItem FindPicklistItem(int orderId, string trackid)
        {
            lock (locker)
            {
                // Gives null when the order has no pick of that trackid; if there are several, it
                // gives whichever one the query returns first.
                return Table<PicklistItem>().FirstOrDefault(x => x.OrderId == orderId && x.Trackid == trackid);
            }
        }

        /// <summary>
        /// The picks of one product in an order, in the order they were made.
        /// </summary>
        public List<PicklistItem> GetPicklistItemsForProduct(int orderId, int productId)
        {
            lock (locker)
            {
                // Id autoincrements, so sorting by it gives the picks in the order they were first
                // saved.
                return Table<PicklistItem>().Where(x => x.OrderId == orderId && x.ProductId == productId).OrderBy(x => x.Id).ToList();
            }
        }

        public List<PicklistItem> GetPicklistForOrder(int orderId)
        {
            lock (locker)
            {
                // Same Id ordering as the per-product query, here over every product of the order.
                return Table<PicklistItem>().Where(x => x.OrderId == orderId).OrderBy(x => x.Id).ToList();
            }
        }

        public void DeleteOrder(int orderId)
        {
            lock (locker)
            {
                Table<PicklistItem>().Delete(x => x.OrderId == orderId);
            }
        }

        public void Clear()
        {
            lock (locker)
            {
                DeleteAll<PicklistItem>();
                // DeleteAll leaves the autoincrement counter as it was; setting it back to 0 in
                // sqlite_sequence makes the next new Id start at 1 again.
                Execute("update sqlite_sequence set seq = 0 where name = 'PicklistItem';");
            }
        }
    }
}
