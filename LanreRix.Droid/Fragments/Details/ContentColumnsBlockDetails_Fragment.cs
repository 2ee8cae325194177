/*
 * Shows a two-column content block whose data arrives as a JSON string. The constructor
 * deserializes that string once into viewData, which OnCreateView and both click handlers then
 * read. OnCreateView inflates the layout and looks up a container and a text view for each part of
 * each column. For every field it either hides the part's container when the value is null or
 * empty, or fills the part in. Images load asynchronously at the screen width in dp, and tapping a
 * column's link area opens that column's link through an ACTION_VIEW intent.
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
    public class ContentColumnsBlockDetails_Fragment : Fragment
    {
        /// <summary>
        /// Deserialized block data. It is set once in the constructor and read both when the view
        /// is built and when a link is tapped, so it must exist before either happens.
        /// </summary>
        AirportHubResponseContentColumnsBlock viewData;

        public ContentColumnsBlockDetails_Fragment(string blockData)
        {
            // Deserialization runs only here, so every later OnCreateView call reuses the same
            // object rather than parsing the string again.
            viewData = JsonConvert.DeserializeObject<AirportHubResponseContentColumnsBlock>(blockData);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            // view
            View view = inflater.Inflate(Resource.Layout.ContentColumnsBlockDetails, null, false);

            // check if image container
            var frameLayoutHeader1 = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutHeader1);
            // Each visible part of a column sits in its own container, so hiding a container
            // removes that part's whole row.
            var frameLayoutHeaderImage1 = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutHeaderImage1);
            var frameLayoutText1 = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutText1);
            var frameLayoutActionLinkLeft = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutActionLinkLeft);
            // The handler is attached whether or not the link turns out empty. A container set to
            // Gone takes no taps, so in practice it fires only when LinkText1 is present.
            frameLayoutActionLinkLeft.Click += LinearLayoutActionLinkLeft_Click;

            var frameLayoutHeader2 = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutHeader2);
            var frameLayoutHeaderImage2 = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutHeaderImage2);
            var frameLayoutText2 = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutText2);
            var frameLayoutActionLinkRight = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutActionLinkRight);
            // Right-hand counterpart of the left link area; its handler opens Link2.
            frameLayoutActionLinkRight.Click += LinearLayoutActionLinkRight_Click;


            // check if headerText
            var txtHeader1 = view.FindViewById<TextView>(Resource.Id.TextViewHeader1);
            var txtText1 = view.FindViewById<TextView>(Resource.Id.TextViewText1);
            var txtTextLink1 = view.FindViewById<TextView>(Resource.Id.TextViewLinkText1);

            var txtHeader2 = view.FindViewById<TextView>(Resource.Id.TextViewHeader2);
            var txtText2 = view.FindViewById<TextView>(Resource.Id.TextViewText2);
            var txtTextLink2 = view.FindViewById<TextView>(Resource.Id.TextViewLinkText2);

            // Gone rather than Invisible, so a missing header takes up no space and the parts
            // below it move up. A column with every field empty collapses completely.
            if (String.IsNullOrEmpty(viewData.Header1) == true)
            {
                frameLayoutHeader1.Visibility = ViewStates.Gone;
            }
            else
            {
                txtHeader1.Text = viewData.Header1;
            }

            // With no image URL the image container is hidden. Otherwise an image view is built in
            // code and added to that container.
            if (String.IsNullOrEmpty(viewData.Image1) == true)
            {
                frameLayoutHeaderImage1.Visibility = ViewStates.Gone;
            }
            else
            {
                // get width
                DisplayMetrics displaysMetrics = Resources.DisplayMetrics;

                // Screen width in dp, truncated. For example, 1080 px at density 2.625 gives 411.
                int displayWidth = ConvertPixelsToDp(displaysMetrics.WidthPixels);
                int displayHeight = ConvertPixelsToDp(displaysMetrics.HeightPixels);

                // create image
                var imageView = new ResizableImageViewAsync(Activity);
                imageView.SetAdjustViewBounds(true); 
                // The dp width is added with an ampersand, so it extends whatever query string
                // Image1 already carries, for example ending in "&width=411". The load is
                // asynchronous and fills the view once the image arrives.
                ImageService.Instance.LoadUrl(viewData.Image1 + "&width=" + displayWidth).Into(imageView);

                var linearLayoutImageParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                // The same dimension resource sets all four margins. GetDimension returns pixels
                // as a float, and the int cast drops the fraction.
                linearLayoutImageParams.SetMargins((int)Resources.GetDimension(Resource.Dimension.linearlayout_width), (int)Resources.GetDimension(Resource.Dimension.linearlayout_width), (int)Resources.GetDimension(Resource.Dimension.linearlayout_width), (int)Resources.GetDimension(Resource.Dimension.linearlayout_width));
                imageView.LayoutParameters = linearLayoutImageParams;

                // Match-parent width and wrap-content height, together with adjusted view bounds
                // and FitCenter, keep the image's aspect ratio, so its height follows the column
                // width.
                imageView.SetScaleType(ImageView.ScaleType.FitCenter);

                // The container comes from a freshly inflated layout on each call, so it holds
                // exactly one image view per created view.
                frameLayoutHeaderImage1.AddView(imageView);
            }

            if (String.IsNullOrEmpty(viewData.Text1) == true)
            {
                frameLayoutText1.Visibility = ViewStates.Gone;
            }
            else
            {
                txtText1.Text = viewData.Text1;
            }


            // Hides the left link area when it has no label. Because that area is Gone, Link1 also
            // becomes unreachable.
            if (String.IsNullOrEmpty(viewData.LinkText1) == true)
            {
                frameLayoutActionLinkLeft.Visibility = ViewStates.Gone;
            }
            else
            {
                txtTextLink1.Text = viewData.LinkText1;
            }




            // The second column repeats the first column's checks, using the fields ending in 2
            // and its own containers.
            if (String.IsNullOrEmpty(viewData.Header2) == true)
            {
                frameLayoutHeader2.Visibility = ViewStates.Gone;
            }
            else
            {
                txtHeader2.Text = viewData.Header2;
            }

            if (String.IsNullOrEmpty(viewData.Image2) == true)
            {
                frameLayoutHeaderImage2.Visibility = ViewStates.Gone;
            }
            else
            {
                // get width
                DisplayMetrics displaysMetrics = Resources.DisplayMetrics;

                int displayWidth = ConvertPixelsToDp(displaysMetrics.WidthPixels);
                int displayHeight = ConvertPixelsToDp(displaysMetrics.HeightPixels);

                // create image
                var imageView = new ResizableImageViewAsync(Activity);
                imageView.SetAdjustViewBounds(true);
                // Same URL building as for the first image, this time on Image2.
                ImageService.Instance.LoadUrl(viewData.Image2 + "&width=" + displayWidth).Into(imageView);

                var linearLayoutImageParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                linearLayoutImageParams.SetMargins((int)Resources.GetDimension(Resource.Dimension.linearlayout_width), (int)Resources.GetDimension(Resource.Dimension.linearlayout_width), (int)Resources.GetDimension(Resource.Dimension.linearlayout_width), (int)Resources.GetDimension(Resource.Dimension.linearlayout_width));
                imageView.LayoutParameters = linearLayoutImageParams;

                imageView.SetScaleType(ImageView.ScaleType.FitCenter);

                frameLayoutHeaderImage2.AddView(imageView);
            }

            if (String.IsNullOrEmpty(viewData.Text2) == true)
            {
                frameLayoutText2.Visibility = ViewStates.Gone;
            }
            else
            {
                txtText2.Text = viewData.Text2;
            }

            if (String.IsNullOrEmpty(viewData.LinkText2) == true)
            {
                frameLayoutActionLinkRight.Visibility = ViewStates.Gone;
            }
            else
            {
                txtTextLink2.Text = viewData.LinkText2;
            }



            return view;
        }


        /// <summary>
        /// Builds an ACTION_VIEW intent on Link1, so the system chooses an app that can open the
        /// URI, such as a browser for an http link. Any exception from parsing or starting the
        /// activity is caught, and the tap then has no visible effect.
        /// </summary>
        void LinearLayoutActionLinkLeft_Click(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(viewData.Link1));
                StartActivity(intent);
            }
            catch (Exception e1)
            {

            }
        }

        /// <summary>
        /// Same behaviour as the left handler, but it opens Link2.
        /// </summary>
        void LinearLayoutActionLinkRight_Click(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(viewData.Link2));
                StartActivity(intent);
            }
            catch (Exception e1)
            {

            }
        }


        /// <summary>
        /// Divides raw pixels by the display density and truncates toward zero. For example, 1440
        /// px at density 3.5 gives 411.43, which is returned as 411.
        /// </summary>
        private int ConvertPixelsToDp(float pixelValue)
        {
            int dp = (int)(pixelValue / Resources.DisplayMetrics.Density);
            return dp;
        }
    }

}
