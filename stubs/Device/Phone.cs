// Stand-in for the phone: runs the device's commands against the host stand-in and prints what
// the screen shows (activity, views by id, list rows, dialogs, toasts, notifications, intents).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace StandIn.Device
{
    public class Phone
    {
        int toastsSeen, notificationsSeen, intentsSeen, errorsSeen;
        public Assembly App { get; }

        public Phone(string dataDir)
        {
            App = Assembly.Load("FW_Android");
            Host.Start(App, dataDir);
        }

        public string Boot()
        {
            Host.Boot();
            return Screen();
        }

        /// <summary>Runs one command line and answers with the screen.</summary>
        public string Run(string line)
        {
            var parts = Split(line);
            if (parts.Count == 0) return Screen();
            string cmd = parts[0], a1 = parts.Count > 1 ? parts[1] : null, a2 = parts.Count > 2 ? parts[2] : null;
            try
            {
                switch (cmd)
                {
                    case "screen": break;
                    case "tap": Ui(() => Tap(a1, a2, false)); break;
                    case "longtap": Ui(() => Tap(a1, a2, true)); break;
                    case "type": Ui(() => Type(a1, string.Join(" ", parts.Skip(2)))); break;
                    case "item": Ui(() => Item(a1, int.Parse(a2))); break;
                    case "menu": Ui(() => Menu(a1)); break;
                    case "back": Ui(Back); break;
                    case "dialog": Ui(() => DialogAnswer(a1)); break;
                    case "date": Ui(() => Date(DateTime.ParseExact(a1, "yyyy-MM-dd", CultureInfo.InvariantCulture))); break;
                    case "scan": ZXing.Mobile.MobileBarcodeScanner.Give(string.Join(" ", parts.Skip(1))); break;
                    case "sign": Ui(() => Roots().SelectMany(Walk).OfType<SignaturePad.SignaturePadView>().First().DrawStroke()); break;
                    case "push":
                        var data = parts.Skip(1).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
                        if (!Firebase.Messaging.FirebaseMessagingService.Deliver(data)) throw new InvalidOperationException("the app has no messaging service");
                        break;
                    case "time": Ui(() => { var t = TimeSpan.ParseExact(a1, "hh\\:mm", CultureInfo.InvariantCulture); TopDialog<TimePickerDialog>().SetTime(t.Hours, t.Minutes); }); break;
                    case "camera": case "gallery": case "file": Outside.Give(cmd, a1 == null ? "" : System.IO.Path.GetFullPath(a1)); break; // no file: cancelled
                    case "gps":
                        if (a1 == "off" || a1 == "on") Android.Locations.LocationManager.SetGps(a1 == "on");
                        else Android.Locations.LocationManager.MoveTo(double.Parse(a1, CultureInfo.InvariantCulture), double.Parse(a2, CultureInfo.InvariantCulture));
                        break;
                    case "offline": Host.Connected = false; break;
                    case "online": Host.Connected = true; break;
                    case "notification": Ui(() => Notification(int.Parse(a1))); break;
                    case "wait": System.Threading.Thread.Sleep(int.Parse(a1)); break;
                    case "boot": Ui(() => BroadcastReceiver.Deliver(Android.App.Application.Context, new Intent(Intent.ActionBootCompleted))); break;
                    default: return "unknown command: " + cmd + "\n" + Screen();
                }
            }
            catch (Exception e)
            {
                Host.Settle();
                return "error: " + (e is TargetInvocationException t && t.InnerException != null ? t.InnerException.Message : e.Message) + "\n" + Screen();
            }
            Host.Settle();
            return Screen();
        }

        static void Ui(Action a) => Host.Invoke(a);

        static List<string> Split(string line)
        {
            var r = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false;
            foreach (var c in line.Trim())
            {
                if (c == '"') { quoted = !quoted; continue; }
                if (c == ' ' && !quoted) { if (sb.Length > 0) { r.Add(sb.ToString()); sb.Clear(); } continue; }
                sb.Append(c);
            }
            if (sb.Length > 0) r.Add(sb.ToString());
            return r;
        }

        static T TopDialog<T>() where T : Dialog
        {
            lock (Host.Dialogs) return Host.Dialogs.OfType<T>().LastOrDefault() ?? throw new InvalidOperationException("no " + typeof(T).Name + " open");
        }

        /// <summary>A date picker's answer, or a day tapped on the calendar of the screen.</summary>
        static void Date(DateTime date)
        {
            DatePickerDialog picker;
            lock (Host.Dialogs) picker = Host.Dialogs.OfType<DatePickerDialog>().LastOrDefault();
            if (picker != null) { picker.SetDate(date); return; }
            var calendar = Roots().SelectMany(Walk).OfType<Com.Telerik.Widget.Calendar.RadCalendarView>().FirstOrDefault()
                ?? throw new InvalidOperationException("no date picker or calendar on the screen");
            calendar.SelectDate(date);
        }

        static Dialog OpenDialog { get { lock (Host.Dialogs) return Host.Dialogs.LastOrDefault(); } }

        /// <summary>The roots the device looks in: the open dialog's view, then the screen.</summary>
        static IEnumerable<View> Roots()
        {
            var d = OpenDialog;
            if (d?.View != null) yield return d.View;
            var top = Host.Top;
            if (top?.ContentView != null) yield return top.ContentView;
            foreach (var extra in ExtraRoots(top)) yield return extra;
        }

        /// <summary>Views the screen shows outside its content (the action bar's custom view).</summary>
        static IEnumerable<View> ExtraRoots(Activity top)
        {
            if (top?.ActionBar?.CustomView != null) yield return top.ActionBar.CustomView;
        }

        static int IdOf(string name)
        {
            int id = AppResources.Id("Id", name);
            if (id == 0) throw new InvalidOperationException("no id " + name);
            return id;
        }

        /// <summary>Views without an id (made in code, as in many dialogs) are known as #N: their
        /// place among the id-less views of the open dialog, else of the screen.</summary>
        static List<View> Anonymous(View root) => Walk(root).Where(v => v.Id == 0).ToList();

        /// <summary>A view by id name (or #N), in row `row` of a list when a row is given.</summary>
        static View Find(string name, string row)
        {
            if (name.StartsWith("#"))
                return Anonymous(Roots().First()).ElementAtOrDefault(int.Parse(name.Substring(1))) ?? throw new InvalidOperationException("no view " + name);
            int id = IdOf(name);
            foreach (var root in Roots())
            {
                if (row == null)
                {
                    var v = Walk(root).FirstOrDefault(x => x.Id == id && x.IsShownOnScreen());
                    if (v != null) return v;
                }
                else
                {
                    foreach (var rows in Walk(root).Select(RowsOf).Where(x => x != null))
                    {
                        int r = int.Parse(row);
                        if (r < rows.Count && rows[r] != null)
                        {
                            var v = Walk(rows[r]).FirstOrDefault(x => x.Id == id);
                            if (v != null) return v;
                        }
                    }
                }
            }
            throw new InvalidOperationException("no view " + name + (row != null ? " in row " + row : "") + " on the screen");
        }

        /// <summary>The rows a list shows (an adapter view's or a recycler view's), or null.</summary>
        static IReadOnlyList<View> RowsOf(View v) => v is AdapterView a ? a.Rows : v is AndroidX.RecyclerView.Widget.RecyclerView r ? r.Rows : null;

        /// <summary>The view and what it holds: children, and the rows of lists.</summary>
        static IEnumerable<View> Walk(View v)
        {
            if (v == null) yield break;
            yield return v;
            if (v is ViewGroup g)
                foreach (var c in g.Children.ToList())
                    foreach (var x in Walk(c)) yield return x;
            foreach (var r in RowsOf(v) ?? new View[0])
                foreach (var x in Walk(r)) yield return x;
        }

        static void Tap(string name, string row, bool longTap)
        {
            int id = name.StartsWith("#") ? -1 : IdOf(name);
            var named = Roots().SelectMany(Walk).FirstOrDefault(x => x.Id == id);
            // A view that holds one list (a calendar's events) passes a row tap to that list.
            var list = named as AdapterView ?? (named is ViewGroup g && g.Children.OfType<AdapterView>().Count() == 1 ? g.Children.OfType<AdapterView>().Single() : null);
            if (list != null && row != null)
            {
                int r = int.Parse(row);
                // A row tap hands the list a null view, so an item-click handler that reads its
                // view argument gets null in this stub, unlike a real tap, which passes the tapped
                // row's view.
                if (longTap) list.PerformItemLongClick(r); else list.PerformItemClick(null, r, list.GetItemIdAtPosition(r));
                return;
            }
            if (row != null && Host.Top?.FragmentManager.FindFragmentById(id) is Android.Gms.Maps.MapFragment map)
            {
                map.Map.TapMarker(int.Parse(row));
                return;
            }
            if (row != null && Roots().SelectMany(Walk).FirstOrDefault(x => x.Id == id && x is AndroidX.RecyclerView.Widget.RecyclerView) is AndroidX.RecyclerView.Widget.RecyclerView rv)
            {
                var r = rv.Rows[int.Parse(row)];
                if (longTap) r.PerformLongClick(); else r.PerformClick();
                return;
            }
            var v = Find(name, row);
            if (!v.IsShownOnScreen()) throw new InvalidOperationException(name + " is not shown");
            if (longTap) v.PerformLongClick();
            else if (!v.PerformClick())
            {
                // The touch events are sent only when no click handler took the tap; on a phone a
                // tap first goes through the touch events, so a touch listener there can consume
                // the tap before any click handler runs.
                v.DispatchTouch(MotionEvent.Obtain(MotionEventActions.Down, 0, 0));
                v.DispatchTouch(MotionEvent.Obtain(MotionEventActions.Up, 0, 0));
            }
        }

        /// <summary>Types into a text field, or into the search box of the options menu (submitted).</summary>
        static void Type(string name, string text)
        {
            var top = Host.Top;
            var search = name.StartsWith("#") ? null : (top?.OptionsMenu as Android.Views.Menu)?.All.FirstOrDefault(i => i.ItemId == IdOf(name))?.ActionView as AndroidX.AppCompat.Widget.SearchView;
            if (search != null) { search.SetQuery(text, true); return; }
            var v = Find(name, null);
            if (v is AndroidX.AppCompat.Widget.SearchView sv) sv.SetQuery(text, true);
            else ((TextView)v).Type(text);
        }

        static void Item(string name, int n)
        {
            var v = Find(name, null);
            // As with a row tap, the item-click handler gets a null view here rather than the
            // row's view.
            if (v is AdapterView a) a.PerformItemClick(null, n, a.GetItemIdAtPosition(n));
            else throw new InvalidOperationException(name + " is not a list");
        }

        static void Menu(string name)
        {
            var top = Host.Top;
            int id = IdOf(name);
            var item = (top.OptionsMenu as Android.Views.Menu)?.All.FirstOrDefault(i => i.ItemId == id) ?? throw new InvalidOperationException("no menu item " + name);
            top.SelectMenuItem(item);
        }

        static void Back()
        {
            var d = OpenDialog;
            if (d != null) { if (d.Cancelable) d.Cancel(); return; }
            Host.Top?.PressBack();
        }

        static void DialogAnswer(string which)
        {
            var d = OpenDialog ?? throw new InvalidOperationException("no dialog open");
            switch (which)
            {
                case "positive": d.Press(-1); break;
                case "negative": d.Press(-2); break;
                case "neutral": d.Press(-3); break;
                default: d.PickItem(int.Parse(which)); break;
            }
        }

        static void Notification(int n)
        {
            Android.App.Notification note;
            lock (Host.Notifications) note = Host.Notifications.ElementAtOrDefault(n) ?? throw new InvalidOperationException("no notification " + n);
            note.ContentIntent?.Send();
            if (note.AutoCancel) lock (Host.Notifications) Host.Notifications.Remove(note);
        }

        /// <summary>What the screen shows now.</summary>
        public string Screen()
        {
            return Host.Invoke(() =>
            {
                var sb = new StringBuilder();
                var top = Host.Top;
                sb.AppendLine("== " + (top == null ? "(no activity)" : top.GetType().Name));
                if (top?.ContentView != null) Print(sb, top.ContentView, 1);
                foreach (var f in top?.FragmentManager.Fragments.OfType<Android.Gms.Maps.MapFragment>() ?? Enumerable.Empty<Android.Gms.Maps.MapFragment>())
                {
                    sb.AppendLine("  map " + AppResources.Name(f.Id) + ": camera " + f.Map.CameraPosition);
                    for (int i = 0; i < f.Map.Markers.Count; i++) sb.AppendLine("    marker " + i + ": " + f.Map.Markers[i].ToString().Replace("\n", "\\n"));
                    if (f.Map.InfoWindow != null) { sb.AppendLine("    info window:"); Print(sb, f.Map.InfoWindow, 3); }
                }
                foreach (var extra in ExtraRoots(top)) Print(sb, extra, 1);
                if (top?.OptionsMenu is Android.Views.Menu m && m.All.Any(i => i.IsVisible))
                    sb.AppendLine("  menu: " + string.Join(", ", m.All.Where(i => i.IsVisible).Select(i => (AppResources.Name(i.ItemId) ?? "?") + " \"" + i.TitleFormatted + "\"")));
                List<Dialog> dialogs;
                lock (Host.Dialogs) dialogs = Host.Dialogs.ToList();
                foreach (var d in dialogs)
                {
                    sb.AppendLine("-- dialog " + d.GetType().Name + (d.TitleText != null ? " \"" + d.TitleText + "\"" : "") + (d.MessageText != null ? ": " + d.MessageText : ""));
                    foreach (var b in d.ButtonList.OrderByDescending(x => x.Key))
                        sb.AppendLine("   button " + (b.Key == -1 ? "positive" : b.Key == -2 ? "negative" : "neutral") + " \"" + b.Value.text + "\"");
                    if (d.Items != null)
                        for (int i = 0; i < d.Items.Count; i++)
                            sb.AppendLine("   item " + i + " \"" + d.Items[i] + "\"" + ((d as AlertDialog)?.CheckedItem == i || (d as AlertDialog)?.CheckedItems?[i] == true ? " (checked)" : ""));
                    if (d.View != null) Print(sb, d.View, 2);
                }
                lock (Host.Toasts) { foreach (var t in Host.Toasts.Skip(toastsSeen)) sb.AppendLine("toast: " + t); toastsSeen = Host.Toasts.Count; }
                lock (Host.Notifications) { for (int i = 0; i < Host.Notifications.Count; i++) sb.AppendLine((i >= notificationsSeen ? "new " : "") + "notification " + i + ": " + Host.Notifications[i]); notificationsSeen = Host.Notifications.Count; }
                lock (Host.OutsideIntents) { foreach (var t in Host.OutsideIntents.Skip(intentsSeen)) sb.AppendLine("intent: " + t); intentsSeen = Host.OutsideIntents.Count; }
                lock (Host.Errors) { foreach (var t in Host.Errors.Skip(errorsSeen)) sb.AppendLine("app error: " + t.Split('\n')[0]); errorsSeen = Host.Errors.Count; }
                return sb.ToString().TrimEnd();
            });
        }

        static void Print(StringBuilder sb, View root, int depth)
        {
            var anonymous = Anonymous(root).Select((v, i) => (v, i)).ToDictionary(x => x.v, x => x.i);
            Print(sb, root, depth, anonymous);
        }

        static void Print(StringBuilder sb, View v, int depth, Dictionary<View, int> anonymous)
        {
            if (v == null) return;
            var name = v.Id != 0 ? AppResources.Name(v.Id) ?? v.Id.ToString() : null;
            if (v.Visibility != ViewStates.Visible)
            {
                if (name != null && !InRow(v)) sb.AppendLine(new string(' ', depth * 2) + name + " " + v.GetType().Name + " (" + v.Visibility.ToString().ToLowerInvariant() + ")");
                return;
            }
            var line = Describe(v);
            bool shown = name != null || line.Length > 0 || (v is TextView || v is ImageView) && (v.HasClickHandler || v is EditText);
            if (shown)
                sb.AppendLine(new string(' ', depth * 2) + (name ?? (anonymous.TryGetValue(v, out var k) ? "#" + k : "-")) + " " + v.GetType().Name + line);
            if (v is ViewGroup g) foreach (var c in g.Children.ToList()) Print(sb, c, shown ? depth + 1 : depth, anonymous);
            var rows = RowsOf(v);
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    sb.AppendLine(new string(' ', depth * 2 + 2) + "row " + i + ":");
                    Print(sb, rows[i], depth + 2, anonymous);
                }
            }
        }

        static bool InRow(View v)
        {
            for (var p = v.Parent as View; p != null; p = p.Parent as View)
                if (RowsOf(p) != null) return true;
            return false;
        }

        static string Describe(View v)
        {
            var sb = new StringBuilder();
            if (v is TextView t)
            {
                if (t.Text != "") sb.Append(" \"" + t.Text.Replace("\n", "\\n") + "\"");
                else if (t.Hint != null && v is EditText) sb.Append(" hint \"" + t.Hint + "\"");
                if (t.Error != null) sb.Append(" error \"" + t.Error + "\"");
            }
            if (v is CompoundButton c) sb.Append(c.Checked ? " [x]" : " [ ]");
            if (v is AbsSpinner s && s.SelectedItem != null) sb.Append(" selected \"" + s.SelectedItem + "\"");
            if (v is ProgressBar p && !p.Indeterminate) sb.Append(" " + p.Progress + "/" + p.Max);
            if (v is Android.Webkit.WebView w)
            {
                if (w.PageText != null) sb.Append(" page \"" + w.PageText + "\"");
                if (w.JavaScriptCalls.Count > 0) sb.Append(" ran \"" + string.Join("; ", w.JavaScriptCalls) + "\""); // the scripts the app ran in it
            }
            if (!v.Enabled) sb.Append(" (disabled)");
            return sb.ToString();
        }
    }

    static class ViewExtensions
    {
        public static bool IsShownOnScreen(this View v) => v.IsShown;
    }
}
