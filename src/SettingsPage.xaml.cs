/*
 * Provides a settings screen that loads connection settings and a rep ID from CPGlobals.Settings
 * into backing fields and exposes them as bound properties, with the page as its own
 * BindingContext. Each setter writes the new value through to the shared settings and raises
 * PropertyChanged, and every connection setter also resets CPGlobals.CPServer. Tapping the rep
 * name label opens a rep picker and stores the chosen rep's Slsno. The Test Connection button runs
 * the server test and shows the outcome. When the page disappears, cached picklist, order and
 * inventory data are cleared if the server address or database name changed since the page was
 * built.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorviRio;
using Acr.UserDialogs;


namespace ScanOrders
{
	// Learn more about making custom code visible in the Xamarin.Forms previewer
	// by visiting https://aka.ms/xamarinforms-previewer
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : ContentPage
	{
		//Props for the Entry elements, so that we can bind them.
		private string _serverAddress;
		private int _serverPort;
		private string _databaseName;
		private string _username;
		private string _password;
		private string _repid;

		public string ServerAddress
		{
			get
			{
				return this._serverAddress;
			}

			set
			{
				// An equal value returns early, so rebinding the same text neither resets the
				// server nor raises PropertyChanged.
				if (_serverAddress == value) return;

				_serverAddress = value;

				CPGlobals.Settings.ServerAddress = value;
				// Each connection setting resets the shared server object after storing the value;
				// the RepId setter does not.
				CPGlobals.CPServer.Reset();

				OnPropertyChanged("ServerAddress");
			}
		}

		public int ServerPort
		{
			get
			{
				return this._serverPort;
			}

			set
			{
				if (_serverPort == value) return;

				_serverPort = value;

				CPGlobals.Settings.ServerPort = value;
				CPGlobals.CPServer.Reset();

				OnPropertyChanged("ServerPort");
			}
		}

		public string DatabaseName
		{
			get
			{
				return this._databaseName;
			}

			set
			{
				if (_databaseName == value) return;

				_databaseName = value;

				CPGlobals.Settings.DatabaseName = value;
				CPGlobals.CPServer.Reset();

				OnPropertyChanged("DatabaseName");
			}
		}

		public string Username
		{
			get
			{
				return this._username;
			}

			set
			{
				if (_username == value) return;

				_username = value;

				CPGlobals.Settings.Username = value;
				CPGlobals.CPServer.Reset();

				OnPropertyChanged("Username");
			}
		}

		public string Password
		{
			get
			{
				return this._password;
			}

			set
			{
				if (_password == value) return;

				_password = value;

				CPGlobals.Settings.Password = value;
				CPGlobals.CPServer.Reset();

				OnPropertyChanged("Password");
			}
		}

		public string RepId
		{
			get
			{
				return this._repid;
			}

			set
			{
				if (_repid == value) return;

				_repid = value;

				CPGlobals.Settings.RepId = value;

				OnPropertyChanged("RepId");
				// RepName is computed from _repid, so it is notified too; without this, bindings
				// to RepName would keep the old name.
				OnPropertyChanged("RepName");
			}
		}


		public string RepName
		{
			get
			{
				String rep;

				// Looks the rep up on every read; a missing rep, or a null or empty Slsnme, yields
				// an empty string.
				PlantsLib.Rep tempRep = CPGlobals.PlantsLib.RepRepository.FindRep(_repid);

				if ((tempRep != null) && (tempRep.Slsnme != null) && (tempRep.Slsnme.Length > 0))
				{
					rep = tempRep.Slsnme;
				}
				else
				{
					rep = "";
				}

				return rep;
			}
		}

		private TapGestureRecognizer _repnameTapped;
		private bool _navigating;

		public SettingsPage()
		{
			
			InitializeComponent();
			this._navigating = false;

			_serverAddress = CPGlobals.Settings.ServerAddress;
			_serverPort = CPGlobals.Settings.ServerPort;
			_databaseName = CPGlobals.Settings.DatabaseName;
			_username = CPGlobals.Settings.Username;
			_password = CPGlobals.Settings.Password;
			_repid = CPGlobals.Settings.RepId;

			_repnameTapped = new TapGestureRecognizer();
			_repnameTapped.Tapped += async (sender, e) =>
			{
				// Hiding the keyboard and the click are best-effort; any exception is swallowed so
				// the tap still opens the picker.
				try
				{
					DependencyService.Get<IKeyboardHelper>().HideKeyboard();
					CPGlobals.Click();
				}
				catch (Exception)
				{

				}

			    // The flag stays true while the picker is awaited, so extra taps during that time
			    // are ignored instead of opening a second picker.
			    if (this._navigating == false)
			    {
			        this._navigating = true;

			        PlantsLib.Rep selectedRep = await GetRepidPage.SelectARep(this.Navigation, this._repid);

			        // A null result from the picker clears RepId to an empty string rather than
			        // keeping the previous rep.
			        if (selectedRep != null)
			        {
			            this.RepId = selectedRep.Slsno;
			        }
			        else
			        {
			            this.RepId = "";
			        }

			        this._navigating = false;
			    }
			};

			RepNameLabel.GestureRecognizers.Add(_repnameTapped);
			
			// The address and database name at page creation are kept for the comparison in
			// OnDisappearing.
			savedserveraddr = _serverAddress;
			
			saveddatabasename = _databaseName;

			BindingContext = this;

			BackButton.Clicked += GoBack;
			TestConnectionButton.Clicked += TestConnection;

			NavigationPage.SetHasNavigationBar(this, false);



		}

		private void TestConnection(object sender, EventArgs e)
		{
			// On failure, the message is chosen in order: license states first, then a non-empty
			// LastError, else the generic text.
			NorviRio.EError eresult = CPGlobals.CPServer.TestConnection();

			if (eresult == NorviRio.EError.OK)
			{
				DisplayAlert("Test Connection", "Success!", "Ok");
				return;
			}

			String message = "Unknown error attempting to test the connection.";

			if (CPGlobals.CPServer.LicenseState == NorviRio.LicenseState.NoLicense)
			{
				message = "This device is not licensed.";
			}
			else if (CPGlobals.CPServer.LicenseState == NorviRio.LicenseState.NoConnection)
			{
				message = "Unable to connect to the server.";
			}
			else if (CPGlobals.CPServer.LastError.Length > 0)
			{
				message = CPGlobals.CPServer.LastError;
			}

			NorviRio.cputilities.Log(message);
			Acr.UserDialogs.UserDialogs.Instance.Alert(message, "Error!");
		}

		private String savedserveraddr;
		private String saveddatabasename;

		protected override void OnDisappearing()
		{
			

			// Only address or database name changes clear the caches; port, username and password
			// changes do not.
			if (_serverAddress != this.savedserveraddr || _databaseName != this.saveddatabasename)
			{
				// we changed servers.  Clear out everything.
				CPGlobals.PlantsLib.PicklistItemRepository.Clear();
				CPGlobals.PlantsLib.Ordtl1Repository.Clear();
				CPGlobals.PlantsLib.OrderRepository.ClearData();
				CPGlobals.PlantsLib.ClearInventory(null);
			}

			base.OnDisappearing();
		}

		void GoBack(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}
	}
}
