/*
 * Hosts the flight board: three swipeable list tabs (arrivals, departures, pinned personal
 * flights) backed by a shared FlightsViewModel, plus a slide-down web menu and an info panel.
 * OnCreate loads translations, builds the tabs and fragments, then awaits InitFragments, which
 * syncs data and gives each fragment a fresh FlightsAdapter. Search text, tab changes, resume,
 * manual refresh and reconnection all re-filter or re-sync the view model and push its grouped
 * lists into the matching adapter. A one-second timer recolors the status bar by how long ago the
 * visible tab was last updated. The isSearchClear flag carries state from a tab change into the
 * next search-change event.
 */
using Android.App;
using Android.OS;
using Android.Animation;
using System.Timers;
using System;
using Android.Widget;
using System.Collections.Generic;
using CalneTix.Core.ViewModels;
using LanreRix.Droid.Fragments;
using System.Threading.Tasks;
using Android.Views;
using Android.Content;

using System.Globalization;
using Android.Webkit;
using System.Linq;
using CalneTix.Core.Helpers;
using Newtonsoft.Json;
using Android.Gms.Common;
using Android.Util;
using WindowsAzure.Messaging;
using Android.Support.V4.View;
using Android.Support.Design.Widget;
using static Android.Support.Design.Widget.TabLayout;
using Android.Support.V4.App;
using Android.Net;
using CalneTix.Core;
using CalneTix.Core.Models;
using Android.Support.V7.App;

