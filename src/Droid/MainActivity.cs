/*
 * Android launcher activity that sets up the current-activity plugin, user dialogs and
 * Xamarin.Forms with this activity and then loads the shared App.
 */
using Acr.UserDialogs;
using Android.App;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms.Platform.Android;

namespace ScanOrders.Droid
{
    [Activity(Label = "ScanOrders", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            CrossCurrentActivity.Current.Init(this, bundle);
            UserDialogs.Init(this);
            Forms.Init(this, bundle);
            // App builds the settings, the server client and its first page in its constructor.
            LoadApplication(new App());
        }
    }
}
