/*
 * Contract for Source records: find one by src, count, clear, save one and list all, with a
 * last-error text.
 */
using System.Collections.Generic;

namespace ScanOrders.PlantsLib
{
    public interface ISourceRepository
    {
        string LastError { get; }
        Source FindSource(string src);
        int Count();
        void Clear();
        void SaveSource(Source src);
        List<Source> GetAllSources();
    }
}
