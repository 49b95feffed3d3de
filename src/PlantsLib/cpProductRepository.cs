/*
 * Manages the local product catalog: it downloads products from a server report, stores the new
 * ones along with their plants, answers product lookups and prices order lines. DownloadProducts
 * runs the report and hands the prod table to parseproducts. It turns every failure into a logged
 * message, an alert, LastError and a TimeSpan.Zero result. parseproducts checks all twenty
 * expected columns and builds Product and Plant objects only from rows whose product id is not yet
 * stored, then saves them. CalcPrice picks a catalog or volume price using one of three quantity
 * banding schemes, chosen by CPGlobals.Settings.VolumeType.
 */
using System;
using System.Data;
using System.Collections.Generic;
using SQLite;
using System.Linq;
using System.Linq.Expressions;

namespace ScanOrders.PlantsLib
{
    public class cpProductRepository : IProductRepository
    {
        ProductDatabase _productDB;
        /// <summary>
        /// _plantRep receives the plants built during parseproducts; CreateDummyData goes through
        /// CPGlobals.PlantsLib.PlantRepository instead.
        /// </summary>
        IPlantRepository _plantRep;
        CPSettings _settings;

        /// <summary>
        /// Holds the message of the last failed download. Only Clear resets it, so a later
        /// successful download leaves the old message in place.
        /// </summary>
        private string _lasterror = "";
        public string LastError { get { return _lasterror; } }

        public cpProductRepository(CPSettings settings, IPlantRepository plantRepository)
        {
            _settings = settings;
            // As in the plant repository, the folder comes from
            // CPGlobals.Settings.DatabaseLocation; the settings argument supplies only the
            // username for downloads.
            _productDB = new ProductDatabase(CPGlobals.Settings.DatabaseLocation);
            _plantRep = plantRepository;
        }

        public void Clear()
        {
            _productDB.Clear();
            _lasterror = "";
        }

        public int Count()
        {
            return _productDB.Count<Product>();
        }

        public Product GetProduct(int pid)
        {
            return _productDB.GetProduct(pid);
        }

        public Product FindProduct(string product)
        {
            return _productDB.FindProduct(product);
        }

        public Product FindUpc(string upc)
        {
            return _productDB.FindUpc(upc);
        }

        public List<Product> GetAllProducts()
        {
            // The cast requires GetElements to return a List<Product>; the copy is then sorted by
            // Pltnme.
            var list = (List<Product>)_productDB.GetElements<Product>();
            var reslist = list.OrderBy(x => x.Pltnme).ToList();
            return reslist;
        }

        public List<Product> GetProductsForPltno(string pltno)
        {           
            var prodlist = _productDB.GetProductsForPltno(pltno);
            // The database query already sorts by Pltnme, and OrderBy is stable, so this second
            // sort keeps the same order.
            return prodlist.OrderBy(x => x.Pltnme).ToList();;
        }

        public List<Product> GetFilteredProducts(string prod)
        {
            var prodlist = _productDB.GetFilteredProducts(prod);
            return prodlist.OrderBy(x => x.Pltnme).ToList();
        }

        /// <summary>
        /// Scheme 0: each level's quantity is the top of its band, and the band starts one above
        /// the previous level's quantity. With level quantities 4, 9 and 19, the bands are 1-4, 5-9
        /// and 10-19.
        /// </summary>
        private void GetVolType0(int i, Product p, ref int bottom, ref int top)
        {
            if (i == 1)
                bottom = 1;
            else
                bottom = p.GetQtyForVolumeLevel(i - 1) + 1;

            top = p.GetQtyForVolumeLevel(i);
        }

        /// <summary>
        /// Scheme 1: each level's quantity starts the next band, so a band ends one below its own
        /// level quantity. With level quantities 5, 10 and 20, the bands are 1-4, 5-9 and 10-19.
        /// </summary>
        private void GetVolType1(int i, Product p, ref int bottom, ref int top)
        {
            if (i == 1)
                bottom = 1;
            else
                bottom = p.GetQtyForVolumeLevel(i - 1);

            top = p.GetQtyForVolumeLevel(i) - 1;
        }

