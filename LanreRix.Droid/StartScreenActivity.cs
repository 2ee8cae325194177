/*
 * Launcher splash screen: it shows the StartScreen layout, waits 2000 ms, then starts
 * MainActivity. NoHistory keeps it off the back stack, so pressing Back from MainActivity does not
 * return here.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace LanreRix.Droid
{
    [Activity(Label = "Vallezo Airport", Icon = "@drawable/icon",
        Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true,
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class StartScreenActivity : Activity
    {
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.StartScreen);
            // Awaited rather than blocking, so the UI thread keeps drawing the splash layout
            // during the wait.
            await Task.Delay(2000);
            StartActivity(typeof(MainActivity));
        }
    }
}
