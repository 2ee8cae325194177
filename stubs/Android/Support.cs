// Stands in for the Android support libraries (v4, v7 appcompat, design) the app uses: fragments, ViewPager, TabLayout, NotificationCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class FragmentActivity : Activity
    {
        private FragmentManager supportFragmentManager;

        public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(this);
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentActivity activity)
        {
            Activity = activity;
        }

        internal FragmentActivity Activity { get; }

        internal List<Fragment> Fragments { get; } = new List<Fragment>();
    }

    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; private set; }

        public Context Context => Activity;

        public Resources Resources => Activity.Resources;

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

        public virtual void OnViewStateRestored(Bundle savedInstanceState)
        {
        }

        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        /// <summary>Attaches, creates the view, puts it in the container, OnViewCreated, OnViewStateRestored.</summary>
        internal void Host(FragmentManager manager, ViewGroup container, string tag)
        {
            manager.Fragments.Add(this);
            Activity = manager.Activity;
            Tag = tag;
            // Only these four callbacks run, each with a null bundle and at once. The support
            // library also calls OnAttach, OnActivityCreated, OnStart and OnResume, and runs them
            // through the FragmentManager's transactions.
            OnCreate(null);
            View = OnCreateView(Activity.LayoutInflater, container, null);
            if (View != null)
            {
                container?.AddView(View);
                OnViewCreated(View, null);
                OnViewStateRestored(null);
            }
        }
    }

    /// <summary>Finds its @android:id/list ListView in its view; an adapter set before that is applied then.</summary>
    public class ListFragment : Fragment
    {
        private IListAdapter listAdapter;
        private ListView listView;

        public IListAdapter ListAdapter
        {
            get => listAdapter;
            set
            {
                listAdapter = value;
                if (listView != null)
                {
                    listView.Adapter = value;
                }
            }
        }

        public ListView ListView
        {
            get
            {
                EnsureList();
                return listView;
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            EnsureList();
        }

        public virtual void OnListItemClick(ListView l, View v, int position, long id)
        {
        }

        private void EnsureList()
        {
            if (listView != null || View == null)
            {
                return;
            }
            listView = View.FindViewById<ListView>(Android.Resource.Id.List)
                ?? throw new InvalidOperationException("Your content must have a ListView whose id attribute is 'android.R.id.list'");
            listView.ListItemClick = (row, position, id) => OnListItemClick(listView, row, position, id);
            if (listAdapter != null)
            {
                listView.Adapter = listAdapter;
            }
        }
    }

    public abstract class FragmentPagerAdapter : V4.View.PagerAdapter
    {
        protected FragmentPagerAdapter(FragmentManager fm)
        {
            Manager = fm;
        }

        internal FragmentManager Manager { get; }

        public abstract Fragment GetItem(int position);
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Notification Build()
            {
                // Every Build returns the same Notification, so a setter called afterwards changes
                // notifications already built. The support library's Build makes a new
                // Notification each time.
                return notification;
            }
        }
    }

    /// <summary>Posts to the device's shade; a notification with the id of a shown one replaces it.</summary>
    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat();
        }

        public void Notify(int id, Notification notification)
        {
            notification.Id = id;
            Platform.RunOnUi(() =>
            {
                int index = Platform.Notifications.FindIndex(n => n.Id == id);
                if (index >= 0)
                {
                    Platform.Notifications[index] = notification;
                }
                else
                {
                    Platform.Notifications.Add(notification);
                    index = Platform.Notifications.Count - 1;
                }
                Platform.AddEvent("notification: [" + index + "] " + notification);
            });
        }
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return null;
        }

        public string GetPageTitle(int position)
        {
            return GetPageTitleFormatted(position)?.ToString();
        }
    }

    /// <summary>Setting a FragmentPagerAdapter creates every page's fragment view; CurrentItem is the page shown.</summary>
    public class ViewPager : ViewGroup
    {
        private readonly List<Android.Views.View> pages = new List<Android.Views.View>();
        private PagerAdapter adapter;
        private int currentItem;

        public ViewPager(Context context) : base(context)
        {
        }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                RemoveAllViews();
                pages.Clear();
                currentItem = 0;
                // Every page's fragment is created and hosted at once, and an adapter that is not
                // a FragmentPagerAdapter gets no pages at all. The support ViewPager instantiates
                // only the current page and its neighbours, through InstantiateItem for any
                // adapter.
                if (value is App.FragmentPagerAdapter fragments)
                {
                    for (int i = 0; i < fragments.Count; i++)
                    {
                        var fragment = fragments.GetItem(i);
                        fragment.Host(fragments.Manager, this, "android:switcher:" + Id + ":" + i);
                        pages.Add(fragment.View);
                    }
                }
            }
        }

        public int CurrentItem
        {
            get => currentItem;
            set => SetCurrentItem(value, true);
        }

        public Android.Views.View CurrentPage => currentItem < pages.Count ? pages[currentItem] : null;

        internal event Action<int> PageSelected;

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            currentItem = Math.Max(0, Math.Min(item, (adapter?.Count ?? 1) - 1));
            // PageSelected fires even when the page is unchanged, while the support ViewPager
            // reports a selection only when the current item changes.
            PageSelected?.Invoke(currentItem);
        }
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context)
        {
        }

        public event EventHandler Refresh;

        public bool Refreshing { get; set; }

        /// <summary>The user pulls the list down.</summary>
        public void PullToRefresh()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(V7.Widget.Toolbar toolbar)
        {
            // The toolbar is ignored and this ActionBar's setters do nothing, whereas AppCompat
            // wraps the toolbar so that those setters change what it shows.
            SupportActionBar = new ActionBar();
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
        }

        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
        }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        public new class Builder : Android.App.AlertDialog.Builder
        {
            public Builder(Context context) : base(context)
            {
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>Takes its tabs from a ViewPager's page titles; choosing a tab shows that page and raises TabSelected.</summary>
    public class TabLayout : ViewGroup
    {
        private readonly List<Tab> tabs = new List<Tab>();
        private V4.View.ViewPager pager;

        public TabLayout(Context context) : base(context)
        {
        }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public int TabCount => tabs.Count;

        public int SelectedTabPosition { get; private set; }

        public Tab GetTabAt(int index)
        {
            return index >= 0 && index < tabs.Count ? tabs[index] : null;
        }

        public void SetupWithViewPager(V4.View.ViewPager viewPager)
        {
            pager = viewPager;
            tabs.Clear();
            for (int i = 0; i < (viewPager?.Adapter?.Count ?? 0); i++)
            {
                tabs.Add(new Tab(i, viewPager.Adapter.GetPageTitle(i)));
            }
            SelectedTabPosition = viewPager?.CurrentItem ?? 0;
            if (viewPager != null)
            {
                viewPager.PageSelected += position => SelectTab(position);
            }
        }

        /// <summary>The user (or the pager) chooses a tab: the pager shows its page; TabSelected when it changed.</summary>
        public void SelectTab(int position)
        {
            // Choosing the tab that is already selected does nothing here, whereas TabLayout
            // reports it as reselected.
            if (position < 0 || position >= tabs.Count || position == SelectedTabPosition)
            {
                return;
            }
            SelectedTabPosition = position;
            if (pager != null && pager.CurrentItem != position)
            {
                pager.CurrentItem = position;
            }
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tabs[position]));
        }

        public sealed class Tab : Java.Lang.Object
        {
            internal Tab(int position, string text)
            {
                Position = position;
                Text = text;
            }

            public int Position { get; }

            public string Text { get; }
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; }
        }
    }
}
