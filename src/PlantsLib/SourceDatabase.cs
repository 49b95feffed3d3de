/*
 * Keeps the list of sources in a local SQLite file, Sources.db3, with lookups by row id, by
 * ServerSourceId or by Sname, a prefix filter and a full clear. Every method takes the inherited
 * locker first, so these calls never run concurrently with each other on one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SQLite;

using System.IO;
using Xamarin.Forms;

using System.Data;


namespace ScanOrders.PlantsLib
{
    public class SourceDatabase : BaseDatabase
    {
        public SourceDatabase(string dbpath)
            : base(Path.Combine(dbpath, "Sources.db3"))
        {
            CreateTable<Source>();
        }

        public Source GetSource(int id)
        {
            lock (locker)
            {
                return Table<Source>().FirstOrDefault(x => x.Id == id);
            }
        }

        public Source FindSource(string src)
        {
            lock (locker)
            {
                return Table<Source>().FirstOrDefault(x => x.ServerSourceId == src);
            }
        }

        public Source FindSourceByName(string name)
        {
            lock (locker)
            {
                return Table<Source>().FirstOrDefault(x => x.Sname == name);
            }
        }


        public bool Contains(string src)
        {
            lock (locker)
            {
                if (Table<Source>().FirstOrDefault(x => x.ServerSourceId == src) == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public List<Source> GetFilteredSources(string filterstring)
        {
            lock (locker)
            {
                // Case-insensitive prefix match on ServerSourceId: a filter of "fi" keeps "Field1"
                // and "FIELD2" but not "MyField"; results come back unsorted, so callers order
                // them.
                return Table<Source>().Where(i => i.ServerSourceId.StartsWith(filterstring, StringComparison.CurrentCultureIgnoreCase)).ToList();
            }
        }
        public void Clear()
        {
            lock (locker)
            {
                DeleteAll<Source>();
                // Restarts the autoincrement counter for Source, so ids begin at 1 after clearing.
                Execute("update sqlite_sequence set seq = 0 where name = 'Source';");
            }
        }


    }
}
