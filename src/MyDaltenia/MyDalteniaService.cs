/*
 * Keeps a home-screen app widget filled with account and traffic data from a REST service, and
 * polls that service for notifications. OnStartCommand stores the widget's ComponentName and
 * AppWidgetManager in static fields, then buildUpdate runs Refresh and starts a timer that calls
 * Poping. Refresh wires the widget's click broadcasts and pushes an interim update. It then
 * fetches user info and service status on a background thread, calling Relogin when the server
 * reports a logged-out session, and writes the final views. Poping asks the server for a pending
 * notification and passes ones with an unseen Id to ShowNotification. The REST client, widget
 * handles, timer and list of seen Ids are static, so every call shares them.
 */
using System;
using Android.Appwidget;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content;
using System.Collections.Generic;
namespace MyDaltenia
{
    /// <summary>
    /// The service answers the standard widget-update action plus the custom widget-click and
    /// profile-click actions declared below.
    /// </summary>
    [IntentFilter(new[] { AppWidgetManager.ActionAppwidgetUpdate, "ir.daltenia.soft.myhiweb.action.WIDGET_CLICK", "ir.daltenia.soft.myhiweb.action.Profile_Click" })]
    [Service(Label = "MyDalteniaService")]
    public class MyDalteniaService : Android.App.Service
    {
        public static bool started = false;
        // Action strings for the widget's broadcast intents; WIDGET_CLICK and ProfileClick are the
        // ones Refresh attaches to the widget's views.
        public static string WIDGET_CLICK = "ir.daltenia.soft.myhiweb.action.WIDGET_CLICK";
        public static string BuyClick = "ir.daltenia.soft.myhiweb.action.BUY_CLICK";
        public static string ProfileClick = "ir.daltenia.soft.myhiweb.action.Profile_Click";
        public static string Traffic = "ir.daltenia.soft.myhiweb.action.TRAFFIC_CLICK";
        // One REST client shared by all calls; its base address comes from the MYDALTENIA_APP_REST
        // environment variable, with a built-in default when that variable is unset.
        private static WCFRestClient rClient = new WCFRestClient(System.Environment.GetEnvironmentVariable("MYDALTENIA_APP_REST") ?? "https://app.example/AppRest.svc");
        private static BroadcastRec rec = new BroadcastRec();

        // Set in OnStartCommand and read by Refresh from background threads; until OnStartCommand
        // has run they are null, and Refresh's UpdateAppWidget calls would throw.
        private static ComponentName thisWidget;
        private static AppWidgetManager manager;

