// Stand-in for the phone: small Android namespaces (text, util, location, permissions, settings, media, web, widgets' manager).
using System;
using System.Collections.Generic;
using Android.Content;
using StandIn;

namespace Android
{
    public static class Resource
    {
        public static class Layout { public const int SimpleSpinnerItem = 17367048; }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }
        public IEnumerable<char> Text { get; }
    }

    [Flags]
    public enum InputTypes { ClassText = 1, ClassNumber = 2, ClassPhone = 3, TextVariationEmailAddress = 32, TextVariationPassword = 128 }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density = 2f;
        public int WidthPixels = 1080, HeightPixels = 1920;
    }

    public static class Log
    {
        /// <summary>
        /// Goes to Phone.Log rather than logcat and returns 0, and Error logs just as Debug does.
        /// </summary>
        public static int Debug(string tag, string msg) { lock (Phone.Log) Phone.Log.Add(tag + ": " + msg); return 0; }
        public static int Error(string tag, string msg) => Debug(tag, msg);
    }
}

namespace Android.Locations
{
    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
    }

    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }
    public enum Accuracy { Fine = 1, Coarse = 2 }
    public class Criteria : Java.Lang.Object { public Accuracy Accuracy { get; set; } }

    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>Gives the device's location (the device's `location LAT LNG`) once the location permission is granted.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        static readonly List<ILocationListener> listeners = new List<ILocationListener>();

        static void Check()
        {
            if (!Phone.Granted.Contains(Android.Manifest.Permission.AccessFineLocation))
                throw new Java.Lang.SecurityException("location permission not granted");
        }

        /// <summary>
        /// The criteria and enabledOnly are ignored, so both providers are always listed.
        /// </summary>
        public IList<string> GetProviders(Criteria c, bool enabledOnly) => new List<string> { GpsProvider, NetworkProvider };

        public Location GetLastKnownLocation(string provider)
        {
            Check();
            return Phone.Latitude == null ? null : new Location { Latitude = Phone.Latitude.Value, Longitude = Phone.Longitude.Value };
        }

        /// <summary>
        /// The provider, minTime and minDistance are ignored, and a registered listener hears every
        /// posted move.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            Check();
            lock (listeners) if (!listeners.Contains(listener)) listeners.Add(listener);
        }

        public void RemoveUpdates(ILocationListener listener) { lock (listeners) listeners.Remove(listener); }

        /// <summary>The device moved: tells the listeners on the UI thread.</summary>
        public static void Moved()
        {
            List<ILocationListener> l;
            lock (listeners) l = new List<ILocationListener>(listeners);
            foreach (var x in l)
                Phone.Post(() => x.OnLocationChanged(new Location { Latitude = Phone.Latitude.Value, Longitude = Phone.Longitude.Value }));
        }
    }

    public class Address : Java.Lang.Object { }

    public class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context c) { }
        /// <summary>
        /// Always yields an empty list, whatever the coordinates.
        /// </summary>
        public System.Threading.Tasks.Task<IList<Address>> GetFromLocationAsync(double lat, double lng, int max) =>
            System.Threading.Tasks.Task.FromResult<IList<Address>>(new List<Address>());
    }
}

namespace Java.Lang
{
    public class SecurityException : Exception { public SecurityException(string m) : base(m) { } }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
        public const string ActionDataRoamingSettings = "android.settings.DATA_ROAMING_SETTINGS";
        public static class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// Returns one fixed id for android_id and null for any other name, where a real device
            /// answers with its own values.
            /// </summary>
            public static string GetString(ContentResolver r, string name) => name == AndroidId ? "standin0device01" : null;
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }
    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType t) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object { }
}

namespace Android.Appwidget
{
    public class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        static readonly AppWidgetManager instance = new AppWidgetManager();
        public static AppWidgetManager GetInstance(Context c) => instance;
        public void UpdateAppWidget(ComponentName provider, Android.Widget.RemoteViews views) => Phone.Widget = views;
        public void UpdateAppWidget(int[] ids, Android.Widget.RemoteViews views) => Phone.Widget = views;
        /// <summary>
        /// Always the single id 1, whatever provider is named.
        /// </summary>
        public int[] GetAppWidgetIds(ComponentName provider) => new[] { 1 };
    }

    public class AppWidgetProvider : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Only the update action is handled, and always with the fixed id 1, while Android's
            // provider also dispatches the deleted, enabled and disabled actions and reads the ids
            // from the intent.
            if (intent.Action == AppWidgetManager.ActionAppwidgetUpdate)
                OnUpdate(context, AppWidgetManager.GetInstance(context), new[] { 1 });
        }
        public virtual void OnUpdate(Context context, AppWidgetManager manager, int[] ids) { }
    }
}
