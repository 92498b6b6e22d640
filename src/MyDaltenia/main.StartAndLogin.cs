/*
 * Handles the main activity's startup, login, chat sending, voucher activation and payment.
 * OnCreate sets the layout, requests location permission, sends a broadcast when the background
 * service's started flag is false, and handles deep-link intents for payment, URL opening and
 * notification dismissal. It then watches connectivity and calls Relogin(true) on a worker thread,
 * sending the user to the login page if that fails. All methods share the SessionInfo object and
 * the LastBtn, LastBtn1 and LastBtn2 callbacks; each callback is assigned before the ShowMessage
 * call that uses it. Most steps sit in empty catch blocks, so failures leave the screen unchanged
 * without any report.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using Android.Locations;
using Android.Support.V7.App;
using Android.Graphics;
using Plugin.Connectivity;
using LiveZillaV7;
using UK.CO.Chrisjenx.Calligraphy;

namespace MyDaltenia
{
    public partial class main : AppCompatActivity, ILocationListener, global::Android.Animation.Animator.IAnimatorListener, SharpShowcaseView.IOnShowcaseEventListener
    {
        /// <summary>
        /// Each step sits in its own try block, so one failing step does not stop the later ones,
        /// and the outer catch keeps the activity from crashing.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                try
                {
                    // Build.VERSION.Sdk is a string. If it does not parse, Sdk keeps its earlier
                    // value.
                    Sdk = Convert.ToInt32(Build.VERSION.Sdk);
                }
                catch { }

                // The layout must be set before the FindViewById calls below. Otherwise they
                // return null, and the logo handler is never attached.
                SetContentView(Resource.Layout.rt1);
                try
                {
                    // A long press on the logo deletes the stored session, shows a toast and
                    // closes every activity in the task with FinishAffinity. On the next launch
                    // the app starts with no saved session.
                    this.FindViewById(Resource.Id.main_logo).LongClick += delegate
                    {
                        try
                        {
                            Tools.DeleteSession(this);
                            Toast.MakeText(this, "لطفا نرم افزار را مجددا باز نمایید", ToastLength.Long).Show();
                            this.FinishAffinity();
                        }
                        catch { }
                    };
                }
                catch { }
                try
                {
                    GetLocationPermission();
                }
                catch { }
                try
                {
                    // The started check and the broadcast run on a worker thread so they do not
                    // hold up OnCreate. The broadcast goes out only while
                    // MyDalteniaService.started is false.
                    new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                        try
                        {
                            if (!MyDalteniaService.started)
                            {
                                Intent boot = new Intent("ir.daltenia.soft.MyDaltenia.action.BOOT");
                                this.SendBroadcast(boot);
                            }
                        }
                        catch { }
                    })).Start();
                }
                catch { }
                // Deep-link handling runs only when the launching intent carries a URI with a
                // non-empty authority. A normal launcher start skips this whole block.
                if (Intent != null && Intent.Data != null && Intent.Data.EncodedAuthority != null && Intent.Data.EncodedAuthority != "")
                {

                    try
                    {
                        // TokenLoaded ensures Tools.GetToken is read only once. Later deep links
                        // reuse the SessionInfo already in memory.
                        if (!TokenLoaded)
                        {
                            SessionInfo = Tools.GetToken(this);
                            TokenLoaded = true;
                        }
                        // The actions are tested in the order payment, openurl, dismissnot with
                        // substring checks, and only the first match runs.
                        if (Intent.Data.EncodedQuery.Contains("action=payment"))
                        {
                            // The value is cut from the decoded Query between "message=" and the
                            // next '&'. For "action=payment&message=abc&x=1", splitting on
                            // "message=" gives "abc&x=1", and splitting that on '&' gives "abc".
                            // With no "message=", index 1 throws, and the outer catch skips the
                            // rest of the block.
                            string msg = Intent.Data.Query.Split(new string[] { "message=" }, StringSplitOptions.None)[1].Split(new char[] { '&' })[0];
                            SessionInfo.Messages.AddRange(Tools.ParseMessage(msg));
                        }
                        else if (Intent.Data.EncodedQuery.Contains("action=openurl"))
                        {
                            try
                            {
                                // The id and url values are extracted the same way. The url value
                                // ends at its first '&', so a target URL with several query
                                // parameters keeps only the text before the first '&'.
                                string notid = Intent.Data.Query.Split(new string[] { "id=" }, StringSplitOptions.None)[1].Split(new char[] { '&' })[0];
                                Android.Net.Uri url = Android.Net.Uri.Parse(Intent.Data.Query.Split(new string[] { "url=" }, StringSplitOptions.None)[1].Split(new char[] { '&' })[0]);
                                Intent intent = new Intent(Intent.ActionView, url);
                                this.StartActivity(intent);
                                // The notification is reported as opened (opened=True) on a worker
                                // thread after the browser intent starts. A failed request is
                                // ignored and does not affect the page that was opened.
                                new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                                    try
                                    {
                                        WCFRestClient.WCFRequest request = new WCFRestClient.WCFRequest();
                                        request.Function = "MakeReadNotificationV2?T=" + SessionInfo.Token + "&id=" + notid + "&opened=True&D=" + Tools.GetDeviceID(this);
                                        request.Method = WCFRestClient.Methods.GET;
                                        rClient.Execute<DefaultResponse>(request);
                                    }
                                    catch
                                    {
                                    }

                                })).Start();
                            }
                            catch { }
                        }
                        else if (Intent.Data.EncodedQuery.Contains("action=dismissnot"))
                        {
                            try
                            {
                                // Here the id is parsed inside the worker thread, so a malformed
                                // link fails silently there. The same endpoint is called with
                                // opened=False.
                                new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                                    try
                                    {
                                        string notid = Intent.Data.Query.Split(new string[] { "id=" }, StringSplitOptions.None)[1].Split(new char[] { '&' })[0];
                                        WCFRestClient.WCFRequest request = new WCFRestClient.WCFRequest();
                                        request.Function = "MakeReadNotificationV2?T=" + SessionInfo.Token + "&id=" + notid + "&opened=False&D=" + Tools.GetDeviceID(this);
                                        request.Method = WCFRestClient.Methods.GET;
                                        rClient.Execute<DefaultResponse>(request);
                                    }
                                    catch
                                    {
                                    }

                                })).Start();
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                // The page recorded before this launch moves to PrevPage, and NavPage is reset to
                // 0, the start page.
                SessionInfo.PrevPage = SessionInfo.NavPage;
                SessionInfo.NavPage = 0;
                // The handler is added each time OnCreate runs. On every change it updates
                // SessionInfo.isOffline and then shows the offline dialog or hides the message
                // layout.
                CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
                {
                    try
                    {
                        SessionInfo.isOffline = !args.IsConnected;
                        if (SessionInfo.isOffline)
                        {
                            Offline();
                        }
                        else
                        {
                            Online();
                        }
                    }
                    catch { }
                };
                // Online branch: the font is configured on the UI thread before Relogin starts on
                // a worker thread.
                if (CrossConnectivity.Current.IsConnected)
                {

                    try
                    {
                        try
                        {
                            // Sets the default Calligraphy font path and the attribute used to
                            // override it per view.
                            CalligraphyConfig.InitDefault(new CalligraphyConfig.Builder().SetDefaultFontPath("Byekan.ttf").SetFontAttrId(Resource.Attribute.fontPath).Build());
                        }
                        catch { }
                        new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                            try
                            {
                                // Relogin(true) returns false when it cannot restore a session.
                                // The login page is shown only in that case, so a working stored
                                // session goes straight past login.
                                if (!Relogin(true))
                                {
                                    GotoLoginPage();
                                }
                            }
                            catch { }

                        })).Start();
                    }
                    catch 
                    { }
                }
                else
                {
                    // Offline branch: the session is marked offline first. The font setup and
                    // Relogin still run on a worker thread, and then the offline dialog is shown.
                    SessionInfo.isOffline = true;
                    try
                    {
                        new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                            try
                            {
                                CalligraphyConfig.InitDefault(new CalligraphyConfig.Builder().SetDefaultFontPath("Byekan.ttf").SetFontAttrId(Resource.Attribute.fontPath).Build());
                            }
                            catch { }
                            try
                            {
                                if (!Relogin(true))
                                {
                                    GotoLoginPage();
                                }
                            }
                            catch { }

                        })).Start();
                    }
                    catch { }
                    Offline();
                }
            }
            catch { }
        }
        /// <summary>
        /// Shows the no-connection dialog with two buttons, one opening Wi-Fi settings and one
        /// opening data-roaming settings. The third callback is a no-op, which replaces any handler
        /// left from an earlier dialog.
        /// </summary>
        private void Offline()
        {
            LastBtn1 = (object sender1, EventArgs e1) => {
                StartActivity(new Intent(Android.Provider.Settings.ActionWifiSettings));
            };
            LastBtn = (object sender1, EventArgs e1) => {
                StartActivity(new Intent(Android.Provider.Settings.ActionDataRoamingSettings));
            };
            LastBtn2 = (object sender1, EventArgs e1) => {
            };
            // Across the ShowMessage calls here, the callback stored in LastBtn1 goes with the
            // fourth label and LastBtn goes with the third. This matches "Wifi" to LastBtn1 and
            // "Mobile Data" to LastBtn.
            ShowMessage("ارتباط شما با اینترنت قطع می باشد. برای فعال سازی گزینه مورد نظر خود را انتخاب نمایید", "عدم برقراری ارتباط", "Mobile Data", "Wifi", "", MsgButtons.YesYes);
        }
        /// <summary>
        /// Hides the shared message dialog when the connection returns. If that layout is not in
        /// the current view, FindViewById returns null and nothing happens.
        /// </summary>
        private void Online()
        {
            TableLayout msgLayout = (TableLayout)FindViewById(Resource.Id.msg_layout);
            if (msgLayout != null)
            {
                msgLayout.Visibility = ViewStates.Gone;

            }

        }
        #region User
        /// <summary>
        /// Starts a login only when both the username and password fields are non-empty. Otherwise
        /// it shows an error dialog. The network work runs on a worker thread, and every result is
        /// reported through ShowMessage.
        /// </summary>
        private void LoginBtn(object sender, EventArgs e)
        {
            if (FindViewById<TextView>(Resource.Id.username).Text != "" && FindViewById<TextView>(Resource.Id.password).Text != "")
            {
                // Clears the cached profile picture so a picture from the previous user is not
                // reused.
                LastProfilePicture = null;
                LogingIn();
                try
                {
                    new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                        try
                        {
                            LoginInfoRest logininfo = new LoginInfoRest();
                            // The worker thread needs the field values, but views may only be read
                            // on the UI thread. The event blocks the worker until the UI thread
                            // has copied them into SessionInfo.
                            using var read = new System.Threading.ManualResetEvent(false);
                            this.RunOnUiThread(() => {
                                try
                                {
                                    // The username is converted to Western digits and parsed as
                                    // Int64. If it is not numeric, the exception is swallowed and
                                    // SessionInfo.UserName keeps its previous value.
                                    SessionInfo.UserName = Convert.ToInt64(FindViewById<TextView>(Resource.Id.username).Text.ToEnglishDigit());
                                    SessionInfo.Password = FindViewById<TextView>(Resource.Id.password).Text;
                                }
                                catch { }
                                // Set is outside the inner try, so WaitOne is released even when
                                // reading the fields fails. Without it the worker thread would
                                // wait forever.
                                read.Set();
                            });
                            read.WaitOne();
                            logininfo.Username = Convert.ToInt64(SessionInfo.UserName.ToString().ToEnglishDigit());
                            // The password is MD5-hashed twice. From here on, SessionInfo.Password
                            // holds this hash instead of the typed text, and the hash is what gets
                            // saved.
                            logininfo.Password = Tools.CalculateMD5Hash(Tools.CalculateMD5Hash(SessionInfo.Password.ToEnglishDigit()));
                            SessionInfo.Password = logininfo.Password;
                            // Key derivation: the salt is MD5(passwordHash + username), and the
                            // initVector argument is the password hash itself. Encryption.Encrypt
                            // combines them, and Tools.ByteArrayToString turns the bytes into the
                            // Key string sent to the server.
                            string salt = Tools.CalculateMD5Hash(SessionInfo.Password + SessionInfo.UserName.ToString().ToEnglishDigit());
                            string initVector = SessionInfo.Password.ToEnglishDigit();
                            logininfo.Key = Tools.ByteArrayToString(Encryption.Encrypt(salt, initVector));

                            logininfo.OSVersion = Build.VERSION.Sdk.ToString();
                            try
                            {
                                Sdk = Convert.ToInt32(logininfo.OSVersion);
                            }
                            catch { }
                            logininfo.Phone = Tools.getDeviceName();

                            // Sends the installed package's version code, which the server can use
                            // to set NewVersion or ForceUpdate.
                            logininfo.Version = PackageManager.GetPackageInfo(PackageName, 0).VersionCode.ToString();


                            // Sends the last coordinates stored in SessionInfo as floats. If no
                            // location was received, these are whatever values SessionInfo already
                            // held.
                            logininfo.Lat = Convert.ToSingle(SessionInfo.Lat);
                            logininfo.Lng = Convert.ToSingle(SessionInfo.Lng);
                            WCFRestClient.WCFRequest request = new WCFRestClient.WCFRequest();
                            request.bodyType = WCFRestClient.BodyType.JSON;
                            request.Function = "Authenticate";
                            request.PostData = logininfo;
                            // Connect, read and write timeouts are set separately, at 5000, 15000
                            // and 10000 in the client's units.
                            request.Timeout = 5000;
                            request.ReadTimeout = 15000;
                            request.WriteTimeout = 10000;
                            request.Method = WCFRestClient.Methods.POST;
                            // The response replaces CurrentUser. If Execute throws or returns
                            // null, the outer catch shows the generic connection error.
                            SessionInfo.CurrentUser = rClient.Execute<UserInfo>(request);
                            // There are three outcomes: logged in (with an optional update
                            // prompt), not logged in but forced to update, or not logged in with
                            // the server's message shown.
                            if (SessionInfo.CurrentUser.LogedIn)
                            {
                                SessionInfo.CurrentUser.LogedIn = true;
                                SessionInfo.Token = SessionInfo.CurrentUser.Token;
                                // The token is saved to storage before AfterLogin runs, so the
                                // session survives even if the later UI work fails.
                                Tools.Save(SessionInfo, this);
                                AfterLogin();
                                // The update prompt is optional here: login has already finished,
                                // and only the confirming button opens the store page.
                                if (SessionInfo.CurrentUser.NewVersion)
                                {
                                    try
                                    {
                                        LastBtn1 = (object b, EventArgs c) => {
                                            Android.Net.Uri uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=ir.daltenia.soft.myhiweb");
                                            Intent intent = new Intent(Intent.ActionView, uri);
                                            this.StartActivity(intent);
                                        };
                                        ShowMessage("نسخه جدیدی از نرم افزار آماده شده است. لطفا نرم افزار خود را بروزرسانی نمایید.", "بروزرسانی نرم افزار", "لغو", "بروزرسانی", "", MsgButtons.YesNo);
                                    }
                                    catch { }
                                }
                            }
                            else if (SessionInfo.CurrentUser.ForceUpdate)
                            {
                                try
                                {
                                    LastBtn = (object b, EventArgs c) => {
                                        Android.Net.Uri uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=ir.daltenia.soft.myhiweb");
                                        Intent intent = new Intent(Intent.ActionView, uri);
                                        this.StartActivity(intent);
                                    };
                                    ShowMessage(SessionInfo.CurrentUser.Message, "نسخه حدید نرم افزار", "بروزرسانی", "", "", MsgButtons.Do);
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                // The callbacks are reset to no-ops so an earlier dialog's actions
                                // cannot fire from this OK-only message.
                                LastBtn1 = (object sender1, EventArgs e1) => {
                                };
                                LastBtn = (object sender1, EventArgs e1) => {
                                };
                                LastBtn2 = (object sender1, EventArgs e1) => {
                                };
                                ShowMessage(SessionInfo.CurrentUser.Message, "ورود به سیستم", "تایید", "", "", MsgButtons.OK);
                            }
                        }
                        catch
                        {
                            // Any exception in the login flow, whether from the network, parsing
                            // or a null response, ends here with a generic server-error dialog.
                            LastBtn1 = (object sender1, EventArgs e1) => {
                            };
                            LastBtn = (object sender1, EventArgs e1) => {
                            };
                            LastBtn2 = (object sender1, EventArgs e1) => {
                            };
                            ShowMessage("هنگام اتصال به سرور خطایی رخ داده است. در صورت تکرار این خطا , از صحت اتصال خود به اینترنت مطمئن شوید و برای اطمینان بیشتر نرم افزار را مجددا اجرا نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                        }
                    })).Start();
                }
                catch { }
            }
            else
            {
                LastBtn1 = (object sender1, EventArgs e1) => {
                };
                LastBtn = (object sender1, EventArgs e1) => {
                };
                LastBtn2 = (object sender1, EventArgs e1) => {
                };
                ShowMessage("لطفا نام کاربری و کلمه عبور خود را وارد نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
            }
        }
        /// <summary>
        /// Hides the keyboard and posts the "connecting" progress dialog to the UI thread. This
        /// method does not hide the dialog afterwards.
        /// </summary>
        private void LogingIn()
        {
            HideKb();
            try
            {
                RunOnUiThread(() => {
                    try
                    {
                        ShowProgressDialog("در حال اتصال ...");
                    }
                    catch { }
                });
            }
            catch { }
        }
        #region Main
        /// <summary>
        /// If no view has focus, CurrentFocus is null. The resulting exception is swallowed and the
        /// keyboard stays as it is.
        /// </summary>
        private void HideKb()
        {
            try
            {
                var imm = (Android.Views.InputMethods.InputMethodManager)GetSystemService(
                Context.InputMethodService);
                if (imm != null)
                    imm.HideSoftInputFromWindow(
                        CurrentFocus.WindowToken,
                        Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
            }
            catch { }
        }
        /// <summary>
        /// Adds the user's message as a right-aligned bubble in ChatLayout. What happens next
        /// depends on the chat client: if its status accepts messages, the text is sent; if it is
        /// still waiting, a notice is shown; if there is no client, a busy notice is shown and chat
        /// polling stops. The input box is cleared at the end.
        /// </summary>
        private void SendMessage(string msg)
        {
            try
            {
                LinearLayout msgView = (LinearLayout)this.LayoutInflater.Inflate(Resource.Layout.yy6, null);
                msgView.SetGravity(GravityFlags.Right);
                msgView.FindViewById<TextView>(Resource.Id.user_name).Text = SessionInfo.CurrentUser.FullName;
                EditText txt1 = msgView.FindViewById<EditText>(Resource.Id.textt);
                txt1.Text = msg;
                LinearLayout info = (LinearLayout)msgView.FindViewById(Resource.Id.liveinfo);
                info.Visibility = ViewStates.Visible;
                txt1.SetTextColor(Color.Black);

                // The scroll is delayed by 200 so the ScrollView has laid out the new bubble
                // first; scrolling now would stop short of it.
                if (FindViewById(Resource.Id.pg1) != null)
                {
                    FindViewById(Resource.Id.pg1).PostDelayed(() => {
                        ((ScrollView)FindViewById(Resource.Id.pg1)).FullScroll(FocusSearchDirection.Down);
                    }, 200);
                }

                LinearLayout.LayoutParams txtDetails = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                txtDetails.Gravity = GravityFlags.Right;
                txtDetails.SetMargins(20, 20, 20, 20);
                ChatLayout.AddView(msgView, txtDetails);
                if (SessionInfo.ChatClient != null)
                {

                    // These seven statuses count as an open conversation. Any other status, such
                    // as STATUS_STOPPED, leads to the "still waiting for an operator" notice
                    // instead of a send.
                    if (SessionInfo.ChatClient.LastStatus == LiveZillav7Client.lzStatus.STATUS_FILE || SessionInfo.ChatClient.LastStatus == LiveZillav7Client.lzStatus.STATUS_UNKNOWN || SessionInfo.ChatClient.LastStatus == LiveZillav7Client.lzStatus.STATUS_MESSAGE || SessionInfo.ChatClient.LastStatus == LiveZillav7Client.lzStatus.STATUS_ALOCATED || SessionInfo.ChatClient.LastStatus == LiveZillav7Client.lzStatus.STATUS_ACTIVE || SessionInfo.ChatClient.LastStatus == LiveZillav7Client.lzStatus.STATUS_WAITFORMESSAGE || SessionInfo.ChatClient.LastStatus == LiveZillav7Client.lzStatus.STATUS_SYSTEM)
                    {

                        // SendMessage is waited on synchronously, but on its own thread, so the UI
                        // thread is not blocked while the message goes out.
                        new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                            SessionInfo.ChatClient.SendMessage(msg).Wait();
                            msgView.FindViewById(Resource.Id.liveinfo).Visibility = ViewStates.Visible;
                        })).Start();
                        // The session is saved right after the send thread starts, not after the
                        // send finishes.
                        Tools.Save(SessionInfo, this);

                    }
                    else
                    {
                        // The message is not sent in this branch. A waiting notice and a system
                        // notification are shown, and the chat progress bar is made visible.
                        this.RunOnUiThread(() => {
                            try
                            {
                                LinearLayout notice = (LinearLayout)this.LayoutInflater.Inflate(Resource.Layout.yy1, null);
                                TextView noticeText = (TextView)notice.FindViewById(Resource.Id.msg);
                                noticeText.Text = "شما همچنان در انتظار اتصال به اپراتور آزاد هستید.";
                                Tools.ShowNotification(this, "گفتگوی آنلاین", noticeText.Text);
                                LinearLayout.LayoutParams txtDetails1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                                txtDetails1.SetMargins(20, 20, 20, 20);
                                txtDetails1.Gravity = GravityFlags.CenterHorizontal;
                                ChatLayout.AddView(notice, txtDetails1);
                                if (FindViewById(Resource.Id.onlinechat_progress_bar) != null)
                                {
                                    FindViewById(Resource.Id.onlinechat_progress_bar1).Visibility = ViewStates.Visible;
                                    if (FindViewById(Resource.Id.pg1) != null)
                                    {
                                        FindViewById(Resource.Id.pg1).PostDelayed(() => {
                                            ((ScrollView)FindViewById(Resource.Id.pg1)).FullScroll(FocusSearchDirection.Down);
                                        }, 200);
                                    }
                                }
                            }
                            catch { }
                        });

                    }

                }
                else
                {
                    // With no chat client, a busy notice is shown, ChatTimer is stopped and
                    // disabled, and the status is set to STATUS_STOPPED.
                    this.RunOnUiThread(() => {
                        try
                        {
                            LinearLayout notice = (LinearLayout)this.LayoutInflater.Inflate(Resource.Layout.yy1, null);
                            TextView noticeText = (TextView)notice.FindViewById(Resource.Id.msg);
                            noticeText.Text = "در حال حاضر تمامی اپراتور ها در حال گفتگو هستند. لطفا مجددا تلاش نمایید.";
                            Tools.ShowNotification(this, "گفتگوی آنلاین", noticeText.Text);
                            ChatTimer.Stop();
                            ChatTimer.Enabled = false;

                            LinearLayout.LayoutParams txtDetails1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                            txtDetails1.SetMargins(20, 20, 20, 20);
                            txtDetails1.Gravity = GravityFlags.CenterHorizontal;
                            ChatLayout.AddView(notice, txtDetails1);
                            if (FindViewById(Resource.Id.onlinechat_progress_bar) != null)
                            {
                                FindViewById(Resource.Id.onlinechat_progress_bar1).Visibility = ViewStates.Gone;
                                if (FindViewById(Resource.Id.pg1) != null)
                                {
                                    FindViewById(Resource.Id.pg1).PostDelayed(() => {
                                        ((ScrollView)FindViewById(Resource.Id.pg1)).FullScroll(FocusSearchDirection.Down);
                                    }, 200);
                                }
                            }
                            SessionInfo.ChatClient.LastStatus = LiveZillav7Client.lzStatus.STATUS_STOPPED;
                        }
                        catch { }
                    });

                }
                // The input box is cleared after any of the three branches. It stays filled only
                // if an earlier step threw.
                FindViewById<EditText>(Resource.Id.txtsendmsg).Text = "";
            }
            catch { }
        }
        /// <summary>
        /// Hides the message dialog when it is in the current layout.
        /// </summary>
        private void OkClick(object sender, EventArgs e)
        {
            if (FindViewById(Resource.Id.msg_layout) != null)
            {
                FindViewById<TableLayout>(Resource.Id.msg_layout).Visibility = ViewStates.Gone;
            }
        }
        /// <summary>
        /// This handler and the four below it each open a fixed external page in whatever app
        /// handles ACTION_VIEW for that URI.
        /// </summary>
        private void Linkedin_Click(object sender, EventArgs e)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse("https://www.linkedin.com/company/daltenia");
            Intent intent = new Intent(Intent.ActionView, uri);
            this.StartActivity(intent);
        }
        private void Bot_Click(object sender, EventArgs e)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse("https://telegram.me/DalteniaOfficial_bot");
            Intent intent = new Intent(Intent.ActionView, uri);
            this.StartActivity(intent);
        }
        private void Telegram_Click(object sender, EventArgs e)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse("https://telegram.me/Daltenia");
            Intent intent = new Intent(Intent.ActionView, uri);
            this.StartActivity(intent);
        }
        private void Insta_Click(object sender, EventArgs e)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse("https://instagram.com/daltenia.official/");
            Intent intent = new Intent(Intent.ActionView, uri);
            this.StartActivity(intent);
        }
        private void Aparat_Click(object sender, EventArgs e)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse("http://www.aparat.com/daltenia/");
            Intent intent = new Intent(Intent.ActionView, uri);
            this.StartActivity(intent);
        }

        /// <summary>
        /// Each handler is removed and then added again, so calling Socials repeatedly never
        /// attaches duplicates. If a button is missing, the exception stops wiring for the buttons
        /// after it.
        /// </summary>
        private void Socials(LinearLayout mn)
        {
            try
            {
                var hw_linkedin_btn = mn.FindViewById<ImageButton>(Resource.Id.hw_socials_1);
                hw_linkedin_btn.Click -= Linkedin_Click;
                hw_linkedin_btn.Click += Linkedin_Click;
                var bot_btn = mn.FindViewById<ImageButton>(Resource.Id.hw_socials_2);
                bot_btn.Click -= Bot_Click;
                bot_btn.Click += Bot_Click;
                var hw_telegram_btn = mn.FindViewById<ImageButton>(Resource.Id.hw_socials_3);
                hw_telegram_btn.Click -= Telegram_Click;
                hw_telegram_btn.Click += Telegram_Click;
                var hw_insta_btn = mn.FindViewById<ImageButton>(Resource.Id.hw_socials_4);
                hw_insta_btn.Click -= Insta_Click;
                hw_insta_btn.Click += Insta_Click;
                var hw_aparat_btn = mn.FindViewById<ImageButton>(Resource.Id.hw_socials_5);
                hw_aparat_btn.Click -= Aparat_Click;
                hw_aparat_btn.Click += Aparat_Click;
            }
            catch
            { }
        }
        #endregion
        #region Vocher
        /// <summary>
        /// Asks for confirmation first. Only the confirming button, through LastBtn1, runs the
        /// voucher request.
        /// </summary>
        private void EnableVocher()
        {
            try
            {
                Action Enable = new Action(() => {
                    // The voucher field is looked up and read only when the user confirms, so the
                    // code sent is whatever is typed at that moment.
                    var VocherID = (EditText)this.FindViewById(Resource.Id.Vocher);
                    ShowProgressDialog("در حال فعال سازی کد تخفیف...");
                    try
                    {
                        new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                            try
                            {
                                WCFRestClient.WCFRequest request = new WCFRestClient.WCFRequest();
                                request.Function = "ApplyVouchers/" + VocherID.Text + "?T=" + SessionInfo.Token;
                                request.Method = WCFRestClient.Methods.GET;
                                DefaultResponse response = rClient.Execute<DefaultResponse>(request);
                                // If the server reports that the session has logged out,
                                // Relogin(false) refreshes SessionInfo.Token. The request is
                                // rebuilt with the new token and retried once.
                                if (response.LogedOut)
                                {
                                    Relogin(false);
                                    request.Function = "ApplyVouchers/" + VocherID.Text + "?T=" + SessionInfo.Token;
                                    response = rClient.Execute<DefaultResponse>(request);
                                }
                                ShowMessage(response.Message, "فعال سازی کد تخفیف", "تایید", "", "", MsgButtons.OK);
                            }
                            catch
                            {
                                ShowMessage("در هنگام فعال سازی کد تخفیف مشکلی به وجود آمده است. لطفا مجددا تلاش نمایید.", "فعال سازی کد تخفیف", "تایید", "", "", MsgButtons.OK);
                            }
                            // HideProgressDialog runs after both the success and the error path,
                            // so the spinner always closes.
                            HideProgressDialog();
                        })).Start();
                    }
                    catch { }
                });
                // Enable must be stored in LastBtn1 before ShowMessage, because the confirming
                // button calls LastBtn1.
                LastBtn1 = (object b, EventArgs c) => { Enable.Invoke(); };
                ShowMessage("آیا مایل به فعال سازی کد تخفیف هستید؟", "فعال سازی کد تخفیف", "خیر", "بله", "", MsgButtons.YesNo);

            }
            catch
            {
            }
        }
        #endregion
        #region Pay
        /// <summary>
        /// Confirms the top-up amount, then opens the payment page in a browser. The page's
        /// back_url returns to the app through a deep link with action=payment and a message value,
        /// which the payment branch of OnCreate reads.
        /// </summary>
        private void Pay()
        {
            try
            {
                var PayPrice = (EditText)this.FindViewById(Resource.Id.panel_user_pay);
                Action ButClick = new Action(() => {
                    try
                    {
                        // The amount text is escaped with Uri.EscapeDataString and read only when
                        // the user confirms. back_url is already percent-encoded so its own '&'
                        // and '=' stay inside that single parameter.
                        string url2 = "https://panel.example/app.php?ndpassword=" + SessionInfo.CurrentUser.ndpasswordHash + "&action=just_pay&username=" + SessionInfo.UserName + "&value=" + Uri.EscapeDataString(PayPrice.Text) + "&back_url=myhiweb%3A%2F%2Fpanel%3Faction%3Dpayment%26message%3Dmessage_value";
                        Android.Content.Intent browserIntent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                        browserIntent.SetData(Android.Net.Uri.Parse(url2));
                        StartActivity(browserIntent);
                    }
                    catch { }
                });
                LastBtn1 = (object b, EventArgs c) => { ButClick.Invoke(); };
                // Example: an input of 250000 formats with "{0:N}" as "250,000.00", and removing
                // ".00" gives "250,000". The "/00" replace covers cultures that use '/' as the
                // decimal separator. If the input is not numeric, Convert throws and no dialog
                // appears.
                string show1 = (string.Format("{0:N}", Convert.ToInt64(PayPrice.Text)).Replace(".00", "").Replace("/00", "")) + " ریال";
                ShowMessage("آیا برای افزایش " + show1 + " به حساب کاربری خود اطمینان دارید؟", "افزایش اعتبار", "خیر", "بله", "", MsgButtons.YesNo);
            }
            catch { }
        }
        #endregion
        #endregion
    }
}
