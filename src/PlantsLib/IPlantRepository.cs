/*
 * Contract for a store of Plant records: clearing it, saving one, loading a list, reading all, and
 * a last-error text.
 */
using System.Collections.Generic;

namespace ScanOrders.PlantsLib
{
    public interface IPlantRepository
    {
        string LastError { get; }
        void Clear();
        void SavePlant(Plant plt);
        void LoadPlants(List<Plant> pltlist);
        List<Plant> GetAllPlants();
    }
}
