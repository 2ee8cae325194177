/*
 * Shows details of an arriving flight, taken from a FlightsViewModel that the caller passes in.
 * OnCreateView inflates the layout and formats the planned time as a two-digit hour and minute
 * plus a translated suffix, and the planned date as day.month.year. It fills in airline, flight
 * number, origin and terminal, and loads the airline logo when a URL exists. All labels are looked
 * up by key in the view model's Translations. When a current time exists it gets a label chosen
 * from the estimate, touchdown and on-blocks fields; otherwise both current-time views are hidden.
 */
using System;
using Android.OS;
using Android.Net;
using Android.Widget;
using Android.Views;
using CalneTix.Core;
using Newtonsoft.Json;
using LanreRix.Droid.PlatformSpecific;
using FFImageLoading;
using Android.Util;
using Android.App;
using FFImageLoading.Views;
using LanreRix.Droid.Converters;

using CalneTix.Core.ViewModels;
using CalneTix.Core.Enumeration;
using CalneTix.Core.Models;
using Android.Support.V4.View;
using System.Globalization;

namespace LanreRix.Droid.Fragments.Details
{
    public class FlightsArrivalDetails_Fragment : Fragment
    {
        /// <summary>
        /// FlightDetails and Translations on this view model are read in OnCreateView with no null
        /// checks on the objects they are read from.
        /// </summary>
        FlightsViewModel viewModel;


        public FlightsArrivalDetails_Fragment(FlightsViewModel _viewModel)
        {
            // Stored as passed; nothing is read from it until OnCreateView.
            viewModel = _viewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            // view
            View view = inflater.Inflate(Resource.Layout.FlightsArrivalDetails, null, false);

            // Only the hour, minute, day, month and year of this value are used for display below.
            var plan = Convert.ToDateTime(viewModel.FlightDetails.Flight.Plan);

            // Zero-padded 24-hour time. For example, 9:05 gives "09:05 " followed by the Time_Post
            // translation.
            var timePlan = plan.Hour.ToString("00") + ":" + plan.Minute.ToString("00") + " " + viewModel.Translations["Time_Post"];

            var prefixPlan = "";
            if (plan.Date == DateTime.Today)
                prefixPlan = viewModel.Translations["Today"] + ", ";
            if (plan.Date == DateTime.Today.AddDays(1))
                prefixPlan = viewModel.Translations["Tomorrow"] + ", ";


            var monthPlanConverted = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(plan.Month);

            // Zero-padded day.month.year. For example, day 3, month 2 and year 987 give
            // 03.02.0987.
            var datePlan = plan.Day.ToString("00") + "." + plan.Month.ToString("00") + "." + plan.Year.ToString("0000");


            var textViewAirline = view.FindViewById<TextView>(Resource.Id.textViewAirline);
            var textViewFlightNumber = view.FindViewById<TextView>(Resource.Id.textViewFlightNumber);
            var textViewFrom = view.FindViewById<TextView>(Resource.Id.textViewFrom);
            var textViewOrigin = view.FindViewById<TextView>(Resource.Id.textViewOrigin);
            var textViewTerminal = view.FindViewById<TextView>(Resource.Id.textViewTerminal);
            var textViewTerminalText = view.FindViewById<TextView>(Resource.Id.textViewTerminalText);
            var textViewPlan = view.FindViewById<TextView>(Resource.Id.textViewPlan);
            var textViewPlanDateTime = view.FindViewById<TextView>(Resource.Id.textViewPlanDateTime);
            var textViewCurrent = view.FindViewById<TextView>(Resource.Id.textViewCurrent);
            var textViewCurrentDateTime = view.FindViewById<TextView>(Resource.Id.textViewCurrentDateTime);
            var imageViewAirline = view.FindViewById<ImageViewAsync>(Resource.Id.imageViewAirline);

            // The logo loads only when a URL is set. The width is added with a question mark, so
            // it starts the query string of LogoUrl.
            if (!String.IsNullOrEmpty(viewModel.FlightDetails.Airline.LogoUrl))
                ImageService.Instance.LoadUrl(viewModel.FlightDetails.Airline.LogoUrl + "?width=200").Into(imageViewAirline);

            textViewAirline.Text = viewModel.FlightDetails.Airline.Name;
            textViewFlightNumber.Text = viewModel.FlightDetails.Flight.Name;

            textViewFrom.Text = viewModel.Translations["From"];
            textViewOrigin.Text = viewModel.FlightDetails.Flight.Origin.Name;

            textViewTerminal.Text = viewModel.Translations["Arrival_Terminal"];
            textViewTerminalText.Text = TerminalConverter.ConvertTerminal(viewModel.FlightDetails.Flight.Terminal);


            // Three spaces separate the translated label from the formatted time.
            textViewPlan.Text = viewModel.Translations["Plan_Text"] + "   " + timePlan;
            textViewPlanDateTime.Text = datePlan;

            // The current-time row is filled only when Current is non-null.
            if (viewModel.FlightDetails.Flight.Current != null)
            {
                String estimate = viewModel.FlightDetails.Flight.Estimate;
                String touchdown = viewModel.FlightDetails.Flight.Touchdown;
                String onblocks = viewModel.FlightDetails.Flight.Onblocks;

                // Estimate_Text is the default even when estimate is empty. The checks that follow
                // overwrite it in order, so the last present field wins. For example, with
                // touchdown and onblocks both set, the label is OnBlocks_Text.
                String currentString = viewModel.Translations["Estimate_Text"];
                if (!String.IsNullOrEmpty(estimate))
                {
                    currentString = viewModel.Translations["Estimate_Text"];
                }
                if (!String.IsNullOrEmpty(touchdown))
                {
                    currentString = viewModel.Translations["TouchDown_Text"];
                }
                if (!String.IsNullOrEmpty(onblocks))
                {
                    currentString = viewModel.Translations["OnBlocks_Text"];
                }

                // Current is formatted exactly like the planned time, with the same zero padding
                // and the same Time_Post suffix.
                var current = Convert.ToDateTime(viewModel.FlightDetails.Flight.Current);

                var timeCurrent = current.Hour.ToString("00") + ":" + current.Minute.ToString("00") + " " + viewModel.Translations["Time_Post"];

                var prefixCurrent = "";
                if (current.Date == DateTime.Today)
                    prefixCurrent = viewModel.Translations["Today"] + ", ";
                if (current.Date == DateTime.Today.AddDays(1))
                    prefixCurrent = viewModel.Translations["Tomorrow"] + ", ";


                var monthCurrentConverted = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(current.Month);

                var dateCurrent = current.Day.ToString("00") + "." + current.Month.ToString("00") + "." + current.Year.ToString("0000");

                // Uses the same three-space layout as the plan row, so the two rows line up in
                // form.
                textViewCurrent.Text = currentString + "   " + timeCurrent;
                textViewCurrentDateTime.Text = dateCurrent;
            }
            else
            {
                // Both views are set to Gone so that no empty current-time row remains in the
                // layout.
                textViewCurrent.Visibility = ViewStates.Gone;
                textViewCurrentDateTime.Visibility = ViewStates.Gone;
            }

            return view;
        }



      

       
    }

}
