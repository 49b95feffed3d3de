using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace ScanOrders.PlantsLib
{
    /// <summary>
    /// Base for the local SQLite tables. Passing true to the base constructor stores DateTime
    /// values as ticks.
    /// </summary>
    public class BaseDatabase : SQLiteConnection
    {
        /// <summary>
        /// The lock object is static, so access is serialized across all databases derived from
        /// this class, not per connection.
        /// </summary>
        protected static object locker = new object();
        /// <summary>
        /// This is static and overwritten by each new instance, so it holds the most recently
        /// opened file.
        /// </summary>
        protected static string dbLocation;

        public BaseDatabase(string dbfile) : base(dbfile, true)
        {
            // Be very careful about what bool value you pass for storeDateTimeAsTicks parameter
            // in the base constructor. If you set it to false then DateTime values will be stored
            // as strings that make it difficult to compare dates within SQL statements.
            // However, if you set it to true then SQLite does not know how to display DateTime
            // values if you browse to the database. Either approach will do. SQLite does not have
            // a native DateTime SQL type.

            dbLocation = dbfile;
        }

        public IEnumerable<T> GetElements<T>() where T : IHasId, new()
        {
            lock (locker)
            {
                // ToList runs the query while the lock is held. Callers also cast the result to
                // List<T>, which relies on this concrete type.
                return (from i in Table<T>() select i).ToList();
            }
        }

        public int SaveElement<T>(T item) where T : IHasId
        {
            lock (locker)
            {
                // An Id of 0 marks a new row. Any other value is treated as existing and updated.
                if (item.Id != 0)
                {
                    Update(item);
                    return Convert.ToInt32(item.Id);
                }
                else
                {
                    // In SQLite-net, Insert returns the number of rows added, not the new id. The
                    // generated id is set on item.
                    return Insert(item);
                }
            }
        }

        public int DeleteElement<T>(int id) where T : IHasId, new()
        {
            lock (locker)
            {
                return Delete<T>(id);
            }
        }

        public int Count<T>() where T : IHasId, new()
        {
            lock (locker)
            {
                return Table<T>().Select(i => i).Count();
            }
        }
    }
}
