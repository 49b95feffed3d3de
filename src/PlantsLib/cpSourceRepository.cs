/*
 * Wraps the local source database for the rest of the app: lookups, counts, sorted lists and saves
 * pass straight through to SourceDatabase, which the constructor opens in the folder named by
 * CPGlobals.Settings. Lists handed out are ordered by Sname. CreateDummyData replaces the table
 * with eleven sample sources, Field1 to Field11.
 */
using System.Data;
using System.Collections.Generic;
using System.Linq;
using NorviRio;
using Plugin.Settings;
using Xamarin.Forms;

namespace ScanOrders.PlantsLib
{
    public class cpSourceRepository : ISourceRepository 
    {
        private SourceDatabase _sourceDB;
        private CPSettings _settings;
        /// <summary>
        /// Starts empty; in this class only CreateDummyData writes to it, setting it back to empty.
        /// </summary>
        private string _lasterror = "";
        public string LastError
        {
            get
            {
                return _lasterror;
            }
        }

        public cpSourceRepository(CPSettings settings)
        {
            _settings = settings;

            _sourceDB = new SourceDatabase(CPGlobals.Settings.DatabaseLocation);
    }

        public Source GetSource(int srcID)
        {
            return _sourceDB.GetSource(srcID);
        }

        public Source FindSource(string src)
        {
            return _sourceDB.FindSource(src);
        }

        public Source FindSourceByName(string name)
        {
            return _sourceDB.FindSourceByName(name);
        }

        public int Count()
        {
            return _sourceDB.GetElements<Source>().Count();
        }

        /// <summary>
        /// Empties the table and restarts its id counter; LastError is not touched here, unlike in
        /// CreateDummyData.
        /// </summary>
        public void Clear()
        {
            _sourceDB.Clear();
        }


        /// <summary>
        /// Hands back a new, unsaved Source; call SaveSource to store it.
        /// </summary>
        public Source Add()
        {
            return new Source();
        }

        public void SaveSource(Source src)
        {
            _sourceDB.SaveElement<Source>(src);
        }

        public List<Source> GetAllSources()
        {
            // Sorted by display name, so the order does not depend on insert order.
            return _sourceDB.GetElements<Source>().OrderBy(x => x.Sname).ToList();
        }

        /// <summary>
        /// The database returns prefix matches on ServerSourceId unsorted, and this re-sorts them
        /// by Sname. For example, the filter "Field1" matches Field1, Field10 and Field11, which
        /// come back as Field Eleven, Field One, Field Ten.
        /// </summary>
        public List<Source> GetFilteredSources(string filterstr)
        {
            return _sourceDB.GetFilteredSources(filterstr).OrderBy(x => x.Sname).ToList();
        }

        public void CreateDummyData()
        {
            cputilities.Log("CreateDummyData - START");
            _lasterror = "";
            // Uses DeleteAll rather than Clear, so the autoincrement counter is not reset and the
            // sample rows take ids after the old ones.
            _sourceDB.DeleteAll<Source>();

            var source = new Source();
            source.ServerSourceId = "Field1";
            source.Sname = "Field One";
            _sourceDB.SaveElement(source);

            source = new Source();
            source.ServerSourceId = "Field2";
            source.Sname = "Field Two";
            _sourceDB.SaveElement(source);

            source = new Source();
            source.ServerSourceId = "Field3";
            source.Sname = "Field Three";
            _sourceDB.SaveElement(source);

            source = new Source();
            source.ServerSourceId = "Field4";
            source.Sname = "Field Four";
            _sourceDB.SaveElement(source);

            source = new Source();
            source.ServerSourceId = "Field5";
            source.Sname = "Field Five";
            _sourceDB.SaveElement(source);

            source = new Source();
            source.ServerSourceId = "Field6";
            source.Sname = "Field Six";
            _sourceDB.SaveElement(source);

            source = new Source();
            source.ServerSourceId = "Field7";
            source.Sname = "Field Seven";
            _sourceDB.SaveElement(source);

            source = new Source();
            source.ServerSourceId = "Field8";
            source.Sname = "Field Eight";
            _sourceDB.SaveElement(source);

            source = new Source();
            source.ServerSourceId = "Field9";
            source.Sname = "Field Nine";
            _sourceDB.SaveElement(source);

            source = new Source();
            source.ServerSourceId = "Field10";
            source.Sname = "Field Ten";
            _sourceDB.SaveElement(source);

            source = new Source();
            source.ServerSourceId = "Field11";
            source.Sname = "Field Eleven";
            _sourceDB.SaveElement(source);

            cputilities.Log("CreateDummyData - END");
        }



    }
}
