/*
 * Shows the English info screen with a language switch and entries for data protection and the
 * legal notice. Which button starts highlighted depends on the language code the view model
 * reports. Tapping a language button recolours both buttons immediately, saves the code through
 * the view model's SetLanguage and opens a dialog asking for a restart. The legal-notice entry
 * opens a web page through an ACTION_VIEW intent, and the data-protection entry starts
 * DataProtectionActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using CalneTix.Core.ViewModels;

namespace LanreRix.Droid.Fragments
{
    public class Info_FragmentEn : Android.App.Fragment
    {
		FlightsViewModel viewModel;
		public Info_FragmentEn(FlightsViewModel _viewModel)
		{
			viewModel = _viewModel;
		}
		/// <summary>
		/// These are fields rather than locals because both click handlers need to restyle the
		/// pair.
		/// </summary>
		private Button buttonEnglish;
		private Button buttonDeutsch;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_info_en, null, false);

            LinearLayout linearLayoutDS = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutDS);
			LinearLayout linearLayoutRechtsHinweise = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutRechtsHinweise);
			buttonEnglish = view.FindViewById<Button>(Resource.Id.buttonEnglish);
			buttonDeutsch = view.FindViewById<Button>(Resource.Id.buttonDeutsch);

			buttonEnglish.Click += ButtonEnglish_Click;
			buttonDeutsch.Click += ButtonDeutsch_Click;
            linearLayoutDS.Click += LinearLayoutDS_Click;
			linearLayoutRechtsHinweise.Click += LinearLayoutRechtsHinweise_Click;
			// Only a code equal to "DE" after upper-casing selects German; every other value,
			// including an empty one, falls through to English.
			if (viewModel.GetCurrentLanguage().ToUpper().Equals("DE"))
			{
				buttonDeutsch.SetBackgroundColor(Color.ParseColor("#00519c"));
				buttonDeutsch.SetTextColor(Color.White);
				buttonEnglish.SetBackgroundColor(Color.Transparent);
				buttonEnglish.SetTextColor(Color.ParseColor("#00519c"));
			}
			else
			{
				buttonEnglish.SetBackgroundColor(Color.ParseColor("#00519c"));
				buttonEnglish.SetTextColor(Color.White);
				buttonDeutsch.SetBackgroundColor(Color.Transparent);
				buttonDeutsch.SetTextColor(Color.ParseColor("#00519c"));
			}


            return view;
        }

		void ButtonDeutsch_Click(object sender, EventArgs e)
		{
			buttonDeutsch.SetBackgroundColor(Color.ParseColor("#00519c"));
			buttonDeutsch.SetTextColor(Color.White);
			buttonEnglish.SetBackgroundColor(Color.Transparent);
			buttonEnglish.SetTextColor(Color.ParseColor("#00519c"));
			// The German code is stored before the dialog appears, and the dialog has no cancel
			// path, so the choice is already saved whatever the user taps.
			this.viewModel.SetLanguage("DE");
			this.SendMessage(Activity, "Die Anwendung muss zur Sprachänderung neu gestartet werden.", "", "Ok");
		}

		void ButtonEnglish_Click(object sender, EventArgs e)
		{
			buttonEnglish.SetBackgroundColor(Color.ParseColor("#00519c"));
			buttonEnglish.SetTextColor(Color.White);
			buttonDeutsch.SetBackgroundColor(Color.Transparent);
			buttonDeutsch.SetTextColor(Color.ParseColor("#00519c"));
			this.viewModel.SetLanguage("EN");
			// Each handler passes its own fixed message text, so the dialog is in the newly chosen
			// language rather than the current one.
			this.SendMessage(Activity, "You need to restart the app in order to apply the change.", "", "Ok");
		}

        void LinearLayoutRechtsHinweise_Click(object sender, EventArgs e)
        {
            // Exceptions from parsing or starting the intent are caught and ignored, so a device
            // without a browser just leaves the tap without effect.
            try
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse("http://www.airport-operator.example/das-unternehmen/impressum/mobile#module7709"));
                StartActivity(intent);
            }
            catch (Exception)
            { }
        }

        void LinearLayoutDS_Click(object sender, EventArgs e)
        {
            // The new screen is started from the host Activity, so the fragment must be attached
            // when this runs.
            var intent = new Intent(Activity, typeof(DataProtectionActivity));
            Activity.StartActivity(intent);
        }

		public void SendMessage(Activity activity, string message, string title, string positiveButtonCaption)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder(activity);
			// The title falls back to an empty string when null, and the positive button's empty
			// handler just lets the dialog close.
			alert.SetTitle(title ?? string.Empty)
				 .SetMessage(message)
				 .SetPositiveButton(positiveButtonCaption, (senderDialog, args) => { });
			AlertDialog dialog = alert.Create();
			dialog.Show();
		}
    }
}
