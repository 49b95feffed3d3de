/*
 * Checks what start shows: the order list with its error panel hidden, an alert when no server
 * settings exist, and a disabled list on a device model other than the expected one.
 */
using Xamarin.Forms;
using Xunit;

namespace ScanOrders.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsOrderList()
        {
            using var phone = new Handheld();
            Assert.IsType<OrderListPage>(phone.Top);
            Assert.False(phone.Top.FindByName<StackLayout>("ErrorPanel").IsVisible);
            // Without settings, start explains the missing server details in an alert.
            using var bare = new Handheld(settings: false);
            Assert.Equal("Unable to connect to server:\nThe server settings are not filled in. Enter them in the Settings screen.",
                bare.Dialog("alert").Message);
        }

        [Fact]
        public void AnotherPhoneShowsTheUnsupportedDevicePanel()
        {
            using var phone = new Handheld(model: "Pixel", manufacturer: "Google");
            var list = phone.Top;
            Assert.True(list.FindByName<StackLayout>("ErrorPanel").IsVisible);
            Assert.Contains("Invalid device type: Pixel", list.FindByName<Label>("ErrorLabel").Text);
            Assert.False(list.FindByName<Button>("MenuButton").IsEnabled);
            Assert.False(list.FindByName<Button>("ActionButton").IsEnabled);
            // Downloading inventory still leaves New disabled on that device.
            phone.DownloadInventory();
            Assert.False(list.FindByName<Button>("NewButton").IsEnabled);
        }
    }
}
