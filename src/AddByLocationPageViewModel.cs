/*
 * Lets the user pick a location by typing a prefix of its ServerSourceId and then lists that
 * location's lots, narrowed by a plant-name prefix. Typing into FilterSourceString narrows
 * FilteredSourceList. Setting ServerSourceId looks up the source and, when it changes,
 * LoadProducts fills _allprdtl2vms and _filterlist. Prdtl2s returns either the full collection or
 * a refilled filtered one. _filtersourcestring is shared: both setters write it and LoadProducts
 * reads it, while _loadedsource stops the same string from being loaded twice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ScanOrders {
    public class AddByLocationPageViewModel : INotifyPropertyChanged {
        PlantsLib.Orderh _orderh;
        PlantsLib.Source _source;
        /// <summary>
        /// Holds either the typed prefix or the value last given to ServerSourceId, whichever was
        /// set last.
        /// </summary>
        string _filtersourcestring;       
        /// <summary>
        /// Holds the string whose lots are currently loaded; it starts as "", so an empty string
        /// never triggers a load.
        /// </summary>
        string _loadedsource;
        string _filternamestring;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        List<PlantsLib.Source> _sourcelist;
        /// <summary>
        /// One collection, cleared and refilled on each Prdtl2s read while a name filter is set, so
        /// the bound view keeps the same instance.
        /// </summary>
        public ObservableCollection<TrackidCellViewModel> _prdtl2vms;
        ObservableCollection<TrackidCellViewModel> _allprdtl2vms { get; set; }
        /// <summary>
        /// Holds the same cell view models as _allprdtl2vms, in the same order, and the name filter
        /// reads from it.
        /// </summary>
        List<TrackidCellViewModel> _filterlist { get; set; }

        /// <summary>
        /// Raises a change without altering the value, so a bound view rereads FilterSourceString.
        /// </summary>
        public void PokeFilterSourceString() {
            OnPropertyChanged("FilterSourceString");
        }

        public string ServerSourceId {
            get { if (_source == null) return "";return _source.ServerSourceId; }
            // The value is stored even when no source matches; an unknown id clears _source, but
            // the earlier lots stay in the collections.
            set {
                _filtersourcestring = value;
                if (String.IsNullOrEmpty(_filtersourcestring)) {
                    OnPropertyChanged("Prdtl2s");
                    return;
                }
                var src = CPGlobals.PlantsLib.SourceRepository.FindSource(value);
                if (src == null) {
                    _source = null;
                    OnPropertyChanged("Prdtl2s");
                    return;
                } else { 
                    // Only a different source object reloads, so entering the current source's id
                    // again does nothing.
                    if (src != _source) {
                        _source = src;
                        // LoadProducts starts here, on the main thread, and is not awaited; it reads
                        // the lots on a worker thread, so the setter returns before they are loaded.
                        LoadProducts();
                    }
                }
            }
        }

        async Task<int> LoadProducts() {
            if (_filtersourcestring == _loadedsource) return 0;
            // Both lists are cleared before the work starts, so a cancelled load leaves them
            // empty.
            _allprdtl2vms.Clear();
            _filterlist.Clear();
            if (_filtersourcestring.Length == 0) return 0;
            bool cancelled = false;

            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Loading...",
               () => {
                   cancelled = true;
               }
              )) {
                // After the await, execution resumes on the captured context, so the collection
                // adds below run there.
                var prdtl2s = await Task.Run(() => { return CPGlobals.PlantsLib.Prdtl2Repository.GetPrdtl2sForLocation(_filtersourcestring); });
                // On cancel, _loadedsource is left unchanged, so setting the same id again retries
                // the load; the using block still closes the dialog.
                if (cancelled) return 0;

                if (prdtl2s == null || prdtl2s.Count <= 20) _filternamestring = "";

                foreach (var x in prdtl2s) {
                    // Each lot is wrapped once, and the same cell object goes into both lists.
                    TrackidCellViewModel cv = new TrackidCellViewModel(x);
                    _allprdtl2vms.Add(cv);
                    _filterlist.Add(cv);
                }
                _loadedsource = _filtersourcestring;
                _filternamestring = "";
                OnPropertyChanged("FilterSourceString");
                OnPropertyChanged("FilterNameString");
                OnPropertyChanged("ShowPrdtl2Filter");
                OnPropertyChanged("Prdtl2s");
            }
            return 0;
        }

        public PlantsLib.Source Source {
            get { return _source; }
        }

        public List<PlantsLib.Source> SourceList {
            get {
                if (_sourcelist == null)
                    _sourcelist = CPGlobals.PlantsLib.SourceRepository.GetAllSources().OrderBy(x => x.SourceDescr).ToList();
                return _sourcelist;
            }
        }
        public string FilterSourceString {
            get { return _filtersourcestring; }
            set {
                if (_filtersourcestring != value) {
                    _filtersourcestring = value;
                    OnPropertyChanged("FilteredSourceList");
                }
            }
        }

        /// <summary>
        /// Matches on a case-insensitive ServerSourceId prefix, so "ab" keeps "AB12"; an empty
        /// filter returns _sourcelist itself.
        /// </summary>
        public List<PlantsLib.Source> FilteredSourceList {
            get {
                if (_filtersourcestring == null || _filtersourcestring.Length == 0)
                    return _sourcelist;
                else
                    return _sourcelist.Where(i => i.ServerSourceId.StartsWith(_filtersourcestring, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }
        public string FilterNameString {
            get { return _filternamestring; }
            set {
                if (_filternamestring != value) {
                    _filternamestring = value;
                    OnPropertyChanged("Prdtl2s");
                }
            }
        }

        public ObservableCollection<TrackidCellViewModel> Prdtl2s {
            get {
                if (_filternamestring == null || _filternamestring.Length == 0)  return _allprdtl2vms;
                _prdtl2vms.Clear();
                // Each read rebuilds the list: with the filter "ro", a cell whose Pltnme is "Rose"
                // is kept.
                foreach (var v in _filterlist.Where(i => i.Pltnme.StartsWith(_filternamestring, StringComparison.OrdinalIgnoreCase)).ToList()) {
                    _prdtl2vms.Add(v);
                }
                return _prdtl2vms;
            }
        }

        public bool ShowPrdtl2Filter {
            // The name filter box is shown only above 20 lots, so exactly 20 gives false.
            get { if (_allprdtl2vms.Count > 20) return true; return false; }
        }

        public AddByLocationPageViewModel(PlantsLib.Orderh ord) {
            _orderh = ord;
            // The collections are created before any binding reads Prdtl2s or ShowPrdtl2Filter,
            // since both getters use them without null checks.
            _filterlist = new List<TrackidCellViewModel>();
            _allprdtl2vms = new ObservableCollection<TrackidCellViewModel>();
            _prdtl2vms = new ObservableCollection<TrackidCellViewModel>();
            _sourcelist = CPGlobals.PlantsLib.SourceRepository.GetAllSources().OrderBy(x => x.SourceDescr).ToList();
            _filtersourcestring = "";
            _loadedsource = "";
        }
    }
}
