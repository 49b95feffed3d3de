using System.Collections.Generic;

namespace ScanOrders.PlantsLib
{
    public interface IPrdtl2Repository
    {
        string LastError { get; }
        void Clear();
        Prdtl2 GetPrdtl2(int lid);
        Prdtl2 FindPrdtl2(string trackid);
        List<Prdtl2> GetAllPrdtl2s();
        List<Prdtl2> GetPrdtl2sForLocation(string source);
        List<Prdtl2> GetFilteredPrdtl2sForLocation(string source, string filter);
        List<Prdtl2> GetPrdtl2sForProduct(string product);
        string DownloadInventory();
        void CreateDummyData();
    }
}
