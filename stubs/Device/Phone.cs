// The phone: boots the app on the Android stand-in, runs commands on the UI thread, waits until idle and prints the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Firebase.Iid;
using Firebase.Messaging;
using WindowsAzure.Messaging;

namespace LanreRix.Device
{
    /// <summary>
    /// One device at a time per process (the platform's state is static): a new Phone resets it,
    /// so a restart is a new Phone on the same data folder.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        private const string Help = "commands: screen, tap ID, type ID TEXT, item ID N, tab N, refresh ID, scroll ID N, back, link ID URL, offline, online, push KEY=VALUE..., token VALUE, notifications, open N, quit";
        private static readonly object ProxyGate = new object();
        private static IWebProxy onlineProxy;
        private static bool networkCut;
        private readonly Assembly app = typeof(LanreRix.Droid.Application).Assembly;
        private readonly StreamWriter logFile;

        public Phone(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            CutNetwork(false);
            Platform.Reset(app);
            Plugin.Settings.CrossSettings.FilePath = Path.Combine(DataFolder, "settings.json");
            NotificationHub.RegistrationsFile = Path.Combine(DataFolder, "hub-registrations.json");
            var logStream = new FileStream(Path.Combine(DataFolder, "logcat.txt"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            logFile = new StreamWriter(logStream) { AutoFlush = true };
            Log = TextWriter.Synchronized(logFile);
            Platform.Log = Log;
        }

        /// <summary>How long a command may keep the UI busy before the screen is printed anyway.</summary>
        public static TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(30);

        public string DataFolder { get; }

        /// <summary>The device log (logcat): Android.Util.Log lines and crashes.</summary>
        public TextWriter Log { get; }

        public string RegistrationsFile => NotificationHub.RegistrationsFile;

        /// <summary>Unhandled exceptions of the app so far (a real phone would have closed the app).</summary>
        public IReadOnlyList<Exception> Crashes => Platform.Crashes;

        private static UiContext Ui => Platform.Ui;

        /// <summary>Starts the app: prints the launcher's first screen (the splash), then the screen once the UI is idle.</summary>
        public string Boot()
        {
            var applicationType = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Execute(() =>
            {
                var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Platform.Application = application;
                application.OnCreate();
                Platform.StartActivity(new Intent(application, launcher) { Action = Intent.ActionMain });
                return null;
            });
            Ui.WaitIdle(IdleTimeout, false);
            var first = Ui.Invoke(() => ScreenPrinter.Render(null, false));
            return first + Environment.NewLine + Environment.NewLine + Finish(null);
        }

        public string Screen()
        {
            return Run("screen");
        }

        /// <summary>Runs one command line and returns what the device prints (normally the screen).</summary>
        public string Run(string commandLine)
        {
            var words = Tokenize(commandLine ?? string.Empty);
            if (words.Count == 0)
            {
                return Finish(null);
            }
            var command = words[0].ToLowerInvariant();
            var rest = commandLine.Trim().Length > words[0].Length ? commandLine.Trim().Substring(words[0].Length).Trim() : string.Empty;
            string Arg(int i) => i < words.Count ? words[i] : throw new UsageException("missing argument " + i + " for " + command);
            int Number(int i) => int.TryParse(Arg(i), out var n) ? n : throw new UsageException("not a number: " + Arg(i));
            try
            {
                switch (command)
                {
                    case "screen":
                    case "quit":
                        return Finish(null);
                    case "tap":
                        return Finish(Execute(() => Tap(Arg(1))));
                    case "type":
                        return Finish(Type(Arg(1), rest.Length > words[1].Length ? rest.Substring(rest.IndexOf(words[1], StringComparison.Ordinal) + words[1].Length).TrimStart() : string.Empty));
                    case "item":
                        return Finish(Execute(() => WithView<ListView>(Arg(1), l => l.PerformItemClick(Number(2)) ? null : "(row " + Number(2) + " is not clickable)")));
                    case "scroll":
                        return Finish(Execute(() => WithView<ListView>(Arg(1), l => Do(() => l.ScrollTo(Number(2))))));
                    case "refresh":
                        return Finish(Execute(() => WithView<View>(Arg(1), v => Refresh(v))));
                    case "tab":
                        return Finish(Execute(() => SelectTab(Number(1))));
                    case "back":
                        return Finish(Execute(Back));
                    case "link":
                        return Finish(Execute(() => WithView<WebView>(Arg(1), w => Do(() => w.FollowLink(Arg(2))))));
                    case "offline":
                    case "online":
                        return Finish(Execute(() => Do(() =>
                        {
                            CutNetwork(command == "offline");
                            Platform.SetConnected(command == "online");
                        })));
                    case "push":
                        var data = new Dictionary<string, string>();
                        words.Skip(1).Select(w => w.Split(new[] { '=' }, 2)).ToList().ForEach(p => data[p[0]] = p.Length > 1 ? p[1] : string.Empty);
                        return Finish(InService<FirebaseMessagingService>(s => s.OnMessageReceived(new RemoteMessage(data))));
                    case "token":
                        FirebaseInstanceId.Instance.Token = Arg(1);
                        return Finish(InService<FirebaseInstanceIdService>(s => s.OnTokenRefresh()));
                    case "notifications":
                        return Ui.Invoke(() => Platform.Notifications.Count == 0
                            ? "(no notifications)"
                            : string.Join(Environment.NewLine, Platform.Notifications.Select((n, i) => "[" + i + "] " + n)));
                    case "open":
                        return Finish(Execute(() => Open(Number(1))));
                    default:
                        return Finish("(unknown command '" + command + "'; " + Help + ")");
                }
            }
            catch (UsageException e)
            {
                return Finish("(" + e.Message + "; " + Help + ")");
            }
        }

        public void Dispose()
        {
            CutNetwork(false);
            Ui.Dispose();
            Platform.Log = TextWriter.Null;
            logFile.Dispose();
        }

        #region Commands

        private static string Tap(string id)
        {
            var dialog = ScreenPrinter.TopDialog();
            if (dialog is AlertDialog alert && !(dialog is ProgressDialog) && string.Equals(alert.PositiveButtonText, id, StringComparison.OrdinalIgnoreCase))
            {
                alert.ClickPositive();
                return null;
            }
            if (dialog != null)
            {
                return dialog is ProgressDialog ? "(the progress dialog blocks the screen)" : "(a dialog is open: tap its button or go back)";
            }
            return WithView<View>(id, view =>
            {
                var target = view;
                while (target != null && !target.IsClickable)
                {
                    target = target.Parent;
                }
                if (target == null || !target.Enabled)
                {
                    return "(nothing happens: " + id + " is not clickable)";
                }
                if (!target.DispatchTouch())
                {
                    target.PerformClick();
                }
                return null;
            });
        }

        /// <summary>Types TEXT one character at a time (the UI settles between keys); an empty TEXT clears the field.</summary>
        private string Type(string id, string text)
        {
            if (text.Length == 0)
            {
                return Execute(() => WithView<View>(id, v => SetText(v, string.Empty)));
            }
            foreach (var c in text)
            {
                // Each key sets the whole text to the current text plus one character, so it
                // always lands at the end. On Android, an input method inserts at the cursor.
                var note = Execute(() => WithView<View>(id, v => SetText(v, (v is SearchView s ? s.Query : (v as TextView)?.Text) + c)));
                if (note != null)
                {
                    return note;
                }
                Ui.WaitIdle(IdleTimeout);
            }
            return null;
        }

        private static string SetText(View view, string text)
        {
            switch (view)
            {
                case SearchView search:
                    search.ChangeText(text);
                    return null;
                case TextView field:
                    field.Text = text;
                    return null;
                default:
                    return "(cannot type into " + view.GetType().Name + ")";
            }
        }

        private static string Refresh(View view)
        {
            var swipe = view as SwipeRefreshLayout;
            for (var v = view; swipe == null && v != null; v = v.Parent)
            {
                swipe = v as SwipeRefreshLayout;
            }
            if (swipe == null)
            {
                return "(no pull-to-refresh around " + view.GetType().Name + ")";
            }
            swipe.PullToRefresh();
            return null;
        }

        private static string SelectTab(int position)
        {
            var tabs = ScreenPrinter.VisibleViews().OfType<TabLayout>().FirstOrDefault();
            if (tabs == null || position < 0 || position >= tabs.TabCount)
            {
                return tabs == null ? "(no tabs on this screen)" : "(no tab " + position + ")";
            }
            tabs.SelectTab(position);
            return null;
        }

        private static string Back()
        {
            var dialog = ScreenPrinter.TopDialog();
            if (dialog != null)
            {
                if (!dialog.Cancelable)
                {
                    return "(the dialog cannot be cancelled)";
                }
                dialog.Dismiss();
                return null;
            }
            if (Platform.Top == null)
            {
                return "(the app is not running)";
            }
            Platform.Top.OnBackPressed();
            return null;
        }

        private static string Open(int index)
        {
            if (index < 0 || index >= Platform.Notifications.Count)
            {
                return "(no notification " + index + ")";
            }
            var notification = Platform.Notifications[index];
            if (notification.AutoCancel)
            {
                Platform.Notifications.RemoveAt(index);
            }
            notification.ContentIntent?.Send();
            return null;
        }

        /// <summary>Runs a Firebase callback on a new instance of the app's service, off the UI thread (as Firebase does).</summary>
        private string InService<T>(Action<T> call)
        {
            var type = app.GetTypes().FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract)
                ?? throw new UsageException("the app has no " + typeof(T).Name);
            try
            {
                // The service is built with its parameterless constructor for every call and never
                // gets OnCreate. Android runs a service's OnCreate before delivering work to it.
                Task.Run(() => call((T)Activator.CreateInstance(type))).Wait();
            }
            catch (AggregateException e)
            {
                Ui.Invoke(() => Do(() => Platform.Crash(e.InnerException)));
            }
            return null;
        }

        /// <summary>Acts on the visible view with that id name; "ID@N" is the N-th (from 0) when several share it.</summary>
        private static string WithView<T>(string id, Func<T, string> action) where T : View
        {
            if (Platform.Top == null)
            {
                return "(the app is not running)";
            }
            var at = id.LastIndexOf('@');
            int index = at > 0 && int.TryParse(id.Substring(at + 1), out var n) ? n : 0;
            var name = at > 0 ? id.Substring(0, at) : id;
            var view = ScreenPrinter.VisibleViews().Where(v => v.Id != 0 && ResourceTable.NameOf("Id", v.Id) == name).Skip(index).FirstOrDefault();
            if (view == null)
            {
                return "(no visible view " + id + ")";
            }
            return view is T typed ? action(typed) : "(" + id + " is a " + view.GetType().Name + ", not a " + typeof(T).Name + ")";
        }

        private static string Do(Action action)
        {
            action();
            return null;
        }

        #endregion

        #region Plumbing

        /// <summary>Runs on the UI thread; what the app throws is a crash the device records.</summary>
        private static string Execute(Func<string> action)
        {
            try
            {
                return Ui.Invoke(action);
            }
            catch (InvalidOperationException e) when (e.InnerException is UsageException usage)
            {
                throw usage;
            }
            catch (InvalidOperationException e) when (e.InnerException != null)
            {
                Ui.Invoke(() => Do(() => Platform.Crash(e.InnerException)));
                return null;
            }
        }

        private static string Finish(string note)
        {
            var busy = Ui.WaitIdle(IdleTimeout) ? null : "(still busy after " + IdleTimeout.TotalSeconds + " s)";
            return Ui.Invoke(() => ScreenPrinter.Render(string.Join(" ", new[] { note, busy }.Where(s => s != null)), true));
        }

        /// <summary>Offline, the phone's HTTP goes nowhere (a dead proxy); online, through the proxy it had.</summary>
        private static void CutNetwork(bool cut)
        {
            lock (ProxyGate)
            {
                if (cut && !networkCut)
                {
                    onlineProxy = HttpClient.DefaultProxy;
                    // Only HttpClient instances that use the default proxy are cut off. On an
                    // offline Android phone every connection fails, including raw sockets and
                    // clients with their own proxy settings.
                    HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
                }
                else if (!cut && networkCut)
                {
                    HttpClient.DefaultProxy = onlineProxy;
                }
                networkCut = cut;
            }
        }

        private static List<string> Tokenize(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (var c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any)
                    {
                        words.Add(word.ToString());
                    }
                    word.Clear();
                    any = false;
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }
            if (any)
            {
                words.Add(word.ToString());
            }
            return words;
        }

        #endregion

        private sealed class UsageException : Exception
        {
            public UsageException(string message) : base(message)
            {
            }
        }
    }
}
