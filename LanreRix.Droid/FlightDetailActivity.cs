/*
 * Shows the details of one flight. The flight id and type arrive as intent extras; the shared
 * FlightsViewModel fetches the details, and each block in the reply becomes a fragment stacked in
 * one layout. LoadDetails runs at start and from both refresh buttons under the progress dialog,
 * and missing data or any failure switches the screen to an error layout. A one-second timer
 * rewrites the last-updated label from the time of the latest load. Location updates are received
 * between OnResume and OnPause. A help button slides an info panel over the content, and
 * CurrentStack is raised on create and lowered on each exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Animation;
using Android.Locations;

using CalneTix.Core.Helpers;
using CalneTix.Core.ViewModels;
using CalneTix.Core.AirportHub;

using LanreRix.Droid.Fragments;
using LanreRix.Droid.Fragments.Details;
using LanreRix.Droid.Converters;
using LanreRix.Droid.PlatformSpecific;

using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Support.V7.Widget;
using Android.Widget;
using Newtonsoft.Json;
using SupportToolbar = Android.Support.V7.Widget.Toolbar;

namespace LanreRix.Droid
{
    /// <summary>
    /// The Register attribute fixes the Java class name used for this activity. ParentActivity
    /// names MainActivity as its parent for up navigation.
    /// </summary>
    [Register("lanreRix.Droid.FlightDetailActivity")]
    [Activity(Icon = "@drawable/icon", ParentActivity = typeof(MainActivity), ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class FlightDetailActivity : BaseActivity<FlightsViewModel>, ILocationListener
    {
        /// <summary>
        /// Set when the info slide-in starts and cleared only when the slide-out ends.
        /// </summary>
        private bool isInfoOpen;
        private RelativeLayout main_content;
        private LinearLayout menu_content;
        private LinearLayout info_content;

        /// <summary>
        /// Id read from the flightId extra, or 0 when the extra is missing. It is used for the
        /// fetch, the pinned check and the notification update.
        /// </summary>
        private long currentFlightId;
        /// <summary>
        /// Type read from the flightType extra, or 0 when missing. It is passed to notification
        /// updates and copied into the view model.
        /// </summary>
        private int currentFlightType;

        private Button buttonReloadDetails;
        public Button buttonRefresh;

        /// <summary>
        /// Its Elapsed handler runs on a pool thread, not the UI thread, so the label update is
        /// posted with RunOnUiThread. The timer is stopped on both back paths.
        /// </summary>
        private System.Timers.Timer _timer;
        int _countSeconds;

        /// <summary>
        /// Set at the start of each LoadDetails call. The timer measures the label's minutes from
        /// it.
        /// </summary>
        DateTime lastUpdated;

        private TextView textViewLastUpdate;
        private TextView textViewFlightInfo;
        private TextView textViewCommentUpdate;

        private TextView txtSorry_No_Data;
        private TextView txtCheck_Connection;

        private ScrollView container;
        private LinearLayout linearLayoutError;

        private string locationProvider;
        private LocationManager locationManager;
        private Location currentLocation;

        /// <summary>
        /// Gates the SecurityCheckpointsList block. OnCreate sets it to true before the first load.
        /// </summary>
        private bool gpsNearAirport;

        private LinearLayout fragmentsLayout;

        protected override async void OnCreate(Bundle bundle)
        {
            // Any failure during setup or the first load is shown as a long toast and then
            // rethrown.
            try
            {
                base.OnCreate(bundle);
                
                currentFlightId = Intent.GetLongExtra("flightId", 0);
                currentFlightType = Intent.GetIntExtra("flightType", 0);

                // The provider is chosen here so that OnResume can subscribe to it.
                InitializeLocationManager();

                viewModel.CurrentStack += 1;

                SetContentView(Resource.Layout.flightdetail);

                _timer = new System.Timers.Timer();
                _timer.Interval = 1000;
                _countSeconds = 0;
                _timer.Elapsed += _timer_Elapsed;
                _timer.Start();

                // Falls back to German translations when none are loaded, whether the dictionary
                // is null or empty, because the lookups below read keys from it.
                if (viewModel.Translations == null)
                {
                    viewModel.LoadTranslations("DE");
                }

                if (viewModel.Translations.Count == 0)
                {
                    viewModel.LoadTranslations("DE");
                }

                // Assigned before GenerateInfoView, so the info fragment matches the user's
                // language instead of the field's initial "DE".
                currentLanguage = viewModel.GetCurrentLanguage();

                var toolbar = FindViewById<SupportToolbar>(Resource.Id.toolbar);

                SetSupportActionBar(toolbar);
                ImageButton backButton = toolbar.FindViewById<ImageButton>(Resource.Id.backButton);
                backButton.SetImageResource(Resource.Drawable.icon_back);


                fragmentsLayout = FindViewById<LinearLayout>(Resource.Id.fragments_Layout);

                container = FindViewById<ScrollView>(Resource.Id.container);
                linearLayoutError = FindViewById<LinearLayout>(Resource.Id.linearLayoutErrorDetails);
                buttonRefresh = FindViewById<Button>(Resource.Id.buttonRefresh);

                main_content = FindViewById<RelativeLayout>(Resource.Id.main_content);
                info_content = FindViewById<LinearLayout>(Resource.Id.info_content);

                info_content.Visibility = Android.Views.ViewStates.Gone;

                GenerateInfoView();


                textViewLastUpdate = FindViewById<TextView>(Resource.Id.textViewLastUpdated);
                textViewCommentUpdate = FindViewById<TextView>(Resource.Id.textViewCommentUpdate);
                textViewFlightInfo = FindViewById<TextView>(Resource.Id.textViewFlightInfo);

                txtSorry_No_Data = FindViewById<TextView>(Resource.Id.txtSorry_No_Data);
                txtCheck_Connection = FindViewById<TextView>(Resource.Id.txtCheck_Connection);
                buttonReloadDetails = FindViewById<Button>(Resource.Id.buttonReloadDetails);
                buttonReloadDetails.Click += ButtonReloadDetails_Click;

                textViewCommentUpdate.Text = viewModel.Translations["NoLimit_Warranty"] + ".";
                txtSorry_No_Data.Text = viewModel.Translations["Sorry_No_Data"];
                txtCheck_Connection.Text = viewModel.Translations["Check_Connection"];
                buttonReloadDetails.Text = viewModel.Translations["Try_Again"];

                // Mirrors the exit path of OnBackPressed: stop the timer, finish the activity,
                // lower CurrentStack.
                backButton.Click += (sender, args) =>
                {
                    _timer.Stop();
                    Finish();
                    viewModel.CurrentStack -= 1;
                    Console.WriteLine("CurrentStack: " + viewModel.CurrentStack);
                };

                ImageButton helpButton = toolbar.FindViewById<ImageButton>(Resource.Id.helpButton);
                helpButton.Click += (sender, args) =>
                {
                    if (!isInfoOpen)
                    {
                        ShowInfo();
                    }
                    else
                    {
                        HideInfo();
                    }
                };

                SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                SupportActionBar.SetHomeButtonEnabled(true);
                SupportActionBar.SetDisplayShowTitleEnabled(false);

                buttonRefresh.Click += ButtonRefresh_Click;

                gpsNearAirport = true;

                // The dialog cannot be cancelled, so it stays until the first load returns.
                // LoadDetails catches the failures inside its own try block.
                progress.Show();

                await LoadDetails();

                progress.Hide();
            }
            catch (Exception ex)
            {
                Android.Widget.Toast.MakeText(ApplicationContext, ex.Message, ToastLength.Long).Show();
                throw;
            }
        }

        #region Location

        /// <summary>
        /// Picks the first enabled provider that offers fine accuracy. When none is enabled it
        /// stores an empty string, which makes OnResume skip location updates.
        /// </summary>
        private void InitializeLocationManager()
        {
            locationManager = (LocationManager)GetSystemService(LocationService);
            Criteria criteriaForLocationService = new Criteria
            {
                Accuracy = Accuracy.Fine
            };
            IList<string> acceptableLocationProviders = locationManager.GetProviders(criteriaForLocationService, true);

            if (acceptableLocationProviders.Any())
            {
                locationProvider = acceptableLocationProviders.First();
            }
            else
            {
                locationProvider = string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Back closes an open info panel first. Otherwise it stops the timer, leaves the screen
        /// and lowers CurrentStack.
        /// </summary>
        public override void OnBackPressed()
        {
            bool next = true;
            if (isInfoOpen)
            {
                HideInfo();
                next = false;
            }

            if (next)
            {
                _timer.Stop();
                base.OnBackPressed();
                viewModel.CurrentStack -= 1;
                Console.WriteLine("CurrentStack: " + viewModel.CurrentStack);
            }
        }

        private async void ButtonRefresh_Click(object sender, EventArgs e)
        {
            progress.Show();
            await LoadDetails();
            progress.Hide();
        }

        /// <summary>
        /// Swaps between the fragment layout and the error layout. On error the reload button gets
        /// a fixed German text; after a successful load, LoadDetails overwrites that text with the
        /// flight status.
        /// </summary>
        public void ShowError(bool showError)
        {
            if (showError)
            {
                buttonReloadDetails.Text = "Daten nicht verfügbar";
                linearLayoutError.Visibility = ViewStates.Visible;
                fragmentsLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                linearLayoutError.Visibility = ViewStates.Gone;
                fragmentsLayout.Visibility = ViewStates.Visible;
            }
        }

        private string currentLanguage = "DE";

        private void GenerateInfoView()
        {
            var transaction = FragmentManager.BeginTransaction();

            if (currentLanguage.ToUpper().Equals("DE"))
            {
                var info_Fragment = new Info_FragmentDe(viewModel);
                transaction.Add(Resource.Id.info_content, info_Fragment, "info_Fragment");
            }
            else
            {
                var info_Fragment = new Info_FragmentEn(viewModel);
                transaction.Add(Resource.Id.info_content, info_Fragment, "info_Fragment");
            }

            transaction.Commit();
        }

        /// <summary>
        /// Only the counter changes on the timer thread, and the label is computed on the UI
        /// thread. For example, 5.8 minutes since the last load truncates to 5 and is shown through
        /// the LastUpdated_Pre format; 0 or 1 minutes show the one-minute text.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _countSeconds++;

            int minutes = 0;
            TimeSpan refreshTime = new TimeSpan();

            RunOnUiThread(() =>
            {
                refreshTime = DateTime.Now - lastUpdated;
                minutes = (int)refreshTime.TotalMinutes;


                // A gap above 1000 minutes, such as one measured from an unset lastUpdated
                // (DateTime.MinValue), is shown like a fresh update.
                if (minutes > 1000)
                {
                    textViewLastUpdate.Text = viewModel.Translations["LastUpdated_1Minute"] + ".";
                }
                else
                {
                    if (minutes <= 1)
                    {
                        textViewLastUpdate.Text = viewModel.Translations["LastUpdated_1Minute"] + ".";
                    }
                    else
                    {
                        textViewLastUpdate.Text = string.Format(viewModel.Translations["LastUpdated_Pre"], minutes.ToString() + " " + viewModel.Translations["LastUpdated_Minutes"]);
                    }
                }
            });
        }

        private async void ButtonReloadDetails_Click(object sender, EventArgs e)
        {
            progress.Show();
            await LoadDetails();
            progress.Hide();
        }

        /// <summary>
        /// Asks for every update (minimum time 0, minimum distance 0) from the chosen provider
        /// while the screen is visible. It seeds currentLocation with the last known fix, which can
        /// be null.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (!string.IsNullOrEmpty(locationProvider))
            {
                locationManager.RequestLocationUpdates(locationProvider, 0, 0, this);
                currentLocation = locationManager.GetLastKnownLocation(locationProvider);
            }
        }

        /// <summary>
        /// Paired with OnResume: location updates stop whenever the activity leaves the foreground.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            locationManager.RemoveUpdates(this);
        }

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
        /// Slides the panel in from one main-content height above. For a height of 1000,
        /// translationY runs from -1000 to 0 over 400 ms, and isInfoOpen turns true at once.
        /// </summary>
        private void ShowInfo()
        {
            info_content.Visibility = Android.Views.ViewStates.Visible;

            var height = main_content.MeasuredHeight;
            ObjectAnimator anim = ObjectAnimator.OfFloat(info_content, "translationY", 0 - height, 0);
            anim.SetDuration(400);

            anim.Start();
            isInfoOpen = true;
            anim.AnimationEnd += AnimationShowInfo_AnimationEnd;
        }

        /// <summary>
        /// Main content is hidden only after the panel covers it. Invisible keeps its measured
        /// height for HideInfo.
        /// </summary>
        private void AnimationShowInfo_AnimationEnd(object sender, EventArgs e)
        {
            main_content.Visibility = Android.Views.ViewStates.Invisible;
        }

        /// <summary>
        /// Makes main content visible again, then slides the panel up by the same height.
        /// </summary>
        private void HideInfo()
        {
            main_content.Visibility = Android.Views.ViewStates.Visible;

            var height = main_content.MeasuredHeight;
            ObjectAnimator anim = ObjectAnimator.OfFloat(info_content, "translationY", 0, 0 - height);
            anim.SetDuration(400);

            anim.Start();
            anim.AnimationEnd += AnimationInfo_AnimationEnd;
        }

        /// <summary>
        /// The panel leaves the layout and the flag clears only at the end of the slide, so Back
        /// during the slide-out calls HideInfo again.
        /// </summary>
        private void AnimationInfo_AnimationEnd(object sender, EventArgs e)
        {
            info_content.Visibility = Android.Views.ViewStates.Gone;
            isInfoOpen = false;
        }

        /// <summary>
        /// Records the load time, clears the container and fetches the details for currentFlightId.
        /// When data arrives, it rebuilds one fragment per known block in the reply's order. Null
        /// details or any exception show the error layout instead.
        /// </summary>
        private async Task LoadDetails()
        {
            lastUpdated = DateTime.Now;

            var blocksFragmentList = new List<Android.App.Fragment>();

            // Views are removed before the fetch, so the container is empty during the request and
            // stays empty after an error.
            fragmentsLayout.RemoveAllViews();

            // This local hides the field of the same name and feeds the status converter.
            var currentLanguage = viewModel.GetCurrentLanguage();

            try
            {
                await viewModel.GetFlightDetails(currentFlightId);

                if (viewModel.FlightDetails != null)
                {
                    ShowError(false);

                    // When the view model holds no pinned flights, they are restored from the JSON
                    // string kept in Settings.
                    if (viewModel.PinnedFlights == null)
                    {
                        viewModel.PinnedFlights = JsonConvert.DeserializeObject<List<PinnedFlightItem>>(Settings.PinnedFlights);
                    }

                    // A pinned flight has its notification refreshed on every successful load.
                    bool isPinnedFlight = viewModel.PinnedFlights.Where(x => x.FlightId == currentFlightId).Any();

                    if (isPinnedFlight)
                    {
                        await viewModel.UpdateNotification(currentFlightId, currentFlightType);
                    }


                    buttonReloadDetails.Text = StatusConverter.ConvertStatus(viewModel.FlightDetails.Flight.Status, currentLanguage);
                    textViewFlightInfo.Text = viewModel.Translations["NotificationForFlight"] + " " + viewModel.FlightDetails.Flight.Name;
                    // Set before the block fragments are created with this same view model.
                    viewModel.FlightType = currentFlightType;

                    // Blocks map to fragments by Id, and unknown Ids are skipped. Security
                    // checkpoints need gpsNearAirport, aircraft images need non-null Data, and the
                    // content blocks receive their Data as a string.
                    foreach (Block block in viewModel.FlightDetails.Blocks)
                    {
                        var currentBlock = block.Id;
                        switch (currentBlock)
                        {
                            case "FlightsArrivalDetails":
                                var flightsArrivalDetailsFragment = new FlightsArrivalDetails_Fragment(viewModel);
                                blocksFragmentList.Add(flightsArrivalDetailsFragment);
                                break;

                            case "FlightsDepartureDetails":
                                var flightsDepartureDetailsFragment = new FlightsDepartureDetails_Fragment(viewModel);
                                blocksFragmentList.Add(flightsDepartureDetailsFragment);
                                break;

                            case "SecurityCheckpointsList":
                                if (gpsNearAirport)
                                {
                                    var securityCheckPointsList = new SecurityCheckPointsList_Fragment(viewModel, block.Data.ToString());
                                    blocksFragmentList.Add(securityCheckPointsList);
                                }

                                break;

                            case "FlightsPushActivation":
                                var flightsPushActivationFragment = new FlightsPushActivation_Fragment(viewModel);
                                blocksFragmentList.Add(flightsPushActivationFragment);
                                break;

                            case "FlightsGroundservice":
                                var flightsGroundserviceFragment = new FlightsGroundService_Fragment(viewModel);
                                blocksFragmentList.Add(flightsGroundserviceFragment);
                                break;

                            case "FlightsOperatingAirline":
                                var flightsOperatingAirlineFragment = new FlightsOperatingAirline_Fragment(viewModel);
                                blocksFragmentList.Add(flightsOperatingAirlineFragment);
                                break;

                            case "AirlineAircraftImages":
                                if (block.Data != null)
                                {
                                    var airlineAircraftImages = new AirlineAircraftImages_Fragment(viewModel, block.Data.ToString());
                                    blocksFragmentList.Add(airlineAircraftImages);
                                }
                                break;

                            case "ContentAdBanner":
                                var contentAdBanner = new ContentAdBannerDetails_Fragment(block.Data.ToString());
                                blocksFragmentList.Add(contentAdBanner);
                                break;

                            case "ContentTextBlock":
                                var contentTextBlock = new ContentTextBlockDetails_Fragment(block.Data.ToString());
                                blocksFragmentList.Add(contentTextBlock);
                                break;

                            case "ContentTeaserBlock":
                                var contentTeaserBlock = new ContentTeaserBlockDetails_Fragment(block.Data.ToString());
                                blocksFragmentList.Add(contentTeaserBlock);
                                break;

                            case "ContentColumnsBlock":
                                var contentColumnBlock = new ContentColumnsBlockDetails_Fragment(block.Data.ToString());
                                blocksFragmentList.Add(contentColumnBlock);
                                break;

                            case "ContentTextBlockAlternative":
                                var contentTextBlockAlternative = new ContentTextBlockAlternativeDetails_Fragment(block.Data.ToString());
                                blocksFragmentList.Add(contentTextBlockAlternative);
                                break;
                        }
                    }

                    var transaction = FragmentManager.BeginTransaction();
                    // Removes the fragments added by the previous load, which carry the tags "0",
                    // "1" and so on. The scan stops at the first tag that is not found.
                    for (int i = 0; FragmentManager.FindFragmentByTag(i.ToString()) != null; i++)
                    {
                        transaction.Remove(FragmentManager.FindFragmentByTag(i.ToString()));
                    }
                    // New fragments are tagged in list order, so three blocks get "0", "1" and
                    // "2", which the next load removes again.
                    int counter = 0;
                    foreach (var fragment in blocksFragmentList)
                    {
                        transaction.Add(Resource.Id.fragments_Layout, fragment, counter.ToString());
                        counter++;
                    }
                    transaction.Commit();
                }
                else
                {
                    ShowError(true);
                }
            }
            catch (Exception)
            {

                ShowError(true);
            }

        }

        #region ILocationListener

        /// <summary>
        /// Only the latest fix is kept; the other listener callbacks do nothing.
        /// </summary>
        public void OnLocationChanged(Location location)
        {
            currentLocation = location;
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }

        #endregion

        /// <summary>
        /// Returns the distance in kilometres from fixed airport coordinates to currentLocation,
        /// computed by GeolocationUtils. When no location is known it returns 8000.
        /// </summary>
        public double DistanceToAirport()
        {
            double latAirport = 48.685839;
            double lonAirport = 9.200473;

            double distanceToAirport = 8000;
            if (currentLocation != null)
            {
                distanceToAirport = GeolocationUtils.GetDistance(latAirport, lonAirport, currentLocation.Latitude, currentLocation.Longitude, GeolocationUtils.DistanceUnit.Kilometers);
                System.Console.WriteLine(distanceToAirport);
            }
            return distanceToAirport;
        }
    }
}
