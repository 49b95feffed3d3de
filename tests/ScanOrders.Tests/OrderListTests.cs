/*
 * These tests drive the order list through a Handheld, which starts the app against its own
 * OfficeServer, and check both what lands in CPGlobals.PlantsLib and what the server holds
 * afterwards. Taps and dialog answers each end in Pump, so the app's queued work has finished
 * before anything is asserted. The expected counts and names are the data the server starts with.
 * Later steps rely on earlier ones: orders can only be fetched once inventory, customers and reps
 * are on the phone.
 */
using System.IO;
using System.Linq;
using ScanOrders.PlantsLib;
using Xamarin.Forms;
using Xunit;

namespace ScanOrders.Tests
{
    /// <summary>The jobs of the order list: its menu and its order actions.</summary>
    public class OrderListTests
    {
        [Fact]
        public void DownloadInventoryFromTheMenuStoresTheServersDataAndShowsTheSummary()
        {
            using var phone = new Handheld();
            var list = phone.Top;
            phone.Tap(list, "MenuButton");
            phone.Tap(list, "DownloadInvButton");
            // The download waits behind a confirm dialog; Answer asserts that "Ok" was one of its
            // choices and then pumps until the download's work is done.
            phone.Answer("confirm", "Ok");

            var lib = CPGlobals.PlantsLib;
            Assert.Equal(5, lib.CustRepository.Count());
            Assert.Equal(4, lib.RepRepository.Count());
            Assert.Equal(12, lib.ProductRepository.Count());
            Assert.Equal(10, lib.PlantRepository.GetAllPlants().Count);
            Assert.Equal(4, lib.SourceRepository.Count());
            Assert.Equal(29, lib.Prdtl2Repository.GetAllPrdtl2s().Count);
            Assert.Equal("North Field", lib.SourceRepository.FindSource("F1").Sname);
            // The server's scan_getproducts report computes Left as the sum of forsale over that
            // product's inventory rows, so 810 is that product's total across its lots.
            Assert.Equal(810, lib.ProductRepository.FindProduct("12001A1").Left);
            // RepId comes from scan_getrepid, which looks up the slsno of the user the Handheld
            // logged in as, "scanner".
            Assert.Equal("110", CPGlobals.Settings.RepId);
            Assert.Equal(1, CPGlobals.Settings.VolumeType);

            // After the download the app leaves a ListPage of messages on top. Show sends it
            // Appearing, as the renderers would, before its lines are read.
            var summary = Assert.IsType<ListPage>(phone.Main.CurrentPage);
            phone.Show(summary);
            var lines = ((System.Collections.Generic.IEnumerable<string>)summary.FindByName<ListView>("CustList").ItemsSource).ToList();
            Assert.Equal("Downloaded:", lines[0]);
            Assert.StartsWith("5 Customers in", lines[1]);
            Assert.True((bool)list.FindByName<Button>("NewButton").IsEnabled);
        }

        [Fact]
        public void AFailedInventoryOrProductDownloadStopsWithItsError()
        {
            using var phone = new Handheld();
            var list = phone.Top;
            // The table stays dropped after each call, so the second call runs with both sources
            // and products missing. Popping to root and showing the list again puts the next call
            // back on the order list.
            string FirstLineAfterDownload(string droppedTable)
            {
                CPGlobals.CPServer.Sql("DROP TABLE " + droppedTable);
                phone.Tap(list, "MenuButton");
                phone.Tap(list, "DownloadInvButton");
                phone.Answer("confirm", "Ok");
                var messages = Assert.IsType<ListPage>(phone.Main.CurrentPage);
                phone.Show(messages);
                string first = ((System.Collections.Generic.IEnumerable<string>)messages.FindByName<ListView>("CustList").ItemsSource).First();
                phone.Main.PopToRootAsync();
                phone.Show(list);
                return first;
            }

            // scan_getlocations joins inventory to sources, so without that table the report
            // cannot run.
            Assert.StartsWith("DownloadInventory: Error returned from scan_getlocations", FirstLineAfterDownload("sources"));
            // Products are read by scan_getproducts, and the expected first line names the product
            // download rather than the inventory one.
            Assert.StartsWith("DownloadProducts: No result returned", FirstLineAfterDownload("products"));
        }

        [Fact]
        public void DownloadOrdersLocksTheCustomersOrdersToTheUser()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var list = phone.Top;
            phone.Tap(list, "MenuButton");
            phone.Tap(list, "DownloadOrderButton");

            // Only these two customers are offered here, and the first one, Plant Mart, is
            // reported as locked by the office user.
            var picker = Assert.IsType<SelectACustomerPage>(phone.Top);
            var custs = (System.Collections.Generic.List<Customer>)picker.FindByName<ListView>("CustList").ItemsSource;
            Assert.Equal(new[] { "Plant Mart", "Plants To Go" }, custs.Select(c => c.Name));
            Assert.Equal("Locked by: office", custs[0].LockedByString);
            // Choosing Plants To Go, whose orders are not locked by anyone else.
            picker.FindByName<ListView>("CustList").SelectedItem = custs[1];
            phone.Tap(picker, "SaveButton");

            var lib = CPGlobals.PlantsLib;
            var orders = lib.OrderRepository.GetAllOrders();
            // scan_getordersa returns the customer's orders whose logname is empty or already the
            // user's, and in the same step sets logname and internaldate on them.
            Assert.Equal(new[] { "5001", "5002" }, orders.Select(o => o.Orderno).OrderBy(o => o));
            var o5001 = lib.OrderRepository.FindOrder("5001");
            var line = Assert.Single(lib.Ordtl1Repository.GetOrderItems(o5001.Id));
            Assert.Equal(30, line.Qty);
            Assert.Equal(4.00, line.PrcChg);
            Assert.Equal(new[] { "T0001", "T0002" },
                lib.PicklistItemRepository.GetPicklistItemsForProduct(o5001.Id, line.ProductId).Select(p => p.Trackid));
            // Orders fresh from the server are not marked for upload.
            Assert.False(lib.OrderRepository.NeedsUpload());
            Assert.Equal("scanner", phone.ServerValue("SELECT logname FROM orders WHERE orderno='5001'"));
            Assert.Equal(2, ((System.Collections.IList)list.FindByName<ListView>("OrderList").ItemsSource).Count);
        }

        [Fact]
        public void AnOrderLockedByAnotherUserIsNotDownloaded()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var lib = CPGlobals.PlantsLib;
            // Plant Mart's order 5003 is locked by "office". The report's UPDATE only touches
            // orders that are unlocked or locked by this user, so the lock is still there
            // afterwards.
            Assert.Equal(-6, lib.OrderRepository.DownloadOrders(lib.CustRepository.FindCustomer("PLMT")));
            Assert.Equal("office", phone.ServerValue("SELECT logname FROM orders WHERE orderno='5003'"));
        }
    }
}
