/*
 * Shows the user's personal flights as a list fragment and switches between three panels: the
 * list, a connection-error panel and a no-flights message. Data comes from the shared view model
 * and is pushed into the list's FlightsAdapter after each sync. The sync runs on pull-to-refresh
 * or on the retry button. MainActivity supplies the search view, the progress indicator and the
 * error flags shared with the arrivals and departures lists. Tapping a row opens the flight detail
 * screen for that flight.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using CalneTix.Core;
using CalneTix.Core.ViewModels;
using LanreRix.Droid.PlatformSpecific;
using Plugin.Connectivity;

namespace LanreRix.Droid.Fragments
{
    public class PersonalFlightListFragment : Android.Support.V4.App.ListFragment
    {
        /// <summary>
        /// This value is copied onto the ListView in OnViewCreated and OnViewStateRestored. It must
        /// be set before the view is created, and later changes are only picked up when one of
        /// those callbacks runs again.
        /// </summary>
        public bool FastScrollEnabled;
        FlightsViewModel viewModel;

        public LinearLayout linearLayoutList;
		public LinearLayout linearLayoutError;
		public LinearLayout linearLayoutNoItems;


		public TextView textViewNoPersonalFlights;
		TextView txtSorry_No_Data;
		TextView txtCheck_Connection;
		public Button buttonRefresh;

        MainActivity mainActivity;
        Android.Support.V4.Widget.SwipeRefreshLayout swipe;
        private bool isFirstView = true;

		public PersonalFlightListFragment(FlightsViewModel _viewModel, MainActivity _mainActivity)
		{
			viewModel = _viewModel;
			mainActivity = _mainActivity;
		}


		/// <summary>
		/// With this constructor, viewModel and mainActivity stay null, yet OnCreateView and every
		/// handler read both.
		/// </summary>
		public PersonalFlightListFragment()
		{
		}

        /// <summary>
        /// The null check skips the switch before OnCreateView has run. Once the views exist, the
        /// error panel and the list are always shown opposite each other.
        /// </summary>
        public void ShowError(bool showError)
        {
            if (showError == true)
            {
				if (linearLayoutError != null)
                {
					linearLayoutError.Visibility = ViewStates.Visible;
					linearLayoutList.Visibility = ViewStates.Gone;
                }
            }

            else
            {
				if (linearLayoutError != null)
				{
					linearLayoutError.Visibility = ViewStates.Gone;
					linearLayoutList.Visibility = ViewStates.Visible;
				}
            }
        }

		/// <summary>
		/// The choice comes from the current GroupedPersonal count. With items, the empty message
		/// hides and the list shows. With none, the empty message is the only panel left visible.
		/// </summary>
		public void ShowNoItems()
		{
			if (viewModel.GroupedPersonal.Count > 0)
			{
				if (linearLayoutNoItems != null)
				{
					linearLayoutNoItems.Visibility = ViewStates.Gone;
					linearLayoutList.Visibility = ViewStates.Visible;
				}
			}
			else
			{
				if (linearLayoutNoItems != null)
				{
					linearLayoutNoItems.Visibility = ViewStates.Visible;
					linearLayoutError.Visibility = ViewStates.Gone;
					linearLayoutList.Visibility = ViewStates.Gone;
				}
			}
		}

        public override View OnCreateView(LayoutInflater inflater, ViewGroup root, Bundle data)
        {
			var view = inflater.Inflate(Resource.Layout.fragment_personal_flights_list, null, false);

			linearLayoutList = view.FindViewById<LinearLayout>(Resource.Id.PersonalFlightListLayout);
			linearLayoutError = view.FindViewById<LinearLayout>(Resource.Id.PersonalFlight_LinearlayoutError);
			linearLayoutNoItems = view.FindViewById<LinearLayout>(Resource.Id.PersonFlightLinearLayoutNoItems);

            buttonRefresh = view.FindViewById<Button>(Resource.Id.FlightPlansButtonRefreshPersonalFlights);
            txtSorry_No_Data = view.FindViewById<TextView>(Resource.Id.FlightPlansTextViewSorry_No_Data_Personal);
            txtCheck_Connection = view.FindViewById<TextView>(Resource.Id.FlightPlansTextViewCheck_Connection_Personal);

				// The starting state is the list alone. The error and empty panels are switched on
				// later by ShowError, ShowNoItems or the refresh handlers.
				linearLayoutList.Visibility = ViewStates.Visible;
				linearLayoutError.Visibility = ViewStates.Gone;
			linearLayoutNoItems.Visibility = ViewStates.Gone;

			swipe = view.FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.personalFlightsSwipeRefreshLayout);
			textViewNoPersonalFlights = view.FindViewById<TextView>(Resource.Id.PersonalFlightFragmentTextNoPersonalFlights);

            // The labels are looked up by key in the view model's translations, so all four keys
            // must be present there.
            txtSorry_No_Data.Text = viewModel.Translations["Sorry_No_Data"];
            txtCheck_Connection.Text = viewModel.Translations["Check_Connection"];
            buttonRefresh.Text = viewModel.Translations["Try_Again"];
            textViewNoPersonalFlights.Text = viewModel.Translations["No_Personal_Flights"];

			// Pull-to-refresh first re-syncs the personal flights and clears the search filter. It
			// then hands the adapter a fresh list copied with ToList and toggles the empty
			// message. Last, it stops the spinner and records the update time. The cast requires
			// the list's adapter to be a FlightsAdapter.
			swipe.Refresh += async (sender, e) =>
			{
				await viewModel.ExecuteSyncPersonalsCommand();
				mainActivity.ClearSearchView();
				var adapter = (FlightsAdapter)ListView.Adapter;
				adapter.ReloadFlights(viewModel.GroupedPersonal.ToList());
				if (viewModel.GroupedPersonal.Count > 0)
				{
					linearLayoutNoItems.Visibility = ViewStates.Gone;
				}
				else
				{
					linearLayoutNoItems.Visibility = ViewStates.Visible;
				}
				swipe.Refreshing = false;
				viewModel.LastUpdatedPersonal = DateTime.Now;
			};

			buttonRefresh.Click += ButtonRefresh_Click;

			return view;
        }

		/// <summary>
		/// The progress indicator stays visible for the whole handler and is hidden at the end on
		/// both paths. When online, it clears the personals error and runs the full initial sync.
		/// When offline, it waits one second, then flags personals, arrivals and departures all as
		/// failed.
		/// </summary>
		async void ButtonRefresh_Click(object sender, EventArgs e)
		{
			mainActivity.progress.Show();
			if (CrossConnectivity.Current.IsConnected)
			{
				mainActivity.SetErrorPersonals(false);
				await viewModel.ExecuteSyncInitsCommand();
				var adapter = (FlightsAdapter)ListView.Adapter;
				adapter.ReloadFlights(viewModel.GroupedPersonal.ToList());
				if (viewModel.GroupedPersonal.Count > 0)
				{
					linearLayoutNoItems.Visibility = ViewStates.Gone;
				}
				else
				{
					linearLayoutNoItems.Visibility = ViewStates.Visible;
				}
			}
			else
			{
				await Task.Delay(1000);
				mainActivity.SetErrorPersonals(true);
				mainActivity.SetErrorArrivals(true);
				mainActivity.SetErrorDepartures(true);
			}
			mainActivity.progress.Hide();
		}
            
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            ListView.FastScrollEnabled = FastScrollEnabled;
        }

        public override async void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);
            ListView.FastScrollEnabled = FastScrollEnabled;
        }

        public override void OnListItemClick(ListView l, View v, int position, long id)
        {
			// position indexes GroupedPersonal directly, so the adapter must list rows in the same
			// order and count as that collection.
			var listItem = viewModel.GroupedPersonal[position];
			var intent = new Intent(Activity, typeof(FlightDetailActivity));
			// The detail screen receives only the flight id and type as extras, not the flight
			// object itself.
			intent.PutExtra("flightId", listItem.FlightId);
			intent.PutExtra("flightType", listItem.FlightType);
			Activity.StartActivity(intent);
        }
    }
}
