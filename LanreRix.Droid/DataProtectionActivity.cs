/*
 * Shows the privacy policy for the current language in a WebView, loaded from the app's HTML
 * assets. The user can toggle acceptance, which is stored in the shared FlightsViewModel's
 * IsDataProtectionAccepted flag. The toolbar help button slides an info panel, filled by a German
 * or English fragment, down over the main content and back up again. OnCreate adds one to the view
 * model's CurrentStack counter. Both exits (the toolbar back button and the system Back key)
 * subtract one, so any new exit path must do the same.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using CalneTix.Core.Helpers;
using CalneTix.Core.ViewModels;
using LanreRix.Droid.Fragments;
using Console = System.Console;
using Path = System.IO.Path;
using Stream = System.IO.Stream;
using StreamReader = System.IO.StreamReader;
using SupportToolbar = Android.Support.V7.Widget.Toolbar;
using View = Android.Views.View;

namespace LanreRix.Droid
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DataProtectionActivity : BaseActivity<FlightsViewModel>
    {
        /// <summary>
        /// Becomes true when the slide-in starts and false only when the slide-out has ended. The
        /// help button and Back use it to choose between opening and closing the panel.
        /// </summary>
        private bool isInfoOpen;
        private CheckBox checkBoxDataProtection;
        private LinearLayout linearLayoutDataProtection;
        private TextView textViewDataProtectionAccepted;
        private WebView webViewDataProtection;

        private RelativeLayout main_content;
        private LinearLayout info_content;

        /// <summary>
        /// Replaced in OnCreate by the view model's language code. It picks both the policy asset
        /// file and the info fragment.
        /// </summary>
        private string currentLanguage = "DE";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.dataprotection_layout);

            currentLanguage = viewModel.GetCurrentLanguage();

            // Counts this screen on the shared navigation counter, and every exit below subtracts
            // the one again.
            viewModel.CurrentStack += 1;

            var toolbar = FindViewById<SupportToolbar>(Resource.Id.toolbar);
            linearLayoutDataProtection = FindViewById<LinearLayout>(Resource.Id.LinearLayoutDataProtection);
            checkBoxDataProtection = FindViewById<CheckBox>(Resource.Id.checkBoxDataProtection);
            webViewDataProtection = FindViewById<WebView>(Resource.Id.webViewDataProtection);
            textViewDataProtectionAccepted = FindViewById<TextView>(Resource.Id.textViewDataProtectionAccepted);
            SetSupportActionBar(toolbar);
            var backButton = toolbar.FindViewById<ImageButton>(Resource.Id.backButton);
            main_content = FindViewById<RelativeLayout>(Resource.Id.main_content);
            info_content = FindViewById<LinearLayout>(Resource.Id.info_content);

            info_content.Visibility = Android.Views.ViewStates.Gone;
            textViewDataProtectionAccepted.Text = viewModel.Translations["DataProtectionAccepted"];

            GenerateInfoView();

            backButton.SetImageResource(Resource.Drawable.icon_back);
            SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayShowTitleEnabled(false);
            backButton.Click += (sender, args) =>
            {
                Finish();
                viewModel.CurrentStack -= 1;
                Console.WriteLine("CurrentStack: " + viewModel.CurrentStack);
            };

            linearLayoutDataProtection.Click += LinearLayoutDataProtection_Click;
            checkBoxDataProtection.Click += CheckBoxDataProtection_Click;

            var dataProtectionFileName = "privacypolicy_" + currentLanguage.ToLower() + ".html";

            var path = "file:///android_asset/" + dataProtectionFileName;
            webViewDataProtection.LoadUrl(path);

            if (viewModel.IsDataProtectionAccepted)
            {
                checkBoxDataProtection.Checked = true;
            }
            else
            {
                checkBoxDataProtection.Checked = false;
            }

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
        }

        /// <summary>
        /// Reads the same asset file that OnCreate loads by URL, for example privacypolicy_de.html,
        /// completely into a string.
        /// </summary>
        private string LoadDataProtectionHtml()
        {
            string fileName = "privacypolicy_" + currentLanguage.ToLower() + ".html";
            string htmlContent = "";

            using (StreamReader sr = new StreamReader(Assets.Open(fileName)))
            {
                htmlContent = sr.ReadToEnd();
            }

            return htmlContent;
        }

        /// <summary>
        /// The tap has already flipped the box. The new value is derived from the view model's flag
        /// rather than from the box, and the box is then set to match, so the flag and the box end
        /// up in step.
        /// </summary>
        private void CheckBoxDataProtection_Click(object sender, EventArgs e)
        {
            if (viewModel.IsDataProtectionAccepted)
            {
                checkBoxDataProtection.Checked = false;
                viewModel.IsDataProtectionAccepted = false;
            }
            else
            {
                checkBoxDataProtection.Checked = true;
                viewModel.IsDataProtectionAccepted = true;
            }
        }


        /// <summary>
        /// A tap anywhere on the surrounding row performs the same toggle as the checkbox itself.
        /// </summary>
        private void LinearLayoutDataProtection_Click(object sender, EventArgs e)
        {
            if (viewModel.IsDataProtectionAccepted)
            {
                checkBoxDataProtection.Checked = false;
                viewModel.IsDataProtectionAccepted = false;
            }
            else
            {
                checkBoxDataProtection.Checked = true;
                viewModel.IsDataProtectionAccepted = true;
            }
        }

        /// <summary>
        /// Slides the panel from one main-content height above its place down to zero. With a
        /// 1200-pixel main area, translationY runs from -1200 to 0 in 400 ms.
        /// </summary>
        private void ShowInfo()
        {
            info_content.Visibility = Android.Views.ViewStates.Visible;

            var height = main_content.MeasuredHeight;
            Android.Animation.ObjectAnimator anim = Android.Animation.ObjectAnimator.OfFloat(info_content, "translationY", 0 - height, 0);
            anim.SetDuration(400);

            anim.Start();
            isInfoOpen = true;
            anim.AnimationEnd += AnimationShowInfo_AnimationEnd;
        }

        /// <summary>
        /// Main content is hidden only once the panel fully covers it. Invisible keeps its measured
        /// height, which HideInfo reads as the slide distance.
        /// </summary>
        private void AnimationShowInfo_AnimationEnd(object sender, EventArgs e)
        {
            main_content.Visibility = Android.Views.ViewStates.Invisible;
        }

        private void HideInfo()
        {
            // Main content is shown first so that it is visible behind the panel while the panel
            // slides away.
            main_content.Visibility = Android.Views.ViewStates.Visible;

            var height = main_content.MeasuredHeight;
            Android.Animation.ObjectAnimator anim = Android.Animation.ObjectAnimator.OfFloat(info_content, "translationY", 0, 0 - height);
            anim.SetDuration(400);

            anim.Start();
            anim.AnimationEnd += AnimationInfo_AnimationEnd;
        }

        /// <summary>
        /// Only after the slide-out ends does the panel leave the layout and the open flag clear.
        /// Until then, Back or help calls HideInfo again.
        /// </summary>
        private void AnimationInfo_AnimationEnd(object sender, EventArgs e)
        {
            info_content.Visibility = Android.Views.ViewStates.Gone;
            isInfoOpen = false;
        }

        /// <summary>
        /// Adds exactly one fragment, tagged info_Fragment: German when the language is DE in any
        /// letter case, and English for every other code.
        /// </summary>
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
        /// Back first closes an open info panel and stays on this screen. Only with the panel
        /// closed does it leave and lower CurrentStack.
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
                base.OnBackPressed();
                viewModel.CurrentStack -= 1;
                Console.WriteLine("CurrentStack: " + viewModel.CurrentStack);
            }
        }
    }
}
