// Stands in for Mono.Android's Android.Views (views, layout inflater, windows) and Android.Graphics: state kept, no pixels.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.StandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public event EventHandler Click;

        public event EventHandler<TouchEventArgs> Touch;

        public Context Context { get; }

        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public ViewGroup Parent { get; internal set; }

        public bool Enabled { get; set; } = true;

        public bool Focusable { get; set; }

        public bool Activated { get; set; }

        public bool Pressed { get; set; }

        public bool Selected { get; set; }

        public float TranslationY { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        /// <summary>Set by SetBackgroundColor or a colour resource; null when never set.</summary>
        public Color? BackgroundColor { get; private set; }

        /// <summary>True when a tap on the view is taken by it (a click or touch handler, or a button).</summary>
        public virtual bool IsClickable => Click != null || Touch != null;

        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }

        /// <summary>
        /// Only colour resources are read. Any other id, a drawable for instance, leaves
        /// BackgroundColor null, where Android would load and show that drawable.
        /// </summary>
        public void SetBackgroundResource(int resid)
        {
            BackgroundColor = ResourceTable.NameOf("Color", resid) != null ? Color.ParseColor(ResourceTable.Value("color", "Color", resid)) : (Color?)null;
        }

        public T FindViewById<T>(int id) where T : View
        {
            var view = Find(id);
            if (view == null)
            {
                return null;
            }
            return view as T ?? throw new InvalidCastException(view.GetType().FullName + " (id " + ResourceTable.NameOf("Id", id) + ") cannot be cast to " + typeof(T).FullName);
        }

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>A touch: raises Touch; false when no handler took it (then a click follows).</summary>
        public bool DispatchTouch()
        {
            if (Touch == null)
            {
                return false;
            }
            var args = new TouchEventArgs();
            Touch(this, args);
            return args.Handled;
        }

        public bool RequestFocusFromTouch()
        {
            // Focus is not tracked: this always reports success and ClearFocus does nothing,
            // whereas Android returns false when the view cannot take focus.
            return true;
        }

        public void ClearFocus()
        {
        }

        internal virtual View Find(int id)
        {
            return Id == id ? this : null;
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public static class MeasureSpec
        {
            public static int GetSize(int measureSpec)
            {
                return measureSpec & 0x3fffffff;
            }
        }

        public class TouchEventArgs : EventArgs
        {
            public bool Handled { get; set; } = true;
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index)
        {
            // An index out of range throws here, while Android's getChildAt returns null.
            return children[index];
        }

        public virtual void AddView(View child)
        {
            if (child.Parent != null)
            {
                // Android throws IllegalStateException with this message, which reaches Xamarin
                // code as Java.Lang.IllegalStateException rather than InvalidOperationException.
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.Parent = this;
            children.Add(child);
        }

        public void RemoveAllViews()
        {
            children.ForEach(c => c.Parent = null);
            children.Clear();
        }

        internal override View Find(int id)
        {
            return base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                (LeftMargin, TopMargin, RightMargin, BottomMargin) = (left, top, right, bottom);
            }
        }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public void SetLayout(int width, int height)
        {
            Attributes.Width = width;
            Attributes.Height = height;
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }

        public int Y { get; set; }
    }

    /// <summary>Builds views from Resources/layout/NAME.axml (NAME: the layout id's field name in the app's Resource class).</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private const string AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly ConcurrentDictionary<string, Type> ViewTypes = new ConcurrentDictionary<string, Type>();
        private readonly Context context;

        public LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var file = ResourceTable.LayoutFile(resource);
            var xml = XDocument.Load(file, LoadOptions.SetLineInfo).Root;
            if (xml.Name.LocalName == "merge")
            {
                // Only the root is checked here, while Android also throws when attachToRoot is
                // false.
                var parent = root ?? throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                xml.Elements().ToList().ForEach(e => parent.AddView(Create(e, file)));
                return root;
            }
            var view = Create(xml, file);
            // When a root is given with attachToRoot false, Android still gives the view layout
            // params generated by that root; here LayoutParameters stay null.
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private View Create(XElement element, string file)
        {
            var name = element.Name.LocalName;
            View view;
            if (name == "include")
            {
                view = Inflate(ResourceTable.IdOfReference((string)element.Attribute("layout")), null, false);
            }
            else
            {
                var type = ViewType(name) ?? throw new InvalidOperationException(
                    Path.GetFileName(file) + " line " + ((IXmlLineInfo)element).LineNumber + ": Error inflating class " + name);
                view = (View)Activator.CreateInstance(type, context);
            }
            foreach (var attribute in element.Attributes().Where(a => a.Name.NamespaceName == AndroidNs || a.Name.LocalName == "srcCompat"))
            {
                Apply(view, attribute.Name.LocalName, attribute.Value);
            }
            if (view is ViewGroup group && name != "include")
            {
                foreach (var child in element.Elements())
                {
                    group.AddView(Create(child, file));
                }
            }
            return view;
        }

        private static void Apply(View view, string attribute, string value)
        {
            // Only these attributes take effect. Sizes, margins, gravity, styles and every other
            // attribute are dropped, where Android applies them.
            switch (attribute)
            {
                case "id":
                    view.Id = ResourceTable.IdOfReference(value);
                    break;
                case "visibility":
                    view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                    break;
                case "text" when view is Widget.TextView text:
                    text.Text = ResourceTable.Text(value);
                    break;
                case "checked" when view is Widget.CompoundButton button:
                    button.Checked = value == "true";
                    break;
                case "src" when view is Widget.ImageView:
                case "srcCompat" when view is Widget.ImageView:
                    var imageView = (Widget.ImageView)view;
                    try
                    {
                        imageView.SetImageResource(ResourceTable.IdOfReference(value));
                    }
                    catch (InvalidOperationException)
                    {
                        // An @drawable reference that the resource table does not know keeps just
                        // the name after the slash. Android resolves every reference when the app
                        // is built and has no such fallback.
                        imageView.ImageName = value.Substring(value.IndexOf('/') + 1);
                    }
                    break;
            }
        }

        /// <summary>Short names are platform widgets; dotted names are classes of the loaded assemblies, matched ignoring case.</summary>
        private static Type ViewType(string name)
        {
            return ViewTypes.GetOrAdd(name, n =>
            {
                var platform = typeof(View).Assembly;
                if (!n.Contains('.'))
                {
                    return new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => platform.GetType(ns + n)).FirstOrDefault(t => t != null);
                }
                var assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
                var app = ResourceTable.ResourceClass?.Assembly;
                if (app != null)
                {
                    foreach (var reference in app.GetReferencedAssemblies())
                    {
                        try
                        {
                            assemblies.Add(Assembly.Load(reference));
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
                return assemblies.Distinct().SelectMany(SafeTypes)
                    .FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && string.Equals(t.FullName, n, StringComparison.OrdinalIgnoreCase));
            });
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a = 255)
        {
            (R, G, B, A) = ((byte)r, (byte)g, (byte)b, (byte)a);
        }

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public static Color White => new Color(255, 255, 255);

        public static Color Transparent => new Color(0, 0, 0, 0);

        /// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString?.TrimStart('#');
            // Only the hex forms pass. Android's parseColor also accepts colour names such as red
            // or gray, which throw here.
            if (colorString == null || !colorString.StartsWith("#") || (hex.Length != 6 && hex.Length != 8))
            {
                throw new ArgumentException("Unknown color: " + colorString);
            }
            var value = Convert.ToUInt32(hex, 16);
            var alpha = hex.Length == 8 ? (int)(value >> 24) : 255;
            return new Color((int)(value >> 16) & 0xff, (int)(value >> 8) & 0xff, (int)value & 0xff, alpha);
        }

        public override string ToString()
        {
            return A == 255 ? $"#{R:X2}{G:X2}{B:X2}" : $"#{A:X2}{R:X2}{G:X2}{B:X2}";
        }
    }

    public class Bitmap : Java.Lang.Object
    {
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            // The bytes are not decoded: any non-empty array gives a Bitmap, where Android returns
            // null for data it cannot decode.
            return data == null || length == 0 ? null : new Bitmap();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int IntrinsicWidth { get; set; }

        public int IntrinsicHeight { get; set; }
    }
}
