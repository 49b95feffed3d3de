// Stand-in for the office server: the commands of one logged-in connection, and the reports
// (shared/server.md) computed from the database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace ScanOrders.Server
{
    sealed class Session
    {
        readonly OfficeServer _server;
        readonly SqliteConnection _db;
        readonly string _user;

        public Session(OfficeServer server, SqliteConnection db, string user)
        {
            _server = server;
            _db = db;
            _user = user;
        }

        public void Handle(List<string> request, OfficeServer.Reply reply)
        {
            var args = request.Skip(1).ToList();
            switch (request[0])
            {
                case "LICENSE":
                    // No device holds a mobile licence here.
                    reply.Int(0);
                    break;
                case "QUERY":
                    Query(args[0], args.Skip(1), reply);
                    break;
                case "SQL":
                    using (var cmd = OfficeServer.Command(_db, OfficeServer.NumberPlaceholders(args[0]), args.Skip(1)))
                        reply.Int(cmd.ExecuteNonQuery());
                    break;
                case "REPORT":
                    var parms = new Dictionary<string, string>();
                    for (int i = 3; i + 1 < args.Count; i += 2)
                        parms[args[i]] = args[i + 1];
                    reply.Text(Report(args[1], parms));
                    break;
                case "SEQKEY":
                    if (Execute("UPDATE seqfile SET lastkey=lastkey+1 WHERE name=$1", args[0]) != 1)
                        reply.Fail("Unknown sequence: " + args[0]);
                    else
                        reply.String(Convert.ToString(OfficeServer.Scalar(_db, "SELECT lastkey FROM seqfile WHERE name=$1", args[0])));
                    break;
                case "PROCESS":
                    Process(args[0], reply);
                    break;
                default:
                    reply.Fail("Unknown command: " + request[0]);
                    break;
            }
        }

        /// <summary>The query buffer of protocol.md: TEXT as 1, INTEGER as 3, REAL as 5.</summary>
        void Query(string sql, IEnumerable<string> args, OfficeServer.Reply reply)
        {
            using var cmd = OfficeServer.Command(_db, OfficeServer.NumberPlaceholders(sql), args);
            using var reader = cmd.ExecuteReader();
            var rows = ReadAll(reader);
            var types = Enumerable.Range(0, reader.FieldCount).Select(i =>
            {
                string declared = reader.GetDataTypeName(i).ToUpperInvariant();
                object sample = rows.Select(r => r[i]).FirstOrDefault(v => !(v is DBNull));
                if (declared == "INTEGER" || (declared != "TEXT" && sample is long)) return 3;
                if (declared == "REAL" || (declared != "TEXT" && sample is double)) return 5;
                return 1;
            }).ToArray();
            reply.Byte(1);
            reply.Byte(1);
            reply.Short(reader.FieldCount);
            reply.Int(rows.Count);
            foreach (int t in types)
                reply.Short(t == 1 ? 255 : 0);
            foreach (int t in types)
                reply.Byte(t);
            for (int i = 0; i < reader.FieldCount; i++)
                reply.String(reader.GetName(i));
            foreach (var row in rows)
                foreach (var v in row)
                    reply.String(Format(v));
        }

        static string Format(object v)
        {
            return v is DBNull || v == null ? "" : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        List<object[]> Rows(string sql, params object[] args)
        {
            using var cmd = OfficeServer.Command(_db, sql, args);
            using var reader = cmd.ExecuteReader();
            return ReadAll(reader);
        }

        static List<object[]> ReadAll(SqliteDataReader reader)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        int Execute(string sql, params object[] args)
        {
            using var cmd = OfficeServer.Command(_db, sql, args);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>Report text: one header line a table, then the data lines.</summary>
        sealed class ReportText
        {
            readonly StringBuilder _headers = new StringBuilder();
            readonly StringBuilder _data = new StringBuilder();

            public void Table(string name, params string[] fields)
            {
                _headers.Append(name).Append('^').Append(string.Concat(fields.Select(f => f + "^"))).Append('\n');
            }

            public void Row(string table, IEnumerable<object> values)
            {
                _data.Append(table).Append('^');
                foreach (var v in values)
                    _data.Append(Format(v).Replace('^', ' ').Replace('\n', ' ').Replace('\r', ' ')).Append('^');
                _data.Append('\n');
            }

            public void Result(string text)
            {
                Table("results", "Result");
                Row("results", new object[] { text });
            }

            public override string ToString()
            {
                return _headers.ToString() + _data;
            }
        }

        /// <summary>An order's header: number, customer, its name, rep, date wanted, PO number.</summary>
        const string OrderHeader = "SELECT o.orderno, o.shipno, c.name, o.slsno, o.dtewtd, o.pono FROM orders o " +
            "LEFT JOIN customer c ON c.customer=o.shipno WHERE o.orderno=$1";

        string Report(string name, Dictionary<string, string> parms)
        {
            var r = new ReportText();
            string Parm(string key) => parms.TryGetValue(key, out var v) ? v : "";
            string orderno = Parm("ORDERNO");
            bool orderExists = Convert.ToInt32(OfficeServer.Scalar(_db, "SELECT count(*) FROM orders WHERE orderno=$1", orderno)) > 0;
            string orderResult = orderExists ? "Success!" : "Order " + orderno + " not found.";
            string user = Parm("USERNAME").Length > 0 ? Parm("USERNAME") : _user;
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            switch (name)
            {
                case "scan_getrepid":
                    r.Table("repid", "Slsno");
                    foreach (var row in Rows("SELECT slsno FROM users WHERE username=$1 AND slsno IS NOT NULL AND slsno<>''", user))
                        r.Row("repid", row);
                    break;
                case "scan_getproducts":
                    r.Table("prod", "Product", "Pltno", "Pltnme", "ProdDescr", "CatPrc<MONEY>", "Upc", "Volume<INT>",
                        "Volqty1<REAL>", "Volqty2<REAL>", "Volqty3<REAL>", "Volqty4<REAL>", "Volqty5<REAL>", "Volqty6<REAL>",
                        "Volprice1<MONEY>", "Volprice2<MONEY>", "Volprice3<MONEY>", "Volprice4<MONEY>", "Volprice5<MONEY>", "Volprice6<MONEY>", "Left<REAL>");
                    foreach (var row in Rows("SELECT p.product, p.pltno, p.pltnme, p.descr, p.catprc, p.upc, p.volume, " +
                        "p.volqty1, p.volqty2, p.volqty3, p.volqty4, p.volqty5, p.volqty6, " +
                        "p.volprice1, p.volprice2, p.volprice3, p.volprice4, p.volprice5, p.volprice6, " +
                        "(SELECT COALESCE(SUM(i.forsale),0) FROM inventory i WHERE i.product=p.product) FROM products p ORDER BY p.product"))
                        r.Row("prod", row);
                    break;
                case "scan_getlocations":
                    r.Table("list", "Trackid", "Product", "Pltno", "Pltnme", "Source", "Sname", "Locseg", "Upc",
                        "Plantdate<DATE>", "Selldate<DATE>", "Forsale<REAL>");
                    foreach (var row in Rows("SELECT i.trackid, i.product, p.pltno, p.pltnme, i.source, s.sname, i.locseg, i.upc, " +
                        "i.plantdate, i.selldate, i.forsale FROM inventory i JOIN products p ON p.product=i.product " +
                        "JOIN sources s ON s.source=i.source ORDER BY i.trackid"))
                        r.Row("list", row);
                    break;
                case "scan_getordersa":
                    // The customer's orders that no other user has locked, now locked to this user.
                    string free = "FROM orders WHERE shipno=$1 AND (logname IS NULL OR logname='' OR logname=$2)";
                    var ordernos = Rows("SELECT orderno " + free + " ORDER BY orderno", Parm("CUSTOMER"), user).Select(x => (string)x[0]).ToList();
                    Execute("UPDATE orders SET logname=$2, internaldate=$3 " + free.Substring(free.IndexOf("WHERE")), Parm("CUSTOMER"), user, today);
                    r.Result("Success!");
                    r.Table("orderhdr", "Orderno", "Shipno", "Cusnme", "Slsno", "Dtewtd<DATE>", "POnumber");
                    r.Table("pickitems", "Orderno", "Trackid", "Picked<REAL>");
                    r.Table("orderdtl", "Orderno", "Linenumber<INT>", "ServerProductId", "Qty<REAL>", "PrcChg<MONEY>", "PriceOrigin");
                    foreach (string o in ordernos)
                    {
                        foreach (var row in Rows(OrderHeader, o))
                            r.Row("orderhdr", row);
                        foreach (var row in Rows("SELECT orderno, trackid, picked FROM picklist WHERE orderno=$1", o))
                            r.Row("pickitems", row);
                        foreach (var row in Rows("SELECT orderno, linenumber, product, curqty, prcchg, priceorigin FROM ordtl1 WHERE orderno=$1 ORDER BY linenumber", o))
                            r.Row("orderdtl", row);
                    }
                    break;
                case "scan_finishorderh":
                    r.Result(orderResult);
                    break;
                case "scan_finishupdate":
                    if (orderExists)
                    {
                        string wanted = DateTime.ParseExact(Parm("DTEWTD"), "MM/dd/yy", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                        string lockedBy = Parm("LOCK").Length > 0 ? Parm("LOCK") : null;
                        Execute("UPDATE orders SET dtewtd=$1, slsno=$2, pono=$3, logname=$4, internaldate=$5 WHERE orderno=$6",
                            wanted, Parm("SLSNO"), Parm("PONO"), lockedBy, lockedBy == null ? null : today, orderno);
                    }
                    r.Result(orderResult);
                    break;
                case "scan_deleteordtl1a":
                    Execute("DELETE FROM ordtl1 WHERE orderno=$1", orderno);
                    r.Result(orderResult);
                    break;
                case "scan_finishordtl1a":
                    Execute("UPDATE orders SET totqty=(SELECT COALESCE(SUM(curqty),0) FROM ordtl1 WHERE orderno=$1) WHERE orderno=$1", orderno);
                    r.Result(orderResult);
                    break;
                default:
                    return "ERROR: unknown report " + name + "\n";
            }
            return r.ToString();
        }

        /// <summary>
        /// The print program: the report runner writes the order to DIR/printed/N.txt and answers
        /// 2018; any other program is not there.
        /// </summary>
        void Process(string commandLine, OfficeServer.Reply reply)
        {
            string program = commandLine.Split(' ')[0];
            int status = -1;
            string stdout;
            if (!program.EndsWith("ReportRunner.exe", StringComparison.OrdinalIgnoreCase))
                stdout = program + ": No such file or directory";
            else
            {
                string orderno = Regex.Match(commandLine, @"-parameters=ORDERNO=(\S+)").Groups[1].Value;
                var header = Rows(OrderHeader, orderno);
                if (header.Count == 0)
                    stdout = "Order " + orderno + " not found.";
                else
                {
                    var text = new StringBuilder();
                    text.AppendLine("Order " + string.Join(" | ", header[0].Select(Format)));
                    foreach (var row in Rows("SELECT linenumber, product, curqty, prcchg, trackno1, trackno1qty, trackno2, trackno2qty, " +
                        "trackno3, trackno3qty FROM ordtl1 WHERE orderno=$1 ORDER BY linenumber", orderno))
                        text.AppendLine("  " + string.Join(" | ", row.Select(Format)));
                    string dir = Path.Combine(_server.DataDir, "printed");
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(Path.Combine(dir, orderno + ".txt"), text.ToString());
                    status = 2018;
                    stdout = "Printed order " + orderno + ".";
                }
            }
            reply.Int(status);
            reply.String(stdout);
            reply.String("");
        }
    }
}
