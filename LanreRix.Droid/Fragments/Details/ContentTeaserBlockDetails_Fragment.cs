/*
 * Shows a single teaser block with an image, header, text and link label, deserialized from a JSON
 * string in the constructor. OnCreateView inflates the layout and handles each part on its own. It
 * hides a part's container when the value is null or empty, and otherwise sets the text or loads
 * the image at the screen width in dp. The link part only receives its label text here.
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

namespace LanreRix.Droid.Fragments.Details
{
    public class ContentTeaserBlockDetails_Fragment : Fragment
    {
        /// <summary>
        /// Parsed teaser data, set in the constructor and read only by OnCreateView.
        /// </summary>
        AirportHubResponseContentTeasterBlock viewData;

        public ContentTeaserBlockDetails_Fragment(string blockData)
        {
            // The string is parsed once, and each later view creation reuses the result.
            viewData = JsonConvert.DeserializeObject<AirportHubResponseContentTeasterBlock>(blockData);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            // view
            View view = inflater.Inflate(Resource.Layout.ContentTeaserBlockDetails, null, false);

            // check if image container
            var frameLayoutImage = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutImage);
            // Each part has a container that can be hidden as a whole and a text view inside it
            // that takes the value.
            var frameLayoutHeader = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutHeader);
            var frameLayoutText = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutText);
            var frameLayoutActionLink = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutActionLink);

            // check if headerText
            var txtHeader = view.FindViewById<TextView>(Resource.Id.TextViewHeader);
            var txtText = view.FindViewById<TextView>(Resource.Id.TextViewText);
            var txtTextLink = view.FindViewById<TextView>(Resource.Id.TextViewLinkText);

            // Gone takes the container out of the layout, so a missing image leaves no gap above
            // the other parts.
            if (String.IsNullOrEmpty(viewData.Image) == true)
            {
                frameLayoutImage.Visibility = ViewStates.Gone;
            }
            else
            {
                // get width
                DisplayMetrics displaysMetrics = Resources.DisplayMetrics;

                // Pixel width divided by density and truncated. For example, 1080 px at density
                // 3.0 gives 360.
                int displayWidth = ConvertPixelsToDp(displaysMetrics.WidthPixels);
                int displayHeight = ConvertPixelsToDp(displaysMetrics.HeightPixels);

                // create image
                var imageView = new ResizableImageViewAsync(Activity);
                imageView.SetAdjustViewBounds(true);
                // The width is joined with an ampersand, so it is appended to the existing query
                // string of Image. The image fills in asynchronously after the view is returned.
                ImageService.Instance.LoadUrl(viewData.Image + "&width=" + displayWidth).Into(imageView);

                var linearLayoutImageParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                // All four margins use one dimension resource, converted to pixels and truncated
                // by the int cast.
                linearLayoutImageParams.SetMargins((int)Resources.GetDimension(Resource.Dimension.linearlayout_width), (int)Resources.GetDimension(Resource.Dimension.linearlayout_width), (int)Resources.GetDimension(Resource.Dimension.linearlayout_width), (int)Resources.GetDimension(Resource.Dimension.linearlayout_width));
                imageView.LayoutParameters = linearLayoutImageParams;

                // FitCenter with adjusted bounds and wrap-content height keeps the image's aspect
                // ratio across the full width.
                imageView.SetScaleType(ImageView.ScaleType.FitCenter);

                frameLayoutImage.AddView(imageView);
            }

            // Each of the following checks works on its own, so any mix of header, text and link
            // label can appear.
            if (String.IsNullOrEmpty(viewData.Header) == true)
            {
                frameLayoutHeader.Visibility = ViewStates.Gone;
            }
            else
            {
                txtHeader.Text = viewData.Header;
            }

            if (String.IsNullOrEmpty(viewData.Text) == true)
            {
                frameLayoutText.Visibility = ViewStates.Gone;
            }
            else
            {
                txtText.Text = viewData.Text;
            }

            // Only the label is set; the link target itself is not read in this fragment.
            if (String.IsNullOrEmpty(viewData.LinkText) == true)
            {
                frameLayoutActionLink.Visibility = ViewStates.Gone;
            }
            else
            {
                txtTextLink.Text = viewData.LinkText;
            }


            return view;
        }


        /// <summary>
        /// Same conversion as the other detail fragments: pixels divided by density, with the
        /// fraction dropped.
        /// </summary>
        private int ConvertPixelsToDp(float pixelValue)
        {
            int dp = (int)(pixelValue / Resources.DisplayMetrics.Density);
            return dp;
        }
    }
}