        /// <summary>
        /// Scheme 2: a band starts at its own level quantity and ends one below the next level's
        /// quantity. Level 6, or a next quantity of 1 or less, makes the band open-ended at
        /// 999999999. With quantities 1, 10, 25 and 0, the bands are 1-9, 10-24 and 25 upward.
        /// </summary>
        private void GetVolType2(int i, Product p, ref int bottom, ref int top)
        {
            bottom = p.GetQtyForVolumeLevel(i);

            if (i <= 6)
                top = p.GetQtyForVolumeLevel(i + 1) - 1;

            // When CalcPrice calls this, i never exceeds 6, so top always comes from the line
            // above before this check.
            if (i > 6 || top <= 0)
                top = 999999999;
        }

        public void CalcPrice(ref Ordtl1 lineitem)
        {
            // The line's ProductId must name a stored product, because the price fields below read
            // prod directly.
            Product prod = _productDB.GetProduct(lineitem.ProductId);

            int qty = Convert.ToInt32(lineitem.Qty);

            lineitem.PrcChg = prod.CatPrc;
            lineitem.PriceOrigin = "c"; // default to the basic catalog price

            if (qty == 0) // no reason to calc cost if qty is 0, we still an order line but not order it
                return;

            int voltype = CPGlobals.Settings.VolumeType; // 0=1-4, 1=2-5, 2=first till left with fact of zero

            if (prod.Volume)
            {
                // Zero has already returned above, so this only turns a negative quantity into 1,
                // which is then matched like an order of one.
                if (qty <= 0)
                    qty = 1;

                // Levels are tried in order from 1 to 6, and the first band containing qty wins.
                // Example with scheme 0 and level quantities 4 and 9: qty 6 misses 1-4, falls in
                // 5-9, and takes the level 2 price with origin 'v'.
                for (int i = 1; i <= 6; i++)
                {
                    int bottom = 0;
                    int top = 0;

                    // A VolumeType other than 0, 1 or 2 leaves bottom and top at 0, so no band can
                    // hold the positive qty and the catalog price stays.
                    if (voltype == 0)
                        GetVolType0(i, prod, ref bottom, ref top);
                    else if (voltype == 1)
                        GetVolType1(i, prod, ref bottom, ref top);
                    else if (voltype == 2)
                        GetVolType2(i, prod, ref bottom, ref top);

                    // Below the first band or above the sixth, the search stops early and the
                    // catalog price stays; e.g. scheme 2 with a level 1 quantity of 10 and a qty
                    // of 3 breaks at level 1.
                    if ((i == 1 && qty < bottom) ||
                        (i == 6 && qty > top))
                        break;

                    if (qty >= bottom && qty <= top)
                    {
                        lineitem.PrcChg = prod.GetPriceForVolumeLevel(i);
                        lineitem.PriceOrigin = "v";
                        return;
                    }
                }
            }
            else
            {
                // Non-volume products get the catalog price again, the same values set as the
                // default above.
                lineitem.PrcChg = prod.CatPrc;
                lineitem.PriceOrigin = "c";
            }
        }

