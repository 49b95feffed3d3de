/*
 * Runs the order list screen. It locks itself when the device fails a manufacturer and model
 * check; otherwise it shows the orders from CPGlobals.PlantsLib.OrderRepository as
 * OrderCellViewModel items bound to OrderList. OnAppearing fills the list and hooks the
 * repository's OrderListChanged event and the cells' "Delete" message, and OnDisappearing unhooks
 * both, so they are live only while the page is shown. The action sheet routes uploads, printing
 * and wipes through UploadClicked, uploadit and ClearAll. A slide-in menu offers inventory
 * download, customer order download and settings. Paths that wipe local data also empty
 * _displayOrders and _displayItems so the screen matches the repository.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NorviRio;
using Plugin.DeviceInfo;
using Xamarin.Forms;
using ScanOrders.PlantsLib;

namespace ScanOrders
{

public partial class OrderListPage : ContentPage
{
    /// <summary>
    /// Read by GoMenu to choose show or hide. It is set only after each slide animation finishes,
    /// so a tap during the 200 ms slide still sees the old value.
    /// </summary>
    bool _menuVisible;
    /// <summary>
    /// Stops NewOrder and GoCustomers from opening a second customer picker while one is still
    /// awaited.
    /// </summary>
    bool _navigating;

    /// <summary>
    /// Order headers from the last GetAllOrders call, kept in step with _displayItems, which holds
    /// one view model per header.
    /// </summary>
    private List<ScanOrders.PlantsLib.Orderh> _displayOrders { get; set; }
    /// <summary>
    /// Created once in LoadOrders and then cleared and refilled in place, so the ListView bound to
    /// it sees every change without its ItemsSource being replaced.
    /// </summary>
    private System.Collections.ObjectModel.ObservableCollection<OrderCellViewModel> _displayItems { get; set; }
    private Orderh _activeOrder { get; set; }
    /// <summary>
    /// Starts at DateTime.MinValue so the first connection failure always shows a warning.
    /// </summary>
    DateTime _connectionErrorDisplayed = DateTime.MinValue;

    public OrderListPage() {
        InitializeComponent();

        BindingContext = this;

        OrderList.ItemTemplate = new DataTemplate(typeof(OrderCell));

        MenuButton.Clicked += GoMenu;
        DownloadInvButton.Clicked += GoDownloadInv;
        DownloadOrderButton.Clicked += GoCustomers;
        SettingsButton.Clicked += GoSettings;

        NewButton.Clicked += NewOrder;
        ActionButton.Clicked += ActionClicked;

        // Parks the menu 100 units to the left. ShowMenu slides it back to 0.
        PopupMenu.TranslateTo(-100, 0, 200, Easing.CubicInOut);
        _menuVisible = false;
        _navigating = false;
        NavigationPage.SetHasNavigationBar(this, false);

        String model = CrossDeviceInfo.Current.Model;
        // The page locks only when the lower-cased manufacturer lacks "zebra" and the model is
        // neither TC51 nor TC52. Passing either test is enough: for example, a Zebra device
        // reporting TC57 is accepted.
        if (!CrossDeviceInfo.Current.Manufacturer.ToLower().Contains("zebra") && model != "TC51" && model != "TC52")
        {
            ErrorLabel.Text = "Error: Invalid device type: " + model + ". This app only supports the Zebra TC51 or TC52.";
            ErrorPanel.IsVisible = true;
            OrderList.IsVisible = false;
            MenuButton.IsEnabled = false;
            NewButton.IsEnabled = false;
            ActionButton.IsEnabled = false;
            // With the list hidden and every action button disabled, the error button is the only
            // way out, and it kills the process.
            ErrorButton.Clicked += (sender, e) =>
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            };
        }
    }

    /// <summary>
    /// A CanConnect result of 0 is the only case that returns true. On failure the warning, with
    /// LastError appended when non-empty, shows at most once per 23 hours: a failure at 9:00
    /// alerts, one at 15:00 stays silent and just returns false.
    /// </summary>
    private bool CheckForConnection() {
        int result = CPGlobals.CPServer.CanConnect();
        if (result != 0) {
            if ((System.DateTime.Now - _connectionErrorDisplayed).TotalHours > 23) {
                String text = "Unable to connect to server";
                if (CPGlobals.CPServer.LastError.Length > 0) {
                    text = text + ":\n" + CPGlobals.CPServer.LastError;
                }
                else {
                    text = text + ".";
                }
                UserDialogs.Instance.Alert(text, "Warning");
                _connectionErrorDisplayed = System.DateTime.Now;
            }
        }
        return (result == 0);
    }

    protected override void OnAppearing() {
        // The result is ignored here; the call only raises the throttled warning.
        CheckForConnection();

        // NewButton stays disabled while the device-type error is showing.
        if (ErrorPanel.IsVisible || CPGlobals.PlantsLib.CustRepository.Count() == 0) {
            NewButton.IsEnabled = false;
        }
        else {
            NewButton.IsEnabled = true;
        }
        
        // Added on each appearance and removed in OnDisappearing, so handlers don't pile up across
        // visits.
        if (CPGlobals.PlantsLib.OrderRepository != null) {
            CPGlobals.PlantsLib.OrderRepository.OrderListChanged += UpdateOrderList;
        }
        // On a locked device the list is never loaded, so _displayItems stays null and
        // ActionButton keeps the disabled state set in the constructor.
        if (!ErrorPanel.IsVisible) {
            LoadOrders();

            OrderList.ItemsSource = _displayItems;

        if (_displayItems.Count == 0) {
            ActionButton.IsEnabled = false;
        }
        else {
            ActionButton.IsEnabled = true;
        }


        // A cell publishes "Delete" with its view model. The detail lines are deleted before the
        // header, and both local lists drop the entry so the screen stays in step without a
        // reload.
        MessagingCenter.Subscribe<OrderCellViewModel>(this, "Delete", (OrderCellViewModel viewmodel) =>
        {
            Orderh order = viewmodel.Orderh;
            if (order != null) {
                CPGlobals.PlantsLib.Ordtl1Repository.DeleteOrder(order.Id);
                CPGlobals.PlantsLib.OrderRepository.DeleteOrder(order);
                _displayItems.Remove(viewmodel);
                _displayOrders.Remove(viewmodel.Orderh);
            }
        });
        }
    }

    protected override void OnDisappearing() {
        if (CPGlobals.PlantsLib.OrderRepository != null) {
            CPGlobals.PlantsLib.OrderRepository.OrderListChanged -= UpdateOrderList;
        }
        MessagingCenter.Unsubscribe<OrderCellViewModel>(this, "Delete");
    }

    /// <summary>
    /// The event can arrive off the main thread, so the refill is posted there.
    /// </summary>
    private void UpdateOrderList(object sender, EventArgs e) {
        // Uploads raise this on a worker thread; the bound list is refilled on the main thread.
        Device.BeginInvokeOnMainThread(LoadOrders);
    }

    /// <summary>
    /// Rebuilds one view model per header returned by GetAllOrders, reusing the same collection
    /// after the first call.
    /// </summary>
    private void LoadOrders() {
        _displayOrders = CPGlobals.PlantsLib.OrderRepository.GetAllOrders();
        if (_displayItems == null) {
            _displayItems = new System.Collections.ObjectModel.ObservableCollection<OrderCellViewModel>();
        }
        else { 
            _displayItems.Clear();
        }
        foreach (Orderh order in _displayOrders) {
            OrderCellViewModel vm = new OrderCellViewModel();
            vm.Orderh = order;
            _displayItems.Add(vm);
        }
    }

    void OnTapped(object sender, ItemTappedEventArgs e) {
        if (e.Item == null)
            return;

        OrderCellViewModel vm = (OrderCellViewModel)e.Item;
        Navigation.PushAsync(new OrderDetailPage(vm.Orderh, false));
    }

    /// <summary>
    /// A null customer means the picker was left and nothing is created. A header from Add gets the
    /// customer id, the ServerId as Shipno, the name and the settings rep, and is saved with Update
    /// before it is opened. If Add returns null, LastError is logged and shown instead.
    /// </summary>
    async void NewOrder(object sender, EventArgs e) {
        if (!_navigating) {
            _navigating = true;
            // a picker page using a viewmodel 
            SelectACustomerViewModel selVM = new SelectACustomerViewModel("all");
            Customer cust = await SelectACustomerPage.SelectACustomer(Navigation, selVM);
            if (cust != null) {
                Orderh order = CPGlobals.PlantsLib.OrderRepository.Add();
                if (order == null) {
                    string error = CPGlobals.PlantsLib.OrderRepository.LastError;
                    cputilities.Log(error);
                    UserDialogs.Instance.Alert(error, "Error!");
                }
                else {
                    order.CustId = cust.Id;
                    order.Shipno = cust.ServerId;
                    order.Cusnme = cust.Name;
                    order.Slsno = CPGlobals.Settings.RepId;
                    CPGlobals.PlantsLib.OrderRepository.Update(order);
                    await Navigation.PushAsync(new OrderDetailPage(order, false));
                }
            }
            // Reset after a cancel, a failed Add, or the push of the detail page, so the button
            // works again.
            _navigating = false;
        }
    }

    void GoBack(object sender, EventArgs e) {
        Navigation.PopAsync();
    }

    /// <summary>
    /// The three upload entries differ only in the action string. UploadClicked uses it to pick its
    /// no-change path, and uploadit hands it to UploadAllOrders.
    /// </summary>
    void ActionClicked(object sender, EventArgs e) {
        var actions = new ActionSheetConfig();
        actions.Title = "Order Actions:";
        actions.Add("Upload & Delete", () => { UploadClicked(sender, e, "Delete"); });
        actions.Add("Upload & Lock", () => { UploadClicked(sender, e, "Lock"); });
        actions.Add("Upload & Print", () => { UploadClicked(sender, e, "Print"); });
        actions.Add("Delete All From Device", () => { ClearAll(sender, e); });
        actions.Add("Cancel", () => { CancelClicked(sender, e); });
        UserDialogs.Instance.ActionSheet(actions);
    }

    void CancelClicked(object sender, EventArgs e) {
    }

    /// <summary>
    /// Asks for confirmation only when NeedsUpload reports pending changes. Declining returns
    /// before the server is contacted.
    /// </summary>
    public async void ClearAll(object sender, EventArgs e) {
        if (CPGlobals.PlantsLib.OrderRepository.NeedsUpload()) {
            ConfirmConfig config = new ConfirmConfig();
            config.SetTitle("Just Checking");
            config.SetMessage("You have changes that have not been uploaded. If you delete the order(s), those changes will be lost. Do you want to continue?");
            config.UseYesNo();
            if (await UserDialogs.Instance.ConfirmAsync(config) == false) {
                return;
            }
        }
        // The local wipe only happens when the server is reachable, because ClearLocks releases
        // server-side locks first; offline, nothing is deleted. Locks that cannot be released are
        // shown, and the wipe goes on only if the user says so.
        if (CheckForConnection()) {
            if (!CPGlobals.PlantsLib.OrderRepository.ClearLocks() &&
                !await UserDialogs.Instance.ConfirmAsync("Error(s) while attempting to clear locks on the server:\r\n" + CPGlobals.PlantsLib.OrderRepository.LastError + "\r\n\r\nDo you wish to delete the order(s) anyway?")) {
                return;
            }
            // Picklist items, order headers and detail lines are all cleared locally. ActionButton
            // is then disabled because nothing is left to act on.
            CPGlobals.PlantsLib.PicklistItemRepository.Clear();
            CPGlobals.PlantsLib.OrderRepository.ClearData();
            CPGlobals.PlantsLib.Ordtl1Repository.Clear();

            _displayOrders.Clear();
            _displayItems.Clear();
            ActionButton.IsEnabled = false;
        }
    }

    /// <summary>
    /// With no orders on screen, Delete falls through to ClearAll, which still confirms and checks
    /// the server, while the other actions only report that there is nothing to upload. With orders
    /// but no pending changes, Delete and Print work on what is already stored after a connection
    /// check, and Lock just reports that nothing changed. The upload itself runs only when there
    /// are changes and a rep is set.
    /// </summary>
    public async void UploadClicked(object sender, EventArgs args, string action) {
        if (_displayItems.Count == 0 ) {
            if (action == "Delete") {
                ClearAll(sender, args);
            }
            else {
                UserDialogs.Instance.Alert("You have no orders to upload.", "Upload");
            }
            return;
        }
        if (!CPGlobals.PlantsLib.OrderRepository.NeedsUpload()) {
            if (action == "Delete") {
                if (CheckForConnection()) {
                    ClearAll(sender, args);
                }
            }
            else if (action == "Print") {
                if (CheckForConnection()) {
                    // Prints through the repository, then empties the on-screen lists without
                    // reloading from the repository.
                    CPGlobals.PlantsLib.OrderRepository.PrintAll();
                    _displayOrders.Clear();
                    _displayItems.Clear();
                }
            }
            else {
                UserDialogs.Instance.Alert("There are no changes to upload.", "Upload");
            }
            return;
        }

        // Checked only on the upload path; requests with no pending changes never reach it.
        if (String.IsNullOrEmpty(CPGlobals.Settings.RepId)) {
            UserDialogs.Instance.Alert("Rep must be set to upload an order. Please assign a default Rep in the Settings screen.", "Error");
            return;
        }

        // Let the Task run asynchronously
        await uploadit(action);
    }

    /// <summary>
    /// Runs UploadAllOrders on a thread-pool task while a loading dialog is open. It reloads the
    /// list before the dialog is disposed, so the screen shows the repository as it stands after
    /// the upload. The alert depends only on the returned flag, and a failure logs and shows
    /// LastError. The returned 0 is the same on every path.
    /// </summary>
    public async Task<int> uploadit(string action) {
        bool cancelled = false;
        bool success = false;

        using (var dlg = UserDialogs.Instance.Loading("Uploading...", () => {
            cancelled = true;
        })) {
            dlg.Title = "Upload"; 
            success = await Task.Run(() => CPGlobals.PlantsLib.OrderRepository.UploadAllOrders(action));
            LoadOrders();
        }
        if (success) {
            if (action == "Print") {
                UserDialogs.Instance.Alert("Orders uploaded & printed successfully.", "Success!");
            }
            else {
                UserDialogs.Instance.Alert("Orders uploaded successfully.", "Success!");
            }
        }
        else {
            string error = CPGlobals.PlantsLib.OrderRepository.LastError;
            cputilities.Log(error);
            UserDialogs.Instance.Alert(error, "Error!");
        }
        return 0;
    }

    public void GoMenu(object sender, EventArgs args) {
        if (_menuVisible) {
            HideMenu();
        }
        else {
            ShowMenu();
        }
    }

    /// <summary>
    /// The download buttons are enabled only if the server answers when the menu opens. The list
    /// and the menu slide together, but only the menu's animation is awaited before the flag flips.
    /// </summary>
    public async void ShowMenu() {
        if (CheckForConnection()) {
            DownloadInvButton.IsEnabled = true;
            DownloadOrderButton.IsEnabled = true;
        }
        else {
            DownloadInvButton.IsEnabled = false;
            DownloadOrderButton.IsEnabled = false;
        }
        PopupMenu.IsVisible = true;
        GroupPageLayout.RaiseChild(PopupMenu);
        OrderList.TranslateTo(100, 0, 200, Easing.CubicInOut);
        await PopupMenu.TranslateTo(0, 0, 200, Easing.CubicInOut);
        _menuVisible = true;
    }

    /// <summary>
    /// Visibility and z-order are dropped only after the slide-out ends. Callers can't await this,
    /// so their navigation or dialogs start while it is still animating.
    /// </summary>
    public async void HideMenu() {
        OrderList.TranslateTo(0, 0, 200, Easing.CubicInOut);
        await PopupMenu.TranslateTo(-100, 0, 200, Easing.CubicInOut);
        _menuVisible = false;
        PopupMenu.IsVisible = false;
        GroupPageLayout.LowerChild(PopupMenu);
    }

    void ContentOverlayTapped(object sender, EventArgs args) {
        HideMenu();
    }

    public void GoSettings(object sender, EventArgs args) {
        HideMenu();
        Navigation.PushAsync(new SettingsPage());
    }

    /// <summary>
    /// Every download asks for confirmation. The wording warns that orders will be deleted only
    /// when NeedsUpload reports pending changes.
    /// </summary>
    public async void GoDownloadInv(object sender, EventArgs args) {
        HideMenu();
        string confirm = "";
        if (CPGlobals.PlantsLib.OrderRepository.NeedsUpload()) {
            confirm = "You have orders that have not been uploaded. They will be deleted if you download. Do you wish to continue?";
            if (!await UserDialogs.Instance.ConfirmAsync(confirm, "Just Checking")) {
                return;
            }
        }
        else {
            confirm = "Do you want to re-download your database? This could take a minute or two.";
            if (!await UserDialogs.Instance.ConfirmAsync(confirm, "Just Checking")) {
                return;
            }
        }

        // Unlike ClearAll, this does no connection check first. ClearData runs here only when
        // clearing locks failed and the user chose to continue.
        if (!CPGlobals.PlantsLib.OrderRepository.ClearLocks()) {
            confirm = "Error(s) while attempting to clear locks on the server:\r\n" + CPGlobals.PlantsLib.OrderRepository.LastError;
            confirm += "\r\n\r\nDo you wish to continue with the download?";
            if (!await UserDialogs.Instance.ConfirmAsync(confirm)) {
                return;
            }
            CPGlobals.PlantsLib.OrderRepository.ClearData();
        }

        // The screen is emptied before the download starts.
        _displayOrders.Clear();
        _displayItems.Clear();
        ActionButton.IsEnabled = false;

        await downloadinv();

        // New orders need both customers and products after a download, while OnAppearing checks
        // only customers.
        if (CPGlobals.PlantsLib.CustRepository.Count() > 0 && CPGlobals.PlantsLib.ProductRepository.Count() > 0) {
            NewButton.IsEnabled = true;
        }
        else {
            NewButton.IsEnabled = false;
        }
    }

    /// <summary>
    /// Runs LoadInvData on a worker thread and hands it the open dialog. A cancel tap only sets the
    /// flag, and the "Cancelled" alert appears after the work returns. The method returns true on
    /// every path.
    /// </summary>
    public async Task<bool> downloadinv() {
        bool cancelled = false;
        using (var dlg = UserDialogs.Instance.Loading("Downloading...", () => {
            cancelled = true;
        })) {
            dlg.Title = "Download";

            await Task.Run(() => LoadInvData(dlg));

            if (cancelled) {
                UserDialogs.Instance.Alert("Cancelled", "Download");
            }
        }
        return true;
    }

    /// <summary>
    /// ClearInventory runs before Download, and both get the same dialog. Called off the UI thread
    /// from downloadinv.
    /// </summary>
    public int LoadInvData(IProgressDialog dlg) {
        CPGlobals.PlantsLib.ClearInventory(dlg);
        CPGlobals.PlantsLib.Download(dlg);
        return 0;
    }

    /// <summary>
    /// Builds the picker with "orders", where NewOrder uses "all". A negative DownloadOrders result
    /// is an error, shown with a fallback text when LastError is empty. A result of 1 with a
    /// non-empty LastError shows it as a notice, and other results stay silent. The list reloads
    /// whenever a customer was picked.
    /// </summary>
    public async void GoCustomers(object sender, EventArgs args) {
        HideMenu();
        if (!_navigating) {
        _navigating = true;
        // a picker page using a viewmodel 
        SelectACustomerViewModel selVM = new SelectACustomerViewModel("orders");
        Customer cust = await SelectACustomerPage.SelectACustomer(Navigation, selVM);
            if (cust != null) {
                int iret = CPGlobals.PlantsLib.OrderRepository.DownloadOrders(cust);
                if (iret < 0) {
                    String text = CPGlobals.PlantsLib.OrderRepository.LastError;
                    if (text.Length == 0) {
                        text = "Unknown error trying to download orders.";
                    }
                    cputilities.Log(text);
                    UserDialogs.Instance.Alert(text, "Download");
                }
                else if (iret == 1 && CPGlobals.PlantsLib.OrderRepository.LastError.Length > 0) {
                    UserDialogs.Instance.Alert(CPGlobals.PlantsLib.OrderRepository.LastError, "Download");
                }
                LoadOrders();
            }
            _navigating = false;
        }
    }
}

}
