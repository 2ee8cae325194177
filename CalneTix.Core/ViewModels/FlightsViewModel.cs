/*
 * Loads and shapes flight data for the flight screens. Arrival and departure pages and pinned
 * personal flights come from the IWebService and are kept as raw lists in Arrivals, Departures and
 * PersonalFlights. Each refresh or search rebuilds two views per category from those lists: a flat
 * list of date-header and flight rows, and per-day TableItemGroup sections. Every rebuild marks
 * rows as pinned or notified by matching FlightId against PinnedFlights and comparing versions.
 * Pin changes are saved to a JSON file on Phone and to Settings elsewhere. ExecuteSyncInitsCommand
 * must run first, because later methods read PinnedFlights and Airlines.
 */
using CalneTix.Core.AirportHub;
using CalneTix.Core.Helpers;
using CalneTix.Core.Enumeration;
using CalneTix.Core.Interfaces;
using CalneTix.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using ObsaRen.Core.Interfaces;
using System.Threading.Tasks;

namespace CalneTix.Core.ViewModels
{
    public class FlightsViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of flights, airlines, menu HTML and detail data. It is resolved from
        /// ServiceContainer in the constructor and used by every fetching method below.
        /// </summary>
        private IWebService airportHubService;
        /// <summary>
        /// Caches menu HTML per language, so GetMenuData can still publish a menu when the service
        /// returns null or throws.
        /// </summary>
        private IHtmlSaver htmlSaver;
        /// <summary>
        /// Stores the serialized PinnedFlights under the key pinnedFlights, but only when the
        /// platform is Phone. GetPinnedFlights reads the same key back.
        /// </summary>
        private IJsonSaver jsonSaver;
        /// <summary>
        /// Platform tag set once by the constructor. The code compares it ordinally and
        /// case-sensitively against Phone, which picks the pin storage, and IOS, which decides
        /// whether arrival table sections are built. Any other value takes the non-Phone and
        /// non-IOS paths.
        /// </summary>
        public String _currentPlatform;

        /// <summary>
        /// Backing field for IsDataProtectionAccepted. It is written only through that property's
        /// setter, which mirrors each change into Settings.
        /// </summary>
        private bool isDataProtectionAccepted;
        /// <summary>
        /// Raised by the IsDataProtectionAccepted setter with the new value. This also happens when
        /// the assigned value equals the old one, since the setter does no comparison.
        /// </summary>
        public event Action<bool> DataProtectionAccepted;
        /// <summary>
        /// Copies the delegate to a local before the null check. A handler removed between the
        /// check and the call then cannot turn the invocation into a call on null.
        /// </summary>
        protected virtual void InvokeDataProtectionAccepted(bool obj)
        {
            Action<bool> handler = DataProtectionAccepted;
            if (handler != null)
                handler(obj);
        }

        #region Datenschutz

        /// <summary>
        /// The setter runs three steps in this order: notify bindings, persist to Settings, then
        /// raise DataProtectionAccepted, so handlers run after the value is stored. Nothing
        /// compares against the old value, so assigning the same value repeats all three steps.
        /// </summary>
        public bool IsDataProtectionAccepted
        {
            get
            {
                return isDataProtectionAccepted;
            }
            set
            {
                isDataProtectionAccepted = value;
                OnPropertyChanged("IsDataProtectionAccepted");
                Settings.DataProtectionAccepted = isDataProtectionAccepted;
                InvokeDataProtectionAccepted(isDataProtectionAccepted);
            }
        }

        #endregion

        /// <summary>
        /// Each command field starts null and is filled by its property getter on first access.
        /// After that, bindings receive the same RelayCommand instance.
        /// </summary>
        RelayCommand syncInitsCommand;
        RelayCommand loadMoreDeparturesCommand;
        RelayCommand syncDeparturesCommand;
        /// <summary>
        /// Flat departure view: header rows (VisibilityHeader true) interleaved with flight rows,
        /// produced by GenerateGroupedDataDepartures. Refresh, search and load-more clear and
        /// refill this instance in place rather than assigning a new one, so bound views keep the
        /// same collection.
        /// </summary>
        private ObservableCollection<ListItem> groupedDepartures = new ObservableCollection<ListItem>();
        /// <summary>
        /// Sectioned view of the same departures: one TableItemGroup per planned day. Search and
        /// refresh both rebuild it, but load-more does not extend it.
        /// </summary>
        private ObservableCollection<TableItemGroup> tabledItemGroupDepartures = new ObservableCollection<TableItemGroup>();

        RelayCommand loadMoreArrivalsCommand;
        RelayCommand syncArrivalsCommand;
        /// <summary>
        /// Arrival counterpart of groupedDepartures, with the same header and flight row layout.
        /// </summary>
        private ObservableCollection<ListItem> groupedArrivals = new ObservableCollection<ListItem>();
        /// <summary>
        /// Filled only when the platform is IOS. On other platforms the arrival refresh clears it
        /// and leaves it empty.
        /// </summary>
        private ObservableCollection<TableItemGroup> tabledItemGroupArrivals = new ObservableCollection<TableItemGroup>();

        RelayCommand syncPersonalsCommand;
        /// <summary>
        /// Personal rows mix arrivals and departures. The personal generators tell the two apart by
        /// whether Destination is set.
        /// </summary>
        private ObservableCollection<ListItem> groupedPersonal = new ObservableCollection<ListItem>();
        private ObservableCollection<TableItemGroup> tabledItemGroupPersonals = new ObservableCollection<TableItemGroup>();
        
        /// <summary>
        /// Resolves the three services before any other step, then seeds state: empty raw lists,
        /// all NeedsUpdate flags true and CurrentStack 0. Pinned flights and airlines are not
        /// loaded here; ExecuteSyncInitsCommand does that.
        /// </summary>
        public FlightsViewModel(string currentPlatform)
        {
            _currentPlatform = currentPlatform;
           
            airportHubService = ServiceContainer.Resolve<IWebService>();
            htmlSaver = ServiceContainer.Resolve<IHtmlSaver>();
            jsonSaver = ServiceContainer.Resolve<IJsonSaver>();
            GPSEnabled = true;
            Translations = new Dictionary<string, string>();
            // Runs the full setter. It writes the same value back to Settings and raises
            // DataProtectionAccepted while no outside handler can be attached yet.
            IsDataProtectionAccepted = Settings.DataProtectionAccepted;

            // The raw lists start empty rather than null, so the Clear and Add calls in the update
            // methods work before the first sync.
            Arrivals = new List<AirportHubFlightListArrivalData>();
            Departures = new List<AirportHubFlightListDepartureData>();
            PersonalFlights = new List<AirportHubFlightListPersonalData>();
            // All three flags start true. Each Update*Flights method sets its own flag to false
            // before fetching, so a failed fetch also leaves it false.
            NeedsUpdateArrivals = true;
            NeedsUpdateDepartures = true;
            NeedsUpdatePersonal = true;
            CurrentStack = 0;
        }

        public Boolean NeedsUpdateArrivals { get; set; }
        public Boolean NeedsUpdateDepartures { get; set; }
        public Boolean NeedsUpdatePersonal { get; set; }
        public int FlightType { get; set; }

        public int CurrentStack { get; set; }

        public DateTime LastUpdatedArrivals { get; set; }
        public DateTime LastUpdatedDeparted { get; set; }
        public DateTime LastUpdatedPersonal { get; set; }
        public Int64 FlightId { get; set; }
        public bool GPSEnabled { get; set; }
        /// <summary>
        /// Set to false when a sync command starts, and to that command's combined success result
        /// when it ends.
        /// </summary>
        public bool IsSynced { get; set; }
        public bool LoadedAlert { get; set; }
        public ListItem SelectedItem { get; set; }

        #region Initial-Sync

        /// <summary>
        /// Exposes the initial sync to bindings. The lambda awaits ExecuteSyncInitsCommand, so that
        /// method's IsBusy guard also covers command invocations.
        /// </summary>
        public ICommand SyncInitsCommand
        {
            get { return syncInitsCommand ?? (syncInitsCommand = new RelayCommand(async () => { await ExecuteSyncInitsCommand(); })); }
        }

        /// <summary>
        /// Only stores the id in Settings. Translations and MenuHTML are not reloaded here;
        /// LoadTranslations and GetMenuData do that on their own.
        /// </summary>
        public void SetLanguage(String languageID)
        {
            Settings.Language = languageID;
        }

        /// <summary>
        /// Full startup sync. Pinned flights are loaded first, because the three update methods
        /// read PinnedFlights to mark rows. Airlines are fetched next, because the row generators
        /// look up airline names and logos by code. Arrivals, departures and personal flights then
        /// refresh one after another, and IsSynced becomes true only if all three returned true.
        /// </summary>
        public async Task ExecuteSyncInitsCommand()
        {
            // Returns at once while another command holds IsBusy. Overlapping invocations
            // therefore never clear and refill the same collections concurrently.
            if (IsBusy)
                return;
            // Cleared before any work starts, so observers see false for the whole duration of the
            // sync.
            IsSynced = false;
            IsBusy = true;
            // Phone keeps pinned flights in a JSON file read by GetPinnedFlights; other platforms
            // keep the same JSON in Settings.PinnedFlights. UpdatePinnedFlights and
            // UpdateNotification save with the same split, so each platform reads back what it
            // wrote.
            if (_currentPlatform.Equals("Phone"))
            {
                await GetPinnedFlights();
            }
            else
            {
                PinnedFlights = JsonConvert.DeserializeObject<List<PinnedFlightItem>>(Settings.PinnedFlights);
            }
            // Both loaders can leave PinnedFlights null: the stored JSON may be null, or
            // GetPinnedFlights may swallow a failure before any list was ever assigned. An empty
            // list lets the later FirstOrDefault, Add and Count calls run.
            if (PinnedFlights == null)
                PinnedFlights = new List<PinnedFlightItem>();
            // CheckAirlines keeps the previous Airlines value when the call throws. The update
            // methods fetch airlines again only when the list is null or empty.
            await CheckAirlines();
            // The & compound assignment always evaluates its right side, so a failed arrival
            // refresh does not skip departures or personal flights. Example: results true, false,
            // true give IsSynced false, but all three lists were still refreshed.
            var synced = await UpdateArrivalFlights();
            synced &= await UpdateDepartureFlights();
            synced &= await UpdatePersonalFlights();

            IsBusy = false;
            // Set only after IsBusy is released, so the final value reflects all three refreshes.
            IsSynced = synced;
        }

        #endregion Initial-Sync

        #region Settings

        /// <summary>
        /// Returns the value last stored by SetLanguage.
        /// </summary>
        public String GetCurrentLanguage()
        {
            return Settings.Language;
        }

        #endregion Settings

        #region Notifications

        /// <summary>
        /// Each entry holds a FlightId, the flight kind, the Version the user last saw
        /// (CurrentVersion) and a ValidUntil three days after pinning. All lookups take the first
        /// entry with a matching FlightId and do not check the kind.
        /// </summary>
        public List<PinnedFlightItem> PinnedFlights { set; get; }

