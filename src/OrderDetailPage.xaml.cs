/*
 * Shows one order and keeps it current. OnAppearing marks the order active, subscribes to the line
 * repository's OrderChanged event and reloads the lines, and OnDisappearing unsubscribes. Each
 * load turns the lines into LineRow items, looking up each product for its name, and recomputes
 * the footer counts and total. The buttons push the info, add-by-location and product pages, and
 * the action sheet starts an upload and pops back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using ScanOrders.PlantsLib;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ScanOrders
{
    /// <summary>
    /// One order: its customer, number and lines, a footer with its totals, and the ways to
    /// change it (order info, add by location, products) or send it (order actions).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetailPage : ContentPage
    {
        /// <summary>
        /// What a row of the line list shows of one order line.
        /// </summary>
        public class LineRow
        {
            /// <summary>
            /// Keeps the line so that a tap can find its product.
            /// </summary>
            public Ordtl1 Line { get; set; }
            public string Text { get; set; }
            public string Detail { get; set; }
        }

        /// <summary>
        /// The order shown; line loads and change events are matched against its Id.
        /// </summary>
        private Orderh _orderh;

        public OrderDetailPage(Orderh ord, bool disableFooter)
        {
            InitializeComponent();

            _orderh = ord;
            CPGlobals.ActiveOrderId = ord.Id;

            Customerlabel.Text = ord.Cusnme;
            Footer.IsVisible = !disableFooter;

            BackButton.Clicked += GoBack;
            ActionButton.Clicked += ActionClicked;
            OrderInfoButton.Clicked += (sender, e) => Navigation.PushAsync(new OrderInfoPage(_orderh));
            AddByLocationButton.Clicked += (sender, e) => Navigation.PushAsync(new AddByLocationPage(_orderh));
            ProductsButton.Clicked += ProductsClicked;

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            // Another page may have changed the active order or this order's lines.
            CPGlobals.ActiveOrderId = _orderh.Id;
            OrdernoLabel.Text = "Order #" + _orderh.Orderno;
            // Added on each appearing and removed on each disappearing, so handlers don't pile up
            // across pushes and pops; the reload below picks up changes made while the page was
            // hidden.
            CPGlobals.PlantsLib.Ordtl1Repository.OrderChanged += OnOrderChanged;
            LoadLines();
        }

        protected override void OnDisappearing()
        {
            CPGlobals.PlantsLib.Ordtl1Repository.OrderChanged -= OnOrderChanged;
        }

        private void OnOrderChanged(object sender, OrderChangedEventArgs e)
        {
            // Events for other orders are ignored, and the reload is posted to the main thread
            // because it replaces the list's items and labels.
            if (e.OrderId == _orderh.Id)
                Device.BeginInvokeOnMainThread(LoadLines);
        }

        private void LoadLines()
        {
            List<Ordtl1> lines = CPGlobals.PlantsLib.Ordtl1Repository.GetOrderItems(_orderh.Id);
            LineList.ItemsSource = lines.Select(line =>
            {
                // When the product is not in the local table, the row text shows only the server
                // product id.
                Product product = CPGlobals.PlantsLib.ProductRepository.GetProduct(line.ProductId);
                // With "#,0.##", a quantity of 12.5 shows as 12.5 and 1200 as 1,200; the price
                // uses the current culture's currency format.
                return new LineRow
                {
                    Line = line,
                    Text = line.ServerProdId + "  " + (product == null ? "" : product.Pltnme),
                    Detail = "Qty: " + line.Qty.ToString("#,0.##") + "   Price: " + line.PrcChg.ToString("C")
                };
            }).ToList();

            ItemsLabel.Text = "Items: " + lines.Count;
            // Each quantity is rounded to a whole number (half to even) before summing: 2.5 and
            // 1.4 count as 2 + 1 = 3.
            PlantsLabel.Text = "Plants: " + lines.Sum(x => Convert.ToInt32(x.Qty));
            // Sums quantity times charged price per line, e.g. 3 × 2.00 + 1 × 5.00 = 11.00.
            TotalLabel.Text = "Total: " + lines.Sum(x => x.Qty * x.PrcChg).ToString("C");
        }

        private void OnLineTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;
            ((ListView)sender).SelectedItem = null;
            Product product = CPGlobals.PlantsLib.ProductRepository.GetProduct(((LineRow)e.Item).Line.ProductId);
            // A line whose product is missing locally opens nothing.
            if (product != null)
                Navigation.PushAsync(new ProductInfoPage(product));
        }

        private async void ProductsClicked(object sender, EventArgs e)
        {
            Product product = await SelectAProductPage.SelectAProduct(Navigation);
            // A null result from the picker opens nothing.
            if (product != null)
                await Navigation.PushAsync(new ProductInfoPage(product));
        }

        private void ActionClicked(object sender, EventArgs e)
        {
            var actions = new ActionSheetConfig();
            actions.Title = "Order Actions:";
            actions.Add("Upload & Delete", () => { Upload("Delete"); });
            actions.Add("Upload & Lock", () => { Upload("Lock"); });
            actions.Add("Upload & Print", () => { Upload("Print"); });
            // Cancel has an empty action, so the sheet just closes.
            actions.Add("Cancel", () => { });
            UserDialogs.Instance.ActionSheet(actions);
        }

        private void Upload(string action)
        {
            // The upload runs in the background and reports its own result.
            CPGlobals.PlantsLib.OrderRepository.UploadOrder(_orderh, action);
            // The page is left at once, whatever UploadOrder returns.
            Navigation.PopAsync();
        }

        private void GoBack(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
