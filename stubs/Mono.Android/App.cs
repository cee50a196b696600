// Stand-in for Mono.Android's Android.App: the application, activities and their life cycle,
// results and back stack, fragments, dialogs, alarms, pending intents and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public int Priority { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; private set; }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
            Context = this;
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
        }
    }

    public class Activity : ContextThemeWrapper
    {
        Activity caller;
        int requestCode = -1;
        Result resultCode = Result.Canceled;
        Intent resultData;
        bool resumed, stopped, finished;
        readonly FrameLayout content;
        FragmentManager fragmentManager;

        public Activity()
        {
            content = new FrameLayout(this);
            Window = new Window(() => content);
        }

        public Intent Intent { get; set; }

        public Window Window { get; }

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(new FragmentEngine(this, null));

        /// <summary>The activity's view tree (its content frame).</summary>
        public View ContentView => content;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>The back key: pops the fragment back stack, else finishes.</summary>
        public virtual void OnBackPressed()
        {
            if (!FragmentManager.Engine.PopNow())
            {
                Finish();
            }
        }

        protected virtual Dialog OnCreateDialog(int id)
        {
            return null;
        }

        public void ShowDialog(int id)
        {
            // Calls OnCreateDialog and shows its result on every call; Android creates the dialog
            // for an id only once, keeps it, and calls OnPrepareDialog before each later showing.
            OnCreateDialog(id)?.Show();
        }

        /// <summary>ShowDialog keeps no dialog per id here, so there is none to remove.</summary>
        public void RemoveDialog(int id)
        {
        }

        public void SetContentView(int layoutResID)
        {
            content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, content, true);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return content.FindViewById<T>(id);
        }

        public void RunOnUiThread(Action action)
        {
            if (Host.IsUiThread)
                action();
            else
                Host.Post(action);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Launch(this, intent, requestCode);
        }

        public void SetResult(Result resultCode)
        {
            this.resultCode = resultCode;
        }

        public void SetResult(Result resultCode, Intent data)
        {
            this.resultCode = resultCode;
            resultData = data;
        }

        public Android.Database.ICursor ManagedQuery(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            // The projection, selection, selection arguments and sort order are ignored here, and
            // only the uri is used; Android's ManagedQuery passes all of them to the content
            // provider that answers the uri.
            return new Android.Database.FileCursor(uri);
        }

        /// <summary>Closes the activity after the current UI work; its caller gets the result and comes back on top.</summary>
        public void Finish()
        {
            Host.Post(() =>
            {
                if (finished)
                {
                    return;
                }
                bool wasTop = Host.TopActivity == this;
                lock (Host.Activities) { Host.Activities.Remove(this); }
                Destroy();
                if (caller != null && requestCode >= 0 && !caller.finished)
                {
                    caller.OnActivityResult(requestCode, resultCode, resultData);
                }
                if (wasTop)
                {
                    Host.TopActivity?.Resume();
                }
            });
        }

        internal static void Launch(Activity caller, Intent intent, int requestCode)
        {
            intent = intent.Copy();
            // An intent with no component is only recorded as sent outside the app here; Android
            // resolves an implicit intent against the installed apps' intent filters and throws
            // ActivityNotFoundException when none matches.
            if (intent.Component == null)
            {
                lock (Host.OutsideIntents) { Host.OutsideIntents.Add(intent); }
                if (caller != null && requestCode >= 0)
                {
                    lock (Host.OutsideRequests) { Host.OutsideRequests.Add((caller, requestCode, intent)); }
                }
                return;
            }
            if (!intent.Component.IsDefined(typeof(ActivityAttribute), false))
            {
                throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.Component.FullName + "; have you declared this activity?");
            }
            Host.Post(() =>
            {
                var top = Host.TopActivity;
                var clear = ActivityFlags.ClearTask | ActivityFlags.NewTask;
                if ((intent.Flags & clear) == clear)
                {
                    List<Activity> all;
                    lock (Host.Activities) { all = Host.Activities.ToList(); Host.Activities.Clear(); }
                    all.Reverse();
                    all.ForEach(a => a.Destroy());
                    top = null;
                }
                else if (top != null && top.GetType() == intent.Component && requestCode < 0)
                {
                    // Here any launch of the top activity's own class without a request code goes
                    // to OnNewIntent; on Android that takes a singleTop launch mode or the
                    // SingleTop flag, and otherwise a new instance is created.
                    top.OnNewIntent(intent);
                    return;
                }
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                activity.caller = caller;
                activity.requestCode = requestCode;
                top?.Pause();
                lock (Host.Activities) { Host.Activities.Add(activity); }
                activity.OnCreate(null);
                if (!activity.finished)
                {
                    activity.Resume();
                }
                top?.Stop();
            });
        }

        /// <summary>Answers a request that went outside the app (camera, gallery) with its result.</summary>
        internal void Answer(int requestCode, Result result, Intent data)
        {
            Host.Post(() => OnActivityResult(requestCode, result, data));
        }

        internal void Resume()
        {
            if (!resumed)
            {
                stopped = false;
                resumed = true;
                OnResume();
            }
        }

        void Pause()
        {
            if (resumed)
            {
                resumed = false;
                OnPause();
            }
        }

        void Stop()
        {
            if (!stopped && !resumed)
            {
                stopped = true;
                OnStop();
            }
        }

        void Destroy()
        {
            finished = true;
            Pause();
            Stop();
            OnDestroy();
            lock (Host.Dialogs) { Host.Dialogs.RemoveAll(d => d.Owner == this); }
        }
    }

    #region Fragments
    /// <summary>What both kinds of fragment (Android.App and Support) share with their manager.</summary>
    internal interface IHostedFragment
    {
        FragmentState State { get; }
        void Create();
        View CreateView(LayoutInflater inflater, ViewGroup container);
        void Destroy();
    }

    internal class FragmentState
    {
        public Activity Activity;
        public IHostedFragment Parent;
        public FragmentEngine Children;
        public View View;
        public string Tag;
        public int ContainerId;
        public bool Added, Created;

        public bool IsVisible => Added && View != null && View.Parent != null && View.Visibility == ViewStates.Visible;
    }

    /// <summary>Runs fragment transactions for an activity or, for child fragments, a parent fragment.</summary>
    internal class FragmentEngine
    {
        readonly Activity activity;
        readonly IHostedFragment parent;
        readonly List<IHostedFragment> added = new List<IHostedFragment>();
        readonly Stack<List<Op>> backStack = new Stack<List<Op>>();

        internal class Op
        {
            public string Kind;
            public IHostedFragment Fragment;
            public int ContainerId;
            public string Tag;
            public List<IHostedFragment> Removed = new List<IHostedFragment>();
        }

        public FragmentEngine(Activity activity, IHostedFragment parent)
        {
            this.activity = activity;
            this.parent = parent;
        }

        public IHostedFragment FindByTag(string tag)
        {
            return added.LastOrDefault(f => f.State.Tag == tag);
        }

        /// <summary>Transactions run after the current UI work, as on Android.</summary>
        public void Commit(List<Op> ops, bool addToBackStack)
        {
            Host.Post(() =>
            {
                foreach (var op in ops)
                {
                    if (op.Kind == "remove")
                    {
                        Remove(op.Fragment, addToBackStack);
                        continue;
                    }
                    if (op.Kind == "replace")
                    {
                        op.Removed = added.Where(f => f.State.ContainerId == op.ContainerId && f != op.Fragment).ToList();
                        op.Removed.ForEach(f => Remove(f, addToBackStack));
                    }
                    Add(op.Fragment, op.ContainerId, op.Tag);
                }
                if (addToBackStack)
                {
                    backStack.Push(ops);
                }
            });
        }

        public void PopBackStack()
        {
            Host.Post(() => PopNow());
        }

        /// <summary>Undoes the last transaction put on the back stack; false when there is none.</summary>
        public bool PopNow()
        {
            if (backStack.Count == 0)
            {
                return false;
            }
            var ops = backStack.Pop();
            for (int i = ops.Count - 1; i >= 0; i--)
            {
                var op = ops[i];
                if (op.Kind == "remove")
                {
                    Add(op.Fragment, op.Fragment.State.ContainerId, op.Fragment.State.Tag);
                    continue;
                }
                Remove(op.Fragment, false);
                op.Removed.ForEach(f => Add(f, f.State.ContainerId, f.State.Tag));
            }
            return true;
        }

        ViewGroup Container(int id)
        {
            var root = parent != null ? parent.State.View : activity.ContentView;
            return root?.FindViewById<ViewGroup>(id) ?? throw new ArgumentException("No view found for id 0x" + id.ToString("x") + " (" + Host.ResourceName("Id", id) + ") for fragment");
        }

        void Add(IHostedFragment fragment, int containerId, string tag)
        {
            var state = fragment.State;
            if (state.Added)
            {
                return;
            }
            var container = Container(containerId);
            state.Activity = activity;
            state.Parent = parent;
            state.ContainerId = containerId;
            state.Tag = tag;
            state.Added = true;
            added.Add(fragment);
            if (!state.Created)
            {
                state.Created = true;
                fragment.Create();
            }
            state.View = fragment.CreateView(LayoutInflater.From(activity), container);
            if (state.View != null)
            {
                container.AddView(state.View);
            }
        }

        /// <summary>A fragment kept for the back stack loses only its view; otherwise it is destroyed.</summary>
        void Remove(IHostedFragment fragment, bool keep)
        {
            var state = fragment.State;
            if (!state.Added)
            {
                return;
            }
            added.Remove(fragment);
            state.Added = false;
            (state.View?.Parent as ViewGroup)?.RemoveView(state.View);
            state.View = null;
            state.Children = null;
            if (!keep)
            {
                state.Created = false;
                fragment.Destroy();
            }
        }
    }

    public class Fragment : Java.Lang.Object, IHostedFragment
    {
        readonly FragmentState state = new FragmentState();

        FragmentState IHostedFragment.State => state;

        void IHostedFragment.Create() => OnCreate(null);

        View IHostedFragment.CreateView(LayoutInflater inflater, ViewGroup container) => OnCreateView(inflater, container, null);

        void IHostedFragment.Destroy() => OnDestroy();

        public Activity Activity => state.Activity;

        public bool IsVisible => state.IsVisible;

        public View View => state.View;

        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentEngine engine)
        {
            Engine = engine;
        }

        internal FragmentEngine Engine { get; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(Engine);

        public Fragment FindFragmentByTag(string tag) => Engine.FindByTag(tag) as Fragment;

        public void PopBackStack() => Engine.PopBackStack();
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentEngine engine;
        readonly List<FragmentEngine.Op> ops = new List<FragmentEngine.Op>();
        bool addToBackStack;

        internal FragmentTransaction(FragmentEngine engine)
        {
            this.engine = engine;
        }

        FragmentTransaction Op(string kind, int containerViewId, Fragment fragment, string tag)
        {
            ops.Add(new FragmentEngine.Op { Kind = kind, ContainerId = containerViewId, Fragment = fragment, Tag = tag });
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op("add", containerViewId, fragment, tag);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Op("replace", containerViewId, fragment, tag);

        public FragmentTransaction Remove(Fragment fragment) => Op("remove", 0, fragment, null);

        public FragmentTransaction AddToBackStack(string name)
        {
            addToBackStack = true;
            return this;
        }

        public int Commit()
        {
            engine.Commit(ops, addToBackStack);
            // Always returns 0 here; Android returns the back stack entry's identifier when
            // AddToBackStack was called, and a negative number otherwise.
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();
    }
    #endregion

    #region Dialogs
    public class Dialog : Java.Lang.Object
    {
        internal Activity Owner;
        bool cancelable = true;

        public Dialog(Context context)
        {
            Context = context;
            Owner = Unwrap(context);
            Window = new Window(() => Root);
        }

        public Context Context { get; }

        public Window Window { get; }

        public bool IsShowing { get; private set; }

        public bool Cancelable => cancelable;

        /// <summary>The dialog's own views (title, message, custom view, buttons).</summary>
        public virtual View Root => null;

        static Activity Unwrap(Context context)
        {
            while (context is ContextThemeWrapper wrapper && !(context is Activity))
            {
                context = wrapper.BaseContext;
            }
            return context as Activity;
        }

        public void SetCancelable(bool flag)
        {
            cancelable = flag;
        }

        public virtual void Show()
        {
            if (!IsShowing)
            {
                IsShowing = true;
                lock (Host.Dialogs) { Host.Dialogs.Add(this); }
            }
        }

        public void Dismiss()
        {
            IsShowing = false;
            lock (Host.Dialogs) { Host.Dialogs.Remove(this); }
        }
    }

    public class AlertDialog : Dialog
    {
        readonly LinearLayout root;
        readonly Dictionary<int, (Button Button, EventHandler<DialogClickEventArgs> Handler)> buttons = new Dictionary<int, (Button, EventHandler<DialogClickEventArgs>)>();
        EventHandler<DialogClickEventArgs> itemsHandler;

        protected AlertDialog(Context context) : base(context)
        {
            root = new LinearLayout(context);
            TitleView = new TextView(context) { Id = Android.Content.Res.Resources.AlertTitleId };
            MessageView = new TextView(context);
            root.AddView(TitleView);
            root.AddView(MessageView);
            ListView = new ListView(context);
        }

        public override View Root => root;

        internal TextView TitleView { get; }

        internal TextView MessageView { get; }

        public string Title => TitleView.Text;

        public string Message => MessageView.Text;

        public string[] Items { get; private set; }

        public bool IsSingleChoice { get; private set; }

        public ListView ListView { get; }

        public Button GetButton(int whichButton)
        {
            return buttons.TryGetValue(whichButton, out var b) ? b.Button : null;
        }

        /// <summary>The buttons by which (DialogButtonType), with their text.</summary>
        public IEnumerable<KeyValuePair<int, string>> ButtonTexts => buttons.Select(b => new KeyValuePair<int, string>(b.Key, b.Value.Button.Text));

        internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            if (buttons.TryGetValue(which, out var old))
            {
                root.RemoveView(old.Button);
            }
            var button = new Button(Context) { Text = text };
            buttons[which] = (button, handler);
            root.AddView(button);
        }

        internal void SetItems(string[] items, int checkedItem, bool singleChoice, EventHandler<DialogClickEventArgs> handler)
        {
            Items = items;
            IsSingleChoice = singleChoice;
            ListView.CheckedItemPosition = singleChoice ? checkedItem : -1;
            itemsHandler = handler;
        }

        internal void SetView(View view)
        {
            root.AddView(view, 2);
        }

        /// <summary>
        /// A tap on a button: one with its own Click handler runs only that; otherwise the
        /// builder's handler runs and the dialog closes.
        /// </summary>
        public void PressButton(int which)
        {
            var b = buttons[which];
            if (!b.Button.PerformClick())
            {
                b.Handler?.Invoke(this, new DialogClickEventArgs(which));
                Dismiss();
            }
        }

        /// <summary>A tap on list item n: a single-choice list checks it, a plain list closes.</summary>
        public void ChooseItem(int n)
        {
            if (IsSingleChoice)
            {
                ListView.CheckedItemPosition = n;
                itemsHandler?.Invoke(this, new DialogClickEventArgs(n));
                return;
            }
            // The dialog closes here before the item handler runs; Android runs the handler first
            // and then dismisses a plain list dialog.
            Dismiss();
            itemsHandler?.Invoke(this, new DialogClickEventArgs(n));
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                dialog.TitleView.Text = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.MessageView.Text = message;
                return this;
            }

            public Builder SetMessage(int messageId)
            {
                return SetMessage(dialog.Context.GetString(messageId));
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetItems(items, -1, false, handler);
                return this;
            }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetItems(items, checkedItem, true, handler);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton((int)DialogButtonType.Positive, text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton((int)DialogButtonType.Negative, text, handler);
                return this;
            }

            public Builder SetView(View view)
            {
                dialog.SetView(view);
                return this;
            }

            /// <summary>
            /// Returns the same dialog on every call, and the setters change that dialog directly;
            /// Android's Builder creates a new AlertDialog on each Create.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var dialog = new ProgressDialog(context);
            dialog.TitleView.Text = title;
            dialog.MessageView.Text = message;
            dialog.Show();
            return dialog;
        }

        /// <summary>
        /// Does nothing here; Android's ProgressDialog uses the style to choose between a spinner
        /// and a horizontal bar.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style)
        {
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetView(DatePicker);
            // The button texts are fixed English words here; Android takes them from the system's
            // localized strings.
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) => callBack?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth)));
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }

        public DatePicker DatePicker { get; }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year;
                Month = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }
            public int Month { get; }
            public int DayOfMonth { get; }
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        public TimePickerDialog(Context context, int themeResId, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            // The theme and the 24-hour setting are ignored here; Android applies both to the
            // dialog and its picker.
            TimePicker = new TimePicker(context) { Hour = hourOfDay, Minute = minute };
            SetView(TimePicker);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) => callBack?.Invoke(this, new TimeSetEventArgs(TimePicker.Hour, TimePicker.Minute)));
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }

        public TimePicker TimePicker { get; }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }
    #endregion

    #region System services
    public enum AlarmType
    {
        RtcWakeup = 0
    }

    /// <summary>Keeps the pending alarms in Host.Alarms; setting one for the same PendingIntent replaces it.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        public const long IntervalDay = 86400000L;

        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            SetRepeating(type, triggerAtMillis, 0, operation);
        }

        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            lock (Host.Alarms)
            {
                Host.Alarms.RemoveAll(a => a.Operation == operation);
                Host.Alarms.Add(new Host.Alarm { Type = type, TriggerAtMillis = triggerAtMillis, IntervalMillis = intervalMillis, Operation = operation });
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (Host.Alarms) { Host.Alarms.RemoveAll(a => a.Operation == operation); }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000
    }

    /// <summary>
    /// Like Android's: asking again for the same kind, target class, action and request code
    /// gives the same PendingIntent (with the new extras under UpdateCurrent).
    /// </summary>
    public class PendingIntent : Java.Lang.Object
    {
        static readonly List<PendingIntent> all = new List<PendingIntent>();
        readonly bool broadcast;
        readonly int requestCode;

        PendingIntent(bool broadcast, int requestCode, Intent intent)
        {
            this.broadcast = broadcast;
            this.requestCode = requestCode;
            Intent = intent;
        }

        public Intent Intent { get; private set; }

        static PendingIntent Get(bool broadcast, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (all)
            {
                // A match compares only the kind, request code, component and action; Android's
                // intent comparison also compares the data, the type and the categories.
                var found = all.FirstOrDefault(p => p.broadcast == broadcast && p.requestCode == requestCode
                    && p.Intent.Component == intent.Component && p.Intent.Action == intent.Action);
                if (found == null)
                {
                    found = new PendingIntent(broadcast, requestCode, intent.Copy());
                    all.Add(found);
                }
                else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                {
                    found.Intent = intent.Copy();
                }
                return found;
            }
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(false, requestCode, intent, flags);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(true, requestCode, intent, flags);
        }

        /// <summary>Starts its activity or delivers its broadcast.</summary>
        public void Send()
        {
            if (broadcast)
                BroadcastReceiver.Deliver(Intent);
            else
                Activity.Launch(null, Intent, -1);
        }
    }

    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public Android.Net.Uri Sound { get; internal set; }
        public long When { get; internal set; }
        public int SmallIcon { get; internal set; }
    }

    public enum NotificationImportance
    {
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
        public Android.Net.Uri Sound { get; private set; }

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
            Sound = sound;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Channels)
            {
                // An id that already exists keeps its old channel unchanged here; Android updates
                // that channel's name and description from the new one.
                if (!Channels.ContainsKey(channel.Id))
                {
                    Channels[channel.Id] = channel;
                }
            }
        }
    }

    /// <summary>Reports the app's own task: its top activity, or none when no activity is open.</summary>
    public class ActivityManager : Java.Lang.Object
    {
        static ComponentName Top()
        {
            var top = Host.TopActivity;
            return top == null ? null : new ComponentName(top.PackageName, top.GetType().FullName);
        }

        public IList<RunningTaskInfo> GetRunningTasks(int maxNum)
        {
            var top = Top();
            return top == null ? new List<RunningTaskInfo>() : new List<RunningTaskInfo> { new RunningTaskInfo { TopActivity = top } };
        }

        public IList<AppTask> AppTasks
        {
            get
            {
                var top = Top();
                return top == null ? new List<AppTask>() : new List<AppTask> { new AppTask { TaskInfo = new RecentTaskInfo { TopActivity = top } } };
            }
        }

        public class RunningTaskInfo : Java.Lang.Object
        {
            public ComponentName TopActivity { get; internal set; }
        }

        public class RecentTaskInfo : Java.Lang.Object
        {
            public ComponentName TopActivity { get; internal set; }
        }

        public class AppTask : Java.Lang.Object
        {
            public RecentTaskInfo TaskInfo { get; internal set; }
        }
    }
    #endregion
}
