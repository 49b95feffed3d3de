/*
 * Wraps a PlantDatabase for the rest of the app. Single lookups, saves and filters pass straight
 * through, and full listings are sorted by plant name. LoadPlants is the bulk path that
 * parseproducts calls, and it inserts the whole list in one transaction.
 */
using System.Collections.Generic;
using SQLite;
using System.Data;
using System.Linq;

namespace ScanOrders.PlantsLib
{
    public class cpPlantRepository : IPlantRepository
    {
        PlantDatabase _plantDB;
        CPSettings _settings;

        private string _lasterror = "";
        public string LastError { get { return _lasterror; } }

        public cpPlantRepository(CPSettings settings)
        {
            _settings = settings;
            // The database folder is read from CPGlobals.Settings, not from the settings argument,
            // which is only stored.
            _plantDB = new PlantDatabase(CPGlobals.Settings.DatabaseLocation);
        }

        public void Clear()
        {
            _plantDB.Clear();
        }

        public Plant GetPlant(int pid)
        {
            return _plantDB.GetPlant(pid);
        }

        public Plant FindPlant(string pltno)
        {
            return _plantDB.FindPlant(pltno);
        }

        public void SavePlant (Plant plt)
        {
            _plantDB.SaveElement(plt);
        }

        public void LoadPlants (List<Plant> pltlist)
        {
            // RunInTransaction commits all the rows together, so a failing insert leaves none of
            // this batch saved.
            _plantDB.RunInTransaction(() =>
            {
                _plantDB.InsertAll(pltlist, true);
            });
        }

        public List<Plant> GetAllPlants()
        {
            var list = (List<Plant>)_plantDB.GetElements<Plant>();
            var reslist = list.OrderBy(x => x.Pltnme).ToList();
            return reslist;
        }

        public List<string> GetAllPlantNames()
        {
            return _plantDB.GetAllPlantNames();      
        }

        public List<Plant> GetFilteredPlants(string filterstring)
        {
            return _plantDB.GetFilteredPlants(filterstring);
        }
    }
}
