/*
 * Keeps an order's line items in a local database and moves them between the device and a server.
 * AddOrUpdateOrderItem records a picked quantity as a picklist item tied to a line item, CalcPrice
 * sets the line's quantity from those picks and prices it, and SaveItem stores or deletes the line
 * and raises OrderChanged with totals for the order. ParseDetails builds local line items from a
 * downloaded detail result, matching each row to an existing order header and product.
 * UploadOrderItems sends an order back: it clears the server's lines for an already uploaded
 * order, inserts each local line under a new server line number, uploads the picklist and runs a
 * finishing script. Failures are reported through the return value, with the message kept in
 * LastError.
 */
using System;
using System.Collections.Generic;
using NorviRio;
using System.Data;
using System.Globalization;


// Order items.
// This handles the connection between RAM and disk for order item data.
namespace ScanOrders.PlantsLib
{
    /// <summary>
    /// Repository to manage Ordtl1 class objects.
    /// </summary>
    public class cpOrdtl1Repository : IOrdtl1Repository
    {

        /// <summary>
        /// Local store for line items, opened in the constructor and used by every read and write
        /// here.
        /// </summary>
        Ordtl1Database _ordtl1DB;
        /// <summary>
        /// Supplies the Username sent with each server script call in UploadOrderItems.
        /// </summary>
        CPSettings _settings;
        /// <summary>
        /// Holds the most recent failure message. Successful calls never reset it, and ParseDetails
        /// appends row-level problems to it while still returning 0.
        /// </summary>
        public string LastError
        {
            get { return _lasterror; }
        }

        string _lasterror = "";

        /// <summary>
        /// Raised only from SaveItem, with a null sender and totals recomputed for the saved item's
        /// order.
        /// </summary>
        public event EventHandler<OrderChangedEventArgs> OrderChanged;

        /// <summary>
        /// Backing field for Updates; nothing in this class changes it besides the setter.
        /// </summary>
        private int _updates = 0;

        public cpOrdtl1Repository(CPSettings settings)
        {
            _settings = settings;
          
            // The database location is read from CPGlobals.Settings, not from the settings
            // argument.
            _ordtl1DB = new Ordtl1Database(CPGlobals.Settings.DatabaseLocation);
        }

        #region IOrdtl1Repository interface

        public int Updates
        {
            get { return _updates; }
            set { _updates = value; }
        }

        /// <summary>
        /// Used to return all of the Ordtl1 rows for a specific order. 
        /// </summary>
        /// <returns>
        /// The list of Ordtl1 rows for the order.
        /// </returns>
        /// <param name="orderId">Orderid.</param>
        public List<Ordtl1> GetOrderItems(int orderId)
        {
            // The explicit cast throws InvalidCastException if the store returns any collection
            // other than a List<Ordtl1>.
            return (List<Ordtl1>)_ordtl1DB.GetOrderItems(orderId);
        }

            
        /// <summary>
        /// Dump all records.
        /// </summary>
        public List<Ordtl1> DumpTable()
        {
            return (List<Ordtl1>)_ordtl1DB.GetElements<Ordtl1>();   
        }

        /// <summary>
        /// Clears the table.
        /// </summary>
        public void Clear()
        {
            _ordtl1DB.Clear();

        }

        /// <summary>
        /// Deletes an order from the table.
        /// </summary>
        /// <param name="orderId">Order identifier.</param>
        public void DeleteOrder(int orderId)
        {
            // Line items and then the picklist entries are removed, both keyed by the same local
            // order id.
            _ordtl1DB.DeleteOrder(orderId);
            CPGlobals.PlantsLib.PicklistItemRepository.DeletePicklistForOrder(orderId);
        }

        public Ordtl1 CreateLine()
        {
            Ordtl1 ord = new Ordtl1();
            // The -1 stays until updateorderitem stores the server-issued line number after a
            // successful insert.
            ord.Linenumber = -1;
            return ord;
        }


