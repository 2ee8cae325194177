// Stands in for Mono.Android's Android.App: application, activities, services, dialogs, fragments, notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    #region Attributes

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public Type ParentActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    #endregion

    #region Application, Service, Activity

    public class Application : ContextWrapper
    {
        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public virtual void OnCreate()
        {
        }
    }

    public class Service : ContextWrapper
    {
    }

    public class Activity : ContextWrapper
    {
        private readonly UiContext ui = Platform.Ui;
        private FragmentManager fragmentManager;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        /// <summary>The view tree set by SetContentView (what the screen shows).</summary>
        public View ContentView { get; private set; }

        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public void SetContentView(int layoutResID)
        {
            ContentView = LayoutInflater.Inflate(layoutResID, null, false);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return ContentView?.FindViewById<T>(id);
        }

        public void RunOnUiThread(Action action)
        {
            if (ui.IsCurrent)
            {
                action();
            }
            else
            {
                ui.Post(action);
            }
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>Takes the activity off the back stack (once: later calls do nothing).</summary>
        public virtual void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                Platform.Finished(this, true);
            }
        }

        internal void FinishQuietly()
        {
            IsFinishing = true;
            Platform.Finished(this, false);
        }

        internal void PerformCreate()
        {
            OnCreate(null);
        }

        internal void PerformResume()
        {
            OnResume();
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        internal void PerformPause()
        {
            OnPause();
        }

        /// <summary>Destroys the activity's fragments, then the activity.</summary>
        internal void PerformDestroy()
        {
            foreach (var fragment in fragmentManager?.Fragments ?? new List<Fragment>())
            {
                fragment.OnDestroy();
            }
            OnDestroy();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }

    #endregion

    #region Dialogs

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Owner = context;
        }

        public Context Owner { get; }

        public string Title { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public bool IsShowing => Platform.Dialogs.Contains(this);

        public Window Window { get; } = new Window();

        public View ContentView { get; set; }

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public void Show()
        {
            if (!IsShowing)
            {
                Platform.Dialogs.Add(this);
            }
        }

        public void Hide()
        {
            // Hide removes the dialog exactly as Dismiss does; Android's hide only hides the
            // window and keeps the dialog for a later show.
            Platform.Dialogs.Remove(this);
        }

        public void Dismiss()
        {
            Platform.Dialogs.Remove(this);
        }
    }

    public class AlertDialog : Dialog
    {
        private Action positive;

        protected internal AlertDialog(Context context) : base(context)
        {
        }

        public string Message { get; private set; }

        public string PositiveButtonText { get; private set; }

        /// <summary>The user presses the positive button: the dialog closes and its handler runs.</summary>
        public void ClickPositive()
        {
            Dismiss();
            positive?.Invoke();
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                dialog.SetTitle(title);
                return this;
            }

            public Builder SetTitle(int titleId)
            {
                return SetTitle(dialog.Owner.Resources.GetString(titleId));
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.PositiveButtonText = text;
                dialog.positive = () => handler?.Invoke(dialog, new DialogClickEventArgs(-1));
                return this;
            }

            public Builder SetPositiveButton(int textId, IDialogInterfaceOnClickListener listener)
            {
                dialog.PositiveButtonText = dialog.Owner.Resources.GetString(textId);
                dialog.positive = () => listener?.OnClick(dialog, -1);
                return this;
            }

            /// <summary>
            /// This returns the one dialog the builder made in its constructor, so repeated calls
            /// give the same instance; Android's create builds a new dialog on each call.
            /// </summary>
            public AlertDialog Create()
            {
                return dialog;
            }

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }
    }

    #endregion

    #region Fragments

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; private set; }

        public Context Context => Activity;

        public Resources Resources => (Activity ?? throw new InvalidOperationException("Fragment " + GetType().Name + " not attached to an activity")).Resources;

        public View View { get; private set; }

        public string Tag { get; private set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnDestroy()
        {
        }

        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        /// <summary>Attaches, creates the view, puts it in the container, then OnViewCreated.</summary>
        internal virtual void Host(Activity activity, ViewGroup container, string tag)
        {
            Activity = activity;
            Tag = tag;
            // Only OnCreate, OnCreateView and OnViewCreated run here, each with a null bundle;
            // Android also runs the attach, start and resume callbacks.
            OnCreate(null);
            View = OnCreateView(activity.LayoutInflater, container, null);
            if (View != null)
            {
                container?.AddView(View);
                OnViewCreated(View, null);
            }
        }
    }

    public enum DialogFragmentStyle
    {
        Normal = 0,
        NoTitle = 1
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        /// <summary>
        /// The style and theme are ignored in this stub, unlike Android, where they shape the
        /// dialog the fragment later creates.
        /// </summary>
        public void SetStyle(DialogFragmentStyle style, int theme)
        {
        }

        public int Show(FragmentTransaction transaction, string tag)
        {
            transaction.Add(0, this, tag);
            return transaction.Commit();
        }

        internal override void Host(Activity activity, ViewGroup container, string tag)
        {
            Dialog = new Dialog(activity);
            Dialog.SetCancelable(Cancelable);
            base.Host(activity, null, tag);
            Dialog.ContentView = View;
            Dialog.Show();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(Activity activity)
        {
            Activity = activity;
        }

        internal Activity Activity { get; }

        internal List<Fragment> Fragments { get; } = new List<Fragment>();

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public Fragment FindFragmentByTag(string tag)
        {
            return Fragments.LastOrDefault(f => f.Tag == tag);
        }
    }

    /// <summary>Committed at once: removed fragments leave the manager and are destroyed, then each added
    /// fragment's view is in its container when Commit returns.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<(int Container, Fragment Fragment, string Tag)> added = new List<(int, Fragment, string)>();
        private readonly List<Fragment> removed = new List<Fragment>();

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            added.Add((containerViewId, fragment, tag));
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            removed.Add(fragment);
            return this;
        }

        public int Commit()
        {
            foreach (var fragment in removed)
            {
                // The removed fragment's view stays in its container here, and only OnDestroy
                // runs; Android also destroys the view and takes it out of the hierarchy.
                manager.Fragments.Remove(fragment);
                fragment.OnDestroy();
            }
            removed.Clear();
            foreach (var (containerId, fragment, tag) in added)
            {
                var container = containerId == 0 ? null : manager.Activity.FindViewById<ViewGroup>(containerId)
                    ?? throw new ArgumentException("No view found for id 0x" + containerId.ToString("x") + " (" + ResourceTable.NameOf("Id", containerId) + ") for fragment " + fragment.GetType().Name);
                manager.Fragments.Add(fragment);
                fragment.Host(manager.Activity, container, tag);
            }
            added.Clear();
            // This always returns 0. Android only schedules the commit to run later on the main
            // thread, and it returns a back-stack id or a negative number when the transaction is
            // not on the back stack.
            return 0;
        }
    }

    #endregion

    #region Notifications

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public string Description { get; set; }
    }

    /// <summary>Channels are not checked by the shade here: creating one has no effect.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }

    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }

        public string ChannelId { get; internal set; }

        public string Title { get; internal set; }

        public string Text { get; internal set; }

        public int SmallIcon { get; internal set; }

        public bool AutoCancel { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }

        public override string ToString()
        {
            return "\"" + Title + "\" \"" + Text + "\" channel=" + ChannelId + (ContentIntent == null ? string.Empty : " -> " + ContentIntent.Intent);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
        CancelCurrent = 0x10000000,
        OneShot = 0x40000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent, int requestCode, PendingIntentFlags flags)
        {
            Intent = intent;
            RequestCode = requestCode;
            Flags = flags;
        }

        public Intent Intent { get; }

        public int RequestCode { get; }

        public PendingIntentFlags Flags { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // This makes a new PendingIntent on every call and applies none of the flags. Android
            // returns the existing one for an equal intent and request code, and UpdateCurrent
            // replaces its extras.
            return new PendingIntent(intent, requestCode, flags);
        }

        public void Send()
        {
            Platform.StartActivity(Intent);
        }
    }

    #endregion
}
