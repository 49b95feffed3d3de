/*
 * Wraps the local rep database for the rest of the app and refills it from the server.
 * DownloadReps sends a SELECT through CPGlobals.CPServer and hands the result to parsereps, which
 * empties the Rep table and inserts one row per new slsno; afterwards it blanks the saved RepId
 * setting if that rep no longer exists. The database folder comes from CPGlobals.Settings, not
 * from the settings argument. Failures are logged, shown in an alert dialog and reported as a
 * false return.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using NorviRio;


namespace ScanOrders.PlantsLib
{
    public class cpRepRepository : IRepRepository
    {
        private RepDatabase _repDB;
        private CPSettings _settings;

        private string _lasterror = "";
        public string LastError
        {
            get
            {
                return _lasterror;
            }
        }

        public cpRepRepository(CPSettings settings)
        {
            _settings = settings;

            _repDB = new RepDatabase(CPGlobals.Settings.DatabaseLocation);
        }

        public Rep GetRep(int repID)
        {
            return _repDB.GetRep(repID);
        }

        public Rep FindRep(string slsno)
        {
            return _repDB.FindRep(slsno);
        }
        public Rep FindRepByName(string name)
        {
            return _repDB.FindRepByName(name);
        }
        public int Count()
        {
            return _repDB.GetElements<Rep>().Count();
        }

        /// <summary>
        /// Besides emptying the table and resetting its id counter, this also clears LastError.
        /// </summary>
        public void Clear()
        {
            _repDB.Clear();
            _lasterror = "";
        }

        /// <summary>
        /// Returns a new, unsaved Rep; it reaches the database only through SaveRep.
        /// </summary>
        public Rep Add()
        {
            return new Rep();
        }

        public void SaveRep(Rep rep)
        {
            _repDB.SaveElement<Rep>(rep);
        }

        public List<Rep> GetAllReps()
        {
            return _repDB.GetElements<Rep>().OrderBy(x => x.Slsnme).ToList();
        }

        public bool DownloadReps()
        {
            string sqlrepExec = "SELECT `slsno`,`slsnme` FROM `reps` ORDER BY `slsno`";
            var repsResult = CPGlobals.CPServer.Query(sqlrepExec);

            // A null result means the query itself failed; parsereps is not called, so the stored
            // reps stay as they were.
            if (repsResult == null)
            {
                var err = "DownloadReps: SELECT reps query returned null.";
                cputilities.Log(sqlrepExec);
                cputilities.Log(err);
                Acr.UserDialogs.UserDialogs.Instance.Alert(err, "Error!");
                return false;
            }

            // parsereps reports success with an empty string and failure with a message, so any
            // non-empty text aborts the download.
            var rc = parsereps(repsResult);
            if (rc.Length > 0)
            {
                var err = "DownloadReps: parsing SELECT reps result returned: " + rc;
                cputilities.Log(sqlrepExec);
                cputilities.Log(err);
                Acr.UserDialogs.UserDialogs.Instance.Alert(err, "Error!");
                return false;
            }

            // After the refresh, the chosen rep may be gone; an unknown RepId is blanked so the
            // settings do not keep pointing at a missing rep.
            if (!string.IsNullOrEmpty(CPGlobals.Settings.RepId))
            {
                if (_repDB.FindRep(CPGlobals.Settings.RepId) == null)
                {
                    CPGlobals.Settings.RepId = "";
                }
            }

            cputilities.Log("DownloadRep - End");
            return true;
        }

        private string parsereps(CP_RESULT result)
        {
            cputilities.Log("parsereps - START");

            if (result == null)
            {
                var errmsg = "Error loading results, result is null";
                cputilities.Log(errmsg);
                cputilities.Log("parsereps - END");
                return errmsg;
            }

            // Replaces rather than merges: every local rep is removed before the server rows are
            // inserted.
            _repDB.DeleteAll<Rep>();

            // Columns are taken by position, matching the SELECT order of slsno, then slsnme.
            var slsnocol = result.FieldValues.Columns[0];
            var slsnmecol = result.FieldValues.Columns[1];

            if (slsnocol == null)
            {
                return "slsno column not found in query result.";
            }

            if (slsnmecol == null)
            {
                return "slsnme column not found in query result.";
            }

            foreach (DataRow row in result.FieldValues.Rows)
            {
                var slsno = (string)row[slsnocol];

                // Skips a slsno already inserted in this pass, so if the server sends "100" twice,
                // only the first name is kept.
                if (!_repDB.Contains(slsno)) {
                    var rep = new Rep();
                    rep.Slsno = (string)row[slsnocol];
                    rep.Slsnme = (string)row[slsnmecol];

                    _repDB.SaveElement<Rep>(rep);
                }
            }

            cputilities.Log("parsereps - END");

            return "";
        }


        public void CreateDummyData()
        {
            cputilities.Log("CreateDummyData - START");

            // Uses DeleteAll directly, so unlike Clear, the id counter is not reset and the four
            // sample reps continue from the previous ids.
            _repDB.DeleteAll<Rep>();

            var rep = new Rep();
            rep.Slsno = "100";
            rep.Slsnme = "Sam";
            _repDB.SaveElement(rep);

            rep = new Rep();
            rep.Slsno = "110";
            rep.Slsnme = "Dave";
            _repDB.SaveElement(rep);

            rep = new Rep();
            rep.Slsno = "111";
            rep.Slsnme = "Olivia";
            _repDB.SaveElement(rep);

            rep = new Rep();
            rep.Slsno = "212";
            rep.Slsnme = "Jerry";
            _repDB.SaveElement(rep);

            cputilities.Log("CreateDummyData - END");
        }


    }


}
