/*
 * Defines bindable flight-list row items and named groups of them, both implementing
 * INotifyPropertyChanged. Only Pinned, NotificationStatus, Name and FlightItems raise
 * notifications; setting Pinned also rewrites NotificationStatus, so one assignment fires two
 * events, NotificationStatus first, then Pinned.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System;

namespace CalneTix.Core
{
	public class ListItem : INotifyPropertyChanged
	{
		protected virtual void OnPropertyChanged(string propName)
		{
			// Copying the handler to a local before the null check keeps a handler removed by
			// another thread from causing a null call between check and invoke.
			var changed = this.PropertyChanged;
			if (changed == null)
				return;

			changed.Invoke(this, new PropertyChangedEventArgs(propName));

		}

		private bool pinned;

		public bool Pinned
		{
			get { return pinned; }
			set
			{ 
				pinned = value;
                // True maps to Observing and false to Unselected, overwriting any status set
                // earlier.
                if (pinned) {
                    NotificationStatus = (int)NotificationStatuses.Observing;
                } else {
                    NotificationStatus = (int)NotificationStatuses.Unselected;
                }


                OnPropertyChanged ("Pinned");
			}
		}

        private int notificationStatus;
        public int NotificationStatus {
            get { return notificationStatus; }
            set {
                notificationStatus = value;
                OnPropertyChanged("NotificationStatus");
            }
        }

		/// <summary>
		/// These auto-properties raise no notification, so bound views won't refresh when they
		/// change.
		/// </summary>
		public int Index { get; set; }
		public long FlightId { get; set; }
		public string FlightTime { get; set; }
		public string City { get; set; }
		public string AirlineFlightNumber { get; set; }
		public string Airline { get; set; }
		public string FlightNumber { get; set; }
		public string Terminal { get; set; }
		public string TerminalStatus { get; set; }
		public Uri ImageAirlineUrl { get; set; }
		public int RowType { get; set; }
		public string DateString { get; set; }
		public string HeaderDescription { get; set; }
		public bool VisibilityHeader { get; set; }
		public bool VisibilityFlight { get; set; }
		public int FlightType { get; set; }
		public DateTime ExactDateTime { get; set; }
        public bool IsNewVersion { get; set; }
        public int Version { get; set; }

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;		
	}
	public class TableItemGroup : INotifyPropertyChanged
	{
		/// <summary>
		/// Backing for Name; assigning it directly skips the notification the Name setter raises.
		/// </summary>
		private string name { get; set; }

		public string Name
		{
			get { return name; }
			set { name = value; OnPropertyChanged("Name"); }
		}

		private ObservableCollection<ListItem> flightItems;

		public ObservableCollection<ListItem> FlightItems
		{
			get { return flightItems; }
			// Fires only when the whole collection is replaced; item additions and removals are
			// reported by the ObservableCollection itself.
			set { flightItems = value; OnPropertyChanged("FlightItems"); }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propName)
		{
			var changed = this.PropertyChanged;
			if (changed == null)
				return;

			changed.Invoke(this, new PropertyChangedEventArgs(propName));
		}
	}
}
