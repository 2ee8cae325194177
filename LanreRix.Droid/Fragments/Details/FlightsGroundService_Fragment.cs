/*
 * Shows the ground-service card for the flight in the shared FlightsViewModel. It fills a
 * translated headline, the airline's ground-service name, and a button whose text is the
 * baggage-claim number. Tapping that button places a call to the same number.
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
    public class FlightsGroundService_Fragment : Android.App.Fragment
    {
        FlightsViewModel viewModel;

        public FlightsGroundService_Fragment(FlightsViewModel _viewModel)
        {
            viewModel = _viewModel;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View _view = inflater.Inflate(Resource.Layout.Details_GroundService_View, null, false);
            var textViewHeadline = _view.FindViewById<TextView>(Resource.Id.textViewHeadline);
            var textViewGroundServiceName = _view.FindViewById<TextView>(Resource.Id.textViewGroundServiceName);
            // In this layout, the button with the airline-phone id carries the baggage-claim
            // number.
            var buttonBaggageClaim = _view.FindViewById<Button>(Resource.Id.buttonAirlinePhone);
            var textViewInfoText = _view.FindViewById<Button>(Resource.Id.buttonWebsite);
            textViewHeadline.Text = viewModel.Translations["GroundService_Headline"];
            textViewGroundServiceName.Text = viewModel.FlightDetails.Airline.GroundService;
            buttonBaggageClaim.Text = viewModel.FlightDetails.Airline.BaggageClaim;
            buttonBaggageClaim.Click += ButtonPhoneCall_Click;
            return _view;
        }
        /// <summary>
        /// Starts an ActionCall intent for "tel:" plus the baggage-claim number. A direct call
        /// needs the CALL_PHONE permission. A SecurityException or any other failure is caught, and
        /// its message is shown as a long toast instead of crashing the app.
        /// </summary>
        void ButtonPhoneCall_Click(object sender, EventArgs e)
        {
            try
            {
                Intent callIntent = new Intent(Android.Content.Intent.ActionCall);
                callIntent.SetData(Android.Net.Uri.Parse("tel:" + viewModel.FlightDetails.Airline.BaggageClaim));
                StartActivity(callIntent);
            }
            catch (Exception ex)
            {
                Toast.MakeText(Activity, ex.Message, ToastLength.Long).Show();
            }
        }
    }
}
