/*
 * Android implementation of IKeyboardHelper, registered with the DependencyService, that hides the
 * soft keyboard through the current activity's input method manager.
 */
using Android.Content;
using Android.Views.InputMethods;
using Plugin.CurrentActivity;
using Xamarin.Forms;

[assembly: Dependency(typeof(ScanOrders.Droid.KeyboardHelper))]

namespace ScanOrders.Droid
{
    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            // Does nothing when no activity is current or it gives no input method manager.
            var imm = activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
            imm?.HideSoftInputFromWindow(activity.CurrentFocus?.WindowToken, HideSoftInputFlags.None);
        }
    }
}