        /// <summary>
        /// Returns true if any item of the order has been changed.
        /// </summary>
        /// <returns><c>true</c>, if for changes was checked, <c>false</c> otherwise.</returns>
        /// <param name="orderId">Order identifier.</param>
        public bool CheckForChanges(int orderId)
        {
            // Reads the lines fresh from the store and stops at the first one marked Changed; an
            // order with no lines returns false.
            List<Ordtl1> olist = (List<Ordtl1>)_ordtl1DB.GetOrderItems(orderId);
            foreach (var ord in olist)
            {
                if (ord.Changed)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a line item for the product detail's product with NeedsCalc set and Qty left at
        /// its default, so a picklist item can be linked to its Id before any quantity is known.
        /// </summary>
        private Ordtl1 createitem(int orderid, Prdtl2 prdtl2)
        {
            Ordtl1 newitem = new Ordtl1();
            newitem.OrderId = orderid;
            newitem.ProductId = prdtl2.ProductId;
            newitem.ServerProdId = prdtl2.ServerProductId;
            newitem.Pltno = prdtl2.Pltno;
            newitem.NeedsCalc = true;
            // Stored as it is, with Qty 0, so it has an Id for the pick; SaveItem would delete it.
            _ordtl1DB.SaveElement<Ordtl1>(newitem);
            return newitem;
        }

        /// <summary>
        /// Adds/udpates an order item from an Ordbkgrid.SetQuantity call.
        /// </summary>
        /// <returns>The updated lineitem with the picklist quantities and pricing.</returns>
        /// <param name="orderid">Orderid.</param>
        /// <param name="prdtl2">Prdtl2.</param>
        /// <param name="qty">Qty.</param>
        public Ordtl1 AddOrUpdateOrderItem(int orderid, Prdtl2 prdtl2, double qty)
        {

            // The header is needed only for its Orderno when a new picklist item is created below.
            Orderh theorder = CPGlobals.PlantsLib.OrderRepository.GetOrder(orderid);

            // The line item is keyed by order and server product id, while the picklist item is
            // keyed by order and Trackid, so several tracking ids of one product feed a single
            // line; two picks of 5 on different Trackids give one line that CalcPrice totals to
            // 10.
            Ordtl1 lineitem = _ordtl1DB.FindOrderItem(orderid, prdtl2.ServerProductId);
            PicklistItem pitem =
                CPGlobals.PlantsLib.PicklistItemRepository.FindPicklistItem(orderid, prdtl2.Trackid);
            // Callers must handle a null result, which means no pick exists and none is being
            // added.
            if (pitem == null && qty == 0)
                return null;    // Nothing changed

            if (pitem != null)  // Found a picklist item
            {

                // Setting an existing pick to 0 keeps the picklist item with Picked 0 instead of
                // removing it; it is saved only when the value differs.
                if (pitem.Picked != qty)
                {
                    pitem.Picked = qty;
                    pitem.Changed = true;
                    CPGlobals.PlantsLib.PicklistItemRepository.SavePicklistItem(pitem, false);
                }
                if (lineitem == null)   // should never happen
                    lineitem = createitem(orderid, prdtl2);
                // The returned line's Qty is not recomputed here; CalcPrice derives it from the
                // picks.
                return lineitem;
            }

            //
            // No existing PI for this OrderId/ProductId/Trackno; create a new one
            //
            pitem = new PicklistItem();
            pitem.Prdtl2Id = prdtl2.Id;
            pitem.OrderId = orderid;
            pitem.ProductId = prdtl2.ProductId;
            pitem.Prdtl2Id = prdtl2.Id;
            pitem.Trackid = prdtl2.Trackid;
            pitem.Picked = qty;
            pitem.Orderno = theorder.Orderno;
            pitem.Changed = true;
            if (lineitem == null)
                lineitem = createitem(orderid, prdtl2);
            // This Id exists only because createitem has already stored the line.
            pitem.Ordtl1Id = lineitem.Id;
            CPGlobals.PlantsLib.PicklistItemRepository.SavePicklistItem(pitem, false);
            return lineitem;
        }


        /// <summary>
        /// Sets the line item's quantity from its picklist items, 
        /// prices it and saves it.
        /// </summary>
        /// <param name="lineitem">The line item.</param>
        public void CalcPrice(ref Ordtl1 lineitem)
        {
            // Qty becomes the sum of Picked over every picklist item for this order and product;
            // picks of 3 and 4.5 give 7.5.
            double theqty = 0;
            foreach (var plc in CPGlobals.PlantsLib.PicklistItemRepository.GetPicklistItemsForProduct(lineitem.OrderId, lineitem.ProductId))
            {
                theqty +=plc.Picked;
            }
            lineitem.Qty = theqty; 

            // Pricing gets the line by ref, so the line saved below is whatever object it leaves
            // there.
            CPGlobals.PlantsLib.ProductRepository.CalcPrice(ref lineitem);
            lineitem.NeedsCalc = false;
            // A total of 0 makes SaveItem delete the line instead of storing it.
            SaveItem(lineitem);

        }

        public void SaveItem(Ordtl1 oitem)
        {
            // The test is an exact floating-point comparison, so only a quantity of exactly 0
            // deletes the line, by its Id.
            if (oitem.Qty == 0)
            {
                _ordtl1DB.DeleteElement<Ordtl1>(oitem.Id);
            }
            else
            {
                _ordtl1DB.SaveElement<Ordtl1>(oitem);

            }
            // Totals are rebuilt from the store after the save or delete, so a deleted line is no
            // longer counted.
            if (OrderChanged != null)
            { // Non-null if a listener is registered for change events
                OrderChangedEventArgs ea = new OrderChangedEventArgs();
                foreach (var ord in _ordtl1DB.GetOrderItems(oitem.OrderId))
                {
                    // Lines of 3 at 2.5 and 4 at 1.0 give ItemCount 2, PlantCount 7 and OrderTotal
                    // 11.5; Convert.ToInt32 rounds each quantity to the nearest integer, taking
                    // the even one on a tie, so 2.5 counts as 2.
                    ea.ItemCount++;
                    ea.PlantCount += Convert.ToInt32(ord.Qty);
                    ea.OrderTotal += ord.Qty*ord.PrcChg;
                }
                ea.OrderId = oitem.OrderId;
                OrderChanged(null, ea);
            }
        }


        /// <summary>
        /// Returns 0 on success and -1 on failure. A line item that already exists for the same
        /// order and server product is left unchanged, so parsing again does not overwrite local
        /// quantities.
        /// </summary>
        public int ParseDetails(CP_RESULT detailresult)
        {
            NorviRio.cputilities.Log("ParseDetails - START");
            //
            // For every sales order we created a row for the order 
            // header (Orderh); we then create order items (Ordtl1)
            // for all rows returned here.
            //

            if (detailresult == null)
            {
                // Only this early return and the normal end write the END log line; the other
                // failure returns skip it.
                _lasterror = "ParseDetails: Error loading results from " +
                 "scan_getorders, orderdtl dataset is null";
                NorviRio.cputilities.Log("ParseDetails - END");
                return -1;
            }


            try
            {
                // Get the column references
                DataColumn theorderno = detailresult.ColumnByFieldname("Orderno");
                DataColumn thelineno = detailresult.ColumnByFieldname("Linenumber");
                DataColumn theproduct = detailresult.ColumnByFieldname("ServerProductId");
                DataColumn thecurqty = detailresult.ColumnByFieldname("Qty");
                DataColumn theprcchg = detailresult.ColumnByFieldname("PrcChg");
                DataColumn thepriceorig = detailresult.ColumnByFieldname("PriceOrigin");


                if (theorderno == null)
                {
                    _lasterror = "ParseDetails: Orderno column not found in orderdtl table returned from scan_getorders. Check the script.";
                    return -1;
                }
                if (thelineno == null)
                {
                    _lasterror = "ParseDetails: Linenumber column not found in orderdtl table returned from scan_getorders. Check the script.";
                    return -1;
                }
                if (theproduct == null)
                {
                    _lasterror = "ParseDetails: Product column not found in orderdtl table returned from scan_getorders. Check the script.";
                    return -1;
                }
                if (thecurqty == null)
                {
                    _lasterror = "ParseDetails: Qty column not found in orderdtl table returned from scan_getorders. Check the script.";
                    return -1;
                }
                if (theprcchg == null)
                {
                    _lasterror = "ParseDetails: PrcChg column not found in orderdtl table returned from scan_getorders. Check the script.";
                    return -1;
                }
                if (thepriceorig == null)
                {
                    _lasterror = "ParseDetails: PriceOrigin column not found in orderdtl table returned from scan_getorders. Check the script.";
                    return -1;
                }



                foreach (DataRow row in detailresult.FieldValues.Rows)
                {
                    // The casts require string order numbers and product ids, an int line number
                    // and double Qty and PrcChg; any other type or a DBNull value throws, which
                    // the outer catch turns into -1 after earlier rows are already saved.
                    string theorderid = (string)row[theorderno];

                    // The header is found by the server's order number and provides the local Id
                    // used to key line items.
                    Orderh orderheader =
                        CPGlobals.PlantsLib.OrderRepository.FindOrder(theorderid);
                    // A missing header only appends to LastError; the row is skipped and parsing
                    // goes on.
                    if (orderheader == null) // should never happen
                    {
                        _lasterror += "ParseDetails: Found detail lines for Order #" + theorderid + ", but no order header was created for it. Check scan_getorders script output.\n";
                    }
                    else
                    {
                        int thelineid = (int)row[thelineno];
                        string theprodid = (string)row[theproduct];
                        Product product =
                            CPGlobals.PlantsLib.ProductRepository.FindProduct(theprodid);

                        // A missing product is handled the same way: the message is appended and
                        // the row skipped.
                        if (product == null)
                            _lasterror += "ParseDetails: Unable to locate Product " + theprodid +
                                " for Order #" + theorderid + ". Check scan_getorders script output.\n";
                        else
                        {
                            // Same key as AddOrUpdateOrderItem uses, so a line already created
                            // locally by picking is not duplicated.
                            Ordtl1 lineitem =
                                _ordtl1DB.FindOrderItem(orderheader.Id, theprodid);
                            if (lineitem == null)
                            {


                                lineitem = new Ordtl1();

                                try
                                {
                                    lineitem.OrderId = orderheader.Id;
                                    lineitem.Linenumber = thelineid;
                                    lineitem.ServerProdId = theprodid;
                                    lineitem.ProductId = product.Id;
                                    lineitem.Qty = (double)row[thecurqty]; // Stored as double
                                    
                                    // The downloaded quantity becomes the baseline that PrevQty
                                    // records.
                                    lineitem.PrevQty = lineitem.Qty;

                                    lineitem.PrcChg = (double)row[theprcchg];
                                    lineitem.PriceOrigin = (string)row[thepriceorig];
                                    _ordtl1DB.SaveElement<Ordtl1>(lineitem);

                                    //Now do any associated picklist items
                                    foreach (PicklistItem pitem in CPGlobals.PlantsLib.PicklistItemRepository.GetPicklistItemsForProduct(orderheader.Id, product.Id))
                                    {
                                        // Picklist items already stored for this order and product
                                        // are pointed at the newly saved line's Id.
                                        pitem.Ordtl1Id = lineitem.Id;
                                        CPGlobals.PlantsLib.PicklistItemRepository.SavePicklistItem(pitem, false);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Returns at once with the exception text; rows saved before
                                    // this one stay in the store.
                                    _lasterror = "ParseDetails: Exception caught while parsing orderdtl table returned from scan_getorders: " + e.Message;
                                    return -1;

                                }
                            }

                        }
                    }
                }

            }
            catch (Exception e)
            {
                _lasterror = "ParseDetails: scan_getorders script returned invalid data: " + e.Message;
                return -1;
            }
            NorviRio.cputilities.Log("ParseDetails - END");
            return 0;
        }



        /// <summary>
        /// Runs the delete script (uploaded orders only), the inserts, the picklist upload and the
        /// finish script in that order; each failure returns false at that step, and server changes
        /// made by earlier steps stay in place.
        /// </summary>
        public bool UploadOrderItems(Orderh ord)
        {

            string theorderno = ord.Orderno;

            if (theorderno == null || theorderno.Length == 0)
            {
                _lasterror = "UploadOrderItems: Passed in order is invalid.";
                return false;
            }

            // The first order of business is to delete any existing lineitems

            if (ord.Uploaded) // Only existing orders
            {
                try
                {
                    Dictionary<string, string> theparms = new Dictionary<string, string>();

                    // The CPWRITER parameter is used to tell the script itself that it's been called from this device, and not another

                    theparms["CPWRITER"] = "1";
                    theparms["HEADER"] = "yes";
                    theparms["USERNAME"] = _settings.Username;
                    theparms["ORDERNO"] = theorderno;

                    // The CPWRITER, HEADER, USERNAME and ORDERNO parameters go to the delete
                    // script for this order number.
                    ReportResult theresult = CPGlobals.CPServer.RunReport("cl", "scan_deleteordtl1a", "", theparms);


                    if (theresult == null)
                    {
                        _lasterror = "UploadOrderItems: RunReport of scan_deleteordtl1 did not return a result";
                        if (CPGlobals.CPServer.LastError.Length > 0)
                            _lasterror += ": " + CPGlobals.CPServer.LastError;
                        else
                            _lasterror += ".";
                        return false;
                    }
                    // An empty ErrorMessage is taken as success.
                    if (theresult.ErrorMessage.Length > 0)
                    {
                        _lasterror = "UploadOrderItems: RunReport of scan_deleteordtl1 returned error: " + theresult.ErrorMessage;
                        return false;
                    }
                }

               
                catch (Exception e)
                {
                    _lasterror = "UploadOrderItems: scan_deleteordtl1 script threw an exception: " + e.Message;
                    return false;
                }
            }

            //
            // Now create new order items
            //

            // Note that we don't really worry about locking the sequence numbers

            List<Ordtl1> theitems = (List<Ordtl1>)_ordtl1DB.GetAllOrderItems(ord.Id);
            // An order with no local lines fails here, after the server's lines for an uploaded
            // order have already been deleted.
            if (theitems.Count == 0)
            {
                _lasterror = "UploadOrderItems: No lineitems found to upload.";
                return false;
            }

            // The list is non-empty, so the loop always sets success; the first failing item stops
            // it, and items inserted before it keep their new line numbers locally.
            bool success = false;
            foreach (var li in theitems)
            {
                success = updateorderitem(li, theorderno);
                if (!success)
                    break;

            }
            if (!success)
                return false;

            // An empty string means the picklist upload succeeded; any other text is the error
            // message.
            string pickerr = CPGlobals.PlantsLib.PicklistItemRepository.UploadPicklist(ord.Id, ord.Uploaded);
            if (pickerr.Length > 0) // Error returned from picklist function
            {
                _lasterror = pickerr;
                return false;
            }
            // Finishordtl1 sets the total qty for the order and makes ordtl1 read/only for the non-admin user
            try
            {
                Dictionary<string, string> theparms = new Dictionary<string, string>();

                // The CPWRITER parameter is used to tell the script itself that it's been called from this device, and not another

                theparms["CPWRITER"] = "1";
                theparms["HEADER"] = "yes";
                theparms["USERNAME"] = _settings.Username;
                theparms["ORDERNO"] = theorderno;

                ReportResult theresult = CPGlobals.CPServer.RunReport("cl", "scan_finishordtl1a", "", theparms);


                if (theresult == null)
                {
                    _lasterror = "UploadOrderItems: scan_finishordtl1 did not return a result";
                    if (CPGlobals.CPServer.LastError.Length > 0)
                        _lasterror += ": " + CPGlobals.CPServer.LastError;
                    else
                        _lasterror += ".";
                    return false;
                }
                if (theresult.ErrorMessage.Length > 0)
                {
                    _lasterror = "UploadOrderItems: scan_finishordtl1 returned error: " + theresult.ErrorMessage;
                    return false;
                }
                // The result set is 'results' and will always contain a single row and column
                // to hold the result of the process.
                CP_RESULT status = theresult.GetTable("results");
                // The finish script's verdict is the first column of the first row of its
                // 'results' table.
                if (status == null || status.RowCount == 0)
                {
                    _lasterror = "UploadOrderItems: scan_finishordtl1: no result returned.";
                    return false;
                }
                DataColumn col = status.FieldValues.Columns[0];
                string errormsg = (string)status.FieldValues.Rows[0][col];
                // Only the exact text "Success!" counts as success; anything else is reported as
                // the error.
                if (errormsg != "Success!")
                {
                    _lasterror = "UploadOrderItems: scan_finishordtl1 returned an error: " + errormsg;
                    return false;
                }
            }


            catch (Exception e)
            {
                _lasterror = "UploadOrderItems: scan_finishordtl1 script threw an exception: " + e.Message;
                return false;
            }
            return true;

        }


        // Escapes a value for use inside a quoted SQL string literal.
        private static string escapesql(object value)
        {
            // Backslashes and single quotes are doubled so the value stays inside one quoted
            // literal: a'b\c becomes a''b\\c. A null value yields an empty string.
            string s = Convert.ToString(value);
            if (s == null)
                return "";
            return s.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Appends up to three trackno/qty column pairs and their values; further picklist items
        /// are ignored. Each value begins with "','", closing the caller's open quote, so one pick
        /// with Trackid T1 and Picked 5 adds ",`trackno1`,`trackno1qty`" and "','T1','5".
        /// </summary>
        private void buildtracknostrings(List<PicklistItem> pitems, ref string fieldstr, ref string valuestr)
        {
            if (pitems.Count > 0)
            {
                fieldstr += ",`trackno1`,`trackno1qty`";
                valuestr += "','" + escapesql(pitems[0].Trackid);
                valuestr += "','" + Convert.ToString(pitems[0].Picked, CultureInfo.InvariantCulture);
            }
            if (pitems.Count > 1)
            {
                fieldstr += ",`trackno2`,`trackno2qty`";
                valuestr += "','" + escapesql(pitems[1].Trackid);
                valuestr += "','" + Convert.ToString(pitems[1].Picked, CultureInfo.InvariantCulture);
            }
            if (pitems.Count > 2)
            {
                fieldstr += ",`trackno3`,`trackno3qty`";
                valuestr += "','" + escapesql(pitems[2].Trackid);
                valuestr += "','" + Convert.ToString(pitems[2].Picked, CultureInfo.InvariantCulture);
            }
        }

        // NOTE that this function is called only by uploadorderitems, which also does the orderhdr test.
        // Do not call this function without ensuring you've already done that.
        private bool updateorderitem(Ordtl1 oitem, string orderno)
        {
            string thenewsequence = "";
            int newlinenumber = -1;
            try
            {

                // Each line gets a new key from the server's ordtl1 sequence, used as its
                // linenumber.
                thenewsequence = CPGlobals.CPServer.GetSeqFileKey("ordtl1");

                if (String.IsNullOrEmpty(thenewsequence))
                {
                    _lasterror = "updateorderitem: No linenumber returned by GetSeqFileKey(ordtl1)";
                    return false;
                }

                // A non-numeric key makes Convert.ToInt32 throw, which the catch below turns into
                // a false return.
                newlinenumber = Convert.ToInt32(thenewsequence);
            }
            catch(Exception x ) 
            {
                _lasterror = "updateorderitem: Exception generated by GetSeqFileKey(ordtl1): " + x.Message;
                return false;
            }
            // A key that parses to 0 is rejected as no number issued.
            if (newlinenumber == 0)
            {
                _lasterror = "updateorderitem: Unable to get a new order # from the server";
                if (CPGlobals.CPServer.LastError.Length > 0)
                    _lasterror += ": " + CPGlobals.CPServer.LastError;
                else
                    _lasterror += ".";
                return false;
            }

            // Get up to 3 picklist items for this order/product. 

            List<PicklistItem> picklist =
                CPGlobals.PlantsLib.PicklistItemRepository.GetTop3PicklistItemsForProduct(oitem.OrderId, oitem.ProductId);

            string fstr = "";
            string vstr = "";
            buildtracknostrings(picklist, ref fstr, ref vstr);


            // Every value, numbers included, is written as a quoted literal; with no picks the
            // statement ends "...,'priceorigin')" and each pick adds a trackno and qty pair before
            // that closing quote.
            var thesql = "INSERT INTO `ordtl1` (`linenumber`,`orderno`,`product`,`curqty`,`prcchg`,`priceorigin`";
            thesql += fstr;
            thesql += ") VALUES ('";

            thesql += escapesql(thenewsequence) + "','";
            thesql += escapesql(orderno) + "','";
            thesql += escapesql(oitem.ServerProdId) + "','";
            // The quantity and price are written with '.' as the decimal point, whatever the culture.
            thesql += Convert.ToString(oitem.Qty, CultureInfo.InvariantCulture) + "','";
            thesql += Convert.ToString(oitem.PrcChg, CultureInfo.InvariantCulture) + "','";
            thesql += escapesql(oitem.PriceOrigin);
            thesql += vstr;

            thesql += "')";

            // Only a return of exactly 1 is treated as success; the local line then takes the new
            // line number and its current quantity as PrevQty and is stored again.
            if (CPGlobals.CPServer.Sql(thesql) == 1)
            {
                oitem.Linenumber = newlinenumber;
                oitem.PrevQty = oitem.Qty;
                _ordtl1DB.SaveElement<Ordtl1>(oitem);
                return true;
            }

            _lasterror = "updateorderitem: INSERT INTO ordtl1 (product=" + 
                oitem.ServerProdId + ") returned: " + CPGlobals.CPServer.LastError;
            // The full statement is logged after a failed insert, next to the server error kept in
            // LastError.
            NorviRio.cputilities.Log(thesql);
            return false;
        }
        #endregion
    }
}
