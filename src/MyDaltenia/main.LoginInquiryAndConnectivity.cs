/*
 * Part of the main activity, covering the login-side screens, a network check panel and a shared
 * progress overlay. GotoLoginPage swaps in the Login layout and wires its controls: the recovery
 * panel (Recover), the login button, and a register prompt that stores Inquiry(true) in LastBtn1.
 * Inquiry and Recover read the selected mode and the typed value, then call the server on a
 * background thread with rClient; results come back through ShowMessage, or through InitRegister
 * when a registration inquiry succeeds. ConnectivityCheck runs an ISP lookup and two ping tests in
 * sequence on a worker thread, marshalling each view update back with RunOnUiThread. SessionInfo
 * page numbers and the LastBtn handler fields are state shared with the rest of the class.
 */
using Android.App;
using Android.Support.V7.App;
using Android.Widget;
using System;
using System.Threading;
using System.Net.NetworkInformation;
using Android.Views;
using Android.Locations;
using Android.Graphics;
using Android.Graphics.Drawables;
using SharpShowcaseView;

namespace MyDaltenia
{
    [Activity(Label = "My Daltenia"
        , MainLauncher = true
        , Icon = "@drawable/ic_launcher"
        , Name = "ir.daltenia.soft.myhiweb.main"
        , ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize
        , WindowSoftInputMode = Android.Views.SoftInput.AdjustResize
        , Theme = "@style/Theme.MyNoTitle"
        , ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait
        , ResizeableActivity = true
        , SupportsPictureInPicture = true
        )]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }
        , Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }
        , DataScheme = "myhiweb")]
    public partial class main : AppCompatActivity, ILocationListener, Android.Animation.Animator.IAnimatorListener, IOnShowcaseEventListener
    {
        #region Variable

        // Static, so one value is shared by every instance of this activity.
        private static int Sdk;
        // Public static layouts, shared across instances and reachable from outside the class.
        public static LinearLayout ChatLayout;
        public static LinearLayout ChatFullLayout;

        private Action ShowPage4 = null;
        private System.Timers.Timer ChatTimer;
        private bool LocationDisabled;
        // Five distinct constant codes from 0 to 4; keep each value unique if another one is
        // added.
        private const int RequestStorageId = 0;
        private const int RequestLocationId = 1;
        private const int RequestReadWriteId = 2;
        private const int RequestCallId = 3;
        private const int RequestDocumentStorageId = 4;
        private ImageView iv;
        private Bitmap DocumentToUpload;
        private System.Threading.Timer StartLocationCalculator;
        private LocationManager locMgr;
        private string _locationProvider;
        private Drawable LastProfilePicture;
        private Bitmap ToUpload;
        private MyDaltenia.Resources.layout.CustomeReport cReport;
        private MyDaltenia.Resources.layout.CustomeReport towReport;
        private MyDaltenia.Resources.layout.CustomeReport thirtycReport;
        private MyDaltenia.Resources.layout.CustomeReport weekcReport;
        // Starts at 2 for a new instance.
        private int ReportTab = 2;
        // In this file LastBtn, LastBtn1 and LastBtn2 are replaced with do-nothing handlers after
        // an inquiry or recovery call. In the register flow, LastBtn1 is set to open
        // Inquiry(true).
        private EventHandler LastBtn;
        private EventHandler LastBtn1;
        private EventHandler LastBtn2;
        private EventHandler LastBtnOld;
        private EventHandler LastBtnOld1;
        private EventHandler LastBtnOld2;
        // Holds the handler currently attached to the inquiry button, so Inquiry can detach it
        // before attaching a new one and clicks do not stack.
        private EventHandler InquiryBtn;



        #endregion










        #region Showcase
        // Showcase view instance for this activity; the listener callbacks below belong to the
        // same showcase interface.
        SharpShowcaseView.ShowcaseView showcaseView;


        // Required by IOnShowcaseEventListener; the body is empty, so hide, did-hide and show
        // events are ignored.
        public void OnShowcaseViewHide(ShowcaseView showcaseView)
        {
        }

        public void OnShowcaseViewDidHide(ShowcaseView showcaseView)
        {
        }

        public void OnShowcaseViewShow(ShowcaseView showcaseView)
        {
        }









        private void TapEvent()
        {
        }
        #endregion

        #region APIs
        // Both ping targets are read from environment variables once, when the class is
        // initialized, and fall back to the literal addresses when the variable is unset.
        private static string Ping1 = System.Environment.GetEnvironmentVariable("MYDALTENIA_PING1") ?? "8.8.8.8";
        private static string Ping2 = System.Environment.GetEnvironmentVariable("MYDALTENIA_PING2") ?? "203.0.113.2";
        // Sends four synchronous pings in a row and adds the round-trip time of each successful
        // one to AvgRep, then divides by the success count. Example: replies of 20, 30, a timeout
        // and 40 ms give a sum of 90 over 3 successes, so AvgRep is 30 and the method returns
        // true. Because Send blocks, this must run off the UI thread.
        private bool PingIP(string IPAddress, ref long AvgRep)
        {
            // The result stays false unless at least one reply succeeds.
            bool s1 = false;
            using Ping p = new Ping();

            // The four Send calls run one after another, so the worst case is four full timeouts.
            PingReply prs = p.Send(IPAddress);
            PingReply prs1 = p.Send(IPAddress);
            PingReply prs2 = p.Send(IPAddress);
            PingReply prs3 = p.Send(IPAddress);

            // Counts successful replies and serves as the divisor for the average.
            int Sc = 0;
            if (prs.Status == IPStatus.Success)
            {
                // AvgRep is added to rather than reset, so any value it came in with becomes part
                // of the sum; callers pass 0.
                AvgRep = AvgRep + prs.RoundtripTime;
                Sc++;
            }
            if (prs1.Status == IPStatus.Success)
            {
                AvgRep = AvgRep + prs1.RoundtripTime;
                Sc++;
            }
            if (prs2.Status == IPStatus.Success)
            {
                AvgRep = AvgRep + prs2.RoundtripTime;
                Sc++;
            }
            if (prs3.Status == IPStatus.Success)
            {
                AvgRep = AvgRep + prs3.RoundtripTime;
                Sc++;
            }
            // With no successes there is no division by zero: AvgRep keeps its incoming value and
            // the method returns false.
            if (Sc != 0)
            {
                // Integer division truncates the average, so 10 and 11 ms give 21 / 2 = 10.
                AvgRep = AvgRep / Sc;
                s1 = true;
            }
            return s1;
        }
        // Overlays the network check panel on the body frame. Its button runs three checks in
        // order on one worker thread: an ISP lookup, a ping to Ping1 and a ping to Ping2. Each
        // check shows a spinner while it runs and then a success or failure icon with a result
        // text.
        private void ConnectivityCheck()
        {
            try
            {
                HideMenu();
                // The panel is inflated without a parent and then added to body with full width
                // and height, so it covers the page until its close button removes it.
                var netCheck = (LayoutInflater.Inflate(Resource.Layout.NetCheck, null) as TableLayout);

                var body = base.FindViewById<FrameLayout>(Resource.Id.body);
                body.AddView(netCheck, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
                // Each press resets the panel before the checks start, so icons and texts from an
                // earlier run do not carry over.
                netCheck.FindViewById<Button>(Resource.Id.btn).Click += new EventHandler(delegate (object b, EventArgs c)
                {
                    try
                    {
                        // All three status icons go back to the "no" image; each check later
                        // replaces its own icon with the success or failure image.
                        netCheck.FindViewById<ImageView>(Resource.Id.correct1).SetImageResource(Resource.Drawable.no);
                        netCheck.FindViewById<ImageView>(Resource.Id.correct2).SetImageResource(Resource.Drawable.no);
                        netCheck.FindViewById<ImageView>(Resource.Id.correct3).SetImageResource(Resource.Drawable.no);
                        TextView tvisp = netCheck.FindViewById<TextView>(Resource.Id.tv1);
                        tvisp.Text = "در حال بررسی ...";
                        tvisp.Visibility = ViewStates.Visible;
                        netCheck.FindViewById(Resource.Id.PB).Visibility = ViewStates.Visible;
                        netCheck.FindViewById(Resource.Id.PB).BringToFront();
                        TextView TV1 = netCheck.FindViewById<TextView>(Resource.Id.tv2);
                        // The button stays disabled while the worker runs, so a second run cannot
                        // overlap the first; every exit path of the worker re-enables it.
                        netCheck.FindViewById(Resource.Id.btn).Enabled = false;
                        // Network calls and pings block, so they run on a separate thread, while
                        // every view change is posted back with RunOnUiThread.
                        new System.Threading.Thread(new ThreadStart(() =>
                         {
                             try
                             {

                                 // Each check has its own try, so a failed ISP lookup still lets
                                 // both ping tests run.
                                 try
                                 {
                                     WCFRestClient.WCFRequest r = new WCFRestClient.WCFRequest();
                                     // The ISP lookup is a GET that carries the current session
                                     // token as the T query parameter; the returned string is
                                     // shown as is.
                                     r.Function = "GetIsp?T=" + SessionInfo.Token;
                                     r.Method = WCFRestClient.Methods.GET;
                                     string isp = rClient.Execute<string>(r);
                                     this.RunOnUiThread(new Action(() =>
                                     {
                                         try
                                         {
                                             tvisp.Text = isp;
                                             netCheck.FindViewById(Resource.Id.PB).Visibility = ViewStates.Gone;
                                             netCheck.FindViewById<ImageView>(Resource.Id.correct1).SetImageResource(Resource.Drawable.tik);
                                         }
                                         catch (Exception) { try { tvisp.Text = "خطا در دریافت اطلاعات"; netCheck.FindViewById(Resource.Id.PB).Visibility = ViewStates.Gone; netCheck.FindViewById<ImageView>(Resource.Id.correct1).SetImageResource(Resource.Drawable.nok); } catch (Exception) { } }
                                     }));
                                 }
                                 catch (Exception) { try { this.RunOnUiThread(new Action(() => { try { tvisp.Text = "خطا در دریافت اطلاعات"; netCheck.FindViewById(Resource.Id.PB).Visibility = ViewStates.Gone; netCheck.FindViewById<ImageView>(Resource.Id.correct1).SetImageResource(Resource.Drawable.nok); } catch (Exception) { } })); } catch (Exception) { } }


                                 // Shows the first ping label and its spinner P2 before the
                                 // blocking PingIP call, so the user sees which target is being
                                 // tested.
                                 try
                                 {
                                     this.RunOnUiThread(new Action(() => { try { TV1.Text = "پینگ " + Ping1; netCheck.FindViewById<TextView>(Resource.Id.tv2).Visibility = ViewStates.Visible; netCheck.FindViewById(Resource.Id.P2).Visibility = ViewStates.Visible; netCheck.FindViewById(Resource.Id.P2).BringToFront(); } catch (Exception) { } }));
                                     // Starts at 0 because PingIP adds replies onto the value
                                     // passed in; the closure reads Avg1 only after PingIP has
                                     // returned.
                                     long Avg1 = 0;
                                     if (PingIP(Ping1, ref Avg1))
                                     {
                                         // On success the average in milliseconds is shown, for
                                         // example "... 30 ..." for the 20/30/40 trace above.
                                         this.RunOnUiThread(new Action(() => { try { netCheck.FindViewById(Resource.Id.P2).Visibility = ViewStates.Gone; netCheck.FindViewById<ImageView>(Resource.Id.correct2).SetImageResource(Resource.Drawable.tik); TV1.Text = "انجام شد. زمان: " + Avg1 + " میلی ثانیه"; } catch (Exception) { } }));
                                     }
                                     else
                                     {
                                         this.RunOnUiThread(new Action(() => { try { netCheck.FindViewById(Resource.Id.P2).Visibility = ViewStates.Gone; netCheck.FindViewById<ImageView>(Resource.Id.correct2).SetImageResource(Resource.Drawable.nok); TV1.Text = "انجام نشد."; } catch (Exception) { } }));
                                     }
                                 }
                                 catch (Exception) { try { this.RunOnUiThread(new Action(() => { try { netCheck.FindViewById(Resource.Id.P2).Visibility = ViewStates.Gone; netCheck.FindViewById<ImageView>(Resource.Id.correct2).SetImageResource(Resource.Drawable.nok); TV1.Text = "عدم توانایی در برقراری ارتباط"; } catch (Exception) { } })); } catch (Exception) { } }

                                 // Avg for the second target also starts at 0, for the same reason
                                 // as Avg1.
                                 long Avg = 0;

                                 // Reveals the third row and its spinner P3 before the second
                                 // blocking ping.
                                 this.RunOnUiThread(new Action(() =>
                                 {
                                     try
                                     {
                                         TextView TV2 = netCheck.FindViewById<TextView>(Resource.Id.tv3);
                                         TV2.Text = "پینگ " + Ping2; netCheck.FindViewById<TextView>(Resource.Id.tv3).Visibility = ViewStates.Visible;
                                         netCheck.FindViewById(Resource.Id.P3).Visibility = ViewStates.Visible; netCheck.FindViewById(Resource.Id.P3).BringToFront();
                                     }
                                     catch (Exception) { }
                                 }));

                                 // Unlike the first two checks, this ping has no try of its own;
                                 // if it throws, control goes to the outer catch, which only
                                 // re-enables the button.
                                 if (PingIP(Ping2, ref Avg))
                                 {
                                     this.RunOnUiThread(new Action(() =>
                                     {
                                         try
                                         {
                                             netCheck.FindViewById(Resource.Id.P3).Visibility = ViewStates.Gone;
                                             netCheck.FindViewById<ImageView>(Resource.Id.correct3).SetImageResource(Resource.Drawable.tik);
                                             netCheck.FindViewById<TextView>(Resource.Id.tv3).Text = "انجام شد. زمان: " + Avg + " میلی ثانیه";
                                         }
                                         catch (Exception) { }
                                     }));
                                 }
                                 else
                                 {
                                     this.RunOnUiThread(new Action(() =>
                                     {
                                         try
                                         {
                                             netCheck.FindViewById(Resource.Id.P3).Visibility = ViewStates.Gone;
                                             netCheck.FindViewById<ImageView>(Resource.Id.correct3).SetImageResource(Resource.Drawable.nok);
                                             netCheck.FindViewById<TextView>(Resource.Id.tv3).Text = "انجام نشد.";
                                         }
                                         catch (Exception) { }
                                     }));
                                 }

                                 // Runs after all three checks, so the button comes back only when
                                 // the whole sequence has finished.
                                 this.RunOnUiThread(new Action(() =>
                                   {
                                       try
                                       {
                                           netCheck.FindViewById(Resource.Id.btn).Enabled = true;
                                       }
                                       catch (Exception) { }
                                   }));
                             }
                             catch (Exception) { try { this.RunOnUiThread(new Action(() => { try { netCheck.FindViewById(Resource.Id.btn).Enabled = true; } catch (Exception) { } })); } catch (Exception) { } }
                         })).Start();
                    }
                    catch (Exception) { try { netCheck.FindViewById(Resource.Id.btn).Enabled = true; } catch { } }
                });


                // The close button detaches the panel from body and disposes it; calling
                // ConnectivityCheck again inflates a fresh panel.
                netCheck.FindViewById(Resource.Id.cls).Click += new EventHandler((object b, EventArgs c) =>
                {
                    try
                    {
                        body.RemoveView(netCheck);
                        netCheck.Dispose();
                    }
                    catch (Exception) { }
                });
            }
            catch (Exception) { }
        }






        // Shows the inquiry table and wires its two mode tabs, its submit button and its cancel
        // button. The register flag decides what a successful answer does: with register set and a
        // positive reply, the form moves on to InitRegister(null); otherwise the server message is
        // shown.
        private void Inquiry(bool register)
        {
            try
            {
                EditText InquiryValue = base.FindViewById<EditText>(Resource.Id.InquiryValue);
                // The telephone tab starts selected, matching the default hint logic below.
                this.FindViewById(Resource.Id.InquirryTel).Selected = true;
                // Tab handlers toggle Selected on the two tabs so that exactly one reads as
                // selected, and swap the input hint to match.
                this.FindViewById(Resource.Id.InquirryTel).Click += new EventHandler((object b, EventArgs c) =>
                  {
                      try
                      {
                          this.FindViewById(Resource.Id.InquirryTel).Selected = true; this.FindViewById(Resource.Id.InquiryUser).Selected = false;
                          InquiryValue.Hint = "تلفن ثابت به همراه پیش شماره";
                      }
                      catch (Exception) { }
                  });
                this.FindViewById(Resource.Id.InquiryUser).Click += new EventHandler((object b, EventArgs c) =>
                {
                    try
                    {
                        this.FindViewById(Resource.Id.InquiryUser).Selected = true; this.FindViewById(Resource.Id.InquirryTel).Selected = false;
                        InquiryValue.Hint = "کد پستی";
                    }
                    catch (Exception) { }
                });

                Button inqbtn = ((Button)this.FindViewById(Resource.Id.btnInquiry));


                // Removing the previous InquiryBtn before adding the new one keeps a single submit
                // handler, even when Inquiry is called several times.
                inqbtn.Click -= InquiryBtn;
                inqbtn.Click += InquiryBtn = new EventHandler(delegate (object b, EventArgs c)
                {
                    try
                    {
                        HideKb();
                        // If neither tab is selected, isvalid stays true and the request step
                        // below sends nothing.
                        bool isvalid = true;
                        string msg = "";
                        if (this.FindViewById(Resource.Id.InquirryTel).Selected)
                        {
                            // Telephone mode accepts exactly 11 characters starting with "0", for
                            // example "0" followed by ten digits. The check runs on the raw text;
                            // ToEnglishDigit is applied only when the query string is built.
                            if (InquiryValue.Text.Length == 11 && InquiryValue.Text.StartsWith("0"))
                            {
                                isvalid = true;
                            }
                            else
                            {
                                msg = "شماره تلفن وارد شده اشتباه است.";
                                isvalid = false;
                            }
                        }
                        else if (this.FindViewById(Resource.Id.InquiryUser).Selected)
                        {
                            // Postal code mode accepts any 10-character text; characters are not
                            // checked to be digits.
                            if (InquiryValue.Text.Length == 10)
                            {
                                isvalid = true;
                            }
                            else
                            {
                                msg = " کد پستی وارد شده اشتباه است.";
                                isvalid = false;
                            }
                        }
                        if (isvalid)
                        {
                            // The overlay is shown here on the UI thread, before the worker
                            // starts; every path of the worker ends with HideProgressDialog.
                            ShowProgressDialog("در حال بررسی...");
                            new Thread(new ThreadStart(() =>
                             {
                                 try
                                 {
                                     // The worker reads tab selection and the input text itself,
                                     // so the mode is whatever is selected when it runs.
                                     if (this.FindViewById(Resource.Id.InquirryTel).Selected)
                                     {
                                         WCFRestClient.WCFRequest r = new WCFRestClient.WCFRequest();
                                         // type=0 marks a telephone inquiry; Val carries the
                                         // number after digit conversion, and Val1 is sent empty.
                                         r.Function = "Inquiry?T=INQUIRY_TOKEN_PLACEHOLDER&Val=" + Tools.ToEnglishDigit(InquiryValue.Text) + "&Val1=&type=0";
                                         r.Method = WCFRestClient.Methods.GET;
                                         DefaultResponse inquiry = rClient.Execute<DefaultResponse>(r);
                                         // The overlay is hidden before InitRegister is posted, so
                                         // the registration layout is not covered by it.
                                         if (register && inquiry.ok)
                                         {
                                             HideProgressDialog();
                                             this.RunOnUiThread(new Action(() =>
                                             {
                                                 try { InitRegister(null); }
                                                 catch (Exception) { }
                                             }));
                                         }
                                         else
                                         {
                                             ShowMessage(inquiry.Message, "استعلام", "تایید", "", "", MsgButtons.OK);
                                         }
                                     }
                                     else if (this.FindViewById(Resource.Id.InquiryUser).Selected)
                                     {
                                         if (InquiryValue.Text != "")
                                         {
                                             WCFRestClient.WCFRequest r = new WCFRestClient.WCFRequest();
                                             // type=1 marks a postal code inquiry; otherwise it is
                                             // built the same way as the telephone request.
                                             r.Function = "Inquiry?T=INQUIRY_TOKEN_PLACEHOLDER&Val=" + Tools.ToEnglishDigit(InquiryValue.Text) + "&Val1=&type=1";
                                             r.Method = WCFRestClient.Methods.GET;
                                             DefaultResponse inquiry = rClient.Execute<DefaultResponse>(r);
                                             LastBtn = new EventHandler((sender1, e1) => { return; });
                                             LastBtn1 = new EventHandler((sender1, e1) => { return; });
                                             LastBtn2 = new EventHandler((sender1, e1) => { return; });

                                             if (register && inquiry.ok)
                                             {
                                                 HideProgressDialog();
                                                 this.RunOnUiThread(new Action(() =>
                                                 {
                                                     try { InitRegister(null); }
                                                     catch (Exception) { }
                                                 }));
                                             }
                                             else
                                             {
                                                 ShowMessage(inquiry.Message, "استعلام", "تایید", "", "", MsgButtons.OK);
                                             }
                                         }
                                     }
                                     else if (this.FindViewById(Resource.Id.InquirryTel).Selected)
                                     {
                                         if (InquiryValue.Text != "")
                                         {
                                             WCFRestClient.WCFRequest r = new WCFRestClient.WCFRequest();
                                             // type=2 is sent from this branch, which shows its
                                             // result under the password recovery title.
                                             r.Function = "Inquiry?T=INQUIRY_TOKEN_PLACEHOLDER&Val=" + Tools.ToEnglishDigit(InquiryValue.Text) + "&Val1=&type=2";
                                             r.Method = WCFRestClient.Methods.GET;
                                             DefaultResponse inquiry = rClient.Execute<DefaultResponse>(r);
                                             LastBtn = new EventHandler((sender1, e1) => { return; });
                                             LastBtn1 = new EventHandler((sender1, e1) => { return; });
                                             LastBtn2 = new EventHandler((sender1, e1) => { return; });

                                             ShowMessage(inquiry.Message, "بازیابی کلمه عبور", "تایید", "", "", MsgButtons.OK);
                                         }
                                     }
                                 }
                                 catch (Exception) { ShowMessage("ارتباط با سرور برقرار نشد. لطفا مجدد تلاش نمایید.", "استعلام", "تایید", "", "", MsgButtons.OK); }
                                 // Runs after both the success and the failure paths; calling it
                                 // twice is harmless because it only clears and hides.
                                 HideProgressDialog();
                             })).Start();
                        }
                        else
                        {
                            // Invalid input never reaches the server; the matching telephone or
                            // postal code message is shown instead.
                            ShowMessage(msg, "بازیابی کلمه عبور", "تایید", "", "", MsgButtons.OK);
                        }
                    }
                    catch (Exception) { }
                });
                // Cancel only hides the inquiry table and leaves the entered value and tab
                // selection as they are.
                this.FindViewById<Button>(Resource.Id.btnInquiryCancel).Click += new EventHandler((object b, EventArgs c) =>
                {
                    this.FindViewById<TableLayout>(Resource.Id.TBLInquiry).Visibility = ViewStates.Gone;
                });
                // The table lookup may return null on a layout without TBLInquiry; in that case
                // the menu is left as it is and nothing is shown.
                try
                {
                    var tbl = (TableLayout)this.FindViewById(Resource.Id.TBLInquiry);
                    if (tbl != null)
                    {
                        HideMenu();
                        tbl.Visibility = ViewStates.Visible;
                    }
                }
                catch (Exception) { }
            }
            catch (Exception) { }
        }
        // Wires the password recovery panel with three modes. Telephone mode (Auto) hides the
        // input field. User and the second telephone mode (User and Tell) show it, and they send a
        // request only when the field is not empty. The request path is "SendPass/{value}?t={type
        // name}".
        public void Recover()
        {
            try
            {

                EditText RecoverValue = base.FindViewById<EditText>(Resource.Id.RecoverValue);
                // The field starts hidden because the telephone tab starts selected, as in the
                // RecoverTel click handler.
                RecoverValue.Visibility = ViewStates.Gone;
                this.FindViewById(Resource.Id.RecoverTel).Selected = true;
                this.FindViewById(Resource.Id.RecoverTel).Click += new EventHandler((object b, EventArgs c) =>
                {
                    try
                    {
                        // Each tab handler sets its own tab as selected and clears the other two,
                        // then shows or hides the field and sets its hint.
                        this.FindViewById(Resource.Id.RecoverTel).Selected = true; this.FindViewById(Resource.Id.RecoverUser).Selected = false; this.FindViewById(Resource.Id.RecoverBart).Selected = false;
                        RecoverValue.Visibility = ViewStates.Gone;
                        RecoverValue.Hint = "تلفن ثابت به همراه پیش شماره";
                    }
                    catch (Exception) { }
                });
                this.FindViewById(Resource.Id.RecoverUser).Click += new EventHandler((object b, EventArgs c) =>
                {
                    try
                    {
                        this.FindViewById(Resource.Id.RecoverTel).Selected = false; this.FindViewById(Resource.Id.RecoverUser).Selected = true; this.FindViewById(Resource.Id.RecoverBart).Selected = false;
                        RecoverValue.Visibility = ViewStates.Visible;
                        RecoverValue.Hint = "نام کاربری";
                    }
                    catch (Exception) { }
                });
                this.FindViewById(Resource.Id.RecoverBart).Click += new EventHandler((object b, EventArgs c) =>
                {
                    try
                    {
                        this.FindViewById(Resource.Id.RecoverTel).Selected = false; this.FindViewById(Resource.Id.RecoverUser).Selected = false; this.FindViewById(Resource.Id.RecoverBart).Selected = true;
                        RecoverValue.Visibility = ViewStates.Visible;
                        RecoverValue.Hint = "تلفن ثابت به همراه پیش شماره";
                    }
                    catch (Exception) { }
                });

                TableLayout Tbl = (TableLayout)this.FindViewById(Resource.Id.TBLRecover);

                (this.FindViewById<TextView>(Resource.Id.menu)).Click += new EventHandler((object b, EventArgs c) =>
                {
                    Tbl.Visibility = ViewStates.Visible;
                });

                var adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.WorkMode, Android.Resource.Layout.SimpleSpinnerItem);

                Button RecoverBtn = ((Button)this.FindViewById(Resource.Id.btnRecover));

                // Unlike the inquiry button, this handler is added with += and is not removed
                // first.
                RecoverBtn.Click += new EventHandler(delegate (object b, EventArgs c)
                {
                    // The overlay is shown before the worker starts; if creating or starting the
                    // thread throws, the catch below hides it again.
                    ShowProgressDialog("در حال ارسال...");
                    try
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                if (this.FindViewById(Resource.Id.RecoverTel).Selected)
                                {
                                    WCFRestClient.WCFRequest r = new WCFRestClient.WCFRequest();
                                    // The type parameter is the enum member name from ToString,
                                    // such as "Auto".
                                    r.Function = "SendPass/" + Tools.ToEnglishDigit(RecoverValue.Text) + "?t=" + PassResetType.Auto.ToString();
                                    r.Method = WCFRestClient.Methods.GET;
                                    DefaultResponse recover = rClient.Execute<DefaultResponse>(r);
                                    ShowMessage(recover.Message, "بازیابی کلمه عبور", "تایید", "", "", MsgButtons.OK);
                                }
                                else if (this.FindViewById(Resource.Id.RecoverBart).Selected)
                                {
                                    // With an empty field, no request is made and no message is
                                    // shown; only the overlay is hidden.
                                    if (RecoverValue.Text != "")
                                    {
                                        WCFRestClient.WCFRequest r = new WCFRestClient.WCFRequest();
                                        r.Function = "SendPass/" + Tools.ToEnglishDigit(RecoverValue.Text) + "?t=" + PassResetType.Tell.ToString();
                                        r.Method = WCFRestClient.Methods.GET;
                                        DefaultResponse recover = rClient.Execute<DefaultResponse>(r);
                                        LastBtn = new EventHandler((sender1, e1) => { return; });
                                        LastBtn1 = new EventHandler((sender1, e1) => { return; });
                                        LastBtn2 = new EventHandler((sender1, e1) => { return; });
                                        ShowMessage(recover.Message, "بازیابی کلمه عبور", "تایید", "", "", MsgButtons.OK);
                                    }
                                }
                                else if (this.FindViewById(Resource.Id.RecoverUser).Selected)
                                {
                                    if (RecoverValue.Text != "")
                                    {
                                        WCFRestClient.WCFRequest r = new WCFRestClient.WCFRequest();
                                        r.Function = "SendPass/" + Tools.ToEnglishDigit(RecoverValue.Text) + "?t=" + PassResetType.User.ToString();
                                        r.Method = WCFRestClient.Methods.GET;
                                        DefaultResponse recover = rClient.Execute<DefaultResponse>(r);
                                        LastBtn = new EventHandler((sender1, e1) => { return; });
                                        LastBtn1 = new EventHandler((sender1, e1) => { return; });
                                        LastBtn2 = new EventHandler((sender1, e1) => { return; });
                                        ShowMessage(recover.Message, "بازیابی کلمه عبور", "تایید", "", "", MsgButtons.OK);
                                    }
                                }
                            }
                            catch (Exception) { ShowMessage("ارتباط با سرور برقرار نشد. لطفا مجدد تلاش نمایید.", "بازیابی کلمه عبور", "تایید", "", "", MsgButtons.OK); }
                            // Runs after the try/catch, so the overlay is cleared on success, on
                            // failure and when no request was sent.
                            HideProgressDialog();
                        })).Start();
                    }
                    catch (Exception) { HideProgressDialog(); }
                });
                this.FindViewById<Button>(Resource.Id.btnRecoverCancel).Click += new EventHandler((object b, EventArgs c) =>
                {
                    Tbl.Visibility = ViewStates.Gone;
                });
            }
            catch (Exception) { }
        }
        // Posts everything to the UI thread, so it may be called from worker threads.
        // SetContentView replaces the whole view tree, so every handler the login page needs is
        // attached again to the new views.
        public void GotoLoginPage()
        {
            RunOnUiThread(new Action(() =>
            {
                try
                {
                    SetContentView(Resource.Layout.Login);

                    try
                    {
                        // A long press on USERS clears the stored session, asks the user to reopen
                        // the app, and closes all activities in the task with FinishAffinity.
                        this.FindViewById(Resource.Id.USERS).LongClick += new EventHandler<View.LongClickEventArgs>((object b, View.LongClickEventArgs c) =>
                          {
                              try
                              {
                                  Tools.DeleteSession(this);
                                  Toast.MakeText(this, "لطفا نرم افزار را مجددا باز نمایید", ToastLength.Long).Show();
                                  FinishAffinity();
                              }
                              catch (Exception) { }
                          });
                    }
                    catch (Exception) { }

                    // Recover must run after SetContentView, because it looks up the recovery
                    // controls inside the Login layout.
                    Recover();
                    // The current page number is saved as PrevPage before NavPage is set to 0 for
                    // the login page.
                    SessionInfo.PrevPage = SessionInfo.NavPage;
                    SessionInfo.NavPage = 0;
                    // Detaching before attaching keeps exactly one LoginBtn handler on the button.
                    base.FindViewById<TextView>(Resource.Id.btnLogin).Click -= LoginBtn;
                    base.FindViewById<TextView>(Resource.Id.btnLogin).Click += LoginBtn;
                    ((FindViewById<TextView>(Resource.Id.register))).Click += new EventHandler((object b, EventArgs c) =>
                    {
                        // LastBtn1 is set before the dialog appears, so the inquiry option opens
                        // Inquiry in register mode, where a successful check continues to
                        // InitRegister.
                        LastBtn1 = new EventHandler((d, e) =>
                        {
                            Inquiry(true);
                        });
                        ShowMessage("با سلام، برای استعلام امکان ارائه سرویس گزینه «استعلام» را انتخاب کنید.\n\nدر صورتی که از نمونه\u200Cنت (هم\u200Cاکنون یا در گذشته) سرویس داشته\u200Cاید یا  استعلام امکان ارائه سرویس انجام داده\u200Cاید لطفا با استفاده از گزینه «ورود»  وارد شوید، در صورتی که نام کاربری یا کلمه عبور خود را فراموش کرده\u200Cاید گزینه «فراموشی رمز عبور/نام کاربری» را انتخاب کنید.", "ثبت نام", "ورود", "استعلام", "", MsgButtons.YesNo);
                    });
                }
                catch (Exception) { }
            }));
        }




        // Posts to the UI thread, so worker threads can call it directly. It clears the message
        // text and hides the overlay, and it does nothing when the current layout has no
        // ProgressDialog.
        private void HideProgressDialog()
        {
            RunOnUiThread(new Action(() =>
            {
                try
                {
                    var pg = base.FindViewById<TableLayout>(Resource.Id.ProgressDialog);
                    if (pg != null)
                    {
                        pg.FindViewById<TextView>(Resource.Id.ProgressText).Text = "";
                        pg.Visibility = ViewStates.Gone;
                    }
                }
                catch (Exception) { }
            }));
        }
        // Does not post to the UI thread, so it must be called from the UI thread. BringToFront
        // keeps the overlay above sibling views that were added later.
        private void ShowProgressDialog(string text)
        {
            try
            {
                var pg = base.FindViewById<TableLayout>(Resource.Id.ProgressDialog);
                if (pg != null)
                {
                    pg.FindViewById<TextView>(Resource.Id.ProgressText).Text = text;
                    pg.Visibility = ViewStates.Visible;
                    pg.BringToFront();
                }
            }
            catch (Exception) { }
        }
        #endregion

















        // Calls SetContentView directly, so it must run on the UI thread. It records 3 as the
        // current page in SessionInfo.NavPage, then calls Menu and LoadUserInfo in that order
        // after the new layout is set.
        private void ShowUserInfo()
        {
            SetContentView(Resource.Layout.UserInfoBak);
            SessionInfo.NavPage = 3;
            Menu();
            LoadUserInfo();
        }
    }
}
