// Stand-in for the Android Support libraries that the app calls (V4 App/Content/View, V7
// App/Widget): support fragments, permissions, notifications, the file provider and
// RecyclerView.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object, IHostedFragment
    {
        readonly FragmentState state = new FragmentState();

        FragmentState IHostedFragment.State => state;

        void IHostedFragment.Create() => OnCreate(null);

        View IHostedFragment.CreateView(LayoutInflater inflater, ViewGroup container) => OnCreateView(inflater, container, null);

        void IHostedFragment.Destroy() => OnDestroy();

        public FragmentActivity Activity => (FragmentActivity)state.Activity;

        public Context Context => state.Activity;

        public Fragment ParentFragment => state.Parent as Fragment;

        public FragmentManager ChildFragmentManager => new FragmentManager(state.Children ??= new FragmentEngine(state.Activity, this));

        public bool IsVisible => state.IsVisible;

        public View View => state.View;

        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;

        public string GetString(int resId) => Resources.GetString(resId);

        public void StartActivity(Intent intent) => state.Activity.StartActivity(intent);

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
            // Always returns 0, whereas Android returns the back stack entry's identifier when
            // AddToBackStack was called and a negative number otherwise.
            return 0;
        }
    }

    public class FragmentActivity : Activity
    {
        FragmentManager supportFragmentManager;

        public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(new FragmentEngine(this, null));

        /// <summary>The back key pops the support fragments' back stack first.</summary>
        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.Engine.PopNow())
            {
                base.OnBackPressed();
            }
        }
    }

    /// <summary>Permissions are granted when asked, if the manifest declares them.</summary>
    public static class ActivityCompat
    {
        /// <summary>
        /// Always false in this stub. On Android it returns true when the user has already denied
        /// the permission without asking not to be asked again.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission)
        {
            return false;
        }

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var declared = Host.Manifest.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")).ToList();
            var results = permissions.Select(p => declared.Contains(p) ? Permission.Granted : Permission.Denied).ToArray();
            Host.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }

    /// <summary>A posted notification is kept in Host.Notifications (one per id).</summary>
    public class NotificationManagerCompat : Java.Lang.Object
    {
        static readonly NotificationManagerCompat instance = new NotificationManagerCompat();

        /// <summary>
        /// The context is ignored, and one shared instance is handed out for every call.
        /// </summary>
        public static NotificationManagerCompat From(Context context) => instance;

        public void Notify(int id, Notification notification)
        {
            notification.Id = id;
            lock (Host.Notifications)
            {
                Host.Notifications.RemoveAll(n => n.Id == id);
                Host.Notifications.Add(notification);
            }
        }
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            public string Text { get; private set; }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }

            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }

            public Builder SetContentText(string text) { notification.Text = text; return this; }

            /// <summary>
            /// The style is ignored, so a BigTextStyle's text never reaches the built Notification.
            /// Android shows that longer text when the notification is expanded.
            /// </summary>
            public Builder SetStyle(Style style) => this;

            public Builder SetWhen(long when) { notification.When = when; return this; }

            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }

            public Builder SetSound(Android.Net.Uri sound) { notification.Sound = sound; return this; }

            public Notification Build() => notification;
        }
    }
}

namespace Android.Support.V4.Content
{
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>A content uri for the file; the authority must be a provider's in the manifest.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            // Only the authority is checked here; the provider's paths meta-data is never read, so
            // any file gets a uri. Android's FileProvider throws IllegalArgumentException for a
            // file outside its configured roots.
            bool declared = Host.Manifest.Descendants("provider").Any(p => ((string)p.Attribute(android + "authorities") ?? "").Split(';').Contains(authority));
            if (!declared)
            {
                throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            }
            return Android.Net.Uri.ForFile("content://" + authority + "/files/" + Uri.EscapeDataString(file.Path), file.AbsolutePath);
        }
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        public abstract int Count { get; }

        public virtual int GetItemPosition(Java.Lang.Object @object)
        {
            return PositionUnchanged;
        }
    }

    public class ViewPager : ViewGroup
    {
        public ViewPager(Context context) : base(context)
        {
        }
    }

    public class PagerTabStrip : ViewGroup
    {
        public PagerTabStrip(Context context) : base(context)
        {
        }
    }
}

namespace Android.Support.V4.App
{
    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        /// <summary>
        /// The fragment manager argument is ignored.
        /// </summary>
        protected FragmentPagerAdapter(FragmentManager fm)
        {
        }

        public abstract Fragment GetItem(int position);
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
    }
}

namespace Android.Support.V7.Widget
{
    /// <summary>Binds every position of its adapter when the adapter is set and on NotifyDataSetChanged, so all rows are in the view tree.</summary>
    public class RecyclerView : ViewGroup
    {
        Adapter adapter;

        public RecyclerView(Context context) : base(context)
        {
        }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.Views.Remove(this);
            this.adapter = adapter;
            adapter?.Views.Add(this);
            Bind();
        }

        /// <summary>Nothing to keep: every row is bound and listed in order whatever the layout.</summary>
        public void SetLayoutManager(LayoutManager layout)
        {
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        void Bind()
        {
            RemoveAllViews();
            for (int position = 0; adapter != null && position < adapter.ItemCount; position++)
            {
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(position));
                holder.LayoutPosition = position;
                adapter.OnBindViewHolder(holder, position);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Views = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public virtual int GetItemViewType(int position)
            {
                return 0;
            }

            public void NotifyDataSetChanged()
            {
                Views.ToList().ForEach(v => v.Bind());
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }

            public int LayoutPosition { get; internal set; } = -1;
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }
    }
}
