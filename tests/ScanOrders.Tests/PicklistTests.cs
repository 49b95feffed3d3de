/*
 * Drives the pick repositories on a Handheld with downloaded inventory and one active order. Pick
 * enters a quantity for a track id on the active order, and the tests check how a line's quantity,
 * price and top three picks follow from its picks, that deleting an order removes only its own
 * picks, and how picks parsed from a server report are matched to local orders.
 */
using System.Linq;
using NorviRio;
using ScanOrders.PlantsLib;
using Xunit;

namespace ScanOrders.Tests
{
    /// <summary>The pick list rules that order lines rest on.</summary>
    public class PicklistTests
    {
        /// <summary>
        /// Adds or updates the active order's line for the track id's record, then reprices that
        /// line in place; a null line is returned without pricing.
        /// </summary>
        static Ordtl1 Pick(string trackid, double qty)
        {
            var lib = CPGlobals.PlantsLib;
            var line = lib.Ordtl1Repository.AddOrUpdateOrderItem(CPGlobals.ActiveOrderId, lib.Prdtl2Repository.FindPrdtl2(trackid), qty);
            if (line != null)
                lib.Ordtl1Repository.CalcPrice(ref line);
            return line;
        }

        /// <summary>
        /// Saves the order with a customer, then makes it the active order that Pick always works
        /// on.
        /// </summary>
        static Handheld PhoneWithOrder()
        {
            var phone = new Handheld();
            phone.DownloadInventory();
            var order = CPGlobals.PlantsLib.OrderRepository.Add();
            order.CustId = 1;
            CPGlobals.PlantsLib.OrderRepository.Update(order);
            CPGlobals.ActiveOrderId = order.Id;
            return phone;
        }

        [Fact]
        public void LineQuantityIsTheSumOfItsPicksAndTheTopThreeHaveAQuantity()
        {
            using var phone = PhoneWithOrder();
            var lib = CPGlobals.PlantsLib;
            Pick("T0001", 5);
            Pick("T0002", 0);
            Pick("T0018", 4);
            Pick("T0101", 2);
            // A second pick of T0002 replaces its quantity rather than adding to it: 5 + 3 + 4 + 2
            // = 14.
            var line = Pick("T0002", 3);
            Assert.Equal(14, line.Qty);
            // CalcPrice prices from the line total: 4.00 at 14 here, 4.50 at 9 below.
            Assert.Equal(4.00, line.PrcChg);
            // Zero picks are left out, and the order is not by quantity, since T0002 with 3
            // follows T0101 with 2.
            Assert.Equal(new[] { "T0001", "T0018", "T0101" },
                lib.PicklistItemRepository.GetTop3PicklistItemsForProduct(line.OrderId, line.ProductId).Select(p => p.Trackid));

            line = Pick("T0001", 0);
            Assert.Equal(9, line.Qty);
            Assert.Equal(4.50, line.PrcChg);
            Assert.Equal(new[] { "T0018", "T0101", "T0002" },
                lib.PicklistItemRepository.GetTop3PicklistItemsForProduct(line.OrderId, line.ProductId).Select(p => p.Trackid));
            // Picking T0004 with nothing gives null instead of a line.
            Assert.Null(Pick("T0004", 0));
        }

        [Fact]
        public void DeletingAnOrderDeletesItsPicksOnly()
        {
            using var phone = PhoneWithOrder();
            var lib = CPGlobals.PlantsLib;
            Pick("T0001", 5);
            int first = CPGlobals.ActiveOrderId;
            // A second order gets a pick of the same track id, so the delete can be seen to leave
            // it alone.
            CPGlobals.ActiveOrderId = lib.OrderRepository.Add().Id;
            Pick("T0001", 7);
            lib.Ordtl1Repository.DeleteOrder(first);
            Assert.Null(lib.PicklistItemRepository.FindPicklistItem(first, "T0001"));
            Assert.Equal(7, lib.PicklistItemRepository.FindPicklistItem(CPGlobals.ActiveOrderId, "T0001").Picked);
        }

        [Fact]
        public void ParsePickItemsSkipsPicksItCannotPlace()
        {
            using var phone = PhoneWithOrder();
            var lib = CPGlobals.PlantsLib;
            var order = lib.OrderRepository.GetOrder(CPGlobals.ActiveOrderId);
            var report = CPGlobals.CPServer.RunReport("cl", "scan_getordersa", "",
                new System.Collections.Generic.Dictionary<string, string> { ["CUSTOMER"] = "PTGO", ["USERNAME"] = "scanner" });
            var picks = report.GetTable("pickitems");
            // The first two server rows are pointed at the local order, and the second of them at
            // a track id not in the inventory.
            picks.FieldValues.Rows[0]["Orderno"] = order.Orderno;
            picks.FieldValues.Rows[1]["Orderno"] = order.Orderno;
            picks.FieldValues.Rows[1]["Trackid"] = "T9999";

            // The return stays 0 although rows were skipped; the skipped rows, among them those of
            // order 5002, which is not on this device, are described in LastError.
            Assert.Equal(0, lib.PicklistItemRepository.ParsePickItems(picks));
            Assert.Contains("Trackid T9999", lib.PicklistItemRepository.LastError);
            Assert.Contains("Order #5002", lib.PicklistItemRepository.LastError);
            var pick = lib.PicklistItemRepository.FindPicklistItem(order.Id, "T0001");
            Assert.Equal(20, pick.Picked);
            Assert.Equal(lib.Prdtl2Repository.FindPrdtl2("T0001").Id, pick.Prdtl2Id);
            // A pick read from the server is not marked as changed.
            Assert.False(pick.Changed);

            // A null table gives -1.
            Assert.Equal(-1, lib.PicklistItemRepository.ParsePickItems(null));
        }
    }
}
