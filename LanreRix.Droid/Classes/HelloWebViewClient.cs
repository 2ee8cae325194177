using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;

namespace LanreRix.Droid

{
    public class HelloWebViewClient : WebViewClient

    {
        Activity currentActivity;


        public HelloWebViewClient(Activity _currentActivity)
        {
            currentActivity = _currentActivity;

        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {

            // Only an exact host match stays in the WebView; subdomains and URLs without a host
            // open in another app.
            if ("apps.airport.example".Equals(Android.Net.Uri.Parse(url).Host))
            {
                // This is my web site, so do not override; let my WebView load the page
                return false;
            }
            else
            {
                // Otherwise, the link is not for a page on my site, so launch another Activity that handles URLs
                var intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(url));
                currentActivity.StartActivity(intent);

                // True tells the WebView not to load the URL itself.
                return true;
            }
        }
    }
}
