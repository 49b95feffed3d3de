using System.Collections.Generic;

namespace ScanOrders.PlantsLib
{
    public interface IPlantRepository
    {
        string LastError { get; }
        void Clear();
        Plant GetPlant(int pid);
        Plant FindPlant(string pltno);
        void SavePlant(Plant plt);
        void LoadPlants(List<Plant> pltlist);
        List<Plant> GetAllPlants();
        List<string> GetAllPlantNames();
        List<Plant> GetFilteredPlants(string filterstring);
    }
}
