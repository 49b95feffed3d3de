/*
 * Stores Customer rows in a Custs.db3 SQLite file under the given folder and creates the table on
 * construction. Every lookup and the clear run under the base class's locker, so threads sharing
 * this object take turns. Lookups return null when no row matches.
 */
using SQLite;
using System.IO;
using System.Linq;

namespace ScanOrders.PlantsLib
{
    public class CustDatabase : BaseDatabase
    {
        public CustDatabase(string dbpath) 
                : base(Path.Combine(dbpath, "Custs.db3"))
        {
            CreateTable<Customer>(CreateFlags.None);
        }

        public Customer GetCustomer(int id)
        {
            lock (locker)
            {
                return Table<Customer>().FirstOrDefault(x => x.Id == id);
            }
        }

        public Customer FindCustomer(string serverId)
        {
            lock (locker)
            {
                return Table<Customer>().FirstOrDefault(x => x.ServerId == serverId);
            }
        }

        public bool Contains (string serverid)
        {
            lock (locker)
            {
                Customer c = Table<Customer>().FirstOrDefault(x => x.ServerId == serverid);
                if (c == null)
                    return false;
                return true;
            }
        }

        public void Clear ()
        {
            lock (locker)
            {
                DeleteAll<Customer>();
                // Resetting the sqlite_sequence counter makes the next AUTOINCREMENT id start
                // again at 1 once the table is empty; the update changes nothing if the table has
                // no sequence row.
                Execute("update sqlite_sequence set seq = 0 where name = 'Customer';");
            }
        }
    }
}
