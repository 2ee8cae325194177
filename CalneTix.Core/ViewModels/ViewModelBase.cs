/*
 * Base class for view models that raises PropertyChanged from each property setter and holds
 * shared busy, search and paging state for separate arrival and departure lists. Setters assign
 * and notify without comparing, so writing an unchanged value still raises the event.
 */
using System;
using System.ComponentModel;

namespace CalneTix.Core.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Derived classes can override this to react to any change. Each setter passes a string
        /// literal, so renaming a property means updating its literal too.
        /// </summary>
        protected virtual void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Optional callback in addition to PropertyChanged. IsBusy invokes it with the new value
        /// after raising the event, so both listeners see the same state.
        /// </summary>
        public Action<bool> IsBusyChanged { get; set; }
        private bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { isBusy = value; OnPropertyChanged("IsBusy"); if (IsBusyChanged != null) IsBusyChanged(isBusy); }
        }

        private bool searchModeEnabled = false;
        public bool SearchModeEnabled
        {
            get { return searchModeEnabled; }
            set { searchModeEnabled = value; OnPropertyChanged("SearchModeEnabled"); }
        }
        
        /// <summary>
        /// Can load more arrivals
        /// </summary>
        private bool canLoadMoreArrivals = false;
        /// <summary>
        /// Paging values start at false and 0. Nothing in this class links CanLoadMore to PageIndex
        /// and TotalPages, so derived classes must keep them consistent.
        /// </summary>
        public bool CanLoadMoreArrivals
        {
            get { return canLoadMoreArrivals; }
            set { canLoadMoreArrivals = value; OnPropertyChanged("CanLoadMoreArrivals"); }
        }

        /// <summary>
        /// PageIndex of the current arrivals
        /// </summary>
        private int pageIndexArrivals = 0;
        public int PageIndexArrivals
        {
            get { return pageIndexArrivals; }
            set { pageIndexArrivals = value; OnPropertyChanged("PageIndexArrivals"); }
        }

        /// <summary>
        /// Total pages if pagination for the arrivals
        /// </summary>
        private int totalPagesArrivals = 0;
        public int TotalPagesArrivals
        {
            get { return totalPagesArrivals; }
            set { totalPagesArrivals = value; OnPropertyChanged("TotalPagesArrivals"); }
        }

        /// <summary>
        /// Can load more departures
        /// </summary>
        private bool canLoadMoreDepartures = false;
        /// <summary>
        /// Departure paging mirrors the arrival values but is stored separately, so each list pages
        /// independently.
        /// </summary>
        public bool CanLoadMoreDepartures
        {
            get { return canLoadMoreDepartures; }
            set { canLoadMoreDepartures = value; OnPropertyChanged("CanLoadMoreDepartures"); }
        }

        /// <summary>
        /// PageIndex of the current departures
        /// </summary>
        private int pageIndexDepartures = 0;
        public int PageIndexDepartures
        {
            get { return pageIndexDepartures; }
            set { pageIndexDepartures = value; OnPropertyChanged("PageIndexDepartures"); }
        }

        /// <summary>
        /// Total pages if pagination for the departures
        /// </summary>
        private int totalPagesDepartures = 0;
        public int TotalPagesDepartures
        {
            get { return totalPagesDepartures; }
            set { totalPagesDepartures = value; OnPropertyChanged("TotalPagesDepartures"); }
        }
    }
}
