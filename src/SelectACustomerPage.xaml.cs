/*
 * Shows a modal customer picker and hands the chosen customer back to an awaiting caller.
 * SelectACustomer reuses one static page, swapping in the given view model, pushes it, then awaits
 * a TaskCompletionSource that Save completes with the list's selection and Back completes with
 * null, popping the modal after either.
 */
using System;
using System.Threading.Tasks;
using ScanOrders;
using ScanOrders.PlantsLib;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ScanOrders
{
	// This is currently going to Modal.

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectACustomerPage : ContentPage
	{
		private static INavigation _navigation;
		private SelectACustomerViewModel _viewmodel;

		/// <summary>
		/// Kept static so the page and its button handlers are created once and reused.
		/// </summary>
		private static SelectACustomerPage _customerpage;
		TaskCompletionSource<Customer> _taskCompletionSource;
		
		public static async Task<Customer> SelectACustomer(INavigation navigation, SelectACustomerViewModel vm)
		{
			_navigation = navigation;

			if (_customerpage == null)
			{
				_customerpage = new SelectACustomerPage(vm);
			}
			else
			{
				_customerpage.UpdateViewmodel(vm);
			}

			await navigation.PushModalAsync(_customerpage);

			// Resumes only after SelectCustomer or GoBack sets the result; clicks before this call
			// find no source and do nothing.
			var cust = await _customerpage.GetCustomer();

			await navigation.PopModalAsync();

			return cust;

		}

		public SelectACustomerPage(SelectACustomerViewModel vm)
		{
			InitializeComponent();
			
			_viewmodel = vm;

            BindingContext = _viewmodel;

			SaveButton.Clicked += SelectCustomer;
            BackButton.Clicked += GoBack;

            NavigationPage.SetHasNavigationBar(this, false);			
		}

		void UpdateViewmodel(SelectACustomerViewModel vm)
		{
			_viewmodel = vm;
			BindingContext = vm;
		}
		protected override void OnAppearing()
		{
		}
    
		void OnTapped(object sender, ItemTappedEventArgs e)
		{
			if (e.Item == null)
				return;

			Customer customer = (Customer)e.Item;
            // Only updates the view model; the returned customer comes from CustList.SelectedItem
            // on save.
            _viewmodel.SelectedCustomer = customer;
        }

		private void SelectCustomer(object sender, EventArgs e)
		{

			// Null when nothing is selected, so the caller gets null just as with Back.
			var cust = (Customer)CustList.SelectedItem;

			if (_taskCompletionSource != null)
				_taskCompletionSource.SetResult(cust);
			// Cleared so a repeated click cannot call SetResult twice, which would throw.
			_taskCompletionSource = null;

        }

		Task<Customer> GetCustomer()
		{
			_taskCompletionSource = new TaskCompletionSource<Customer>();
			return _taskCompletionSource.Task;
		}

        private void GoBack(object sender, EventArgs e)
        {
            if (_taskCompletionSource != null)
                _taskCompletionSource.SetResult(null);

            _taskCompletionSource = null;
        }
    }
}
