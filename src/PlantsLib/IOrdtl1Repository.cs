/*
 * Declares the order line operations per order: reading, adding or updating, deleting, pricing a
 * line by reference, parsing server detail rows and uploading lines, plus an OrderChanged event.
 */
using System;
using System.Collections.Generic;
using NorviRio;

namespace ScanOrders.PlantsLib
{
    public interface IOrdtl1Repository
    {
        string LastError { get; }
        event EventHandler<OrderChangedEventArgs> OrderChanged;
        List<Ordtl1> GetOrderItems(int orderId);
        List<Ordtl1> DumpTable();
        void Clear();
        void DeleteOrder(int orderId);
        bool CheckForChanges(int orderId);
        Ordtl1 AddOrUpdateOrderItem(int orderid, Prdtl2 prdtl2, double qty);
        void CalcPrice(ref Ordtl1 lineitem);
        int ParseDetails(CP_RESULT detailresult);
        bool UploadOrderItems(Orderh ord);
    }
}
