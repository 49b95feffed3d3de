using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ScanOrders.Utils
{
    /// <summary>
    /// Shows a message of one or more lines, one line a row, in a ListPage.
    /// </summary>
    public static class ErrorDisplayPage
    {
        /// <summary>
        /// Safe to call from a worker thread: the page is pushed on the main thread.
        /// </summary>
        public static void DisplayError(string text)
        {
            var lines = new ObservableCollection<string>((text ?? "").Replace("\r", "").Split('\n'));
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.Navigation.PushAsync(new ListPage("Messages", lines));
            });
        }
    }
}