namespace LanreRix.Droid
{
    /// <summary>
    /// Portrait only; listing orientation, keyboard and screen-size changes stops the activity from
    /// being recreated on those changes, so fragments, adapters and the running timer are kept.
    /// </summary>
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class MainActivity : BaseActivity<FlightsViewModel>
    {
        int count = 1;
        private const string TAG = "MainActivity";

        /// <summary>
        /// Language code from the view model; it picks the translations, the info fragment, the
        /// menu page and the adapters' text.
        /// </summary>
        private string currentLanguage;
        /// <summary>
        /// Ticks every second on a thread-pool thread and drives the "last updated" status bar; it
        /// is stopped in OnDestroy.
        /// </summary>
        private System.Timers.Timer _timer;
        private int _countSeconds;
        private CultureInfo ci;

        /// <summary>
        /// These two flags make the toolbar buttons toggle, and they let OnBackPressed close an
        /// open panel before leaving.
        /// </summary>
        private bool isMenuOpen = false;
        private bool isInfoOpen = false;
        private bool departureFirstLoad = true;
        private string apiHost = "api.hub.airport.example";

        /// <summary>
        /// Created in SetupViewPager; InitFragments later assigns their list adapters, so those
        /// must exist first.
        /// </summary>
        ArrivalFlightListFragment arrivalFragment;
        DepartureFlightListFragment departureFragment;
        PersonalFlightListFragment personalFragment;


        LinearLayout linearLayoutStatus;
        SearchView searchViewFlights;
        /// <summary>
        /// Null until InitFragments has finished at least once; OnResume checks this before
        /// reloading.
        /// </summary>
        FlightsAdapter arrivalAdapter;
        FlightsAdapter departureAdapter;
        FlightsAdapter personalAdapter;

        LinearLayout main_content;
        LinearLayout menu_content;
        LinearLayout linearLayoutStatusBar;
        LinearLayout linearLayoutStatusBarImage;
        LinearLayout linearLayoutImage;
        LinearLayout info_content;
        LinearLayout panelSearch;

        TextView textViewLastUpdate;
        ImageButton imageButtonPinned;
        TextView textViewCommentUpdate;
        TextView txtNoPersonalFlights;

        ViewPager viewPager;
        private bool isSearchClear;
        WebView webViewMenu;
                
        NetworkInfo activeConnection;
        ConnectivityManager connectivityManager;        

        public static MainActivity instance = null;

        /// <summary>
        /// Must match the channel id used when notifications are posted on API 26 and later.
        /// </summary>
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        /// <summary>
        /// Connectivity at startup, read from the shared connectivity plugin.
        /// </summary>
        private bool appHasConnection = false;

        private void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            // Creating a channel whose id already exists does not add a second one, so running
            // this on every launch is harmless.
            var channel = new NotificationChannel(CHANNEL_ID,
                "FCM Notifications",
                NotificationImportance.Default)
            {
                Description = "Notification Channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        /// <summary>
        /// A nonzero flightId extra opens the detail screen for that flight; 0 is the default when
        /// the extra is missing, so no flight is opened then.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            var flightId = intent.GetLongExtra("flightId", 0);
            var flightType = intent.GetIntExtra("flightType", 0);

            if (flightId != 0)
            {
                if (viewModel.CurrentStack == 0)
                {
                    LoadDetailActivity(flightId, flightType);
                }
                else
                {
                    LoadDetailActivity(flightId, flightType);
                }
            }
        }

        /// <summary>
        /// viewModel is read before base.OnCreate, so it must already be available at this point.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            currentLanguage = viewModel.GetCurrentLanguage();

            // Read now, but used only after the lists are loaded, so the detail screen opens on
            // top of a filled board.
            var flightId = Intent.GetLongExtra("flightId", 0);
            var flightType = Intent.GetIntExtra("flightType", 0);

            base.OnCreate(bundle);

            connectivityManager = (ConnectivityManager)this.GetSystemService(Android.Content.Context.ConnectivityService);

            var current = Plugin.Connectivity.CrossConnectivity.Current;

            appHasConnection = current.IsConnected;

            // Removed again in OnDestroy; the plugin's Current object is shared, and while
            // subscribed it holds a reference to this activity.
            current.ConnectivityChanged += CurrentConnection_ConnectivityChanged;

            // Stores the active network info in activeConnection.
            IsNetworkReachable();

            // Translations must be loaded before the progress title and before SetupViewPager,
            // which reads the tab titles from them.
            viewModel.LoadTranslations(currentLanguage);

            progress.SetTitle(viewModel.Translations["Loading_Progress"]);

            SetContentView(Resource.Layout.Main);
            
            // Interval is in milliseconds, so Elapsed fires about once a second.
            _timer = new System.Timers.Timer();
            _timer.Interval = 1000;
            _countSeconds = 0;
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();

            ci = new CultureInfo("de-DE");

            viewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
            var tabLayout = FindViewById<TabLayout>(Resource.Id.tabLayout);
            main_content = FindViewById<LinearLayout>(Resource.Id.main_content);
            menu_content = FindViewById<LinearLayout>(Resource.Id.menu_content);
            info_content = FindViewById<LinearLayout>(Resource.Id.info_content);

            // Needs currentLanguage, which was set at the top of OnCreate.
            GenerateInfoView();

            searchViewFlights = FindViewById<SearchView>(Resource.Id.searchViewFlights);
            linearLayoutStatus = FindViewById<LinearLayout>(Resource.Id.linearLayoutStatus);
            webViewMenu = FindViewById<WebView>(Resource.Id.webView1);
            textViewLastUpdate = FindViewById<TextView>(Resource.Id.textViewLastUpdate);
            imageButtonPinned = FindViewById<ImageButton>(Resource.Id.imageButtonPinned);
            linearLayoutStatusBar = FindViewById<LinearLayout>(Resource.Id.linearLayoutStatusBar);
            linearLayoutStatusBarImage = FindViewById<LinearLayout>(Resource.Id.linearLayoutStatusBarImage);
            linearLayoutImage = FindViewById<LinearLayout>(Resource.Id.linearLayout);
            textViewCommentUpdate = FindViewById<TextView>(Resource.Id.textViewCommentUpdate);
            txtNoPersonalFlights = FindViewById<TextView>(Resource.Id.txtNoPersonalFlights);
            panelSearch = FindViewById<LinearLayout>(Resource.Id.panelSearch);

            // JavaScript is enabled so the menu page loaded at the end of OnCreate can run its
            // scripts.
            webViewMenu.SetWebViewClient(new HelloWebViewClient(this));
            webViewMenu.Settings.JavaScriptEnabled = true;

            searchViewFlights.QueryTextSubmit += SearchViewFlights_QueryTextSubmit;
            searchViewFlights.QueryTextChange += SearchViewFlights_QueryTextChange;
            searchViewFlights.Click += SearchViewFlights_Click;
            menu_content.Visibility = ViewStates.Gone;
            info_content.Visibility = ViewStates.Gone;
            // SetupViewPager creates the three fragments; InitFragments uses them later.
            if (viewPager != null)
                SetupViewPager(viewPager);
            tabLayout.SetupWithViewPager(viewPager);

            linearLayoutStatusBar.Click += LinearLayoutStatusBar_Click;

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            var menu = toolbar.FindViewById<ImageButton>(Resource.Id.imageButtonMenu);
            // Toggles the menu panel; ShowMenu closes the info panel first if it is open.
            menu.Click += delegate
            {
                if (isMenuOpen == false)
                {
                    ShowMenu();
                }
                else
                {
                    HideMenu();
                }
            };

            imageButtonPinned.Click += ImageButtonPinned_Click;

            var info = toolbar.FindViewById<ImageButton>(Resource.Id.imageButtonInfo);
            info.Click += delegate
            {
                if (isInfoOpen == false)
                {
                    ShowInfo();
                }
                else
                {
                    HideInfo();
                }
            };

            SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            SupportActionBar.SetHomeButtonEnabled(false);
            SupportActionBar.SetDisplayShowTitleEnabled(false);

            // Logs every extra for debugging; GetString returns null for extras that are not
            // strings.
            if (Intent.Extras != null)
            {
                foreach (var key in Intent.Extras.KeySet())
                {
                    var value = Intent.Extras.GetString(key);
                    Android.Util.Log.Debug(TAG, "Key: {0} Value: {1}", key, value);
                }
            }

            CreateNotificationChannel();

            // While this await runs, OnCreate has already returned, so OnResume can run before the
            // adapters exist.
            progress.Show();

            await InitFragments();

            progress.Hide();

            // All three tabs count as fresh now, so the status bar starts in its normal colors.
            viewModel.LastUpdatedDeparted = viewModel.LastUpdatedPersonal = viewModel.LastUpdatedArrivals = DateTime.Now;

            // Subscribed only after InitFragments, because the handler casts each fragment's
            // ListAdapter, which is not set before then.
            tabLayout.TabSelected += TabLayout_TabSelected;

            textViewCommentUpdate.Text = viewModel.Translations["NoLimit_Warranty"];
            txtNoPersonalFlights.Text = viewModel.Translations["No_Personal_Flights"];

            if (flightId != 0)
            {
                if (viewModel.CurrentStack == 0)
                {
                    LoadDetailActivity(flightId, flightType);
                }
                else
                {
                    LoadDetailActivity(flightId, flightType);
                }
            }

            searchViewFlights.Touch += SearchViewFlights_Touch;

            // CurrentStack is increased after the possible detail launch, so the check above sees
            // the value from before this instance.
            viewModel.CurrentStack++;
            await viewModel.GetMenuData(currentLanguage);            
            // Loads the menu page for the lowercased language code.
            webViewMenu.LoadUrl("https://apps.airport.example/static/menu/" + currentLanguage.ToLower() + ".aspx");
        }

