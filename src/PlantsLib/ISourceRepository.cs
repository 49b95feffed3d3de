using System.Collections.Generic;

namespace ScanOrders.PlantsLib
{
    public interface ISourceRepository
    {
        string LastError { get; }
        Source GetSource(int srcID);
        Source FindSource(string src);
        Source FindSourceByName(string name);
        int Count();
        void Clear();
        Source Add();
        void SaveSource(Source src);
        List<Source> GetAllSources();
        List<Source> GetFilteredSources(string filterstr);
        void CreateDummyData();
    }
}
