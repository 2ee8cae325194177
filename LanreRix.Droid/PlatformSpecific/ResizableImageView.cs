/*
 * An ImageView whose measured width is the width it is offered and whose height keeps the
 * drawable's aspect ratio. With no drawable set, the normal ImageView measurement applies.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Util;
using Android.Widget;

namespace LanreRix.Droid.PlatformSpecific
{
    public class ResizableImageView : ImageView
    {
        public ResizableImageView(Context context) : base(context)
        {
        }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var drawable = Drawable;

            if (drawable != null)
            {
                // Only the size part of the spec is used, whatever its mode.
                int width = MeasureSpec.GetSize(widthMeasureSpec);
                float height = drawable.IntrinsicHeight;
                float imageWidth = drawable.IntrinsicWidth;
                // Dividing by a float makes this a fractional ratio. Example: width 1080 and a
                // 400×300 drawable give 2.7, so the height is 810.
                float scaleFactor = width / imageWidth;
                float newHeight = height * scaleFactor;
                // Rounded up so a fractional height never cuts off the last pixel row.
                int newHeightInt = (int)Math.Ceiling(newHeight);
                SetMeasuredDimension(width, newHeightInt);
            }
            else
            {
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            }
        }
    }
}