        /// <summary>
        /// Pins (status true) or unpins (status false) one flight of the given kind. Pinning needs
        /// the flight's row in that kind's grouped list; it records the row's Version as seen,
        /// marks the row, and adds a personal copy of the raw flight. Unpinning removes the first
        /// pin entry and personal item with that id. Either way the whole pin list is saved
        /// afterwards, and any flightType other than Arrival takes the departure branch.
        /// </summary>
        public async Task UpdatePinnedFlights(Int64 currentFlightId, Boolean status, int flightType)
        {
            if (flightType == (int)Domain.Realm.FlightType.Arrival)
            {
                // Rows are matched by FlightId and raw flights by AmsId. The generators copy AmsId
                // into FlightId, so both lookups find the same flight.
                ListItem grouped = GroupedArrivals.FirstOrDefault(x => x.FlightId == currentFlightId);
                AirportHubFlightListArrivalData toUpdate = Arrivals.FirstOrDefault(x => x.AmsId == currentFlightId);

                // The pin list is only read and changed here; table sections are not touched and
                // keep their Pinned value until the next rebuild.
                if (status)
                {
                    // Without a visible row nothing is pinned and no personal copy is made, though
                    // the unchanged pin list is still saved below.
                    if (grouped != null)
                    {
                        // CurrentVersion starts at the row's Version, so the row compares as
                        // Observing until the service reports a higher version.
                        PinnedFlights.Add(new PinnedFlightItem
                        {
                            CurrentVersion = grouped.Version,
                            FlightId = currentFlightId,
                            ValidUntil = DateTime.Now.AddDays(3),
                            FlightType = (int)Domain.Realm.FlightType.Arrival
                        });
                        // Updates the existing row object in place instead of rebuilding the list,
                        // so only that row's bindings change.
                        grouped.Pinned = true;

                        // The personal copy keeps the arrival fields and leaves Destination null.
                        // GenerateGroupedDataPersonal relies on that null to classify the item as
                        // an arrival and to show Origin as the city.
                        AirportHubFlightListPersonalData personalItem = new AirportHubFlightListPersonalData
                        {
                            Aircraft = toUpdate.Aircraft,
                            AmsId = toUpdate.AmsId,
                            Airline = toUpdate.Airline,
                            Belt = toUpdate.Belt,
                            Checkin = "",
                            Destination = null,
                            Estimate = toUpdate.Estimate,
                            Expired = toUpdate.Expired,
                            Flight = toUpdate.Flight,
                            Gate = null,
                            LastChange = toUpdate.LastChange,
                            Name = toUpdate.Name,
                            Offblocks = null,
                            Onblocks = toUpdate.Onblocks,
                            Origin = toUpdate.Origin,
                            Plan = toUpdate.Plan,
                            Status = toUpdate.Status,
                            Takeoff = null,
                            Terminal = toUpdate.Terminal,
                            Touchdown = toUpdate.Touchdown,
                            Version = toUpdate.Version,
                            Via = toUpdate.Via
                        };

                        // Appends the copy to PersonalFlights and regenerates both personal views
                        // from the full list.
                        AddRemovePersonalFlights(personalItem, status);
                    }
                }
                else
                {
                    // If the id is not pinned, toDelete is null and List.Remove returns false
                    // without changing the list.
                    PinnedFlightItem toDelete = PinnedFlights.FirstOrDefault(x => x.FlightId == currentFlightId);
                    PinnedFlights.Remove(toDelete);

                    if (grouped != null)
                    {
                        // Clears the flag on the visible row only; the entry is already gone from
                        // PinnedFlights, so the next rebuild also shows it unpinned.
                        grouped.Pinned = false;
                    }

                    // The personal item is looked up by AmsId independently of the pin entry, so
                    // unpinning still removes a personal copy when the grouped row is gone.
                    AirportHubFlightListPersonalData personalItemToRemove = PersonalFlights.FirstOrDefault(x => x.AmsId == currentFlightId);
                    AddRemovePersonalFlights(personalItemToRemove, status);
                }

                // Persists the whole pin list after either branch.
                if (_currentPlatform.Equals("Phone"))
                {
                    await jsonSaver.SaveJson(JsonConvert.SerializeObject(PinnedFlights), "pinnedFlights");
                }
                else
                {
                    Settings.PinnedFlights = JsonConvert.SerializeObject(PinnedFlights);
                }
            }
            else
            {
                // Departure branch: the same steps against GroupedDepartures and Departures.
                ListItem grouped = GroupedDepartures.FirstOrDefault(x => x.FlightId == currentFlightId);
                AirportHubFlightListDepartureData toUpdate = Departures.FirstOrDefault(x => x.AmsId == currentFlightId);

                if (status)
                {
                    if (grouped != null)
                    {
                        PinnedFlights.Add(new PinnedFlightItem
                        {
                            CurrentVersion = grouped.Version,
                            FlightId = currentFlightId,
                            ValidUntil = DateTime.Now.AddDays(3),
                            FlightType = (int)Domain.Realm.FlightType.Departure
                        });
                        grouped.Pinned = true;

                        // The departure copy keeps Destination set, which makes the personal
                        // generators classify it as a departure and show the destination as the
                        // city. Origin, Belt, Onblocks and Touchdown are left null.
                        var personalItem = new AirportHubFlightListPersonalData
                        {
                            Aircraft = toUpdate.Aircraft,
                            AmsId = toUpdate.AmsId,
                            Airline = toUpdate.Airline,
                            Belt = null,
                            Checkin = toUpdate.Checkin,
                            Destination = toUpdate.Destination,
                            Estimate = toUpdate.Estimate,
                            Expired = toUpdate.Expired,
                            Flight = toUpdate.Flight,
                            Gate = toUpdate.Gate,
                            LastChange = toUpdate.LastChange,
                            Name = toUpdate.Name,
                            Offblocks = toUpdate.Offblocks,
                            Onblocks = null,
                            Origin = null,
                            Plan = toUpdate.Plan,
                            Status = toUpdate.Status,
                            Takeoff = toUpdate.Takeoff,
                            Terminal = toUpdate.Terminal,
                            Touchdown = null,
                            Version = toUpdate.Version,
                            Via = toUpdate.Via
                        };

                        AddRemovePersonalFlights(personalItem, status);

                    }
                }
                else
                {
                    // Mirrors the arrival unpin: the pin entry, the row flag and the personal copy
                    // are each removed or cleared on their own, so a missing piece does not stop
                    // the others.
                    PinnedFlightItem toDelete = PinnedFlights.FirstOrDefault(x => x.FlightId == currentFlightId);
                    PinnedFlights.Remove(toDelete);

                    if (grouped != null)
                    {
                        grouped.Pinned = false;
                    }

                    AirportHubFlightListPersonalData personalItemToRemove = PersonalFlights.FirstOrDefault(x => x.AmsId == currentFlightId);
                    AddRemovePersonalFlights(personalItemToRemove, status);
                }

                if (_currentPlatform.Equals("Phone"))
                {
                    await jsonSaver.SaveJson(JsonConvert.SerializeObject(PinnedFlights), "pinnedFlights");
                }
                else
                {
                    Settings.PinnedFlights = JsonConvert.SerializeObject(PinnedFlights);
                }
            }


        }

        /// <summary>
        /// Marks a pinned flight's changes as seen. Rows for the id in that kind's grouped list and
        /// in GroupedPersonal switch to Observing. The pin entry's CurrentVersion is raised to the
        /// current Version, so the next rebuild's Version &gt; CurrentVersion test gives Observing
        /// instead of NotificationOnly. Only the flat lists are updated; table sections keep their
        /// status until rebuilt.
        /// </summary>
        public async Task UpdateNotification(Int64 currentFlightId, int flightType)
        {
            if (flightType == (int)Domain.Realm.FlightType.Arrival)
            {
                ListItem grouped = GroupedArrivals.FirstOrDefault(x => x.FlightId == currentFlightId);
                AirportHubFlightListArrivalData toUpdate = Arrivals.FirstOrDefault(x => x.AmsId == currentFlightId);
                if (grouped != null)
                {
                    grouped.NotificationStatus = (int)NotificationStatus.Observing;
                }

                ListItem grouped2 = GroupedPersonal.FirstOrDefault(x => x.FlightId == currentFlightId);
                AirportHubFlightListPersonalData toUpdate2 = PersonalFlights.FirstOrDefault(x => x.AmsId == currentFlightId);
                if (grouped2 != null)
                {
                    grouped2.NotificationStatus = (int)NotificationStatus.Observing;
                }

                PinnedFlightItem toUpdate3 = PinnedFlights.FirstOrDefault(x => x.FlightId == currentFlightId);

                if (toUpdate3 != null && toUpdate != null)
                {
                    // When the flight is in both the kind's raw list and PersonalFlights, the
                    // personal Version is assigned second and wins. Example: Arrivals holds
                    // Version 4 and PersonalFlights holds Version 5, so CurrentVersion ends as 5.
                    toUpdate3.CurrentVersion = toUpdate.Version;
                }

                if (toUpdate3 != null && toUpdate2 != null)
                {
                    toUpdate3.CurrentVersion = toUpdate2.Version;
                }
            }
            // A flightType that is neither Arrival nor Departure changes nothing, but the pin list
            // is still saved below.
            if (flightType == (int)Domain.Realm.FlightType.Departure)
            {
                ListItem grouped = GroupedDepartures.FirstOrDefault(x => x.FlightId == currentFlightId);
                AirportHubFlightListDepartureData toUpdate = Departures.FirstOrDefault(x => x.AmsId == currentFlightId);
                if (grouped != null)
                {
                    grouped.NotificationStatus = (int)NotificationStatus.Observing;
                }

                ListItem grouped2 = GroupedPersonal.FirstOrDefault(x => x.FlightId == currentFlightId);
                AirportHubFlightListPersonalData toUpdate2 = PersonalFlights.FirstOrDefault(x => x.AmsId == currentFlightId);
                if (grouped2 != null)
                {
                    grouped2.NotificationStatus = (int)NotificationStatus.Observing;
                }

                PinnedFlightItem toUpdate3 = PinnedFlights.FirstOrDefault(x => x.FlightId == currentFlightId);

                if (toUpdate3 != null && toUpdate != null)
                {
                    toUpdate3.CurrentVersion = toUpdate.Version;
                }

                if (toUpdate3 != null && toUpdate2 != null)
                {
                    toUpdate3.CurrentVersion = toUpdate2.Version;
                }
            }
            // The pin list is saved even when no entry changed, for example when the id is not
            // pinned.
            if (_currentPlatform.Equals("Phone"))
            {
                await jsonSaver.SaveJson(JsonConvert.SerializeObject(PinnedFlights), "pinnedFlights");
            }
            else
            {
                Settings.PinnedFlights = JsonConvert.SerializeObject(PinnedFlights);
            }
        }

        #endregion Notifications

        #region departure

        /// <summary>
        /// Raw departures in page order: page 1 after a refresh, plus each page appended by
        /// load-more. Search filters this list, so only pages already loaded can be found.
        /// </summary>
        public List<AirportHubFlightListDepartureData> Departures { get; set; }

        /// <summary>
        /// The setter raises change notification for a new instance; the methods here reuse the
        /// existing instance instead.
        /// </summary>
        public ObservableCollection<ListItem> GroupedDepartures
        {
            get
            {
                return groupedDepartures;
            }
            set
            {
                groupedDepartures = value;
                OnPropertyChanged("GroupedDepartures");
            }
        }

        public ObservableCollection<TableItemGroup> TableItemGroupDepartures
        {
            get
            {
                return tabledItemGroupDepartures;
            }
            set
            {
                tabledItemGroupDepartures = value;
                OnPropertyChanged("TableItemGroupDepartures");
            }
        }

