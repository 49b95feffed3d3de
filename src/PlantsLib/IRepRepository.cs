/*
 * Contract for Rep records: find by slsno, count, clear, list all, and a download that returns a
 * bool.
 */
using System.Collections.Generic;

namespace ScanOrders.PlantsLib
{
    public interface IRepRepository
    {
        string LastError { get; }
        Rep FindRep(string slsno);
        int Count();
        void Clear();
        List<Rep> GetAllReps();
        bool DownloadReps();
    }
}
