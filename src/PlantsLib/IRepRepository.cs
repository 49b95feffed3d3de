using System.Collections.Generic;

namespace ScanOrders.PlantsLib
{
    public interface IRepRepository
    {
        string LastError { get; }
        Rep GetRep(int repID);
        Rep FindRep(string slsno);
        Rep FindRepByName(string name);
        int Count();
        void Clear();
        Rep Add();
        void SaveRep(Rep rep);
        List<Rep> GetAllReps();
        bool DownloadReps();
        void CreateDummyData();
    }
}
