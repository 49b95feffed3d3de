/*
 * Order header row kept in SQLite, linked to a customer through CustId. Slsno, Dtewtd and POnumber
 * each sit beside a Server-prefixed copy of the same value, so the local and server versions can
 * be held apart. Uploaded is a local flag, and the constructor runs Clear so every string starts
 * empty rather than null.
 */
using System;
using SQLite;

namespace ScanOrders.PlantsLib
{
    public class Orderh: IHasId
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public string Orderno { get; set; }
        public int CustId { get; set; }
        public string Shipno { get; set; }
        public string Cusnme { get; set; }
        public string Slsno { get; set; }
        public DateTime Dtewtd { get; set; }

        public string POnumber { get; set; }

        public string ServerSlsno { get; set; }
        public DateTime ServerDtewtd { get; set; }
        public string ServerPOnumber { get; set; }

        // app-level properties
        public bool Uploaded { get; set; }

        public Orderh()
        {
            this.Clear();
        }

        public void Clear()
        {
            Orderno = "";
            CustId = 0;
            Shipno = "";
            Cusnme = "";
            Slsno = "";
            // A new order dates itself today at midnight. ServerDtewtd starts at
            // DateTime.MinValue, so the two dates differ until a server value is assigned.
            Dtewtd = DateTime.Today;
            this.Uploaded = false;
            POnumber = "";

            ServerSlsno = "";
            ServerDtewtd = DateTime.MinValue;
            ServerPOnumber = "";
        }
    }
}
