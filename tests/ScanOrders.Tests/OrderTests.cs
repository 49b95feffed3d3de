/*
 * These tests exercise the screens of a single order on a Handheld, most of them after downloading
 * inventory from the test OfficeServer. NewOrder goes through New, the customer picker and Save,
 * and returns the detail page after it has been shown. Cells, view models and renderers are
 * sometimes built directly: TrackidCell, SelectAProductViewCell, SelectACustomerViewModel, and the
 * renderer registered for MyEntryField. This reaches their bindings and native controls without a
 * list view or platform creating them. The results are read back from the PlantsLib repositories
 * and from page labels.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Android.Views;
using Plugin.CurrentActivity;
using ScanOrders.PlantsLib;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ScanOrders.Tests
{
    /// <summary>The screens of one order: new order, add by location, order info.</summary>
    public class OrderTests
    {
        /// <summary>
        /// The customer is chosen by exact name, and Single throws unless exactly one customer has
        /// that name. Show sends Appearing to the detail page, as the phone would, before callers
        /// read its labels.
        /// </summary>
        static OrderDetailPage NewOrder(Handheld phone, string customer)
        {
            var list = phone.Top;
            phone.Tap(list, "NewButton");
            var picker = Assert.IsType<SelectACustomerPage>(phone.Top);
            var custList = picker.FindByName<ListView>("CustList");
            custList.SelectedItem = ((List<Customer>)custList.ItemsSource).Single(c => c.Name == customer);
            phone.Tap(picker, "SaveButton");
            var detail = Assert.IsType<OrderDetailPage>(phone.Top);
            phone.Show(detail);
            return detail;
        }

        [Fact]
        public void NewOrderForACustomerOpensItsDetailPage()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var detail = NewOrder(phone, "Veggies R Us");

            var order = Assert.Single(CPGlobals.PlantsLib.OrderRepository.GetAllOrders());
            Assert.Equal("VGRU", order.Shipno);
            // The new order takes its Slsno from the RepId stored during the inventory download
            // ("110").
            Assert.Equal("110", order.Slsno);
            // A fresh phone numbers its first new order New-1, and that order also becomes
            // CPGlobals.ActiveOrderId.
            Assert.Equal("New-1", order.Orderno);
            Assert.Equal(order.Id, CPGlobals.ActiveOrderId);
            Assert.Equal("Veggies R Us", detail.FindByName<Label>("Customerlabel").Text);
            Assert.Equal("Order #New-1", detail.FindByName<Label>("OrdernoLabel").Text);
        }

        [Fact]
        public void QuantityAddedByLocationBecomesAPricedLineInTheFooter()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var detail = NewOrder(phone, "Plant Mart");
            phone.Tap(detail, "AddByLocationButton");
            var add = Assert.IsType<AddByLocationPage>(phone.Top);
            phone.Show(add);
            // The handler is attached before the source is typed, so it counts every change made
            // to the lot list while that list is filled. Any change raised away from the main
            // thread adds one.
            int offMainThread = 0;
            ((INotifyCollectionChanged)add.FindByName<ListView>("TrackidList").ItemsSource).CollectionChanged +=
                (sender, e) => offMainThread += MainThread.Instance.IsCurrentThread ? 0 : 1;
            // Type focuses the entry, sets the text and then unfocuses it, so the source lookup
            // runs as it would after a scan on the phone.
            phone.Type(add.FindByName<Entry>("SourceEntry"), "F1");
            Assert.Equal(0, offMainThread);
            Assert.True(add.FindByName<ListView>("TrackidList").IsVisible);
            Assert.True(add.FindByName<Grid>("PlantFilter").IsVisible);

            var lots = (IEnumerable<TrackidCellViewModel>)add.FindByName<ListView>("TrackidList").ItemsSource;
            // Lots come by plant, product and sell date: T0001 (sold 05/01/26) then T0002.
            Assert.Equal("05/01/26", lots.ElementAt(0).Selldate);
            // A TrackidCell is built directly on a lot view model to reach its QtyEntry. Typing
            // there goes through the cell's binding to that lot.
            var cell = new TrackidCell { BindingContext = lots.ElementAt(0) };
            phone.Type(cell.QtyEntry, "12");
            cell = new TrackidCell { BindingContext = lots.ElementAt(1) };
            phone.Type(cell.QtyEntry, "3");

            phone.Tap(add, "BackButton");
            phone.Show(detail);
            var line = Assert.Single(CPGlobals.PlantsLib.Ordtl1Repository.GetOrderItems(CPGlobals.ActiveOrderId));
            // 12 from T0001 plus 3 from T0002 gives a single order line of 15 for the product.
            Assert.Equal(15, line.Qty);
            Assert.Equal("v", line.PriceOrigin);
            // Each picklist row for the line's product is tied back to the new order line through
            // Ordtl1Id.
            Assert.All(CPGlobals.PlantsLib.PicklistItemRepository.GetPicklistItemsForProduct(line.OrderId, line.ProductId),
                pick => Assert.Equal(line.Id, pick.Ordtl1Id));
            Assert.Equal("Items: 1", detail.FindByName<Label>("ItemsLabel").Text);
            Assert.Equal("Plants: 15", detail.FindByName<Label>("PlantsLabel").Text);
            // The total is 60.00 for 15 plants, which is 4.00 a plant.
            Assert.EndsWith("60.00", detail.FindByName<Label>("TotalLabel").Text);
        }

        /// <summary>
        /// Collects labels depth-first in logical-child order and does not descend into a Label.
        /// The positional lookups below depend on this order.
        /// </summary>
        static IEnumerable<Label> Labels(Element e)
        {
            return ((IElementController)e).LogicalChildren.SelectMany(c => c is Label l ? new[] { l } : Labels(c));
        }

        [Fact]
        public void ProductsNarrowsByTypedIdAndShowsTheChosenProductsInfo()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var detail = NewOrder(phone, "Plant Mart");
            phone.Tap(detail, "ProductsButton");
            var picker = Assert.IsType<SelectAProductPage>(phone.Top);
            // Text is set directly, without focus, and that alone narrows the list: only 30032B2
            // matches "3003".
            picker.FindByName<Entry>("ProductEntry").Text = "3003";
            var products = picker.FindByName<ListView>("ProductList");
            var product = Assert.Single(((IEnumerable<Product>)products.ItemsSource));
            Assert.Equal("30032B2", product.ServerProductId);
            var row = new SelectAProductViewCell { BindingContext = product };
            // Rebinding the same cell to null and then to another product checks that its labels
            // follow the newest BindingContext.
            row.BindingContext = null;
            row.BindingContext = CPGlobals.PlantsLib.ProductRepository.FindProduct("10001A1");
            Assert.Equal("10001A1", Labels(row.View).First().Text);
            products.SelectedItem = product;
            phone.Tap(picker, "SaveButton");

            var info = Assert.IsType<ProductInfoPage>(phone.Top);
            Assert.Equal("Hydrangea Endless Summer", info.FindByName<Label>("PlantLabel").Text);
            Assert.Equal("150", info.FindByName<Label>("AvailLabel").Text);
            var texts = Labels(info).Select(l => l.Text).ToList();
            // The volume-break values are found by their position after the "Vol. Break" heading:
            // two labels on is the quantity, three on is the price.
            int breaks = texts.IndexOf("Vol. Break");
            Assert.Equal("10", texts[breaks + 2]);
            Assert.EndsWith("18.50", texts[breaks + 3]);

            phone.Tap(info, "BackButton");
            // Going into products again and backing out returns to the same detail page instance,
            // not a new one.
            phone.Tap(detail, "ProductsButton");
            phone.Tap(phone.Top, "BackButton");
            Assert.Same(detail, phone.Top);
        }

        [Fact]
        public void HandheldEntryOfAQuantityIsRightAlignedAndTakesDigitsCaretAndHash()
        {
            using var phone = new Handheld();
            // Looks up the renderer type registered for MyEntryField and creates it on the current
            // activity, as the platform would. SetElement then builds its native control.
            var type = Registrar.Registered.GetHandlerType(typeof(MyEntryField));
            var qty = (EntryRenderer)Activator.CreateInstance(type, CrossCurrentActivity.Current.Activity);
            qty.SetElement(new TrackidCell().QtyEntry);
            Assert.Equal(GravityFlags.CenterVertical | GravityFlags.Right, qty.Control.Gravity);
            Assert.True(qty.Control.SelectAllOnFocus);
            // The quantity entry drops the letters and keeps the digits, the caret and the hash:
            // "12ab^#" becomes "12^#".
            qty.Control.Type("12ab^#");
            Assert.Equal("12^#", qty.Control.Text);

            // SourceEntry is also a MyEntryField, yet it keeps the letter in "F1", so the digit
            // filter applies to the quantity entry and not to this one. An order is added straight
            // to the repository here, with no inventory downloaded.
            var add = new AddByLocationPage(CPGlobals.PlantsLib.OrderRepository.Add());
            var source = (EntryRenderer)Activator.CreateInstance(type, CrossCurrentActivity.Current.Activity);
            source.SetElement(add.FindByName<MyEntryField>("SourceEntry"));
            source.Control.Type("F1");
            Assert.Equal("F1", source.Control.Text);
        }

        [Fact]
        public void OrderInfoIsSavedWhenTheScreenIsLeft()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var detail = NewOrder(phone, "Plant Mart");
            phone.Tap(detail, "OrderInfoButton");
            var info = Assert.IsType<OrderInfoPage>(phone.Top);
            phone.Show(info);
            Assert.Equal("110 - Dave Miller", info.FindByName<Label>("RepNameLabel").Text);
            phone.Type(info.FindByName<Entry>("PONumberEntry"), "PO-42");
            // The date is set on the picker directly, with no platform dialog involved.
            info.FindByName<DatePicker>("DtewtdPicker").Date = new DateTime(2027, 1, 15);
            phone.Tap(info, "BackButton");
            // Disappearing is sent to the info page by hand because the detail page is not shown
            // again through Show. Leaving the screen is what saves the order and marks it for
            // upload.
            info.SendDisappearing();

            var order = CPGlobals.PlantsLib.OrderRepository.GetOrder(CPGlobals.ActiveOrderId);
            Assert.Equal("PO-42", order.POnumber);
            Assert.Equal(new DateTime(2027, 1, 15), order.Dtewtd);
            Assert.True(CPGlobals.PlantsLib.OrderRepository.NeedsUpload(order));
        }

        [Fact]
        public void CustomerFilterIsACaseInsensitiveNamePrefix()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var vm = new SelectACustomerViewModel("all");
            // "pl" matches both Plant names despite the case difference. An empty filter gives
            // back all five downloaded customers.
            vm.FilterCustString = "pl";
            Assert.Equal(new[] { "Plant Mart", "Plants To Go" }, vm.FilteredCustList.Select(c => c.Name));
            vm.FilterCustString = "";
            Assert.Equal(5, vm.FilteredCustList.Count);
        }
    }
}
