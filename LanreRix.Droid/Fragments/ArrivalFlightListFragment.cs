/*
 * Shows the arrivals list from the shared FlightsViewModel in a ListFragment, and switches between
 * a list panel and an error panel as loads succeed or fail. OnCreateView binds the panels,
 * translated texts, pull-to-refresh and the retry button; OnViewCreated then hooks scrolling,
 * which pages in more arrivals near the bottom. Refresh, retry and paging all refill the
 * FlightsAdapter from GroupedArrivals, and OnListItemClick indexes that same list, so the adapter
 * rows must stay in its order. A successful refresh also clears the error state that MainActivity
 * keeps for the departures and personal tabs.
 */
using System;
using System.Linq;
using CalneTix.Core.ViewModels;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Widget;
using Android.Support.V4.App;
using Plugin.Connectivity;
using Android.Support.V4.Widget;

namespace LanreRix.Droid.Fragments
{
    public sealed class ArrivalFlightListFragment : ListFragment
    {
        public bool FastScrollEnabled;
        FlightsViewModel viewModel;
        private LinearLayout linearLayoutStatus;
        public LinearLayout linearLayoutList;
        public LinearLayout linearLayoutError;
        public LinearLayout linearLayoutNoItems;
        public Button buttonRefresh;
        private TextView txtSorry_No_Data, txtCheck_Connection;
        private MainActivity mainActivity;
        private SwipeRefreshLayout swipe;

        /// <summary>
        /// Set from outside so that the next scroll event, outside search mode, is ignored;
        /// ListView_Scroll resets it to false after handling any such event.
        /// </summary>
        public bool IsChangingTab { get; set; }
        private bool isFirstView = true;
        /// <summary>
        /// Set after the one final refill at the bottom of the list when no more pages can be
        /// loaded, so later bottom scrolls do not refill again; nothing here clears it.
        /// </summary>
        public bool loadedLast;

        public ArrivalFlightListFragment()
        {
        }

        /// <summary>
        /// Must only be called after OnCreateView has set both layouts, since neither is
        /// null-checked here. The error and list panels are always left in opposite states.
        /// </summary>
        public void ShowError(bool showError)
        {
            if (showError)
            {
                linearLayoutError.Visibility = ViewStates.Visible;
                linearLayoutList.Visibility = ViewStates.Gone;
            }
            else
            {
                linearLayoutError.Visibility = ViewStates.Gone;
                linearLayoutList.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Supplies the view model and host activity that every handler below uses; the
        /// parameterless constructor leaves both null.
        /// </summary>
        public ArrivalFlightListFragment(FlightsViewModel _viewModel, MainActivity _mainActivity)
        {
            viewModel = _viewModel;
            mainActivity = _mainActivity;
        }

        private void ListView_Scroll(object sender, Android.Widget.AbsListView.ScrollEventArgs e)
        {
            if (!viewModel.SearchModeEnabled)
            {
                if (!IsChangingTab)
                {
                    bool onLastItem = false;
                    // The near-end test runs only once the list has scrolled past its first row.
                    // Example: first 10, visible 8, total 19 gives 18 >= 18, so true.
                    if (e.FirstVisibleItem > 0)
                        onLastItem = e.FirstVisibleItem + e.VisibleItemCount >= e.TotalItemCount - 1;


                    // More pages exist: page in if the network is reachable, otherwise show the
                    // error panel. The adapter is refilled from GroupedArrivals on both paths.
                    if (onLastItem && viewModel.CanLoadMoreArrivals && !viewModel.IsBusy)
                    {
                        if (mainActivity.IsNetworkReachable())
                        {
                            ShowError(false);
                            viewModel.LoadMoreArrivalsCommand.Execute(null);
                        }
                        else
                        {
                            ShowError(true);
                        }

                        var adapter = (FlightsAdapter)ListView.Adapter;
                        adapter.ReloadFlights(viewModel.GroupedArrivals.ToList());
                        adapter.NotifyDataSetChanged();
                    }
                    else
                    if (onLastItem && !viewModel.IsBusy && !loadedLast)
                    {
                        var adapter = (FlightsAdapter)ListView.Adapter;
                        adapter.ReloadFlights(viewModel.GroupedArrivals.ToList());
                        adapter.NotifyDataSetChanged();
                        loadedLast = true;
                    }
                }
                IsChangingTab = false;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup root, Bundle data)
        {
            // Inflated with no parent and not attached; the returned view becomes the fragment's
            // content.
            var view = inflater.Inflate(Resource.Layout.activity_flights_fragment, null, false);

            // Looked up in the host activity's layout, not in this fragment's own view.
            linearLayoutStatus = Activity.FindViewById<LinearLayout>(Resource.Id.StatusLayout);
            linearLayoutList = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutList);
            linearLayoutError = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutError);
            linearLayoutNoItems = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutNoItems);

            txtSorry_No_Data = view.FindViewById<TextView>(Resource.Id.txtSorry_No_Data);
            txtCheck_Connection = view.FindViewById<TextView>(Resource.Id.txtCheck_Connection);
            buttonRefresh = view.FindViewById<Button>(Resource.Id.buttonRefresh);
            swipe = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeFresh);

