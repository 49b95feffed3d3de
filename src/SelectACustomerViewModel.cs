using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using ScanOrders.PlantsLib;

namespace ScanOrders
{
    /// <summary>
    /// Customers to pick from. Mode "all" lists every local customer; mode "orders" lists the
    /// customers that have orders on the server, each with the user that holds a lock on one of
    /// them.
    /// </summary>
    public class SelectACustomerViewModel : INotifyPropertyChanged
    {
        List<Customer> _custlist;
        string _filtercuststring = "";

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public SelectACustomerViewModel(string mode)
        {
            if (mode == "orders")
                _custlist = customerswithorders();
            else
                _custlist = CPGlobals.PlantsLib.CustRepository.GetAllCustomers();
        }

        private List<Customer> customerswithorders()
        {
            List<Customer> list = new List<Customer>();
            NorviRio.CP_RESULT r = CPGlobals.CPServer.Query(
                "SELECT `shipno`,MAX(COALESCE(`logname`,'')) FROM `orders` GROUP BY `shipno`");
            if (r == null)
            {
                NorviRio.cputilities.Log(CPGlobals.CPServer.LastError);
                Acr.UserDialogs.UserDialogs.Instance.Alert("Unable to list the customers with orders: " + CPGlobals.CPServer.LastError, "Error!");
                return list;
            }
            foreach (DataRow row in r.FieldValues.Rows)
            {
                // Only customers on the handheld can take their orders.
                Customer c = CPGlobals.PlantsLib.CustRepository.FindCustomer((string)row[0]);
                if (c != null)
                {
                    c.LockedBy = row[1] as string;
                    list.Add(c);
                }
            }
            return list.OrderBy(x => x.Name).ToList();
        }

        public string FilterCustString
        {
            get { return _filtercuststring; }
            set
            {
                if (_filtercuststring != value)
                {
                    _filtercuststring = value;
                    OnPropertyChanged("FilterCustString");
                    OnPropertyChanged("FilteredCustList");
                }
            }
        }

        /// <summary>
        /// Customers whose name starts with the filter text, ignoring case.
        /// </summary>
        public List<Customer> FilteredCustList
        {
            get
            {
                if (String.IsNullOrEmpty(_filtercuststring))
                    return _custlist;
                return _custlist.Where(c => c.Name.StartsWith(_filtercuststring, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        public Customer SelectedCustomer { get; set; }
    }
}
