/*
 * Builds one set of local repositories for customers, reps, plants, products, inventory, sources,
 * pick list items and orders, and drives a full refresh of their local tables from the server. The
 * constructor wires together the repositories that depend on each other, and ClearInventory
 * empties the local tables. Download runs the customer, rep, product and inventory downloads in
 * order inside one server transaction, then reads the default rep id and two menu preferences into
 * CPGlobals.Settings. The repository fields are static, so every instance shares whichever set the
 * most recent constructor created.
 */
using System;
using System.Collections.Generic;
using System.Data;

using ScanOrders.PlantsLib;

using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace ScanOrders.PlantsLib
{
	/// <summary>
	/// This class implements a library of database tables and services, allowing the app to manage orders, customers, reps, plants and more in an offline mode.
	/// It also provides exchange mechanisms with the RenvaRel server to update data as it is resident on the handheld.
	/// </summary>
    public class CPlantsLib
	{
		/// <summary>
		/// Shared by all instances and replaced each time a CPlantsLib is constructed, so the
		/// properties of an older instance also return the newest repository.
		/// </summary>
		static ICustRepository _custrepository;

		public ICustRepository CustRepository
		{
			get
			{
				return _custrepository;
			}
		}

		static IRepRepository _reprepository;

		public IRepRepository RepRepository
		{
			get
			{
				return _reprepository;
			}
		}

		static IOrderRepository _orderrepository;

		public IOrderRepository OrderRepository
		{
			get
			{
				return _orderrepository;
			}
		}

		static IOrdtl1Repository _ordtl1repository;

		public IOrdtl1Repository Ordtl1Repository
		{
			get
			{
				return _ordtl1repository;
			}
		}

		static IProductRepository _productrepository;

		public IProductRepository ProductRepository
		{
			get
			{
				return _productrepository;
			}
		}

		static IPlantRepository _plantrepository;

		public IPlantRepository PlantRepository
		{
			get 
			{
				return _plantrepository;
			}
		}

		static IPrdtl2Repository _prdtl2repository;

		public IPrdtl2Repository Prdtl2Repository
		{
			get
			{
				return _prdtl2repository;
			}
		}

		static ISourceRepository _sourcerepository;

		public ISourceRepository SourceRepository
		{
			get
			{
				return _sourcerepository;
			}
		}

		static IPicklistItemRepository _picklistitemrepository;

		public IPicklistItemRepository PicklistItemRepository
		{
			get
			{
				return _picklistitemrepository;
			}
		}

		/// <summary>
		/// Order matters: plants are built before products, sources and products before prdtl2, and
		/// order details before orders, because each dependent constructor receives the earlier
		/// instance. All except the pick list repository get the global settings object.
		/// </summary>
		public CPlantsLib()
		{
			_custrepository = new cpCustRepository(CPGlobals.Settings);
			_reprepository = new cpRepRepository(CPGlobals.Settings);
			_plantrepository = new cpPlantRepository(CPGlobals.Settings);
			_productrepository = new cpProductRepository(CPGlobals.Settings, _plantrepository);
			_sourcerepository = new cpSourceRepository(CPGlobals.Settings);
			_prdtl2repository = new cpPrdtl2Repository(CPGlobals.Settings, _sourcerepository, _productrepository);
			_picklistitemrepository = new cpPicklistItemRepository();
			_ordtl1repository = new cpOrdtl1Repository(CPGlobals.Settings);
			_orderrepository = new cpOrderRepository(CPGlobals.Settings, _ordtl1repository);
		}

		/// <summary>
		/// Shows a yes/no confirmation titled Just Checking and completes with true when the user
		/// confirms.
		/// </summary>
		private async Task<bool> CheckWithUser(string msg)
		{
			return await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(msg, "Just Checking");
		}

		/// <summary>
		/// Empties the local tables of all nine repositories; the dialog only has its title
		/// changed, so null is accepted.
		/// </summary>
		public void ClearInventory(Acr.UserDialogs.IProgressDialog dlg)
		{
			if (dlg != null)
				dlg.Title = "Clearing out existing data.";

            _custrepository.Clear();
            _reprepository.Clear();
            _productrepository.Clear();
            _plantrepository.Clear();
            _prdtl2repository.Clear();
            _sourcerepository.Clear();
            _picklistitemrepository.Clear();
            _ordtl1repository.Clear();
            _orderrepository.Clear();
		}

		/// <summary>
		/// Steps run in a fixed order, and the first failing download stops the server transaction
		/// and returns before the summary is shown. The dialog may be null.
		/// </summary>
		public void Download(Acr.UserDialogs.IProgressDialog dlg)
		{
			// Run each query and have it put the retrieved rows into the local db.

			DateTime trans_start = new DateTime();
			// Both stamps start at DateTime.MinValue; the start is only set once the transaction
			// has opened, so the total time excludes connection setup.
			DateTime trans_stop = new DateTime();

            // Start one single server transaction for everything.
            // This way we are not constantly connecting and disconnecting.
            if (!CPGlobals.CPServer.StartTransaction("DownloadInventory"))
            {
                // An empty LastError falls back to a generic message, so the log entry and alert
                // are never blank.
                string servererror = CPGlobals.CPServer.LastError;
                if (servererror.Length == 0)
                    servererror = "Error: Unknown error attempting to connect to server, unable to download.";
                NorviRio.cputilities.Log(servererror);
                Acr.UserDialogs.UserDialogs.Instance.Alert(servererror, "Error!");
                return;
            }

            trans_start = DateTime.Now;

			// Query the Customers and plunk them into the local database
			if (dlg != null)
				dlg.Title = "Loading Customers";
			DateTime custstart = DateTime.Now;
            // Customers are checked before anything is counted or logged; the later steps count
            // and log first and check their result afterwards.
            bool rc = _custrepository.DownloadCustomers();
            DateTime custstop = DateTime.Now;
            if (!rc)
            {
				ScanOrders.Utils.ErrorDisplayPage.DisplayError(_custrepository.LastError);
                CPGlobals.CPServer.StopTransaction();
                return;
			}
            TimeSpan custtime = custstop.Subtract(custstart);
            int custs = _custrepository.GetAllCustomers().Count;
			NorviRio.cputilities.Log("Downloaded " + custs.ToString() + " customers.");

			if (dlg != null)
				dlg.Title = "Loading Reps";
			DateTime repstart = DateTime.Now;
            rc = _reprepository.DownloadReps();
            DateTime repstop = DateTime.Now;
			TimeSpan reptime = repstop.Subtract(repstart);
			int reps = _reprepository.GetAllReps().Count;
			NorviRio.cputilities.Log("Downloaded " + reps.ToString() + " reps.");
			if (!rc)
            {
				ScanOrders.Utils.ErrorDisplayPage.DisplayError(_reprepository.LastError);
                CPGlobals.CPServer.StopTransaction();
                return;
			}

			if (dlg != null)
				dlg.Title = "Loading Products";
			DateTime prodstart = DateTime.Now;
            // Product download counts as success when it returns any non-zero duration;
            // TimeSpan.Zero is treated as failure.
            rc = _productrepository.DownloadProducts() != TimeSpan.Zero;
			DateTime prodstop = DateTime.Now;
			TimeSpan prodtime = prodstop.Subtract(prodstart);
			int prods = _productrepository.GetAllProducts().Count;
			NorviRio.cputilities.Log("Downloaded " + prods.ToString() + " products.");
			if (!rc)
            {
				ScanOrders.Utils.ErrorDisplayPage.DisplayError(_productrepository.LastError);
                CPGlobals.CPServer.StopTransaction();
                return;
			}

			if (dlg != null)
				dlg.Title = "Loading Inventory";
			DateTime inventstart = DateTime.Now;
            // Inventory success needs the exact string Success!; any other returned text counts as
            // failure and the repository's LastError is shown.
            rc = _prdtl2repository.DownloadInventory() == "Success!";
            DateTime inventstop = DateTime.Now;
			TimeSpan inventtime = inventstop.Subtract(inventstart);
			int inventitems = _prdtl2repository.GetAllPrdtl2s().Count;
			NorviRio.cputilities.Log("Downloaded " + inventitems.ToString() + " Trackids.");
			if (!rc)
            {
				ScanOrders.Utils.ErrorDisplayPage.DisplayError(_prdtl2repository.LastError);
                CPGlobals.CPServer.StopTransaction();
                return;
			}

            // Collects non-fatal problems from the rep id lookup and the menu preferences; they
            // are appended to the final summary instead of aborting.
            string errmsg = "";
            
            // Get the rid from the server. This is the rep id for this server. You don't have to specify this on every order.
            Dictionary<string, string> pardict = new Dictionary<string, string>();
            // Parameters for the scan_getrepid report; USERNAME carries the configured user name
            // from settings.
            pardict["CPWRITER"] = "1";
            pardict["HEADER"] = "yes";
            pardict["USERNAME"] = CPGlobals.Settings.Username;
            NorviRio.ReportResult rrepid = CPGlobals.CPServer.RunReport("cl", "scan_getrepid", "", pardict);
            if (rrepid == null)
            {
                CPGlobals.Settings.RepId = string.Empty;
                errmsg = "Download Inventory: Unknown error running scan_getrepid. No result returned from RunReport.";
            }
            else if (rrepid.ErrorMessage.Length > 0)
            {
                CPGlobals.Settings.RepId = string.Empty;
                errmsg = rrepid.ErrorMessage;
            }
            
            // A report error clears RepId above, but if the result still holds a non-empty repid
            // table, the first column of its first row overwrites the cleared value. Example: a
            // repid table with one row whose first cell is 07 sets RepId to 07.
            NorviRio.CP_RESULT rid = rrepid == null ? null : rrepid.GetTable("repid");
            if (rid == null || rid.RowCount == 0)
            {
                CPGlobals.Settings.RepId = string.Empty;
                // do nothing, user will have to pick rep manually
            }
            else
            {
                DataColumn c = rid.FieldValues.Columns[0];
                string rep = (string)rid.FieldValues.Rows[0][c];
                CPGlobals.Settings.RepId = rep;
            }

            // The report runner path comes from the first column of the first matching menuprefs
            // row; no row or an empty value stores an empty path, and neither case adds to errmsg.
            NorviRio.CP_RESULT rptrunnerpath = CPGlobals.CPServer.Query("SELECT `value` FROM `menuprefs` WHERE `param`='rptrunnerpath'");
            if (rptrunnerpath == null || rptrunnerpath.RowCount == 0)
            {
                CPGlobals.Settings.ReportRunnerPath = "";
            }
            else
            {
                DataColumn c = rptrunnerpath.FieldValues.Columns[0];
                string p = (string)rptrunnerpath.FieldValues.Rows[0][c];
                if (string.IsNullOrEmpty(p))
                {
                    CPGlobals.Settings.ReportRunnerPath = "";
                }
                else
                {
                    CPGlobals.Settings.ReportRunnerPath = p;
                }
            }

            // Unlike the runner path, a missing or empty volumetype both defaults to 1 and records
            // a message in errmsg, one line per message.
            NorviRio.CP_RESULT volumetype = CPGlobals.CPServer.Query("SELECT `value` FROM `menuprefs` WHERE `param`='volumetype'");
            if (volumetype == null || volumetype.RowCount == 0)
            {
                CPGlobals.Settings.VolumeType = 1;
                if (errmsg.Length > 0) errmsg += "\n";
                errmsg += "Unable to retrieve volumetype from menuprefs. Defaulting to volumetype 1.";
            }
            else
            {
                DataColumn c = volumetype.FieldValues.Columns[0];
                string p = (string)volumetype.FieldValues.Rows[0][c];
                if (p == null || p.Length == 0)
                {
                    CPGlobals.Settings.VolumeType = 1;
                    if (errmsg.Length > 0) errmsg += "\n";
                    errmsg += "Unable to retrieve volumetype from menuprefs. Defaulting to volumetype 1.";
                }
                else
                {
                    // Example: a stored value of 2 sets VolumeType to 2.
                    CPGlobals.Settings.VolumeType = Convert.ToInt16(p);
                }
            }

            // Stopped here so the transaction covers the downloads and all three settings lookups;
            // each early return above stops it itself.
            CPGlobals.CPServer.StopTransaction();

			trans_stop = DateTime.Now;
			// The mm:ss.ff format shows the minutes part, seconds and hundredths, so 75.5 seconds
			// prints as 01:15.50; the hours part of a span is not shown.
			TimeSpan transtime = trans_stop.Subtract(trans_start);

			// display time to load and number of customers and reps - could turn this off for a release version.
			// This so users know how long it takes
			string txt = "Downloaded:\n" + Convert.ToString(custs) + " Customers in " + custtime.ToString("mm\\:ss\\.ff") +
				"\n" + Convert.ToString(reps) + " Reps in " + reptime.ToString("mm\\:ss\\.ff") +
				"\n" + Convert.ToString(prods) + " Products in " + prodtime.ToString("mm\\:ss\\.ff") +
				"\n" + Convert.ToString(inventitems) + " TrackIds in " + inventtime.ToString("mm\\:ss\\.ff") +
                "\nTotal Time: " + transtime.ToString("mm\\:ss\\.ff");

            // The rep id reminder only appears when no other lookup message was collected.
            if (errmsg.Length > 0)
                txt += "\n\n" + errmsg;
            else if (string.IsNullOrEmpty(CPGlobals.Settings.RepId))
                txt += "\n\nDon't forget to set your default Rep ID in settings before uploading any orders!";

            // Any repository that still holds a LastError adds it on its own line; the order,
            // order detail and pick list repositories are not consulted.
            if (_custrepository.LastError.Length > 0)
                txt += "\n" + _custrepository.LastError;
            if (_reprepository.LastError.Length > 0)
                txt += "\n" + _reprepository.LastError;
            if (_productrepository.LastError.Length > 0)
                txt += "\n" + _productrepository.LastError;
            if (_plantrepository.LastError.Length > 0)
                txt += "\n" + _plantrepository.LastError;
            if (_prdtl2repository.LastError.Length > 0)
                txt += "\n" + _prdtl2repository.LastError;
            if (_sourcerepository.LastError.Length > 0)
                txt += "\n" + _sourcerepository.LastError;

			// The summary goes through the same error display page that is used for failures.
			ScanOrders.Utils.ErrorDisplayPage.DisplayError(txt);
		}
	}
}
