/*
 * Implements the post-login home screen of the main activity, its charge-credit panel and its
 * in-layout message box. AfterLogin runs on the UI thread and inflates the body layout. It shows
 * pending server messages, wires the profile picture upload and cancel buttons, the support and
 * chat buttons, the star rating and the user labels, and records the page change in SessionInfo.
 * The profile upload runs on a background thread that posts to the shared rClient, re-logs in once
 * if the session has expired, and reports through ShowMessage. ShowMessage reuses a single
 * msg_layout for every dialog kind and rebinds the button handlers on each call. ShowCharginLayout
 * opens the charge panel.
 */
using Android.Widget;
using System;
using Android.Support.V7.App;
using Android.Views;
using Android.Support.V4.Widget;
using System.Collections.Generic;
using Android.Graphics;
using Android.Locations;
using Android.Animation;
using Android.Util;
using System.IO;

namespace MyDaltenia
{
    public partial class main : AppCompatActivity, ILocationListener, Animator.IAnimatorListener, SharpShowcaseView.IOnShowcaseEventListener
    {
        /// <summary>
        /// Static, so it is shared by every instance of the activity. AfterLogin reads nav_image
        /// from it right after Menu(), so it must be non-null by then; otherwise the exception
        /// jumps to the outer catch and the rest of the home setup is skipped.
        /// </summary>
        private static LinearLayout menu = null;

        /// <summary>
        /// Session state (token, user, messages, page history) kept static, so it is shared by
        /// every instance of the activity and outlives any single one.
        /// </summary>
        public static SessionInfo SessionInfo = new SessionInfo();
        static ServiceStatus sStatus = new ServiceStatus();
        static bool TokenLoaded = false;
        /// <summary>
        /// The REST base address comes from the MYDALTENIA_REST environment variable when it is
        /// set, with a built-in fallback otherwise. The single static client is reused by every
        /// request in the activity.
        /// </summary>
        public static WCFRestClient rClient = new WCFRestClient(System.Environment.GetEnvironmentVariable("MYDALTENIA_REST") ?? "https://app.example/MyDalteniaRest.svc");
        static bool Started = false;
        /// <summary>
        /// Two distinct integer constants, 1000 and 1001, kept apart so that one can be told from
        /// the other.
        /// </summary>
        public static readonly int PickImageId = 1000;
        public static readonly int PickImageMadarek = 1001;

