using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Acr.UserDialogs;
using NorviRio;
using ScanOrders.Droid;
using ScanOrders.Server;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScanOrders.Tests
{
    /// <summary>
    /// A fresh phone (its own personal folder) and a fresh office server on a free loopback port;
    /// the app is started as Android starts it, through MainActivity.OnCreate.
    /// </summary>
    public sealed class Handheld : IDisposable
    {
        public readonly OfficeServer Server;
        public readonly string Home;

        public Handheld(bool settings = true, string model = "TC52", string manufacturer = "Zebra Technologies")
        {
            Home = Path.Combine(Path.GetTempPath(), "scanorders-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            var device = (Plugin.DeviceInfo.DeviceInfoImplementation)Plugin.DeviceInfo.CrossDeviceInfo.Current;
            device.Model = model;
            device.Manufacturer = manufacturer;
            foreach (var d in UserDialogs.Open)
                d.Dispose();

            Server = new OfficeServer(Path.Combine(Home, "server"), 0);
            Server.Start();

            typeof(MainActivity).GetMethod("OnCreate", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new MainActivity(), new object[] { null });
            if (settings)
            {
                CPGlobals.Settings.ServerAddress = "127.0.0.1";
                CPGlobals.Settings.ServerPort = Server.Port;
                CPGlobals.Settings.DatabaseName = "nursery";
                CPGlobals.Settings.Username = "scanner";
                CPGlobals.Settings.Password = "secret";
            }
            Show(Navigation.NavigationStack.Last());
        }

        public NavigationPage Main => (NavigationPage)Application.Current.MainPage;

        public INavigation Navigation => Main.Navigation;

        /// <summary>The page on top: the top modal page, else the navigation page's current page.</summary>
        public Page Top => Navigation.ModalStack.LastOrDefault() ?? Main.CurrentPage;

        Page _shown;

        /// <summary>What the phone's renderers do for a page that comes (back) on screen.</summary>
        public void Show(Page page)
        {
            _shown?.SendDisappearing();
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            _shown = page;
            Pump();
        }

        public void Pump()
        {
            MainThread.Instance.RunUntilIdle();
        }

        public void Tap(Page page, string button)
        {
            page.FindByName<Button>(button).SendClicked();
            Pump();
        }

        /// <summary>Focus an entry, put the text in, then leave it, as the phone does.</summary>
        public void Type(Entry entry, string text)
        {
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            entry.Text = text;
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            Pump();
        }

        /// <summary>The newest dialog of that kind, waiting a while for work in the background.</summary>
        public OpenDialog Dialog(string kind)
        {
            for (int i = 0; i < 40 && !UserDialogs.Open.Any(d => d.Kind == kind); i++)
                Pump();
            return UserDialogs.Open.Last(d => d.Kind == kind);
        }

        public void Answer(string kind, string choice)
        {
            Assert.True(Dialog(kind).Answer(choice));
            Pump();
        }

        /// <summary>The app's own inventory download, as Download Inventory runs it.</summary>
        public void DownloadInventory()
        {
            CPGlobals.PlantsLib.ClearInventory(null);
            CPGlobals.PlantsLib.Download(null);
            Pump();
            Main.PopToRootAsync();
            Show(Main.RootPage);
        }

        public object ServerValue(string sql, params string[] args)
        {
            var r = CPGlobals.CPServer.Query(sql, args);
            Assert.NotNull(r);
            return r.RowCount == 0 ? null : r.FieldValues.Rows[0][0];
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
