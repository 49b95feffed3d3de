/*
 * Contract for Prdtl2 records: find one by trackid, list all or those for a source, clear, and
 * download inventory.
 */
using System.Collections.Generic;

namespace ScanOrders.PlantsLib
{
    public interface IPrdtl2Repository
    {
        string LastError { get; }
        void Clear();
        Prdtl2 FindPrdtl2(string trackid);
        List<Prdtl2> GetAllPrdtl2s();
        List<Prdtl2> GetPrdtl2sForLocation(string source);
        string DownloadInventory();
    }
}
