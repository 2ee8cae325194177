// The phone's display: the top activity's visible views as a tree, list rows, the open dialog, the location icon, and events since the last print.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.StandIn;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace LanreRix.Device
{
    public static class ScreenPrinter
    {
        /// <summary>The screen; events (toasts, intents, notifications, crashes) are printed once when taken.</summary>
        public static string Render(string note, bool takeEvents)
        {
            var text = new StringBuilder();
            var top = Platform.Top;
            text.AppendLine(top == null ? "== (home screen: the app is closed) ==" : "== " + top.GetType().Name + " ==");
            if (top?.ContentView != null)
            {
                Print(top.ContentView, 0, text);
            }
            var dialog = TopDialog();
            if (dialog is ProgressDialog)
            {
                text.AppendLine("progress: " + Quote(dialog.Title));
            }
            else if (dialog is AlertDialog alert)
            {
                text.AppendLine("dialog: " + Quote(alert.Title) + " " + Quote(alert.Message) + " [" + alert.PositiveButtonText + "]");
            }
            else if (dialog != null)
            {
                text.AppendLine("dialog:");
                if (dialog.ContentView != null)
                {
                    Print(dialog.ContentView, 1, text);
                }
            }
            if (Platform.LocationListeners.Count > 0)
            {
                text.AppendLine("location: in use");
            }
            if (!string.IsNullOrEmpty(note))
            {
                text.AppendLine(note);
            }
            if (takeEvents)
            {
                Platform.TakeEvents().ForEach(e => text.AppendLine(e));
            }
            return text.ToString().TrimEnd();
        }

        /// <summary>The last dialog the top activity shows, or null.</summary>
        public static Dialog TopDialog()
        {
            var top = Platform.Top;
            return top == null ? null : Platform.Dialogs.LastOrDefault(d => d.Owner == top);
        }

        /// <summary>The top activity's views a user can see (and touch), depth first; list rows not included.</summary>
        public static IEnumerable<View> VisibleViews()
        {
            var top = Platform.Top;
            return top?.ContentView == null ? Enumerable.Empty<View>() : Visible(top.ContentView);
        }

        private static IEnumerable<View> Visible(View view)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            yield return view;
            var children = view is ViewPager pager ? new[] { pager.CurrentPage }.Where(p => p != null)
                : view is ViewGroup group && !(view is ListView) ? Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt)
                : Enumerable.Empty<View>();
            foreach (var child in children)
            {
                foreach (var visible in Visible(child))
                {
                    yield return visible;
                }
            }
        }

        private static void Print(View view, int depth, StringBuilder text)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            var id = view.Id == 0 ? null : ResourceTable.NameOf("Id", view.Id);
            var details = Details(view);
            bool printed = id != null || details.Count > 0;
            if (printed)
            {
                text.Append(' ', depth * 2).Append(view.GetType().Name).Append(id == null ? string.Empty : "#" + id)
                    .AppendLine(details.Count == 0 ? string.Empty : " " + string.Join(" ", details));
                depth++;
            }
            if (view is ListView list)
            {
                PrintRows(list, depth, text);
            }
            else if (view is ViewPager pager)
            {
                if (pager.CurrentPage != null)
                {
                    Print(pager.CurrentPage, depth, text);
                }
            }
            else if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    Print(group.GetChildAt(i), depth, text);
                }
            }
        }

        /// <summary>Each visible row on one line: what its views show, in order.</summary>
        private static void PrintRows(ListView list, int depth, StringBuilder text)
        {
            IList<(int Position, View Row)> rows;
            try
            {
                rows = list.DrawVisibleRows();
            }
            catch (Exception e)
            {
                // A row that fails to draw is recorded as a crash and the list prints no rows,
                // while the rest of the screen still prints; on Android the app would close.
                Platform.Crash(e);
                return;
            }
            foreach (var (position, row) in rows)
            {
                var parts = Visible(row).SelectMany(Details).ToList();
                text.Append(' ', depth * 2).Append('[').Append(position).Append(']')
                    .AppendLine(parts.Count == 0 ? string.Empty : " " + string.Join(" ", parts));
            }
        }

        private static List<string> Details(View view)
        {
            var details = new List<string>();
            switch (view)
            {
                case SearchView search:
                    details.Add("query=" + Quote(search.Query));
                    break;
                case CompoundButton button:
                    details.Add(button.Checked ? "[x]" : "[ ]");
                    if (button.Text.Length > 0)
                    {
                        details.Add(Quote(button.Text));
                    }
                    break;
                case TextView label when label.Text.Length > 0:
                    details.Add(Quote(label.Text));
                    break;
                case ImageView image when image.ImageUrl != null:
                    details.Add("url=" + image.ImageUrl);
                    break;
                case ImageView image when image.ImageName != null:
                    details.Add("img=" + image.ImageName);
                    break;
                case WebView web when web.Url != null:
                    var asset = web.Url.StartsWith("file:///android_asset/") ? ResourceTable.AssetFile(web.Url.Substring(22)) : null;
                    details.Add("url=" + web.Url + (asset != null && !File.Exists(asset) ? " (page not found)" : string.Empty));
                    break;
                case ListView list:
                    int count = list.Adapter?.Count ?? 0;
                    details.Add(count == 0 ? "rows 0 of 0" : "rows " + list.FirstVisiblePosition + "-" + (Math.Min(count, list.FirstVisiblePosition + ListView.VisibleRows) - 1) + " of " + count);
                    break;
                case ViewPager pager:
                    details.Add("page " + pager.CurrentItem + " of " + (pager.Adapter?.Count ?? 0));
                    break;
                case TabLayout tabs:
                    for (int i = 0; i < tabs.TabCount; i++)
                    {
                        details.Add("tab" + i + "=" + Quote(tabs.GetTabAt(i).Text) + (i == tabs.SelectedTabPosition ? "(selected)" : string.Empty));
                    }
                    break;
            }
            if (view is TextView text && text.TextColor != null)
            {
                details.Add("color=" + text.TextColor);
            }
            if (view.BackgroundColor != null)
            {
                details.Add("bg=" + view.BackgroundColor);
            }
            return details;
        }

        private static string Quote(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\n", "\\n") + "\"";
        }
    }
}
