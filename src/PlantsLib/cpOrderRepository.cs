/*
 * Keeps a local store of order headers in step with a remote server. It downloads headers for a
 * customer, notices header fields edited since the last server copy, and uploads new or changed
 * headers before handing their line items to the detail repository. uploadorder picks the insert
 * path (uploadorderheader) or the update path (updateorderheader), then may delete the local copy
 * or print it through an external report program. Server work is wrapped in
 * StartTransaction/StopTransaction. Failures return a false or negative code and leave a message
 * in the shared _lasterror field, and the list-changed event tells listeners to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Globalization;


using NorviRio;

namespace ScanOrders.PlantsLib
{
    /// <summary>
    /// Order header repository whose methods report failure through return codes and the LastError
    /// text rather than by throwing, except where noted.
    /// </summary>
    public class cpOrderRepository : IOrderRepository
    {
        /// <summary>
        /// Holds the message of the most recent failure. ClearLocks and ClearData clear it when
        /// they start, and a successful DownloadOrders or parseheaders clears it. ClearLocks also
        /// reads it back after each UnlockOrder call to collect that call's message.
        /// </summary>
        private string _lasterror = "";
        /// <summary>
        /// The local store is opened at the database location from the global settings, not from
        /// the settings object passed to the constructor.
        /// </summary>
        private OrderDatabase _orderDB;
        /// <summary>
        /// Detail (line item) repository. The upload and print paths replace it with the globally
        /// registered one if it is null.
        /// </summary>
        private IOrdtl1Repository _ordtl1Rep;
        private CPSettings _settings;
        public string LastError
        {
            get { return _lasterror; }
        }

        /// <summary>
        /// Raised with a null sender and empty arguments, so listeners can only tell that the list
        /// may have changed, not what changed.
        /// </summary>
        public event EventHandler<OrderChangedEventArgs> OrderListChanged;

        public cpOrderRepository(CPSettings settings, IOrdtl1Repository ordtl1Repository)
        {
            _settings = settings;
            _orderDB = new OrderDatabase(CPGlobals.Settings.DatabaseLocation);
            _ordtl1Rep = ordtl1Repository;
            // Subscribing here means every change the detail repository reports causes the
            // matching header to be written again through OrderChanged.
            _ordtl1Rep.OrderChanged += new System.EventHandler<OrderChangedEventArgs>(OrderChanged);
        }

        public void Clear()
        {
            _orderDB.Clear();
        }

        /// <summary>
        /// Reads the header with the order id from the event and saves it back unchanged, so the
        /// header row is rewritten whenever its details change.
        /// </summary>
        public void OrderChanged(object sender, OrderChangedEventArgs args)
        {
            int id = args.OrderId;
            Orderh item = _orderDB.GetOrder(id);
            _orderDB.SaveElement<Orderh>(item);
        }

        public void InformClientOfDelete()
        {
            // Raising the event only when it has handlers avoids a null reference when no view is
            // listening.
            if (OrderListChanged != null)
            {
                OrderChangedEventArgs args = new OrderChangedEventArgs();

                OrderListChanged(null, args);
            }
        }

        public bool NeedsUpload()
        {
            // The sort by customer name has no effect on the result. The loop returns true at the
            // first order that needs uploading, and false only if none does or the store is empty.
            List<Orderh> orders = _orderDB.GetElements<Orderh>().OrderBy(x => x.Cusnme).ToList();
            foreach(Orderh ord in orders)
            {
                if (NeedsUpload(ord))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// An order needs uploading if its own header fields differ from the server copies, or if
        /// the globally registered detail repository reports changes to its line items.
        /// </summary>
        public bool NeedsUpload(Orderh ord)
        {
            if (headerchanged(ord))
                return true;
            if (CPGlobals.PlantsLib.Ordtl1Repository.CheckForChanges(ord.Id))
                return true;

            return false;
        }

        /// <summary>
        /// Compares only the salesperson, wanted date and PO number against the Server* copies set
        /// at download or upload; other fields are not checked. For example, with Slsno and
        /// ServerSlsno both "12" but Dtewtd moved a day later than ServerDtewtd, it returns true. A
        /// null order counts as unchanged.
        /// </summary>
        private bool  headerchanged(Orderh ord)
        {
            if (ord == null)
                return false;
            if (ord.Slsno != ord.ServerSlsno)
                return true;
            if (ord.Dtewtd != ord.ServerDtewtd)
                return true;
            if (ord.POnumber != ord.ServerPOnumber)
                return true;

            return false;
        }

        public Orderh GetOrder(int ordId)
        {
            return _orderDB.GetOrder(ordId);
        }

        public Orderh FindOrder(string orderno)
        {
            return _orderDB.FindOrder(orderno);
        }

        /// <summary>
        /// Releases the server lock on every local order inside one transaction and keeps going
        /// after failures. Each failed unlock adds its message on a new line, e.g. two failures
        /// give "msg1\r\nmsg2", which is logged and left in LastError with a false result. An empty
        /// store returns true without contacting the server.
        /// </summary>
        public bool ClearLocks()
        {
            _lasterror = "";
            string rc = "";
            List<Orderh> list = _orderDB.GetElements<Orderh>().OrderBy(x => x.Cusnme).ToList();
            if (list.Count > 0)
            {
                CPGlobals.CPServer.StartTransaction("OrderRepository::Clear");
                foreach (Orderh ord in list)
                {
                    if (!UnlockOrder(ord))
                    {
                        if (rc.Length > 0)
                            rc += "\r\n";
                        // This works because _lasterror was cleared at the start and UnlockOrder
                        // sets it only when it fails.
                        rc += this._lasterror;
                    }
                }
                CPGlobals.CPServer.StopTransaction();
                if (rc.Length > 0)
                {
                    cputilities.Log(rc);
                    _lasterror = rc;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Wipes every local header and then notifies listeners so any list showing them is
        /// emptied.
        /// </summary>
        public void ClearData()
        {
            _lasterror = "";
            _orderDB.Clear();
            InformClientOfDelete();
        }

        /// <summary>
        /// Creates a blank local order. It returns null with LastError set if saving throws.
        /// </summary>
        public Orderh Add()
        {
            try
            {
                Orderh item = new Orderh();
                // The order number is built from item.Id after this first save, so this save is
                // what gives the new item its key. The second save then stores the number.
                _orderDB.SaveElement<Orderh>(item);

                // A placeholder such as "New-7" for Id 7. While Uploaded is false,
                // uploadorderheader replaces it with a number drawn from the server sequence.
                item.Orderno = "New-"+ Convert.ToString(item.Id);
                _orderDB.SaveElement<Orderh>(item);


                return item;
            }
            catch (Exception e)
            {
                _lasterror = "OrderRepository.Add(): Exception thrown: " + e.Message;
                cputilities.Log(_lasterror);
                return null;
            }
        }

        public void Update(Orderh orderh)
        {
            _orderDB.SaveElement<Orderh>(orderh);
        }

        /// <summary>
        /// The server lock is released first, and its result is ignored. Then the header is removed
        /// locally and listeners are told.
        /// </summary>
        public void DeleteOrder(Orderh ord)
        {
            UnlockOrder(ord);
            _orderDB.Delete<Orderh>(ord.Id);
            InformClientOfDelete();
        }

        public List<Orderh> GetAllOrders()
        {
            List<Orderh> list = _orderDB.GetElements<Orderh>().OrderBy(x => x.Cusnme).ToList();

            return list;
        }

        /// <summary>
        /// Downloads the orders of one customer and returns 0 on success, or 1 when headers loaded
        /// but the pick item or detail parsers left warnings, which are then in LastError. Negative
        /// values mark the failing step: -1 no report result, -2 report error message, -3 no status
        /// table, -4 status not "Success!", -5 exception, -6 no header rows, -7 header parse
        /// failure, -8 pick item or detail parse failure.
        /// </summary>
        public int DownloadOrders(Customer cust)
        {
            String custno = cust.ServerId;
            ReportResult result = null;
            string errors = "";
 
            try
            {
                Dictionary<string, string> parms = new Dictionary<string, string>();
                parms["CPWRITER"] = "1";
                parms["HEADER"] = "yes";
                parms["USERNAME"] = _settings.Username;
                parms["CUSTOMER"] = custno;
                 // Runs the server report for this user and the customer's server id, asking for a
                 // written result with header rows.
                 result = CPGlobals.CPServer.RunReport("cl", "scan_getordersa", "", parms);
                if (result == null)
                {
                    _lasterror = "DownloadOrders: No result returned from scan_getorders";
                    if (CPGlobals.CPServer.LastError.Length > 0)
                        _lasterror += ": " + CPGlobals.CPServer.LastError;
                    else
                        _lasterror += ".";
                    return -1;
                }

                if (result.ErrorMessage.Length > 0)
                {
                    _lasterror = result.ErrorMessage;
                    return -2;
                }

                CP_RESULT status = result.GetTable("results");
                if (status == null || status.RowCount == 0)
                {
                    _lasterror = "DownloadOrders: Error downloading orders, no result returned from scan_getorders.";
                    return -3;
                }
                // The status is the first column of the first row of the "results" table and must
                // be exactly "Success!".
                DataColumn col = status.FieldValues.Columns[0];
                string errormsg = (string)status.FieldValues.Rows[0][col];
                if (errormsg != "Success!")
                {
                    _lasterror = "DownloadOrders: Error downloading orders (from scan_getorders): " + errormsg;
                    return -4;
                }
            }
            catch (Exception e)
            {
                _lasterror = "DownloadOrders: scan_getorders script threw an exception: " + e.Message;
                return -5;
            }

            // These steps run outside the try block, so an exception while reading or parsing the
            // returned tables reaches the caller instead of becoming -5.
            CP_RESULT hresult = result.GetTable("orderhdr");
            if (hresult == null || hresult.RowCount == 0)
            {
                _lasterror = "DownloadOrders: No orders returned from scan_getorders.";
                return -6;
            }

            int hrc = parseheaders(hresult);
            
            if (hrc >= 0)
            {
                CP_RESULT picks = result.GetTable("pickitems");
                // A non-negative result can still leave a message in the pick item repository's
                // LastError. That message counts as a warning and is added to errors rather than
                // failing the download.
                hrc = CPGlobals.PlantsLib.PicklistItemRepository.ParsePickItems(picks);
                if (hrc < 0)
                {
                    _lasterror = CPGlobals.PlantsLib.PicklistItemRepository.LastError;
                    return -8;
                }
                else
                    errors += CPGlobals.PlantsLib.PicklistItemRepository.LastError;

                CP_RESULT dresult = result.GetTable("orderdtl");
                if (CPGlobals.PlantsLib.Ordtl1Repository.ParseDetails(dresult) < 0)
                {
                    _lasterror = CPGlobals.PlantsLib.Ordtl1Repository.LastError;
                    return -8;
                }
                else
                    errors += CPGlobals.PlantsLib.Ordtl1Repository.LastError;
            }
            else
                return -7;

            // Warnings from both parsers are joined without a separator, and the call reports 1
            // instead of 0.
            if (errors.Length > 0)
            {
                _lasterror = errors;
                return 1;
            }

            _lasterror = "";
            return 0;
        }

        /// <summary>
        /// Turns the header table into local orders. It needs all six named columns, and each
        /// missing one returns -2. Rows whose order number already exists locally are skipped, so
        /// local edits to those orders survive a new download. A row whose customer cannot be
        /// found, or whose cells fail to cast, returns -1. Rows saved before that point stay saved.
        /// </summary>
        private int parseheaders(NorviRio.CP_RESULT hdrresult)
        {
            cputilities.Log("parseheaders - START");
            if (hdrresult == null)
            {
                _lasterror = "Error loading results from scan_getorders, result is null";
                cputilities.Log("parseheaders - END");
                return -1;
            }

            DataColumn ordnocol = hdrresult.ColumnByFieldname("Orderno");
            DataColumn shipnocol = hdrresult.ColumnByFieldname("Shipno");
            DataColumn cusnmecol = hdrresult.ColumnByFieldname("Cusnme");
            DataColumn slsnocol = hdrresult.ColumnByFieldname("Slsno");
            DataColumn dtewtdcol = hdrresult.ColumnByFieldname("Dtewtd");
            DataColumn ponumbercol = hdrresult.ColumnByFieldname("POnumber");

            // These early returns skip the END log line that the normal path writes.
            if (ordnocol == null)
            {
                _lasterror = "DownloadOrders: Orderno column not found in scan_getorders result.";
                return -2;
            }
            if (shipnocol == null)
            {
                _lasterror = "DownloadOrders: Shipno column not found in scan_getorders result.";
                return -2;
            }
            if (cusnmecol == null)
            {
                _lasterror = "DownloadOrders: Cusnme column not found in scan_getorders result.";
                return -2;
            }
            if (slsnocol == null)
            {
                _lasterror = "DownloadOrders: Slsno column not found in scan_getorders result.";
                return -2;
            }
            if (dtewtdcol == null)
            {
                _lasterror = "DownloadOrders: Dtewtd column not found in scan_getorders result.";
                return -2;
            }
            if (ponumbercol == null)
            {
                _lasterror = "DownloadOrders: POnumber column not found in scan_getorders result.";
                return -2;
            }

            foreach (DataRow row in hdrresult.FieldValues.Rows)
            {

                string ordno = (string)row[ordnocol];
                // Only unknown order numbers are added, and existing headers are not refreshed
                // from the server row.
                Orderh h = _orderDB.FindOrder(ordno);
                if (h == null)
                {
                    h = new Orderh();
                    try
                    {
                        h.Orderno = ordno;
                        h.Shipno = (string)row[shipnocol];
                        h.Cusnme = (string)row[cusnmecol];
                        h.Slsno = (string)row[slsnocol];
                        // A database null in any of these cells fails the cast and throws, which
                        // the catch below turns into -1.
                        h.Dtewtd = (DateTime)row[dtewtdcol];
                        h.POnumber = (string)row[ponumbercol];
                        // Setting the server copies equal to the downloaded values makes a fresh
                        // header count as unchanged in headerchanged.
                        h.ServerSlsno = h.Slsno;
                        h.ServerDtewtd = h.Dtewtd;
                        h.ServerPOnumber = h.POnumber;

                        // The customer is matched on the ship-to number, and the local customer id
                        // links the order to it.
                        Customer cust = CPGlobals.PlantsLib.CustRepository.FindCustomer(h.Shipno);
                        if (cust == null)
                        {
                            _lasterror = "parseheaders: scan_getorders result: Unable to locate customer " + h.Shipno;
                            return -1;
                        }
                        h.CustId = cust.Id;

                    }
                    catch (Exception e)
                    {
                        _lasterror = "parseheaders: Exception caught while parsing table returned from scan_getorders: " + e.Message;
                        return -1;
                    }
                    // Marking the order as uploaded sends later uploads of it through
                    // updateorderheader instead of inserting a new server row.
                    h.Uploaded = true; // row updated from server
                    _orderDB.SaveElement<Orderh>(h);
                }
            }
            cputilities.Log("parseheaders - END");
            _lasterror = "";
            return 0;
        }

        /// <summary>
        /// Uploads every local order inside one transaction and stops at the first order that
        /// fails, leaving that order's message in LastError.
        /// </summary>
        public bool UploadAllOrders(string action)
        {
            if (_ordtl1Rep == null)
                _ordtl1Rep = CPGlobals.PlantsLib.Ordtl1Repository;
            if (_ordtl1Rep == null)
            {
                _lasterror = "Internal Error: No detail repository found. (This is a bug)";
                return false;
            }
            if (!CPGlobals.CPServer.StartTransaction("UploadAllOrders"))
            {
                if (CPGlobals.CPServer.LastError.Length > 0)
                    _lasterror = CPGlobals.CPServer.LastError;
                else
                    _lasterror = "Unknon Error when attempting to connect to the server, unable to upload.";

                return false;
            }

            bool errors = false;
            bool cancelled = false;
            List<Orderh> list = GetAllOrders();
            if (cancelled)
            {
                _lasterror = "Upload cancelled.";
                errors = true;
            }
            else
            {
                // The list is a copy made by ToList, so orders removed from the store by a
                // "Delete" or "Print" upload do not disturb this loop.
                foreach (Orderh ordh in list)
                {
                    if (!uploadorder(ordh, action))
                    {
                        _lasterror = CPGlobals.PlantsLib.OrderRepository.LastError;
                        errors = true;
                        break;
                    }

                    if (cancelled)
                    {
                        _lasterror = "Upload cancelled.";
                        errors = true;
                        break;
                    }
                }
            }

            // A "Lock" upload never removes an order from the local store, so listeners are only
            // told for other actions.
            if (action != "Lock")
                InformClientOfDelete();
            CPGlobals.CPServer.StopTransaction();
            return !errors;
        }

        /// <summary>
        /// Starts the upload in the background and returns true at once. The real outcome is shown
        /// to the user by uploadorderwrapper's alert, not returned here.
        /// </summary>
        public bool UploadOrder(Orderh ord, string action)
        {

            System.Threading.Tasks.Task.Factory.StartNew(() =>
                uploadorderwrapper(ord, action));

            return true;
 
        }

        /// <summary>
        /// Opens a transaction for a single order, awaits the upload, closes the transaction, and
        /// then shows a success or error alert. An alert also appears if the transaction cannot be
        /// started.
        /// </summary>
        public async System.Threading.Tasks.Task<Boolean> uploadorderwrapper(Orderh ord, string action)
        {
            if (!CPGlobals.CPServer.StartTransaction("uploadorderwrapper"))
            {
                if (CPGlobals.CPServer.LastError.Length > 0)
                    _lasterror = CPGlobals.CPServer.LastError;
                else
                    _lasterror = "Unknown Error when attempting to connect to the server, unable to upload.";

                Acr.UserDialogs.UserDialogs.Instance.Alert(_lasterror, "Error!");
                    
                return false;
            }

            bool rc = await uploadorderasync(ord, action);

            CPGlobals.CPServer.StopTransaction();


            string squawk = "";
            string squawktype = "";
            if (rc)
            {
                squawktype = "Success!";
                // Only the exact action "Print" gets the printed wording. Every other successful
                // action gets the plain upload message.
                if (action == "Print")
                    squawk = "Order uploaded & printed successfully.";
                else
                    squawk = "Order uploaded successfully.";
            }
            else
            {
                // The message comes from the globally registered order repository's LastError,
                // with a generic text if that is empty.
                squawk = CPGlobals.PlantsLib.OrderRepository.LastError;
                if (squawk.Length == 0)
                    squawk = "Unknown error occurred while uploading.";

                cputilities.Log(squawk);
                squawktype = "Error!";
            }
            // As in UploadAllOrders, the list is refreshed for every action except "Lock".
            if (action != "Lock")
                InformClientOfDelete();

            Acr.UserDialogs.UserDialogs.Instance.Alert(squawk, squawktype);
            return rc;
        }

        /// <summary>
        /// Runs uploadorder on a worker thread while a loading dialog is shown. The dialog's cancel
        /// callback only sets a flag. The running upload is not stopped, the result is still
        /// whatever uploadorder returned, and cancelling only replaces LastError with "Upload
        /// cancelled."
        /// </summary>
        public async System.Threading.Tasks.Task<Boolean> uploadorderasync(Orderh ord, string action)
        {
            if (_ordtl1Rep == null)
                _ordtl1Rep = CPGlobals.PlantsLib.Ordtl1Repository;
            if (_ordtl1Rep == null)
            {
                _lasterror = "Internal Error: No detail repository found. (This is a bug)";
                return false;
            }

            bool rc = false;
            bool cancelled = false;


            // Disposing the loading handle at the end of the using block hides the dialog once the
            // upload task has finished.
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Uploading...", () =>
            {
                cancelled = true;
            }))             
 
            {
                var task = System.Threading.Tasks.Task.Run(() =>
                {
                    rc = uploadorder(ord, action);
                });
                await task;

            }

 
            if (cancelled)
            {
                _lasterror = "Upload cancelled.";
            }

            return rc;
        }

        /// <summary>
        /// Uploads one order: it checks the order, uploads or updates the header, sends the line
        /// items, and then acts on the action string. "Delete" removes the order locally, "Print"
        /// prints it and removes it on success, and any other value, including "Lock", just returns
        /// the item upload result. An order with no customer id or no line items is refused before
        /// any server call.
        /// </summary>
        public bool uploadorder(Orderh ord, string action)
        {
            bool rc = false;

            if (ord == null || ord.CustId <= 0)
            {
                _lasterror = "UploadOrder: The Orderh passed in is invalid.";
                return false;
            }

            // DateTime.MinValue means no wanted date was entered, so today's date is used. It is
            // stored only when the header path saves the order.
            if (ord.Dtewtd == DateTime.MinValue)
                ord.Dtewtd = DateTime.Today;

            List<Ordtl1> orditems = _ordtl1Rep.GetOrderItems(ord.Id);
            if (orditems.Count == 0)
            {
                _lasterror = "UploadOrder: Order " + ord.Orderno + " contains no line items. Not uploaded.";
                return false;
            }

            try 
            {
                bool lockit = false;
                if (action == "Lock")
                    lockit = true;

                int status = -1;
                // Uploaded decides the path: orders already on the server are updated through the
                // report, and others get a new server row.
                if (ord.Uploaded == true)
                    status = updateorderheader(ord, lockit);
                else
                    status = uploadorderheader(ord, lockit);
                
                if (status == 0)
                { 
                    rc = _ordtl1Rep.UploadOrderItems(ord);
                    if (!rc)
                    {
                        _lasterror = _ordtl1Rep.LastError;
                        // On failure this stops the transaction the caller opened, before the
                        // caller's own StopTransaction runs.
                        CPGlobals.CPServer.StopTransaction();
                        return false;
                    }
                }
                else
                {
                    CPGlobals.CPServer.StopTransaction();
                    return false;
                }

            } 
           catch (Exception e)
            {
                _lasterror = "UploadOrder: Exception thrown: " + e.Message;
                CPGlobals.CPServer.StopTransaction();
                return false;
            }

            // The local header and its detail rows are removed only after the header and items
            // uploaded successfully.
            if (action == "Delete")
            {
                    CPGlobals.PlantsLib.Ordtl1Repository.DeleteOrder(ord.Id);
                    _orderDB.Delete<Orderh>(ord.Id);
                    rc = true;
            }
            else if (action == "Print")
                rc = PrintOrder(ord);

            return rc;

        }

        /// <summary>
        /// Doubles backslashes and single quotes so a value can sit inside a single-quoted SQL
        /// literal, e.g. O'Brien becomes O''Brien. A null value becomes an empty string.
        /// </summary>
        private static string sqlstr(string value)
        {
            if (value == null)
                return "";
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Inserts a header into the server orders table and then runs the finishing report. If the
        /// order is already uploaded and unchanged, it does nothing apart from unlocking when no
        /// lock is requested. With lockit, the insert also fills logname and internaldate, the
        /// fields UnlockOrder clears. It returns 0 on success and -1 to -8 by step: sequence error,
        /// empty number, insert failure, insert exception, report missing or error message, no
        /// status, status not "Success!", report exception.
        /// </summary>
        private int uploadorderheader(Orderh ord, bool lockit)
        {
            cputilities.Log("uploadorderheader - START");
            bool needsUpload = CPGlobals.PlantsLib.OrderRepository.NeedsUpload(ord);
            if (ord.Uploaded == true && needsUpload == false)
            {
                if (!lockit)
                    UnlockOrder(ord);
                cputilities.Log("uploadorderheader - END -- Already uploaded");
                return 0;
            }

            string orderno = "";

            // Orders not yet on the server draw a new number from the "orders" sequence. Otherwise
            // the order's existing number is reused.
            if (ord.Uploaded == false)
            {
                try
                {
                    orderno = CPGlobals.CPServer.GetSeqFileKey("orders");
                }
                catch (Exception e)
                {
                    _lasterror = "uploadorderheader: GetSeqFileKey threw an exception: " + e.Message;
                    return -1;
                }

                if (orderno == null || orderno.Length == 0)
                {
                    _lasterror = "uploadorderheader: Unable to get a new order # from the server";
                    if (CPGlobals.CPServer.LastError.Length > 0)
                        _lasterror += ": " + CPGlobals.CPServer.LastError;
                    else
                        _lasterror += ".";

                    return -2;
                }
            }
            else
                orderno = ord.Orderno;

            if (orderno == null || orderno.Length == 0)
            {
                _lasterror = "Unable to upload order. Invalid orderno.";
                return -2;
            }

            string sql;
            // Dates are written as year-month-day. The order date is always today, and the wanted
            // date comes from the header.
            if (lockit)
                sql = "INSERT INTO `orders` (`orderno`,`shipno`,`slsno`,`dteord`,`dtewtd`,`pono`,`logname`,`internaldate`) " +
                          "VALUES ('"
                          + sqlstr(orderno) + "','"
                          + sqlstr(ord.Shipno) + "','"
                          + sqlstr(ord.Slsno) + "','"
                          + System.DateTime.Now.ToString("yyyy-MM-dd") + "','"
                          + ord.Dtewtd.ToString("yyyy-MM-dd") + "','"
                          + sqlstr(ord.POnumber) + "','" + sqlstr(CPGlobals.Settings.Username) + "','" + System.DateTime.Now.ToString("yyyy-MM-dd") + "')";
            else
                sql = "INSERT INTO `orders` (`orderno`,`shipno`,`slsno`,`dteord`,`dtewtd`,`pono`) " +
                      "VALUES ('"
                      + sqlstr(orderno) + "','"
                      + sqlstr(ord.Shipno) + "','"
                      + sqlstr(ord.Slsno) + "','"
                      + System.DateTime.Now.ToString("yyyy-MM-dd") + "','"
                      + ord.Dtewtd.ToString("yyyy-MM-dd") + "','"
                      + sqlstr(ord.POnumber) + "')";

            try
            {
                // The insert counts as successful only when exactly one row is affected. On
                // failure the statement is logged.
                if (CPGlobals.CPServer.Sql(sql) != 1)
                {
                    _lasterror = "uploadorderheader: INSERT SQL command returned: " + CPGlobals.CPServer.LastError;
                    cputilities.Log(sql);
                    return -3;
                }

            }
            catch (Exception e)
            {
                _lasterror = "uploadorderheader: Insert SQL command threw an exception: " + e.Message;
                return -4;
            }

            try
            {
                // Saved before the finishing report runs, so the local header already carries the
                // server order number even if the report then fails.
                ord.Orderno = orderno;
                ord.ServerSlsno = ord.Slsno;
                ord.ServerDtewtd = ord.Dtewtd;
                _orderDB.SaveElement<Orderh>(ord);

                Dictionary<string, string> parms = new Dictionary<string, string>();
                parms["CPWRITER"] = "1";
                parms["HEADER"] = "yes";
                parms["USERNAME"] = _settings.Username;
                parms["ORDERNO"] = orderno;

                NorviRio.ReportResult result = CPGlobals.CPServer.RunReport("cl", "scan_finishorderh", "", parms);
                if (result == null)
                {
                    _lasterror = "uploadorderheader: Error from scan_finishorderh, no result returned.";
                    return -5;
                }
                if (result.ErrorMessage.Length > 0)
                {
                    _lasterror = result.ErrorMessage;
                    return -5;
                }

                CP_RESULT status = result.GetTable("results");
                if (status == null || status.RowCount == 0)
                {
                    _lasterror = "uploadorderheader: Error from scan_finishorderh, no result returned.";
                    return -6;
                }
                DataColumn col = status.FieldValues.Columns[0];
                string errormsg = (string)status.FieldValues.Rows[0][col];
                // Like DownloadOrders, only an exact "Success!" in the first status cell counts as
                // success.
                if (errormsg != "Success!")
                {
                    _lasterror = "uploadorderheader: scan_finishorderh returned an error: " + errormsg;
                    return -7;
                }
            }
            catch (Exception e)
            {
                _lasterror = "uploadorderheader: scan_finishorderh script threw an exception: " + e.Message;
                return -8;
            }


            // After the report succeeds, the server copies are synced so headerchanged sees no
            // difference until the user edits the header again.
            ord.Uploaded = true;
            ord.ServerSlsno = ord.Slsno;
            ord.ServerDtewtd = ord.Dtewtd;
            ord.ServerPOnumber = ord.POnumber;
            _orderDB.SaveElement<Orderh>(ord);

            return 0;
        }

        /// <summary>
        /// Updates a header that already exists on the server through the finishing report instead
        /// of SQL. An unchanged header is resent only when locking is requested. The LOCK parameter
        /// carries the user name to lock the order or an empty value to leave it unlocked. Its
        /// return codes match uploadorderheader from -5 on, and -2 means a missing order number.
        /// </summary>
        private int updateorderheader(Orderh ord, bool lockit)
        {
            cputilities.Log("updateorderheader - START");
            string orderno = ord.Orderno;
            if (orderno == null || orderno.Length == 0)
            {
                _lasterror = "Unable to update order. Invalid orderno.";
                return -2;
            }
 
            // An unchanged header that is not to be locked is not sent again, but the lock taken
            // when it was downloaded is released, as uploadorderheader does.
            if (ord.Slsno == ord.ServerSlsno && ord.Dtewtd == ord.ServerDtewtd && ord.POnumber == ord.ServerPOnumber && !lockit)
            {
                UnlockOrder(ord);
                return 0;
            }

            string wtd;

            // A blank salesperson is replaced by the configured rep id before sending. This also
            // changes the local header, which is saved at the end only on success.
            if (ord.Slsno == null || ord.Slsno.Length == 0)
                ord.Slsno = CPGlobals.Settings.RepId;
            try
            {
                DateTime dte = ord.Dtewtd;
                // The wanted date is sent as month/day/two-digit year with the invariant culture,
                // so the device's regional settings cannot change the format.
                wtd = dte.ToString("MM/dd/yy", CultureInfo.InvariantCulture);
                Dictionary<string, string> parms = new Dictionary<string, string>();
                parms["CPWRITER"] = "1";
                parms["HEADER"] = "yes";
                parms["USERNAME"] = _settings.Username;
                parms["ORDERNO"] = orderno;
                parms["DTEWTD"] = wtd;
                parms["SLSNO"] = ord.Slsno;
                parms["PONO"] = ord.POnumber;

                if (lockit)
                    parms["LOCK"] = CPGlobals.Settings.Username;
                else
                    parms["LOCK"] = "";

                NorviRio.ReportResult result = CPGlobals.CPServer.RunReport("cl", "scan_finishupdate", "", parms);
                if (result == null)
                {
                    _lasterror = "updateorderheader: Error from scan_finishupdate, no result returned.";
                    return -5;
                }
                if (result.ErrorMessage.Length > 0)
                {
                    _lasterror = result.ErrorMessage;
                    return -5;
                }

                CP_RESULT status = result.GetTable("results");
                if (status == null || status.RowCount == 0)
                {
                    _lasterror = "updateorderheader: Error from scan_finishorderh, no result returned.";
                    return -6;
                }
                DataColumn col = status.FieldValues.Columns[0];
                string errormsg = (string)status.FieldValues.Rows[0][col];
                if (errormsg != "Success!")
                {
                    _lasterror = "updateorderheader: scan_finishorderh returned an error: " + errormsg;
                    return -7;
                }
            }
            catch (Exception e)
            {
                _lasterror = "updateorderheader: scan_finishorderh script threw an exception: " + e.Message;
                return -8;
            }


            // The same sync as uploadorderheader, so a later NeedsUpload on this order returns
            // false unless the detail repository reports changes.
            ord.Uploaded = true;
            ord.ServerSlsno = ord.Slsno;
            ord.ServerDtewtd = ord.Dtewtd;
            ord.ServerPOnumber = ord.POnumber;
            _orderDB.SaveElement<Orderh>(ord);
            return 0;
        }


        /// <summary>
        /// Releases the server lock by clearing logname and internaldate on the order's row. An
        /// order that was never uploaded has no server row, so it returns true at once.
        /// </summary>
        public bool UnlockOrder(Orderh ord)
        {

            if (ord == null || ord.Orderno == null || ord.Orderno.Length == 0)
            {
                _lasterror = "UnlockOrder: The Orderh passed in is invalid.";
                return false;
            }

            if (!ord.Uploaded)
                return true;

            string sql = "UPDATE `orders` SET `logname`=null,`internaldate`=null WHERE `orderno`='" + sqlstr(ord.Orderno) + "'";
            try
            {
                // It fails only when the update does not affect exactly one row and the server
                // also reported an error. An update of zero rows with no error message still
                // counts as unlocked.
                if ( CPGlobals.CPServer.Sql(sql) != 1 &&
                         CPGlobals.CPServer.LastError.Length > 0)
                {
                    _lasterror = "UnlockOrder: UPDATE SQL command returned an error: " + CPGlobals.CPServer.LastError;
                    cputilities.Log(sql);
                    return false;
                }

            }
            catch (Exception e)
            {
                _lasterror = "UnlockOrder: INSERT SQL command threw an exception: " + e.Message;
                cputilities.Log(sql);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prints one order by running the configured report runner program through the server with
        /// the user's credentials and the order number. An empty path is replaced by a default that
        /// is also written back into the settings. On success the order and its details are removed
        /// locally, and on failure LastError explains why and the order stays.
        /// </summary>
        public bool PrintOrder(Orderh ord)
        {
            bool rc = true;
            string cmd = CPGlobals.Settings.ReportRunnerPath;
            if (string.IsNullOrEmpty(cmd))
            {
                CPGlobals.Settings.ReportRunnerPath = "c:/fenlalio/bin/ReportRunner.exe";
                cmd = CPGlobals.Settings.ReportRunnerPath;
            }

            cmd += " -username=" + CPGlobals.Settings.Username
                + " -password=" + CPGlobals.Settings.Password
                +" -inifile=scan_orders.ini -parameters=ORDERNO=" + ord.Orderno;
            // The command is logged in this form, with the password replaced by asterisks, rather
            // than in the form that is run.
            string logcmd = cmd.Replace(" -password=" + CPGlobals.Settings.Password + " ", " -password=**** ");

            ProcessResult procres = null;
            try
            {
                procres = CPGlobals.CPServer.RunProcess(cmd);
            }
            catch (Exception e)
            {
                _lasterror = "RunProcess: ReportRunner threw an exception: " + e.Message;
                cputilities.Log(logcmd);
                return false;
            }

            if (procres == null)
            {
                _lasterror = "RunProcess: ReportRunner returned a null result.";
                if (CPGlobals.CPServer.LastError.Length > 0)
                    _lasterror += ": " + CPGlobals.CPServer.LastError;
                else
                    _lasterror += ".";

                cputilities.Log(logcmd);
                return false;
            }

            // Any status other than 2018 counts as failure. Output saying a file is missing
            // produces a hint about the configured runner path, other output is passed on as is,
            // and with no output the process's own error message is used.
            if (procres.Status != 2018)
            {
                if (!string.IsNullOrEmpty(procres.Stdout))
                {
                    if (procres.Stdout.Contains("No such file or directory") ||
                        procres.Stdout.Contains("The system cannot find the file"))
                        _lasterror = "ReportRunner program is not located at: " + CPGlobals.Settings.ReportRunnerPath + ". Check the menupref value of rptrunnerpath.";

                    else
                        _lasterror = "Error status returned from RunProcess: " + procres.Stdout;
                }
                else
                    _lasterror = procres.ErrorMessage;
                rc = false;
            }
            else
            {
                CPGlobals.PlantsLib.Ordtl1Repository.DeleteOrder(ord.Id);
                _orderDB.Delete<Orderh>(ord.Id);
                rc = true;
            }
            return rc;
        }

        /// <summary>
        /// Prints every local order in customer-name order inside one transaction, under a loading
        /// dialog, and stops at the first failure. Orders printed before the failure have already
        /// been removed locally. It does not upload anything first, and an exception from
        /// PrintOrder ends the run with false.
        /// </summary>
        public bool PrintAll()
        {
            if (_ordtl1Rep == null)
                _ordtl1Rep = CPGlobals.PlantsLib.Ordtl1Repository;
            if (_ordtl1Rep == null)
            {
                _lasterror = "Internal Error: No detail repository found. (This is a bug)";
                return false;
            }

            if (!CPGlobals.CPServer.StartTransaction("PrintAll"))
            {
                _lasterror = "Error: Not connected to server, unable to upload";
                if (CPGlobals.CPServer.LastError.Length > 0)
                    _lasterror += ": " + CPGlobals.CPServer.LastError;
                else
                    _lasterror += ".";
                return false;
            }

            List<Orderh> list = _orderDB.GetElements<Orderh>().OrderBy(x => x.Cusnme).ToList();
            bool rc = true;

            try
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Uploading..."))
                {
                    foreach (Orderh ord in list)
                    {
                        rc = PrintOrder(ord);
                        if (!rc)
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                _lasterror = "PrintOrder threw an exception: " + e.Message;
                cputilities.Log(_lasterror);
                CPGlobals.CPServer.StopTransaction();
                return false;
            }
            CPGlobals.CPServer.StopTransaction();

            return rc;
        }

    }

}
