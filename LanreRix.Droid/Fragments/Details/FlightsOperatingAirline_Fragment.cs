/*
 * Shows the operating airline's name with optional phone and website buttons for the flight in the
 * shared FlightsViewModel. OnCreateView hides each button when its value is null. It wires the
 * phone button to a direct call and the website button to a view intent. Both handlers read their
 * values from the view model again at click time.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CalneTix.Core.ViewModels;

namespace LanreRix.Droid.Fragments.Details
{
    public class FlightsOperatingAirline_Fragment : Android.App.Fragment
    {
        FlightsViewModel viewModel;

        public FlightsOperatingAirline_Fragment(FlightsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View _view = inflater.Inflate(Resource.Layout.Details_OperatingAirline, null, false);
            var textViewOperatingAirlineName = _view.FindViewById<TextView>(Resource.Id.textViewAirlineName);
            var textViewHeadline = _view.FindViewById<TextView>(Resource.Id.textViewOperatingHeadline);
            var btnAirlinePhone = _view.FindViewById<Button>(Resource.Id.buttonAirlinePhone);
            var buttonWebsite = _view.FindViewById<Button>(Resource.Id.buttonWebsite);
            textViewOperatingAirlineName.Text = viewModel.FlightDetails.Airline.Name;
            textViewHeadline.Text = viewModel.Translations["FlightsOperatingAirline_Headline"];
            // Only null hides a button; an empty phone or website string leaves it visible.
            if (viewModel.FlightDetails.Airline.Phone == null) { btnAirlinePhone.Visibility = ViewStates.Gone; }
            if (viewModel.FlightDetails.Airline.Website == null) { buttonWebsite.Visibility = ViewStates.Gone; }
            btnAirlinePhone.Text = viewModel.FlightDetails.Airline.Phone;
            buttonWebsite.Text = viewModel.Translations["Website_Text"];
            btnAirlinePhone.Click += ButtonPhoneCall_Click;
            buttonWebsite.Click += ButtonLink_Click;


            return _view;
        }

        /// <summary>
        /// Opens the airline website with an ActionView intent. If no installed app can handle the
        /// URL, ActivityNotFoundException is raised, caught and shown as a long toast.
        /// </summary>
        void ButtonLink_Click(object sender, EventArgs e)
        {
            try
            {
                Intent callIntent = new Intent(Android.Content.Intent.ActionView);
                callIntent.SetData(Android.Net.Uri.Parse(viewModel.FlightDetails.Airline.Website));
                StartActivity(callIntent);
            }
            catch (Exception ex)
            {
                Toast.MakeText(Activity, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Dials the airline phone through ActionCall, which needs the CALL_PHONE permission. Any
        /// failure is reported as a toast.
        /// </summary>
        void ButtonPhoneCall_Click(object sender, EventArgs e)
        {
            try
            {
                Intent callIntent = new Intent(Android.Content.Intent.ActionCall);
                callIntent.SetData(Android.Net.Uri.Parse("tel:" + viewModel.FlightDetails.Airline.Phone));
                StartActivity(callIntent);
            }
            catch (Exception ex)
            {
                Toast.MakeText(Activity, ex.Message, ToastLength.Long).Show();
            }
        }
    }
}
