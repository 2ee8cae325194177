/*
 * Builds the departure detail card for the flight held in the shared FlightsViewModel.
 * OnCreateView inflates the layout, loads the airline logo asynchronously and formats the planned
 * departure time and date. It fills the airline, flight, destination, terminal, check-in and gate
 * fields from FlightDetails, taking label text from the view model's Translations. When the flight
 * carries a current time, a second row shows it with a label chosen by which progress timestamps
 * are set; otherwise that row is hidden. FlightDetails must already be loaded, since its Airline
 * and Flight members are dereferenced directly.
 */
using System;
using System.Globalization;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CalneTix.Core.ViewModels;

namespace LanreRix.Droid.Fragments.Details
{
    public class FlightsDepartureDetails_Fragment : Android.App.Fragment
    {
        FlightsViewModel viewModel;

        /// <summary>
        /// The view model is passed in rather than restored from a Bundle, so the fragment depends
        /// on its creator supplying it.
        /// </summary>
        public FlightsDepartureDetails_Fragment(FlightsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflating with a null root returns the layout detached; the framework attaches the
            // returned view to the container.
            View _view = inflater.Inflate(Resource.Layout.Details_Departure_View, null, false);
            var textViewAirlineName = _view.FindViewById<TextView>(Resource.Id.TextViewDetailsName);
            var TextViewFlightName = _view.FindViewById<TextView>(Resource.Id.TextViewDetailsFlightName);
            var textViewTo = _view.FindViewById<TextView>(Resource.Id.TextViewTo);
            var textViewDestinationName = _view.FindViewById<TextView>(Resource.Id.TextViewDestinationName);
            var textViewDepartureTerminal = _view.FindViewById<TextView>(Resource.Id.TextViewDepartureTerminalName);
            var textViewTerminalNumber = _view.FindViewById<TextView>(Resource.Id.textViewTerminalNumber);
            var textViewTime = _view.FindViewById<TextView>(Resource.Id.textViewTime);
            var textViewDate = _view.FindViewById<TextView>(Resource.Id.textViewDate);
            var textViewCheckIn = _view.FindViewById<TextView>(Resource.Id.textViewCheckIn);
            var textViewCheckInNumber = _view.FindViewById<TextView>(Resource.Id.textViewCheckInNumber);
            var textViewGateNumber = _view.FindViewById<TextView>(Resource.Id.textViewGateNumber);
            var imageViewAirlineLogo = _view.FindViewById<FFImageLoading.Views.ImageViewAsync>(Resource.Id.imageViewAirlineLogo);
            var linearLayoutDate = _view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutDate);
            var textViewTimeHeader = _view.FindViewById<TextView>(Resource.Id.TextViewTimeHeader);
            var textViewTimeValue = _view.FindViewById<TextView>(Resource.Id.TextViewTimeValue);
            if (!String.IsNullOrEmpty(viewModel.FlightDetails.Airline.LogoUrl))
            {
                // FFImageLoading fetches the logo with "?width=200" appended and fills the view
                // when the load completes. A null or empty URL leaves the view untouched.
                FFImageLoading.ImageService.Instance
                .LoadUrl(viewModel.FlightDetails.Airline.LogoUrl + "?width=200")
                .Into(imageViewAirlineLogo);
            }
            // The planned time is parsed by the current culture's rules. An unparseable string
            // throws FormatException here, before any field is filled.
            DateTime time = Convert.ToDateTime(viewModel.FlightDetails.Flight.Plan);
            // Hours and minutes are zero-padded, so a plan of 9:05 shows as "09:05" followed by
            // the translated time suffix.
            string timeString = time.Hour.ToString("00") + ":" + time.Minute.ToString("00") + " " + viewModel.Translations["Time_Post"];
            string dayInfo = "";
            if (time.Date == DateTime.Today)
            {
                dayInfo = viewModel.Translations["Today"] + ", ";
            }

