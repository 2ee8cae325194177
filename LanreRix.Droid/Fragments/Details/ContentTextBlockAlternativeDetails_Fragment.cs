/*
 * Shows a text block made of a header, an image, two paragraphs and an action link, deserialized
 * from a JSON string in the constructor. OnCreateView inflates the layout and checks each field on
 * its own. It hides the matching container when the value is null or empty, and otherwise fills
 * it. Images load asynchronously at the screen width in dp. Tapping the link area opens Link
 * through an ACTION_VIEW intent, and any failure is reported in a long toast.
 */
using System;
using Android.OS;
using Android.Net;
using Android.Widget;
using Android.Views;
using Android.Content;
using CalneTix.Core;
using Newtonsoft.Json;
using LanreRix.Droid.PlatformSpecific;
using FFImageLoading;
using Android.Util;
using Android.App;

namespace LanreRix.Droid.Fragments.Details
{
    public class ContentTextBlockAlternativeDetails_Fragment : Fragment
    {
        /// <summary>
        /// Parsed block data. It is read when the view is built and again when the link is tapped.
        /// </summary>
        AirportHubResponseContentTextBlockAlternative viewData;

        public ContentTextBlockAlternativeDetails_Fragment(string blockData)
        {
            // The string is parsed once here, so later view creations reuse the same object.
            viewData = JsonConvert.DeserializeObject<AirportHubResponseContentTextBlockAlternative>(blockData);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            // view
            View view = inflater.Inflate(Resource.Layout.ContentTextBlockAlternativeDetails, null, false);

            // check if image container
            var frameLayoutText = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutHeader);
            // Each displayed part has its own container, so setting that container to Gone removes
            // the part and its spacing.
            var frameLayoutImage = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutHeaderImage);
            var frameLayoutTextParagraph = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutTextParagraph);
            var frameLayoutActionLink = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutActionLink);
            // The handler is wired before the link label is checked. When LinkText is empty the
            // area is Gone and cannot be tapped.
            frameLayoutActionLink.Click += LinearLayoutActionLink_Click;
            var frameLayoutTextParagraphTwo = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutTextParagraphTwo);

            // check if headerText
            var txtHeader = view.FindViewById<TextView>(Resource.Id.TextViewHeader);
            var txtTextParagraph = view.FindViewById<TextView>(Resource.Id.TextViewTextParagraph);
            var txtTextParagraphTwo = view.FindViewById<TextView>(Resource.Id.TextViewTextParagraphTwo);
            var txtTextLink = view.FindViewById<TextView>(Resource.Id.TextViewLinkText);


            // The header container is hidden when Header is null or empty, and otherwise its text
            // view is filled.
            if (String.IsNullOrEmpty(viewData.Header) == true)
            {
                frameLayoutText.Visibility = ViewStates.Gone;
            }
            else
            {
                txtHeader.Text = viewData.Header;
            }

            // With no image URL the image container is hidden. Otherwise an image view is created
            // in code and added to that container.
            if (String.IsNullOrEmpty(viewData.Image) == true)
            {
                frameLayoutImage.Visibility = ViewStates.Gone;
            }
            else
            {
                // get width
                DisplayMetrics displaysMetrics = Resources.DisplayMetrics;

                // Width in dp, truncated. For example, 1080 px at density 2.625 gives 411.
                int displayWidth = ConvertPixelsToDp(displaysMetrics.WidthPixels);
                int displayHeight = ConvertPixelsToDp(displaysMetrics.HeightPixels);

                // create image
                var imageView = new ResizableImageViewAsync(Activity);
                imageView.SetAdjustViewBounds(true); 
                // The dp width is appended with an ampersand after Image's own query string. The
                // load is asynchronous, so the view is returned before the image appears.
                ImageService.Instance.LoadUrl(viewData.Image + "&width=" + displayWidth).Into(imageView);

                var linearLayoutImageParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                // One dimension resource sets all four margins, as a pixel float truncated by the
                // cast.
                linearLayoutImageParams.SetMargins((int)Resources.GetDimension(Resource.Dimension.linearlayout_width), (int)Resources.GetDimension(Resource.Dimension.linearlayout_width), (int)Resources.GetDimension(Resource.Dimension.linearlayout_width), (int)Resources.GetDimension(Resource.Dimension.linearlayout_width));
                imageView.LayoutParameters = linearLayoutImageParams;

                // Together with adjusted bounds and wrap-content height, FitCenter keeps the
                // image's aspect ratio.
                imageView.SetScaleType(ImageView.ScaleType.FitCenter);

                frameLayoutImage.AddView(imageView);
            }

            // The first paragraph uses Text1; the second paragraph, below, is checked separately
            // against Text2.
            if (String.IsNullOrEmpty(viewData.Text1) == true)
            {
                frameLayoutTextParagraph.Visibility = ViewStates.Gone;
            }
            else
            {
                txtTextParagraph.Text = viewData.Text1;
            }

            // Either paragraph can be shown without the other.
            if (String.IsNullOrEmpty(viewData.Text2) == true)
            {
                frameLayoutTextParagraphTwo.Visibility = ViewStates.Gone;
            }
            else
            {
                txtTextParagraphTwo.Text = viewData.Text2;
            }

            // An empty LinkText hides the whole action area, which also makes Link unreachable.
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
        /// Opens Link with an ACTION_VIEW intent, so the system picks a handler for the URI's
        /// scheme.
        /// </summary>
        void LinearLayoutActionLink_Click(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(viewData.Link));
                StartActivity(intent);
            }
            catch (Exception e1)
            {
                // Exceptions from parsing the URI or starting the activity, such as there being no
                // app for the intent, end up here. Their message is shown in a long toast instead
                // of propagating.
                Toast.MakeText(Activity, e1.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Pixels divided by display density and truncated. For example, 1440 px at density 3.5
        /// gives 411.
        /// </summary>
        private int ConvertPixelsToDp(float pixelValue)
        {
            int dp = (int)(pixelValue / Resources.DisplayMetrics.Density);
            return dp;
        }
    }

}
