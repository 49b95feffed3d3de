/*
 * Keeps a local table of Prdtl2 records in step with the server and answers sorted queries over
 * it. DownloadInventory runs the scan_getlocations report on CPGlobals.CPServer and hands its
 * "list" table to parselocations. That method adds a record for each Trackid not yet stored, links
 * it to a local Product, and links it to a Source that it creates when none is found. The read
 * methods pass through to Prdtl2Database and sort the rows in memory. LastError holds the text of
 * the latest failure and is emptied by Clear and at the start of each download. CreateDummyData
 * writes fixed sample records without contacting the server.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SQLite;

namespace ScanOrders.PlantsLib
{
    public class cpPrdtl2Repository : IPrdtl2Repository
    {
        /// <summary>
        /// Empty after Clear and after a download that returns "Success!"; otherwise it holds the
        /// same text that DownloadInventory returned and showed in its alert.
        /// </summary>
        public string LastError
        {
            get { return _lasterror; }
        }
        private string _lasterror = "";

		/// <summary>
		/// Used only to supply the user name sent with the scan_getlocations request.
		/// </summary>
		CPSettings _settings;
        Prdtl2Database _prdtl2DB;
		/// <summary>
		/// Used by parselocations and CreateDummyData to map a server source id to a local Source
		/// row; parselocations also creates Source rows through it.
		/// </summary>
		ISourceRepository _sourceRep;
		/// <summary>
		/// Used to map a server product id to a local Product; rows whose product is not found
		/// locally are never stored by parselocations.
		/// </summary>
		IProductRepository _productRep;

		/// <summary>
		/// The database location is read from CPGlobals.Settings, not from the settings argument,
		/// so both must be set before the repository is built.
		/// </summary>
		public cpPrdtl2Repository(CPSettings settings, ISourceRepository sourceRepository, IProductRepository productRepository)
        {
			_settings = settings;
            _prdtl2DB = new Prdtl2Database(CPGlobals.Settings.DatabaseLocation);
			_sourceRep = sourceRepository;
			_productRep = productRepository;
        }

        public void Clear()
        {
            // Only the Prdtl2 store is cleared here; sources created during parsing are kept in
            // the source repository.
            _prdtl2DB.Clear();
            _lasterror = "";
        }

        public Prdtl2 GetPrdtl2(int lid)
        {
            // Looks up by the local id, not by Trackid; whatever the database layer returns for an
            // unknown id is passed straight back.
            return _prdtl2DB.GetPrdtl2(lid);
        }

        public Prdtl2 FindPrdtl2(string trackid)
        {
            // parselocations uses this same lookup to decide whether a downloaded row is new, so a
            // Trackid found here is never inserted again.
            return _prdtl2DB.FindPrdtl2(trackid);
        }

        public List<Prdtl2> GetAllPrdtl2s()
        {
			// Sorted by Pltnme only, so records with the same Pltnme keep the order in which the
			// database returned them.
			return _prdtl2DB.GetElements<Prdtl2>().OrderBy(x => x.Pltnme).ToList();
        }

        public List<Prdtl2> GetPrdtl2sForLocation(string source)
        {
            // Ties on Pltnme are broken by ServerProductId and then by Selldate. Selldate is
            // stored as text, so that last key compares strings rather than dates.
            List<Prdtl2> prdtl2s = _prdtl2DB.GetPrdtl2sForLocation(source).OrderBy(x => x.Pltnme).ThenBy(x => x.ServerProductId).ThenBy(x => x.Selldate).ToList();
            return prdtl2s;
        }
        public List<Prdtl2> GetFilteredPrdtl2sForLocation(string source, string filter)
        {
            // Same three-key ordering as GetPrdtl2sForLocation; the filter argument is passed
            // unchanged to the database query.
            List<Prdtl2> prdtl2s = _prdtl2DB.GetFilteredPrdtl2sForLocation(source, filter).OrderBy(x => x.Pltnme).ThenBy(x => x.ServerProductId).ThenBy(x => x.Selldate).ToList();
            return prdtl2s;
        }
        public List<Prdtl2> GetPrdtl2sForProduct(string product)
        {
            // Within one Pltnme the records with the largest Forsale come first. For example,
            // Forsale values 20 and 100 under the same name are listed as 100, then 20.
            List<Prdtl2> prdtl2s = _prdtl2DB.GetPrdtl2sForProduct(product).OrderBy(x => x.Pltnme).ThenByDescending(x => x.Forsale).ToList();
            return prdtl2s;
        }

        /// <summary>
        /// Returns "Success!" or the error text that is also stored in LastError. Each failure path
        /// also shows a blocking alert before returning, so callers need not alert again. Records
        /// added before a row error are still saved, even though an error is returned.
        /// </summary>
        public string DownloadInventory()
		{
			NorviRio.cputilities.Log("DownloadInventory - START");

            // Only the two differences between these timestamps are used, in the log lines near
            // the end.
            DateTime start = new DateTime();
            DateTime afternetapi = new DateTime();
            DateTime beforeInsert = new DateTime();
            DateTime afterInsert = new DateTime();


            _lasterror = "";
            Dictionary<string, string> args = new Dictionary<string, string>();
			// CPWRITER, HEADER and USERNAME are the report arguments sent with every download;
			// USERNAME comes from the settings passed to the constructor.
			args["CPWRITER"] = "1";
			args["HEADER"] = "yes";
            args["USERNAME"] = _settings.Username;

            start = DateTime.Now;

            // The first argument is passed as "cl" and the third as an empty string. The call
            // blocks until the server answers, and networkTime measures that wait.
            NorviRio.ReportResult result = CPGlobals.CPServer.RunReport("cl", "scan_getlocations", "", args);

            afternetapi = DateTime.Now;

            // A null result is reported with the server's LastError when it has one, or with a
            // generic message when it does not.
            if (result == null)
            {
                if (CPGlobals.CPServer.LastError.Length > 0)
                {
					// _lasterror was emptied at the start of the method, so appending here leaves
					// just this message.
					_lasterror += "DownloadInventory: Error returned from scan_getlocations: " + CPGlobals.CPServer.LastError;
                }
                else
                {
					_lasterror = "DownloadInventory: No result returned form scan_getlocations. Unknown error.";
                }
				Acr.UserDialogs.UserDialogs.Instance.Alert(_lasterror, "Error!");
				return _lasterror;
            }

            // The report can succeed at the network level but still carry its own error text. Any
            // non-empty ErrorMessage stops the download before parsing, and nothing is stored.
            if (result.ErrorMessage.Length > 0)
            {
				_lasterror = "Error returned by scan_getlocations: " + result.ErrorMessage;
				Acr.UserDialogs.UserDialogs.Instance.Alert(_lasterror, "Error!");
				return _lasterror;
            }

			beforeInsert = DateTime.Now;

			// GetTable may yield null when there is no "list" table; parselocations turns that
			// into an error message instead of throwing.
			NorviRio.CP_RESULT table = result.GetTable("list");
            string parserror = parselocations(table);
            afterInsert = DateTime.Now;


            // parselocations may return an error after it has already inserted the rows it could
            // read. A row error is therefore alerted once during parsing and again here with this
            // prefix, while the good rows stay saved.
            if (parserror.Length > 0 )
            {
				_lasterror = "Error parsing table returned by scan_getlocations: " + parserror;
				Acr.UserDialogs.UserDialogs.Instance.Alert(_lasterror, "Error!");
				return _lasterror;
            }

            // networkTime covers only RunReport. insertTime covers GetTable, the per-row lookups,
            // the source creation and the batch insert.
            TimeSpan networkTime = afternetapi.Subtract(start);
            TimeSpan insertTime = afterInsert.Subtract(beforeInsert);

			NorviRio.cputilities.Log("Inventory Download time: " + networkTime.ToString());
			NorviRio.cputilities.Log("Inventory Parse time: " + insertTime.ToString());
			NorviRio.cputilities.Log("DownloadInventory - End");

			return "Success!";
        }

        /// <summary>
        /// Turns the "list" table from scan_getlocations into local lot records. Returns an empty
        /// string on success, a message naming the first missing column, or the error of the last
        /// row that could not be read. Only lots whose Trackid is not already stored are added.
        /// Existing ones are left as they are.
        /// </summary>
        private string parselocations(NorviRio.CP_RESULT result)
        {
			string errmsg = "";
			NorviRio.cputilities.Log("parselocations - START");

			// A null table is logged and returned as an error before any column lookup, and
			// nothing is written.
			if (result == null)
			{
				errmsg = "parselocations: result returned scan_getlocations from is null";
				NorviRio.cputilities.Log("parselocations error: " + errmsg);
				NorviRio.cputilities.Log("parselocations - END");
				return errmsg;
			}

			// All eleven columns are looked up by name first, so their position in the server
			// table does not matter.
			System.Data.DataColumn trackidcol  = result.ColumnByFieldname("Trackid");
			System.Data.DataColumn productcol  = result.ColumnByFieldname("Product");
			System.Data.DataColumn pltnocol    = result.ColumnByFieldname("Pltno");
			System.Data.DataColumn pltnmecol   = result.ColumnByFieldname("Pltnme");
			System.Data.DataColumn sourcecol   = result.ColumnByFieldname("Source");
			System.Data.DataColumn snamecol    = result.ColumnByFieldname("Sname");
			System.Data.DataColumn locsegcol   = result.ColumnByFieldname("Locseg");
			System.Data.DataColumn upccol      = result.ColumnByFieldname("Upc");
			System.Data.DataColumn plantdatecol = result.ColumnByFieldname("Plantdate");
			System.Data.DataColumn selldatecol = result.ColumnByFieldname("Selldate");
			System.Data.DataColumn forsalecol  = result.ColumnByFieldname("Forsale");

			// The columns are checked in a fixed order, and the first missing one decides the
			// message. If both Product and Upc are missing, only Product is reported. Nothing is
			// written in that case.
			if (trackidcol == null)
			{
				return "parselocations: Trackid column not found in scan_getlocations result.";
			}

			if (productcol == null)
            {
				return "parselocations: Product column not found in scan_getlocations result.";
            }

			if (pltnocol == null)
            {
				return "parselocations: Pltno column not found in scan_getlocations result.";
            }

			if (pltnmecol == null)
            {
				return "parselocations: Pltnme column not found in scan_getlocations result.";
			}

			if (sourcecol == null)
			{
				return "parselocations: Source column not found in scan_getlocations result.";
			}

			if (snamecol == null)
			{
				return "parselocations: Sname column not found in scan_getlocations result.";
			}

			if (locsegcol == null)
            {
				return "parselocations: Locseg column not found in scan_getlocations result.";
            }

			if (upccol == null)
            {
				return "parselocations: Upc column not found in scan_getlocations result.";
            }

			if (plantdatecol == null)
            {
				return "parselocations: Plantdate column not found in scan_getlocations result.";
            }

			if (selldatecol == null)
            {
				return "parselocations: Selldate column not found in scan_getlocations result.";
            }

			if (forsalecol == null)
            {
				return "parselocations: Forsale column not found in scan_getlocations result.";
            }

			// Collects new records for one batch insert at the end. Trackids already stored are
			// skipped, but rows with the same Trackid within one table are checked only against
			// the database, so each of them is collected.
			List<Prdtl2>trackidlist = new List<Prdtl2>();
			foreach (System.Data.DataRow dr in result.FieldValues.Rows)
			{
				// This cast is outside the try block, so a non-string Trackid value is not handled
				// by the per-row catch.
				string trackid = (string)dr[trackidcol];
                // A Trackid that is already stored is skipped entirely; its fields are not
                // refreshed from the download.
                Prdtl2 trackidrec = _prdtl2DB.FindPrdtl2(trackid);
                if (trackidrec == null)
                {
                    string productid = (string)dr[productcol];
                    // Rows with a null or empty Product value are skipped without any error
                    // message.
                    if (productid != null && productid.Length > 0)
                    {
						// Find the product ID
						Product product = _productRep.FindProduct(productid);
						// A product id that is unknown locally also skips the row silently, so the
						// product list must be loaded before inventory for those rows to appear.
						if (product != null)
						{
							trackidrec = new Prdtl2();
							try
							{
								// ProductId is the local Product key, while ServerProductId keeps
								// the id string sent by the server; the query methods filter and
								// sort on the server id.
								trackidrec.ProductId = product.Id;
								trackidrec.Trackid = trackid;
								trackidrec.ServerProductId = productid;
								// Each direct cast throws when the cell holds DBNull or a value of
								// another type. The catch below then skips only this row.
								trackidrec.Pltno = (string)dr[pltnocol];
								trackidrec.Pltnme = (string)dr[pltnmecol];
								trackidrec.ServerSourceId = (string)dr[sourcecol];
								trackidrec.Locseg = (string)dr[locsegcol];
								trackidrec.Upc = (string)dr[upccol];
								DateTime date = (DateTime)dr[plantdatecol];
								// Both dates are turned into text with the "MM/dd/yy" pattern. The
								// slash in that pattern is the current culture's date separator,
								// so the stored text depends on the device culture.
								trackidrec.Plantdate = date.ToString("MM/dd/yy");
								date = (DateTime)dr[selldatecol];
								trackidrec.Selldate = date.ToString("MM/dd/yy");
								// Unboxing needs the cell to hold exactly a double. An int or
								// decimal Forsale value throws InvalidCastException, which the
								// catch turns into a row error.
								trackidrec.Forsale = (double)dr[forsalecol];
								// See if we have this source id?
								Source src = _sourceRep.FindSource(trackidrec.ServerSourceId);
								// Unlike products, a missing source does not skip the row: a new
								// Source is built from the Source and Sname columns and saved at
								// once.
								if (src != null)
								{
									trackidrec.SourceId = src.Id;
								}
								else
								{
									src = new Source();
									src.ServerSourceId = trackidrec.ServerSourceId;
									src.Sname = (string)dr[snamecol];
									// The source is saved right away, outside the batch insert
									// below, so it stays saved even if the batch insert later
									// fails. Rows later in the same table that use this source id
									// find it through FindSource.
									_sourceRep.SaveSource(src);
									// src.Id is read right after SaveSource, so the lot points at
									// the new source only if the save fills in that Id on the
									// object.
									trackidrec.SourceId = src.Id;
								}
							}
							catch (Exception exc)
							{
								// The error is recorded, shown and returned, so DownloadInventory
								// reports it; parsing goes on with the next rows, and the lot that
								// failed is not added.
								_lasterror = "Exception caught while parsing table returned by scan_getlocations: " + exc.Message;
								Acr.UserDialogs.UserDialogs.Instance.Alert(_lasterror, "Error!");
								errmsg = _lasterror;
								continue;
							}
							// The record is added only after every field and the source link have
							// been set without an exception.
							trackidlist.Add(trackidrec);
						}
					}
				}
			}
			// An empty list makes no database call, for example when every Trackid is already
			// stored.
			if (trackidlist.Count > 0)
			{
				// All collected records are written in one InsertAll call wrapped in
				// RunInTransaction, after the loop has finished. Rows read before a failing row
				// are not written one at a time.
				_prdtl2DB.RunInTransaction(() => {
					_prdtl2DB.InsertAll(trackidlist, true);
				});
			}
			NorviRio.cputilities.Log("parselocations - END");
			// Empty on full success. Otherwise it holds the message of the last row that threw,
			// even if earlier rows also failed.
			return errmsg;
        }

		/// <summary>
		/// Writes 21 fixed records with Trackids "00001" to "00021" and sets Forsale to 100 on
		/// each. Each record gets its links the same way: SourceId and ProductId come from
		/// FindSource and FindProduct, and -1 is used when the lookup finds nothing. Unlike
		/// parselocations, it never creates a Source and never checks whether a Trackid is already
		/// stored.
		/// </summary>
		public void CreateDummyData()
		{
			Prdtl2 trackidrec = new Prdtl2();
			trackidrec.Trackid = "00001";
			trackidrec.ServerProductId = "10001A1";
			trackidrec.Pltno = "1000";
			trackidrec.Pltnme = "A Fine Plant";
			trackidrec.ServerSourceId = "Field1";
			trackidrec.Locseg = "Row1";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "01/15/18";
			trackidrec.Selldate = "03/15/18";
			trackidrec.Forsale = 100;
			// Source lookups go by server id, such as "Field1". Without an existing Source row the
			// link becomes -1, not a new source.
			Source src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			// Product lookup also goes by server id, so ProductId is -1 unless a Product with
			// "10001A1" exists locally.
			Product product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			// Each record is saved on its own through SaveElement, outside any transaction, so a
			// failure part-way leaves the earlier records saved.
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			// Records "00001" to "00006" share ServerProductId "10001A1" and differ in
			// ServerSourceId, Locseg and dates, giving GetPrdtl2sForLocation several rows to sort
			// per field.
			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00002";
			trackidrec.ServerProductId = "10001A1";
			trackidrec.Pltno = "1000";
			trackidrec.Pltnme = "A Fine Plant";
			trackidrec.ServerSourceId = "Field1";
			trackidrec.Locseg = "Row2";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "02/15/18";
			trackidrec.Selldate = "04/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00003";
			trackidrec.ServerProductId = "10001A1";
			trackidrec.Pltno = "1000";
			trackidrec.Pltnme = "A Fine Plant";
			trackidrec.ServerSourceId = "Field2";
			trackidrec.Locseg = "Row4";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "04/15/18";
			trackidrec.Selldate = "06/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00004";
			trackidrec.ServerProductId = "10001A1";
			trackidrec.Pltno = "1000";
			trackidrec.Pltnme = "A Fine Plant";
			trackidrec.ServerSourceId = "Field2";
			trackidrec.Locseg = "Row1";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "01/15/18";
			trackidrec.Selldate = "03/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00005";
			trackidrec.ServerProductId = "10001A1";
			trackidrec.Pltno = "1000";
			trackidrec.Pltnme = "A Fine Plant";
			trackidrec.ServerSourceId = "Field2";
			trackidrec.Locseg = "Row2";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "02/15/18";
			trackidrec.Selldate = "04/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00006";
			trackidrec.ServerProductId = "10001A1";
			trackidrec.Pltno = "1000";
			trackidrec.Pltnme = "A Fine Plant";
			trackidrec.ServerSourceId = "Field7";
			trackidrec.Locseg = "Row3";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "03/15/18";
			trackidrec.Selldate = "05/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			// Records "00007" to "00009" use ServerProductId "10001A2" with the same Pltno and
			// Pltnme, so GetAllPrdtl2s keeps them together by name.
			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00007";
			trackidrec.ServerProductId = "10001A2";
			trackidrec.Pltno = "1000";
			trackidrec.Pltnme = "A Fine Plant";
			trackidrec.ServerSourceId = "Field3";
			trackidrec.Locseg = "Row1";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "01/15/18";
			trackidrec.Selldate = "03/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00008";
			trackidrec.ServerProductId = "10001A2";
			trackidrec.Pltno = "1000";
			trackidrec.Pltnme = "A Fine Plant";
			trackidrec.ServerSourceId = "Field4";
			trackidrec.Locseg = "Row2";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "02/15/18";
			trackidrec.Selldate = "04/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00009";
			trackidrec.ServerProductId = "10001A2";
			trackidrec.Pltno = "1000";
			trackidrec.Pltnme = "A Fine Plant";
			trackidrec.ServerSourceId = "Field4";
			trackidrec.Locseg = "Row7";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "03/15/18";
			trackidrec.Selldate = "05/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			// Records "00010" to "00012" use "10001B1"; "00010" and "00011" return to "Field1",
			// adding to the rows from the first block at that source.
			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00010";
			trackidrec.ServerProductId = "10001B1";
			trackidrec.Pltno = "1000";
			trackidrec.Pltnme = "A Fine Plant";
			trackidrec.ServerSourceId = "Field1";
			trackidrec.Locseg = "Row5";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "01/15/18";
			trackidrec.Selldate = "03/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00011";
			trackidrec.ServerProductId = "10001B1";
			trackidrec.Pltno = "1000";
			trackidrec.Pltnme = "A Fine Plant";
			trackidrec.ServerSourceId = "Field1";
			trackidrec.Locseg = "Row6";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "02/15/18";
			trackidrec.Selldate = "04/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00012";
			trackidrec.ServerProductId = "10001B1";
			trackidrec.Pltno = "1000";
			trackidrec.Pltnme = "A Fine Plant";
			trackidrec.ServerSourceId = "Field5";
			trackidrec.Locseg = "Row6";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "03/15/18";
			trackidrec.Selldate = "05/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			// From "00013" on, Pltno and Pltnme change, so name-ordered lists split the sample
			// data into separate plant groups.
			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00013";
			trackidrec.ServerProductId = "10011A1";
			trackidrec.Pltno = "1001";
			trackidrec.Pltnme = "An Almost Fine Plant";
			trackidrec.ServerSourceId = "Field6";
			trackidrec.Locseg = "Row1";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "01/15/18";
			trackidrec.Selldate = "03/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00014";
			trackidrec.ServerProductId = "10011A1";
			trackidrec.Pltno = "1001";
			trackidrec.Pltnme = "An Almost Fine Plant";
			trackidrec.ServerSourceId = "Field6";
			trackidrec.Locseg = "Row3";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "02/15/18";
			trackidrec.Selldate = "04/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00015";
			trackidrec.ServerProductId = "10011A1";
			trackidrec.Pltno = "1001";
			trackidrec.Pltnme = "An Almost Fine Plant";
			trackidrec.ServerSourceId = "Field5";
			trackidrec.Locseg = "Row8";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "03/15/18";
			trackidrec.Selldate = "05/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00016";
			trackidrec.ServerProductId = "10012A1";
			trackidrec.Pltno = "1001";
			trackidrec.Pltnme = "An Almost Fine Plant";
			trackidrec.ServerSourceId = "Field8";
			trackidrec.Locseg = "Row1";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "01/15/18";
			trackidrec.Selldate = "03/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00017";
			trackidrec.ServerProductId = "10012A1";
			trackidrec.Pltno = "1001";
			trackidrec.Pltnme = "An Almost Fine Plant";
			trackidrec.ServerSourceId = "Field8";
			trackidrec.Locseg = "Row2";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "02/15/18";
			trackidrec.Selldate = "04/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00018";
			trackidrec.ServerProductId = "10012A1";
			trackidrec.Pltno = "1001";
			trackidrec.Pltnme = "An Almost Fine Plant";
			trackidrec.ServerSourceId = "Field9";
			trackidrec.Locseg = "Row9";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "03/15/18";
			trackidrec.Selldate = "05/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			// Records "00019" and "00020" share ServerSourceId, Locseg and ServerProductId and
			// differ only in their dates, so the Selldate text decides their order in location
			// lists.
			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00019";
			trackidrec.ServerProductId = "10032B2";
			trackidrec.Pltno = "1003";
			trackidrec.Pltnme = "A Not So Fine Plant";
			trackidrec.ServerSourceId = "Field10";
			trackidrec.Locseg = "Row1";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "01/15/18";
			trackidrec.Selldate = "03/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00020";
			trackidrec.ServerProductId = "10032B2";
			trackidrec.Pltno = "1003";
			trackidrec.Pltnme = "A Not So Fine Plant";
			trackidrec.ServerSourceId = "Field10";
			trackidrec.Locseg = "Row1";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "02/15/18";
			trackidrec.Selldate = "04/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);

			trackidrec = new Prdtl2();
			trackidrec.Trackid = "00021";
			trackidrec.ServerProductId = "10032B2";
			trackidrec.Pltno = "1003";
			trackidrec.Pltnme = "A Not So Fine Plant";
			trackidrec.ServerSourceId = "Field11";
			trackidrec.Locseg = "Row1";
			trackidrec.Upc = "100";
			trackidrec.Plantdate = "03/15/18";
			trackidrec.Selldate = "05/15/18";
			trackidrec.Forsale = 100;
			src = _sourceRep.FindSource(trackidrec.ServerSourceId);
			if (src != null)
			{
				trackidrec.SourceId = src.Id;
			}
			else
			{
				trackidrec.SourceId = -1;
			}
			product = _productRep.FindProduct(trackidrec.ServerProductId);
			if (product != null)
			{
				trackidrec.ProductId = product.Id;
			}
			else
			{
				trackidrec.ProductId = -1;
			}
			// The last record uses "Field11", which appears only here, so a location query for it
			// returns a single row.
			_prdtl2DB.SaveElement<Prdtl2>(trackidrec);
		}
    }
}
