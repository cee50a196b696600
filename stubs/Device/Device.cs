// Stand-in for the phone that runs the app: the Android system's boot (data folder, the
// [Application] class, the launcher activity) and the user's hands (typed commands for taps,
// typing, dialogs, the camera and gallery, notifications, alarms, reboots and the network).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace NorlaTia.Device
{
    public partial class Device
    {
        /// <summary>A placeholder photo: a 160 x 120 grey baseline JPEG.</summary>
        static readonly byte[] Photo = Convert.FromHexString(
            "ffd8ffe000104a46494600010100000100010000ffdb004300100b0c0e0c0a100e0d0e1211101318281a181616183123251d283a333d3c3933383740485c4e40"
            + "4457453738506d51575f626768673e4d71797064785c656763ffc0000b08007800a001011100ffc40014000100000000000000000000000000000000ffc40014"
            + "100100000000000000000000000000000000ffda0008010100003f00" + new string('0', 150) + "ffd9");

        /// <summary>Each static field of the app and library with its value before the first boot.</summary>
        static Dictionary<FieldInfo, object> statics;

        Device()
        {
        }

        static Device()
        {
            DiagnosticListener.AllListeners.Subscribe(new NetworkWatch());
            // The app blocks pool threads while it waits (sqlite-net's locked connection, .Result);
            // with the two threads of a small machine an answer's continuation could wait seconds.
            ThreadPool.GetMinThreads(out int workers, out int ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 16), ports);
        }

        /// <summary>
        /// The app's HTTP calls in flight. The app reads its data folder when an answer comes, so a
        /// boot first lets the last app's calls end, as if its process were killed only then.
        /// </summary>
        sealed class NetworkWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            static readonly HashSet<object> requests = new HashSet<object>();
            static readonly Stopwatch sinceLast = Stopwatch.StartNew();

            public static void WaitForQuiet()
            {
                var clock = Stopwatch.StartNew();
                while (clock.Elapsed.TotalSeconds < 20)
                {
                    lock (requests)
                    {
                        if (requests.Count == 0 && sinceLast.ElapsedMilliseconds >= 500)
                            return;
                    }
                    Thread.Sleep(10);
                }
            }

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                object request = e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value);
                lock (requests)
                {
                    if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                        requests.Add(request);
                    else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                        requests.Remove(request);
                    sinceLast.Restart();
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }

        public static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0]
                : Environment.GetEnvironmentVariable("NORLATIA_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".norlatia-device");
            var device = Boot(folder);
            Console.Write(device.Do("screen"));
            while (true)
            {
                Console.Write("> ");
                string line = Console.ReadLine();
                if (line == null || line.Trim() == "quit")
                {
                    break;
                }
                if (Console.IsInputRedirected)
                {
                    Console.WriteLine(line);
                }
                if (line.Trim().Length > 0)
                {
                    Console.Write(device.Do(line));
                }
            }
            Console.WriteLine();
        }

        /// <summary>Boots a clean phone on the data folder and starts the app's launcher activity.</summary>
        public static Device Boot(string dataFolder)
        {
            // A killed process would cancel its calls, but here they are not cancelled. After 20
            // seconds WaitForQuiet gives up, and the boot goes on while those calls may still
            // complete.
            NetworkWatch.WaitForQuiet();
            // Since .NET 8, SpecialFolder.Personal is $HOME/Documents, and "" when that folder is missing.
            dataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(Path.Combine(dataFolder, "Documents"));
            // The phone's external storage (Environment.ExternalStorageDirectory) is mounted.
            Directory.CreateDirectory(Path.Combine(dataFolder, "Documents", "sdcard"));
            Environment.SetEnvironmentVariable("HOME", dataFolder);
            var app = Assembly.Load("NorlaTiaDroid");
            var library = Assembly.Load("NorlaTia");
            var device = new Device();
            device.Settle();
            Host.Run(() =>
            {
                ClearHost();
                ResetStatics(new[] { app, library });
            });
            var appType = Types(app).FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute), false))
                ?? throw new InvalidOperationException("The app has no [Application] class");
            var launcher = Types(app).FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>(false)?.MainLauncher == true);
            device.Run(() =>
            {
                var application = (Application)Activator.CreateInstance(appType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                application.OnCreate();
                if (launcher != null)
                {
                    application.StartActivity(new Intent(application, launcher));
                }
            });
            device.Settle();
            return device;
        }

        static void ClearHost()
        {
            var lists = new System.Collections.IList[] { Host.Activities, Host.Dialogs, Host.Toasts, Host.OutsideIntents, Host.OutsideRequests,
                Host.Notifications, Host.Alarms, Host.Receivers, Host.Errors };
            foreach (var list in lists)
            {
                lock (list) { list.Clear(); }
            }
            lock (NotificationManager.Channels) { NotificationManager.Channels.Clear(); }
            Host.IsNetworkConnected = true;
        }

        /// <summary>
        /// First boot: runs every static constructor and records the static fields that can be set.
        /// Later boots: puts those values back (stopping timers left running), as a new process would start.
        /// </summary>
        static void ResetStatics(IEnumerable<Assembly> assemblies)
        {
            if (statics == null)
            {
                statics = new Dictionary<FieldInfo, object>();
                foreach (var type in assemblies.SelectMany(Types).Where(t => !t.ContainsGenericParameters))
                {
                    try
                    {
                        RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Static constructor of " + type.FullName + " failed: " + (e.InnerException ?? e).Message);
                        continue;
                    }
                    // Readonly static fields are skipped, so on later boots they keep the object
                    // the first boot gave them, together with any state changed in it since. A
                    // fresh Android process would rebuild them.
                    var fields = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsLiteral && !f.IsInitOnly && !f.FieldType.IsPointer && !f.FieldType.IsByRefLike);
                    foreach (var field in fields)
                    {
                        statics[field] = field.GetValue(null);
                    }
                }
                return;
            }
            foreach (var entry in statics)
            {
                var value = entry.Key.GetValue(null);
                if (value != entry.Value)
                {
                    (value as System.Timers.Timer)?.Stop();
                    (value as System.Threading.Timer)?.Dispose();
                }
                entry.Key.SetValue(null, entry.Value);
            }
        }

        static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>Runs one command, waits for the UI to settle and returns what the phone shows.</summary>
        public string Do(string command)
        {
            var output = new StringBuilder();
            command = command.Trim();
            int space = command.IndexOf(' ');
            string verb = space < 0 ? command : command.Substring(0, space);
            string arg = space < 0 ? "" : command.Substring(space + 1).Trim();
            try
            {
                if (verb == "wait")
                {
                    Thread.Sleep(TimeSpan.FromSeconds(double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) && seconds >= 0
                        ? seconds : throw new DeviceException("not a number of seconds: \"" + arg + "\"")));
                }
                else
                {
                    Run(() => Execute(verb, arg, output));
                }
            }
            catch (DeviceException e)
            {
                output.AppendLine("! " + e.Message);
            }
            Settle();
            output.Append(Screen());
            MarkSeen();
            return output.ToString();
        }

        /// <summary>
        /// The reboot command only sends ACTION_BOOT_COMPLETED to the running app. A real Android
        /// reboot kills the process and drops every pending alarm and shown notification; here the
        /// process, its statics, Host.Alarms and Host.Notifications all survive.
        /// </summary>
        void Execute(string verb, string arg, StringBuilder output)
        {
            Action action = verb switch
            {
                "screen" or "quit" => () => { },
                "tap" => () => Tap(Target(arg)),
                "type" => () => Type(arg.Split(' ', 2)[0], arg.Contains(' ') ? arg.Split(' ', 2)[1] : ""),
                "check" or "uncheck" => () => (Target(arg) as CompoundButton ?? throw new DeviceException(arg + " is not checkable")).Checked = verb == "check",
                "choose" => () => Choose(Number(arg)),
                "button" => () => Press(arg),
                "date" => () => SetDate(When(arg, "yyyy-MM-dd")),
                "time" => () => SetTime(When(arg, "H:mm")),
                "back" => Back,
                "camera" => Camera,
                "gallery" => Gallery,
                "notifications" => () => List(Notifications, Describe, "notification(s)", output),
                "open-notification" => () => OpenNotification(Number(arg)),
                "alarms" => () => List(Alarms, Describe, "alarm(s)", output),
                "fire" => () => Fire(Number(arg)),
                "reboot" => () => (Application.Context ?? throw new DeviceException("the app is not running")).SendBroadcast(new Intent(Intent.ActionBootCompleted)),
                "offline" or "online" => () => Host.IsNetworkConnected = verb == "online",
                _ => throw new DeviceException("unknown command \"" + verb + "\"; commands: screen, tap, type, check, uncheck, choose, button, date, time, "
                    + "back, camera, gallery, notifications, open-notification, alarms, fire, reboot, offline, online, wait, quit")
            };
            action();
        }

        static int Number(string arg) => int.TryParse(arg, NumberStyles.None, CultureInfo.InvariantCulture, out int n) ? n : throw new DeviceException("not a number: \"" + arg + "\"");

        static DateTime When(string arg, string format) => DateTime.TryParseExact(arg, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)
            ? value : throw new DeviceException("expected " + format.ToLowerInvariant() + ": \"" + arg + "\"");

        static void List<T>(List<T> items, Func<T, int, string> describe, string what, StringBuilder output)
        {
            items.Select(describe).ToList().ForEach(line => output.AppendLine(line));
            output.AppendLine(items.Count + " " + what);
        }

        /// <summary>The view that a command names; the user can reach only shown views.</summary>
        View Target(string target)
        {
            var view = Lookup(target, true);
            return view.IsShown ? view : throw new DeviceException(target + " is not shown");
        }

        /// <summary>A tap: the view's click, else the nearest parent's that has one.</summary>
        static void Tap(View view)
        {
            for (var v = view; v != null; v = v.Parent)
            {
                if (v.PerformClick())
                {
                    return;
                }
            }
            throw new DeviceException("nothing happened: " + (view.IdName ?? view.GetType().Name) + " has no click handler");
        }

        void Type(string target, string text) => (Target(target) as TextView ?? throw new DeviceException(target + " takes no text")).Text = text;

        void Choose(int item)
        {
            var dialog = Alert();
            if (dialog.Items == null || item >= dialog.Items.Length)
            {
                throw new DeviceException("the dialog has no item " + item);
            }
            dialog.ChooseItem(item);
        }

        void Press(string button)
        {
            var which = button switch
            {
                "positive" => DialogButtonType.Positive,
                "negative" => DialogButtonType.Negative,
                _ => throw new DeviceException("button positive|negative")
            };
            var dialog = Alert();
            if (dialog.GetButton((int)which) == null)
            {
                throw new DeviceException("the dialog has no " + button + " button");
            }
            dialog.PressButton((int)which);
        }

        void SetDate(DateTime date) => Picker<DatePicker>("date").UpdateDate(date.Year, date.Month - 1, date.Day);

        void SetTime(DateTime time)
        {
            var picker = Picker<TimePicker>("time");
            picker.Hour = time.Hour;
            picker.Minute = time.Minute;
        }

        AlertDialog Alert() => OpenDialog as AlertDialog ?? throw new DeviceException("no dialog is open");

        T Picker<T>(string kind) where T : View
        {
            var root = OpenDialog?.Root ?? throw new DeviceException("no " + kind + " picker is open");
            return AllViews(root).OfType<T>().FirstOrDefault(v => v.IsShown) ?? throw new DeviceException("no " + kind + " picker is open");
        }

        void Back()
        {
            var dialog = OpenDialog;
            if (dialog != null)
            {
                // On a real phone, Back on a non-cancelable dialog is silently ignored. Here it is
                // reported as an error line, and the dialog stays open.
                if (!dialog.Cancelable)
                {
                    throw new DeviceException("the dialog can't be cancelled");
                }
                dialog.Dismiss();
                return;
            }
            (Host.TopActivity ?? throw new DeviceException("no activity is open")).OnBackPressed();
        }

        /// <summary>
        /// The latest camera request is answered at once, with no capture step. The fixed
        /// placeholder JPEG is written to the file named by EXTRA_OUTPUT, and the result is OK with
        /// no data Intent.
        /// </summary>
        void Camera()
        {
            int n = Request(i => i.Action == MediaStore.ActionImageCapture, "camera");
            var output = Host.OutsideRequests[n].Intent.Extras.GetValueOrDefault(MediaStore.ExtraOutput) as Android.Net.Uri;
            WritePhoto(output?.LocalFile ?? throw new DeviceException("the camera request names no output file"));
            Host.AnswerOutsideRequest(n, Result.Ok, null);
        }

        /// <summary>
        /// The pick is answered with a newly written copy of the placeholder JPEG under
        /// sdcard/DCIM/Camera, named by the current time. It is never a photo already on the
        /// device.
        /// </summary>
        void Gallery()
        {
            int n = Request(i => i.Action == Intent.ActionPick || (i.Extras.GetValueOrDefault(Intent.ExtraIntent) as Intent)?.Action == Intent.ActionPick, "gallery");
            string file = Path.Combine(Host.DataFolder, "sdcard", "DCIM", "Camera", "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff", CultureInfo.InvariantCulture) + ".jpg");
            WritePhoto(file);
            Host.AnswerOutsideRequest(n, Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(file))));
        }

        static void WritePhoto(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, Photo);
        }

        /// <summary>The index of the latest pending outside request that matches.</summary>
        static int Request(Func<Intent, bool> match, string kind)
        {
            lock (Host.OutsideRequests)
            {
                int n = Host.OutsideRequests.FindLastIndex(r => match(r.Intent));
                return n >= 0 ? n : throw new DeviceException("no " + kind + " request is pending");
            }
        }

        void OpenNotification(int n)
        {
            Notification notification;
            lock (Host.Notifications)
            {
                notification = n >= 0 && n < Host.Notifications.Count ? Host.Notifications[n] : throw new DeviceException("no notification " + n);
                if (notification.AutoCancel)
                {
                    Host.Notifications.RemoveAt(n);
                }
            }
            (notification.ContentIntent ?? throw new DeviceException("the notification has no content intent")).Send();
        }

        /// <summary>Delivers alarm n now; a repeating alarm stays, set for its next time.</summary>
        void Fire(int n)
        {
            Host.Alarm alarm;
            lock (Host.Alarms)
            {
                alarm = n >= 0 && n < Host.Alarms.Count ? Host.Alarms[n] : throw new DeviceException("no alarm " + n);
                if (alarm.IntervalMillis > 0)
                    alarm.TriggerAtMillis += alarm.IntervalMillis;
                else
                    Host.Alarms.RemoveAt(n);
            }
            alarm.Operation.Send();
        }

        /// <summary>Runs the action on the UI thread; an exception from the app is recorded as the UI thread's error.</summary>
        void Run(Action action)
        {
            try
            {
                Host.Run(action);
            }
            catch (Exception e) when (!(e is DeviceException))
            {
                lock (Host.Errors) { Host.Errors.Add(e); }
                Console.Error.WriteLine("UI thread: " + e);
            }
        }

        /// <summary>Waits until the UI thread has been idle for a short quiet spell (at most a few seconds).</summary>
        void Settle(double seconds = 5)
        {
            var clock = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                if (!Host.IsIdle)
                {
                    quiet.Restart();
                }
                else if (quiet.ElapsedMilliseconds >= 150)
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>Polls, letting the UI settle, until the condition holds (an exception counts as false) or time runs out.</summary>
        public bool WaitFor(Func<bool> condition, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                Settle(Math.Min(1, seconds));
                bool met = false;
                Host.Run(() =>
                {
                    try { met = condition(); }
                    catch (Exception) { met = false; }
                });
                if (met || clock.Elapsed.TotalSeconds >= seconds)
                {
                    return met;
                }
                Thread.Sleep(50);
            }
        }

        class DeviceException : Exception
        {
            public DeviceException(string message) : base(message)
            {
            }
        }
    }
}