            if (time.Date == DateTime.Today.AddDays(1))
            {
                dayInfo = viewModel.Translations["Tomorrow"] + ", ";

            }
            string monthText = DateTimeFormatInfo.CurrentInfo.GetMonthName(time.Month);
            // Builds a day.month.year string with a two-digit day and month and a four-digit year;
            // for example, day 7 of month 3 gives "07.03." followed by the year.
            string dateString = time.Day.ToString("00") + "." + time.Month.ToString("00") + "." + time.Year.ToString("0000");

            textViewTime.Text = timeString;
            textViewDate.Text = dateString;

            textViewAirlineName.Text = viewModel.FlightDetails.Airline.Name;
            TextViewFlightName.Text = viewModel.FlightDetails.Flight.Name;
            textViewTo.Text = viewModel.Translations["To"];
            textViewDestinationName.Text = viewModel.FlightDetails.Flight.Destination.Name;
            textViewDepartureTerminal.Text = viewModel.Translations["Departure_Terminal"];
            textViewTerminalNumber.Text = Converters.TerminalConverter.ConvertTerminal(viewModel.FlightDetails.Flight.Terminal);
            // The check-in label is fixed English text, not taken from Translations. Both it and
            // the gate prefix carry two spaces before the value.
            textViewCheckIn.Text = "Check-In  ";
            textViewCheckInNumber.Text = viewModel.FlightDetails.Flight.Checkin;
            textViewGateNumber.Text = "Gate  " + viewModel.FlightDetails.Flight.Gate;


            // A non-null Current value fills the second time row; null hides that row together
            // with its date container.
            if (viewModel.FlightDetails.Flight.Current != null)
            {
                string estimate = viewModel.FlightDetails.Flight.Estimate;
                string takeoff = viewModel.FlightDetails.Flight.Takeoff;
                string offblocks = viewModel.FlightDetails.Flight.Offblocks;

                string infoText = viewModel.Translations["Estimate_Text"];

                // These checks run in order, and each later match overwrites infoText, so
                // off-blocks beats takeoff and takeoff beats estimate. With none of them set, the
                // estimate label stays.
                if (!string.IsNullOrEmpty(estimate)) { infoText = viewModel.Translations["Estimate_Text"]; }
                if (!string.IsNullOrEmpty(takeoff)) { infoText = viewModel.Translations["Takeoff_Text"]; }
                if (!string.IsNullOrEmpty(offblocks)) { infoText = viewModel.Translations["OffBlocks_Text"]; }

                DateTime increaseTime = DateTime.Now;
                // Current is parsed the same way as Plan, so a bad string throws FormatException.
                increaseTime = Convert.ToDateTime(viewModel.FlightDetails.Flight.Current);
                string increaseTimeString = increaseTime.Hour.ToString("00") + ":" + increaseTime.Minute.ToString("00") + " " + viewModel.Translations["Time_Post"];
                string dayInfoIncrease = "";
                if (increaseTime.Date == DateTime.Today)
                {
                    dayInfoIncrease = viewModel.Translations["Today"] + ", ";
                }

                if (increaseTime.Date == DateTime.Today.AddDays(1))
                {
                    dayInfoIncrease = viewModel.Translations["Tomorrow"] + ", ";

                }
                string monthTextIncrease = DateTimeFormatInfo.CurrentInfo.GetMonthName(increaseTime.Month);
                string dateStringIncrease = increaseTime.Day.ToString("00") + "." + increaseTime.Month.ToString("00") + "." + increaseTime.Year.ToString("0000");
                // Three spaces separate the label from the time, for example the takeoff label,
                // then "14:20" and the time suffix.
                textViewTimeHeader.Text = infoText + "   " + increaseTimeString;
                textViewTimeValue.Text = dateStringIncrease;
            }
            else
            {
                // Gone, unlike Invisible, also removes the space these views would take in the
                // layout.
                textViewTimeHeader.Visibility = ViewStates.Gone;
                textViewTimeValue.Visibility = ViewStates.Gone;
                linearLayoutDate.Visibility = ViewStates.Gone;

            }


            return _view;
        }
    }
}
