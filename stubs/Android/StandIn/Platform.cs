// Stands in for the Android system around the app: back stack, outside intents, notification shade, toasts, dialogs, network, location.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;

namespace Android.StandIn
{
    public static class Platform
    {
        private static readonly object Gate = new object();

        /// <summary>Bumped by each Reset; per-phone singletons (CrossConnectivity, FirebaseInstanceId) renew on a change.</summary>
        public static int Generation { get; private set; }

        public static UiContext Ui { get; private set; }

        public static Application Application { get; set; }

        /// <summary>The folder that holds Resources/ and Assets/ (beside the app).</summary>
        public static string AppDirectory { get; set; } = AppContext.BaseDirectory;

        public static List<Activity> Activities { get; } = new List<Activity>();

        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        public static List<Notification> Notifications { get; } = new List<Notification>();

        /// <summary>Toasts, intents that left the app, new notifications and crashes since the device last printed.</summary>
        public static List<string> Events { get; } = new List<string>();

        public static List<Exception> Crashes { get; } = new List<Exception>();

        /// <summary>Who gets location updates: a listener asking again replaces its request.</summary>
        public static HashSet<Locations.ILocationListener> LocationListeners { get; } = new HashSet<Locations.ILocationListener>();

        public static TextWriter Log { get; set; } = TextWriter.Null;

        public static bool IsConnected { get; private set; } = true;

        public static event Action<bool> NetworkChanged;

        public static Activity Top => Activities.LastOrDefault();

        /// <summary>Starts a fresh device: a new UI thread, empty back stack, shade and dialogs, network on.</summary>
        public static void Reset(Assembly app)
        {
            Ui?.Dispose();
            Ui = new UiContext();
            Ui.Crashed += Crash;
            Generation++;
            Application = null;
            Activities.Clear();
            Dialogs.Clear();
            Notifications.Clear();
            Events.Clear();
            Crashes.Clear();
            LocationListeners.Clear();
            IsConnected = true;
            NetworkChanged = null;
            ResourceTable.Load(app);
        }

        public static void Crash(Exception e)
        {
            Crashes.Add(e);
            var inner = e is InvalidOperationException && e.InnerException != null ? e.InnerException : e;
            var frame = inner.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains("LanreRix")) ?? inner.StackTrace?.Split('\n')[0].Trim();
            AddEvent("crash: " + inner.GetType().Name + ": " + inner.Message + (frame == null ? string.Empty : " (" + frame + ")"));
            Log.WriteLine(inner);
        }

        public static void AddEvent(string text)
        {
            lock (Gate)
            {
                Events.Add(text);
            }
        }

        public static List<string> TakeEvents()
        {
            lock (Gate)
            {
                var events = Events.ToList();
                Events.Clear();
                return events;
            }
        }

        /// <summary>Runs on the UI thread if called there, else posts to it.</summary>
        public static void RunOnUi(Action action)
        {
            if (Ui.IsCurrent)
            {
                action();
            }
            else
            {
                Ui.Post(action);
            }
        }

        public static void SetConnected(bool connected)
        {
            IsConnected = connected;
            NetworkChanged?.Invoke(connected);
        }

        #region Activities

        /// <summary>An intent with a component starts (later, on the UI thread) that activity; one with only an action leaves the app.</summary>
        public static void StartActivity(Intent intent)
        {
            if (intent.ComponentType == null)
            {
                AddEvent("outside: " + intent);
                return;
            }
            Ui.Post(() => Launch(intent));
        }

        private static void Launch(Intent intent)
        {
            var type = intent.ComponentType;
            var existing = Activities.LastOrDefault(a => a.GetType() == type);
            bool clearTop = (intent.Flags & ActivityFlags.ClearTop) != 0;
            bool singleTop = (intent.Flags & ActivityFlags.SingleTop) != 0;
            // ClearTop without SingleTop keeps the existing activity here and gives it
            // OnNewIntent; on Android, a standard activity in that case is finished and created
            // anew.
            if (existing != null && (clearTop || (singleTop && existing == Top)))
            {
                if (existing == Top)
                {
                    existing.PerformPause();
                }
                while (Top != existing)
                {
                    var above = Top;
                    above.FinishQuietly();
                }
                existing.PerformNewIntent(intent);
                existing.PerformResume();
                return;
            }
            var below = Top;
            below?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Activities.Add(activity);
            if (below != null && IsNoHistory(below.GetType()))
            {
                below.FinishQuietly();
            }
            activity.PerformCreate();
            if (Top == activity)
            {
                activity.PerformResume();
            }
        }

        /// <summary>Takes a finished activity off the stack; later it pauses (if it was on top), the one below resumes, then it is destroyed.</summary>
        internal static void Finished(Activity activity, bool resumeBelow)
        {
            bool wasTop = Top == activity;
            Activities.Remove(activity);
            Dialogs.RemoveAll(d => d.Owner == activity);
            var below = Top;
            Ui.Post(() =>
            {
                if (wasTop)
                {
                    activity.PerformPause();
                }
                if (wasTop && resumeBelow && below != null && Top == below)
                {
                    below.PerformResume();
                }
                activity.PerformDestroy();
            });
        }

        private static bool IsNoHistory(Type type)
        {
            return type.GetCustomAttribute<ActivityAttribute>()?.NoHistory == true;
        }

        #endregion
    }
}
