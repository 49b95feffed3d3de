/*
 * Declares the order header table's operations: lookups, adding, updating and deleting, clearing
 * data and locks, a download per customer, uploads of one or all orders with an action text, and
 * an OrderListChanged event.
 */
using System;
using System.Collections.Generic;

namespace ScanOrders.PlantsLib
{
    public interface IOrderRepository
    {
        string LastError { get; }
        event EventHandler<OrderChangedEventArgs> OrderListChanged;
        void Clear();
        bool NeedsUpload();
        bool NeedsUpload(Orderh ord);
        Orderh GetOrder(int ordId);
        Orderh FindOrder(string orderno);
        bool ClearLocks();
        void ClearData();
        Orderh Add();
        void Update(Orderh orderh);
        void DeleteOrder(Orderh ord);
        List<Orderh> GetAllOrders();
        int DownloadOrders(Customer cust);
        bool UploadAllOrders(string action);
        bool UploadOrder(Orderh ord, string action);
        bool PrintAll();
    }
}
