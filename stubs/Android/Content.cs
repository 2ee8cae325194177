// Stands in for Mono.Android's Android.Content(.Res/.PM), Android.OS, Android.Net, Android.Locations and Android.Util.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.StandIn;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";
        public const string NotificationService = "notification";

        public virtual Context ApplicationContext => (Context)Platform.Application ?? this;

        /// <summary>
        /// Every context shares the one static Resources object, which also resolves the app's ids.
        /// On Android, Resources.System holds only framework resources and each context has its
        /// own.
        /// </summary>
        public virtual Res.Resources Resources => Res.Resources.System;

        public virtual Res.AssetManager Assets => Res.AssetManager.Instance;

        public virtual void StartActivity(Intent intent)
        {
            Platform.StartActivity(intent);
        }

        public virtual void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        /// <summary>
        /// A new manager is made on each call. On Android, a context hands back the same service
        /// object each time.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService:
                    return new Net.ConnectivityManager();
                case LocationService:
                    return new Locations.LocationManager();
                case NotificationService:
                    return new App.NotificationManager();
                default:
                    return null;
            }
        }
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        ClearTop = 0x04000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        /// <summary>The activity class the intent names (Android's component), or null.</summary>
        public Type ComponentType { get; }

        public Net.Uri Data { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public OS.Bundle Extras => extras.Count == 0 ? null : new OS.Bundle(extras);

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, long value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        /// <summary>As on Android, an extra of another type reads as the default.</summary>
        public long GetLongExtra(string name, long defaultValue)
        {
            return extras.TryGetValue(name, out var value) && value is long l ? l : defaultValue;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public override string ToString()
        {
            var action = Action?.Replace("android.intent.action.", string.Empty);
            var target = ComponentType != null ? ComponentType.Name : Data?.ToString();
            var extra = string.Join(" ", extras.Select(e => e.Key + "=" + e.Value));
            return string.Join(" ", new[] { action, target, extra }.Where(s => !string.IsNullOrEmpty(s)));
        }
    }

    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(object dialog, int which);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();

        /// <summary>A dimension in pixels ("16dp" is 16 times the density).</summary>
        public float GetDimension(int id)
        {
            var value = ResourceTable.Value("dimen", "Dimension", id);
            var unit = new string(value.SkipWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var number = float.Parse(value.Substring(0, value.Length - unit.Length), CultureInfo.InvariantCulture);
            // Every unit other than px is multiplied by Density. Android scales sp by the
            // font-scaled density and converts pt, in and mm from physical size.
            return unit == "px" ? number : number * DisplayMetrics.Density;
        }

        public ColorStateList GetColorStateList(int id)
        {
            return new ColorStateList(Graphics.Color.ParseColor(ResourceTable.Value("color", "Color", id)));
        }

        public string GetString(int id)
        {
            return ResourceTable.Value("string", "String", id);
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(Graphics.Color color)
        {
            DefaultColor = color;
        }

        public Graphics.Color DefaultColor { get; }
    }

    public class AssetManager : Java.Lang.Object
    {
        public static AssetManager Instance { get; } = new AssetManager();

        public Stream Open(string fileName)
        {
            return File.OpenRead(ResourceTable.AssetFile(fileName));
        }
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values;

        public Bundle()
        {
            values = new Dictionary<string, object>();
        }

        internal Bundle(Dictionary<string, object> values)
        {
            this.values = new Dictionary<string, object>(values);
        }

        public ICollection<string> KeySet()
        {
            return values.Keys;
        }

        public string GetString(string key)
        {
            return values.TryGetValue(key, out var value) ? value as string : null;
        }
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This always reports API 28; on a device it is the running Android version.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public string Host => System.Uri.TryCreate(text, UriKind.Absolute, out var uri) && uri.HostNameType != UriHostNameType.Unknown ? uri.Host : null;

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>Reads the device's one network state.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Platform.IsConnected ? new NetworkInfo() : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => Platform.IsConnected;
    }
}

namespace Android.Locations
{
    public enum Accuracy
    {
        Fine = 1,
        Coarse = 2
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);

        void OnProviderDisabled(string provider);

        void OnProviderEnabled(string provider);

        void OnStatusChanged(string provider, Availability status, OS.Bundle extras);
    }

    /// <summary>The device's one provider, "gps", which has no fix yet: it keeps who listens, as the status bar's location icon shows.</summary>
    public class LocationManager : Java.Lang.Object
    {
        private const string Gps = "gps";

        public IList<string> GetProviders(Criteria criteria, bool enabledOnly)
        {
            // Criteria and enabledOnly are ignored and gps is always the only provider; Android
            // filters providers by both.
            return new List<string> { Gps };
        }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            if (provider != Gps)
            {
                throw new ArgumentException("provider doesn't exist: " + provider);
            }
            Platform.LocationListeners.Add(listener);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            Platform.LocationListeners.Remove(listener);
        }

        public Location GetLastKnownLocation(string provider)
        {
            return provider == Gps ? null : throw new ArgumentException("provider doesn't exist: " + provider);
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed defaults; Android fills them in from the device's display.
        /// </summary>
        public float Density { get; set; } = 3f;

        public int WidthPixels { get; set; } = 1080;

        public int HeightPixels { get; set; } = 1920;
    }

    /// <summary>Logcat: lines go to the device's log.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            StandIn.Platform.Log.WriteLine("D/" + tag + ": " + msg);
            // This always returns 0; Android's Log.d returns the number of bytes written.
            return 0;
        }

        public static int Debug(string tag, string format, params object[] args)
        {
            return Debug(tag, string.Format(format, args));
        }
    }
}
