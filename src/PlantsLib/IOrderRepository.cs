using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ScanOrders.PlantsLib
{
    public interface IOrderRepository
    {
        string LastError { get; }
        event EventHandler<OrderChangedEventArgs> OrderListChanged;
        void Clear();
        void OrderChanged(object sender, OrderChangedEventArgs args);
        void InformClientOfDelete();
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
        Task<bool> uploadorderwrapper(Orderh ord, string action);
        Task<bool> uploadorderasync(Orderh ord, string action);
        bool uploadorder(Orderh ord, string action);
        bool UnlockOrder(Orderh ord);
        bool PrintOrder(Orderh ord);
        bool PrintAll();
    }
}
