/*
 * Walks the settings screen on a Handheld: opening it from the order list's menu, choosing a
 * default rep through the rep picker, and running Test Connection with a wrong password, a right
 * one and no server at all. Dialogs are read and answered through the Handheld, and the connection
 * results are also checked directly on CPGlobals.CPServer.
 */
using System.Linq;
using NorviRio;
using Xamarin.Forms;
using Xunit;

namespace ScanOrders.Tests
{
    /// <summary>The settings screen: the default rep and Test Connection.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Taps Menu then Settings on the order list, and shows the settings page that must now be
        /// on top.
        /// </summary>
        static SettingsPage OpenSettings(Handheld phone)
        {
            var list = phone.Top;
            phone.Tap(list, "MenuButton");
            phone.Tap(list, "SettingsButton");
            var settings = Assert.IsType<SettingsPage>(phone.Top);
            phone.Show(settings);
            return settings;
        }

        /// <summary>
        /// The rep name is a label with a tap gesture, so the tap goes to its first recognizer and
        /// Pump lets the work it queues run.
        /// </summary>
        static void TapRepName(Handheld phone, SettingsPage settings)
        {
            var label = settings.FindByName<Label>("RepNameLabel");
            ((TapGestureRecognizer)label.GestureRecognizers[0]).SendTapped(label);
            phone.Pump();
        }

        [Fact]
        public void RepPickerSetsTheDefaultRepAndCancelClearsIt()
        {
            using var phone = new Handheld();
            phone.DownloadInventory();
            var settings = OpenSettings(phone);
            Assert.Equal("Dave Miller", settings.RepName);

            TapRepName(phone, settings);
            var picker = Assert.IsType<GetRepidPage>(phone.Top);
            var reps = picker.FindByName<ListView>("RepList");
            // The picker opens with rep 110 already selected.
            Assert.Equal("110", ((PlantsLib.Rep)reps.SelectedItem).Slsno);
            reps.SelectedItem = ((System.Collections.Generic.List<PlantsLib.Rep>)reps.ItemsSource).Single(r => r.Slsno == "212");
            phone.Tap(picker, "SaveButton");
            Assert.Same(settings, phone.Top);
            Assert.Equal("212", CPGlobals.Settings.RepId);

            TapRepName(phone, settings);
            // Leaving the picker with Back clears the default rep instead of keeping 212.
            phone.Tap(phone.Top, "BackButton");
            Assert.Same(settings, phone.Top);
            Assert.Equal("", CPGlobals.Settings.RepId);
            Assert.Equal("", settings.RepName);
        }

        [Fact]
        public void TestConnectionReportsTheLoginErrorThenTheMissingLicence()
        {
            using var phone = new Handheld();
            var settings = OpenSettings(phone);
            settings.Password = "wrong";
            phone.Tap(settings, "TestConnectionButton");
            Assert.Equal("Invalid username or password.", phone.Dialog("alert").Message);
            // The first alert is closed before retrying with the right password.
            phone.Answer("alert", "ok");

            settings.Password = "secret";
            phone.Tap(settings, "TestConnectionButton");
            // With valid credentials the failure moves on to the licence, and that state is stored
            // in the settings' MobLicenseState.
            Assert.Equal(EError.NoLicense, CPGlobals.CPServer.TestConnection());
            Assert.Equal(LicenseState.NoLicense, CPGlobals.Settings.MobLicenseState);
            Assert.Equal("This device is not licensed.", phone.Dialog("alert").Message);
        }

        [Fact]
        public void NoServerMeansNoConnection()
        {
            using var phone = new Handheld();
            // Disposing the Handheld's server leaves nothing listening at its address.
            phone.Server.Dispose();
            Assert.Equal(EError.NoConnection, CPGlobals.CPServer.TestConnection());
            Assert.Equal(LicenseState.NoConnection, CPGlobals.CPServer.LicenseState);
            // CanConnect reports the same failure as -2, and LastError names the address tried.
            Assert.Equal(-2, CPGlobals.CPServer.CanConnect());
            Assert.StartsWith("Cannot reach 127.0.0.1:", CPGlobals.CPServer.LastError);
        }
    }
}
