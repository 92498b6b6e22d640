// Stand-in for the phone: the host side of the Android stand-in. It runs the app's components on one
// UI thread (the looper), keeps what the app hands to the system (intents, notifications, widget views,
// permission requests, choosers, date pickers) and the device's state (network, location, data folder).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;

namespace StandIn
{
    public static class Phone
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread uiThread;
        static int busy;

        public static Assembly AppAssembly;
        public static string DataDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mydaltenia-device");
        public static bool NetworkOn = true;
        public static double? Latitude, Longitude;
        public static Activity Current;
        public static readonly List<Intent> Handed = new List<Intent>();
        public static readonly List<Notification> Notifications = new List<Notification>();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<string> Log = new List<string>();
        public static readonly HashSet<string> Granted = new HashSet<string>();
        public static (Activity activity, int code, string[] permissions)? PermissionRequest;
        public static (Activity activity, int code)? Chooser;
        public static object DatePicker;
        public static object Showcase;
        public static Android.Widget.RemoteViews Widget;
        public static bool Closed;

        public static bool IsUiThread => Thread.CurrentThread == uiThread;

        public static void Start(Assembly app)
        {
            AppAssembly = app;
            System.IO.Directory.CreateDirectory(DataDir);
            uiThread = new Thread(() =>
            {
                foreach (var a in queue.GetConsumingEnumerable())
                {
                    // A crash is only added to Log, and the loop goes on with the next queued
                    // action, whereas on Android an uncaught exception on the main thread ends the
                    // app.
                    try { a(); }
                    catch (Exception e) { Log.Add("crash: " + e); }
                    finally { Interlocked.Decrement(ref busy); }
                }
            }) { IsBackground = true, Name = "main" };
            uiThread.Start();
        }

        public static void Post(Action a)
        {
            Interlocked.Increment(ref busy);
            queue.Add(a);
        }

        public static void PostDelayed(Action a, long ms)
        {
            if (ms <= 0) { Post(a); return; }
            var t = new Timer(_ => Post(a), null, ms, Timeout.Infinite);
            lock (timers) timers.Add(t);
        }
        static readonly List<Timer> timers = new List<Timer>();

        /// <summary>Runs a on the UI thread and waits for it.</summary>
        public static T Ui<T>(Func<T> f)
        {
            if (IsUiThread) return f();
            T r = default;
            Exception err = null;
            using var done = new ManualResetEventSlim();
            Post(() => { try { r = f(); } catch (Exception e) { err = e; } finally { done.Set(); } });
            done.Wait();
            if (err != null) throw err;
            return r;
        }
        public static void Ui(Action a) => Ui<object>(() => { a(); return null; });

        /// <summary>The app's components, found through their attributes as the manifest lists them.</summary>
        public static IEnumerable<Type> Components<TAttr>() where TAttr : Attribute =>
            AppAssembly.GetTypes().Where(t => t.GetCustomAttribute<TAttr>() != null);

        public static Type Launcher =>
            Components<ActivityAttribute>().First(t => t.GetCustomAttribute<ActivityAttribute>().MainLauncher);

        /// <summary>Starts an activity of the app and runs its lifecycle on the UI thread.</summary>
        public static void Launch(Type type, Intent intent)
        {
            Post(() =>
            {
                var old = Current;
                var a = (Activity)System.Activator.CreateInstance(type);
                a.Intent = intent ?? new Intent(Intent.ActionMain);
                a.Attach();
                Current = a;
                Closed = false;
                old?.Pause();
                a.Create();
            });
        }

        /// <summary>Hands an intent to the system: the app's own components run, an implicit intent goes to the
        /// activity whose declared filter takes its action and scheme, anything else is recorded.</summary>
        public static void Dispatch(Context from, Intent intent)
        {
            if (intent.ComponentType != null && typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                Launch(intent.ComponentType, intent);
                return;
            }
            // Only the filter's actions and data scheme are compared here; Android also matches
            // the intent's categories, MIME type and host against the filter.
            var declared = Components<ActivityAttribute>().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>()
                .Any(f => f.Actions.Contains(intent.Action) && f.DataScheme == intent.Data?.Scheme));
            if (declared != null)
            {
                Launch(declared, intent);
                return;
            }
            // An implicit intent that no declared filter takes is just recorded in Handed, while
            // Android passes it to another app that can take it or throws
            // ActivityNotFoundException when none can.
            lock (Handed) Handed.Add(intent);
        }

        public static void Broadcast(Context from, Intent intent)
        {
            foreach (var t in Components<BroadcastReceiverAttribute>())
            {
                var filters = t.GetCustomAttributes<IntentFilterAttribute>();
                if (!filters.Any(f => f.Actions.Contains(intent.Action))) continue;
                var r = (BroadcastReceiver)System.Activator.CreateInstance(t);
                Post(() => r.OnReceive(Application.Context, intent));
            }
        }

        public static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        public static void StartService(Intent intent)
        {
            var t = intent.ComponentType;
            if (t == null) return;
            Post(() =>
            {
                Service s;
                lock (Services)
                {
                    if (!Services.TryGetValue(t, out s))
                    {
                        s = (Service)System.Activator.CreateInstance(t);
                        Services[t] = s;
                        s.OnCreate();
                    }
                }
                // The start id is always 1 here, whereas Android gives each start request to the
                // same service a new start id.
                s.OnStartCommand(intent, Android.App.StartCommandFlags.None, 1);
            });
        }

        /// <summary>True when the UI thread has nothing queued or running.</summary>
        public static bool Idle => Volatile.Read(ref busy) == 0;

        /// <summary>The name of a resource constant of the app (Resource.Id, Resource.Layout, ...).</summary>
        public static string ResourceName(string kind, int value)
        {
            var f = ResourceFields(kind).FirstOrDefault(x => (int)x.GetValue(null) == value);
            return f?.Name;
        }
        public static int ResourceId(string kind, string name)
        {
            var f = ResourceFields(kind).FirstOrDefault(x => x.Name == name);
            return f == null ? 0 : (int)f.GetValue(null);
        }
        static readonly Dictionary<string, FieldInfo[]> fields = new Dictionary<string, FieldInfo[]>();
        static FieldInfo[] ResourceFields(string kind)
        {
            lock (fields)
            {
                if (!fields.TryGetValue(kind, out var f))
                {
                    var t = AppAssembly.GetTypes().FirstOrDefault(x => x.Name == kind && x.DeclaringType?.Name == "Resource");
                    f = t == null ? new FieldInfo[0] : t.GetFields(BindingFlags.Public | BindingFlags.Static);
                    fields[kind] = f;
                }
                return f;
            }
        }

        /// <summary>An embedded resource of the app whose name ends with the given path (e.g. "layout.body.axml").</summary>
        public static System.IO.Stream AppResource(string suffix)
        {
            var names = AppAssembly.GetManifestResourceNames();
            var n = names.FirstOrDefault(x => x.EndsWith("." + suffix, StringComparison.Ordinal))
                ?? names.FirstOrDefault(x => x.EndsWith("." + suffix, StringComparison.OrdinalIgnoreCase));
            return n == null ? null : AppAssembly.GetManifestResourceStream(n);
        }
    }
}