        public override StartCommandResult OnStartCommand(Intent intent, [Android.Runtime.GeneratedEnum]StartCommandFlags flags, int startId)
        {
            try
            {
                // These two fields must be assigned before buildUpdate, because Refresh pushes
                // updates through them straight away; if that push fails, Refresh falls back to
                // returning bare views.
                thisWidget = new ComponentName(this, Java.Lang.Class.FromType(typeof(MyDalteniaWidget)).Name);
                manager = AppWidgetManager.GetInstance(this);

                RemoteViews updateViews = buildUpdate(this);
                manager.UpdateAppWidget(thisWidget, updateViews);
            }
            catch (Exception)
            {
            }
            // Sticky asks the system to restart the service if it is killed, which rebuilds the
            // widget and restarts polling.
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            // Started service only; binding is not supported.
            return null;
        }
        // Returns the views Refresh produced synchronously, while Refresh's worker thread may
        // still fill them in and push them again later.
        public RemoteViews buildUpdate(Context context)
        {
            var updateViews = new RemoteViews(context.PackageName, Resource.Layout.daltenia_widget);
            try
            {
                updateViews = Refresh(context);
                // Disposes any earlier timer so that repeated start commands leave only one poller
                // running.
                push?.Dispose();
                // The first poll runs after 1 second and later polls run every 40 seconds, on
                // timer threads; an exception from Poping is swallowed so the timer keeps firing.
                push = new System.Threading.Timer(state =>
                {
                    try
                    {
                        Poping(context);
                    }
                    catch (Exception) { }
                }, context, new TimeSpan(0, 0, 1), new TimeSpan(0, 0, 40));
            }
            catch (Exception) { }
            return updateViews;
        }
        static System.Threading.Timer push = null;
        // Ids of notifications already shown in this process; all access happens under a lock
        // because each poll runs on its own thread.
        static List<long> ReceivedMsg = new List<long>();
        public void Poping(Context context)
        {
            try
            {
                // The token is read on the timer thread, and the network call is made on a new
                // thread only when the device reports connectivity; otherwise the tick does
                // nothing.
                var session = Tools.GetToken(context);
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    new System.Threading.Thread(() =>
                    {
                        try
                        {
                            var rc = new WCFRestClient.WCFRequest();
                            // The request carries the session token and device ID, and the
                            // server's reply says whether a new message exists.
                            rc.Function = "PopnotificationV2?T=" + session.Token + "&D=" + Tools.GetDeviceID(this);
                            rc.Method = WCFRestClient.Methods.GET;
                            var res = rClient.Execute<Notification>(rc);
                            if (res.New)
                            {
                                // Checking and adding under one lock means that if the server
                                // returns the same Id on several polls, it is shown only once.
                                lock (ReceivedMsg)
                                if (!ReceivedMsg.Contains(res.Id))
                                {
                                    ReceivedMsg.Add(res.Id);
                                    ShowNotification(this, res);
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }

                    }).Start();

                }
            }
            catch
            {

            }
        }

        // Builds and posts a system notification: tapping it opens the Url in a viewer, and
        // dismissing it opens a local myhiweb URI that carries the notification Id.
        public static void ShowNotification(Context act, Notification notifiication)
        {
            try
            {
                var uri = Android.Net.Uri.Parse(notifiication.Url);
                var intent = new Intent(Intent.ActionView, uri);
                // Request codes 0 and 1 keep the tap intent and the delete intent as separate
                // PendingIntents; OneShot lets each fire only once.
                var pendingIntent = PendingIntent.GetActivity(act, 0, intent, PendingIntentFlags.OneShot);
                var uri1 = Android.Net.Uri.Parse("myhiweb://local?action=dismissnot&id=" + notifiication.Id);
                var intent1 = new Intent(Intent.ActionView, uri1);
                var pendingIntent1 = PendingIntent.GetActivity(act, 1, intent1, PendingIntentFlags.OneShot);
                var builder = new Android.App.Notification.Builder(act)
                                              .SetContentIntent(pendingIntent)
                                              .SetContentTitle(notifiication.Title)
                                              .SetContentText(notifiication.Content)
                                              .SetDeleteIntent(pendingIntent1)
                                              .SetLargeIcon(global::Android.Graphics.BitmapFactory.DecodeResource(act.Resources, Resource.Drawable.Icon))
                                              .SetSmallIcon(Resource.Drawable.Icon);
                // The picture style is used only for Photo messages with a non-empty PhotoUrl, and
                // the bitmap is fetched synchronously here. Normal messages get expandable big
                // text, and any other type keeps the plain title and text.
                if (notifiication.Type == MessageType.Photo && notifiication.PhotoUrl != "")
                {
                    builder.SetStyle(new Android.App.Notification.BigPictureStyle().SetBigContentTitle(notifiication.Title).SetSummaryText(notifiication.Content).BigPicture(WCFRestClient.GetBitmap(notifiication.PhotoUrl))); //设置标题  	 

                }
                else if (notifiication.Type == MessageType.Normal)
                {
                    builder.SetStyle(new Android.App.Notification.BigTextStyle().BigText(notifiication.Content).SetBigContentTitle(notifiication.Title)); //设置标题  	 
                }
                var notification = builder.Build();                             //获取一个Notification  	 
                notification.Sound = Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification);          //添加声音提示 
                // Plain assignment replaces all flags from the builder before AutoCancel is OR'ed
                // in.
                notification.Flags = NotificationFlags.ShowLights | NotificationFlags.HighPriority;
                notification.Flags |= NotificationFlags.AutoCancel;               //点击的时候，消失 
                notification.Flags |= NotificationFlags.AutoCancel;		       //点击的时候，消失 

                // If setting lock-screen visibility fails, the error is ignored so the
                // notification is still posted.
                try
                {
                    notification.Visibility = NotificationVisibility.Public;        //锁屏显示通知 
                }
                catch (Exception)
                {

                }

                var notificationManager = act.GetSystemService(Context.NotificationService) as NotificationManager;  //获取一个 NotificationManager
                // Every notification uses id 0, so a new one replaces the one currently shown
                // instead of stacking.
                notificationManager.Notify(0, notification);                    //显示 Notification 
            }
            catch (Exception) { }
        }

