/*
 * Modal product picker driven by a TaskCompletionSource. SelectAProduct pushes the page, then
 * awaits the task that GetProduct creates. Select or Cancel completes that task, and only then is
 * the page popped and the product returned. Typing in the entry replaces the list with the
 * repository's filtered products.
 */
using System;
using System.Threading.Tasks;
using ScanOrders.PlantsLib;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ScanOrders
{
    /// <summary>
    /// Modal product picker, in the pattern of SelectACustomerPage: the list shows the products
    /// whose id starts with the text typed; Select gives the product chosen, Cancel gives null.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectAProductPage : ContentPage
    {
        /// <summary>
        /// Created by GetProduct and set back to null after the first button press, so any later
        /// press does nothing.
        /// </summary>
        TaskCompletionSource<Product> _taskCompletionSource;

        public static async Task<Product> SelectAProduct(INavigation navigation)
        {
            SelectAProductPage page = new SelectAProductPage();

            await navigation.PushModalAsync(page);

            // GetProduct runs only after the push has finished; a button pressed before that finds
            // the source still null and is lost.
            var product = await page.GetProduct();

            await navigation.PopModalAsync();

            return product;
        }

        public SelectAProductPage()
        {
            InitializeComponent();

            ProductList.ItemTemplate = new DataTemplate(typeof(SelectAProductViewCell));
            ProductList.ItemsSource = CPGlobals.PlantsLib.ProductRepository.GetFilteredProducts("");
            ProductEntry.TextChanged += (sender, e) =>
            {
                // A null text is passed as empty, which gives the same list the page opened with.
                ProductList.ItemsSource = CPGlobals.PlantsLib.ProductRepository.GetFilteredProducts(e.NewTextValue ?? "");
            };

            SaveButton.Clicked += SelectProduct;
            BackButton.Clicked += GoBack;

            NavigationPage.SetHasNavigationBar(this, false);
        }

        Task<Product> GetProduct()
        {
            _taskCompletionSource = new TaskCompletionSource<Product>();
            return _taskCompletionSource.Task;
        }

        private void SelectProduct(object sender, EventArgs e)
        {
            // With no row selected, SelectedItem is null, so Select returns null just as Cancel
            // does.
            _taskCompletionSource?.TrySetResult((Product)ProductList.SelectedItem);
            _taskCompletionSource = null;
        }

        private void GoBack(object sender, EventArgs e)
        {
            _taskCompletionSource?.TrySetResult(null);
            _taskCompletionSource = null;
        }
    }
}
