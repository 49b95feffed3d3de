using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using NorviRio;

namespace ScanOrders.PlantsLib
{
    /// <summary>
    /// Repository of the picks (PicklistItem) of the orders on the handheld.
    /// </summary>
    public class cpPicklistItemRepository : IPicklistItemRepository
    {
        private PicklistItemDatabase _picklistDB;

        private string _lasterror = "";
        public string LastError
        {
            get { return _lasterror; }
        }

        public cpPicklistItemRepository()
        {
            _picklistDB = new PicklistItemDatabase(CPGlobals.Settings.DatabaseLocation);
        }

        public PicklistItem FindPicklistItem(int orderId, string trackid)
        {
            return _picklistDB.FindPicklistItem(orderId, trackid);
        }

        public List<PicklistItem> GetPicklistItemsForProduct(int orderId, int productId)
        {
            return _picklistDB.GetPicklistItemsForProduct(orderId, productId);
        }

        /// <summary>
        /// The first three picks of the product that have a quantity; an order line has room for
        /// three trackids.
        /// </summary>
        public List<PicklistItem> GetTop3PicklistItemsForProduct(int orderId, int productId)
        {
            return _picklistDB.GetPicklistItemsForProduct(orderId, productId).Where(x => x.Picked != 0).Take(3).ToList();
        }

        public void SavePicklistItem(PicklistItem item, bool markchanged)
        {
            if (markchanged)
                item.Changed = true;
            _picklistDB.SaveElement<PicklistItem>(item);
        }

        public void DeletePicklistForOrder(int orderId)
        {
            _picklistDB.DeleteOrder(orderId);
        }

        public void Clear()
        {
            _picklistDB.Clear();
            _lasterror = "";
        }

        /// <summary>
        /// Stores the picks of the pickitems table returned by scan_getordersa. The order headers
        /// must be stored first. Rows whose order or trackid is not on the handheld are skipped and
        /// named in LastError.
        /// </summary>
        /// <returns>0 on success, less than 0 when the table is missing or unreadable.</returns>
        public int ParsePickItems(CP_RESULT picks)
        {
            _lasterror = "";
            if (picks == null)
            {
                _lasterror = "ParsePickItems: pickitems table not returned by scan_getorders. Check the script.";
                return -1;
            }

            DataColumn ordernocol = picks.ColumnByFieldname("Orderno");
            DataColumn trackidcol = picks.ColumnByFieldname("Trackid");
            DataColumn pickedcol = picks.ColumnByFieldname("Picked");
            if (ordernocol == null || trackidcol == null || pickedcol == null)
            {
                _lasterror = "ParsePickItems: Orderno, Trackid or Picked column not found in pickitems table returned from scan_getorders. Check the script.";
                return -1;
            }

            try
            {
                foreach (DataRow row in picks.FieldValues.Rows)
                {
                    string orderno = (string)row[ordernocol];
                    string trackid = (string)row[trackidcol];
                    Orderh order = CPGlobals.PlantsLib.OrderRepository.FindOrder(orderno);
                    Prdtl2 lot = CPGlobals.PlantsLib.Prdtl2Repository.FindPrdtl2(trackid);
                    if (order == null || lot == null)
                    {
                        _lasterror += "ParsePickItems: Skipped pick of Trackid " + trackid + " for Order #" + orderno +
                            ": " + (order == null ? "order" : "trackid") + " not found on the handheld.\n";
                        continue;
                    }
                    if (_picklistDB.FindPicklistItem(order.Id, trackid) != null)
                        continue;

                    PicklistItem pitem = new PicklistItem();
                    pitem.OrderId = order.Id;
                    pitem.Orderno = orderno;
                    pitem.Trackid = trackid;
                    pitem.ProductId = lot.ProductId;
                    pitem.Prdtl2Id = lot.Id;
                    pitem.Picked = (double)row[pickedcol];
                    pitem.Changed = false;
                    _picklistDB.SaveElement<PicklistItem>(pitem);
                }
            }
            catch (Exception e)
            {
                _lasterror = "ParsePickItems: scan_getorders script returned invalid data: " + e.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Sends the order's picks to the server's picklist table under the order's current number,
        /// first removing what an earlier upload sent when the order was uploaded before.
        /// </summary>
        /// <returns>An empty string on success, else the reason.</returns>
        public string UploadPicklist(int orderId, bool uploaded)
        {
            Orderh order = CPGlobals.PlantsLib.OrderRepository.GetOrder(orderId);
            if (order == null || string.IsNullOrEmpty(order.Orderno))
                return "UploadPicklist: Order not found on the handheld.";

            if (uploaded && CPGlobals.CPServer.Sql("DELETE FROM `picklist` WHERE `orderno`=?", order.Orderno) < 0)
                return "UploadPicklist: DELETE FROM picklist returned: " + CPGlobals.CPServer.LastError;

            foreach (PicklistItem pitem in _picklistDB.GetPicklistForOrder(orderId).Where(x => x.Picked != 0))
            {
                if (CPGlobals.CPServer.Sql("INSERT INTO `picklist` (`orderno`,`trackid`,`picked`) VALUES (?,?,?)",
                        order.Orderno, pitem.Trackid, pitem.Picked.ToString(CultureInfo.InvariantCulture)) != 1)
                    return "UploadPicklist: INSERT INTO picklist (trackid=" + pitem.Trackid + ") returned: " + CPGlobals.CPServer.LastError;
                pitem.Orderno = order.Orderno;
                pitem.Changed = false;
                _picklistDB.SaveElement<PicklistItem>(pitem);
            }
            return "";
        }
    }
}