        /// <summary>
        /// Returns only the parse time. TimeSpan.Zero means the download or parse failed, the
        /// user has already been alerted, and LastError holds the reason.
        /// </summary>
        public TimeSpan DownloadProducts()
        {
            NorviRio.cputilities.Log("DownloadProducts - START");
            // The timestamps start as default DateTime values and are filled in only as each stage
            // is reached; they are read only on the success path.
            DateTime t0 = new DateTime();
            DateTime t1 = new DateTime();
            DateTime t2 = new DateTime();
            DateTime t3 = new DateTime();

            try
            {
                Dictionary<string, string> paramDict = new Dictionary<string, string>();

                // These parameters go with the scan_getproducts report request; USERNAME comes
                // from the settings given to the constructor.
                paramDict["CPWRITER"] = "1";
                paramDict["HEADER"] = "yes";
                paramDict["USERNAME"] = _settings.Username;

                t0 = DateTime.Now;
                // Only the report call falls between t0 and t1, so the logged download time
                // excludes parsing and the database writes.
                var result = CPGlobals.CPServer.RunReport("cl","scan_getproducts","", paramDict);
                t1 = DateTime.Now;

                // Each failure path below logs the message, stores it in LastError, shows an alert
                // and returns TimeSpan.Zero before any timing is logged.
                if (result == null)
                {
                    string msg = "DownloadProducts: No result returned from scan_getorders.";
                    if (CPGlobals.CPServer.LastError.Length > 0)
                        msg += ": " + CPGlobals.CPServer.LastError;
                    else
                        msg += ".";                   

                    NorviRio.cputilities.Log(msg);
                    _lasterror = msg;
                    Acr.UserDialogs.UserDialogs.Instance.Alert(msg, "Error!");
                    return TimeSpan.Zero;
                }

                if (result.ErrorMessage.Length > 0)
                {
                    string msg = "DownloadProducts: scan_getproducts returned an error: " + result.ErrorMessage;

                    NorviRio.cputilities.Log(msg);
                    _lasterror = msg;
                    Acr.UserDialogs.UserDialogs.Instance.Alert(msg, "Error!");
                    return TimeSpan.Zero;
                }

                // t2 is taken after the error checks, so the returned parse time covers reading
                // the prod table, building the objects and saving the plants and products.
                t2 = DateTime.Now;

                var productres = result.GetTable("prod");

                // parseproducts reports its own failures as a non-empty string; an empty string
                // means the rows were saved.
                string parseerror = parseproducts(productres);

                t3 = DateTime.Now;

                if (parseerror.Length > 0)
                {
                    string msg = "DownloadProducts: error parsing table returned by scan_getproducts: " + parseerror;
                    NorviRio.cputilities.Log(msg);
                    _lasterror = msg;
                    Acr.UserDialogs.UserDialogs.Instance.Alert(msg, "Error!");
                    return TimeSpan.Zero;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try ends up here and is handled like the other
                // failures, including database errors raised while parseproducts saves rows.
                string msg = "DownloadProducts: scan_getproducts threw an exception: "+ ex.Message;

                NorviRio.cputilities.Log(msg);
                _lasterror = msg;
                Acr.UserDialogs.UserDialogs.Instance.Alert(msg, "Error!");
                return TimeSpan.Zero;
            }

            var tDownload = t1.Subtract(t0);
            var tParse = t3.Subtract(t2);

            NorviRio.cputilities.Log("Product Download time: " + tDownload.ToString());
            NorviRio.cputilities.Log("Product Parse time: " + tParse.ToString());
            NorviRio.cputilities.Log("DownloadProducts - End");

            return tParse;
        }

        /// <summary>
        /// Turns the prod table into stored Product and Plant rows and returns an empty string on
        /// success or an error message otherwise. Missing columns and cast failures inside the row
        /// try are returned as messages before anything is written.
        /// </summary>
        private string parseproducts(NorviRio.CP_RESULT result)
        {
            NorviRio.cputilities.Log("parseproducts - START");
            if (result == null)
            {
                string resmsg = "Error loading scan_getproducts results, result is null";
                NorviRio.cputilities.Log("parseproducts - END");
                return resmsg;
            }

            // Columns are located by field name, so their order in the report does not matter; all
            // twenty lookups must succeed before any row is read.
            var productcol = result.ColumnByFieldname("Product");
            var pltnocol = result.ColumnByFieldname("Pltno");
            var pltnmecol = result.ColumnByFieldname("Pltnme");
            var productdescrcol = result.ColumnByFieldname("ProdDescr");
            var catprccol = result.ColumnByFieldname("CatPrc");
            var upccol = result.ColumnByFieldname("Upc");
            var volumecol = result.ColumnByFieldname("Volume");
            var volqty1col = result.ColumnByFieldname("Volqty1");
            var volqty2col = result.ColumnByFieldname("Volqty2");
            var volqty3col = result.ColumnByFieldname("Volqty3");
            var volqty4col = result.ColumnByFieldname("Volqty4");
            var volqty5col = result.ColumnByFieldname("Volqty5");
            var volqty6col = result.ColumnByFieldname("Volqty6");
            var volprice1col = result.ColumnByFieldname("Volprice1");
            var volprice2col = result.ColumnByFieldname("Volprice2");
            var volprice3col = result.ColumnByFieldname("Volprice3");
            var volprice4col = result.ColumnByFieldname("Volprice4");
            var volprice5col = result.ColumnByFieldname("Volprice5");
            var volprice6col = result.ColumnByFieldname("Volprice6");
            var leftcol = result.ColumnByFieldname("Left");

            if (productcol == null)
                 return "parseproducts: Product column not found in scan_getproducts result.";

            if (pltnocol == null)
                 return "parseproducts: Pltno column not found in scan_getproducts result.";

            if (pltnmecol == null)
                return "parseproducts: Pltnme column not found in scan_getproducts result.";

            if (productdescrcol == null)
                return "parseproducts: ProdDescr column not found in scan_getproducts result.";

            if (catprccol == null)
                return "parseproducts: CatPrc column not found in scan_getproducts result.";

            if (upccol == null)
                return "parseproducts: Upc column not found in scan_getproducts result.";

            if (leftcol == null)
                return "parseproducts: Left column not found in scan_getproducts result.";

            if (volumecol == null)
                return "parseproducts: Volume column not found in scan_getproducts result.";

            if (volqty1col == null)
                return "parseproducts: Volqty1 column not found in scan_getproducts result.";

            if (volqty2col == null)
                return "parseproducts: Volqty2 column not found in scan_getproducts result.";

            if (volqty3col == null)
                return "parseproducts: Volqty3 column not found in scan_getproducts result.";

            if (volqty4col == null)
                return "parseproducts: Volqty4 column not found in scan_getproducts result.";

            if (volqty5col == null)
                return "parseproducts: Volqty5 column not found in scan_getproducts result.";

            if (volqty6col == null)
                return "parseproducts: Volqty6 column not found in scan_getproducts result.";
            if (volprice1col == null)
                return "parseproducts: Volprice1 column not found in scan_getproducts result.";
            if (volprice2col == null)
                return "parseproducts: Volprice2 column not found in scan_getproducts result.";
            if (volprice3col == null)
                return "parseproducts: Volprice3 column not found in scan_getproducts result.";
            if (volprice4col == null)
                return "parseproducts: Volprice4 column not found in scan_getproducts result.";
            if (volprice5col == null)
                return "parseproducts: Volprice5 column not found in scan_getproducts result.";
            if (volprice6col == null)
                return "parseproducts: Volprice6 column not found in scan_getproducts result.";

            List<Product> prodlist = new List<Product>();
            List<Plant> plantlist = new List<Plant>();

            // Rows whose product id is already stored are skipped entirely, so an existing product
            // keeps its old fields even when the server sends new values.
            foreach (DataRow resrow in result.FieldValues.Rows)
            {
                // The id is unboxed straight to string. A DBNull or non-string cell throws here,
                // outside the try below, and the exception reaches DownloadProducts' catch.
                string productid = (string)resrow[productcol];
                // Only the database is searched, not prodlist, so an id repeated within one result
                // is added once for each time it appears.
                Product pr = _productDB.FindProduct(productid);
                if (pr == null)
                {
                    pr = new Product();
                    try
                    {
                        pr.ServerProductId = productid;
                        pr.Pltno = (string)resrow[pltnocol];
                        pr.Pltnme = (string)resrow[pltnmecol];
                        pr.ProdDescr = (string)resrow[productdescrcol];
                        // Each cast unboxes, so the cell must already hold exactly that type: a
                        // double column arriving as decimal, or an int arriving as long, throws
                        // InvalidCastException.
                        pr.CatPrc = (double)resrow[catprccol];
                        pr.Upc = (string)resrow[upccol];
                        // Volume arrives as an integer flag. Convert.ToBoolean makes any nonzero
                        // value true, and a true Volume switches CalcPrice to volume pricing.
                        int vols = (int)resrow[volumecol];
                        pr.Volume = Convert.ToBoolean(vols);
                        pr.Volqty1 = (double)resrow[volqty1col];
                        pr.Volqty2 = (double)resrow[volqty2col];
                        pr.Volqty3 = (double)resrow[volqty3col];
                        pr.Volqty4 = (double)resrow[volqty4col];
                        pr.Volqty5 = (double)resrow[volqty5col];
                        pr.Volqty6 = (double)resrow[volqty6col];
                        pr.Volprice1 = (double)resrow[volprice1col];
                        pr.Volprice2 = (double)resrow[volprice2col];
                        pr.Volprice3 = (double)resrow[volprice3col];
                        pr.Volprice4 = (double)resrow[volprice4col];
                        pr.Volprice5 = (double)resrow[volprice5col];
                        pr.Volprice6 = (double)resrow[volprice6col];
                        pr.Left = (double) resrow[leftcol];
                    }
                    catch (Exception ex)
                    {
                        // Returning here skips both inserts after the loop, so a single bad row
                        // leaves this whole download unsaved.
                        return "Exception caught while parsing scan_getproducts results: " + ex.Message;
                    }

                    prodlist.Add(pr);

                    // One Plant is made for each distinct Pltno among the new products and takes
                    // the name of the first product seen with it; plants already in the database
                    // are not looked up here.
                    Plant pl = plantlist.Find(x => x.Pltno == pr.Pltno);
                    if (pl == null)
                    {
                        pl = new Plant();
                        pl.Pltno = pr.Pltno;
                        pl.Pltnme = pr.Pltnme;
                        plantlist.Add(pl);
                    }
                }
            }

            // Plants are saved first in their own transaction and products afterwards in another,
            // so a failed product insert leaves the new plants stored.
            if (plantlist.Count > 0)
                _plantRep.LoadPlants(plantlist);

            // Empty lists skip the database calls, e.g. when every product in the result was
            // already stored.
            if (prodlist.Count > 0)
            {
                _productDB.RunInTransaction(() =>
                {
                    _productDB.InsertAll(prodlist, true);
                });
            }
            NorviRio.cputilities.Log("parseproducts - END");
            return "";
        }

        /// <summary>
        /// Fills the local tables with sample data: eight plants saved through the global plant
        /// repository and twelve products saved straight to the product database. Each product
        /// points at one of the plants by Pltno, and no volume fields are set here.
        /// </summary>
        public void CreateDummyData()
        {
            Plant p = new Plant();
            p.Pltno = "1000";
            p.Pltnme = "A Fine Plant";
            CPGlobals.PlantsLib.PlantRepository.SavePlant(p);

            p = new Plant();
            p.Pltno = "1001";
            p.Pltnme = "An Almost Fine Plant";
            CPGlobals.PlantsLib.PlantRepository.SavePlant(p);

            p = new Plant();
            p.Pltno = "1003";
            p.Pltnme = "A Not So Fine Plant";
            CPGlobals.PlantsLib.PlantRepository.SavePlant(p);

            p = new Plant();
            p.Pltno = "1200";
            p.Pltnme = "A Mighty Fine Plant";
            CPGlobals.PlantsLib.PlantRepository.SavePlant(p);

            p = new Plant();
            p.Pltno = "2000";
            p.Pltnme = "A Fine Tree";
            CPGlobals.PlantsLib.PlantRepository.SavePlant(p);

            p = new Plant();
            p.Pltno = "2001";
            p.Pltnme = "A Space Odessy";
            CPGlobals.PlantsLib.PlantRepository.SavePlant(p);

            p = new Plant();
            p.Pltno = "3001";
            p.Pltnme = "An Almost Fine Bush";
            CPGlobals.PlantsLib.PlantRepository.SavePlant(p);

            p = new Plant();
            p.Pltno = "3003";
            p.Pltnme = "A Not So Fine Bush";
            CPGlobals.PlantsLib.PlantRepository.SavePlant(p);

            // Each product id begins with the number of the plant it belongs to, e.g. 10001A1
            // under plant 1000, so GetFilteredProducts' prefix match can find a plant's products.
            Product pr = new Product();
            pr.ServerProductId = "10001A1";
            pr.Pltno = "1000";
            pr.Pltnme = "A Fine Plant";
            pr.ProdDescr = "1 A 1";
            pr.CatPrc = 5.00;
            pr.Upc = "91000";
            _productDB.SaveElement(pr);

            pr = new Product();
            pr.ServerProductId = "10001A2";
            pr.Pltno = "1000";
            pr.Pltnme = "A Fine Plant";
            pr.ProdDescr = "1 A 2";
            pr.CatPrc = 6.00;
            pr.Upc = "91001";
            _productDB.SaveElement(pr);

            pr = new Product();
            pr.ServerProductId = "10001B1";
            pr.Pltno = "1000";
            pr.Pltnme = "A Fine Plant";
            pr.ProdDescr = "1 B 1";
            pr.CatPrc = 6.00;
            pr.Upc = "91002";
            _productDB.SaveElement(pr);

            pr = new Product();
            pr.ServerProductId = "10011A1";
            pr.Pltno = "1001";
            pr.Pltnme = "An Almost Fine Plant";
            pr.ProdDescr = "1 A 1";
            pr.CatPrc = 2.00;
            pr.Upc = "91003";
            _productDB.SaveElement(pr);

            pr = new Product();
            pr.ServerProductId = "10012A1";
            pr.Pltno = "1001";
            pr.Pltnme = "An Almost Fine Plant";
            pr.ProdDescr = "2 A 1";
            pr.CatPrc = 7.00;
            pr.Upc = "91004";
            _productDB.SaveElement(pr);

            pr = new Product();
            pr.ServerProductId = "10032B2";
            pr.Pltno = "1003";
            pr.Pltnme = "A Not So Fine Plant";
            pr.ProdDescr = "2 B 2";
            pr.CatPrc = 0.50;
            pr.Upc = "91005";
            _productDB.SaveElement(pr);

            pr = new Product();
            pr.ServerProductId = "12001A1";
            pr.Pltno = "1200";
            pr.Pltnme = "A Mighty Fine Plant";
            pr.ProdDescr = "1 A 1";
            pr.CatPrc = 5.00;
            pr.Upc = "91006";
            _productDB.SaveElement(pr);

            pr = new Product();
            pr.ServerProductId = "12001A2";
            pr.Pltno = "1200";
            pr.Pltnme = "A Mighty Fine Plant";
            pr.ProdDescr = "1 A 2";
            pr.CatPrc = 6.00;
            pr.Upc = "91007";
            _productDB.SaveElement(pr);

            pr = new Product();
            pr.ServerProductId = "20001B1";
            pr.Pltno = "2000";
            pr.Pltnme = "A Fine Tree";
            pr.ProdDescr = "1 B 1";
            pr.CatPrc = 6.00;
            pr.Upc = "91008";
            _productDB.SaveElement(pr);

            pr = new Product();
            pr.ServerProductId = "20011A1";
            pr.Pltno = "2001";
            pr.Pltnme = "A Space Odessy";
            pr.ProdDescr = "1 A 1";
            pr.CatPrc = 2.00;
            pr.Upc = "91009";
            _productDB.SaveElement(pr);

            pr = new Product();
            pr.ServerProductId = "30012A1";
            pr.Pltno = "3001";
            pr.Pltnme = "An Almost Fine Bush";
            pr.ProdDescr = "2 A 1";
            pr.CatPrc = 7.00;
            pr.Upc = "91010";
            _productDB.SaveElement(pr);

            pr = new Product();
            pr.ServerProductId = "30032B2";
            pr.Pltno = "3003";
            pr.Pltnme = "A Not So Fine Bush";
            pr.ProdDescr = "2 B 2";
            pr.CatPrc = 0.50;
            pr.Upc = "91011";
            _productDB.SaveElement(pr);
        }
    }
}
