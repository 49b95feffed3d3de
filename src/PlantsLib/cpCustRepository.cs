/*
 * Keeps a local table of customers, each holding a server id and a name, and refreshes it from the
 * server's active customers. DownloadCustomers queries the server, and parsecustomers wipes the
 * local table and bulk-inserts the returned rows in one transaction; failures are logged and
 * alerted, then reported as false or as a message. The remaining methods are thin lookups and
 * saves on the local database, plus a routine that replaces the table with four fixed sample
 * customers.
 */
using SQLite;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


using NorviRio;

// Customer repository holds an ID as well as a 
// name for easier display on selection forms.

namespace ScanOrders.PlantsLib
{
	public class cpCustRepository : ICustRepository
	{
        CustDatabase _custDB;

        public string LastError
        {
            get { return _lasterror; }
        }
        /// <summary>
        /// Reset to empty by Clear; download failures in this class are alerted directly rather
        /// than stored here.
        /// </summary>
        string _lasterror = "";

        CPSettings _settings;

        public cpCustRepository(CPSettings settings)
        {
            _settings = settings;
            // The database is opened from the global settings' DatabaseLocation, not from the
            // settings argument.
            _custDB = new CustDatabase(CPGlobals.Settings.DatabaseLocation);
        }

        public int Count()
        {
            return _custDB.Count<Customer>();
        }

        public Customer GetCustomer(int custID)
        {
            return _custDB.GetCustomer(custID);
        }

        public Customer FindCustomer(string serverID)
        {
            return _custDB.FindCustomer(serverID);
        }

        /// <summary>
        /// Counts every stored customer by loading them all into a list; returns 0 if that list is
        /// null.
        /// </summary>
        public int Count(string cust)
        {
            List<Customer> custlist = (List<Customer>)_custDB.GetElements<Customer>();
            if (custlist == null) return 0;

            return custlist.Count;
        }

        public void Clear()
        {
            _custDB.Clear();
            _lasterror = "";
        }

        public void ClearCust(Customer cust)
        {
            _custDB.SaveElement<Customer>(cust);
        }

        public Customer Add()
        {
            return new Customer();
        }

        public void SaveCustomer(Customer c)
        {
            _custDB.SaveElement<Customer>(c);
        }

        public List<Customer> GetAllCustomers()
        {
            // Loads every customer and returns them sorted by Name.
            return ((List<Customer>)_custDB.GetElements<Customer>()).OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Download the list of active customers from the RenvaRel computer
        /// </summary>
        /// <returns>true->OK, false->Error</returns>
        public bool DownloadCustomers()
        {
            #region TimingVariables
            // These stay at DateTime.MinValue until set; the spans are only logged on the success
            // path, after all four have been stamped.
            DateTime queryStart = new DateTime();
            DateTime queryStop = new DateTime();
            DateTime parseStart = new DateTime();
            DateTime parseStop = new DateTime();
            #endregion

            cputilities.Log("DownloadCustomers - Start");

            try
            {
                queryStart = DateTime.Now;
                // Only active customers are requested, as customer id then name, and
                // parsecustomers reads the columns by that position.
                string sql = "SELECT `customer`,`name` FROM `customer` WHERE `active`=1 ORDER BY `customer`";
                NorviRio.CP_RESULT r = CPGlobals.CPServer.Query(sql);
                queryStop = DateTime.Now;
                // A null result is a failure: the SQL and the message are logged and the user is
                // alerted before returning false.
                if (r == null)
                {
                    string msg = "DownloadCustomers: SELECT customer query returned null.";
                    cputilities.Log(sql);
                    cputilities.Log(msg);
                    Acr.UserDialogs.UserDialogs.Instance.Alert(msg, "Error!");
                    return false;
                }

                parseStart = DateTime.Now;
                string errmsg = parsecustomers(r);
                parseStop = DateTime.Now;
                if (errmsg.Length > 0)
                {
                    string msg = "DownloadCustomers: Error parsing table returned by SELECT customer: " + errmsg;
                    cputilities.Log(msg);
                    Acr.UserDialogs.UserDialogs.Instance.Alert(msg, "Error!");
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception from the query or from parsing, including the local inserts, is
                // logged, alerted and turned into false.
                string msg = "DownloadCustomers: Exception thrown by SELECT customer: " + e.Message;
                cputilities.Log(msg);
                Acr.UserDialogs.UserDialogs.Instance.Alert(msg, "Error!");
                return false;
            }
            TimeSpan queryTimeSpan = queryStop.Subtract(queryStart);
            TimeSpan parseTimeSpan = parseStop.Subtract(parseStart);

            cputilities.Log("Customer Download time: " + queryTimeSpan.ToString());
            cputilities.Log("Customer Parse time: " + parseTimeSpan.ToString());
            cputilities.Log("DownloadCustomers - End");

            return true;
        }

        /// <summary>
        /// Parses the query for the customer list from the CP server.
        /// Adds the cust if required.
        /// </summary>
        /// <param name="result">Result of query from CP Server</param>
        /// <returns>error message, empty on success</returns>
        private string parsecustomers(CP_RESULT result)
        {
            string errmsg = "";

            cputilities.Log("parsecustomers - START");

            if (result == null)
            {
                errmsg = "parsecustomers: result returned by SELECT customer is null.";
                return errmsg;
            }

            // The local table is wiped before the columns are checked, so a result that fails the
            // column checks below leaves no customers stored.
            _custDB.DeleteAll<Customer>();

            DataColumn customerCol = result.FieldValues.Columns[0];
            DataColumn nameCol = result.FieldValues.Columns[1];

            if (customerCol == null)
                return "parsecustomers: customer column not found in SELECT customer result.";
            if (nameCol == null)
            {
                errmsg = "parsecustomers: name column not found in SELECT customer result.";
                return errmsg;
            }

            List<Customer> custlist = new List<Customer>();
            foreach (DataRow row in result.FieldValues.Rows)
            {
                // Customer ids are cast directly to string, so the first column must hold text
                // values.
                string id = (string)row[customerCol];
                
                // Rows whose id the local database already reports are skipped; new rows are
                // collected in a list rather than inserted one by one.
                if (!_custDB.Contains(id))
                {
                    var c = new Customer();
                    c.ServerId = (string)row[customerCol];
                    c.Name = (string)row[nameCol];

                    custlist.Add(c);
                }
            }

            // An empty result inserts nothing but still returns success, which leaves the table
            // empty.
            if (custlist.Count > 0)
            {
                // All new customers are written in one transaction, so the insert either completes
                // for the whole list or not at all.
                _custDB.RunInTransaction(() =>
                {
                    _custDB.InsertAll(custlist, true);
                });
            }

            cputilities.Log("parsecustomers - END");

            return errmsg;
        }

        /// <summary>
        /// Replaces the whole local table with four fixed sample customers; each is a fresh object
        /// with Id 0 before it is saved.
        /// </summary>
        public void CreateDummyData()
        {
			_custDB.DeleteAll<Customer>();

			Customer c = new Customer();
			c.ServerId = "PTGO";
			c.Name = "Plants To Go";
			_custDB.SaveElement(c);

			c = new Customer();
			c.ServerId = "PLMT";
			c.Name = "Plant Mart";
			_custDB.SaveElement(c);

			c = new Customer();
			c.ServerId = "A1AZ";
			c.Name = "A1 Azaleas";
			_custDB.SaveElement(c);

			c = new Customer();
			c.ServerId = "VGRU";
			c.Name = "Veggies R Us";
			_custDB.SaveElement(c);
		}
    }
}
