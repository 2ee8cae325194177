/*
 * Shows a dialog built from the no-connection layout. While its view is created, the dialog window
 * is sized to the full display width, a fixed height of 600 pixels and a vertical offset of 60.
 */
using System;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using CalneTix.Core.ViewModels;
using LanreRix.Droid.PlatformSpecific;

namespace LanreRix.Droid
{
    public class NoConnectionFragment : DialogFragment
    {

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.noconnection_layout, container, false);
            SetDialogPosition();

            return view;
        }


        /// <summary>
        /// Width is the display's full pixel width, for example 1080 on a 1080-pixel-wide screen,
        /// while the height stays at 600 pixels on any screen.
        /// </summary>
        private void SetDialogPosition()
        {
            var displayMetrics = Resources.DisplayMetrics;
            var dialogWidthPixels = displayMetrics.WidthPixels;
            var dialogHeightPixels = displayMetrics.HeightPixels;
            int width = Convert.ToInt32(dialogWidthPixels);
            int height = Convert.ToInt32(dialogHeightPixels);

            var window = Dialog.Window;
            window.Attributes.Y = 60; //after margin top position 
            window.SetLayout(width, 600);
        }
    }
}
