/*
 * Uses the order itself as the binding context. ShowRep fills the rep label, and tapping it opens
 * the rep picker. OnDisappearing saves the order through OrderRepository.Update, whichever way the
 * page is left.
 */
using System;
using ScanOrders.PlantsLib;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ScanOrders
{
    /// <summary>
    /// The order's rep (tap to pick another), date wanted and PO number; saved when the page is
    /// left.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderInfoPage : ContentPage
    {
        private Orderh _orderh;
        /// <summary>
        /// True while the rep picker is open, so a second tap cannot push another one.
        /// </summary>
        private bool _navigating;

        public OrderInfoPage(Orderh ord)
        {
            InitializeComponent();

            _orderh = ord;
            BindingContext = _orderh;
            ShowRep();

            TapGestureRecognizer repTapped = new TapGestureRecognizer();
            repTapped.Tapped += async (sender, e) =>
            {
                if (_navigating)
                    return;
                _navigating = true;
                Rep rep = await GetRepidPage.SelectARep(Navigation, _orderh.Slsno);
                if (rep != null)
                {
                    // Only the rep id is stored on the order; a cancelled picker leaves it
                    // unchanged.
                    _orderh.Slsno = rep.Slsno;
                    ShowRep();
                }
                _navigating = false;
            };
            RepNameLabel.GestureRecognizers.Add(repTapped);

            BackButton.Clicked += GoBack;

            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void ShowRep()
        {
            Rep rep = CPGlobals.PlantsLib.RepRepository.FindRep(_orderh.Slsno);
            // An id not found locally is shown bare, e.g. "07" instead of "07 - " plus the rep's
            // name.
            RepNameLabel.Text = rep == null ? _orderh.Slsno : rep.Slsno + " - " + rep.Slsnme;
        }

        protected override void OnDisappearing()
        {
            CPGlobals.PlantsLib.OrderRepository.Update(_orderh);
            base.OnDisappearing();
        }

        private void GoBack(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