            linearLayoutList.Visibility = ViewStates.Visible;
            linearLayoutError.Visibility = ViewStates.Gone;
            linearLayoutNoItems.Visibility = ViewStates.Gone;

            txtSorry_No_Data.Text = viewModel.Translations["Sorry_No_Data"];
            txtCheck_Connection.Text = viewModel.Translations["Check_Connection"];
            buttonRefresh.Text = viewModel.Translations["Try_Again"];

            // Pull-to-refresh syncs arrivals only and treats an empty result as a failure.
            // Refreshing is set false on both branches so the spinner stops whatever the outcome.
            swipe.Refresh += async delegate
            {
                await viewModel.ExecuteSyncArrivalsCommand();

                if (viewModel.Arrivals.Count > 0)
                {
                    ShowError(false);
                    mainActivity.SetErrorDepartures(false);
                    mainActivity.SetErrorPersonals(false);
                    mainActivity.ClearSearchView();

                    var adapter = (FlightsAdapter)ListView.Adapter;
                    adapter.ReloadFlights(viewModel.GroupedArrivals.ToList());
                    // Stamped only on success, so a failed refresh keeps the previous time.
                    viewModel.LastUpdatedArrivals = DateTime.Now;
                    swipe.Refreshing = false;
                }
                else
                {
                    swipe.Refreshing = false;
                    ShowError(true);
                }
            };

            buttonRefresh.Click += ButtonRefresh_Click;

            return view;
        }

        /// <summary>
        /// Retry runs the full initial sync behind MainActivity's progress dialog, then judges
        /// success by whether any arrivals came back. It checks connectivity through the plugin,
        /// not MainActivity, and neither clears the search view nor stamps LastUpdatedArrivals.
        /// </summary>
        async void ButtonRefresh_Click(object sender, EventArgs e)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                ShowError(true);
            }
            else
            {
                mainActivity.progress.Show();
                await viewModel.ExecuteSyncInitsCommand();
                mainActivity.progress.Hide();

                if (viewModel.Arrivals.Count > 0)
                {
                    ShowError(false);
                    mainActivity.SetErrorDepartures(false);
                    mainActivity.SetErrorPersonals(false);
                    var adapter = (FlightsAdapter)ListView.Adapter;
                    adapter.ReloadFlights(viewModel.GroupedArrivals.ToList());
                }
                else
                {
                    ShowError(true);
                }
            }
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Hooked after the base call so that ListView refers to the list inside the view just
            // created.
            ListView.Scroll += ListView_Scroll;
        }

        public override void OnListItemClick(ListView l, View v, int position, long id)
        {
            // position indexes GroupedArrivals directly, which holds only while the adapter was
            // last filled from that list, in the same order.
            var item = viewModel.GroupedArrivals[position];

            //start the detail activity
            var intent = new Intent(Activity, typeof(FlightDetailActivity));
            intent.PutExtra("flightId", item.FlightId);
            // The flight kind travels as the enum's int value next to the id.
            intent.PutExtra("flightType", (int)Domain.Realm.FlightType.Arrival);
            Activity.StartActivity(intent);
        }
    }
}
