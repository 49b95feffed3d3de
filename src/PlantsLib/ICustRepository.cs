using System.Collections.Generic;

namespace ScanOrders.PlantsLib
{
    public interface ICustRepository
    {
        string LastError { get; }
        int Count();
        Customer GetCustomer(int custID);
        Customer FindCustomer(string serverID);
        int Count(string cust);
        void Clear();
        void ClearCust(Customer cust);
        Customer Add();
        void SaveCustomer(Customer c);
        List<Customer> GetAllCustomers();
        bool DownloadCustomers();
        void CreateDummyData();
    }
}