        /// <summary>
        /// Sets up the home page after a successful login. All the work is marshalled onto the UI
        /// thread, so callers on background threads can call it directly.
        /// </summary>
        void AfterLogin()
        {
            try
            {
                RunOnUiThread(() =>
                {
                    try
                    {
                        // The body layout must be set before any FindViewById below, because every
                        // view lookup depends on it.
                        SetContentView(Resource.Layout.body);
                        Menu();

                        var MsgList = new List<string>();
                        // Only messages not yet shown are collected, and each is flagged Shown. A
                        // later call to AfterLogin therefore does not repeat them.
                        var list = SessionInfo.Messages.FindAll((Message x) => { return !x.Shown; });
                        foreach (var item in list)
                        {
                            MsgList.Add(item.MessageContent);
                            item.Shown = true;
                        }

                        if (MsgList.Count > 0)
                        {
                            // Messages are joined with a blank line between them, so three pending
                            // messages appear as one dialog with three paragraphs. With none
                            // pending, no dialog opens.
                            ShowMessage(string.Join("\r\n\r\n", MsgList), "پیغام", "تایید", "", "", MsgButtons.OK);
                        }

                        iv = FindViewById<ImageView>(Resource.Id.profile);
                        var navImage = menu.FindViewById<ImageView>(Resource.Id.nav_image);
                        iv.Clickable = true;
                        iv.Click += ProfilePictureOnClick;
                        try
                        {
                            // A picture remembered from earlier is restored into both the page
                            // image and the navigation drawer image. A failure on the drawer image
                            // is caught separately, so it does not undo the page image.
                            if (LastProfilePicture != null)
                            {
                                iv = FindViewById<ImageView>(Resource.Id.profile);
                                iv.SetImageDrawable(LastProfilePicture);
                                LastProfilePicture = iv.Drawable;
                                try
                                {
                                    navImage.SetImageDrawable(LastProfilePicture);
                                }
                                catch (System.Exception) { }
                          }
                        }
                        catch (System.Exception) { }

                        Button bn = FindViewById<Button>(Resource.Id.page_setting_loading);
                        Button bn1 = FindViewById<Button>(Resource.Id.page_setting_loading1);
                        // The confirm button uploads the image held in ToUpload. The loading panel
                        // and progress dialog are shown first, and the network work then runs on a
                        // new thread so the UI thread is not blocked.
                        bn.Click += (object b, EventArgs c) =>
                        {
                            try
                            {
                                FindViewById<LinearLayout>(Resource.Id.page_setting_loading_ll).Visibility = ViewStates.Visible;
                                ShowProgressDialog("در حال آپلود ...");
                                new System.Threading.Thread(new System.Threading.ThreadStart(()=>
                                {
                                    try

                                    {
                                        var maxWidth = 200;
                                        var nw = maxWidth;
                                        // Scales the picture to a fixed width of 200 and keeps the
                                        // aspect ratio with integer division. For example, 800
                                        // wide by 600 high gives nh = 600*200/800 = 150. A zero
                                        // width throws, which lands in the catch that shows the
                                        // upload error.
                                        var nh = (ToUpload.Height * maxWidth) / ToUpload.Width;
                                        ToUpload = Bitmap.CreateScaledBitmap(ToUpload, nw, nh, false);

                                        var Stream = new MemoryStream();
                                        // Encodes the scaled bitmap as JPEG at quality 99 into
                                        // memory.
                                        ToUpload.Compress(Bitmap.CompressFormat.Jpeg, 99, Stream);
                                        var arr = Stream.ToArray();

                                        var req = new WCFRestClient.WCFRequest();
                                        req.bodyType = WCFRestClient.BodyType.JSON;
                                        req.Function = "UploadPhoto?T=" + SessionInfo.Token;
                                        // The encoded bytes are turned into a string by
                                        // Tools.ByteArrayToString and wrapped in double quotes, so
                                        // the POST body is a single JSON string value.
                                        req.PostData = "\"" + Tools.ByteArrayToString(arr) + "\"";
                                        req.Timeout = 5000;
                        req.ReadTimeout =15000;
                                        req.WriteTimeout = 30000;
                                        req.Method = WCFRestClient.Methods.POST;
                                        var Resp = rClient.Execute<DefaultResponse>(req);
                                        // An expired session is handled by logging in again and
                                        // retrying once. The Function is rebuilt first because it
                                        // embeds the token, which Relogin may have replaced.
                                        if (Resp.LogedOut)
                                        {
                                            Relogin(false);
                                            req.Function = "UploadPhoto?T=" + SessionInfo.Token;
                                            Resp = rClient.Execute<DefaultResponse>(req);

                                        }
                                        // Progress is hidden and the references are dropped before
                                        // the result dialog. The loading panel is hidden on the UI
                                        // thread because this code runs on the worker thread.
                                        HideProgressDialog();
                                        arr = null;
                                        ToUpload = null;
                                        req = null;
                                        RunOnUiThread(()=>
                                        {
                                            try
                                            {
                                                FindViewById<LinearLayout>(Resource.Id.page_setting_loading_ll).Visibility = ViewStates.Gone;
                                            }
                                            catch (System.Exception) { }
                                        });
                                        // Shows the server's own message text as the upload
                                        // result. ShowMessage posts itself to the UI thread, so
                                        // calling it from the worker is fine.
                                        ShowMessage(Resp.Message, "آپلود تصویر", "تایید", "", "", MsgButtons.OK);
                                    }
                                    catch (System.Exception f)
                                    {
                                        // On any failure the same cleanup runs as on success, and
                                        // a fixed error message is shown instead of a server
                                        // response.
                                        try
                                        {
                                            HideProgressDialog();
                                            RunOnUiThread(() =>
                                            {
                                                try
                                                {
                                                    FindViewById<LinearLayout>(Resource.Id.page_setting_loading_ll).Visibility = ViewStates.Gone;
                                                }
                                                catch (System.Exception) { }
                                            }); ShowMessage("خطا در آپلود تصویر", "آپلود تصویر", "تایید", "", "", MsgButtons.OK);
                                        }
                                        catch (System.Exception) { }
                                    }
                                })).Start();
                            }
                            catch (System.Exception f) { }
                        };
                        // The cancel button hides the loading panel and puts back the remembered
                        // picture, or the default image when none exists. It then frees the
                        // pending bitmap's native memory; if ToUpload is already null, the
                        // exception is swallowed after the image has been restored.
                        bn1.Click += (object b, EventArgs c) =>
                        {
                            try
                            {
                                FindViewById<LinearLayout>(Resource.Id.page_setting_loading_ll).Visibility = ViewStates.Gone;
                                if (LastProfilePicture != null)
                                {
                                    iv.SetImageDrawable(LastProfilePicture);
                                }
                                else
                                {
                                    iv.SetImageResource(Resource.Drawable.image);
                                }
                                ToUpload.Recycle();
                                ToUpload.Dispose();
                            }
                            catch (System.Exception f) { }
                        };
                        ImageView callSupportBtn = FindViewById<ImageView>(Resource.Id.callsupport);
                        // A short tap only shows a hint toast. The actual support call happens on
                        // a long press, which makes an accidental call less likely.
                        callSupportBtn.Click += (object b, EventArgs c) =>
                        {
                            try
                            {
                                Toast.MakeText(this, "برای تماس با پشتیبانی چند لحظه کلید را لمس نمایید", ToastLength.Short).Show();
                            }
                            catch (System.Exception f) { }
                        };
                        callSupportBtn.LongClick += (object b, View.LongClickEventArgs c) =>
                        {
                            try
                            {
                                CallingSupport();
                            }
                            catch (System.Exception f) { }
                        };
                        ImageView chatSupportBtn = FindViewById<ImageView>(Resource.Id.chatsupport);
                        chatSupportBtn.Click += (object b, EventArgs c) =>
                        {
                            try
                            {
                                Toast.MakeText(this, "برای ورود به بخش گفتگوی آنلاین چند لحظه کلید را لمس نمایید", ToastLength.Short).Show();
                            }
                            catch (System.Exception f) { }
                        };
                        // A long press opens the chat page. It also stores the same steps in
                        // ShowPage4, so other code can reopen the chat page later.
                        chatSupportBtn.LongClick += (object b, View.LongClickEventArgs c) =>
                        {
                            try
                            {
                                SetContentView(Resource.Layout.supportchatPage);
                                GotoChatPage();
                                ShowPage4 = () =>
                                {
                                    try
                                    {
                                        SetContentView(Resource.Layout.supportchatPage);
                                        GotoChatPage();
                                    }
                                    catch (System.Exception f) { }
                                };
                            }
                            catch (System.Exception f) { }
                        };

                        ImageView ivSup = FindViewById<ImageView>(Resource.Id.callsupport_img);
                        // Toggles the callsup panel: when the panel is Gone it is opened, and
                        // otherwise it is closed. Nothing happens if the layout has no such panel.
                        ivSup.Click += (object o, EventArgs e) =>
                        {
                            try
                            {
                                LinearLayout sup = FindViewById<LinearLayout>(Resource.Id.callsup);
                                if (sup != null)
                                {
                                    if (sup.Visibility == ViewStates.Gone)
                                    {
                                        OpenSupport();
                                    }
                                    else
                                    {
                                        CloseSupport();
                                    }
                                }
                            }
                            catch (System.Exception f) { }
                        };
                        LoadUsage();
                        TextView tname = (TextView)FindViewById(Resource.Id.nav_name);
                        TextView tuser = (TextView)FindViewById(Resource.Id.nav_user);
                        LinearLayout stars = (LinearLayout)FindViewById(Resource.Id.starscon);

                        // Fills one star image per star the user has, from star1 upward. Stars = 3
                        // lights star1 to star3. Values above 7 fill only the seven existing
                        // stars, and 0 or a negative value fills none.
                        for (int i = 1; i <= SessionInfo.CurrentUser.Stars; i++)
                        {
                            switch (i)
                            {
                                case 1:
                                    ((ImageView)FindViewById(Resource.Id.star1)).SetImageResource(Resource.Drawable.star);
                                    break;
                                case 2:
                                    ((ImageView)FindViewById(Resource.Id.star2)).SetImageResource(Resource.Drawable.star);
                                    break;
                                case 3:
                                    ((ImageView)FindViewById(Resource.Id.star3)).SetImageResource(Resource.Drawable.star);
                                    break;
                                case 4:
                                    ((ImageView)FindViewById(Resource.Id.star4)).SetImageResource(Resource.Drawable.star);
                                    break;
                                case 5:
                                    ((ImageView)FindViewById(Resource.Id.star5)).SetImageResource(Resource.Drawable.star);
                                    break;
                                case 6:
                                    ((ImageView)FindViewById(Resource.Id.star6)).SetImageResource(Resource.Drawable.star);
                                    break;
                                case 7:
                                    ((ImageView)FindViewById(Resource.Id.star7)).SetImageResource(Resource.Drawable.star);
                                    break;
                            }
                        }
                        tname.Text = SessionInfo.CurrentUser.FullName;
                        tuser.Text = SessionInfo.UserName.ToString();
                        // Records the page change: the current page becomes the previous page, and
                        // the home page is recorded as page 1.
                        SessionInfo.PrevPage = SessionInfo.NavPage;
                        SessionInfo.NavPage = 1;
                        // Progress is hidden only when the whole setup succeeds. Any exception
                        // earlier in this block skips this line and the app guide.
                        HideProgressDialog();
                        AppGuide();
                    }
                    catch (System.Exception f) { }
                });
            }
            catch (System.Exception f) { }
        }
        /// <summary>
        /// Opens the charge-credit panel. If the right-hand navigation drawer is open it is closed
        /// first, so the panel is not covered. The work runs on the UI thread.
        /// </summary>
        void ShowCharginLayout()
        {
            RunOnUiThread(() =>
            {
                try
                {
                    DrawerLayout nav = (DrawerLayout)FindViewById(Resource.Id.top_drawer);
                    if (nav != null)
                    {
                        if (nav.IsDrawerOpen((int)GravityFlags.Right))
                        {
                            if (nav != null)
                            {
                                nav.CloseDrawers();
                            }
                        }
                    }
                    try
                    {
                        // The bank button starts payment through Pay(). The close button hides the
                        // panel, disables the amount box and hides the keyboard, so the box only
                        // takes input while the panel is open.
                        FindViewById(Resource.Id.buy_credit_go_to_bank).Click += (object b, EventArgs c) =>
                        {
                            Pay();
                        };
                        TableLayout tlout = (TableLayout)FindViewById(Resource.Id.charge_layout);
                        EditText charge = (EditText)FindViewById(Resource.Id.charge_textbox);
                        tlout.BringToFront();
                        charge.Enabled = true;
                        FindViewById(Resource.Id.buy_credit_close).Click += (object b, EventArgs c) =>
                        {
                            tlout.Visibility = ViewStates.Gone;
                            charge.Enabled = false;
                            HideKb();
                        };
                        // The keyboard is hidden before the panel appears, so it does not cover
                        // the panel.
                        HideKb();
                        tlout.Visibility = ViewStates.Visible;
                    }
                    catch (System.Exception ex) { }
                }
                catch (System.Exception ex) { }
            });
        }
        /// <summary>
        /// Shows a message in the layout's own msg_layout instead of a system dialog. Buttons picks
        /// how many of the three buttons appear and which handlers they get. Btn1Text and Btn2Text
        /// are only used by the modes that show the second and third buttons.
        /// </summary>
        void ShowMessage(string Msg, string Caption, string BtnText, string Btn1Text, string Btn2Text, MsgButtons Buttons)
        {

            RunOnUiThread(() =>
            {
                try
                {
                    // Any progress dialog is closed first, so it does not stay above the message.
                    HideProgressDialog();
                    LayoutInflater inflater = LayoutInflater.From(this);
                    TableLayout view = (TableLayout)FindViewById(Resource.Id.msg_layout);
                    view.BringToFront();
                    TextView msg = (TextView)view.FindViewById(Resource.Id.message_textview);
                    TextView captionView = (TextView)view.FindViewById(Resource.Id.captionview);
                    // Separators and the second and third buttons are hidden first. Each mode
                    // below then shows only what it uses, so nothing from the previous message
                    // remains visible.
                    view.FindViewById(Resource.Id.last_separator).Visibility = ViewStates.Gone;
                    view.FindViewById(Resource.Id.text_separator3).Visibility = ViewStates.Gone;


                    captionView.Text = Caption;
                    Button btn2 = (Button)view.FindViewById(Resource.Id.btn_msg2);
                    btn2.Visibility = ViewStates.Gone;
                    Button btn3 = (Button)view.FindViewById(Resource.Id.btn_msg3);
                    btn3.Visibility = ViewStates.Gone;
                    if (Buttons == MsgButtons.OK)
                    {
                        Button btn1 = (Button)view.FindViewById(Resource.Id.btn_msg1);
                        // LastBtnOld holds the handler that was attached on the previous call, so
                        // removing it clears a stale action. OkClick is removed before it is added
                        // again, so it stays subscribed exactly once however often ShowMessage
                        // runs.
                        btn1.Click -= LastBtnOld;
                        btn1.Text = BtnText;
                        btn1.Click -= OkClick;
                        btn1.Click += OkClick;
                    }
                    else if (Buttons == MsgButtons.Do)
                    {
                        Button btn1 = (Button)view.FindViewById(Resource.Id.btn_msg1);
                        btn1.Click -= LastBtnOld;
                        btn1.Text = BtnText;
                        btn1.Click -= OkClick;
                        btn1.Click += OkClick;
                        // Do mode runs OkClick and then the caller's LastBtn action on the single
                        // button.
                        btn1.Click += LastBtn;
                    }
                    else if (Buttons == MsgButtons.YesNo)
                    {
                        // YesNo mode shows two buttons: the first only runs OkClick, and the
                        // second runs LastBtn1 and then OkClick.
                        Button btn1 = (Button)view.FindViewById(Resource.Id.btn_msg1);
                        btn1.Text = BtnText;
                        btn1.Click -= LastBtnOld;
                        btn1.Click -= OkClick;
                        btn1.Click -= LastBtn;
                        btn1.Click += OkClick;
                        view.FindViewById(Resource.Id.text_separator3).Visibility = ViewStates.Visible;
                        btn2.Text = Btn1Text;
                        btn2.Click -= LastBtnOld1;
                        btn2.Visibility = ViewStates.Visible;
                        btn2.Click -= LastBtn1;
                        btn2.Click += LastBtn1;
                        btn2.Click -= OkClick;
                        btn2.Click += OkClick;
                    }
                    else if (Buttons == MsgButtons.YesYes)
                    {
                        Button btn1 = (Button)view.FindViewById(Resource.Id.btn_msg1);
                        btn1.Text = BtnText;
                        btn1.Click -= LastBtnOld;
                        btn1.Click -= OkClick;
                        btn1.Click -= LastBtn;
                        // YesYes differs from YesNo only in that the first button also runs
                        // LastBtn, before OkClick.
                        btn1.Click += LastBtn;
                        btn1.Click += OkClick;
                        view.FindViewById(Resource.Id.text_separator3).Visibility = ViewStates.Visible;
                        btn2.Text = Btn1Text;
                        btn2.Click -= LastBtnOld1;
                        btn2.Visibility = ViewStates.Visible;
                        btn2.Click -= LastBtn1;
                        btn2.Click += LastBtn1;
                        btn2.Click -= OkClick;
                        btn2.Click += OkClick;

                    }
                    else if (Buttons == MsgButtons.YesNoCancel)
                    {
                        // YesNoCancel shows all three buttons and both separators. The third
                        // button runs LastBtn2 and then OkClick.
                        Button btn1 = (Button)view.FindViewById(Resource.Id.btn_msg1);
                        btn1.Text = BtnText;
                        btn1.Click -= OkClick;
                        btn1.Click -= LastBtnOld;
                        btn1.Click -= LastBtn;
                        btn1.Click += OkClick;
                        view.FindViewById(Resource.Id.text_separator3).Visibility = ViewStates.Visible;
                        view.FindViewById(Resource.Id.last_separator).Visibility = ViewStates.Visible;
                        btn2.Text = Btn1Text;
                        btn2.Click -= LastBtnOld1;
                        btn2.Visibility = ViewStates.Visible;
                        btn2.Click -= LastBtn1;
                        btn2.Click += LastBtn1;
                        btn2.Click -= OkClick;
                        btn2.Click += OkClick;
                        btn3.Text = Btn2Text;
                        btn3.Click -= LastBtnOld2;
                        btn3.Visibility = ViewStates.Visible;
                        btn3.Click -= LastBtn2;
                        btn3.Click += LastBtn2;
                        btn3.Click -= OkClick;
                        btn3.Click += OkClick;

                    }

                    // Saves the handlers attached by this call, so the next call can detach them
                    // before wiring its own.
                    LastBtnOld = LastBtn;
                    LastBtnOld1 = LastBtn1;
                    LastBtnOld2 = LastBtn2;

                    msg.Text = Msg;
                    // LinkMovementMethod makes links inside the message text clickable.
                    msg.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
                    view.Visibility = ViewStates.Visible;

                    HideKb();

                    LinearLayout ll = (LinearLayout)view.FindViewById(Resource.Id.msg_layout_inner);
                    DisplayMetrics metrics = Resources.DisplayMetrics;
                    view.BringToFront();
                    // Entry animation: the inner box starts 100 pixels above its place with the
                    // whole layout transparent. Both then animate over 400 ms, to full opacity and
                    // down to the view's scroll offset. The activity itself is the animator
                    // listener.
                    ll.SetY(-100f);
                    view.Alpha = 0f;
                    view.Animate().Alpha(1f).SetDuration(400).SetListener(this);
                    ll.Animate().TranslationY(view.ScrollY).SetDuration(400).SetListener(this);

                }
                catch (System.Exception ex) { }
            });
        }
    }
}