        // Builds the widget views in two passes: an immediate pass that shows progress and wires
        // the click intents, then a worker-thread pass that fills in account data and pushes the
        // views again. The views returned to the caller are the same object the worker later
        // mutates.
        private RemoteViews Refresh(Context context)
        {
            var updateViews = new RemoteViews(context.PackageName, Resource.Layout.daltenia_widget);
            try
            {
                updateViews.SetViewVisibility(Resource.Id.progress, ViewStates.Visible);
                Intent active = new Intent(WIDGET_CLICK);
                // Both broadcasts use request code 0 but different actions, so they remain
                // distinct PendingIntents; UpdateCurrent refreshes any existing one.
                PendingIntent actionPendingIntent = PendingIntent.GetBroadcast(context, 0, active, PendingIntentFlags.UpdateCurrent);
                Intent profile = new Intent(ProfileClick);
                PendingIntent profilePendingIntent = PendingIntent.GetBroadcast(context, 0, profile, PendingIntentFlags.UpdateCurrent);
                updateViews.SetOnClickPendingIntent(Resource.Id.widgetLayout, actionPendingIntent);
                updateViews.SetOnClickPendingIntent(Resource.Id.btnProfile, profilePendingIntent);
                manager.UpdateAppWidget(thisWidget, updateViews);

                // Stores a callback that reruns Refresh with the same context; anything that
                // invokes BroadcastRec.Act triggers a full widget reload.
                BroadcastRec.Act = () =>
                {
                    Refresh(context);
                };
                updateViews.SetTextViewText(Resource.Id.lblMessage, "");
                updateViews.SetViewVisibility(Resource.Id.pbProgress, ViewStates.Visible);
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        new System.Threading.Thread(() =>
                        {
                            try
                            {
                                // Server calls happen in a fixed order: user info first, then
                                // service status, then the last event message. Each call uses the
                                // token in t, which Relogin may replace.
                                SessionInfo t = Tools.GetToken(context);

                                WCFRestClient.WCFRequest rc2 = new WCFRestClient.WCFRequest();
                                rc2.Function = "GetInfo?T=" + t.Token;
                                rc2.Method = WCFRestClient.Methods.GET;
                                t.CurrentUser = rClient.Execute<UserInfo>(rc2);

                                rc2 = new WCFRestClient.WCFRequest();
                                rc2.Function = "GetServiceStatus?T=" + t.Token;
                                rc2.Method = WCFRestClient.Methods.GET;
                                var service = rClient.Execute<ServiceStatus>(rc2);
                                if (service.LogedOut)
                                {
                                    // If re-login fails, the widget stops showing progress and
                                    // shows a message telling the user to sign in through the app.
                                    // On success, rc2 keeps its GET method and only its query is
                                    // rebuilt with the new token.
                                    if (!Relogin(t))
                                    {
                                        updateViews.SetViewVisibility(Resource.Id.progress, ViewStates.Gone);
                                        updateViews.SetTextViewText(Resource.Id.lblMessage, "لطفا نرم افزار را باز نمایید و از طریق نرم افزار وارد شوید.");
                                        manager.UpdateAppWidget(thisWidget, updateViews);
                                    }
                                    else
                                    {
                                        rc2.Function = "GetServiceStatus?T=" + t.Token;
                                        service = rClient.Execute<ServiceStatus>(rc2);
                                    }
                                }
                                // The widget is rendered only when the user info says the user is
                                // logged in. Otherwise no further update is pushed, and the widget
                                // keeps whatever was shown last.
                                if (t.CurrentUser.LogedIn)
                                {
                                    var percent = ((service.Total - service.Remain) * 100) / service.Total;
                                    updateViews.SetViewVisibility(Resource.Id.progress, ViewStates.Gone);
                                    updateViews.SetViewVisibility(Resource.Id.lblMessage, ViewStates.Visible);
                                    try
                                    {
                                        WCFRestClient.WCFRequest notReceived = new WCFRestClient.WCFRequest();
                                        notReceived.Function = "GetLastEvent?T=" + t.Token;
                                        notReceived.Method = WCFRestClient.Methods.GET;
                                        // Failure to fetch the last event is ignored, so the rest
                                        // of the widget still renders; the message label changes
                                        // only when the reply reports ok.
                                        var lastMsg = rClient.Execute<DefaultResponse>(notReceived);
                                        if (lastMsg.ok)
                                        {
                                            updateViews.SetTextViewText(Resource.Id.lblMessage, lastMsg.Message);
                                            updateViews.SetViewVisibility(Resource.Id.lblMessage, ViewStates.Visible);
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    updateViews.SetTextViewText(Resource.Id.lblRemainDay, service.RemainDay.ToString());
                                    // In normal mode, lblRemain shows the remaining traffic and
                                    // the progress bar shows the percentage used. In FireCracker
                                    // mode, the main remaining traffic moves to lblAgentDownload,
                                    // lblRemain shows the FireCracker balance, and lblProgress
                                    // shows its RemainDate in smaller text.
                                    if (!service.UsingFireCracker)
                                    {
                                        if (service.Remain > 1024)
                                        {
                                            // Values above 1024 are divided by 1024, rounded to
                                            // two places and given the larger-unit suffix. For
                                            // example, Remain 2560 becomes 2.5, and any "/" in the
                                            // formatted number is replaced by ".".
                                            double x = Convert.ToDouble(service.Remain) / 1024;
                                            updateViews.SetTextViewText(Resource.Id.lblRemain, Math.Round(x, 2).ToString().Replace("/", ".") + " گیگابایت");
                                        }
                                        else
                                        {
                                            updateViews.SetTextViewText(Resource.Id.lblRemain, service.Remain + " مگابایت");
                                        }

                                        // Percentage used: Total 10240 with Remain 2560 gives
                                        // 2560*100/10240 = 25, so per = 75, and the bar is set to
                                        // 75 of 100.
                                        var per = 100 - Convert.ToInt32((service.Remain * 100) / service.Total);
                                        // Unit 1 is density-independent pixels, so the label is
                                        // 16dp here and 12dp in FireCracker mode.
                                        updateViews.SetTextViewTextSize(Resource.Id.lblProgress, 1, 16);
                                        updateViews.SetTextViewText(Resource.Id.lblProgress, "%" + per.ToString());
                                        updateViews.SetProgressBar(Resource.Id.pbProgress, 100, per, false);
                                    }
                                    else
                                    {
                                        if (service.Remain > 1024)
                                        {
                                            double x = Convert.ToDouble(service.Remain) / 1024;
                                            updateViews.SetTextViewText(Resource.Id.lblAgentDownload, "ترافیک باقی مانده: " + Math.Round(x, 2).ToString().Replace("/", ".") + " گیگابایت");
                                        }
                                        else
                                        {
                                            updateViews.SetTextViewText(Resource.Id.lblAgentDownload, "ترافیک باقی مانده: " + service.Remain + " مگابایت");
                                        }

                                        // Remaining FireCracker traffic is Traffic minus Used. For
                                        // example, Traffic 2048 and Used 512 leave 1536, which is
                                        // shown as 1.5 of the larger unit, and per = 100 - 75 =
                                        // 25.
                                        var remainTraffic = (service.FireCracker.Traffic - service.FireCracker.Used);
                                        if (remainTraffic > 1024)
                                        {
                                            double x = Convert.ToDouble(remainTraffic) / 1024;
                                            updateViews.SetTextViewText(Resource.Id.lblRemain, "فشفشه:\r\n" + Math.Round(x, 2).ToString().Replace("/", ".") + " گیگابایت");
                                        }
                                        else
                                        {
                                            updateViews.SetTextViewText(Resource.Id.lblRemain, "فشفشه:\r\n" + remainTraffic + " مگابایت");
                                        }

                                        var per = 100 - Convert.ToInt32((remainTraffic * 100) / service.FireCracker.Traffic);

                                        updateViews.SetTextViewTextSize(Resource.Id.lblProgress, 1, 12);
                                        updateViews.SetTextViewText(Resource.Id.lblProgress, service.FireCracker.RemainDate);
                                        updateViews.SetProgressBar(Resource.Id.pbProgress, 100, per, false);
                                    }

                                    updateViews.SetTextViewText(Resource.Id.lblAccount, "نام کاربری: " + t.UserName.ToString());
                                    updateViews.SetTextViewText(Resource.Id.lblBillingStatus, "وضعیت حساب: " + t.CurrentUser.SitDescription);
                                    if (t.CurrentUser.Online)
                                    {
                                        updateViews.SetTextViewText(Resource.Id.lblConnectionInfo, "آنلاین: " + service.IPAddress);
                                    }
                                    else
                                    {
                                        updateViews.SetTextViewText(Resource.Id.lblConnectionInfo, "سرویس شما متصل نیست.");
                                    }
                                    // When no whole days remain, the widget shows the end date
                                    // itself; otherwise it shows the count of remaining days.
                                    if (service.RemainDay == 0)
                                    {
                                        updateViews.SetTextViewText(Resource.Id.lblExpireDate, "پایان سرویس: " + service.RemainDate);

                                    }
                                    else
                                    {
                                        updateViews.SetTextViewText(Resource.Id.lblExpireDate, "پایان سرویس: " + service.RemainDay + " روز دیگر");
                                    }

                                    // The click intent is attached again before the final push, so
                                    // the fully rendered views also open on tap.
                                    updateViews.SetOnClickPendingIntent(Resource.Id.widgetLayout, actionPendingIntent);
                                    manager.UpdateAppWidget(thisWidget, updateViews);
                                }
                            }
                            catch (Exception)
                            {

                            }

                        }).Start();
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    // Without connectivity, the widget skips all server calls and shows a message
                    // asking the user to check the connection.
                    updateViews.SetViewVisibility(Resource.Id.progress, ViewStates.Gone);
                    updateViews.SetTextViewText(Resource.Id.lblMessage, "ارتباط دستگاه شما با اینترنت برقرار نیست. لطفا ارتباطات را بررسی نمایید و مجددا تلاش نمایید.");
                    updateViews.SetViewVisibility(Resource.Id.lblMessage, ViewStates.Visible);
                    manager.UpdateAppWidget(thisWidget, updateViews);
                }
            }
            catch (Exception)
            {
                // Any failure in the synchronous pass returns the views as built up to that point.
                return updateViews;

            }
            return updateViews;
        }
        // Tries to restore a server session and returns true on success. It gives up once Tries
        // exceeds 3, so it makes at most four attempts (Tries 0 to 3), each after a 2-second wait
        // on an exception or a 5-second wait while the session is offline. For example, a session
        // that stays offline returns false after four 5-second sleeps.
        public bool Relogin(SessionInfo SessionInfo, int Tries = 0)
        {
            bool res = false;
            if (Tries > 3)
                return res;
            if (!SessionInfo.isOffline)
            {
                try
                {
                    // Re-authentication is attempted only if the cached user is marked logged in;
                    // otherwise the method returns false without calling the server.
                    if (SessionInfo.CurrentUser.LogedIn)
                    {
                        WCFRestClient.WCFRequest rc = new WCFRestClient.WCFRequest();
                        rc.Function = "GetInfo?T=" + SessionInfo.Token + "&Lat=" + SessionInfo.Lat + "&Lng=" + SessionInfo.Lng;
                        rc.Method = WCFRestClient.Methods.GET;
                        SessionInfo.CurrentUser = rClient.Execute<UserInfo>(rc);

                        // If GetInfo says the user is still logged in, the existing token is kept
                        // and true is returned without authenticating.
                        if (SessionInfo.CurrentUser.LogedIn)
                        {
                            SessionInfo.CurrentUser.LogedIn = true;
                            res = true;
                            return res;
                        }
                        // A full Authenticate call is made only when the server sets the Relogin
                        // flag; if neither flag is set, the method returns false.
                        if (SessionInfo.CurrentUser.Relogin)
                        {
                            LoginInfoRest p = new LoginInfoRest();
                            // The username is converted to Western digits and parsed as a long; if
                            // parsing fails, the exception falls into the retry path below.
                            p.Username = Convert.ToInt64(Tools.ToEnglishDigit(SessionInfo.UserName.ToString()));
                            p.Password = SessionInfo.Password;
                            // The key is the MD5 hash of the password followed by the username,
                            // both with Western digits, encrypted using the password and converted
                            // with Tools.ByteArrayToString.
                            p.Key = Tools.ByteArrayToString((Encryption.Encrypt(Tools.CalculateMD5Hash(Tools.ToEnglishDigit(SessionInfo.Password) + Tools.ToEnglishDigit(SessionInfo.UserName.ToString())), Tools.ToEnglishDigit(SessionInfo.Password))));
                            p.Version = this.PackageManager.GetPackageInfo(this.PackageName, 0).VersionCode.ToString();
                            p.OSVersion = Build.VERSION.Sdk.ToString();
                            p.Lat = Convert.ToSingle(SessionInfo.Lat);
                            p.Lng = Convert.ToSingle(SessionInfo.Lng);
                            p.Phone = Tools.getDeviceName();
                            WCFRestClient.WCFRequest r = new WCFRestClient.WCFRequest();
                            r.bodyType = WCFRestClient.BodyType.JSON;
                            r.Function = "Authenticate";
                            r.PostData = p;
                            // This POST sets its own connect, read and write timeouts, unlike the
                            // GET calls elsewhere.
                            r.Timeout = 5000;
                            r.ReadTimeout = 15000;
                            r.WriteTimeout = 10000;
                            r.Method = WCFRestClient.Methods.POST;
                            var user = rClient.Execute<UserInfo>(r);
                            SessionInfo.CurrentUser = user;


                            if (SessionInfo.CurrentUser.LogedIn)
                            {
                                // After a successful login, the new token replaces the session's
                                // token and the session is saved with Tools.Save.
                                SessionInfo.Token = SessionInfo.CurrentUser.Token;
                                SessionInfo.CurrentUser.LogedIn = true;
                                res = true;
                                Tools.Save(SessionInfo, this);
                                return res;
                            }

                            return res;
                        }

                        return res;
                    }
                    else
                    {
                        res = false;
                        return res;
                    }

                }
                catch (Exception)
                {
                    // On an exception, the method waits 2 seconds and retries with one more try
                    // counted; an error during that retry leaves the result false.
                    try
                    {
                        System.Threading.Thread.Sleep(2000);
                        res = Relogin(SessionInfo, Tries + 1);
                    }
                    catch (Exception)
                    {

                    }
                }

            }
            else
            {
                try
                {
                    // While the session is flagged offline, the method waits 5 seconds and retries
                    // until the try limit is reached.
                    System.Threading.Thread.Sleep(5000);
                    res = Relogin(SessionInfo, Tries + 1);
                }
                catch (Exception)
                {
                }
            }
            return res;
        }
    }
}
