/*
 * View model for one stock lot cell. The constructor loads the lot's product and the active
 * order's pick of that trackid, then shows the quantity as text. The entry is coloured by focus
 * and by whether a quantity is saved. SaveIt parses the edited text and hands the number to the
 * order-line repository, which returns the line that is then priced. _savedqty holds the last
 * stored quantity, so an unchanged value is not saved again.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using ScanOrders.PlantsLib;
using Xamarin.Forms;

namespace ScanOrders
{
    /// <summary>
    /// One stock lot (trackid) on AddByLocationPage, with the quantity picked of it for the
    /// active order.
    /// </summary>
    public class TrackidCellViewModel : INotifyPropertyChanged
    {
        Prdtl2 _prdtl2;
        Product _product;
        /// <summary>
        /// Text as typed; it need not be a number until SaveIt parses it.
        /// </summary>
        string _qtystr;
        /// <summary>
        /// Quantity last stored for this trackid, 0 when there is none; SaveIt compares against it
        /// and the colour turns green when it is non-zero.
        /// </summary>
        double _savedqty;
        bool _isfocused;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public TrackidCellViewModel(Prdtl2 prdtl2)
        {
            _prdtl2 = prdtl2;
            _product = CPGlobals.PlantsLib.ProductRepository.GetProduct(prdtl2.ProductId);
            // The pick is read only once, here. A cell built before the active order changes keeps
            // showing the old order's quantity.
            PicklistItem pick = CPGlobals.PlantsLib.PicklistItemRepository.FindPicklistItem(CPGlobals.ActiveOrderId, prdtl2.Trackid);
            _savedqty = pick == null ? 0 : pick.Picked;
            // A zero quantity shows as an empty box rather than 0. Invariant culture writes 2.5 as
            // "2.5" whatever the device locale.
            _qtystr = _savedqty == 0 ? "" : _savedqty.ToString(CultureInfo.InvariantCulture);
        }

        public string Pltnme => _prdtl2.Pltnme;
        public string ProdDescr => _product == null ? "" : _product.ProdDescr;
        public double CatPrc => _product == null ? 0 : _product.CatPrc;
        public double Forsale => _prdtl2.Forsale;
        public string Plantdate => _prdtl2.Plantdate;
        public string Selldate => _prdtl2.Selldate;

        public string QtyStr
        {
            get { return _qtystr; }
            set
            {
                if (_qtystr != value)
                {
                    _qtystr = value;
                    OnPropertyChanged("QtyStr");
                }
            }
        }

        public bool IsFocused
        {
            get { return _isfocused; }
            set
            {
                _isfocused = value;
                OnPropertyChanged("IsFocused");
                // EntryBackgroundColor depends on focus, so its change is raised as well.
                OnPropertyChanged("EntryBackgroundColor");
            }
        }

        /// <summary>
        /// Yellow while being edited, green once a quantity is picked, else the entry blue.
        /// </summary>
        public Color EntryBackgroundColor
        {
            get
            {
                if (_isfocused)
                    return Color.LightYellow;
                return _savedqty != 0 ? Color.LightGreen : Color.FromHex("#DAF5FF");
            }
        }

        /// <summary>
        /// Records a changed quantity in the active order and prices its line; text that is not a
        /// number changes nothing.
        /// </summary>
        public void SaveIt()
        {
            double qty;
            // Invariant culture: "2.5" parses, but "2,5" and an empty box fail and return, so
            // clearing the box leaves the saved quantity as it was. Typing 5 over a saved 5 also
            // returns, with no save and no beep.
            if (!double.TryParse(_qtystr, NumberStyles.Float, CultureInfo.InvariantCulture, out qty) || qty == _savedqty)
                return;

            Ordtl1 line = CPGlobals.PlantsLib.Ordtl1Repository.AddOrUpdateOrderItem(CPGlobals.ActiveOrderId, _prdtl2, qty);
            // When no line comes back, pricing is skipped, but the new quantity is still recorded
            // below as saved.
            if (line != null)
                CPGlobals.PlantsLib.Ordtl1Repository.CalcPrice(ref line);
            // Set after the save, so the colour turns green for any non-zero quantity and back to
            // blue for 0.
            _savedqty = qty;
            OnPropertyChanged("EntryBackgroundColor");
            CPGlobals.Beep();
        }
    }
}
