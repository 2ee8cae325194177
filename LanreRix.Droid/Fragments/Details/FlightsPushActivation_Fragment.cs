/*
 * Lets the user turn push notifications on or off for the flight shown in the shared
 * FlightsViewModel. The fragment shows either the push toggle or a data-protection prompt,
 * depending on whether the view model reports data protection as accepted. It switches between the
 * two when the view model raises DataProtectionAccepted. Tapping the toggle row or the checkbox
 * updates the view model's pinned flights for this flight, then re-registers push notifications
 * through the platform Notifications helper. The event subscription made in the constructor is
 * removed in OnDestroy.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CalneTix.Core.ViewModels;

namespace LanreRix.Droid.Fragments.Details
{
    public class FlightsPushActivation_Fragment : Android.App.Fragment
    {
        FlightsViewModel viewModel;
        CheckBox checkBoxPinned;
        LinearLayout linearLayoutButton;
        LinearLayout linearLayoutDataProtection;
        TextView textViewButtonText;
        TextView textViewDataProtectionInformation;
        TextView textViewDataProtectionLink;
        PlatformSpecific.Notifications notifications;
        public FlightsPushActivation_Fragment(FlightsViewModel _viewModel)
        {
            viewModel = _viewModel;
            notifications = new PlatformSpecific.Notifications();
            viewModel.DataProtectionAccepted += ViewModel_DataProtectionAccepted;
        }

        /// <summary>
        /// Ignores its argument and reads IsDataProtectionAccepted directly, so exactly one of the
        /// toggle row and the prompt ends up visible. The layouts it changes are assigned in
        /// OnCreateView, so it relies on the view having been created.
        /// </summary>
        private void ViewModel_DataProtectionAccepted(bool obj)
        {
            if (viewModel.IsDataProtectionAccepted)
            {
                linearLayoutButton.Visibility = ViewStates.Visible;
                linearLayoutDataProtection.Visibility = ViewStates.Gone;
            }
            else
            {
                linearLayoutButton.Visibility = ViewStates.Gone;
                linearLayoutDataProtection.Visibility = ViewStates.Visible;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View _view = inflater.Inflate(Resource.Layout.Details_PushActivation_View, null, false);
            linearLayoutButton = _view.FindViewById<LinearLayout>(Resource.Id.linearLayoutPushHandling);
            linearLayoutDataProtection = _view.FindViewById<LinearLayout>(Resource.Id.linearLayoutDataProtection);
            textViewButtonText = _view.FindViewById<TextView>(Resource.Id.textViewButtonText);
            textViewDataProtectionInformation = _view.FindViewById<TextView>(Resource.Id.textViewDataProtectionInformation);
            textViewDataProtectionLink = _view.FindViewById<TextView>(Resource.Id.textViewDataProtectionLink);
            checkBoxPinned = _view.FindViewById<CheckBox>(Resource.Id.checkboxPinned);
            var textViewFlightName = _view.FindViewById<TextView>(Resource.Id.textViewFlightName);
            var textViewPushActivation = _view.FindViewById<TextView>(Resource.Id.textViewPushActivation);
            linearLayoutDataProtection.Click += LinearLayoutDataProtection_Click;
            textViewPushActivation.Text = viewModel.Translations["FlightsPushActivation_Headline"];
            textViewDataProtectionInformation.Text = viewModel.Translations["DataProtectionNotAccepted"];
            textViewDataProtectionLink.Text = viewModel.Translations["Show_DataProtection"];
            linearLayoutButton.Click += LinearLayoutButton_Click;
            // A flight counts as pinned when any entry's FlightId equals the flight's AmsId. That
            // test sets the initial checkbox state and button label.
            if (viewModel.PinnedFlights.Where(x => x.FlightId == viewModel.FlightDetails.Flight.AmsId).Any())
            {
                textViewButtonText.Text = viewModel.Translations["Deactivate_Push"];
                checkBoxPinned.Checked = true;
            }
            else
            {
                textViewButtonText.Text = viewModel.Translations["Activate_Push"];
                checkBoxPinned.Checked = false;
            }
            textViewFlightName.Text = viewModel.FlightDetails.Flight.Name;
            checkBoxPinned.Click += CheckBoxPinned_Click;
            if (viewModel.IsDataProtectionAccepted)
            {
                linearLayoutButton.Visibility = ViewStates.Visible;
                linearLayoutDataProtection.Visibility = ViewStates.Gone;
            }
            else
            {
                linearLayoutButton.Visibility = ViewStates.Gone;
                linearLayoutDataProtection.Visibility = ViewStates.Visible;
            }
            return _view;
        }

        public override void OnDestroy()
        {
            // Unsubscribing stops the view model from holding this fragment through the event
            // handler after the fragment is destroyed.
            viewModel.DataProtectionAccepted -= ViewModel_DataProtectionAccepted;
            base.OnDestroy();
        }

        private void LinearLayoutDataProtection_Click(object sender, EventArgs e)
        {
            // Opens the data-protection screen; acceptance there is reported back through the view
            // model's DataProtectionAccepted event.
            Intent intent = new Intent(this.Activity, typeof(DataProtectionActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// Handles taps on the toggle row by flipping the checkbox and label, then passing the new
        /// pinned state to UpdatePinnedFlights. Setting Checked in code does not raise the
        /// checkbox's Click event, so CheckBoxPinned_Click does not also run. Registration is
        /// awaited only after the pinned list has been updated.
        /// </summary>
        async void LinearLayoutButton_Click(object sender, EventArgs e)
        {
            if (checkBoxPinned.Checked)
            {
                checkBoxPinned.Checked = false;
                textViewButtonText.Text = viewModel.Translations["Activate_Push"];
                viewModel.UpdatePinnedFlights(viewModel.FlightDetails.Flight.AmsId, false, viewModel.FlightType);
            }
            else
            {
                checkBoxPinned.Checked = true;
                textViewButtonText.Text = viewModel.Translations["Deactivate_Push"];
                viewModel.UpdatePinnedFlights(viewModel.FlightDetails.Flight.AmsId, true, viewModel.FlightType);
            }
            await notifications.RegisterPushForFlight(this.Activity);
        }

        /// <summary>
        /// By the time Click fires, the checkbox has already toggled, so Checked holds the new
        /// state. The label and pinned list are updated to match before push registration is
        /// awaited.
        /// </summary>
        async void CheckBoxPinned_Click(object sender, EventArgs e)
        {
            if (checkBoxPinned.Checked)
            {
                textViewButtonText.Text = viewModel.Translations["Deactivate_Push"];
                viewModel.UpdatePinnedFlights(viewModel.FlightDetails.Flight.AmsId, true, viewModel.FlightType);
            }
            else
            {
                textViewButtonText.Text = viewModel.Translations["Activate_Push"];
                viewModel.UpdatePinnedFlights(viewModel.FlightDetails.Flight.AmsId, false, viewModel.FlightType);
            }
            await notifications.RegisterPushForFlight(this.Activity);
        }
    }
}