        protected override void OnDestroy()
        {
            Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged -= CurrentConnection_ConnectivityChanged;
            _timer.Stop();
            base.OnDestroy();
        }

        /// <summary>
        /// On reconnect the lists are synced again and fresh adapters are installed; when the
        /// connection drops, each tab shows its error state. The previous content stays in the
        /// adapters.
        /// </summary>
        private async void CurrentConnection_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            if (e.IsConnected == true)
            {
                progress.Show();

                await InitFragments();

                arrivalFragment.ShowError(false);
                departureFragment.ShowError(false);
                personalFragment.ShowError(false);

                try
                {
                    // Any exception from reloading the menu page is caught and ignored, so the
                    // progress dialog is still hidden below.
                    webViewMenu.Reload();
                }
                catch (Exception)
                {
                }

                progress.Hide();
            }
            else
            {
                arrivalFragment.ShowError(true);
                departureFragment.ShowError(true);
                personalFragment.ShowError(true);
            }
        }

        /// <summary>
        /// When the box held text, clearing it raises QueryTextChange, which reloads the unfiltered
        /// list for the current tab.
        /// </summary>
        private void SearchViewFlights_Touch(object sender, View.TouchEventArgs e)
        {
            searchViewFlights.SetQuery("", true);
            searchViewFlights.Focusable = true;
            searchViewFlights.Iconified = false;
            searchViewFlights.RequestFocusFromTouch();
        }

        private void SearchViewFlights_Click(object sender, EventArgs e)
        {
            searchViewFlights.Activated = true;
            searchViewFlights.Enabled = true;
            searchViewFlights.Pressed = true;
            searchViewFlights.Selected = true;            
        }

        private async void LinearLayoutStatusBar_Click(object sender, EventArgs e)
        {
            await RefreshData();
        }

        /// <summary>
        /// Syncs only the visible tab, chosen by pager position (0 arrivals, 1 departures, 2
        /// personal, the order set in SetupViewPager). For arrivals and departures an empty result
        /// leaves the list and its timestamp unchanged, so the status bar keeps aging. For example,
        /// if a sync 20 minutes after the last good one returns nothing, the bar stays in its
        /// highlighted colors. The personal tab is always reloaded, even when empty. When offline,
        /// all three tabs show their error state.
        /// </summary>
        private async Task RefreshData()
        {
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                var tab = viewPager.CurrentItem;
                
                FlightsAdapter adapter;

                switch (tab)
                {
                    case 0:                        
                        progress.Show();
                        await viewModel.ExecuteSyncArrivalsCommand();                        
                        progress.Hide();
                        // A successful sync also clears the error state on the other two tabs and
                        // resets the search box, because the new list is unfiltered.
                        if (viewModel.Arrivals.Count > 0)
                        {
                            this.SetErrorDepartures(false);
                            this.SetErrorPersonals(false);
                            this.ClearSearchView();
                            // Reads the adapter back from the fragment because InitFragments may
                            // have replaced it since startup.
                            adapter = (FlightsAdapter)arrivalFragment.ListView.Adapter;
                            adapter.ReloadFlights(viewModel.GroupedArrivals.ToList());
                            viewModel.LastUpdatedArrivals = DateTime.Now;
                        }
                        break;

                    case 1:
                        progress.Show();
                        await viewModel.ExecuteSyncDeparturesCommand();                           
                        progress.Hide();
                        if (viewModel.Departures.Count > 0)
                        {
                            this.SetErrorArrivals(false);
                            this.SetErrorPersonals(false);
                            this.ClearSearchView();
                            adapter = (FlightsAdapter)departureFragment.ListView.Adapter;
                            adapter.ReloadFlights(viewModel.GroupedDepartures.ToList());
                            viewModel.LastUpdatedDeparted = DateTime.Now;
                        }
                        break;

                    case 2:
                        progress.Show();                        
                        await viewModel.ExecuteSyncPersonalsCommand();                        
                        progress.Hide();
                        this.ClearSearchView();
                        adapter = (FlightsAdapter)personalFragment.ListView.Adapter;
                        adapter.ReloadFlights(viewModel.GroupedPersonal.ToList());
                        viewModel.LastUpdatedPersonal = DateTime.Now;
                        break;
                }
            }
            else
            {
                arrivalFragment.ShowError(true);
                departureFragment.ShowError(true);
                personalFragment.ShowError(true);
            }
        }        

        private async void ImageButtonPinned_Click(object sender, EventArgs e)
        {
            await RefreshData();
        }

        /// <summary>
        /// Passes the same two extras that OnCreate and OnNewIntent read, so a detail screen can be
        /// opened from a notification or from the list.
        /// </summary>
        public void LoadDetailActivity(long flightId, int flightType)
        {
            var intent = new Intent(this, typeof(FlightDetailActivity));
            intent.PutExtra("flightId", flightId);
            intent.PutExtra("flightType", flightType);
            StartActivity(intent);
        }

        /// <summary>
        /// Passing false for submit means no submit event, but changing the text can still raise
        /// QueryTextChange.
        /// </summary>
        public void ClearSearchView()
        {
            searchViewFlights.SetQuery("", false);
            searchViewFlights.Iconified = true;
            searchViewFlights.ClearFocus();
        }

        /// <summary>
        /// Returns true only when there is an active network and it reports connected; the result
        /// is also stored in activeConnection.
        /// </summary>
        public bool IsNetworkReachable()
        {
            activeConnection = connectivityManager.ActiveNetworkInfo;

            if ((activeConnection != null) && activeConnection.IsConnected)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only drops focus, which hides the keyboard; filtering already happened in
        /// QueryTextChange as the user typed.
        /// </summary>
        void SearchViewFlights_QueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs e)
        {
            searchViewFlights.ClearFocus();
        }

        public void SetErrorArrivals(bool errorStatus)
        {
            arrivalFragment.ShowError(errorStatus);
        }
        public void SetErrorDepartures(bool errorStatus)
        {
            departureFragment.ShowError(errorStatus);
        }
        public void SetErrorPersonals(bool errorStatus)
        {
            personalFragment.ShowError(errorStatus);
        }

        /// <summary>
        /// Adds the German info fragment when the language code is "DE" in any letter case, and the
        /// English one otherwise. It uses the framework FragmentManager, while the tab fragments
        /// use SupportFragmentManager.
        /// </summary>
        private void GenerateInfoView()
        {
            var transaction = FragmentManager.BeginTransaction();

            if (currentLanguage.ToUpper().Equals("DE"))
            {
                Info_FragmentDe info_frag = new Info_FragmentDe(viewModel);
                transaction.Add(Resource.Id.info_content, info_frag, "info_Fragment");
            }
            else
            {
                Info_FragmentEn info_frag = new Info_FragmentEn(viewModel);
                transaction.Add(Resource.Id.info_content, info_frag, "info_Fragment");
            }

            transaction.Commit();

        }

        /// <summary>
        /// Shows a dialog that has no title and that the user cannot dismiss with back or by
        /// tapping outside.
        /// </summary>
        private void GenerateNoConnectionView()
        {
            var transaction = FragmentManager.BeginTransaction();

            NoConnectionFragment info_frag = new NoConnectionFragment();
            info_frag.Cancelable = false;
            info_frag.SetStyle(DialogFragmentStyle.NoTitle, 0);
            info_frag.Show(transaction, "noConnectionFragment");
        }

        /// <summary>
        /// Reapplies the current search text to each tab whose adapter exists. On the first resume,
        /// OnCreate is usually still awaiting InitFragments, so the adapters are null and nothing
        /// is reloaded. Each call clears isSearchClear, so only the first call can take the
        /// unfiltered branch.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (arrivalAdapter != null)
            {
                LoadArrivalFlights(searchViewFlights.Query);
            }

            if (departureAdapter != null)
            {
                LoadDepartureFlights(searchViewFlights.Query);
            }

            if (personalAdapter != null)
            {
                LoadPersonalFlights(searchViewFlights.Query);
            }
        }

        /// <summary>
        /// Sets isSearchClear before clearing the query. The change event that SetQuery raises then
        /// reloads the new tab unfiltered instead of searching; the pager was moved first, so that
        /// event reaches the new tab. If the query was already empty, no event fires and the flag
        /// stays set until the next change.
        /// </summary>
        private async void TabLayout_TabSelected(object sender, TabSelectedEventArgs e)
        {
            var tab = e.Tab;
            var tabId = tab.Position;

            isSearchClear = true;

            if (viewPager.CurrentItem != tabId)
            {
                viewPager.SetCurrentItem(tabId, true);
            }

            // The personal tab does not reset the search box. When online and no flights are
            // pinned, it shows its empty message and stops without reloading again.
            switch (tabId)
            {
                case 0:
                    arrivalFragment.IsChangingTab = true;
                    departureFragment.IsChangingTab = true;
                    searchViewFlights.SetQuery("", false);
                    searchViewFlights.Iconified = true;
                    searchViewFlights.ClearFocus();
                    var adapter = (FlightsAdapter)arrivalFragment.ListAdapter;
                    viewModel.LoadArrivalsBySearchCriteria("");
                    adapter.ReloadFlights(viewModel.GroupedArrivals.ToList());                    
                    if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                    {
                        arrivalFragment.ShowError(true);
                    }
                    else
                    {
                        arrivalFragment.ShowError(false);
                    }
                    break;

                case 1:
                    arrivalFragment.IsChangingTab = true;
                    departureFragment.IsChangingTab = true;
                    searchViewFlights.SetQuery("", false);
                    searchViewFlights.Iconified = true;
                    searchViewFlights.ClearFocus();
                    var adapter2 = (FlightsAdapter)departureFragment.ListAdapter;
                    viewModel.LoadDeparturesBySearchCriteria("");
                    adapter2.ReloadFlights(viewModel.GroupedDepartures.ToList());                                        
                    if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                    {
                        departureFragment.ShowError(true);
                    }
                    else
                    {
                        departureFragment.ShowError(false);
                    }
                    break;

                case 2:
                    var adapter3 = (FlightsAdapter)personalFragment.ListAdapter;
                    viewModel.LoadPersonalsBySearchCriteria("");
                    adapter3.ReloadFlights(viewModel.GroupedPersonal.ToList());
                    if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                    {
                        personalFragment.ShowError(true);
                    }
                    else
                    {
                        if (viewModel.PersonalFlights.Count == 0)
                        {
                            personalFragment.ShowNoItems();
                            return;
                        }

                        adapter3.ReloadFlights(viewModel.GroupedPersonal.ToList());                        
                    }
                    break;
            }
        }

        /// <summary>
        /// Filters only the tab that is currently shown; the other tabs keep their last lists until
        /// they are selected or resumed.
        /// </summary>
        private void SearchViewFlights_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            var searchText = e.NewText;

            switch (viewPager.CurrentItem)
            {
                case 0:
                    LoadArrivalFlights(searchText);
                    break;

                case 1:
                    LoadDepartureFlights(searchText);
                    break;

                case 2:
                    LoadPersonalFlights(searchText);
                    break;
            }
        }

        /// <summary>
        /// Three cases. After a tab change (isSearchClear set), the arrivals list is reloaded as it
        /// is, without filtering. Empty text reloads all arrivals and ends search mode. Any other
        /// text turns search mode on and filters arrivals by it. The flag is always cleared
        /// afterwards, so it affects only one event. For example, typing "LH" filters the list, and
        /// deleting both letters takes the empty-text path.
        /// </summary>
        private void LoadArrivalFlights(string searchText)
        {
            var adapter = (FlightsAdapter)arrivalFragment.ListAdapter;

            if (isSearchClear == false)
            {
                if (searchText.Length == 0)
                {
                    arrivalFragment.IsChangingTab = true;
                    viewModel.LoadArrivalsBySearchCriteria("");
                    adapter.ReloadFlights(viewModel.GroupedArrivals.ToList());
                    viewModel.SearchModeEnabled = false;
                }
                else
                {
                    try
                    {
                        viewModel.SearchModeEnabled = true;
                        viewModel.LoadArrivalsBySearchCriteria(searchText);
                        adapter.ReloadFlights(viewModel.GroupedArrivals.ToList());
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                }
            }
            else
            {
                adapter.ReloadFlights(viewModel.GroupedArrivals.ToList());
                viewModel.SearchModeEnabled = false;
            }

            isSearchClear = false;
        }
        /// <summary>
        /// Same three cases as LoadArrivalFlights, applied to departures.
        /// </summary>
        private void LoadDepartureFlights(string searchText)
        {
            var adapter = (FlightsAdapter)departureFragment.ListAdapter;

            if (isSearchClear == false)
            {
                if (searchText.Length == 0)
                {
                    departureFragment.IsChangingTab = true;
                    viewModel.LoadDeparturesBySearchCriteria("");
                    adapter.ReloadFlights(viewModel.GroupedDepartures.ToList());
                    viewModel.SearchModeEnabled = false;
                }
                else
                {
                    try
                    {
                        viewModel.SearchModeEnabled = true;
                        viewModel.LoadDeparturesBySearchCriteria(searchText);
                        adapter.ReloadFlights(viewModel.GroupedDepartures.ToList());
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                }
            }
            else
            {
                adapter.ReloadFlights(viewModel.GroupedDepartures.ToList());
                viewModel.SearchModeEnabled = false;
            }

            isSearchClear = false;
        }
        /// <summary>
        /// Same three cases as the other two tabs. The unfiltered snapshot is taken before any
        /// filtering and is used only in the tab-change case. ShowNoItems is called in every case,
        /// so the fragment's empty message is updated after each search.
        /// </summary>
        private void LoadPersonalFlights(string searchText)
        {
            var adapter = (FlightsAdapter)personalFragment.ListAdapter;

            var flights = viewModel.GroupedPersonal.ToList();

            if (isSearchClear == false)
            {
                if (searchText.Length == 0)
                {                                        
                    viewModel.LoadPersonalsBySearchCriteria("");
                    adapter.ReloadFlights(viewModel.GroupedPersonal.ToList());
                    viewModel.SearchModeEnabled = false;
                }
                else
                {
                    try
                    {
                        viewModel.SearchModeEnabled = true;
                        viewModel.LoadPersonalsBySearchCriteria(searchText);
                        adapter.ReloadFlights(viewModel.GroupedPersonal.ToList());
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                }
            }
            else
            {
                adapter.ReloadFlights(flights);
                viewModel.SearchModeEnabled = false;
            }

            isSearchClear = false;

            personalFragment.ShowNoItems();
        }

        /// <summary>
        /// The views may only be touched on the UI thread, so all work after the counter is posted
        /// through RunOnUiThread; minutes and refreshTime are filled inside that callback. Age is
        /// measured from the last update of the visible tab.
        /// </summary>
        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _countSeconds++;

            int minutes = 0;
            TimeSpan refreshTime = new TimeSpan();

            RunOnUiThread(() =>
            {
                switch (viewPager.CurrentItem)
                {
                    case 0:
                        refreshTime = DateTime.Now - viewModel.LastUpdatedArrivals;
                        break;

                    case 1:
                        refreshTime = DateTime.Now - viewModel.LastUpdatedDeparted;
                        break;

                    case 2:
                        refreshTime = DateTime.Now - viewModel.LastUpdatedPersonal;
                        break;
                }


                // Truncated, not rounded: 1 minute 59 seconds gives 1.
                minutes = (int)refreshTime.TotalMinutes;

                // An age above 1000 minutes shows the one-minute text and leaves the colors as
                // they are.
                if (minutes > 1000)
                {
                    textViewLastUpdate.Text = viewModel.Translations["LastUpdated_1Minute"] + ".";
                    return;
                }

                // Up to and including one minute the bar shows the one-minute text in its normal
                // colors. From 2 to 14 minutes it shows the count, still in normal colors. From 15
                // minutes on it switches to the highlighted colors. For example, 17 minutes gives
                // the "17" text with the highlighted background and light text.
                if (minutes <= 1)
                {
                    textViewLastUpdate.Text = viewModel.Translations["LastUpdated_1Minute"] + ".";
                    linearLayoutStatusBarImage.SetBackgroundColor(Android.Graphics.Color.ParseColor("#e6e6e6"));
                    imageButtonPinned.SetBackgroundColor(Android.Graphics.Color.ParseColor("#e6e6e6"));
                    linearLayoutImage.SetBackgroundColor(Android.Graphics.Color.ParseColor("#e6e6e6"));
                    linearLayoutStatusBar.SetBackgroundColor(Android.Graphics.Color.ParseColor("#e6e6e6"));
                    linearLayoutStatus.SetBackgroundColor(Android.Graphics.Color.ParseColor("#e6e6e6"));
                    textViewLastUpdate.SetTextColor(Android.Graphics.Color.ParseColor("#00519c"));
                    textViewCommentUpdate.SetTextColor(Android.Graphics.Color.ParseColor("#5c5c5c"));
                }
                else
                {
                    // LastUpdated_Pre is a format string; its {0} receives the minute count with
                    // its unit.
                    textViewLastUpdate.Text = String.Format(viewModel.Translations["LastUpdated_Pre"], " " + minutes.ToString() + " " + viewModel.Translations["LastUpdated_Minutes"]);
                    if (minutes >= 15)
                    {
                        linearLayoutStatusBar.SetBackgroundColor(Android.Graphics.Color.ParseColor("#FF0000"));
                        imageButtonPinned.SetBackgroundColor(Android.Graphics.Color.ParseColor("#FF0000"));
                        linearLayoutImage.SetBackgroundColor(Android.Graphics.Color.ParseColor("#FF0000"));
                        linearLayoutStatusBarImage.SetBackgroundColor(Android.Graphics.Color.ParseColor("#FF0000"));
                        linearLayoutStatus.SetBackgroundColor(Android.Graphics.Color.ParseColor("#FF0000"));
                        textViewLastUpdate.SetTextColor(Android.Graphics.Color.ParseColor("#FFFFFF"));
                        textViewCommentUpdate.SetTextColor(Android.Graphics.Color.ParseColor("#FFFFFF"));
                    }
                    else
                    {
                        linearLayoutStatusBarImage.SetBackgroundColor(Android.Graphics.Color.ParseColor("#e6e6e6"));
                        imageButtonPinned.SetBackgroundColor(Android.Graphics.Color.ParseColor("#e6e6e6"));
                        linearLayoutImage.SetBackgroundColor(Android.Graphics.Color.ParseColor("#e6e6e6"));
                        linearLayoutStatusBar.SetBackgroundColor(Android.Graphics.Color.ParseColor("#e6e6e6"));
                        linearLayoutStatus.SetBackgroundColor(Android.Graphics.Color.ParseColor("#e6e6e6"));
                        textViewLastUpdate.SetTextColor(Android.Graphics.Color.ParseColor("#00519c"));
                        textViewCommentUpdate.SetTextColor(Android.Graphics.Color.ParseColor("#5c5c5c"));
                    }
                }
            });
        }

        /// <summary>
        /// Shows the progress dialog while the view model is busy and hides it otherwise.
        /// </summary>
        private void ViewModelOnIsBusyChanged(object sender, EventArgs eventArgs)
        {
            if (viewModel.IsBusy)
            {
                progress.Show();
            }
            else
            {
                progress.Hide();
            }
        }

        /// <summary>
        /// Old pinned flights are pruned before the sync, so expired entries never reach the
        /// personal list. A new adapter is made for each tab from the synced grouped lists and
        /// assigned to the fragments, which replaces any earlier adapters. Error states are first
        /// cleared, then set again for an empty arrivals or departures list. An empty personal list
        /// is not treated as an error.
        /// </summary>
        private async Task InitFragments()
        {
            RemoveOldPersonalFlights();

            await viewModel.ExecuteSyncInitsCommand();

            arrivalAdapter = new FlightsAdapter(this, viewModel.GroupedArrivals.ToList(), "Arrival", currentLanguage);
            departureAdapter = new FlightsAdapter(this, viewModel.GroupedDepartures.ToList(), "Departure", currentLanguage);
            personalAdapter = new FlightsAdapter(this, viewModel.GroupedPersonal.ToList(), "Personal", currentLanguage);

            arrivalFragment.ListAdapter = arrivalAdapter;
            departureFragment.ListAdapter = departureAdapter;
            personalFragment.ListAdapter = personalAdapter;

            arrivalFragment.ShowError(false);
            departureFragment.ShowError(false);
            personalFragment.ShowError(false);

            if (viewModel.Arrivals.Count == 0)
            {
                arrivalFragment.ShowError(true);
            }

            if (viewModel.Departures.Count == 0)
            {
                departureFragment.ShowError(true);
            }
        }

        /// <summary>
        /// Keeps a pinned flight while ValidUntil is less than three days in the past, and always
        /// when it lies in the future. For example, an entry valid until four days ago gives 4,
        /// which is not below 3, so it is dropped. One from two days ago is kept. When the stored
        /// value deserializes to null, the setting is left unchanged.
        /// </summary>
        private void RemoveOldPersonalFlights()
        {
            var pinnedFlights = JsonConvert.DeserializeObject<List<PinnedFlightItem>>(Settings.PinnedFlights);

            var updatedPinnedFlights = new List<PinnedFlightItem>();

            DateTime now = DateTime.Now;

            if (pinnedFlights != null)
            {
                for (int i = 0; i < pinnedFlights.Count; i++)
                {
                    if ((now - pinnedFlights[i].ValidUntil).TotalDays < 3)
                    {
                        updatedPinnedFlights.Add(pinnedFlights[i]);
                    }
                }

                Settings.PinnedFlights = JsonConvert.SerializeObject(updatedPinnedFlights);
            }
        }

        /// <summary>
        /// The order of AddFragment sets the tab positions 0, 1 and 2 that every switch on
        /// CurrentItem or tab position depends on.
        /// </summary>
        private void SetupViewPager(ViewPager viewPager)
        {
            Adapter adapter = new Adapter(SupportFragmentManager);
            arrivalFragment = new ArrivalFlightListFragment(viewModel, this);
            departureFragment = new DepartureFlightListFragment(viewModel, this);
            personalFragment = new PersonalFlightListFragment(viewModel, this);

            adapter.AddFragment(arrivalFragment, viewModel.Translations["Table_Header_Arrival"]);
            adapter.AddFragment(departureFragment, viewModel.Translations["Table_Header_Departure"]);
            adapter.AddFragment(personalFragment, viewModel.Translations["Table_Header_Personal"]);

            viewPager.Adapter = adapter;
        }

        /// <summary>
        /// Slides the menu down from one content height above into place over 400 ms. With a
        /// measured height of 1200 px it starts at -1200 and ends at 0. The open flag is set right
        /// away, so a second tap hides it.
        /// </summary>
        private void ShowMenu()
        {
            if (isInfoOpen)
            {
                HideInfo();
            }
            menu_content.Visibility = ViewStates.Visible;
            var height = main_content.MeasuredHeight;
            var animation = ObjectAnimator.OfFloat(menu_content, "translationY", 0 - height, 0);
            animation.SetDuration(400);
            animation.Start();
            isMenuOpen = true;
        }

        /// <summary>
        /// isMenuOpen is cleared only when the slide-up ends, so a tap during the animation calls
        /// HideMenu again.
        /// </summary>
        private void HideMenu()
        {
            var height = main_content.MeasuredHeight;
            var animation = ObjectAnimator.OfFloat(menu_content, "translationY", 0, 0 - height);
            animation.SetDuration(400);
            animation.Start();
            animation.AnimationEnd += AnimationMenu_AnimationEnd;

        }

        private void AnimationMenu_AnimationEnd(object sender, EventArgs e)
        {
            menu_content.Visibility = ViewStates.Gone;
            isMenuOpen = false;
        }

        /// <summary>
        /// After the info panel has slid in, the main content is made invisible underneath it.
        /// </summary>
        private void ShowInfo()
        {
            if (isMenuOpen)
            {
                HideMenu();
            }
            info_content.Visibility = ViewStates.Visible;
            var height = main_content.MeasuredHeight;
            var animation = ObjectAnimator.OfFloat(info_content, "translationY", 0 - height, 0);
            animation.SetDuration(400);
            animation.Start();
            isInfoOpen = true;
            animation.AnimationEnd += AnimationShowInfo_AnimationEnd;
        }

        private void AnimationShowInfo_AnimationEnd(object sender, EventArgs e)
        {
            main_content.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// The main content is made visible before the slide-up starts, so it shows as the panel
        /// moves away; the open flag is cleared only when the animation ends.
        /// </summary>
        private void HideInfo()
        {
            main_content.Visibility = ViewStates.Visible;
            var height = main_content.MeasuredHeight;
            var animation = ObjectAnimator.OfFloat(info_content, "translationY", 0, 0 - height);
            animation.SetDuration(400);
            animation.Start();
            animation.AnimationEnd += AnimationInfo_AnimationEnd;
        }

        private void AnimationInfo_AnimationEnd(object sender, EventArgs e)
        {
            info_content.Visibility = ViewStates.Gone;
            isInfoOpen = false;
        }

        /// <summary>
        /// Back first closes any open info or menu panel; only when neither is open does it perform
        /// the default back action.
        /// </summary>
        public override void OnBackPressed()
        {
            bool shouldCloseMenus = true;
            if (isInfoOpen)
            {
                HideInfo();
                shouldCloseMenus = false;
            }

            if (isMenuOpen)
            {
                HideMenu();
                shouldCloseMenus = false;
            }

            if (shouldCloseMenus)
            {
                base.OnBackPressed();
            }
        }
    }
}
