/*
 * Shows a caller-supplied title and string collection as a list, with its own back button that
 * pops this page because the navigation bar is hidden.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ScanOrders
{
    public partial class ListPage : ContentPage
    {
        private ObservableCollection<string> _displayList { get; set; }
        public ListPage(string title, ObservableCollection<string> displist)
        {
            InitializeComponent();

            _displayList = displist;
            PageTitle.Text = title;
            BackButton.Clicked += GoBack;
            NavigationPage.SetHasNavigationBar(this, false);
            

        }

        protected override void OnAppearing()
        {
            // The caller's collection object is shown directly and is assigned again each time the
            // page appears.
            CustList.ItemsSource = _displayList;
        }

        void GoBack(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
