// Stand-in for the phone: Android.App (activities, services, notifications, pending intents).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label, Icon, Name, Theme;
        public bool MainLauncher, ResizeableActivity, SupportsPictureInPicture;
        public Android.Content.PM.ConfigChanges ConfigurationChanges;
        public SoftInput WindowSoftInputMode;
        public Android.Content.PM.ScreenOrientation ScreenOrientation;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { public string Label, Name; public bool Exported, Enabled; }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute { public string Label, Name; public bool Exported, Enabled; }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public string[] Actions;
        public string[] Categories;
        public string DataScheme, DataHost;
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MetaDataAttribute : Attribute
    {
        public string Name, Resource, Value;
        public MetaDataAttribute(string name) { Name = name; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : ContextWrapper
    {
        static Application app;
        public static Context Context => app ??= new Application();
    }

    public class Activity : ContextWrapper
    {
        View content;
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public Window Window { get; } = new Window();
        public virtual LayoutInflater LayoutInflater => new LayoutInflater(this);
        public View ContentView => content;
        /// <summary>
        /// This always returns the content view here, whereas Android returns whichever view has
        /// focus, or null.
        /// </summary>
        public View CurrentFocus => content;
        public Android.Content.PM.Permission CheckSelfPermission(string permission) => Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, permission);

        internal void Attach() => AttachBase();
        internal void Create() { OnCreate(null); OnResume(); }
        internal void Pause() => OnPause();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layout) => content = LayoutInflater.Inflate(layout, null);
        public void SetContentView(View view) => content = view;
        public View FindViewById(int id) => content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        public void RunOnUiThread(Action action)
        {
            if (Phone.IsUiThread) action();
            else Phone.Post(action);
        }

        /// <summary>
        /// Unlike Android, a chooser, pick or get-content intent launches nothing here. The
        /// activity and request code are parked on Phone.Chooser until DeliverResult passes the
        /// answer to OnActivityResult.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (intent.Action == Intent.ActionChooser || intent.Action == Intent.ActionPick || intent.Action == Intent.ActionGetContent)
                Phone.Chooser = (this, requestCode);
            else
                StartActivity(intent);
        }

        /// <summary>The device's answer to a chooser opened with StartActivityForResult.</summary>
        public void DeliverResult(int requestCode, Result result, Intent data) => OnActivityResult(requestCode, result, data);

        public void Finish() { IsFinishing = true; Phone.Closed = true; }
        public void FinishAffinity() => Finish();
        /// <summary>
        /// This finishes the activity here, whereas Android keeps it alive and only moves its task
        /// to the background.
        /// </summary>
        public void MoveTaskToBack(bool nonRoot) => Finish();
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
    }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

    [Flags]
    public enum StartCommandFlags { None = 0, Redelivery = 1, Retry = 2 }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000 }

    public class PendingIntent : Java.Lang.Object
    {
        readonly Intent intent;
        readonly bool broadcast;
        PendingIntent(Intent i, bool b) { intent = i; broadcast = b; }
        public Intent Intent => intent;
        /// <summary>
        /// The request code and flags are ignored here, so every call gives a new object. Android
        /// uses them to decide whether an existing pending intent is reused or updated.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int code, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, false);
        public static PendingIntent GetBroadcast(Context context, int code, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, true);
        public void Send()
        {
            if (broadcast) Phone.Broadcast(Application.Context, intent);
            else Phone.Dispatch(Application.Context, intent);
        }
    }

    [Flags]
    public enum NotificationFlags { ShowLights = 1, HighPriority = 0x80, AutoCancel = 0x10 }

    public enum NotificationVisibility { Private = 0, Public = 1, Secret = -1 }

    public class Notification : Java.Lang.Object
    {
        public string Title, Text, BigText;
        public bool HasPicture;
        public PendingIntent ContentIntent, DeleteIntent;
        public Android.Net.Uri Sound;
        public NotificationFlags Flags;
        public NotificationVisibility Visibility;

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { }
            public Builder SetContentIntent(PendingIntent i) { n.ContentIntent = i; return this; }
            public Builder SetDeleteIntent(PendingIntent i) { n.DeleteIntent = i; return this; }
            public Builder SetContentTitle(string s) { n.Title = s; return this; }
            public Builder SetContentText(string s) { n.Text = s; return this; }
            public Builder SetLargeIcon(Android.Graphics.Bitmap b) => this;
            public Builder SetSmallIcon(int icon) => this;
            /// <summary>
            /// Auto-cancel is ignored here and Flags never gets AutoCancel, unlike Android, where
            /// the builder sets that flag on the notification.
            /// </summary>
            public Builder SetAutoCancel(bool b) => this;
            public Builder SetStyle(Style s)
            {
                if (s is BigPictureStyle p) n.HasPicture = p.Picture != null && p.Picture.Width > 1;
                if (s is BigTextStyle t) n.BigText = t.Text;
                return this;
            }
            public Notification Build() => n;
        }

        public class Style : Java.Lang.Object { }
        public class BigPictureStyle : Style
        {
            internal Android.Graphics.Bitmap Picture;
            public BigPictureStyle SetBigContentTitle(string s) => this;
            public BigPictureStyle SetSummaryText(string s) => this;
            public BigPictureStyle BigPicture(Android.Graphics.Bitmap b) { Picture = b; return this; }
        }
        public class BigTextStyle : Style
        {
            internal string Text;
            public BigTextStyle BigText(string s) { Text = s; return this; }
            public BigTextStyle SetBigContentTitle(string s) => this;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification n)
        {
            // The id is ignored and every call appends, whereas Android replaces a shown
            // notification that was posted with the same id.
            lock (Phone.Notifications) Phone.Notifications.Add(n);
        }
    }
}
