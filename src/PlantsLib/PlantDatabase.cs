/*
 * Stores Plant rows in Plants.db3 and answers lookups by id or plant number, plus listings ordered
 * by plant name. Each method holds the base locker while it reads or clears the table.
 */
using System;
using SQLite;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ScanOrders.PlantsLib
{
    public class PlantDatabase : BaseDatabase
    {
        public PlantDatabase(string dbpath) 
                : base(Path.Combine(dbpath, "Plants.db3"))
        {
            CreateTable<Plant>(CreateFlags.None);
        }

        public Plant GetPlant(int id)
        {
            lock (locker)
            {
                return Table<Plant>().FirstOrDefault(x => x.Id == id);
            }
        }

        /// <summary>
        /// Returns the row id of the first plant with this number, or -1 when none exists, so
        /// callers can test for absence without a null check.
        /// </summary>
        public int FindPltid(string pltno)
        {
            lock (locker)
            {
                Plant plnt = Table<Plant>().FirstOrDefault(x => x.Pltno == pltno);
                if (plnt == null)
                    return -1;
                return plnt.Id;
            }
        }

        public Plant FindPlant(string pltno)
        {
            lock (locker)
            {
                return Table<Plant>().FirstOrDefault(x => x.Pltno == pltno);
            }
        }

        public List<string> GetAllPlantNames()
        {
            lock (locker)
            {
                // The cast requires GetElements to return a List<Plant>; names come out sorted by
                // Pltnme, e.g. 'A Fine Tree' before 'A Mighty Fine Plant'.
                var list = ((List<Plant>)GetElements<Plant>()).OrderBy(x => x.Pltnme).ToList();
                List<string> retlist = new List<string>();
                foreach (Plant pl in list)
                {
                    retlist.Add(pl.Pltnme);
                }
                return retlist;
            }
        }

        public List<Plant> GetFilteredPlants(string filterstring)
        {
            lock (locker)
            {
                StringComparison strcomp = StringComparison.CurrentCultureIgnoreCase;
                // Keeps plants whose name begins with filterstring, ignoring case, and sorts them
                // by name; e.g. 'a fine' matches 'A Fine Plant' and 'A Fine Tree'.
                return Table<Plant>().Where(i => i.Pltnme.StartsWith(filterstring, strcomp)).OrderBy(x => x.Pltnme).ToList();
            }
        }

        public void Clear()
        {
            lock (locker)
            {
                DeleteAll<Plant>();
                Execute("update sqlite_sequence set seq = 0 where name = 'Plant';");
            }
        }
    }
}
