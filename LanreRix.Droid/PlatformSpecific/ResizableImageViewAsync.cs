/*
 * An FFImageLoading ImageViewAsync whose height follows the available width, keeping the loaded
 * drawable's aspect ratio. While no drawable is set, it falls back to the normal measurement.
 */
using Android.Content;
using Android.Views;
using FFImageLoading.Views;
using System;

namespace LanreRix.Droid.PlatformSpecific
{
    public class ResizableImageViewAsync : ImageViewAsync
    {
        public ResizableImageViewAsync(Context context) : base(context)
        {
        }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var drawable = this.Drawable;

            if (drawable != null)
            {
                var width = MeasureSpec.GetSize(widthMeasureSpec);
                // Cast to float so that width / imageWidth is not integer division. Example: width
                // 720 and a 1000×500 drawable give 0.72, so the height is 360.
                var height = (float)drawable.IntrinsicHeight;
                var imageWidth = (float)drawable.IntrinsicWidth;
                var scaleFactor = width / imageWidth;
                var newHeight = height * scaleFactor;
                // Ceiling rounds any fractional height up to the next whole pixel.
                var newHeightInt = (int)Math.Ceiling(newHeight);
                SetMeasuredDimension(width, newHeightInt);
            }
            else
            {
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            }
        }
    }
}
