/*
 * Declares the customer table's operations: counts, lookup, clearing, listing, a download and a
 * LastError text.
 */
using System.Collections.Generic;

namespace ScanOrders.PlantsLib
{
    public interface ICustRepository
    {
        string LastError { get; }
        int Count();
        Customer FindCustomer(string serverID);
        int Count(string cust);
        void Clear();
        List<Customer> GetAllCustomers();
        bool DownloadCustomers();
    }
}
