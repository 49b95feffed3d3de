/*
 * SelectARep pushes the page modally and awaits the task that GetRep creates. Tapping Select or
 * Back completes that task, and the page is then popped and the result returned. The list shows
 * every rep from the local repository.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ScanOrders.PlantsLib;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ScanOrders
{
    /// <summary>
    /// Modal rep picker, in the pattern of SelectACustomerPage: Select gives the rep chosen,
    /// Cancel gives null.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GetRepidPage : ContentPage
    {
        /// <summary>
        /// Created by GetRep after the push and set to null once completed, so a later tap does
        /// nothing.
        /// </summary>
        TaskCompletionSource<Rep> _taskCompletionSource;

        public static async Task<Rep> SelectARep(INavigation navigation, string repid)
        {
            GetRepidPage page = new GetRepidPage(repid);

            await navigation.PushModalAsync(page);

            // A button tapped before this runs finds the source null and is ignored.
            var rep = await page.GetRep();

            await navigation.PopModalAsync();

            return rep;
        }

        public GetRepidPage(string repid)
        {
            InitializeComponent();

            var reps = CPGlobals.PlantsLib.RepRepository.GetAllReps();
            RepList.ItemsSource = reps;
            // The current rep starts selected, so Select alone keeps it.
            RepList.SelectedItem = reps.FirstOrDefault(x => x.Slsno == repid);

            SaveButton.Clicked += SelectRep;
            BackButton.Clicked += GoBack;

            NavigationPage.SetHasNavigationBar(this, false);
        }

        Task<Rep> GetRep()
        {
            _taskCompletionSource = new TaskCompletionSource<Rep>();
            return _taskCompletionSource.Task;
        }

        private void SelectRep(object sender, EventArgs e)
        {
            // SelectedItem is null when repid matched no rep and nothing was tapped, so Select
            // then gives null, as Cancel does.
            _taskCompletionSource?.TrySetResult((Rep)RepList.SelectedItem);
            _taskCompletionSource = null;
        }

        private void GoBack(object sender, EventArgs e)
        {
            _taskCompletionSource?.TrySetResult(null);
            _taskCompletionSource = null;
        }
    }
}
