// Stand-in for the phone that runs the app, continued: its screen as the user sees it, in text
// (the top activity's views, an open dialog, toasts, intents sent outside the app, notifications,
// errors), and the finding of a view by its layout id or shown text, as the user's eyes do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace NorlaTia.Device
{
    public partial class Device
    {
        int toastsSeen, intentsSeen, errorsSeen;
        readonly HashSet<Notification> notificationsSeen = new HashSet<Notification>();

        /// <summary>The app's private folder (SpecialFolder.Personal).</summary>
        public string DataFolder => Host.DataFolder;

        public Activity TopActivity => Host.TopActivity;

        /// <summary>The dialog on top, or null.</summary>
        public Dialog OpenDialog
        {
            get { lock (Host.Dialogs) { return Host.Dialogs.LastOrDefault(d => d.IsShowing); } }
        }

        public List<string> Toasts => Snapshot(Host.Toasts);

        public List<Intent> OutsideIntents => Snapshot(Host.OutsideIntents);

        public List<Notification> Notifications => Snapshot(Host.Notifications);

        public List<Host.Alarm> Alarms => Snapshot(Host.Alarms);

        public List<Exception> Errors => Snapshot(Host.Errors);

        static List<T> Snapshot<T>(List<T> list)
        {
            lock (list) { return list.ToList(); }
        }

        /// <summary>
        /// The view with the layout id ("btn_Login", or "btn_Login#1" for the second), looked for in
        /// an open dialog first, then the top activity; shown views count before hidden ones. Null if none.
        /// </summary>
        public View Find(string id)
        {
            View found = null;
            Host.Run(() => found = Lookup(id, false));
            return found;
        }

        /// <summary>An id with an optional #n, or "text:" and the text a view shows.</summary>
        View Lookup(string target, bool required)
        {
            var roots = new[] { OpenDialog?.Root, Host.TopActivity?.ContentView }.Where(r => r != null);
            var views = roots.SelectMany(AllViews).OrderBy(v => !v.IsShown).ToList();
            if (target.StartsWith("text:"))
            {
                string text = target.Substring(5).Trim();
                var shown = views.OfType<TextView>().Where(v => v.IsShown).ToList();
                return shown.FirstOrDefault(v => v.Text == text)
                    ?? shown.FirstOrDefault(v => string.Equals(v.Text.Trim(), text, StringComparison.OrdinalIgnoreCase))
                    ?? (required ? throw new DeviceException("no view shows \"" + text + "\"") : null);
            }
            string name = target;
            int n = 0;
            int hash = target.LastIndexOf('#');
            if (hash > 0 && int.TryParse(target.Substring(hash + 1), NumberStyles.None, CultureInfo.InvariantCulture, out n))
            {
                name = target.Substring(0, hash);
            }
            if (name.Length == 0 || Host.ResourceId("Id", name) == 0)
            {
                return required ? throw new DeviceException("unknown id \"" + name + "\"") : null;
            }
            return views.Where(v => v.IdName == name).Skip(n).FirstOrDefault()
                ?? (required ? throw new DeviceException("no view \"" + target + "\" on the screen") : null);
        }

        static IEnumerable<View> AllViews(View view) =>
            new[] { view }.Concat((view as ViewGroup)?.Children.ToList().SelectMany(AllViews) ?? Enumerable.Empty<View>());

        /// <summary>What the phone shows now; toasts, intents, notifications and errors are those since the last command.</summary>
        public string Screen()
        {
            var text = new StringBuilder();
            Host.Run(() =>
            {
                var activity = Host.TopActivity;
                text.AppendLine("== " + (activity == null ? "(no activity open)" : activity.GetType().Name));
                if (activity != null)
                {
                    Tree(activity.ContentView, 1, text);
                }
                var dialog = OpenDialog;
                if (dialog != null)
                {
                    DescribeDialog(dialog, text);
                }
                Toasts.Skip(toastsSeen).ToList().ForEach(t => text.AppendLine("TOAST " + Quote(t)));
                OutsideIntents.Skip(intentsSeen).ToList().ForEach(i => text.AppendLine("INTENT " + Describe(i)));
                var notifications = Notifications;
                notifications.Where(n => !notificationsSeen.Contains(n)).ToList().ForEach(n => text.AppendLine(Describe(n, notifications.IndexOf(n))));
                Errors.Skip(errorsSeen).ToList().ForEach(e => text.AppendLine("ERROR " + Describe(e)));
            });
            return text.ToString();
        }

        void MarkSeen()
        {
            toastsSeen = Toasts.Count;
            intentsSeen = OutsideIntents.Count;
            errorsSeen = Errors.Count;
            notificationsSeen.UnionWith(Notifications);
        }

        /// <summary>Shown views, one a line; layouts with no id and nothing to show are left out, their children moving up.</summary>
        static void Tree(View view, int depth, StringBuilder text)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            var parent = view.Parent;
            bool row = parent is AdapterView || parent is RecyclerView;
            string line = Describe(view);
            if (row)
            {
                line = "row " + parent.Children.ToList().IndexOf(view) + " " + line;
            }
            bool shown = row || view.IdName != null || view is DatePicker || view is TimePicker
                || (view is TextView t && (t.Text.Length > 0 || !string.IsNullOrEmpty(t.Hint)));
            if (shown)
            {
                text.Append(' ', depth * 2).AppendLine(line);
            }
            if (view is ViewGroup group && !(view is DatePicker) && !(view is TimePicker))
            {
                foreach (var child in group.Children.ToList())
                {
                    Tree(child, shown ? depth + 1 : depth, text);
                }
            }
        }

        static string Describe(View view)
        {
            var parts = new List<string>();
            if (view.IdName != null)
            {
                parts.Add(view.IdName);
            }
            parts.Add(view.GetType().Name);
            if (view is CompoundButton button)
            {
                parts.Add(button.Checked ? "[x]" : "[ ]");
            }
            if (view is TextView textView)
            {
                parts.Add(Quote(textView.Text));
                if (textView.Text.Length == 0 && !string.IsNullOrEmpty(textView.Hint))
                {
                    parts.Add("hint=" + Quote(textView.Hint));
                }
                if (textView.Error != null)
                {
                    parts.Add("error=" + Quote(textView.Error));
                }
            }
            if (view is DatePicker date)
            {
                parts.Add(date.DateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
            if (view is TimePicker time)
            {
                parts.Add(time.Hour.ToString("00", CultureInfo.InvariantCulture) + ":" + time.Minute.ToString("00", CultureInfo.InvariantCulture));
            }
            return string.Join(" ", parts);
        }

        static void DescribeDialog(Dialog dialog, StringBuilder text)
        {
            text.AppendLine("DIALOG " + dialog.GetType().Name);
            if (!(dialog is AlertDialog alert))
            {
                if (dialog.Root != null)
                {
                    Tree(dialog.Root, 1, text);
                }
                return;
            }
            if (!string.IsNullOrEmpty(alert.Title))
            {
                text.AppendLine("  title " + Quote(alert.Title));
            }
            if (!string.IsNullOrEmpty(alert.Message))
            {
                text.AppendLine("  message " + Quote(alert.Message));
            }
            for (int i = 0; alert.Items != null && i < alert.Items.Length; i++)
            {
                string mark = !alert.IsSingleChoice ? "" : alert.ListView.CheckedItemPosition == i ? "(x) " : "( ) ";
                text.AppendLine("  item " + i + " " + mark + Quote(alert.Items[i]));
            }
            // The alert's own views are its title and message (the first two) and its buttons; the rest is its custom view.
            var buttons = alert.ButtonTexts.Select(b => (View)alert.GetButton(b.Key)).ToList();
            foreach (var custom in ((ViewGroup)alert.Root).Children.Skip(2).Where(v => !buttons.Contains(v)).ToList())
            {
                Tree(custom, 1, text);
            }
            foreach (var button in alert.ButtonTexts.OrderByDescending(b => b.Key))
            {
                string which = ((DialogButtonType)button.Key).ToString().ToLowerInvariant();
                text.AppendLine("  button " + which + " " + Quote(button.Value));
            }
        }

        static string Describe(Intent intent)
        {
            var parts = new List<string> { intent.Action == null ? "(no action)" : intent.Action.Contains(' ') ? Quote(intent.Action) : intent.Action };
            if (intent.Data != null)
            {
                parts.Add("data=" + intent.Data);
            }
            if (intent.Type != null)
            {
                parts.Add("type=" + intent.Type);
            }
            parts.AddRange(intent.Extras.Select(e => e.Key + "=" + (e.Value is Intent inner ? "[" + Describe(inner) + "]" : e.Value)));
            return string.Join(" ", parts);
        }

        static string Describe(Notification notification, int n)
        {
            return "NOTIFICATION " + n + " id=" + notification.Id + " " + Quote(notification.Title) + " " + Quote(notification.Text);
        }

        static string Describe(Host.Alarm alarm, int n)
        {
            var intent = alarm.Operation.Intent;
            string at = DateTimeOffset.FromUnixTimeMilliseconds(alarm.TriggerAtMillis).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            string line = "ALARM " + n + " " + at + " " + (intent.Component?.Name ?? "(no class)") + " action=" + Describe(intent);
            return alarm.IntervalMillis > 0 ? line + " every " + TimeSpan.FromMilliseconds(alarm.IntervalMillis) : line;
        }

        static string Describe(Exception e)
        {
            string where = e.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
            return e.GetType().FullName + ": " + e.Message.Replace("\n", " ") + (where == null ? "" : " (" + where + ")");
        }

        static string Quote(string text)
        {
            return "\"" + (text ?? "").Replace("\r", "").Replace("\n", "\\n") + "\"";
        }
    }
}
