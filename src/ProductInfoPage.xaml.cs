/*
 * Shows one product by binding the page to it, and pops itself off the navigation stack when its
 * back button is clicked.
 */
using System;
using ScanOrders.PlantsLib;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ScanOrders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductInfoPage : ContentPage
    {
        private PlantsLib.Product _product;
        public ProductInfoPage (PlantsLib.Product product)
		{
			InitializeComponent ();
			_product = product;
		    // XAML bindings on this page resolve against the product passed in.
		    BindingContext = _product;
            BackButton.Clicked += GoBack;
            // With the navigation bar hidden, BackButton takes the place of the bar's back arrow.
            NavigationPage.SetHasNavigationBar(this, false);


        }

         
        private void GoBack(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
