/*
 * Keeps Orderh rows in Orders.db3 under the given folder, creating the table on construction, and
 * looks them up by row id or order number under the base locker; a missing match yields null.
 */
using SQLite;
using System.IO;
using System.Linq;

namespace ScanOrders.PlantsLib
{
    public class OrderDatabase : BaseDatabase
    {
        public class MaxId
        {
            public int id { get; set; }
        };

        public OrderDatabase(string dbpath) 
                : base(Path.Combine(dbpath, "Orders.db3"))
        {
            CreateTable<Orderh>(CreateFlags.None);
        }

        public Orderh GetOrder(int id)
        {
            lock (locker)
            {
                return Table<Orderh>().FirstOrDefault(x => x.Id == id);
            }
        }

        public Orderh FindOrder(string orderno)
        {
            lock (locker)
            {
                return Table<Orderh>().FirstOrDefault(x => x.Orderno == orderno);
            }
        }

        public void Clear()
        {
            lock (locker)
            {
                DeleteAll<Orderh>();
                // As with the other tables, resetting sqlite_sequence restarts Orderh's
                // AUTOINCREMENT ids at 1 once the table is empty.
                Execute("update sqlite_sequence set seq = 0 where name = 'Orderh';");
            }
        }
    }
}
