/*
 * Declares picklist item operations per order: lookup by track id, all or top three items per
 * product, saving with a changed flag, deletion, parsing server rows and uploading.
 */
using System.Collections.Generic;
using NorviRio;

namespace ScanOrders.PlantsLib
{
    public interface IPicklistItemRepository
    {
        string LastError { get; }
        PicklistItem FindPicklistItem(int orderId, string trackid);
        List<PicklistItem> GetPicklistItemsForProduct(int orderId, int productId);
        List<PicklistItem> GetTop3PicklistItemsForProduct(int orderId, int productId);
        void SavePicklistItem(PicklistItem item, bool markchanged);
        void DeletePicklistForOrder(int orderId);
        void Clear();
        int ParsePickItems(CP_RESULT picks);
        string UploadPicklist(int orderId, bool uploaded);
    }
}
