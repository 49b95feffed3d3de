/*
 * Lets the user pick a source for an order and then shows the track id list. Focusing the source
 * entry shows the source list and hides the track id list. Tapping a source, or typing a known id
 * and leaving the entry, hands its ServerSourceId to the view model as both ServerSourceId and
 * FilterSourceString, calls PokeFilterSourceString, and swaps the lists back.
 */
using System;
using ScanOrders.PlantsLib;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ScanOrders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddByLocationPage : ContentPage
    {
        private Orderh _orderh;
        AddByLocationPageViewModel _viewmodel;

        #region Constructors
        /// <summary>
        /// The view model becomes the binding context, and the navigation bar is hidden, so
        /// BackButton is this page's way back.
        /// </summary>
        public AddByLocationPage(Orderh ord, bool disableFooter = false)
        {
            InitializeComponent();

            this._orderh = ord;
            _viewmodel = new AddByLocationPageViewModel(ord);
            BindingContext = _viewmodel;

            TrackidList.ItemTemplate = new DataTemplate(typeof(TrackidCell));

            BackButton.Clicked += GoBack;

            SourceEntry.Focused += SourceEntryFocused;
            SourceEntry.Unfocused += SourceEntryUnfocused;

            Customerlabel.Text = ord.Cusnme;

            NavigationPage.SetHasNavigationBar(this, false);

        }

        #endregion // Constructors

        protected override void OnAppearing()
        {
        }

        private void SourceEntryFocused(object sender, FocusEventArgs e)
        {

            // Only the gain of focus swaps the lists; losing focus is handled by
            // SourceEntryUnfocused.
            if (e.IsFocused)
            {
                SourceList.IsVisible = true;
                TrackidList.IsVisible = false;
            }


        }

        private void SourceEntryUnfocused(object sender, FocusEventArgs e)
        {
            string id = SourceEntry.Text;

            // Null or empty text leaves the view model and both lists unchanged.
            if (id != null && (id.Length > 0))
            {
                // An id that FindSource does not match gives null, so nothing is set and the
                // source list stays visible.
                Source src = CPGlobals.PlantsLib.SourceRepository.FindSource(id);
                if (src != null)
                {
                    _viewmodel.ServerSourceId = src.ServerSourceId;
                    _viewmodel.FilterSourceString = src.ServerSourceId;
                    _viewmodel.PokeFilterSourceString();
                }

                // The swap is skipped while SourceList itself has focus.
                if ((src != null) && (!SourceList.IsFocused))
                {
                    SourceList.IsVisible = false;
                    TrackidList.IsVisible = true;
                }

            }
        }

        private void SourceSelected(object sender, ItemTappedEventArgs e)
        {

            if (e.Item != null)
            {
                Source selectedSource = (Source)e.Item;
                if (selectedSource != null)
                {
                    TrackidList.IsVisible = true;
                    SourceList.IsVisible = false;


                    _viewmodel.ServerSourceId = selectedSource.ServerSourceId;
                    _viewmodel.FilterSourceString = selectedSource.ServerSourceId;
                    _viewmodel.PokeFilterSourceString();
                }
            }

        }

        private void TrackidSelected(object sender, ItemTappedEventArgs e)
        {

            // Clearing SelectedItem keeps the tapped row from staying selected.
            if (e.Item != null)
            {
                ((ListView)sender).SelectedItem = null;


            }

        }

        private void GoBack(object sender, EventArgs e)
        {

            Navigation.PopAsync();

        }

    }
}
