// Stand-in for Mono.Android's Android.Views: views and view groups, their click events, and
// layout inflation from the app's Resources/layout/<name>.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Center = 17
    }

    [Flags]
    public enum SoftInput
    {
        StateHidden = 2,
        StateAlwaysHidden = 3,
        AdjustResize = 16
    }

    [Flags]
    public enum WindowManagerFlags
    {
        TranslucentStatus = 0x4000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper()
        {
        }

        public ContextThemeWrapper(Context context, int themeResId)
        {
            BaseContext = context;
        }

        public Context BaseContext { get; }
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        static readonly IBinder windowToken = new Binder();
        IOnClickListener clickListener;

        public View(Context context)
        {
            Context = context;
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public Context Context { get; }

        public int Id { get; set; } = NoId;

        public ViewStates Visibility { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public float Alpha { get; set; } = 1;

        public ViewGroup Parent { get; internal set; }

        public int BackgroundResource { get; private set; }

        public bool DrawingCacheEnabled { get; set; }

        /// <summary>
        /// Every view returns the same Binder here, attached to a window or not. Android returns
        /// null for a view that is not attached to a window.
        /// </summary>
        public IBinder WindowToken => windowToken;

        public View RootView => Parent == null ? this : Parent.RootView;

        /// <summary>The view's id name from the app's resources, or null.</summary>
        public string IdName => Id == NoId ? null : Host.ResourceName("Id", Id);

        /// <summary>Whether the view and all its parents are visible.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

        /// <summary>A picture of the view at the size of the screen (no pixels are drawn).</summary>
        public Bitmap DrawingCache
        {
            get
            {
                var metrics = Context.Resources.DisplayMetrics;
                return DrawingCacheEnabled ? Bitmap.CreateBitmap(metrics.WidthPixels, metrics.HeightPixels, Bitmap.Config.Argb8888) : null;
            }
        }

        public event EventHandler Click;

        public void SetOnClickListener(IOnClickListener l)
        {
            clickListener = l;
        }

        /// <summary>Runs the view's click handlers; false when it has none.</summary>
        public bool PerformClick()
        {
            bool handled = false;
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
                handled = true;
            }
            if (clickListener != null)
            {
                clickListener.OnClick(this);
                handled = true;
            }
            return handled;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Find(id) as T;
        }

        internal virtual View Find(int id)
        {
            return Id == id ? this : null;
        }

        public void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
        }

        public Drawable Background { get; set; }

        public Color BackgroundColor { get; private set; }

        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }

        public bool RequestFocus()
        {
            return IsShown;
        }

        public void RefreshDrawableState()
        {
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public IReadOnlyList<View> Children => children;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        public void AddView(View child)
        {
            AddView(child, -1);
        }

        public void AddView(View child, int index)
        {
            if (child.Parent != null)
            {
                // Android throws Java.Lang.IllegalStateException here; the stub throws
                // InvalidOperationException with the same message, so a catch for the Java type
                // won't see it.
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.Parent = this;
            children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
        }

        public void RemoveView(View view)
        {
            if (children.Remove(view))
            {
                view.Parent = null;
            }
        }

        public void RemoveAllViews()
        {
            children.ForEach(c => c.Parent = null);
            children.Clear();
        }

        internal override View Find(int id)
        {
            return base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
        }
    }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Builds views from a layout file: the tag names the view class (a dotted Java name maps to
    /// the stand-in's namespace), and android:id, text, hint, visibility, src and checked are read.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string name = Host.ResourceName("Layout", resource) ?? throw new Android.Content.Res.Resources.NotFoundException("Layout resource 0x" + resource.ToString("x8"));
            var view = Build(XDocument.Load(Path.Combine(Host.AppFolder, "Resources", "layout", name + ".xml")).Root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View Build(XElement element)
        {
            string tag = element.Name.LocalName;
            string typeName = tag.Contains('.')
                ? string.Join(".", tag.Split('.').Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1)))
                : new[] { "Android.Widget.", "Android.Views." }.Select(ns => ns + tag).FirstOrDefault(n => typeof(View).Assembly.GetType(n) != null);
            var type = typeName == null ? null : typeof(View).Assembly.GetType(typeName);
            if (type == null || !typeof(View).IsAssignableFrom(type))
            {
                throw new InflateException("Error inflating class " + tag);
            }
            var view = (View)Activator.CreateInstance(type, context);
            foreach (var attribute in element.Attributes().Where(a => a.Name.Namespace == android))
            {
                string value = attribute.Value;
                switch (attribute.Name.LocalName)
                {
                    case "id":
                        view.Id = Host.ResourceId("Id", value.Substring(value.IndexOf('/') + 1));
                        break;
                    case "text":
                        if (view is TextView textView) textView.Text = Host.ResolveText(value);
                        break;
                    case "hint":
                        if (view is TextView hintView) hintView.Hint = Host.ResolveText(value);
                        break;
                    case "visibility":
                        view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), value, true);
                        break;
                    case "src":
                        if (view is ImageView image) image.SetImageResource(Host.ResourceId("Drawable", value.Substring(value.IndexOf('/') + 1)));
                        break;
                    case "checked":
                        if (view is CompoundButton button) button.Checked = value == "true";
                        break;
                }
            }
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.AddView(Build(child));
                }
            }
            return view;
        }
    }

    public class Window : Java.Lang.Object
    {
        readonly Func<View> root;

        internal Window(Func<View> root)
        {
            this.root = root;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return root()?.FindViewById<T>(id);
        }

        /// <summary>
        /// The window flags and the status bar colour are ignored here, so these calls change
        /// nothing that can be read back.
        /// </summary>
        public void ClearFlags(WindowManagerFlags flags)
        {
        }

        public void AddFlags(WindowManagerFlags flags)
        {
        }

        public void SetStatusBarColor(Color color)
        {
        }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    /// <summary>The phone has no soft keyboard to hide.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            return false;
        }
    }
}
