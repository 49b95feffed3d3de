/*
 * Runs the order list's actions end to end on a Handheld against its own server: new orders are
 * built through the same view model as the screen, sent with Upload & Lock, Print or Delete, and
 * the results are read back with SQL on the server and through the local repositories. Several
 * tests break the server or the settings to check that errors reach a dialog or LastError and that
 * local orders survive them. New orders get their numbers from the server's orders sequence, which
 * gives 6001 here.
 */
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using ScanOrders.PlantsLib;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ScanOrders.Tests
{
    /// <summary>Upload &amp; Delete / Lock / Print, deleting orders, and their error paths.</summary>
    public class UploadTests
    {
        /// <summary>A new order of Plant Mart: 12 of T0001 and 3 of T0002 (product 10001A1).</summary>
        static Orderh NewOrder(Handheld phone)
        {
            var lib = CPGlobals.PlantsLib;
            var order = lib.OrderRepository.Add();
            var cust = lib.CustRepository.FindCustomer("PLMT");
            order.CustId = cust.Id;
            // Shipno takes the customer's server id, and Slsno the rep set in the settings at this
            // moment.
            order.Shipno = cust.ServerId;
            order.Cusnme = cust.Name;
            order.Slsno = CPGlobals.Settings.RepId;
            order.POnumber = "PO-9";
            lib.OrderRepository.Update(order);
            CPGlobals.ActiveOrderId = order.Id;
            // Quantities go in as text through TrackidCellViewModel and SaveIt, as the screen
            // enters them, giving 12 + 3 = 15 on one product line.
            foreach (var (trackid, qty) in new[] { ("T0001", "12"), ("T0002", "3") })
            {
                var vm = new TrackidCellViewModel(lib.Prdtl2Repository.FindPrdtl2(trackid));
                vm.QtyStr = qty;
                vm.SaveIt();
            }
            return order;
        }

        static void Upload(Handheld phone, string action)
        {
            var list = phone.Main.RootPage;
            phone.Show(list);
            // Counts changes to the order list's items raised off the main thread; the assert
            // below requires every refresh of the list to happen on the main thread.
            int offMainThread = 0;
            ((INotifyCollectionChanged)list.FindByName<ListView>("OrderList").ItemsSource).CollectionChanged +=
                (sender, e) => offMainThread += MainThread.Instance.IsCurrentThread ? 0 : 1;
            phone.Tap(list, "ActionButton");
            // The action sheet answer picks the action by its label.
            phone.Answer("actionsheet", action);
            Assert.Equal(0, offMainThread);
        }

        [Fact]
        public void UploadAndLockKeepsTheOrderLockedToTheUser()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var order = NewOrder(phone);
            Upload(phone, "Upload & Lock");

            Assert.Equal("Orders uploaded successfully.", phone.Dialog("alert").Message);
            order = CPGlobals.PlantsLib.OrderRepository.GetOrder(order.Id);
            // The number taken from the server's sequence is written back to the local order.
            Assert.Equal("6001", order.Orderno);
            Assert.False(CPGlobals.PlantsLib.OrderRepository.NeedsUpload());
            // Lock leaves the server order's logname set to the user.
            Assert.Equal("scanner", phone.ServerValue("SELECT logname FROM orders WHERE orderno='6001'"));
            Assert.Equal("PO-9", phone.ServerValue("SELECT pono FROM orders WHERE orderno='6001'"));
            // totqty is 12 + 3.
            Assert.Equal(15.0, phone.ServerValue("SELECT totqty FROM orders WHERE orderno='6001'"));
            // Both picks of product 10001A1 land on one server line; Replace drops the ".0" the
            // quantities come back with.
            Assert.Equal("T0001 12 T0002 3", phone.ServerValue(
                "SELECT trackno1||' '||trackno1qty||' '||trackno2||' '||trackno2qty FROM ordtl1 WHERE orderno='6001'")
                .ToString().Replace(".0", ""));
            Assert.Equal(2, phone.ServerValue("SELECT count(*) FROM picklist WHERE orderno=?", "6001"));
        }

        [Fact]
        public void UploadAndLockFromTheOrdersOwnPageGoesBackToTheList()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            NewOrder(phone);
            var list = phone.Main.RootPage;
            phone.Show(list);
            list.FindByName<ListView>("OrderList").NotifyRowTapped(0);
            var detail = Assert.IsType<OrderDetailPage>(phone.Top);
            phone.Show(detail);
            phone.Tap(detail, "ActionButton");
            phone.Answer("actionsheet", "Upload & Lock");

            // From the detail page the message is singular and the page pops back to the list.
            Assert.Equal("Order uploaded successfully.", phone.Dialog("alert").Message);
            Assert.Same(list, phone.Top);
            Assert.Equal("scanner", phone.ServerValue("SELECT logname FROM orders WHERE orderno='6001'"));
            Assert.Equal(15.0, phone.ServerValue("SELECT curqty FROM ordtl1 WHERE orderno='6001'"));
        }

        [Fact]
        public void UploadAndLockOfAChangedDownloadedOrderLeavesNothingToUpload()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var lib = CPGlobals.PlantsLib;
            // Brings orders 5001 and 5002 of PTGO onto the device.
            lib.OrderRepository.DownloadOrders(lib.CustRepository.FindCustomer("PTGO"));
            var order = lib.OrderRepository.FindOrder("5002");
            order.POnumber = "PO-NEW";
            lib.OrderRepository.Update(order);
            Upload(phone, "Upload & Lock");

            Assert.Equal("Orders uploaded successfully.", phone.Dialog("alert").Message);
            Assert.Equal("PO-NEW", phone.ServerValue("SELECT pono FROM orders WHERE orderno='5002'"));
            // After the upload the edited order no longer counts as needing upload.
            Assert.False(lib.OrderRepository.NeedsUpload());
        }

        [Fact]
        public void UploadAndPrintWritesTheOrderAndRemovesIt()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            NewOrder(phone);
            Upload(phone, "Upload & Print");

            Assert.Equal("Orders uploaded & printed successfully.", phone.Dialog("alert").Message);
            // Print removes the order and its lines from the device, and the printed text lands in
            // the server's data directory under the order number.
            Assert.Empty(CPGlobals.PlantsLib.OrderRepository.GetAllOrders());
            Assert.Empty(CPGlobals.PlantsLib.Ordtl1Repository.DumpTable());
            Assert.Contains("10001A1", File.ReadAllText(Path.Combine(phone.Server.DataDir, "printed", "6001.txt")));
        }

        [Fact]
        public void UploadAndDeleteSendsTheChangedDownloadedOrderAndRemovesIt()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var lib = CPGlobals.PlantsLib;
            lib.OrderRepository.DownloadOrders(lib.CustRepository.FindCustomer("PTGO"));
            var order = lib.OrderRepository.FindOrder("5001");
            CPGlobals.ActiveOrderId = order.Id;
            var vm = new TrackidCellViewModel(lib.Prdtl2Repository.FindPrdtl2("T0018"));
            // An empty quantity shows the order has no pick for T0018 yet.
            Assert.Equal("", vm.QtyStr);
            vm.QtyStr = "5";
            vm.SaveIt();
            var other = lib.OrderRepository.FindOrder("5002");
            other.Slsno = "212";
            lib.OrderRepository.Update(other);
            // 5001 gains a pick and 5002 only a new rep; both are sent before the local copies go.
            Upload(phone, "Upload & Delete");

            Assert.Equal("Orders uploaded successfully.", phone.Dialog("alert").Message);
            Assert.Empty(lib.OrderRepository.GetAllOrders());
            // 35 is the server line quantity with the added 5; the picklist has 3 rows and the
            // order still a single line, so T0018 joined the existing product line.
            Assert.Equal(35.0, phone.ServerValue("SELECT curqty FROM ordtl1 WHERE orderno='5001'"));
            Assert.Equal(3, phone.ServerValue("SELECT count(*) FROM picklist WHERE orderno='5001'"));
            Assert.Equal(1, phone.ServerValue("SELECT count(*) FROM ordtl1 WHERE orderno='5001'"));
            Assert.Equal("212", phone.ServerValue("SELECT slsno FROM orders WHERE orderno='5002'"));
            // Delete releases the lock by emptying logname.
            Assert.Equal("", phone.ServerValue("SELECT logname FROM orders WHERE orderno='5001'"));
        }

        [Fact]
        public void AHandheldWithDecimalCommasDownloadsAndUploadsDecimalPoints()
        {
            var culture = CultureInfo.CurrentCulture;
            // Setting DefaultThreadCurrentCulture too makes threads started later use decimal
            // commas as well; finally restores both so other tests keep their culture.
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            try
            {
                using var phone = new Handheld();
                phone.DownloadInventory();
                var lib = CPGlobals.PlantsLib;
                // 19.95 arriving intact shows downloaded prices are read with a decimal point
                // whatever the device culture.
                Assert.Equal(19.95, lib.ProductRepository.FindProduct("30032B2").CatPrc);
                lib.OrderRepository.DownloadOrders(lib.CustRepository.FindCustomer("PTGO"));
                CPGlobals.ActiveOrderId = lib.OrderRepository.FindOrder("5002").Id;
                var vm = new TrackidCellViewModel(lib.Prdtl2Repository.FindPrdtl2("T0013"));
                vm.QtyStr = "3";
                vm.SaveIt();
                Upload(phone, "Upload & Lock");

                Assert.Equal("Orders uploaded successfully.", phone.Dialog("alert").Message);
                // Uploaded numbers go out with a decimal point and dates as yyyy-MM-dd.
                Assert.Equal(18.5, phone.ServerValue("SELECT prcchg FROM ordtl1 WHERE orderno='5002' AND product='30032B2'"));
                Assert.Equal("2026-12-22", phone.ServerValue("SELECT dtewtd FROM orders WHERE orderno='5002'"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public void DeleteAllFromDeviceReleasesTheServersLocks()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var lib = CPGlobals.PlantsLib;
            lib.OrderRepository.DownloadOrders(lib.CustRepository.FindCustomer("PTGO"));
            // Renaming the server's orders table makes clearing the locks fail.
            CPGlobals.CPServer.Sql("ALTER TABLE orders RENAME TO orders_away");
            Upload(phone, "Delete All From Device");
            Assert.StartsWith("Error(s) while attempting to clear locks", phone.Dialog("confirm").Message);
            // Cancel keeps both orders and their picks on the device.
            phone.Answer("confirm", "Cancel");
            Assert.Equal(2, lib.OrderRepository.GetAllOrders().Count);
            Assert.Equal(2, lib.PicklistItemRepository.GetPicklistItemsForProduct(lib.OrderRepository.FindOrder("5001").Id,
                lib.ProductRepository.FindProduct("10001A1").Id).Count);

            CPGlobals.CPServer.Sql("ALTER TABLE orders_away RENAME TO orders");
            // With the table back, Delete All asks nothing and clears the device and the server's
            // locks.
            Upload(phone, "Delete All From Device");

            Assert.Empty(lib.OrderRepository.GetAllOrders());
            Assert.Empty(lib.Ordtl1Repository.DumpTable());
            Assert.Equal("", phone.ServerValue("SELECT logname FROM orders WHERE orderno='5001'"));
            Assert.Equal("", phone.ServerValue("SELECT logname FROM orders WHERE orderno='5002'"));
        }

        [Fact]
        public void DeletingOneOrderFromItsRowUnlocksItOnTheServer()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var lib = CPGlobals.PlantsLib;
            lib.OrderRepository.DownloadOrders(lib.CustRepository.FindCustomer("PTGO"));
            var list = (OrderListPage)phone.Main.RootPage;
            phone.Show(list);
            var rows = (System.Collections.IList)list.FindByName<ListView>("OrderList").ItemsSource;
            // A fresh OrderCell bound to the first row runs the same Delete context action the
            // list's own cell offers.
            var cell = new OrderCell { BindingContext = rows[0] };
            ((IMenuItemController)cell.ContextActions.Single(a => a.Text == "Delete")).Activate();

            // Only 5001 goes, and the list's bound collection shrinks with it.
            Assert.Equal("5002", Assert.Single(lib.OrderRepository.GetAllOrders()).Orderno);
            Assert.Single(rows);
            Assert.Equal("", phone.ServerValue("SELECT logname FROM orders WHERE orderno='5001'"));
        }

        [Fact]
        public void UploadWithoutARepIsRefused()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            NewOrder(phone);
            // The rep is cleared after the order is built, so the check happens at upload time.
            CPGlobals.Settings.RepId = "";
            Upload(phone, "Upload & Lock");
            Assert.StartsWith("Rep must be set", phone.Dialog("alert").Message);
            // Nothing reaches the server.
            Assert.Null(phone.ServerValue("SELECT orderno FROM orders WHERE orderno='6001'"));
        }

        [Fact]
        public void PrintWithAMissingReportRunnerFails()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var order = NewOrder(phone);
            CPGlobals.Settings.ReportRunnerPath = "/opt/nothing/print";
            // Called directly, the upload returns false with the reason in LastError and keeps the
            // order.
            Assert.False(CPGlobals.PlantsLib.OrderRepository.UploadAllOrders("Print"));
            Assert.StartsWith("ReportRunner program is not located at: /opt/nothing/print", CPGlobals.PlantsLib.OrderRepository.LastError);
            Assert.NotNull(CPGlobals.PlantsLib.OrderRepository.GetOrder(order.Id));
        }

        [Fact]
        public void ServerErrorsReachTheCaller()
        {
            using var phone = new Handheld();
            var server = CPGlobals.CPServer;
            var report = server.RunReport("cl", "scan_nothing", "", new System.Collections.Generic.Dictionary<string, string>());
            Assert.Equal("ERROR: unknown report scan_nothing", report.ErrorMessage);
            // Failures return an empty string or -1 and set LastError; a later successful call
            // resets LastError to an empty string.
            Assert.Equal("", server.GetSeqFileKey("nothing"));
            Assert.Equal("Unknown sequence: nothing", server.LastError);
            Assert.Equal(-1, server.Sql("UPDATE missing SET x=1"));
            Assert.Contains("no such table", server.LastError);
            Assert.Equal("6001", server.GetSeqFileKey("orders"));
            Assert.Equal("", server.LastError);
        }
    }
}
