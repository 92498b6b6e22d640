/*
 * Keeps the activity's login session alive and runs its live support chat. LoadInfo sends the
 * session token and position to the server. If the server asks for a new login, it posts the
 * stored credentials to Authenticate and saves the token it gets back; Relogin wraps this with
 * loading from storage and delayed retries. GotoChatPage builds or reuses ChatLayout and starts a
 * 1.5 s timer that polls SessionInfo.ChatClient. Each poll result goes to OnMessageReceive, which
 * adds views per message status on the UI thread and stops the timer when the chat ends.
 * SessionInfo is the state they share: token, credentials, CurrentUser, NavPage and the chat
 * client.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.Locations;
using Android.Animation;

using System.Reflection;
using SharpShowcaseView;
using static LiveZillaV7.LiveZillav7Client;

namespace MyDaltenia
{
    public partial class main : AppCompatActivity, ILocationListener, Animator.IAnimatorListener, IOnShowcaseEventListener
    {
        /// <summary>
        /// Asks the server for the current user by token and position, and returns true only when
        /// the user ends up logged in, either straight from GetInfo or after a successful
        /// Authenticate. FirstPage true also runs AfterLogin on success. Every branch that reaches
        /// the server replaces SessionInfo.CurrentUser with its reply. A ForceUpdate reply shows an
        /// update dialog and returns false.
        /// </summary>
        private bool LoadInfo(bool FirstPage)
        {

            bool ret = false;
            // An empty token gets a fresh random Guid so the GetInfo query always carries a T
            // value; Authenticate may later replace it with a server-issued one.
            if (SessionInfo.Token == Guid.Empty)
            {
                SessionInfo.Token = Guid.NewGuid();
            }

            WCFRestClient.WCFRequest Req = new WCFRestClient.WCFRequest();
            // en-US fixes the decimal separator as a dot whatever the device locale is, so the
            // query stays parseable; "0.0000" keeps four decimals, e.g. 51.38901 becomes
            // "51.3890", and the Replace turns any slash separator into a dot as a second guard.
            CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
            Req.Function =
                  "GetInfo?"
                + "T=" + SessionInfo.Token.ToString() + "&"
                + "Lat=" + SessionInfo.Lat.ToString("0.0000", culture).Replace("/", ".") + "&"
                + "Lng=" + SessionInfo.Lng.ToString("0.0000", culture).Replace("/", ".") ;
            Req.Method = WCFRestClient.Methods.GET;

            // The reply is deserialized into UserInfo and its flags are tested in the order
            // LogedIn, Relogin, ForceUpdate, so a logged-in reply wins over the other two.
            SessionInfo.CurrentUser = rClient.Execute<UserInfo>(Req);

            if (SessionInfo.CurrentUser.LogedIn)
            {
                SessionInfo.CurrentUser.LogedIn = true;
                ret = true;

                if (FirstPage)
                {
                    AfterLogin();
                }
            }
            else if (SessionInfo.CurrentUser.Relogin)
            {
                // The hash input is the digit-normalized password followed by the digit-normalized
                // username, e.g. password "abc" and username 912 hash the string "abc912"; the
                // hash and the password are then passed to Encryption.Encrypt for the Key field.
                string PassMD5 = Tools.CalculateMD5Hash(Tools.ToEnglishDigit(SessionInfo.Password) + Tools.ToEnglishDigit(SessionInfo.UserName.ToString()));


                LoginInfoRest input = new LoginInfoRest();
                // The username must be all digits after ToEnglishDigit; otherwise Convert.ToInt64
                // throws, the exception leaves LoadInfo, and Relogin's catch retries.
                input.Username = Convert.ToInt64(Tools.ToEnglishDigit(SessionInfo.UserName.ToString()));
                input.Password = SessionInfo.Password;
                input.Key = Tools.ByteArrayToString(Encryption.Encrypt(PassMD5, Tools.ToEnglishDigit(SessionInfo.Password)));
                // The app's version code and the device SDK level travel with the credentials in
                // the Authenticate body.
                input.Version = PackageManager.GetPackageInfo(PackageName, 0).VersionCode.ToString();
                input.OSVersion = Build.VERSION.Sdk.ToString();
                // Position is narrowed from the stored values to float for the request body.
                input.Lat = Convert.ToSingle(SessionInfo.Lat);
                input.Lng = Convert.ToSingle(SessionInfo.Lng);
                input.Phone = Tools.getDeviceName();

                WCFRestClient.WCFRequest AuthReq = new WCFRestClient.WCFRequest();
                AuthReq.bodyType = WCFRestClient.BodyType.JSON;
                AuthReq.Function = "Authenticate";
                AuthReq.PostData = input;
                AuthReq.Method = WCFRestClient.Methods.POST;

                // The Authenticate reply overwrites CurrentUser, so on failure its Message is the
                // text shown in the login dialog below.
                SessionInfo.CurrentUser = rClient.Execute<UserInfo>(AuthReq);



                if (SessionInfo.CurrentUser.LogedIn)
                {
                    // The server-issued token replaces the local one, and SessionInfo is persisted
                    // so later GetInfo calls and restarts use it.
                    SessionInfo.Token = SessionInfo.CurrentUser.Token;
                    SessionInfo.CurrentUser.LogedIn = true;
                    ret = true;
                    Tools.Save(SessionInfo, this);
                    if (FirstPage)
                    {
                        AfterLogin();
                    }
                }
                else
                {
                    // A failed authentication moves to the login page and shows the server message
                    // with a single OK button; ret stays false.
                    GotoLoginPage();
                    ShowMessage(SessionInfo.CurrentUser.Message, "ورود به سیستم", "تایید", "", "", MsgButtons.OK);

                }
            }
            else if (SessionInfo.CurrentUser.ForceUpdate)
            {
                // Errors while preparing or showing the update dialog are swallowed, so LoadInfo
                // still returns false normally.
                try
                {
                    // LastBtn is set before ShowMessage; its lambda opens a fixed store URI
                    // through an ActionView intent.
                    LastBtn = (object b, EventArgs c) =>
                    {

                        var uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=ir.daltenia.soft.myhiweb");
                        var intent = new Intent(Intent.ActionView, uri);
                        StartActivity(intent);
                    };

                    ShowMessage(SessionInfo.CurrentUser.Message, "نسخه جدید نرم افزار", "بروزرسانی", "", "", MsgButtons.Do);


                }
                catch (Exception)
                {

                }


            }

            // Only the two logged-in paths set ret, so GetInfo replies with none of the three
            // flags also give false.
            return ret;

        }



        /// <summary>
        /// Restores the session and refreshes user info, returning LoadInfo's result. It blocks the
        /// calling thread with Thread.Sleep between attempts, so the caller's thread matters.
        /// Failed attempts count up through Tries: calls with Tries 0 to 3 run, and a call with 4
        /// returns false at once, giving at most four counted attempts. A stored user who is not
        /// logged in gives false with no network call.
        /// </summary>
        public bool Relogin(bool FirstPage, int Tries = 0)
        {
            bool ret = false;
            if (Tries > 3)
                return ret;
            try
            {
                if (!SessionInfo.isOffline)
                {

                    try
                    {

                        // TokenLoaded keeps storage from being reread on every call; it is reread
                        // only the first time or when CurrentUser is missing.
                        if (!TokenLoaded || SessionInfo.CurrentUser == null)
                        {
                            SessionInfo = Tools.GetToken(this);
                            TokenLoaded = true;
                        }

                        // If the loaded session has no CurrentUser, this dereference throws and
                        // the catch below sleeps and retries with a higher Tries.
                        if (SessionInfo.CurrentUser.LogedIn)
                        {
                            ret = LoadInfo(FirstPage);
                        }
                        else
                        {
                            ret = false;
                        }


                    }
                    catch (Exception)
                    {
                        // Any failure inside LoadInfo, including network and parse errors, lands
                        // here and is retried after a 2 s pause.
                        System.Threading.Thread.Sleep(2000);
                        ret = Relogin(FirstPage, Tries + 1);
                    }

                }
                else
                {
                    // While isOffline stays true, the method waits 5 s and calls itself again with
                    // Tries at its default 0.
                    System.Threading.Thread.Sleep(5000);
                    ret = Relogin(FirstPage);
                }

            }
            catch
            {

                try
                {

                    // Reaching the outer catch means the failure was outside the inner try, for
                    // example while reading isOffline; the stored session is reset to a new
                    // SessionInfo and saved before the counted retry.
                    SessionInfo = new SessionInfo();
                    Tools.Save(SessionInfo, this);

                }
                catch (Exception)
                {


                }

                // 5 s pause, then a retry with Tries + 1, so this path is also limited by the
                // check at the top.
                System.Threading.Thread.Sleep(5000);
                ret = Relogin(FirstPage, Tries + 1);

            }

            return ret;
        }







        /// <summary>
        /// Reads an embedded manifest resource from this activity's assembly into a byte array, or
        /// returns null when r names no resource. r must match the manifest resource name exactly.
        /// </summary>
        public byte[] ImageDataFromResource(string r)
        {

            var assembly = this.GetType().GetTypeInfo().Assembly;

            byte[] imageData = null;

            // The using block disposes the stream whether or not it was found.
            using (var resFilename = assembly.GetManifestResourceStream(r))
            {
                if (resFilename != null)
                {
                    // The buffer is sized from the stream Length, and the cast to int limits the
                    // read to int.MaxValue bytes.
                    long imageDataLength = resFilename.Length;
                    imageData = new byte[imageDataLength];

                    resFilename.Read(imageData, 0, (int)imageDataLength);
                }
            }

            return imageData;
        }


        /// <summary>
        /// Renders a batch of chat poll results into ChatLayout. Each lzMsg's Status picks a
        /// branch, and statuses not listed are ignored. Most branches add a centered chat0 notice
        /// or a chat1 message bubble and raise a notification. When the user is off the chat page
        /// (NavPage != 4), they also show a dialog whose second button opens the chat. The stopped
        /// and unavailable branches stop ChatTimer and set LastStatus to STOPPED, which makes
        /// GotoChatPage start a fresh layout next time.
        /// </summary>
        void OnMessageReceive(List<lzMsg> msgs, string IDs)
        {

            // Poll results arrive from the timer or its awaited continuation, not the UI thread,
            // so all view work is posted to the UI thread; an exception ends processing of the
            // rest of that batch.
            this.RunOnUiThread(() =>
            {
                try
                {
                    // Limits the notification and dialog for ordinary messages to the first
                    // non-empty one per batch, e.g. a batch of three operator messages adds three
                    // bubbles but gives one notification and at most one dialog.
                    bool ShowShowCase = false;
                    foreach (var msg in msgs)
                    {
                        // An operator was assigned: the notice text is a fixed sentence followed
                        // by msg.Name.
                        if (msg.Status == lzStatus.STATUS_ACTIVE || msg.Status == lzStatus.STATUS_ALOCATED)
                        {
                            LinearLayout root = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.chat0, null);
                            TextView lblTemp = (TextView)root.FindViewById(Resource.Id.textView1);
                            lblTemp.Text = "شما با موفقیت به اتاق چت متصل شدید. لطفا پیغام خود را ارسال نمایید. پاسخگوی شما:\r\n" + msg.Name;

                            Tools.ShowNotification(this, "گفتگوی آنلاین", lblTemp.Text);

                            // NavPage 4 is the value GotoChatPage sets for the chat screen, so the
                            // dialog appears only when the user is elsewhere.
                            if (SessionInfo.NavPage != 4)
                            {
                                // LastBtn1 opens the chat page; LastBtn and LastBtn2 are replaced
                                // with no-ops so an earlier assignment, such as the store handler
                                // set in LoadInfo, is not kept for this dialog.
                                LastBtn1 = (object sender1, EventArgs e1) =>
                                {
                                    ShowPage4();
                                };
						
						        LastBtn=(sender,args)=>{};
						        LastBtn2=(sender,args)=>{};
						        ShowMessage(lblTemp.Text,"گفتگوی آنلاین","بستن","مشاهده","",MsgButtons.YesNo);
                    

                                
                                
                            }

                            LinearLayout.LayoutParams param1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                            param1.SetMargins(20, 20, 20, 20);
                            param1.Gravity = GravityFlags.CenterHorizontal;
                            // ChatLayout outlives the chat screen, so views are appended even when
                            // another page is showing and appear when the chat page is opened
                            // again.
                            ChatLayout.AddView(root, param1);

                            // FindViewById returns non-null only when the current content view
                            // holds chatpage, so the loading image and send button are touched
                            // only while that view is showing.
                            if (FindViewById(Resource.Id.chatpage) != null)
                            {
                                FindViewById(Resource.Id.imgloading).Visibility = ViewStates.Gone;
                                FindViewById(Resource.Id.btnsendmsg).Enabled = true;

                                root.Focusable = true;
                                root.FocusableInTouchMode = true;
                                root.RequestFocus();



                                if (FindViewById(Resource.Id.root) != null)
                                {

                                    // The 200 ms delay lets the new view be laid out before
                                    // scrolling, so FullScroll reaches the real bottom instead of
                                    // the old height.
                                    FindViewById(Resource.Id.root).PostDelayed(() =>
                                    {
                                        FindViewById<ScrollView>(Resource.Id.root).FullScroll(FocusSearchDirection.Down);
                                    }, 200);

                                }




                            }


                            // SessionInfo is persisted after the operator assignment has been
                            // shown.
                            Tools.Save(SessionInfo, this);
                        }
                        else if (msg.Status == LiveZillaV7.LiveZillav7Client.lzStatus.STATUS_MESSAGE || msg.Status == LiveZillaV7.LiveZillav7Client.lzStatus.STATUS_SYSTEM || msg.Status == LiveZillaV7.LiveZillav7Client.lzStatus.STATUS_FILE)
                        {

                            string strmsg = "";
                            string stroname = "";
						
						
                            // System messages take the else branch as a centered notice; messages
                            // and files get HTML stripped by NoHtml and a left-aligned chat1
                            // bubble with the sender's name.
                            if (msg.Status != LiveZillaV7.LiveZillav7Client.lzStatus.STATUS_SYSTEM)
                            {
                                msg.Msg = Tools.NoHtml(msg.Msg, true);
                                LinearLayout root = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.chat1, null);
                                root.SetGravity(GravityFlags.Left);
                                TextView lblTempName = (TextView)root.FindViewById(Resource.Id.oname);
                                lblTempName.Text = msg.Name;
                                stroname = lblTempName.Text;
                                // The message goes into an EditText with black text, and the
                                // bubble's img view is hidden.
                                EditText lblTempMsg = (EditText)root.FindViewById(Resource.Id.omsg);
                                lblTempMsg.Text = msg.Msg;
                                strmsg = lblTempMsg.Text;

                                root.FindViewById(Resource.Id.img).Visibility = ViewStates.Gone;

                                lblTempMsg.SetTextColor(Android.Graphics.Color.Black);

                                LinearLayout.LayoutParams param1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                                param1.SetMargins(20, 20, 20, 20);
                                ChatLayout.AddView(root, param1);

                                if (FindViewById(Resource.Id.chatpage) != null)
                                {
                                    FindViewById(Resource.Id.btnsendmsg).Enabled = true;


                                    FindViewById(Resource.Id.imgloading).Visibility = ViewStates.Gone;

                                    if (FindViewById(Resource.Id.root) != null)
                                    {

                                        FindViewById(Resource.Id.root).PostDelayed(() =>
                                        {
                                            FindViewById<ScrollView>(Resource.Id.root).FullScroll(FocusSearchDirection.Down);
                                        }, 200);

                                    }

                                    root.Focusable = true;
                                    root.FocusableInTouchMode = true;
                                    root.RequestFocus();
                                }
                                // Only the first non-empty text in the batch notifies; the text is
                                // "name:\r\nmessage".
                                if (!ShowShowCase &&  msg.Msg != null && msg.Msg != "")
                                {
                                        ShowShowCase = true;
								        if(SessionInfo.NavPage != 4)
								        {
                                            
								            LastBtn1 =(object sender1, EventArgs e1)=>{
									            ShowPage4();
								            };
								
								
								            LastBtn=(sender,args)=>{};
								            LastBtn2=(sender,args)=>{};
							                ShowMessage(stroname + ":\r\n" + strmsg,"گفتگوی آنلاین","بستن","مشاهده","",MsgButtons.YesNo);
								        }
                                        // The notification is raised even on the chat page, unlike
                                        // the dialog above it.
                                        Tools.ShowNotification(this, "گفتگوی آنلاین", stroname + ":\r\n" + strmsg);
                                    

                                }
                            }
                            else
                            {
                                // Unlike ordinary messages, every system message in the batch gets
                                // its own notification and, off the chat page, its own dialog.
                                LinearLayout root = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.chat0, null);
                                TextView lblTemp = (TextView)root.FindViewById(Resource.Id.textView1);
                                lblTemp.Text = msg.Msg;

                                Tools.ShowNotification(this, "گفتگوی آنلاین", lblTemp.Text);

                                if (SessionInfo.NavPage != 4)
                                {
                                    LastBtn1 = (object sender1, EventArgs e1) =>
                                    {
                                        ShowPage4();
                                    };


                                    LastBtn = (sender, args) => { };
                                    LastBtn2 = (sender, args) => { };
                                    ShowMessage(lblTemp.Text, "گفتگوی آنلاین", "بستن", "مشاهده", "", MsgButtons.YesNo);
                                }

                                LinearLayout.LayoutParams param1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                                param1.Gravity = GravityFlags.CenterHorizontal;
                                param1.SetMargins(20, 20, 20, 20);
                                param1.Gravity = GravityFlags.CenterHorizontal;
                                ChatLayout.AddView(root, param1);


                                root.Focusable = true;
                                root.FocusableInTouchMode = true;
                                root.RequestFocus();
                            }
                        }
                        else if (msg.Status == LiveZillaV7.LiveZillav7Client.lzStatus.STATUS_WAIT)
                        {
                            // isWaiting latches after the first WAIT status, so repeated WAIT
                            // polls add no further notices while it stays true.
                            if (!SessionInfo.ChatClient.isWaiting)
                            {
                                SessionInfo.ChatClient.isWaiting = true;
                                LinearLayout root = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.chat0, null);
                                TextView lblTemp = (TextView)root.FindViewById(Resource.Id.textView1);
                                lblTemp.Text = msg.Msg;

                                Tools.ShowNotification(this, "گفتگوی آنلاین", lblTemp.Text);

                                if (SessionInfo.NavPage != 4)
                                {
                                    LastBtn1 = (object sender1, EventArgs e1) =>
                                    {
                                        ShowPage4();
                                    };


                                    LastBtn = (sender, args) => { };
                                    LastBtn2 = (sender, args) => { };
                                    ShowMessage(lblTemp.Text, "گفتگوی آنلاین", "بستن", "مشاهده", "", MsgButtons.YesNo);
                                }

                                LinearLayout.LayoutParams param1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                                param1.Gravity = GravityFlags.CenterHorizontal;
                                param1.SetMargins(20, 20, 20, 20);
                                param1.Gravity = GravityFlags.CenterHorizontal;
                                ChatLayout.AddView(root, param1);


                                root.Focusable = true;
                                root.FocusableInTouchMode = true;
                                root.RequestFocus();
                            }

                        }
                        else if (msg.Status == LiveZillaV7.LiveZillav7Client.lzStatus.STATUS_OFFLINE)
                        {


                            // Offline adds a fixed notice but leaves ChatTimer running, so polling
                            // continues and a later status can still arrive.
                            LinearLayout root = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.chat0, null);
                            TextView lblTemp = (TextView)root.FindViewById(Resource.Id.textView1);
                            lblTemp.Text = "در حال حاضر تمامی اپراتور ها در حال گفتگو هستند. می توانید منتظر بمانید تا به اولین اپراتور آزاد متصل شوید.";

                            Tools.ShowNotification(this, "گفتگوی آنلاین", lblTemp.Text);

                            if (SessionInfo.NavPage != 4)
                            {
                                LastBtn1 = (object sender1, EventArgs e1) =>
                                {
                                    ShowPage4();
                                };

                                LastBtn = (sender, args) => { };
                                LastBtn2 = (sender, args) => { };
                                ShowMessage(lblTemp.Text, "گفتگوی آنلاین", "بستن", "مشاهده", "", MsgButtons.YesNo);
                            }

                            LinearLayout.LayoutParams param1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                            param1.Gravity = GravityFlags.CenterHorizontal;
                            param1.SetMargins(20, 20, 20, 20);
                            param1.Gravity = GravityFlags.CenterHorizontal;
                            ChatLayout.AddView(root, param1);

                            root.Focusable = true;
                            root.FocusableInTouchMode = true;
                            root.RequestFocus();
                        }
                        else if (msg.Status == LiveZillaV7.LiveZillav7Client.lzStatus.STATUS_STOPPED)
                        {

                            // A stopped chat halts polling; both Stop and Enabled = false leave
                            // the timer disabled.
                            ChatTimer.Stop();
                            ChatTimer.Enabled = false;
                            LinearLayout root = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.chat0, null);
                            TextView lblTemp = (TextView)root.FindViewById(Resource.Id.textView1);
                            lblTemp.Text = "گفتگوی شما به پایان رسید.";

                            Tools.ShowNotification(this, "گفتگوی آنلاین", lblTemp.Text);

                            if (SessionInfo.NavPage != 4)
                            {
                                LastBtn1 = (object sender1, EventArgs e1) =>
                                {
                                    ShowPage4();
                                };

                                LastBtn = (sender, args) => { };
                                LastBtn2 = (sender, args) => { };
                                ShowMessage(lblTemp.Text, "گفتگوی آنلاین", "بستن", "مشاهده", "", MsgButtons.YesNo);
                            }

                            LinearLayout.LayoutParams param1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                            param1.Gravity = GravityFlags.CenterHorizontal;
                            param1.SetMargins(20, 20, 20, 20);
                            ChatLayout.AddView(root, param1);

                            if (FindViewById(Resource.Id.chatpage) != null)
                            {
                                FindViewById(Resource.Id.imgloading).Visibility = ViewStates.Gone;

                                root.Focusable = true;
                                root.FocusableInTouchMode = true;
                                root.RequestFocus();

                                if (FindViewById(Resource.Id.root) != null)
                                {

                                    FindViewById(Resource.Id.root).PostDelayed(() =>
                                    {
                                        FindViewById<ScrollView>(Resource.Id.root).FullScroll(FocusSearchDirection.Down);
                                    }, 200);

                                }




                            }
                            // STOPPED makes the next GotoChatPage discard this layout and start
                            // with an empty history.
                            SessionInfo.ChatClient.LastStatus = lzStatus.STATUS_STOPPED;
                        }
                        else if (msg.Status == LiveZillaV7.LiveZillav7Client.lzStatus.STATUS_UNAVAILABLE)
                        {
                            LinearLayout root = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.chat0, null);
                            TextView lblTemp = (TextView)root.FindViewById(Resource.Id.textView1);
                            lblTemp.Text = "در حال حاضر تمامی اپراتور ها در حال گفتگو هستند. لطفا مجددا تلاش نمایید.";

                            Tools.ShowNotification(this, "گفتگوی آنلاین", lblTemp.Text);

                            if (SessionInfo.NavPage != 4)
                            {
                                LastBtn1 = (object sender1, EventArgs e1) =>
                                {
                                    ShowPage4();
                                };

                                LastBtn = (sender, args) => { };
                                LastBtn2 = (sender, args) => { };
                                ShowMessage(lblTemp.Text, "گفتگوی آنلاین", "بستن", "مشاهده", "", MsgButtons.YesNo);
                            }

                            LinearLayout.LayoutParams param1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                            param1.Gravity = GravityFlags.CenterHorizontal;
                            param1.SetMargins(20, 20, 20, 20);
                            ChatLayout.AddView(root, param1);
                            // Unavailable is handled like stopped: polling halts and LastStatus is
                            // set to STOPPED rather than UNAVAILABLE, so GotoChatPage treats it as
                            // an ended chat.
                            ChatTimer.Stop();
                            ChatTimer.Enabled = false;


                            if (FindViewById(Resource.Id.chatpage) != null)
                            {
                                FindViewById(Resource.Id.imgloading).Visibility = ViewStates.Gone;

                                root.Focusable = true;
                                root.FocusableInTouchMode = true;
                                root.RequestFocus();

                                if (FindViewById(Resource.Id.root) != null)
                                {

                                    FindViewById(Resource.Id.root).PostDelayed(() =>
                                    {
                                        FindViewById<ScrollView>(Resource.Id.root).FullScroll(FocusSearchDirection.Down);
                                    }, 200);

                                }




                            }
                            SessionInfo.ChatClient.LastStatus = lzStatus.STATUS_STOPPED;
                        }
                    }





                }
                catch (Exception EX)
                {

                }
            });
        }




        /// <summary>
        /// Shows the chat screen and starts polling. ChatLayout is reused across visits unless it
        /// is absent or the last chat stopped, in which case a new one starts with a waiting
        /// notice. The layout is then moved into the ScrollView root and the send button is wired.
        /// On the first visit (Started false) a new chat client is made and a 1.5 s poll timer
        /// started. The page is recorded in NavPage last.
        /// </summary>
        void GotoChatPage()
        {

            // SetContentView replaces the whole view tree, so every FindViewById below searches
            // the newly inflated chat layout.
            SetContentView(Resource.Layout.t_chat);

            try
            {

                Menu();

                // Reusing the layout keeps earlier messages on screen; STOPPED forces a clean
                // start.
                if (ChatLayout == null || SessionInfo.ChatClient.LastStatus == LiveZillaV7.LiveZillav7Client.lzStatus.STATUS_STOPPED)
                {
                    ChatLayout = new LinearLayout(this);
                    ChatLayout.Orientation = Orientation.Vertical;
                    ChatLayout.Clickable = true;



                    try
                    {
                        // Layout transitions animating added and removed message views are enabled
                        // only when Sdk is above 19.
                        if (Sdk > 19)
                        {
                            LayoutTransition layoutTransition = new LayoutTransition();


                            layoutTransition.EnableTransitionType(LayoutTransitionType.ChangeAppearing);
                            layoutTransition.EnableTransitionType(LayoutTransitionType.ChangeDisappearing);
                            layoutTransition.EnableTransitionType(LayoutTransitionType.Appearing);
                            layoutTransition.EnableTransitionType(LayoutTransitionType.Changing);
                            layoutTransition.EnableTransitionType(LayoutTransitionType.Disappearing);







                            ChatLayout.LayoutTransition = layoutTransition;



                        }

                    }
                    catch (Exception EX)
                    {

                    }
                    // Tapping the message list hides the soft keyboard.
                    ChatLayout.Click += (sender, e) =>
                    {

                        HideKb();

                    };

                    LinearLayout root = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.chat0, null);

                    TextView lblTemp = (TextView)root.FindViewById(Resource.Id.textView1);
                    lblTemp.Text = "لطفا اندکی صبر نمایید تا به اولین اپراتور آزاد متصل شوید...";

                    LinearLayout.LayoutParams param1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                    param1.Gravity = GravityFlags.CenterHorizontal;
                    param1.SetMargins(20, 20, 20, 20);
                    ChatLayout.AddView(root, param1);

                }
                else
                {
                    // When resuming a chat that is still live, the loading image is hidden and
                    // sending enabled now, instead of waiting for OnMessageReceive to do it.
                    if (SessionInfo.ChatClient.LastStatus != lzStatus.STATUS_OFFLINE && SessionInfo.ChatClient.LastStatus != lzStatus.STATUS_STOPPED)
                    {
                        FindViewById(Resource.Id.imgloading).Visibility = ViewStates.Gone;
                        FindViewById(Resource.Id.btnsendmsg).Enabled = true;
                    }
                }

                // A view can have only one parent, and ChatLayout may still sit in the ScrollView
                // of a previous chat screen, so it is detached before being added again.
                if (ChatLayout.Parent != null)
                {
                    ((ViewGroup)ChatLayout.Parent).RemoveView(ChatLayout);
                }

                FindViewById<ScrollView>(Resource.Id.root).AddView(ChatLayout, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));

                if (FindViewById(Resource.Id.root) != null)
                {

                    FindViewById(Resource.Id.root).PostDelayed(() =>
                    {
                        FindViewById<ScrollView>(Resource.Id.root).FullScroll(FocusSearchDirection.Down);
                    }, 200);

                }


                // Empty text is not sent; otherwise the text goes to SendMessage and the keyboard
                // is hidden.
                FindViewById<ImageButton>(Resource.Id.btnsendmsg).Click += (sender, e) =>
                {


                    try
                    {

                        var txtsendmsg = (TextView)FindViewById(Resource.Id.txtsendmsg);
                        if (txtsendmsg.Text != "")
                        {
                            SendMessage(txtsendmsg.Text);
                            HideKb();
                        }
                    }
                    catch (Exception EX)
                    {

                    }

                };




                // RequestStart is a busy flag shared by ChatAct and the timer callback: ticks are
                // skipped while a GetResponseClient call is still in flight. It is a captured
                // local, so each visit has its own flag.
                var RequestStart = false;

                try
                {


                    Action ChatAct;
                    // An async lambda stored as Action runs as fire-and-forget: the timer tick
                    // returns at the first await. The response's lzMsg list and ResponseID go to
                    // OnMessageReceive, which moves the work onto the UI thread.
                    ChatAct = async () =>
                    {

                        try
                        {
                            RequestStart = true;
                            try
                            {

                                var response = await SessionInfo.ChatClient.GetResponseClient();

                                OnMessageReceive(response.lzMsg, response.ResponseID);
                            }
                            catch (Exception EX)
                            {

                            }

                            // The flag is cleared even after a failed request, because the inner
                            // catch swallows it, so the next tick tries again.
                            RequestStart = false;
                        }
                        catch (Exception EX)
                        {

                        }
                    };

                    try
                    {


                        // A null ChatClient gets a placeholder so its CliCookie can be read just
                        // below.
                        if (SessionInfo.ChatClient == null)
                        {
                            SessionInfo.ChatClient = new LiveZillaV7.LiveZillav7Client();
                        }
                        // The Started field makes client setup and the timer happen once; later
                        // visits keep the running timer. The new client replaces the old one but
                        // keeps CliCookie.
                        if (!Started)
                        {
                            var tempChatClient = new LiveZillaV7.LiveZillav7Client();
                            tempChatClient.CliCookie = SessionInfo.ChatClient.CliCookie;

                            SessionInfo.ChatClient = tempChatClient;


                            // The client is initialized as a support chat with the user's full
                            // name and username; the last two arguments are empty strings.
                            SessionInfo.ChatClient.init(LiveZillaV7.LiveZillav7Client.ChatType.support, SessionInfo.CurrentUser.FullName, SessionInfo.UserName.ToString(), "", "");


                            // Ticks every 1500 ms; e.g. a poll that takes 4 s spans two ticks, and
                            // both are skipped by RequestStart.
                            ChatTimer = new System.Timers.Timer(1500);
                            ChatTimer.Elapsed += delegate
                            {
                                if (!RequestStart)
                                {
                                    ChatAct();
                                }
                            };

                            ChatTimer.Enabled = true;
                            ChatTimer.Start();

                            Started = true;
                        }
                    }
                    catch (Exception EX)

                    {


                        // If creating or initializing the client throws, the timer is still
                        // started with whatever ChatClient exists, so polling begins anyway.
                        try
                        {



                            if (!Started)
                            {

                                ChatTimer = new System.Timers.Timer(1500);
                                ChatTimer.Elapsed += delegate
                                {
                                    if (!RequestStart)
                                    {
                                        ChatAct();
                                    }
                                };

                                ChatTimer.Enabled = true;
                                ChatTimer.Start();
                                Started = true;

                            }


                        }
                        catch (Exception EX1)
                        {

                        }




                    }







                }
                catch (Exception EX)
                {

                }

                // PrevPage keeps the page the user came from, and NavPage 4 is what
                // OnMessageReceive checks before showing dialogs; an exception that reaches the
                // outer catch skips both.
                SessionInfo.PrevPage = SessionInfo.NavPage;
                SessionInfo.NavPage = 4;
            }
            catch (Exception EX)
            {

            }





        }






        /// <summary>
        /// Stores the first enabled location provider that meets fine accuracy, or an empty string
        /// when there is none; if a call throws, _locationProvider keeps its previous value.
        /// </summary>
        private void InitializeLocationManager()
        {
            try
            {
                locMgr = (LocationManager)GetSystemService(Context.LocationService);
                Criteria criteriaForLocationService = new Criteria { Accuracy = Accuracy.Fine };
                IList<string> acceptableLocationProviders = locMgr.GetProviders(criteriaForLocationService, true);

                if (acceptableLocationProviders.Count > 0)
                {
                    _locationProvider = acceptableLocationProviders[0];
                }
                else
                {
                    _locationProvider = string.Empty;
                }


            }
            catch (Exception EX)
            {

            }
        }

        /// <summary>
        /// Shows the support overlay; a failure, such as the overlay being missing from the current
        /// content view, is ignored.
        /// </summary>
        void OpenSupport()
        {

            try
            {

                    FindViewById<LinearLayout>(Resource.Id.layoutsupportoverlay).Visibility = ViewStates.Visible;
                    

                }
                catch (Exception EX)
                {

                }







        }


        /// <summary>
        /// Hides the support overlay; as in OpenSupport, a missing view only causes a swallowed
        /// exception.
        /// </summary>
        void CloseSupport()
        {

            try
            {


                FindViewById<LinearLayout>(Resource.Id.layoutsupportoverlay).Visibility = ViewStates.Gone;


            }
            catch (Exception EX)
            {

            }
        }





    }
}
