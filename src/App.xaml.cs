using System;
using NorviRio;
using Plugin.DeviceInfo;
using ScanOrders.PlantsLib;
using Xamarin.Forms;

namespace ScanOrders
{
    /// <summary>
    /// The app: sets up the settings, the server client and the local tables, then shows the
    /// order list.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            CPSettings settings = new CPSettings();
            settings.AppName = CPGlobals.AppName;
            settings.DeviceId = CrossDeviceInfo.Current.Id;
            settings.DeviceName = CrossDeviceInfo.Current.Manufacturer + " " + CrossDeviceInfo.Current.Model;
            // The local SQLite files live in the app's personal folder.
            settings.DatabaseLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            CPGlobals.Settings = settings;
            CPGlobals.CPServer = new CpNetService(CPGlobals.Settings);
            CPGlobals.PlantsLib = new CPlantsLib();

            MainPage = new NavigationPage(new OrderListPage());
        }
    }
}
