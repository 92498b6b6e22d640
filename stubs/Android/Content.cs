// Stand-in for the phone: Android.Content (contexts, intents, receivers, the package's manifest).
using System;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string LocationService = "location";
        public const string InputMethodService = "input_method";
        public const string TelephonyService = "phone";
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string LayoutInflaterService = "layout_inflater";

        public virtual string PackageName => PackageManager.Manifest.Attribute("package")?.Value;
        public virtual PackageManager PackageManager { get; } = new PackageManager();
        public virtual Resources Resources { get; } = new Resources();
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual Java.IO.File FilesDir => new Java.IO.File(System.IO.Path.Combine(Phone.DataDir, "files"));
        public virtual Context ApplicationContext => Android.App.Application.Context;

        /// <summary>
        /// Each call builds a new object here. The connectivity and wifi names declared above give
        /// null, whereas Android returns managers for them.
        /// </summary>
        public virtual object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService: return new Android.App.NotificationManager();
                case LocationService: return new Android.Locations.LocationManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case TelephonyService: return new Android.Telephony.TelephonyManager();
                case LayoutInflaterService: return new Android.Views.LayoutInflater(this);
            }
            return null;
        }

        public virtual void StartActivity(Intent intent) => Phone.Dispatch(this, intent);
        public virtual void SendBroadcast(Intent intent) => Phone.Broadcast(this, intent);
        public virtual ComponentName StartService(Intent intent)
        {
            Phone.StartService(intent);
            return intent.Component;
        }
    }

    public class ContextWrapper : Context
    {
        protected virtual void AttachBaseContext(Context @base) { }
        internal void AttachBase() => AttachBaseContext(this);
    }

    public class ComponentName : Java.Lang.Object
    {
        public string ClassName { get; }
        public Type Type { get; }
        public ComponentName(Context context, string className) { ClassName = className; }
        public ComponentName(Context context, Type type) { ClassName = type.FullName; Type = type; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public Type ComponentType { get; private set; }
        public ComponentName Component { get; private set; }
        public System.Collections.Generic.Dictionary<string, object> Extras { get; } = new System.Collections.Generic.Dictionary<string, object>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type)
        {
            ComponentType = type;
            Component = new ComponentName(context, type);
        }

        public Intent SetData(Android.Net.Uri uri) { Data = uri; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetDataAndType(Android.Net.Uri uri, string type) { Data = uri; Type = type; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Extras[name] = value; return this; }
        /// <summary>
        /// Both flag setters drop the flags here, while Android stores them on the intent.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) { return this; }
        public Intent SetFlags(ActivityFlags flags) { return this; }
        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;

        public static Intent CreateChooser(Intent target, string title)
        {
            var i = new Intent(ActionChooser);
            i.Extras[ExtraIntent] = target;
            i.Extras[ExtraTitle] = title;
            return i;
        }

        public override string ToString() =>
            (Action ?? "") + (Data != null ? " " + Data : "") + (Type != null ? " type=" + Type : "") +
            string.Concat(Extras.Select(e => " " + e.Key + "=" + e.Value));
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x04000000, SingleTop = 0x20000000, ClearTask = 0x8000 }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// This opens the URI's path as a local file, whereas Android resolves content URIs through
        /// their provider.
        /// </summary>
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => System.IO.File.OpenRead(uri.Path);
    }

    public interface IDialogInterface { }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        static XElement manifest;
        internal static XElement Manifest
        {
            get
            {
                if (manifest == null)
                    using (var s = Phone.AppResource("AndroidManifest.xml"))
                        manifest = XElement.Load(s);
                return manifest;
            }
        }
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

        /// <summary>
        /// The package name is not looked up here: the app's own manifest is read whatever name is
        /// passed. Android instead throws for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo
        {
            PackageName = packageName,
            VersionCode = int.Parse(Manifest.Attribute(A + "versionCode").Value),
            VersionName = Manifest.Attribute(A + "versionName").Value,
        };
    }

    public enum PackageInfoFlags { None = 0 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName;
        public int VersionCode;
        public string VersionName;
    }

    public enum Permission { Granted = 0, Denied = -1 }

    [Flags]
    public enum ConfigChanges { KeyboardHidden = 0x20, Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        /// <summary>
        /// Both methods always return 0 here, while Android looks the resource up by name or id.
        /// </summary>
        public int GetIdentifier(string name, string type, string package) => 0;
        public int GetDimensionPixelSize(int id) => 0;
        public string[] GetStringArray(int id) => Android.Views.LayoutInflater.StringArray(id);
    }
}
