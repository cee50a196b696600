// Stand-in for the Android runtime around the app: the UI thread, the app's files and
// resources, and what the phone records (back stack, dialogs, toasts, notifications, alarms,
// intents started outside the app). The device (stubs/Device) reads and drives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Host
    {
        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<Intent> OutsideIntents = new List<Intent>();
        /// <summary>Intents for a result that no app class answers (camera, gallery): the device may answer them.</summary>
        public static readonly List<(Activity Activity, int RequestCode, Intent Intent)> OutsideRequests = new List<(Activity, int, Intent)>();
        public static readonly List<Notification> Notifications = new List<Notification>();
        public static readonly List<Alarm> Alarms = new List<Alarm>();
        public static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>The phone's network state, read by Plugin.Connectivity.</summary>
        public static bool IsNetworkConnected = true;

        /// <summary>Where the app's Resources/, Assets/ and manifest were copied by the build.</summary>
        public static string AppFolder = AppContext.BaseDirectory;

        public static string DataFolder => System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        public static Activity TopActivity
        {
            get { lock (Activities) { return Activities.LastOrDefault(); } }
        }

        public class Alarm
        {
            public AlarmType Type;
            public long TriggerAtMillis;
            public long IntervalMillis;
            public PendingIntent Operation;
        }

        /// <summary>Answers the n-th request that went outside the app, as the camera or gallery would.</summary>
        public static void AnswerOutsideRequest(int n, Result result, Intent data)
        {
            (Activity Activity, int RequestCode, Intent Intent) request;
            lock (OutsideRequests)
            {
                request = OutsideRequests[n];
                OutsideRequests.RemoveAt(n);
            }
            request.Activity.Answer(request.RequestCode, result, data);
        }

        #region UI thread
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread uiThread;
        static int pending;

        public static bool IsUiThread => Thread.CurrentThread == uiThread;

        /// <summary>True when no UI work is queued or running.</summary>
        public static bool IsIdle => Volatile.Read(ref pending) == 0;

        /// <summary>Runs the action on the UI thread after the work already queued.</summary>
        public static void Post(Action action)
        {
            lock (queue)
            {
                if (uiThread == null)
                {
                    uiThread = new Thread(Loop) { IsBackground = true, Name = "main" };
                    uiThread.Start();
                }
            }
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        /// <summary>Runs the action on the UI thread and waits for it; its exception is thrown here.</summary>
        public static void Run(Action action)
        {
            if (IsUiThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // The exception is recorded and the loop goes on. On Android, an uncaught
                    // exception on the main thread ends the app's process.
                    lock (Errors) { Errors.Add(e); }
                    Console.Error.WriteLine("UI thread: " + e);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Host.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Run(() => d(state));
            }
        }
        #endregion

        #region Resources
        static Dictionary<string, Dictionary<int, string>> names;
        static Dictionary<string, Dictionary<string, int>> ids;
        static Dictionary<string, string> strings;
        static Dictionary<string, string[]> arrays;
        static Dictionary<string, string> colors;

        /// <summary>The app's Resource class (Resource.designer.cs) gives each resource its id.</summary>
        static void LoadIds()
        {
            if (names != null)
            {
                return;
            }
            var n = new Dictionary<string, Dictionary<int, string>>();
            var i = new Dictionary<string, Dictionary<string, int>>();
            var resource = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a != typeof(Host).Assembly && !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
                .FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            if (resource != null)
            {
                foreach (var kind in resource.GetNestedTypes())
                {
                    var byId = n[kind.Name] = new Dictionary<int, string>();
                    var byName = i[kind.Name] = new Dictionary<string, int>();
                    foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        int value = (int)field.GetValue(null);
                        byId[value] = field.Name;
                        byName[field.Name] = value;
                    }
                }
            }
            ids = i;
            names = n;
        }

        /// <summary>The name of resource id of the kind ("Layout", "Id", "String"...), or null.</summary>
        public static string ResourceName(string kind, int id)
        {
            LoadIds();
            return names.TryGetValue(kind, out var map) && map.TryGetValue(id, out var name) ? name : null;
        }

        public static int ResourceId(string kind, string name)
        {
            LoadIds();
            return ids.TryGetValue(kind, out var map) && map.TryGetValue(name, out var id) ? id : 0;
        }

        static void LoadValues()
        {
            if (strings != null)
            {
                return;
            }
            var s = new Dictionary<string, string>();
            var a = new Dictionary<string, string[]>();
            var c = new Dictionary<string, string>();
            // Only the unqualified values folder is read, so folders such as values-de or
            // values-night are never used. Android picks them by the device's configuration.
            var folder = Path.Combine(AppFolder, "Resources", "values");
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, "*.xml"))
                {
                    foreach (var e in XDocument.Load(file).Root.Elements())
                    {
                        string name = (string)e.Attribute("name");
                        switch (e.Name.LocalName)
                        {
                            case "string": s[name] = Unescape(e.Value); break;
                            case "string-array": a[name] = e.Elements("item").Select(x => Unescape(x.Value)).ToArray(); break;
                            case "color": c[name] = e.Value.Trim(); break;
                        }
                    }
                }
            }
            a.Keys.ToList().ForEach(k => a[k] = a[k].Select(v => v.StartsWith("@string/") ? s[v.Substring(8)] : v).ToArray());
            colors = c;
            arrays = a;
            strings = s;
        }

        static string Unescape(string value)
        {
            return value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
        }

        public static string GetString(string name)
        {
            LoadValues();
            return strings.TryGetValue(name, out var value) ? value : throw new Android.Content.Res.Resources.NotFoundException("String resource " + name);
        }

        public static string[] GetStringArray(string name)
        {
            LoadValues();
            return arrays.TryGetValue(name, out var value) ? value : throw new Android.Content.Res.Resources.NotFoundException("Array resource " + name);
        }

        public static string GetColor(string name)
        {
            LoadValues();
            return colors.TryGetValue(name, out var value) ? value : throw new Android.Content.Res.Resources.NotFoundException("Color resource " + name);
        }

        /// <summary>"@string/x" gives that string's text; other text is taken as it is.</summary>
        public static string ResolveText(string value)
        {
            return value != null && value.StartsWith("@string/") ? GetString(value.Substring(8)) : value;
        }

        static XElement manifest;

        public static XElement Manifest
        {
            get
            {
                return manifest ??= XDocument.Load(Path.Combine(AppFolder, "Properties", "AndroidManifest.xml")).Root;
            }
        }
        #endregion
    }
}
