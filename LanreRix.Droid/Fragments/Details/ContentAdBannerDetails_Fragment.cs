/*
 * Renders one content or ad banner from a JSON object, made of an advertisement label, an optional
 * image and optional text. Each part is set to Gone when its data is absent, so the layout
 * collapses instead of keeping empty space. When an image URL is present, an image view is created
 * at runtime, filled asynchronously by FFImageLoading and added to its container.
 */
using System;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using CalneTix.Core;
using CalneTix.Core.AirportHub;
using CalneTix.Core.ViewModels;
using FFImageLoading;
using Newtonsoft.Json;

namespace LanreRix.Droid.Fragments.Details
{
    public class ContentAdBannerDetails_Fragment : Android.App.Fragment
    {
		AirportHubResponseContentAdBanner viewData;

		public ContentAdBannerDetails_Fragment(String blockData)
		{
			// The banner is parsed once here. OnCreateView only reads this object, so a malformed
			// payload fails at construction.
			viewData = JsonConvert.DeserializeObject<AirportHubResponseContentAdBanner>(blockData);

		}

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
			var view = inflater.Inflate(Resource.Layout.contentad_list_block, null, false);

			TextView textViewNormalBannerAd = view.FindViewById<TextView>(Resource.Id.contentAdTextViewAdvertisement);
			LinearLayout linearLayoutContentAdImage = view.FindViewById<LinearLayout>(Resource.Id.contentAdLinearLayoutImageView);
			LinearLayout linearLayoutContentAdText = view.FindViewById<LinearLayout>(Resource.Id.contentAdLinearLayoutTextView);
			TextView textViewContentAdText = view.FindViewById<TextView>(Resource.Id.contentAdTextViewText);

			// This code only ever hides the label and never shows it, so when the flag is true its
			// visibility comes from the layout.
			if (!viewData.Advertisement)
			{
				textViewNormalBannerAd.Visibility = ViewStates.Gone;
			}

			if (string.IsNullOrEmpty(viewData.Image))
			{
				linearLayoutContentAdImage.Visibility = ViewStates.Gone;
			}
			else
			{
				DisplayMetrics metrics = Resources.DisplayMetrics;
				int width = ConvertPixelsToDp (metrics.WidthPixels);
				int height = ConvertPixelsToDp(metrics.HeightPixels);

				var imageView = new PlatformSpecific.ResizableImageViewAsync(Activity);
				imageView.SetAdjustViewBounds(true);
				// The width is joined with "&", so the image URL is expected to carry a query
				// string already. At 360 dp wide the suffix is "&width=360".
				var url = viewData.Image + "&width=" + width;
				ImageService.Instance
					.LoadUrl(url)
					.Into(imageView);

				LinearLayout.LayoutParams imageParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

				// All four margins use the same spacing dimension, each truncated from its float
				// pixel value to an int.
				imageParams.SetMargins((int)Resources.GetDimension(Resource.Dimension.fmtabstand), (int)Resources.GetDimension(Resource.Dimension.fmtabstand), (int)Resources.GetDimension(Resource.Dimension.fmtabstand), (int)Resources.GetDimension(Resource.Dimension.fmtabstand));

				imageView.LayoutParameters = imageParams;
				imageView.SetScaleType(ImageView.ScaleType.FitCenter);

				linearLayoutContentAdImage.AddView(imageView);
			}

			// Null or empty text hides the whole text container, not just the text view.
			if (string.IsNullOrEmpty(viewData.Text))
			{
				linearLayoutContentAdText.Visibility = ViewStates.Gone;
			}
			else
			{
				textViewContentAdText.Text = viewData.Text;
			}

            return view;
        }

		private int ConvertPixelsToDp(float pixelValue)
		{
			var dp = (int)(pixelValue / Resources.DisplayMetrics.Density);
			return dp;
		}      
    }
}