        /// <summary>
        /// Filters the loaded departures and rebuilds both departure views from the matches. A
        /// flight matches when its destination name, destination code or flight name contains the
        /// text, or when its airline code belongs to an airline whose name starts with the text.
        /// All comparisons are in upper case, and the results are then re-marked against
        /// PinnedFlights.
        /// </summary>
        public void LoadDeparturesBySearchCriteria(String searchText)
        {
            // Upper-cases the text and rewrites umlauts and ß as two letters; the data side is
            // only upper-cased. The search text therefore only matches data written with the
            // two-letter spelling. Example: düsseldorf becomes DUESSELDORF.
            searchText = searchText.ToUpper().Replace("Ü", "UE").Replace("Ö", "OE").Replace("Ä", "AE").Replace("ß", "SS");
            List<AirportHubFlightListDepartureData> LoadListItems = new List<AirportHubFlightListDepartureData>();
            // Destination is dereferenced without a null check, so every loaded departure is
            // expected to carry a Destination with a Name and Code.
            List<AirportHubFlightListDepartureData> searchByDestination = Departures.Where(x => x.Destination.Name.ToUpper().Contains(searchText.ToUpper())).ToList();
            List<AirportHubFlightListDepartureData> searchByDestinationCode = Departures.Where(x => x.Destination.Code.ToUpper().Contains(searchText.ToUpper())).ToList();
            LoadListItems.AddRange(searchByDestination);
            LoadListItems.AddRange(searchByDestinationCode);
            // With no airline data, airline-name matching is skipped and the other criteria still
            // apply.
            if (Airlines != null)
            {
                // The query is deferred, so it is re-evaluated inside Contains for each departure.
                // It selects the codes of every airline whose name starts with the text; a
                // departure matches when its Airline code is among them.
                var selectedAirlines = (from x in Airlines where (x.Name.ToUpper().StartsWith(searchText.ToUpper())) select x.Code);
                var searchByAirline = Departures.Where(x => selectedAirlines.Contains(x.Airline)).ToList();
                LoadListItems.AddRange(searchByAirline);
            }
            var searchByFlight = Departures.Where(x => x.Name.ToUpper().Contains(searchText.ToUpper())).ToList();
            LoadListItems.AddRange(searchByFlight);
            // A flight matching several criteria appears several times in LoadListItems; Distinct
            // keeps its first occurrence. The generator keeps input order within a day, so
            // destination-name matches come first, then code, airline and flight-number matches.
            var relavetListItems = LoadListItems.Distinct().ToList();
            // The generator only builds rows; pin state is applied in the loop below.
            var groupedCollection = GenerateGroupedDataDepartures(relavetListItems);
            // Cleared and refilled in place, so bound views keep the same collection instance.
            GroupedDepartures.Clear();
            foreach (var item in groupedCollection)
            {
                // Pin marking shared by every rebuild. A pinned flight whose Version is above the
                // stored CurrentVersion shows NotificationOnly, an equal or lower Version shows
                // Observing, and an unpinned flight shows Unselected. Example: CurrentVersion 3
                // and Version 4 give NotificationOnly; after UpdateNotification raises
                // CurrentVersion to 4, the same row gives Observing.
                if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                {
                    item.Pinned = true;
                    if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                    {
                        item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                    }
                    else
                    {
                        item.NotificationStatus = (int)NotificationStatus.Observing;
                    }
                }
                else
                {
                    item.Pinned = false;
                    item.NotificationStatus = (int)NotificationStatus.Unselected;
                }
                GroupedDepartures.Add(item);
            }

            // Table sections are regenerated from the same matches. Their rows are separate
            // objects from the flat list's rows, so each needs its own pin marking.
            var groupedTableItems = GenerateTabledGroupedDataDepartures(relavetListItems);
            TableItemGroupDepartures.Clear();
            foreach (var group in groupedTableItems)
            {
                // Copies each generated section into a fresh TableItemGroup; the refresh methods
                // instead add the generated group itself.
                var tableGroup = new TableItemGroup();
                tableGroup.Name = group.Name;
                tableGroup.FlightItems = new ObservableCollection<ListItem>();
                foreach (var item in group.FlightItems)
                {
                    // The same three-way marking as for the flat rows, applied to the section
                    // rows.
                    if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                    {
                        item.Pinned = true;
                        if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                        {
                            item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                        }
                        else
                        {
                            item.NotificationStatus = (int)NotificationStatus.Observing;
                        }
                    }
                    else
                    {
                        item.Pinned = false;
                        item.NotificationStatus = (int)NotificationStatus.Unselected;
                    }
                    tableGroup.FlightItems.Add(item);
                }
                TableItemGroupDepartures.Add(tableGroup);
            }
        }

        public ICommand LoadMoreDeparturesCommand
        {
            get { return loadMoreDeparturesCommand ?? (loadMoreDeparturesCommand = new RelayCommand(async () => { await ExecuteLoadMoreDeparturesCommand(); })); }
        }

        /// <summary>
        /// Fetches the next page of 30 departures and appends its rows to GroupedDepartures only;
        /// TableItemGroupDepartures is not extended here. It does nothing while a command is busy,
        /// while SearchModeEnabled is set, or once CanLoadMoreDepartures is false.
        /// </summary>
        protected async Task ExecuteLoadMoreDeparturesCommand()
        {
            if (!CanLoadMoreDepartures || IsBusy || SearchModeEnabled)
                return;

            IsBusy = true;

            List<AirportHubFlightListDepartureData> moreDeparturesList = new List<AirportHubFlightListDepartureData>();
            // Captured before the fetch, so the code can tell whether the new page continues the
            // last day already shown.
            var lastItemGroupedDepartures = GroupedDepartures.LastOrDefault();
            // Advanced before the call. The catch rolls it back, so the same page is requested
            // again on the next attempt.
            PageIndexDepartures++;

            try
            {
                // The fetch uses the same page size as the refresh, so page numbers line up with
                // the first page the refresh loaded.
                var moreDepartures = (await airportHubService.GetDepartureFlights(30, PageIndexDepartures));
                // New items go into Departures, which search uses, and into a separate list that
                // builds only the new rows.
                foreach (AirportHubFlightListDepartureData item in moreDepartures.Items)
                {
                    Departures.Add(item);
                    moreDeparturesList.Add(item);
                }

                var moreGroupedDepartures = GenerateGroupedDataDepartures(moreDeparturesList);

                // The generator starts every day with a header row. When the new page begins on
                // the day the last existing row belongs to, that leading header is dropped so the
                // flights continue the existing section. An empty page while rows exist makes
                // FirstOrDefault return null, and the dereference ends in the catch, which rolls
                // the page index back.
                if (lastItemGroupedDepartures != null && lastItemGroupedDepartures.DateString.Equals(moreGroupedDepartures.FirstOrDefault().DateString))
                {
                    moreGroupedDepartures.RemoveAt(0);
                }


                // Index values on these rows restart at 0, because the generator only saw the new
                // page. Pin marking is the same as in the other rebuilds.
                foreach (var item in moreGroupedDepartures)
                {
                    if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                    {
                        item.Pinned = true;
                        if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                        {
                            item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                        }
                        else
                        {
                            item.NotificationStatus = (int)NotificationStatus.Observing;
                        }
                    }
                    else
                    {
                        item.Pinned = false;
                        item.NotificationStatus = (int)NotificationStatus.Unselected;
                    }
                    GroupedDepartures.Add(item);
                }

            }
            catch (Exception)
            {
                // Restores the index. The finally block still runs after this return and
                // recomputes CanLoadMoreDepartures from the restored value.
                PageIndexDepartures--;
                return;
            }
            finally
            {
                IsBusy = false;
                // Load-more stays enabled until the index equals TotalPagesDepartures. Example:
                // with 3 total pages the index moves from 1 to 2 (still enabled), then from 2 to 3
                // (disabled).
                if (TotalPagesDepartures == PageIndexDepartures)
                {
                    CanLoadMoreDepartures = false;
                }
                else
                {
                    CanLoadMoreDepartures = true;
                }
            }
        }

