/*
 * Stores sales reps in a local SQLite file, Reps.db3, under the given folder, and looks them up by
 * row id, by Slsno or by Slsnme. Each query runs inside the inherited locker, so calls on the same
 * instance from different threads are serialized rather than interleaved.
 */
using System.Linq;

using SQLite;

using System.IO;
using Xamarin.Forms;




namespace ScanOrders.PlantsLib 
{
    public class RepDatabase : BaseDatabase
	{
        public RepDatabase(string dbpath)
            : base(Path.Combine(dbpath, "Reps.db3"))
        {
            CreateTable<Rep>();
        }

        public Rep GetRep(int id)
        {
            lock (locker)
            {
                return Table<Rep>().FirstOrDefault(x => x.Id == id);
            }
        }

        public Rep FindRep(string slsno)
        {
            lock (locker)
            {
                return Table<Rep>().FirstOrDefault(x => x.Slsno == slsno);
            }
        }
        public Rep FindRepByName(string name)
        {
            lock (locker)
            {
                return Table<Rep>().FirstOrDefault(x => x.Slsnme == name);
            }
        }


        public bool Contains(string repid) {
            lock (locker)
            {
                // FirstOrDefault yields null when no row matches; if several rows share a Slsno,
                // the first one found counts.
                if (Table<Rep>().FirstOrDefault(x => x.Slsno == repid) == null)
                {
                    return false;
                }
                else {
                    return true;
                }
            }
        }

 

        public void Clear()
        {
            lock (locker)
            {
                DeleteAll<Rep>();
                // Resets the SQLite AUTOINCREMENT counter for the Rep table, so the next inserted
                // rep gets id 1 again; with no sqlite_sequence row for Rep the update changes
                // nothing.
                Execute("update sqlite_sequence set seq = 0 where name = 'Rep';");
            }
        }


    }
}
