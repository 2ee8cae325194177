/*
 * Builds a vertical stack of remote images from a JSON array handed over at construction. The
 * constructor parses the list once. OnCreateView then creates one image view per entry and asks
 * FFImageLoading to fetch that entry's URL, with the screen width in dp appended as a width query.
 * Each view gets top and bottom margins chosen by its position in the list, and the views are
 * added to the container in array order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Android.Graphics;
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
    public class AirlineAircraftImages_Fragment : Android.App.Fragment
    {
        FlightsViewModel viewModel;

		List<AirportHubResponseAircraftImage> airlineAircraftImageData;

        public AirlineAircraftImages_Fragment(FlightsViewModel _viewModel, String blockData)
        {
            viewModel = _viewModel;
            // Parsing happens here, before any view exists, so malformed JSON throws when the
            // fragment is constructed rather than when it is shown.
            airlineAircraftImageData = JsonConvert.DeserializeObject<List<AirportHubResponseAircraftImage>>(blockData);

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.airline_aircraft_images_layout, null, false);

			Android.Widget.LinearLayout layoutImagesContainer = view.FindViewById<Android.Widget.LinearLayout>(Resource.Id.linearlayoutairlineaircraftimagescontainer);



			int i = 0;
			foreach (var item in airlineAircraftImageData)
			{
				i++;

				var imageView = new PlatformSpecific.ResizableImageViewAsync(Activity);
				imageView.SetAdjustViewBounds(true);
				DisplayMetrics metrics = Resources.DisplayMetrics;
				// This is the full screen width in dp. For a 1080 px screen at density 3.0 it
				// gives 360, so the request URL ends in "?width=360".
				int width = ConvertPixelsToDp(metrics.WidthPixels);
				int height = ConvertPixelsToDp(metrics.HeightPixels);
				ImageService.Instance
						.LoadUrl(item.Url + "?width=" + width)
						.Into(imageView);

				// i starts at 1, and the last-item test is checked first, so a list with a single
				// image gets the last-item margins: top spacing only and no bottom spacing.
				LinearLayout.LayoutParams imageParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
				//Bildabstände
				if (i == airlineAircraftImageData.Count)
				{
					imageParams.SetMargins(0, (int)Resources.GetDimension(Resource.Dimension.fmtabstand), 0, 0);
				}
				else if (i == 1)
				{
					imageParams.SetMargins(0, (int)Resources.GetDimension(Resource.Dimension.Flugzeugdaten_AbstandImageHead), 0, (int)Resources.GetDimension(Resource.Dimension.fmtabstand));
				}
				else
				{
					imageParams.SetMargins(0, (int)Resources.GetDimension(Resource.Dimension.fmtabstand), 0, (int)Resources.GetDimension(Resource.Dimension.fmtabstand));
				}
				imageView.LayoutParameters = imageParams;
				imageView.SetScaleType(ImageView.ScaleType.FitCenter);
				// The views go into the container in array order, so the on-screen order follows
				// the JSON order.
				layoutImagesContainer.AddView(imageView);
			}


            return view;
        }

		private int ConvertPixelsToDp(float pixelValue)
		{
			// Dividing by density and casting truncates toward zero, so 1080 px at density 2.625
			// becomes 411 rather than 411.43.
			var dp = (int)(pixelValue / Resources.DisplayMetrics.Density);
			return dp;
		}

		private Android.Graphics.Bitmap GetImageBitmapFromUrl(string url)
		{
			Android.Graphics.Bitmap imageBitmap = null;

			using (var webClient = new WebClient())
			{
				var imageBytes = webClient.DownloadData(url);
				if (imageBytes != null && imageBytes.Length > 0)
				{
					imageBitmap = Android.Graphics.BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
				}
			}

			return imageBitmap;
		}
    }
}
