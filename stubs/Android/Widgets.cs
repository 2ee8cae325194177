// Stands in for Mono.Android's Android.Widget, Android.Webkit and Android.Animation: state and events, no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.StandIn;
using Android.Views;

namespace Android.Widget
{
    #region Layouts

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    #endregion

    #region Text and buttons

    public class TextView : View
    {
        private string text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => text;
            set => text = value ?? string.Empty;
        }

        /// <summary>Set by SetTextColor; null when never set.</summary>
        public Color? TextColor { get; private set; }

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        public void SetTextColor(ColorStateList colors)
        {
            // Only the list's default colour is kept, so pressed, disabled and other state colours
            // have no effect here.
            TextColor = colors.DefaultColor;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public override bool IsClickable => true;
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked { get; set; }

        /// <summary>As on Android, the state toggles before the click handlers run.</summary>
        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        private string imageName;

        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>
        /// This is null even after SetImageResource or an image URL, whereas Android returns the
        /// drawable the view shows.
        /// </summary>
        public Graphics.Drawables.Drawable Drawable => null;

        public int ImageResource { get; private set; }

        /// <summary>The image resource's name (or the name an unknown @drawable reference gave).</summary>
        public string ImageName
        {
            get => imageName ?? (ImageResource == 0 ? null : ResourceTable.NameOf("Drawable", ImageResource));
            set => imageName = value;
        }

        /// <summary>The URL an image loader put into the view.</summary>
        public string ImageUrl { get; set; }

        public override bool IsClickable => base.IsClickable || this is ImageButton;

        public void SetImageResource(int resId)
        {
            ImageResource = resId;
            imageName = null;
            ImageUrl = null;
        }

        /// <summary>
        /// This has no effect, and neither does SetScaleType; on Android both change how the image
        /// is sized and scaled in the view.
        /// </summary>
        public void SetAdjustViewBounds(bool adjustViewBounds)
        {
        }

        public void SetScaleType(ScaleType scaleType)
        {
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType FitCenter = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public string Query { get; private set; } = string.Empty;

        public bool Iconified { get; set; } = true;

        public void SetQuery(string query, bool submit)
        {
            ChangeText(query);
            if (submit && Query.Length > 0)
            {
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(Query));
            }
        }

        /// <summary>The text field changes (a typed character, a deletion): QueryTextChange when it differs.</summary>
        public void ChangeText(string text)
        {
            text ??= string.Empty;
            if (text != Query)
            {
                Query = text;
                QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(text));
            }
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(string newText)
            {
                NewText = newText;
            }

            public string NewText { get; }

            public bool Handled { get; set; } = true;
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(string query)
            {
                Query = query;
            }

            public string Query { get; }

            public bool Handled { get; set; } = true;
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            // The duration is ignored and Show only records the text as an event, whereas Android
            // displays the toast for a short or long time.
            return new Toast(text);
        }

