/*
 * Stores Prdtl2 rows in Prdtl2.db3 and looks them up by row id, Trackid, source id or product
 * server id, each query under the base locker. Single lookups return null on no match, and list
 * queries return empty lists.
 */
using System;

using System.Collections.Generic;
using SQLite;
using System.IO;
using System.Linq;

namespace ScanOrders.PlantsLib
{
    public class Prdtl2Database : BaseDatabase
    {
        public Prdtl2Database(string dbpath) 
                : base(Path.Combine(dbpath, "Prdtl2.db3"))
        {
            CreateTable<Prdtl2>(CreateFlags.None);
        }

        public Prdtl2 GetPrdtl2(int lid)
        {
            lock (locker)
            {
                return Table<Prdtl2>().FirstOrDefault(x => x.Id == lid);
            }
        }

        public Prdtl2 FindPrdtl2(string trackid)
        {
            lock (locker)
            {
                return Table<Prdtl2>().FirstOrDefault(x => x.Trackid == trackid);
            }
        }

        public List<Prdtl2> GetPrdtl2sForLocation(string source)
        {
            lock (locker)
            {
                return Table<Prdtl2>().Where(i => i.ServerSourceId == source).ToList();
            }
        }

        public List<Prdtl2> GetPrdtl2sForProduct(string product)
        {
            lock (locker)
            {
                return Table<Prdtl2>().Where(i => i.ServerProductId == product).ToList();
            }
        }

        public List<Prdtl2> GetFilteredPrdtl2sForLocation(string sourcestring, string filterstring)
        {
            lock (locker)
            {
                StringComparison strcomp = StringComparison.CurrentCultureIgnoreCase;
                // Both conditions must hold: the source id must match exactly, while Pltnme only
                // has to start with filterstring, ignoring case. Unlike the plant filter, the
                // results are not sorted.
                return Table<Prdtl2>().Where(i => i.ServerSourceId == sourcestring && i.Pltnme.StartsWith(filterstring, strcomp)).ToList();
            }
        }
        
        public void Clear()
        {
            lock (locker)
            {
                DeleteAll<Prdtl2>();
                // Resetting Prdtl2's sqlite_sequence row restarts its AUTOINCREMENT ids at 1.
                Execute("update sqlite_sequence set seq = 0 where name = 'Prdtl2';");
            }
        }
    }
}