        /// <summary>
        /// Fill Flights with Data and sets Refresh flag to false
        /// </summary>
        public async Task<bool> UpdateDepartureFlights()
        {
            // Resets departures to page 1: clears the raw list and both views, re-enables
            // load-more, and fetches airlines when none are loaded. It returns false when the
            // departure fetch or the rebuild throws. The airline fetch sits outside the try, so an
            // exception from it reaches the caller instead of becoming false.
            Departures.Clear();
            GroupedDepartures.Clear();
            TableItemGroupDepartures.Clear();
            CanLoadMoreDepartures = true;
            PageIndexDepartures = 1;

            NeedsUpdateDepartures = false;

            // Fetches airlines only when Airlines is null or empty, so a list already set by
            // CheckAirlines is reused.
            if (Airlines != null)
            {
                if (Airlines.Count == 0)
                {
                    this.Airlines = await airportHubService.GetAirlines();
                }
            }
            else
            {
                this.Airlines = await airportHubService.GetAirlines();
            }

            try
            {
                var departures = await airportHubService.GetDepartureFlights(30, PageIndexDepartures);
                // TotalPages from the first response drives CanLoadMoreDepartures and the later
                // equality test in load-more. With exactly one page, load-more is disabled at
                // once.
                TotalPagesDepartures = departures.TotalPages;

                if (TotalPagesDepartures == 1)
                {
                    CanLoadMoreDepartures = false;
                }

                foreach (var item in departures.Items)
                {
                    Departures.Add(item);
                }

                // Grouping runs over the whole Departures list, which at this point holds only
                // page 1.
                var itemsGrouped = GenerateGroupedDataDepartures(Departures);
                foreach (var item in itemsGrouped)
                {
                    if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                    {
                        item.Pinned = true;
                        if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                        {
                            item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                        }
                        else
                        {
                            item.NotificationStatus = (int)NotificationStatus.Observing;
                        }
                    }
                    else
                    {
                        item.Pinned = false;
                        item.NotificationStatus = (int)NotificationStatus.Unselected;
                    }
                    GroupedDepartures.Add(item);
                }

                // Generated sections are marked in place and added as they are, without copying
                // into new groups.
                var itemsTableGrouped = GenerateTabledGroupedDataDepartures(Departures);

                foreach (var group in itemsTableGrouped)
                {
                    foreach (var item in group.FlightItems)
                    {
                        if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                        {
                            item.Pinned = true;
                            if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                            {
                                item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                            }
                            else
                            {
                                item.NotificationStatus = (int)NotificationStatus.Observing;
                            }
                        }
                        else
                        {
                            item.Pinned = false;
                            item.NotificationStatus = (int)NotificationStatus.Unselected;
                        }
                    }
                    TableItemGroupDepartures.Add(group);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Returns false without rethrowing. Raw items and rows added before the exception
                // stay in the collections.
                return false;
            }
        }

        public ICommand SyncDeparturesCommand
        {
            get { return syncDeparturesCommand ?? (syncDeparturesCommand = new RelayCommand(async () => { await ExecuteSyncDeparturesCommand(); })); }
        }

        /// <summary>
        /// Departure-only refresh with the same busy guard and IsSynced handling as the initial
        /// sync. Pinned flights are not reloaded first, and airlines are fetched only if none are
        /// loaded.
        /// </summary>
        public async Task ExecuteSyncDeparturesCommand()
        {
            if (IsBusy)
                return;

            IsSynced = false;
            IsBusy = true;

            var synced = await UpdateDepartureFlights();

            IsBusy = false;
            IsSynced = synced;
        }

        #endregion departure

        #region arrival

        /// <summary>
        /// Raw arrivals in page order; they play the same role for arrival search and grouping as
        /// Departures does for departures.
        /// </summary>
        public List<AirportHubFlightListArrivalData> Arrivals { get; set; }

        public ObservableCollection<ListItem> GroupedArrivals
        {
            get
            {
                return groupedArrivals;
            }
            set
            {
                groupedArrivals = value;
                OnPropertyChanged("GroupedArrivals");
            }
        }

        public ObservableCollection<TableItemGroup> TableItemGroupArrivals
        {
            get
            {
                return tabledItemGroupArrivals;
            }
            set
            {
                tabledItemGroupArrivals = value;
                OnPropertyChanged("TableItemGroupArrivals");
            }
        }

        /// <summary>
        /// Arrival search: the same matching and pin marking as the departure search, with Origin
        /// in place of Destination. The flat list is always rebuilt; table sections only on IOS.
        /// </summary>
        public void LoadArrivalsBySearchCriteria(String searchText)
        {
            searchText = searchText.ToUpper().Replace("Ü", "UE").Replace("Ö", "OE").Replace("Ä", "AE").Replace("ß", "SS");
            List<AirportHubFlightListArrivalData> LoadListItems = new List<AirportHubFlightListArrivalData>();
            // Origin is dereferenced without a null check, so every loaded arrival is expected to
            // carry an Origin with a Name and Code.
            List<AirportHubFlightListArrivalData> searchByOrigin = Arrivals.Where(x => x.Origin.Name.ToUpper().Contains(searchText.ToUpper())).ToList();
            List<AirportHubFlightListArrivalData> searchByOriginCode = Arrivals.Where(x => x.Origin.Code.ToUpper().Contains(searchText.ToUpper())).ToList();
            LoadListItems.AddRange(searchByOrigin);
            LoadListItems.AddRange(searchByOriginCode);
            if (Airlines != null)
            {
                var selectedAirlines = (from x in Airlines where (x.Name.ToUpper().StartsWith(searchText.ToUpper())) select x.Code);
                var searchByAirline = Arrivals.Where(x => selectedAirlines.Contains(x.Airline)).ToList();
                LoadListItems.AddRange(searchByAirline);
            }
            var searchByFlight = Arrivals.Where(x => x.Name.ToUpper().Contains(searchText.ToUpper())).ToList();
            LoadListItems.AddRange(searchByFlight);
            var relavetListItems = LoadListItems.Distinct().ToList();
            var groupedCollection = GenerateGroupedDataArrivals(relavetListItems);
            GroupedArrivals.Clear();
            foreach (var item in groupedCollection)
            {
                if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                {
                    item.Pinned = true;
                    if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                    {
                        item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                    }
                    else
                    {
                        item.NotificationStatus = (int)NotificationStatus.Observing;
                    }
                }
                else
                {
                    item.Pinned = false;
                    item.NotificationStatus = (int)NotificationStatus.Unselected;
                }
                GroupedArrivals.Add(item);
            }

            // Only IOS gets the sectioned arrival view. Elsewhere TableItemGroupArrivals is
            // neither cleared nor refilled by the search.
            if (_currentPlatform.Equals("IOS"))
            {
                var groupedTableItems = GenerateTabledGroupedDataArrivals(relavetListItems);
                TableItemGroupArrivals.Clear();
                foreach (var group in groupedTableItems)
                {
                    var tableGroup = new TableItemGroup();
                    tableGroup.Name = group.Name;
                    tableGroup.FlightItems = new ObservableCollection<ListItem>();
                    foreach (var item in group.FlightItems)
                    {
                        if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                        {
                            item.Pinned = true;
                            if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                            {
                                item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                            }
                            else
                            {
                                item.NotificationStatus = (int)NotificationStatus.Observing;
                            }
                        }
                        else
                        {
                            item.Pinned = false;
                            item.NotificationStatus = (int)NotificationStatus.Unselected;
                        }
                        tableGroup.FlightItems.Add(item);
                    }
                    TableItemGroupArrivals.Add(tableGroup);
                }
            }
        }

        public ICommand LoadMoreArrivalsCommand
        {
            get { return loadMoreArrivalsCommand ?? (loadMoreArrivalsCommand = new RelayCommand(async () => { await ExecuteLoadMoreArrivalsCommand(); })); }
        }

        /// <summary>
        /// Arrival load-more. It works like the departure version for the flat list, and on IOS it
        /// also extends TableItemGroupArrivals, merging the first new day into the last section
        /// when both are the same day.
        /// </summary>
        protected async Task ExecuteLoadMoreArrivalsCommand()
        {
            if (!CanLoadMoreArrivals || IsBusy || SearchModeEnabled)
                return;

            IsBusy = true;

            List<AirportHubFlightListArrivalData> moreArrivalsList = new List<AirportHubFlightListArrivalData>();
            var lastItemGroupedArrivals = GroupedArrivals.LastOrDefault();
            // Last table section before the fetch, used to decide whether the first new day
            // continues it.
            var lastTableItemGroupedArrivals = TableItemGroupArrivals.LastOrDefault();
            PageIndexArrivals++;


            try
            {
                // The page index was already advanced, so this requests the page after the last
                // one loaded.
                var moreArrivals = (await airportHubService.GetArrivalFlights(30, PageIndexArrivals));
                foreach (AirportHubFlightListArrivalData item in moreArrivals.Items)
                {
                    Arrivals.Add(item);
                    moreArrivalsList.Add(item);
                }

                // Built from the new page only, then trimmed of a duplicate day header as in the
                // departure version.
                var moreGroupedArrivals = GenerateGroupedDataArrivals(moreArrivalsList);

                if (lastItemGroupedArrivals != null && lastItemGroupedArrivals.DateString.Equals(moreGroupedArrivals.FirstOrDefault().DateString))
                {
                    moreGroupedArrivals.RemoveAt(0);
                }


                foreach (var item in moreGroupedArrivals)
                {
                    if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                    {
                        item.Pinned = true;
                        if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                        {
                            item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                        }
                        else
                        {
                            item.NotificationStatus = (int)NotificationStatus.Observing;
                        }
                    }
                    else
                    {
                        item.Pinned = false;
                        item.NotificationStatus = (int)NotificationStatus.Unselected;
                    }
                    GroupedArrivals.Add(item);
                }
                // Sections are built from the new page only. The first one is merged into the last
                // existing section when both carry the same day name. Otherwise, and for every
                // later section, the generated TableItemGroup is appended as is.
                if (_currentPlatform.Equals("IOS"))
                {
                    var moreTabledGroupedArrivals = GenerateTabledGroupedDataArrivals(moreArrivalsList);
                    if (moreTabledGroupedArrivals.Count > 0)
                    {
                        // Section names are de-DE short dates from the generator, so equal names
                        // mean the same planned day.
                        if (lastTableItemGroupedArrivals != null && lastTableItemGroupedArrivals.Name == moreTabledGroupedArrivals[0].Name)
                        {
                            foreach (var item in moreTabledGroupedArrivals[0].FlightItems)
                            {
                                if (PinnedFlights.Where(x => x.FlightId == item.FlightId).Any())
                                {
                                    item.Pinned = true;
                                }
                                else
                                {
                                    item.Pinned = false;
                                }
                                // LastOrDefault returns the same section captured before the
                                // fetch, since nothing has been added to TableItemGroupArrivals in
                                // between. Each row is added one at a time, so that section raises
                                // one add per row.
                                TableItemGroupArrivals.LastOrDefault().FlightItems.Add(item);
                            }
                        }
                        else
                        {
                            TableItemGroup myGroup = new TableItemGroup();
                            myGroup.FlightItems = new ObservableCollection<ListItem>();
                            myGroup.Name = moreTabledGroupedArrivals[0].Name;
                            foreach (var item in moreTabledGroupedArrivals[0].FlightItems)
                            {
                                if (PinnedFlights.Where(x => x.FlightId == item.FlightId).Any())
                                {
                                    item.Pinned = true;
                                }
                                else
                                {
                                    item.Pinned = false;
                                }
                                myGroup.FlightItems.Add(item);
                            }
                            // The generated section itself is appended; its rows carry the Pinned
                            // values set in the loop above because they are the same objects.
                            TableItemGroupArrivals.Add(moreTabledGroupedArrivals[0]);
                        }
                    }
                    else
                    {
                        TableItemGroup myGroup = new TableItemGroup();
                        myGroup.FlightItems = new ObservableCollection<ListItem>();
                        myGroup.Name = moreTabledGroupedArrivals[0].Name;
                        foreach (var item in moreTabledGroupedArrivals[0].FlightItems)
                        {
                            if (PinnedFlights.Where(x => x.FlightId == item.FlightId).Any())
                            {
                                item.Pinned = true;
                            }
                            else
                            {
                                item.Pinned = false;
                            }
                            myGroup.FlightItems.Add(item);
                        }
                        TableItemGroupArrivals.Add(moreTabledGroupedArrivals[0]);
                    }
                    // Sections after the first always start a new day, since the generator emits
                    // one section per distinct date.
                    if (moreTabledGroupedArrivals.Count > 1)
                    {

                        for (var j = 1; j < moreTabledGroupedArrivals.Count; j++)
                        {
                            TableItemGroup myGroup = new TableItemGroup();
                            myGroup.FlightItems = new ObservableCollection<ListItem>();
                            myGroup.Name = moreTabledGroupedArrivals[j].Name;
                            foreach (var item in moreTabledGroupedArrivals[j].FlightItems)
                            {
                                if (PinnedFlights.Where(x => x.FlightId == item.FlightId).Any())
                                {
                                    item.Pinned = true;
                                }
                                else
                                {
                                    item.Pinned = false;
                                }
                                myGroup.FlightItems.Add(item);
                            }
                            // The generated section is appended, as with the first one; its rows
                            // already hold the Pinned values set above.
                            TableItemGroupArrivals.Add(moreTabledGroupedArrivals[j]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Restores the arrival page index. The finally block then recomputes
                // CanLoadMoreArrivals from the restored value.
                PageIndexArrivals--;
                return;
            }
            finally
            {
                IsBusy = false;
                if (TotalPagesArrivals == PageIndexArrivals)
                {
                    CanLoadMoreArrivals = false;
                }
                else
                {
                    CanLoadMoreArrivals = true;
                }
            }
        }

        /// <summary>
        /// Fill Flights with Data and sets Refresh flag to false
        /// </summary>
        private async Task<bool> UpdateArrivalFlights()
        {
            // Arrival counterpart of UpdateDepartureFlights: clears everything, fetches page 1 and
            // rebuilds the views. Unlike the departure refresh, table sections are only built on
            // IOS.
            Arrivals.Clear();
            GroupedArrivals.Clear();
            TableItemGroupArrivals.Clear();
            CanLoadMoreArrivals = true;
            PageIndexArrivals = 1;

            NeedsUpdateArrivals = false;

            // Has the same effect as the nested null and empty check in UpdateDepartureFlights.
            if (Airlines == null || Airlines.Count == 0)
            {
                this.Airlines = await airportHubService.GetAirlines();
            }

            try
            {
                var arrivals = await airportHubService.GetArrivalFlights(30, PageIndexArrivals);
                // Stored for the load-more equality test; a value of 1 disables load-more right
                // away.
                TotalPagesArrivals = arrivals.TotalPages;

                if (TotalPagesArrivals == 1)
                {
                    CanLoadMoreArrivals = false;
                }

                foreach (var item in arrivals.Items)
                {
                    Arrivals.Add(item);
                }

                // Groups only page 1, since Arrivals was cleared at the start.
                var itemsGrouped = GenerateGroupedDataArrivals(Arrivals);
                foreach (var item in itemsGrouped)
                {
                    if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                    {
                        item.Pinned = true;
                        if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                        {
                            item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                        }
                        else
                        {
                            item.NotificationStatus = (int)NotificationStatus.Observing;
                        }
                    }
                    else
                    {
                        item.Pinned = false;
                        item.NotificationStatus = (int)NotificationStatus.Unselected;
                    }
                    GroupedArrivals.Add(item);
                }

                // On other platforms TableItemGroupArrivals stays empty after the earlier Clear.
                if (_currentPlatform.Equals("IOS"))
                {
                    var itemsTableGrouped = GenerateTabledGroupedDataArrivals(Arrivals);

                    foreach (var group in itemsTableGrouped)
                    {
                        foreach (var item in group.FlightItems)
                        {
                            if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                            {
                                item.Pinned = true;
                                if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                                {
                                    item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                                }
                                else
                                {
                                    item.NotificationStatus = (int)NotificationStatus.Observing;
                                }
                            }
                            else
                            {
                                item.Pinned = false;
                                item.NotificationStatus = (int)NotificationStatus.Unselected;
                            }
                        }
                        TableItemGroupArrivals.Add(group);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Returns false without rethrowing; arrivals and rows added before the exception
                // remain.
                return false;
            }
        }

        public ICommand SyncArrivalsCommand
        {
            get { return syncArrivalsCommand ?? (syncArrivalsCommand = new RelayCommand(async () => { await ExecuteSyncArrivalsCommand(); })); }
        }

        /// <summary>
        /// Arrival-only refresh with the same guard pattern as ExecuteSyncDeparturesCommand.
        /// </summary>
        public async Task ExecuteSyncArrivalsCommand()
        {
            if (IsBusy)
                return;

            IsSynced = false;
            IsBusy = true;

            var synced = await UpdateArrivalFlights();

            IsBusy = false;
            IsSynced = synced;
        }

        #endregion arrivals

        #region personal

        /// <summary>
        /// Pinned flights as returned by the personal endpoints, plus copies added by
        /// UpdatePinnedFlights. Arrivals and departures share this list and are told apart by
        /// Destination.
        /// </summary>
        public List<AirportHubFlightListPersonalData> PersonalFlights { get; set; }

        public ObservableCollection<ListItem> GroupedPersonal
        {
            get
            {
                return groupedPersonal;
            }
            set
            {
                groupedPersonal = value;
                OnPropertyChanged("GroupedPersonal");
            }
        }

        public ObservableCollection<TableItemGroup> TabledItemGroupPersonals
        {
            get
            {
                return tabledItemGroupPersonals;
            }
            set
            {
                tabledItemGroupPersonals = value;
                OnPropertyChanged("TabledItemGroupPersonals");
            }
        }

        /// <summary>
        /// Searches both origin and destination, since the list mixes both kinds. Entries lacking
        /// Origin or Destination are skipped for that criterion only. Both personal views are
        /// rebuilt from the matches.
        /// </summary>
        public void LoadPersonalsBySearchCriteria(String searchText)
        {
            searchText = searchText.ToUpper().Replace("Ü", "UE").Replace("Ö", "OE").Replace("Ä", "AE").Replace("ß", "SS");
            List<AirportHubFlightListPersonalData> LoadListItems = new List<AirportHubFlightListPersonalData>();

            // A departure copy has Origin null and an arrival copy has Destination null. These
            // Where filters avoid dereferencing the missing side.
            List<AirportHubFlightListPersonalData> searchByOrigin = PersonalFlights.Where(x => x.Origin != null).Where(x => x.Origin.Name.ToUpper().Contains(searchText.ToUpper())).ToList();
            List<AirportHubFlightListPersonalData> searchByOriginCode = PersonalFlights.Where(x => x.Origin != null).Where(x => x.Origin.Code.ToUpper().Contains(searchText.ToUpper())).ToList();
            List<AirportHubFlightListPersonalData> searchByDestination = PersonalFlights.Where(x => x.Destination != null).Where(x => x.Destination.Name.ToUpper().Contains(searchText.ToUpper())).ToList();
            List<AirportHubFlightListPersonalData> searchByDestinationCode = PersonalFlights.Where(x => x.Destination != null).Where(x => x.Destination.Code.ToUpper().Contains(searchText.ToUpper())).ToList();

            LoadListItems.AddRange(searchByOrigin);
            LoadListItems.AddRange(searchByOriginCode);
            LoadListItems.AddRange(searchByDestination);
            LoadListItems.AddRange(searchByDestinationCode);

            // Airline matching uses the same starts-with rule as the other searches.
            if (Airlines != null)
            {
                var selectedAirlines = (from x in Airlines where (x.Name.ToUpper().StartsWith(searchText.ToUpper())) select x.Code);
                var searchByAirline = PersonalFlights.Where(x => selectedAirlines.Contains(x.Airline)).ToList();
                LoadListItems.AddRange(searchByAirline);
            }
            var searchByFlight = PersonalFlights.Where(x => x.Name.ToUpper().Contains(searchText.ToUpper())).ToList();
            LoadListItems.AddRange(searchByFlight);
            // Distinct keeps a flight that matched, say, both origin and flight number only once.
            var relavetListItems = LoadListItems.Distinct().ToList();
            // The personal generator sorts by planned time, so the result order does not follow
            // the order of the criteria here.
            var groupedCollection = GenerateGroupedDataPersonal(relavetListItems);
            GroupedPersonal.Clear();
            foreach (var item in groupedCollection)
            {
                if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                {
                    item.Pinned = true;
                    if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                    {
                        item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                    }
                    else
                    {
                        item.NotificationStatus = (int)NotificationStatus.Observing;
                    }
                }
                else
                {
                    item.Pinned = false;
                    item.NotificationStatus = (int)NotificationStatus.Unselected;
                }
                GroupedPersonal.Add(item);
            }

            var groupedTableItems = GenerateTabledGroupedPersonals(relavetListItems);
            // Cleared and refilled in place, like the flat list, so bound views keep the same
            // instance.
            TabledItemGroupPersonals.Clear();
            foreach (var group in groupedTableItems)
            {
                var tableGroup = new TableItemGroup();
                tableGroup.Name = group.Name;
                tableGroup.FlightItems = new ObservableCollection<ListItem>();
                foreach (var item in group.FlightItems)
                {
                    if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                    {
                        item.Pinned = true;
                        if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                        {
                            item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                        }
                        else
                        {
                            item.NotificationStatus = (int)NotificationStatus.Observing;
                        }
                    }
                    else
                    {
                        item.Pinned = false;
                        item.NotificationStatus = (int)NotificationStatus.Unselected;
                    }
                    tableGroup.FlightItems.Add(item);
                }
                TabledItemGroupPersonals.Add(tableGroup);
            }
        }

        public ICommand SyncPersonalsCommand
        {
            get { return syncPersonalsCommand ?? (syncPersonalsCommand = new RelayCommand(async () => { await ExecuteSyncPersonalsCommand(); })); }
        }

        /// <summary>
        /// Personal refresh. It rebuilds the personal views from the current PinnedFlights, which
        /// is not reloaded from storage here.
        /// </summary>
        public async Task ExecuteSyncPersonalsCommand()
        {
            if (IsBusy)
                return;

            IsSynced = false;
            IsBusy = true;

            var synced = await UpdatePersonalFlights();

            IsBusy = false;
            IsSynced = synced;
        }

        /// <summary>
        /// Fill Flights with Data and sets Refresh flag to false
        /// </summary>
        private async Task<bool> UpdatePersonalFlights()
        {
            // Pin entries are split by flight kind into comma-joined id lists, and each list is
            // fetched in one call. Both personal views are then rebuilt. With no pins the views
            // stay empty and the method still returns true.
            PersonalFlights.Clear();
            GroupedPersonal.Clear();
            TabledItemGroupPersonals.Clear();

            // Unlike the arrival and departure refreshes, there is no paging state to reset here.
            NeedsUpdatePersonal = false;

            if (Airlines == null || Airlines.Count == 0)
            {
                this.Airlines = await airportHubService.GetAirlines();
            }

            try
            {
                string flightIdArrivals = "";
                string flightIdDepartures = "";
                // With an empty pin list, both service calls and both rebuilds are skipped.
                if (PinnedFlights.Count > 0)
                {
                    foreach (var item in PinnedFlights.Where(p => p.FlightType == (int)Domain.Realm.FlightType.Arrival))
                    {
                        // Builds the id list with a trailing comma. Example: ids 101 and 205 give
                        // 101,205, with a comma at the end.
                        flightIdArrivals += item.FlightId + ",";
                    }


                    // An empty string means no arrival pins, so that endpoint is not called.
                    if (flightIdArrivals != "")
                    {
                        // Drops the last character, the trailing comma, turning 101,205, into
                        // 101,205.
                        flightIdArrivals = flightIdArrivals.Substring(0, flightIdArrivals.Length - 1);
                        // One call returns all pinned arrivals; the results are appended to
                        // PersonalFlights in the order the service returns them.
                        var personalArrivals = await airportHubService.GetPersonalArrivalsByIds(flightIdArrivals);

                        foreach (var item in personalArrivals)
                        {
                            PersonalFlights.Add(item);
                        }
                    }


                    // The pin entry's FlightType decides which endpoint an id goes to, so an entry
                    // saved with the wrong kind is requested from the other endpoint.
                    foreach (var item in PinnedFlights.Where(p => p.FlightType == (int)Domain.Realm.FlightType.Departure))
                    {
                        flightIdDepartures += item.FlightId + ",";
                    }


                    if (flightIdDepartures != "")
                    {
                        flightIdDepartures = flightIdDepartures.Substring(0, flightIdDepartures.Length - 1);
                        // Departures are appended after the arrivals; the generators re-sort by
                        // planned time anyway.
                        var personalDepartures = await airportHubService.GetPersonalDeparturesByIds(flightIdDepartures);

                        foreach (var item in personalDepartures)
                        {
                            PersonalFlights.Add(item);
                        }
                    }

                    // Both flight kinds are merged before grouping, so one day section can hold
                    // arrivals and departures.
                    var itemsGrouped = GenerateGroupedDataPersonal(PersonalFlights);
                    foreach (var item in itemsGrouped)
                    {
                        if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                        {
                            if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                            {
                                item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                            }
                            else
                            {
                                item.NotificationStatus = (int)NotificationStatus.Observing;
                            }
                        }
                        else 
                        {
                            item.NotificationStatus = (int)NotificationStatus.Unselected;
                        }
                        GroupedPersonal.Add(item);
                    }

                    // Generated sections are added directly, as in the other refreshes.
                    var itemsTableGrouped = GenerateTabledGroupedPersonals(PersonalFlights);

                    foreach (var group in itemsTableGrouped)
                    {
                        foreach (var item in group.FlightItems)
                        {
                            if (PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId) != null)
                            {
                                item.Pinned = true;
                                if (item.Version > PinnedFlights.FirstOrDefault(x => x.FlightId == item.FlightId).CurrentVersion)
                                {
                                    item.NotificationStatus = (int)NotificationStatus.NotificationOnly;
                                }
                                else
                                {
                                    item.NotificationStatus = (int)NotificationStatus.Observing;
                                }
                            }
                            else
                            {
                                item.Pinned = false;
                                item.NotificationStatus = (int)NotificationStatus.Unselected;
                            }
                        }
                        TabledItemGroupPersonals.Add(group);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Returns false without rethrowing; personal items fetched before the exception
                // stay in PersonalFlights.
                return false;
            }
        }


        /// <summary>
        /// Adds (status true) or removes (status false) one personal item, then regenerates
        /// GroupedPersonal and TabledItemGroupPersonals from the full PersonalFlights list. The
        /// regenerated rows are not re-marked against PinnedFlights, so they keep the generator's
        /// defaults, such as Pinned false.
        /// </summary>
        public void AddRemovePersonalFlights(AirportHubFlightListPersonalData flightItem, Boolean status)
        {
            if (status)
            {
                // There is no duplicate check, so adding an item already present yields two rows
                // for that flight.
                PersonalFlights.Add(flightItem);
                GroupedPersonal.Clear();
                var itemsGrouped = GenerateGroupedDataPersonal(PersonalFlights);
                foreach (var item in itemsGrouped)
                {
                    // An exception while adding a row is swallowed, that row is skipped, and the
                    // loop continues with the next one.
                    try
                    {
                        GroupedPersonal.Add(item);
                    }
                    catch (Exception)
                    {
                    }
                }

                // The sections are regenerated from the same full list and replace the old ones
                // one by one after the Clear.
                var groupedTableItems = GenerateTabledGroupedPersonals(PersonalFlights);
                TabledItemGroupPersonals.Clear();
                foreach (var item in groupedTableItems)
                {
                    TabledItemGroupPersonals.Add(item);
                }
            }
            else
            {
                // Removing null or an absent item leaves the list unchanged, but both views are
                // still regenerated.
                PersonalFlights.Remove(flightItem);
                GroupedPersonal.Clear();
                var itemsGrouped = GenerateGroupedDataPersonal(PersonalFlights);
                foreach (var item in itemsGrouped)
                {
                    try
                    {
                        GroupedPersonal.Add(item);
                    }
                    catch (Exception)
                    {
                    }
                }

                var groupedTableItems = GenerateTabledGroupedPersonals(PersonalFlights);
                TabledItemGroupPersonals.Clear();
                foreach (var item in groupedTableItems)
                {
                    TabledItemGroupPersonals.Add(item);
                }
            }
        }

        #endregion personal

        #region AirlinesData

        /// <summary>
        /// Airline reference data: the generators look up names and logo addresses by Code, and the
        /// searches match on Name. It must be non-null before any generator runs, because they call
        /// FirstOrDefault on it directly.
        /// </summary>
        public List<AirportHubResponseAirline> Airlines { get; set; }

        /// <summary>
        /// Always refetches and replaces Airlines. On an exception the previous list is kept, which
        /// may still be null.
        /// </summary>
        public async Task CheckAirlines()
        {
            try
            {
                this.Airlines = await airportHubService.GetAirlines();
            }
            catch (Exception ex)
            {
                return;
            }
        }
        #endregion AirlinesData

        #region MenuData

        private string _menuHTML;
        public string MenuHTML
        {
            get
            {
                return _menuHTML;
            }
            set
            {
                _menuHTML = value;
                OnPropertyChanged("MenuHTML");
            }
        }

        /// <summary>
        /// Loads menu HTML for a language. A non-null response is cached (de under menu_de, any
        /// other language under menu_en) and published through MenuHTML. A null response or an
        /// exception reads the cache key menu_ plus the lowercased language instead, with an empty
        /// string as the last fallback. That key matches the saved key for de and en.
        /// </summary>
        public async Task GetMenuData(string language)
        {
            try
            {
                string menuHTMLImpl = await airportHubService.GetMenuHTML(language);
                if (menuHTMLImpl != null)
                {
                    // Lower-casing makes DE and de use the same cache entry.
                    if (language.ToLower().Equals("de"))
                    {
                        await htmlSaver.SaveHtml(menuHTMLImpl, "menu_de");
                    }
                    else
                    {
                        await htmlSaver.SaveHtml(menuHTMLImpl, "menu_en");
                    }

                    // Published only after the cache write has completed, so a failed write leads
                    // into the catch and the cached copy instead.
                    MenuHTML = menuHTMLImpl;
                }
                else
                {
                    var menuHTMLLoaded = await htmlSaver.GetHtml("menu_" + language.ToLower());

                    if (menuHTMLLoaded != null)
                    {
                        MenuHTML = menuHTMLLoaded;
                    }
                    else
                    {
                        // An empty string rather than null, so bindings receive a string value.
                        MenuHTML = "";
                    }
                }
            }
            catch (Exception e3)
            {
                // An exception from this cache read is not caught again; it propagates after the
                // finally block runs.
                var menuHTMLLoaded = await htmlSaver.GetHtml("menu_" + language.ToLower());
                if (menuHTMLLoaded != null)
                {
                    MenuHTML = menuHTMLLoaded;
                }
                else
                {
                    MenuHTML = "";
                }
            }
            finally
            {
                // Clears IsBusy on every exit, although this method never sets it.
                IsBusy = false;
            }
        }
        #endregion MenuData

        #region FlightDetailData

        private AirportHubResponseFlightDetails flightDetails;

        /// <summary>
        /// Notifies on assignment, but GetFlightDetails writes the field directly and so bypasses
        /// this setter.
        /// </summary>
        public AirportHubResponseFlightDetails FlightDetails
        {
            get { return flightDetails; }
            set
            {
                flightDetails = value;
                OnPropertyChanged("FlightDetails");
            }
        }

        #endregion

        #region SecurityDetails

        private List<AirportHubResponseSecurityCheckPoint> securityCheckPoints;
        public List<AirportHubResponseSecurityCheckPoint> SecurityCheckPoints
        {
            get { return securityCheckPoints; }
            set
            {
                securityCheckPoints = value;
                OnPropertyChanged("SecurityCheckPoints");
            }
        }
        #endregion SecurityDetails


        #region AircraftData

        private List<AirportHubResponseAircraftImage> aircraftImages;
        public List<AirportHubResponseAircraftImage> AircraftImages
        {
            get { return aircraftImages; }
            set
            {
                aircraftImages = value;
                OnPropertyChanged("AircraftImages");
            }
        }
        #endregion AircraftData

        #region ContactDetailData

        /// <summary>
        /// Assigns the backing field rather than FlightDetails, so no change notification is
        /// raised; callers read the value after awaiting. An id of 0 clears the details without a
        /// service call.
        /// </summary>
        public async Task GetFlightDetails(Int64 id)
        {
            if (id != 0)
                flightDetails = await airportHubService.GetFlightDetails(id);
            else
                flightDetails = null;
        }
        #endregion

        #region SecurityDetailData

        public async Task GetSecurityCheckPointsData()
        {
            // Same pattern: the field is set directly, without notification.
            securityCheckPoints = await airportHubService.GetSecurityCheckPoints();
        }
        #endregion

        #region AircraftDetailData

        public async Task GetAircraftImageData(string airlineCode, string aircraftCode)
        {
            // Stores the service result for the given airline and aircraft codes directly in the
            // field, without notification.
            aircraftImages = await airportHubService.GetAircraftByAirlineAndAirCraftType(airlineCode, aircraftCode);
        }
        #endregion AircraftDetailData

        #region Generator

        /// <summary>
        /// Turns raw arrivals into flat rows. Flights are grouped by the calendar date of Plan,
        /// days in ascending order, and each day keeps the input order. A day emits a header row,
        /// whose text and DateString are the de-DE short date, then one row per flight with airline
        /// name and logo, origin city and display time. Rows start with Pinned false; callers apply
        /// the pin marking.
        /// </summary>
        private ObservableCollection<ListItem> GenerateGroupedDataArrivals(List<AirportHubFlightListArrivalData> _flightListItemsList)
        {
            var groupFlightListItems = new ObservableCollection<ListItem>();
            // A fixed culture formats the headers as dd.MM.yyyy whatever the device culture is.
            // Parsing Plan below still uses the current culture.
            CultureInfo culture = new CultureInfo("de-DE");

            // Every Plan must be accepted by DateTime.Parse; one value that is not throws and
            // aborts the whole rebuild.
            var query = from flight in _flightListItemsList
                        group flight by DateTime.Parse(flight.Plan).Date into newGroup
                        orderby newGroup.Key
                        select newGroup;

            // A day's header and first flight share an Index value, and the end of each day skips
            // one more. Example: a day with two flights gives header 0 and flights 0 and 1; the
            // next day's header and first flight both get 3.
            int ItemIndex = 0;
            foreach (var dataGroup in query)
            {
                // The same string becomes HeaderDescription and DateString, which load-more
                // compares to detect a page continuing the last day.
                var group = dataGroup.Key.ToString("d", culture);
                groupFlightListItems.Add(new ListItem
                {
                    Index = ItemIndex,
                    HeaderDescription = group,
                    VisibilityFlight = false,
                    VisibilityHeader = true,
                    DateString = group
                });
                foreach (var flight in dataGroup)
                {
                    // An unknown airline code gets a placeholder airline with a fixed German name
                    // and an empty logo address, which the next step replaces.
                    var Airline = Airlines.FirstOrDefault(x => x.Code == flight.Airline);
                    if (Airline == null)
                    {
                        Airline = new AirportHubResponseAirline();
                        Airline.Name = "Unbekannte Fluglinie";
                        Airline.SignUrl = "";
                    }

                    var finalLogoUrl = Airline.SignUrl;


                    // A missing or empty logo address falls back to a fixed placeholder image
                    // address; new Uri below throws on an empty string.
                    if (String.IsNullOrEmpty(finalLogoUrl))
                    {
                        finalLogoUrl = "http://www.agency.example/dummyLogo.png";
                    }

                    // The display time is the clock part of Plan. The current time is added in
                    // parentheses only when it differs from the plan by more than 10 minutes
                    // either way. Example: plan 14:00 and current 14:25 give a difference of -25,
                    // shown as 14:00 (14:25); current 14:08 gives -8, shown as 14:00. Exactly 10
                    // minutes is not shown.
                    string flighttime = "";
                    if (!String.IsNullOrEmpty(flight.Current))
                    {
                        var plannedtime = Convert.ToDateTime(flight.Plan);
                        var estimatetime = Convert.ToDateTime(flight.Current);
                        var difference = plannedtime.Subtract(estimatetime).TotalMinutes;

                        if ((difference > 10) || (difference < -10))
                        {
                            // Substring(11, 5) takes characters 11 to 15, the HH:mm part of a
                            // yyyy-MM-ddTHH:mm value; shorter strings throw.
                            flighttime = flight.Plan.Substring(11, 5) + " (" + flight.Current.Substring(11, 5) + ")";
                        }
                        else
                        {
                            flighttime = flight.Plan.Substring(11, 5);
                        }
                    }
                    else
                    {
                        flighttime = flight.Plan.Substring(11, 5);
                    }

                    // FlightId comes from AmsId, which is how pin entries and the raw lists are
                    // matched back to rows.
                    var finalItem = new ListItem
                    {
                        Index = ItemIndex,
                        VisibilityFlight = true,
                        VisibilityHeader = false,
                        FlightNumber = flight.Name,
                        Airline = Airline.Name,
                        AirlineFlightNumber = flight.Name + "  " + Airline.Name,
                        City = flight.Origin.Name,
                        FlightId = flight.AmsId,
                        FlightTime = flighttime,
                        ImageAirlineUrl = new Uri(finalLogoUrl),
                        Terminal = flight.Terminal,
                        TerminalStatus = flight.Status,
                        DateString = group,
                        RowType = (int)FlightListAdapterDataType.Data,
                        Pinned = false,
                        FlightType = (int)Domain.Realm.FlightType.Arrival,
                        Version = flight.Version
                    };

                    // Only flight rows advance ItemIndex; the header did not.
                    groupFlightListItems.Add(finalItem);
                    ItemIndex += 1;
                }
                ItemIndex += 1;
            }
            return groupFlightListItems;
        }

        /// <summary>
        /// Sectioned variant of the arrival generator. It uses the same day grouping, airline
        /// fallback and time text, but each day becomes a TableItemGroup named with the date, and
        /// no header rows are emitted. ItemIndex is never incremented here, so every row's Index is
        /// 0.
        /// </summary>
        private ObservableCollection<TableItemGroup> GenerateTabledGroupedDataArrivals(List<AirportHubFlightListArrivalData> _flightListItemsList)
        {
            var groupFlightListItems = new ObservableCollection<TableItemGroup>();
            CultureInfo culture = new CultureInfo("de-DE");

            var query = from flight in _flightListItemsList
                        group flight by DateTime.Parse(flight.Plan).Date into newGroup
                        orderby newGroup.Key
                        select newGroup;

            int ItemIndex = 0;
            foreach (var dataGroup in query)
            {
                var group = dataGroup.Key.ToString("d", culture);

                // One section per distinct planned date, created before its flights so they can be
                // added to it directly.
                TableItemGroup currentGroup = new TableItemGroup();
                currentGroup.FlightItems = new ObservableCollection<ListItem>();
                currentGroup.Name = group;
                foreach (var flight in dataGroup)
                {
                    var Airline = Airlines.FirstOrDefault(x => x.Code == flight.Airline);
                    if (Airline == null)
                    {
                        Airline = new AirportHubResponseAirline();
                        Airline.Name = "Unbekannte Fluglinie";
                        Airline.SignUrl = "";
                    }

                    string flighttime = "";
                    if (!String.IsNullOrEmpty(flight.Current))
                    {
                        var plannedtime = Convert.ToDateTime(flight.Plan);
                        var estimatetime = Convert.ToDateTime(flight.Current);
                        var difference = plannedtime.Subtract(estimatetime).TotalMinutes;

                        if ((difference > 10) || (difference < -10))
                        {
                            flighttime = flight.Plan.Substring(11, 5) + " (" + flight.Current.Substring(11, 5) + ")";
                        }
                        else
                        {
                            flighttime = flight.Plan.Substring(11, 5);
                        }
                    }
                    else
                    {
                        flighttime = flight.Plan.Substring(11, 5);
                    }

                    var finalLogoUrl = Airline.SignUrl;


                    if (String.IsNullOrEmpty(finalLogoUrl))
                    {
                        finalLogoUrl = "http://www.agency.example/dummyLogo.png";
                    }
                    var finalItem = new ListItem
                    {
                        Index = ItemIndex,
                        VisibilityFlight = true,
                        VisibilityHeader = false,
                        FlightNumber = flight.Name,
                        Airline = Airline.Name,
                        AirlineFlightNumber = flight.Name + "  " + Airline.Name,
                        City = flight.Origin.Name,
                        FlightId = flight.AmsId,
                        FlightTime = flighttime,
                        ImageAirlineUrl = new Uri(finalLogoUrl),
                        Terminal = flight.Terminal,
                        TerminalStatus = flight.Status,
                        DateString = group,
                        RowType = (int)FlightListAdapterDataType.Data,
                        Pinned = false,
                        FlightType = (int)Domain.Realm.FlightType.Arrival,
                        Version = flight.Version
                    };

                    currentGroup.FlightItems.Add(finalItem);
                }

                // Sections are added in ascending date order, following the query's orderby.
                groupFlightListItems.Add(currentGroup);

            }

            return groupFlightListItems;
        }

        /// <summary>
        /// Departure flat-row generator. It matches the arrival one except that City comes from
        /// Destination and FlightType is Departure.
        /// </summary>
        private ObservableCollection<ListItem> GenerateGroupedDataDepartures(List<AirportHubFlightListDepartureData> _flightListItemsList)
        {
            var groupFlightListItems = new ObservableCollection<ListItem>();
            CultureInfo culture = new CultureInfo("de-DE");

            var query = from flight in _flightListItemsList
                        group flight by DateTime.Parse(flight.Plan).Date into newGroup
                        orderby newGroup.Key
                        select newGroup;

            int ItemIndex = 0;
            foreach (var dataGroup in query)
            {
                // Header and DateString use the same date text as in the arrival generator, so
                // both lists split days the same way.
                var group = dataGroup.Key.ToString("d", culture);
                groupFlightListItems.Add(new ListItem
                {
                    Index = ItemIndex,
                    HeaderDescription = group,
                    VisibilityFlight = false,
                    VisibilityHeader = true,
                    DateString = group
                });
                foreach (var flight in dataGroup)
                {
                    var Airline = Airlines.FirstOrDefault(x => x.Code == flight.Airline);
                    if (Airline == null)
                    {
                        Airline = new AirportHubResponseAirline();
                        Airline.Name = "Unbekannte Fluglinie";
                        Airline.SignUrl = "";
                    }

                    var finalLogoUrl = Airline.SignUrl;
                    if (String.IsNullOrEmpty(finalLogoUrl))
                    {
                        finalLogoUrl = "http://www.agency.example/dummyLogo.png";
                    }

                    string flighttime = "";
                    if (!String.IsNullOrEmpty(flight.Current))
                    {
                        var plannedtime = Convert.ToDateTime(flight.Plan);
                        var estimatetime = Convert.ToDateTime(flight.Current);
                        var difference = plannedtime.Subtract(estimatetime).TotalMinutes;

                        if ((difference > 10) || (difference < -10))
                        {
                            flighttime = flight.Plan.Substring(11, 5) + " (" + flight.Current.Substring(11, 5) + ")";
                        }
                        else
                        {
                            flighttime = flight.Plan.Substring(11, 5);
                        }
                    }
                    else
                    {
                        flighttime = flight.Plan.Substring(11, 5);
                    }

                    // Destination.Name is read without a null check, as the departure search also
                    // requires.
                    var finalItem = new ListItem
                    {
                        Index = ItemIndex,
                        VisibilityFlight = true,
                        VisibilityHeader = false,
                        FlightNumber = flight.Name,
                        Airline = Airline.Name,
                        AirlineFlightNumber = flight.Name + "  " + Airline.Name,
                        City = flight.Destination.Name,
                        FlightId = flight.AmsId,
                        FlightTime = flighttime,
                        ImageAirlineUrl = new Uri(finalLogoUrl),
                        Terminal = flight.Terminal,
                        TerminalStatus = flight.Status,
                        DateString = group,
                        RowType = (int)FlightListAdapterDataType.Data,
                        Pinned = false,
                        FlightType = (int)Domain.Realm.FlightType.Departure,
                        Version = flight.Version
                    };

                    groupFlightListItems.Add(finalItem);
                    ItemIndex += 1;
                }
                ItemIndex += 1;
            }
            return groupFlightListItems;
        }

        /// <summary>
        /// Departure sectioned generator. It matches the arrival sectioned one, with Destination as
        /// the city and every row's Index left at 0.
        /// </summary>
        private ObservableCollection<TableItemGroup> GenerateTabledGroupedDataDepartures(List<AirportHubFlightListDepartureData> _flightListItemsList)
        {
            var groupFlightListItems = new ObservableCollection<TableItemGroup>();
            CultureInfo culture = new CultureInfo("de-DE");

            var query = from flight in _flightListItemsList
                        group flight by DateTime.Parse(flight.Plan).Date into newGroup
                        orderby newGroup.Key
                        select newGroup;

            int ItemIndex = 0;
            foreach (var dataGroup in query)
            {
                var group = dataGroup.Key.ToString("d", culture);

                TableItemGroup currentGroup = new TableItemGroup();
                currentGroup.FlightItems = new ObservableCollection<ListItem>();
                currentGroup.Name = group;

                foreach (var flight in dataGroup)
                {
                    var Airline = Airlines.FirstOrDefault(x => x.Code == flight.Airline);
                    if (Airline == null)
                    {
                        Airline = new AirportHubResponseAirline();
                        Airline.Name = "Unbekannte Fluglinie";
                        Airline.SignUrl = "";
                    }

                    var finalLogoUrl = Airline.SignUrl;


                    if (String.IsNullOrEmpty(finalLogoUrl))
                    {
                        finalLogoUrl = "http://www.agency.example/dummyLogo.png";
                    }

                    string flighttime = "";
                    if (!String.IsNullOrEmpty(flight.Current))
                    {
                        var plannedtime = Convert.ToDateTime(flight.Plan);
                        var estimatetime = Convert.ToDateTime(flight.Current);
                        var difference = plannedtime.Subtract(estimatetime).TotalMinutes;

                        if ((difference > 10) || (difference < -10))
                        {
                            flighttime = flight.Plan.Substring(11, 5) + " (" + flight.Current.Substring(11, 5) + ")";
                        }
                        else
                        {
                            flighttime = flight.Plan.Substring(11, 5);
                        }
                    }
                    else
                    {
                        flighttime = flight.Plan.Substring(11, 5);
                    }

                    var finalItem = new ListItem
                    {
                        Index = ItemIndex,
                        VisibilityFlight = true,
                        VisibilityHeader = false,
                        FlightNumber = flight.Name,
                        Airline = Airline.Name,
                        AirlineFlightNumber = flight.Name + "  " + Airline.Name,
                        City = flight.Destination.Name,
                        FlightId = flight.AmsId,
                        FlightTime = flighttime,
                        ImageAirlineUrl = new Uri(finalLogoUrl),
                        Terminal = flight.Terminal,
                        TerminalStatus = flight.Status,
                        DateString = group,
                        RowType = (int)FlightListAdapterDataType.Data,
                        Pinned = false,
                        FlightType = (int)Domain.Realm.FlightType.Departure,
                        Version = flight.Version
                    };

                    currentGroup.FlightItems.Add(finalItem);

                }

                groupFlightListItems.Add(currentGroup);

            }
            return groupFlightListItems;
        }

        /// <summary>
        /// Personal flat rows. The input is first ordered by parsed Plan, so days and the flights
        /// within each day are in time order, unlike the arrival and departure generators, which
        /// keep input order within a day.
        /// </summary>
        private ObservableCollection<ListItem> GenerateGroupedDataPersonal(List<AirportHubFlightListPersonalData> _flightListItemsList)
        {
            var groupFlightListItems = new ObservableCollection<ListItem>();
            CultureInfo culture = new CultureInfo("de-DE");

            // The inner OrderBy sorts flights by time; the outer orderby then sorts the day
            // groups, and grouping keeps the sorted order inside each day.
            var query = from flight in
                            _flightListItemsList.OrderBy(x => DateTime.Parse(x.Plan))
                        group flight by DateTime.Parse(flight.Plan).Date into newGroup
                        orderby newGroup.Key
                        select newGroup;

            int ItemIndex = 0;
            foreach (var dataGroup in query)
            {
                var group = dataGroup.Key.ToString("d", culture);
                groupFlightListItems.Add(new ListItem
                {
                    Index = ItemIndex,
                    HeaderDescription = group,
                    VisibilityFlight = false,
                    VisibilityHeader = true,
                    DateString = group
                });
                foreach (var flight in dataGroup)
                {
                    var Airline = Airlines.FirstOrDefault(x => x.Code == flight.Airline);
                    if (Airline == null)
                    {
                        Airline = new AirportHubResponseAirline();
                        Airline.Name = "Unbekannte Fluglinie";
                        Airline.SignUrl = "";
                    }

                    var finalLogoUrl = Airline.SignUrl;


                    if (String.IsNullOrEmpty(finalLogoUrl))
                    {
                        finalLogoUrl = "http://www.agency.example/dummyLogo.png";
                    }

                    // The flight kind is inferred, not read. A non-null Destination means a
                    // departure with the destination as city; otherwise it is an arrival with
                    // Origin as city. An item with both sides null throws here.
                    var city = "";
                    int flightType = 0;
                    if (flight.Destination != null)
                    {
                        city = flight.Destination.Name;
                        flightType = (int)Domain.Realm.FlightType.Departure;
                    }
                    else
                    {
                        city = flight.Origin.Name;
                        flightType = (int)Domain.Realm.FlightType.Arrival;
                    }

                    string flighttime = "";
                    if (!String.IsNullOrEmpty(flight.Current))
                    {
                        var plannedtime = Convert.ToDateTime(flight.Plan);
                        var estimatetime = Convert.ToDateTime(flight.Current);
                        var difference = plannedtime.Subtract(estimatetime).TotalMinutes;

                        if ((difference > 10) || (difference < -10))
                        {
                            flighttime = flight.Plan.Substring(11, 5) + " (" + flight.Current.Substring(11, 5) + ")";
                        }
                        else
                        {
                            flighttime = flight.Plan.Substring(11, 5);
                        }
                    }
                    else
                    {
                        flighttime = flight.Plan.Substring(11, 5);
                    }
                    // FlightType is set from the inferred kind, so UpdateNotification and pin
                    // calls made from a personal row use the matching list.
                    var finalItem = new ListItem
                    {
                        Index = ItemIndex,
                        VisibilityFlight = true,
                        VisibilityHeader = false,
                        Airline = Airline.Name,
                        FlightNumber = flight.Name,
                        AirlineFlightNumber = flight.Name + "  " + Airline.Name,
                        City = city,
                        FlightId = flight.AmsId,
                        FlightTime = flighttime,
                        ImageAirlineUrl = new Uri(finalLogoUrl),
                        Terminal = flight.Terminal,
                        TerminalStatus = flight.Status,
                        DateString = group,
                        RowType = (int)FlightListAdapterDataType.Data,
                        Version = flight.Version,
                        FlightType = flightType,
                        Pinned = false
                    };

                    groupFlightListItems.Add(finalItem);
                    ItemIndex += 1;
                }
                ItemIndex += 1;

            }
            return groupFlightListItems;
        }

        /// <summary>
        /// Sectioned personal rows, with the same time ordering and kind inference as
        /// GenerateGroupedDataPersonal. Every row's Index stays 0.
        /// </summary>
        private ObservableCollection<TableItemGroup> GenerateTabledGroupedPersonals(List<AirportHubFlightListPersonalData> _flightListItemsList)
        {
            var groupFlightListItems = new ObservableCollection<TableItemGroup>();
            CultureInfo culture = new CultureInfo("de-DE");

            var query = from flight in
                            _flightListItemsList.OrderBy(x => DateTime.Parse(x.Plan))
                        group flight by DateTime.Parse(flight.Plan).Date into newGroup
                        orderby newGroup.Key
                        select newGroup;

            int ItemIndex = 0;
            foreach (var dataGroup in query)
            {
                var group = dataGroup.Key.ToString("d", culture);

                TableItemGroup currentGroup = new TableItemGroup();
                currentGroup.FlightItems = new ObservableCollection<ListItem>();
                currentGroup.Name = group;

                foreach (var flight in dataGroup)
                {
                    var Airline = Airlines.FirstOrDefault(x => x.Code == flight.Airline);
                    if (Airline == null)
                    {
                        Airline = new AirportHubResponseAirline();
                        Airline.Name = "Unbekannte Fluglinie";
                        Airline.SignUrl = "";
                    }
                    var finalLogoUrl = Airline.SignUrl;
                    if (String.IsNullOrEmpty(finalLogoUrl))
                    {
                        finalLogoUrl = "http://www.agency.example/dummyLogo.png";
                    }

                    // The same Destination-first rule as the flat personal generator, so both
                    // personal views agree on city and kind.
                    var city = "";
                    int flightType = 0;
                    if (flight.Destination != null)
                    {
                        city = flight.Destination.Name;
                        flightType = (int)Domain.Realm.FlightType.Departure;
                    }
                    else
                    {
                        city = flight.Origin.Name;
                        flightType = (int)Domain.Realm.FlightType.Arrival;
                    }

                    string flighttime = "";
                    if (!String.IsNullOrEmpty(flight.Current))
                    {
                        var plannedtime = Convert.ToDateTime(flight.Plan);
                        var estimatetime = Convert.ToDateTime(flight.Current);
                        var difference = plannedtime.Subtract(estimatetime).TotalMinutes;

                        if ((difference > 10) || (difference < -10))
                        {
                            flighttime = flight.Plan.Substring(11, 5) + " (" + flight.Current.Substring(11, 5) + ")";
                        }
                        else
                        {
                            flighttime = flight.Plan.Substring(11, 5);
                        }
                    }
                    else
                    {
                        flighttime = flight.Plan.Substring(11, 5);
                    }
                    var finalItem = new ListItem
                    {
                        Index = ItemIndex,
                        VisibilityFlight = true,
                        VisibilityHeader = false,
                        FlightNumber = flight.Name,
                        Airline = Airline.Name,
                        AirlineFlightNumber = flight.Name + "  " + Airline.Name,
                        City = city,
                        FlightId = flight.AmsId,
                        FlightTime = flighttime,
                        ImageAirlineUrl = new Uri(finalLogoUrl),
                        Terminal = flight.Terminal,
                        TerminalStatus = flight.Status,
                        DateString = group,
                        RowType = (int)FlightListAdapterDataType.Data,
                        Version = flight.Version,
                        FlightType = flightType,
                        Pinned = false
                    };

                    currentGroup.FlightItems.Add(finalItem);
                }

                groupFlightListItems.Add(currentGroup);

            }

            return groupFlightListItems;
        }
        #endregion

        #region i18n

        /// <summary>
        /// Map from key to display text for the current language. LoadTranslations replaces it as a
        /// whole.
        /// </summary>
        public Dictionary<String, String> Translations { get; set; }

        /// <summary>
        /// Loads the built-in texts for DE or EN, ignoring case. Any other id leaves Translations
        /// empty, because the dictionary is cleared first and only the two known ids refill it.
        /// </summary>
        public void LoadTranslations(string languageId)
        {
            Translations.Clear();

            // English texts as a verbatim JSON literal, with doubled quotes standing for JSON
            // quotes. Both literals define the same keys, so switching language swaps values
            // without changing the key set.
            string jsonStringComplete = @"{
				""Table_Header_Arrival"":""Arrival"",
				""Table_Header_Departure"":""Departure"",
				""Table_Header_Personal"":""My Flights"",
				""SearchBox_Placeholder"":""Find flight"",
				""LastUpdated_1Minute"":""Last updated a minute ago"",
				""LastUpdated_Pre"":""Last updated {0} ago."",
				""LastUpdated_Minutes"":""minutes"",
				""PullText"":""Pull to refresh"",
				""RefreshText"":""Release now"",
				""LastUpdated_Init"":""Updated just now"",
				""NoLimit_Warranty"":""All data without guarantee"",
				""NotificationForFlight"":""Notifications for flight"",
				""From"":""from"",
				""Arrival_Terminal"":""Arrival at"",
				""Plan_Text"":""Schedule"",
				""Estimated_Text"":""Erwartet"",
				""Today"":""Today"",
				""Tomorrow"":""Tomorrow"",
				""Time_Post"":"""",
				""To"":""to"",
				""Departure_Terminal"":""Departure from"",
				""GroundService_Headline"":""Passenger handling by"",
				""Baggage_Handling"":""Passenger handling"",
				""FlightsOperatingAirline_Headline"":""Contact details for"",
				""FlightsPushActivation_Headline"":""Notifications for this flight"",
				""Activate_Push"":""Activate notifications"",
				""Deactivate_Push"":""Deactivate notifications"",
				""SecurityCheckPoints_Headline"":""Security Wait Times"",
				""No_Personal_Flights"":""No flights added."",
				""SecurityCheckPoints_Testmode"":""This feature is in test mode"",
				""Load_Data_Info"":""?"",
				""Back"":""Back"",
				""Current_Status_Flight"":""Current status for flight"",
				""Check_Status"":""Refreshing status"",
				""Sorry_No_Data"":""UNABLE TO RETRIEVE DATA"",
				""Check_Connection"":""Please check your connection"",
				""Check_Connection2"":""and retry"",
				""Try_Again"":""Retry"",
				""Data_Current_Flight_Not_Available"":""Unable to retrieve data for flight"",
				""No_Internet"":""Not connected"",
				""Estimate_Text"": ""Expected"",
				""TouchDown_Text"":""Landed"",
				""OnBlocks_Text"":""On block"",
				""Takeoff_Text"":""Departed"",
				""OffBlocks_Text"":""Off block"",
				""Website_Text"":""Website"",
				""none"":""Schedule"",
				""delayed"":""Delayed"",
				""cancelled"":""Cancelled"",
				""boarding"":""Boarding"",
				""boarded"":""Boarded"",
				""offblocks"":""Off block"",
				""onblocks"":""On block"",
				""reonblocks"":""On block"",
				""departed"":""Departed"",
				""enroute"":""Enroute"",
				""approaching"":""Approaching"",
				""waitloop"":""Holding pattern"",
				""hold"":""Hold"",
				""arrived"":""Arrived"",
				""landed"":""Landed"",
				""baggage"":""Baggage"",
				""baggagecomplete"":""Baggage complete"",
				""endbaggage"":""End of baggage"",
				""Loading_Progress"":""Loading..."",
				""DataProtectionNotAccepted"":""Please accept the privacy policy in order to activate notifications."",
				""Show_DataProtection"":""View privacy policy"",
				""DataProtectionAccepted"":""Accept privacy policy"",
                ""SecurityCheckPoints_Closed"":""closed"",
                ""SecurityCheckPoints_Inoperative"":""possible with restrictions"",
                ""SecurityCheckPoints_NoWaitingTime"":""no waiting time"",
                ""SecurityCheckPoints_Minute"":""min"",
                ""SecurityCheckPoints_Minutes"":""min""
				}
				";

            // German texts with the same keys; its flight status keys map to empty strings.
            string jsonStringCompleteGer = @"{
			""Table_Header_Arrival"":""Ankunft"",
			""Table_Header_Departure"":""Abflug"",
			""Table_Header_Personal"":""Meine Flüge"",
			""SearchBox_Placeholder"":""Flug suchen"",
			""LastUpdated_1Minute"":""Letzte Aktualisierung vor einer Minute"",
			""LastUpdated_Pre"":""Letzte Aktualisierung vor {0}"",
			""LastUpdated_Minutes"":""Minuten"",
			""PullText"":""Nach unten ziehen"",
			""RefreshText"":""Jetzt loslassen"",
			""LastUpdated_Init"":""Gerade aktualisiert"",
			""NoLimit_Warranty"":""Alle Angaben ohne Gewähr"",
			""NotificationForFlight"":""Benachrichtigungen zu Flug"",
			""From"":""aus"",
			""Arrival_Terminal"":""Ankunft in"",
			""Plan_Text"":""Plan"",
			""Estimated_Text"":""Erwartet"",
			""Today"":""Heute"",
			""Tomorrow"":""Morgen"",
			""Time_Post"":""Uhr"",
			""To"":""nach"",
			""Departure_Terminal"":""Abflug in"",
			""GroundService_Headline"":""Passagierabfertigung durch"",
			""Baggage_Handling"":""Gepäckabfertigung"",
			""FlightsOperatingAirline_Headline"":""Direkter Kontakt zu"",
			""FlightsPushActivation_Headline"":""Benachrichtigungen zu Flug"",
			""Activate_Push"":""Benachrichtigungen aktivieren"",
			""Deactivate_Push"":""Benachrichtigungen deaktivieren"",
			""SecurityCheckPoints_Headline"":""Aktuelle Wartezeit Personenkontrolle"",
			""No_Personal_Flights"":""Keine persönlichen Flüge"",
			""SecurityCheckPoints_Testmode"":""Diese Anzeige befindet sich momentan im Testbetrieb"",
			""Load_Data_Info"":""?"",
			""Back"":""Zurück"",
			""Current_Status_Flight"":""Aktueller Status von Flug"",
			""Check_Status"":""Überprüfe Status"",
			""Sorry_No_Data"":""LEIDER KONNTEN KEINE DATEN ABGERUFEN WERDEN"",
			""Check_Connection"":""Bitte überprüfen Sie ihre Internet-Verbindung"",
			""Check_Connection2"":""und versuchen Sie es erneut."",
			""Try_Again"":""Erneut versuchen"",
			""Data_Current_Flight_Not_Available"":""Daten für aktuellen Flug nicht abrufbar"",
			""No_Internet"":""Keine Internetverbindung"",
			""Estimate_Text"": ""Erwartet"",
			""TouchDown_Text"":""Gelandet"",
			""OnBlocks_Text"":""Parkposition"",
			""Takeoff_Text"":""Gestartet"",
			""OffBlocks_Text"":""Abgerollt"",
			""Website_Text"":""Webseite"",
			""none"":"""",
			""delayed"":"""",
			""cancelled"":"""",
			""boarding"":"""",
			""boarded"":"""",
			""offblocks"":"""",
			""onblocks"":"""",
			""reonblocks"":"""",
			""departed"":"""",
			""enroute"":"""",
			""approaching"":"""",
			""waitloop"":"""",
			""hold"":"""",
			""arrived"":"""",
			""landed"":"""",
			""baggage"":"""",
			""baggagecomplete"":"""",
			""endbaggage"":"""",
			""Loading_Progress"":""Laden..."",
			""DataProtectionNotAccepted"":""Bitte akzeptieren Sie die Datenschutzbestimmungen, um Benachrichtigungen aktivieren zu können."",
			""Show_DataProtection"":""Datenschutzbestimmungen anzeigen"",
			""DataProtectionAccepted"":""Datenschutzbestimmungen gelesen und akzeptiert"",
            ""SecurityCheckPoints_Closed"":""geschlossen"",
            ""SecurityCheckPoints_Inoperative"":""mit Einschränkungen möglich"",
            ""SecurityCheckPoints_NoWaitingTime"":""Keine Wartezeit"",
            ""SecurityCheckPoints_Minute"":""Min"",
            ""SecurityCheckPoints_Minutes"":""Min""
            }
";

            // ToUpper makes de and De select the German set. The dictionary is replaced by a new
            // instance rather than filled, so earlier references to Translations keep the cleared
            // dictionary.
            switch (languageId.ToUpper())
            {
                case "DE":
                    Translations = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonStringCompleteGer);
                    break;
                case "EN":
                    Translations = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonStringComplete);
                    break;
                default:
                    break;
            }
        }


        #endregion i18n

        /// <summary>
        /// Loads the pinned flights from local storage
        /// </summary>
        public async Task GetPinnedFlights()
        {
            try 
            {
                // Reads the JSON the pin methods saved under pinnedFlights. Any failure is
                // swallowed and PinnedFlights keeps its previous value; ExecuteSyncInitsCommand
                // replaces a null result with an empty list.
                PinnedFlights = JsonConvert.DeserializeObject<List<PinnedFlightItem>>(await jsonSaver.GetJson("pinnedFlights"));
            }
            catch(Exception e)
            {
            }
        }
    }
}