        public void Show()
        {
            Platform.AddEvent("toast: \"" + text + "\"");
        }
    }

    #endregion

    #region Lists

    public interface IListAdapter
    {
        int Count { get; }

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);

        bool IsEnabled(int position);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual bool IsEnabled(int position)
        {
            return true;
        }

        /// <summary>Lists draw their rows from the adapter each time they are shown, so nothing more is needed.</summary>
        public void NotifyDataSetChanged()
        {
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                (Parent, View, Position, Id) = (parent, view, position, id);
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context)
        {
        }

        public event EventHandler<ScrollEventArgs> Scroll;

        protected void OnScroll(ScrollEventArgs e)
        {
            Scroll?.Invoke(this, e);
        }

        public class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
                (View, FirstVisibleItem, VisibleItemCount, TotalItemCount) = (view, firstVisibleItem, visibleItemCount, totalItemCount);
            }

            public AbsListView View { get; }

            public int FirstVisibleItem { get; }

            public int VisibleItemCount { get; }

            public int TotalItemCount { get; }
        }
    }

    /// <summary>Shows a window of VisibleRows rows from FirstVisiblePosition, drawn through the adapter.</summary>
    public class ListView : AbsListView
    {
        /// <summary>
        /// The window is a fixed ten rows whatever the view's height, while Android shows as many
        /// rows as fit.
        /// </summary>
        public const int VisibleRows = 10;
        private readonly List<View> scrap = new List<View>();

        public ListView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public IListAdapter Adapter { get; set; }

        public bool FastScrollEnabled { get; set; }

        public int FirstVisiblePosition { get; private set; }

        internal Action<View, int, long> ListItemClick { get; set; }

        /// <summary>Draws the visible rows (recycling the previous row views as convertView).</summary>
        public IList<(int Position, View Row)> DrawVisibleRows()
        {
            var rows = new List<(int, View)>();
            int count = Adapter?.Count ?? 0;
            FirstVisiblePosition = Math.Max(0, Math.Min(FirstVisiblePosition, count - 1));
            for (int slot = 0; slot < VisibleRows && FirstVisiblePosition + slot < count; slot++)
            {
                // Views are recycled by slot, whatever view type the new position needs, while
                // Android reuses a view only for a row of the same type.
                var row = Adapter.GetView(FirstVisiblePosition + slot, slot < scrap.Count ? scrap[slot] : null, this);
                if (slot < scrap.Count)
                {
                    scrap[slot] = row;
                }
                else
                {
                    scrap.Add(row);
                }
                rows.Add((FirstVisiblePosition + slot, row));
            }
            return rows;
        }

        /// <summary>A tap on row POSITION: only rows the adapter enables react.</summary>
        public bool PerformItemClick(int position)
        {
            if (Adapter == null || position < 0 || position >= Adapter.Count || !Adapter.IsEnabled(position))
            {
                return false;
            }
            // The clicked row is a fresh view built with no convertView, not the row on screen,
            // while Android passes the visible child view.
            var row = Adapter.GetView(position, null, this);
            long id = Adapter.GetItemId(position);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, row, position, id));
            ListItemClick?.Invoke(row, position, id);
            return true;
        }

        /// <summary>The user scrolls so that POSITION is the first visible row.</summary>
        public void ScrollTo(int position)
        {
            int count = Adapter?.Count ?? 0;
            FirstVisiblePosition = Math.Max(0, Math.Min(position, count - 1));
            OnScroll(new ScrollEventArgs(this, FirstVisiblePosition, Math.Min(VisibleRows, count - FirstVisiblePosition), count));
        }
    }

    #endregion
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }
    }

    /// <summary>Keeps the URL it shows; pages are not fetched.</summary>
    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public WebViewClient Client { get; private set; }

        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            Client = client;
        }

        public void LoadUrl(string url)
        {
            Url = url;
        }

        /// <summary>Pages are not fetched here, so reloading changes nothing.</summary>
        public void Reload()
        {
        }

        /// <summary>The user taps a link: the client may take it, else the view loads it.</summary>
        public void FollowLink(string url)
        {
            if (Client == null || !Client.ShouldOverrideUrlLoading(this, url))
            {
                LoadUrl(url);
            }
        }
    }
}

namespace Android.Animation
{
    /// <summary>Sets the property to its end value at once; AnimationEnd comes through the UI queue.</summary>
    public sealed class ObjectAnimator : Java.Lang.Object
    {
        private readonly object target;
        private readonly string propertyName;
        private readonly float[] values;

        private ObjectAnimator(object target, string propertyName, float[] values)
        {
            (this.target, this.propertyName, this.values) = (target, propertyName, values);
        }

        public event EventHandler AnimationEnd;

        public long Duration { get; private set; } = 300;

        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
        {
            return new ObjectAnimator(target, propertyName, values);
        }

        public ObjectAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public void Start()
        {
            var property = target.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // A missing or non-float property is skipped silently, and a found one jumps straight
            // to the last value with no frames in between. Android animates over Duration through
            // the Java setter.
            if (property != null && property.PropertyType == typeof(float) && values.Length > 0)
            {
                property.SetValue(target, values.Last());
            }
            Platform.Ui.Post(() => AnimationEnd?.Invoke(this, EventArgs.Empty));
        }
    }
}
