// Stand-in for Mono.Android's Android.Content namespaces: contexts, intents, broadcasts,
// shared preferences (one JSON file per name in the app's data folder), resources, assets and
// the package manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        static readonly Dictionary<string, object> services = new Dictionary<string, object>();

        public virtual Resources Resources => Resources.Instance;

        public AssetManager Assets => AssetManager.Instance;

        public Context ApplicationContext => Application.Context;

        public string PackageName => (string)Host.Manifest.Attribute("package");

        public PackageManager PackageManager => PackageManager.Instance;

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        /// <summary>
        /// The mode argument is ignored here. Each name maps to one shared instance backed by a
        /// JSON file, whatever mode is passed.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferences.Open(name);
        }

        public object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    service = services[name] = name switch
                    {
                        ActivityService => new ActivityManager(),
                        AlarmService => new AlarmManager(),
                        NotificationService => new NotificationManager(),
                        InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        _ => null
                    };
                }
                return service;
            }
        }

        /// <summary>Starts the activity named by the intent, after the current UI work, as Android does.</summary>
        public virtual void StartActivity(Intent intent)
        {
            Activity.Launch(this as Activity, intent, -1);
        }

        public void SendBroadcast(Intent intent)
        {
            BroadcastReceiver.Deliver(intent);
        }

        /// <summary>
        /// This always returns null, whereas Android returns the latest matching sticky broadcast
        /// if there is one. Code that reads a sticky intent from this return value gets nothing
        /// here.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Host.Receivers) { Host.Receivers.Add((receiver, filter, this)); }
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Host.Receivers)
            {
                if (Host.Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    throw new ArgumentException("Receiver not registered: " + receiver);
                }
            }
        }
    }

    public class ContextWrapper : Context
    {
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public enum TrimMemory
    {
        UiHidden = 20
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        ClearTask = 0x8000
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// packageContext is ignored, and the component is stored as the class itself rather than
        /// as a ComponentName built from the context's package, as Android's Intent does.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        /// <summary>The app class that the intent names, or null for an intent outside the app.</summary>
        public Type Component { get; private set; }

        public string Action { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public IReadOnlyDictionary<string, object> Extras => extras;

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }

        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }

        public Intent PutExtra(string name, bool value) { extras[name] = value; return this; }

        public Intent PutExtra(string name, Android.OS.IParcelable value) { extras[name] = value; return this; }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return extras.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;
        }

        public Intent SetType(string type) { Type = type; return this; }

        public Intent SetAction(string action) { Action = action; return this; }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.extras[ExtraIntent] = target;
            chooser.extras[ExtraTitle] = title;
            return chooser;
        }

        internal Intent Copy()
        {
            var copy = (Intent)MemberwiseClone();
            foreach (var extra in extras)
            {
                copy.extras[extra.Key] = extra.Value;
            }
            return copy;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Component != null) parts.Add(Component.Name);
            if (Action != null) parts.Add(Action);
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add(Type);
            parts.AddRange(extras.Select(e => e.Key + "=" + e.Value));
            return string.Join(" ", parts);
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public const int SystemLowPriority = -1000;

        public IntentFilter(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        /// <summary>
        /// An intent naming a receiver class goes to a new one of it; else to the receivers
        /// registered for its action and the [BroadcastReceiver] classes whose [IntentFilter]
        /// names it. Receivers run on the UI thread.
        /// </summary>
        internal static void Deliver(Intent intent)
        {
            intent = intent.Copy();
            Host.Post(() =>
            {
                var context = Application.Context;
                if (intent.Component != null)
                {
                    Create(intent.Component)?.OnReceive(context, intent);
                    return;
                }
                List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> registered;
                lock (Host.Receivers) { registered = Host.Receivers.Where(r => r.Filter.Action == intent.Action).ToList(); }
                foreach (var r in registered)
                {
                    r.Receiver.OnReceive(r.Context, intent);
                }
                // Manifest receivers get implicit broadcasts here for any action. Current Android
                // delivers most implicit broadcasts only to receivers registered at run time.
                foreach (var type in ManifestReceivers(intent.Action))
                {
                    Create(type).OnReceive(context, intent);
                }
            });
        }

        static BroadcastReceiver Create(Type type)
        {
            if (!type.IsDefined(typeof(BroadcastReceiverAttribute), false))
            {
                Console.Error.WriteLine("Broadcast not delivered: " + type.FullName + " is not a [BroadcastReceiver]");
                return null;
            }
            return (BroadcastReceiver)Activator.CreateInstance(type);
        }

        static IEnumerable<Type> ManifestReceivers(string action)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == typeof(Host).Assembly.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsDefined(typeof(BroadcastReceiverAttribute), false)
                    && t.GetCustomAttributes<IntentFilterAttribute>(false).Any(f => f.Actions.Contains(action)));
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        bool Commit();
    }

    /// <summary>One JSON file per name under shared_prefs/ in the app's data folder.</summary>
    class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string file;
        readonly Dictionary<string, JsonElement> values;

        SharedPreferences(string file)
        {
            this.file = file;
            values = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
                : new Dictionary<string, JsonElement>();
        }

        public static SharedPreferences Open(string name)
        {
            string file = Path.Combine(Host.DataFolder, "shared_prefs", name + ".json");
            lock (open)
            {
                if (!open.TryGetValue(file, out var prefs))
                {
                    prefs = open[file] = new SharedPreferences(file);
                }
                return prefs;
            }
        }

        bool TryGet(string key, out JsonElement value)
        {
            lock (values) { return values.TryGetValue(key, out value); }
        }

        /// <summary>
        /// A stored value of another type makes JsonElement throw InvalidOperationException here,
        /// where Android's getters throw ClassCastException.
        /// </summary>
        public string GetString(string key, string defValue) => TryGet(key, out var v) ? v.GetString() : defValue;

        public int GetInt(string key, int defValue) => TryGet(key, out var v) ? v.GetInt32() : defValue;

        public bool GetBoolean(string key, bool defValue) => TryGet(key, out var v) ? v.GetBoolean() : defValue;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();

            public Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }

            public ISharedPreferencesEditor PutInt(string key, int value) { changes[key] = value; return this; }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) { changes[key] = value; return this; }

            /// <summary>A null value removes the key, as on Android.</summary>
            public bool Commit()
            {
                lock (prefs.values)
                {
                    foreach (var change in changes)
                    {
                        if (change.Value == null)
                            prefs.values.Remove(change.Key);
                        else
                            prefs.values[change.Key] = JsonSerializer.SerializeToElement(change.Value);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.file));
                    File.WriteAllText(prefs.file, JsonSerializer.Serialize(prefs.values));
                }
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Granted = 0,
        Denied = -1
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>
        /// packageName and flags are ignored, and the manifest's version name is always returned.
        /// Android throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            return new PackageInfo { VersionName = (string)Host.Manifest.Attribute(android + "versionName") };
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>Reads the files under the app's Assets/ folder.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        static string Full(string path) => Path.Combine(Host.AppFolder, "Assets", path);

        public string[] List(string path)
        {
            string folder = Full(path);
            if (!Directory.Exists(folder))
            {
                return new string[0];
            }
            return Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public Stream Open(string fileName)
        {
            string file = Full(fileName);
            if (!File.Exists(file))
            {
                // This throws System.IO.FileNotFoundException rather than the
                // Java.IO.FileNotFoundException that Android's AssetManager raises, so a catch
                // written for the Java type misses it.
                throw new FileNotFoundException(fileName);
            }
            return File.OpenRead(file);
        }
    }

    /// <summary>The app's resources: names from its Resource class, values from Resources/values/*.xml.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        /// <summary>Id given to the framework's dialog title view (android:id/alertTitle).</summary>
        public const int AlertTitleId = 0x01020016;

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        static string Name(string kind, int id)
        {
            return Host.ResourceName(kind, id) ?? throw new NotFoundException(kind + " resource 0x" + id.ToString("x8"));
        }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string GetString(int id)
        {
            return Host.GetString(Name("String", id));
        }

        public string[] GetStringArray(int id)
        {
            return Host.GetStringArray(Name("Array", id));
        }

        public Android.Graphics.Color GetColor(int id)
        {
            return Android.Graphics.Color.ParseColor(Host.GetColor(Name("Color", id)));
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // In the framework package only alertTitle of type id resolves here, and any other
            // name gives 0. Android resolves every public framework resource.
            if (defPackage == "android")
            {
                return name == "alertTitle" && defType == "id" ? AlertTitleId : 0;
            }
            return Host.ResourceId(char.ToUpperInvariant(defType[0]) + defType.Substring(1), name);
        }
    }
}
