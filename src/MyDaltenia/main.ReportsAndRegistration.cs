/*
 * Part of the main activity that builds the account screens: a transaction list split into credits
 * and debits, a usage report over fixed or chosen spans, a sign-up form with client-side checks,
 * the action bar buttons and a grid of quick-purchase promotions. Network calls run on new
 * background threads through rClient, with SessionInfo.Token in the query string. When a reply
 * reports LogedOut, the transaction and usage calls call Relogin and retry once with the new
 * token. Results reach the views through RunOnUiThread. The usage screen's send button picks its
 * query from ReportTab, which TabLayout_TabSelected updates, so the tab order in setupViewPager
 * and the branch order in the send handler must match.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Android.Views;
using Android.Content;
using Android.Animation;
using MyDaltenia.Resources.layout;
using Android.Locations;
using Android.Support.V7.App;
using Android.Support.V4.Widget;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Widget;
using DatePickerDialog = Com.Mohamadamin.Persianmaterialdatetimepicker.Date.DatePickerDialog;

namespace MyDaltenia
{
    public partial class main : AppCompatActivity, ILocationListener, Animator.IAnimatorListener, SharpShowcaseView.IOnShowcaseEventListener
    {
        /// <summary>
        /// Replaces the content view with the transaction layout, shows a progress dialog and
        /// fetches the user's transactions on a background thread. The navigation fields at the end
        /// are updated as soon as the thread has started, without waiting for the reply.
        /// </summary>
        private void ShowTransactionReport()
        {
            try
            {
                // SetContentView must come before Menu and the later FindViewById calls, because
                // they look up views that exist only in report_transaction.
                SetContentView(Resource.Layout.report_transaction);
                Menu();
                ShowProgressDialog("در حال دریافت اطلاعات...");

                // The request runs off the UI thread, so every view change from here on goes
                // through RunOnUiThread.
                new Thread(() =>
                {
                    try
                    {
                        // A new request object is built for each call; it is reused for the retry
                        // below with only Function replaced.
                        WCFRestClient.WCFRequest req = new WCFRestClient.WCFRequest();
                        // The token is part of the query string, so after a relogin the Function
                        // text has to be rebuilt.
                        req.Function = "GetTransaction?T=" + SessionInfo.Token;
                        req.Method = WCFRestClient.Methods.GET;
                        TransactionResponse resp = rClient.Execute<TransactionResponse>(req);

                        // A logged-out reply triggers one Relogin and one retry; if the retry is
                        // still logged out, the else branch further down handles it.
                        if (resp.LogedOut == true)
                        {
                            Relogin(false);
                            // Rebuilt here because the earlier string still carries the token from
                            // before Relogin(false) ran.
                            req.Function = "GetTransaction?T=" + SessionInfo.Token;
                            resp = rClient.Execute<TransactionResponse>(req);
                        }

                        // Only an ok reply reaches the lists; any other reply shows the server's
                        // Message.
                        if (resp.ok)
                        {
                            // An empty list shows an information message instead of filling the
                            // tabs.
                            if (resp.Transactions.Count > 0)
                            {
                                // Positive amounts go to IncreaseAdapter and all others, zero
                                // included, to DecreaseAdapter. The adapters are filled here on
                                // the worker thread before any view holds them.
                                TransactionAdapter IncreaseAdapter = new TransactionAdapter(this);
                                TransactionAdapter DecreaseAdapter = new TransactionAdapter(this);

                                foreach (CrmTransaction crmAc in resp.Transactions)
                                {
                                    TransactionItem inReport = new TransactionItem();
                                    // If amount cannot be converted, i stays 0 and the entry lands
                                    // in the decrease list with a zero amount.
                                    Int64 i = 0;
                                    try
                                    {
                                        i = Convert.ToInt64(crmAc.amount);
                                    }
                                    catch (Exception) { }
                                    // The "{0:N}" format gives a grouped number with two decimals,
                                    // and the replacements drop the ".00" or "/00" tail that the
                                    // current culture may print, so 15000 becomes "15,000".
                                    string Text = string.Format("{0:N}", i).Replace(".00", "").Replace("/00", "");
                                    if (i < 0)
                                    {
                                        // For negative amounts the minus sign is removed and
                                        // appended at the end, so -2500 becomes "2,500-", which
                                        // reads as a trailing sign in right-to-left text.
                                        Text = string.Format("{0:N}", i).Replace(".00", "").Replace("/00", "").Replace("-", "") + "-";
                                    }
                                        
                                    inReport.Text = Text + " ریال";
                                    inReport.Id = crmAc.id;
                                    inReport.Info = crmAc.text;
                                    inReport.Type = crmAc.admin;
                                    // EngTime goes through Tools.ConvertToPersianV2 before it is
                                    // shown.
                                    inReport.Time = Tools.ConvertToPersianV2(crmAc.EngTime);
                                    // The test is strictly greater than zero, so a zero amount
                                    // counts as a decrease.
                                    if (i > 0)
                                        IncreaseAdapter.items.Add(inReport);
                                    else
                                        DecreaseAdapter.items.Add(inReport);
                                }

                                // Adapters are attached and the tab buttons wired on the UI
                                // thread, because views may only be touched there.
                                RunOnUiThread(() =>
                                {
                                    try
                                    {
                                        // TransactionList holds the increases and TransactionList1
                                        // the decreases; the two grids share the same space and
                                        // only one is visible at a time.
                                        GridView TransactionIn = FindViewById<GridView>(Resource.Id.TransactionList);
                                        GridView TransactionOut = FindViewById<GridView>(Resource.Id.TransactionList1);
                                        // The screen starts with the increase list visible and the
                                        // decrease list hidden, and the TransactionIn button is
                                        // marked selected to match.
                                        TransactionOut.Visibility = ViewStates.Gone;
                                        FindViewById(Resource.Id.TransactionIn).Selected = true;
                                        // The two tab buttons act as a pair: each marks itself
                                        // selected and the other unselected, shows its own grid
                                        // and hides the other one.
                                        FindViewById(Resource.Id.TransactionIn).Click += (sender, e) =>
                                        {
                                            try
                                            {
                                                FindViewById(Resource.Id.TransactionIn).Selected = true;
                                                FindViewById(Resource.Id.TransactionOut).Selected = false;
                                                TransactionIn.Visibility = ViewStates.Visible;
                                                // InvalidateViews redraws the grid's items after it
                                                // has been made visible again.
                                                TransactionIn.InvalidateViews();
                                                TransactionOut.Visibility = ViewStates.Gone;
                                            }
                                            catch (Exception) { }

                                        };
                                        // Mirror of the TransactionIn handler for the decrease
                                        // grid.
                                        FindViewById(Resource.Id.TransactionOut).Click += (sender, e) =>
                                        {
                                            try
                                            {
                                                FindViewById(Resource.Id.TransactionIn).Selected = false;
                                                FindViewById(Resource.Id.TransactionOut).Selected = true;
                                                TransactionOut.Visibility = ViewStates.Visible;
                                                TransactionOut.InvalidateViews();
                                                TransactionIn.Visibility = ViewStates.Gone;
                                            }
                                            catch (Exception) { }
                                        };
                                        // The click handlers only switch visibility, so they work
                                        // with whichever adapter is set here.
                                        TransactionIn.Adapter = IncreaseAdapter;
                                        TransactionOut.Adapter = DecreaseAdapter;
                                        TransactionIn.InvalidateViews();

                                    }
                                    catch (Exception) { }
                                });
                                // Called from the worker thread right after the UI work has been
                                // posted, not after it has run.
                                HideProgressDialog();
                            }
                            else
                            {
                                // Shown when the reply is ok but holds no transactions.
                                ShowMessage("شما تا کنون هیچ تراکنش مالی انجام نداده اید.", "دریافت تراکنش", "تایید", "", "",
                                    MsgButtons.OK);
                            }
                        }
                        else
                        {
                            // A reply still logged out after the retry sends the user to the login
                            // page; the server's message is shown in both cases.
                            if (resp.LogedOut)
                            {
                                GotoLoginPage();
                            }
                            ShowMessage(resp.Message, "دریافت تراکنش", "تایید", "", "", MsgButtons.OK);
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception from the request or from building the items closes the
                        // dialog and shows a generic retry message.
                        HideProgressDialog();
                        ShowMessage("در هنگام دریافت تراکنش ها خطایی رخ داده است. لطفا مجددا تلاش نمایید.", "دریافت تراکنش", "تایید", "", "", MsgButtons.OK);
                    }
                }).Start();
                // PrevPage must be copied before NavPage is overwritten; 10 is the page number
                // this screen records.
                SessionInfo.PrevPage = SessionInfo.NavPage;
                SessionInfo.NavPage = 10;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Creates a fresh CustomeReport for each of the four usage tabs, replacing any left from
        /// an earlier visit.
        /// </summary>
        private void InitFragment()
        {
            cReport = new CustomeReport();
            towReport = new CustomeReport();
            thirtycReport = new CustomeReport();
            weekcReport = new CustomeReport();
        }
     
        /// <summary>
        /// The order of the addFragment calls fixes the tab positions: 0 is the two-day report, 1
        /// the week, 2 the thirty-day report and 3 the chosen range. The send button in
        /// ShowUsageReport and TabLayout_TabSelected both depend on these positions.
        /// </summary>
        public void setupViewPager(ViewPager viewPager)
        {
            InitFragment();
            // cReport is created a second time here, after InitFragment has set it; the adapter
            // receives this second instance.
            cReport = new CustomeReport();
            // The adapter uses SupportFragmentManager, while the date pickers elsewhere in this
            // file are shown with FragmentManager.
            ViewPagerAdapter adapter = new ViewPagerAdapter(SupportFragmentManager);
            adapter.addFragment(towReport, "2 روز گذشته");
            adapter.addFragment(weekcReport, "هفته گذشته");
            adapter.addFragment(thirtycReport, "30 روز گذشته");
            adapter.addFragment(cReport, "بازه انتخابی");
            // Assigning the adapter last means the pager sees all four fragments at once.
            viewPager.Adapter = adapter;
        }
     
        /// <summary>
        /// Stores the selected tab position in ReportTab for the send button and shows DateLayout
        /// only for position 3, the chosen-range tab.
        /// </summary>
        private void TabLayout_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            // Set before the try, so ReportTab updates even when DateLayout is missing from the
            // current layout.
            ReportTab = e.Tab.Position;
            try
            {
                // DateLayout holds the From and To fields, which only the range tab uses.
                LinearLayout DateLayout = FindViewById<LinearLayout>(Resource.Id.DateLayout);
                if (e.Tab.Position != 3)
                {
                    DateLayout.Visibility = ViewStates.Gone;
                }
                else
                {
                    DateLayout.Visibility = ViewStates.Visible;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds the usage report screen: a tabbed pager, two date fields that open Persian date
        /// pickers, and a send button that requests usage for the selected span.
        /// </summary>
        private void ShowUsageReport()
        {
            try
            {
                SetContentView(Resource.Layout.report_usage);
                // The pager has to be filled before SetupWithViewPager, which takes its tab titles
                // from the adapter.
                ViewPager viewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
                setupViewPager(viewPager);

                TabLayout tabLayout = FindViewById<TabLayout>(Resource.Id.tabLayout);
                tabLayout.SetupWithViewPager(viewPager);

                // TabSelected is attached after SetupWithViewPager.
                tabLayout.TabSelected += TabLayout_TabSelected;
                Menu();
                TextView From = (TextView)FindViewById(Resource.Id.FromTime);
                // Each tap opens a new picker dialog. The chosen date is written as
                // year/month/day, with the month raised by one because the picker reports months
                // from zero.
                From.Click += delegate
                {
                    try
                    {
                         DatePickerDialog datePickerDialog = new DatePickerDialog();

                         // DateSet is attached right after Show; it fires later, when the user
                         // confirms a date.
                         datePickerDialog.Show(FragmentManager, "FromPicker");
                         datePickerDialog.DateSet += (object sender1, DatePickerDialog.DateSetEventArgs e1) =>
                         {
                             // The send handler splits this text on '/' and reads the parts in
                             // year, month, day order, so the format here and there must stay in
                             // step.
                             From.Text = e1.P1 + "/" + (e1.P2 + 1) + "/" + e1.P3;
                         };
                    }
                    catch (Exception) { }
                };
                // Same as the From field but for the end of the range; here the try sits inside
                // the DateSet handler instead of around the whole click.
                TextView To = (TextView)FindViewById(Resource.Id.ToTime);
                To.Click += delegate {
                    DatePickerDialog datePickerDialog = new DatePickerDialog();

                    datePickerDialog.Show(FragmentManager, "ToPicker");
                    datePickerDialog.DateSet += (object sender1, DatePickerDialog.DateSetEventArgs e1) =>
                    {
                        try
                        {
                            To.Text = e1.P1 + "/" + (e1.P2 + 1) + "/" + e1.P3;
                        }
                        catch (Exception) { }
                    };
                };

                // Chooses the query from ReportTab: tabs 0, 1 and 2 ask for the last 2, 7 and 30
                // days, and any other value uses the two picked dates when both fields hold text.
                Button usageSend = FindViewById<Button>(Resource.Id.UsageReportSend);
                usageSend.Click += (sender, e) =>
                {
                    try
                    {
                        if (ReportTab == 0)
                        {
                            GetUsage(2);
                        }
                        else if (ReportTab == 1)
                        {
                            GetUsage(7);
                        }
                        else if (ReportTab == 2)
                        {
                            GetUsage(30);
                        }
                        else if (To.Text != "" && From.Text != "")
                        {
                            // Each field is split on '/' and the parts are converted with
                            // Convert.ToInt32; text that does not give three numbers throws and
                            // lands in the catch below.
                            string[] FromStr = From.Text.Split('/');
                            string[] ToStr = To.Text.Split('/');
                            // PersianCalendar.ToDateTime turns the Persian year, month and day
                            // into a DateTime at midnight, so both ends of the range fall at the
                            // start of a day.
                            System.Globalization.PersianCalendar Pc = new System.Globalization.PersianCalendar();
                            DateTime FromDate = Pc.ToDateTime(Convert.ToInt32(FromStr[0]), Convert.ToInt32(FromStr[1]) , Convert.ToInt32(FromStr[2]), 0, 0, 0, 0, System.Globalization.PersianCalendar.PersianEra);
                            DateTime ToDate = Pc.ToDateTime(Convert.ToInt32(ToStr[0]), Convert.ToInt32(ToStr[1]), Convert.ToInt32(ToStr[2]), 0, 0, 0, 0, System.Globalization.PersianCalendar.PersianEra);
                            // The DateTime overload of GetUsage sends both ends as ticks.
                            GetUsage(FromDate, ToDate);
                        }
                        else
                        {
                            // The three LastBtn handlers are set to empty actions before the
                            // message appears, so no earlier action is left stored in them.
                            LastBtn1 = (sender1, e1) =>
                            {

                            };
                            LastBtn = (sender1, e1) =>
                            {

                            };

                            LastBtn2 = (sender1, e1) =>
                            {

                            };
                            ShowMessage("تاریخ شروع و پایان گزارش را به درستی انتخاب نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                        }
                    }
                    catch (Exception ex) 
                    {
                        // A parse failure or an out-of-range Persian date gets the same message as
                        // empty fields.
                        ShowMessage("تاریخ شروع و پایان گزارش را به درستی انتخاب نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                    }
                };
                // Same navigation bookkeeping as the transaction screen; this screen records page
                // 6.
                SessionInfo.PrevPage = SessionInfo.NavPage;
                SessionInfo.NavPage = 6;
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Inserts the registration form into the RegRelInvisible frame of the current screen. tp
        /// chooses which interest checkbox starts checked: 0 selects askWork and any other value
        /// askHobby.
        /// </summary>
        private void ShowRegisterUser(int tp)
        {
            try
            {
                HideMenu();
                HideProgressDialog();
                // The login table and bottom bar may be absent from the current layout; the null
                // check and the inner catch keep that from stopping the form setup.
                try
                {
                    TableLayout RegLayout = FindViewById<TableLayout>(Resource.Id.RegLogin);
                    if (RegLayout != null)
                    {
                        RegLayout.Visibility = ViewStates.Gone;
                    }
                
                    FindViewById<LinearLayout>(Resource.Id.RegBottom).Visibility = ViewStates.Gone;
                }
                catch (Exception) { }

                // Inflated without a parent, then added to the frame with explicit parameters:
                // full width, content height and a left margin of 15 pixels.
                TableLayout Reg = (TableLayout)LayoutInflater.Inflate(Resource.Layout.register, null);
                
                LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                lp.SetMargins(15, 0, 0, 0);
                FindViewById<FrameLayout>(Resource.Id.RegRelInvisible).AddView(Reg, lp);

                // Tapping the birth date field opens a picker and writes year/month/day into the
                // field, with the zero-based month raised by one.
                EditText Birth = (EditText)Reg.FindViewById(Resource.Id.DateOfBirth);
                Birth.Click += delegate
                {
                    try
                    {
                        DatePickerDialog datePickerDialog = new DatePickerDialog();
                        datePickerDialog.Show(FragmentManager, "FromPicker");
                        datePickerDialog.DateSet += (object sender, DatePickerDialog.DateSetEventArgs e) =>
                        {
                            Birth.Text = e.P1 + "/" + (e.P2 + 1) + "/" + e.P3;
                        };
                    }
                    catch (Exception) { }
                };
                // The male and feMale checkboxes are kept mutually exclusive by their click
                // handlers, and male starts checked.
                Android.Widget.CheckBox male = Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.male);
                male.Checked = true;
                male.Click += (sender, e) =>
                {
                    try
                    {
                        // Both boxes are set on every tap, so tapping a box that is already
                        // checked leaves it checked instead of clearing it.
                        Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.male).Checked = true;
                        Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.feMale).Checked = false;
                    }
                    catch (Exception) { }
                };
                Android.Widget.CheckBox feMale = Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.feMale);
                feMale.Click += (sender, e) =>
                {
                    try
                    {
                        Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.feMale).Checked = true;
                        Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.male).Checked = false;
                    }
                    catch (Exception) { }
                };
                // Pre-selects one interest box so that one of the pair is always checked when the
                // form opens.
                if (tp == 0)
                {
                    Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.askWork).Checked = true;
                }
                else
                {
                    Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.askHobby).Checked = true;
                }
                // askWork and askHobby follow the same exclusive-pair pattern as the gender boxes.
                Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.askWork).Click += (sender, e) =>
                {
                    try
                    {
                        Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.askWork).Checked = true;
                        Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.askHobby).Checked = false;
                    }
                    catch (Exception) { }
                };
                Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.askHobby).Click += (sender, e) =>
                {
                    try
                    {
                        Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.askHobby).Checked = true;
                        Reg.FindViewById<Android.Widget.CheckBox>(Resource.Id.askWork).Checked = false;
                    }
                    catch (Exception) { }
                };
                // The send button disables itself before Register runs, so a second tap cannot
                // start another registration; Register turns it back on when a check fails.
                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Click += (sender, e) =>
                {
                    try
                    {
                        Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = false;
                        Register(Reg);
                    }
                    catch (Exception) { }
                };
                // Removes the form from the frame it was added to, disposes it and shows the
                // bottom bar again.
                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegNoThanks).Click += (sender, e) =>
                {
                    try
                    {
                        ((FrameLayout)Reg.Parent).RemoveView(Reg);
                        Reg.Dispose();
                        FindViewById<LinearLayout>(Resource.Id.RegBottom).Visibility = ViewStates.Visible;
                    }
                    catch (Exception) { }
                };
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads the form and checks the fields in order, stopping at the first failure with a
        /// message and a re-enabled send button. When all checks pass it fills a
        /// RegisterationInfoRest from the form and from the health section of the activity.
        /// </summary>
        private void Register(TableLayout Reg)
        {
            try
            {
                try
                {
                    bool ok = true;
                    List<string> msgs = new List<string>();
                    RegisterationInfoRest RegInfo = new RegisterationInfoRest();
                    // Register is called from the send button's click handler on the UI thread, so
                    // RunOnUiThread runs this lambda at once. Each return below leaves only the
                    // lambda, and the catch blocks around it see its exceptions.
                    RunOnUiThread(() =>
                    {
                        ShowProgressDialog("در حال ثبت نام ...");
                        string FName = Reg.FindViewById<EditText>(Resource.Id.FName).Text;
                        string LName = Reg.FindViewById<EditText>(Resource.Id.LName).Text;
                        string fatherName = Reg.FindViewById<EditText>(Resource.Id.fatherName).Text;
                        string Email = Reg.FindViewById<EditText>(Resource.Id.Email).Text;
                        string Years = Reg.FindViewById<EditText>(Resource.Id.years).Text;
                        // Sex starts as "male" and male as false; only a checked male box sets
                        // male to true, and that flag is what IsMale receives later.
                        string Sex = "male";
                        bool male = false;
                        bool work = false;
                        if (Reg.FindViewById<CheckBox>(Resource.Id.male).Checked)
                        {
                            Sex = "male";
                            male = true;
                        }
                        else
                            Sex = "female";

                        string shaba = Reg.FindViewById<EditText>(Resource.Id.ShabaString).Text;
                        string bankCart = Reg.FindViewById<EditText>(Resource.Id.BankCart).Text;
                        string hobbies = Reg.FindViewById<EditText>(Resource.Id.hobby).Text;
                        string work_Name = Reg.FindViewById<EditText>(Resource.Id.work_name).Text;
                        string work_Post = Reg.FindViewById<EditText>(Resource.Id.work_post).Text;
                        string work_Tel = Reg.FindViewById<EditText>(Resource.Id.work_tel).Text;
                        string work_Fax = Reg.FindViewById<EditText>(Resource.Id.work_fax).Text;
                        string work_Web = Reg.FindViewById<EditText>(Resource.Id.work_Website).Text;
                        string work_Add = Reg.FindViewById<EditText>(Resource.Id.work_wadd).Text;
                        string work_Prov = Reg.FindViewById<EditText>(Resource.Id.work_province).Text;
                        string work_City = Reg.FindViewById<EditText>(Resource.Id.work_City).Text;
                        string work_District = Reg.FindViewById<EditText>(Resource.Id.Work_district).Text;
                        string work_Unit = Reg.FindViewById<EditText>(Resource.Id.Work_unit).Text;

                        // Names shorter than 3 characters are rejected; the check only counts
                        // characters.
                        if (FName.Length < 3)
                        {

                            ShowMessage("لطفا نام خود را به صورت صحیح وارد نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                            Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                            return;
                        }

                        if (LName.Length < 3)
                        {

                            ShowMessage("لطفا نام خانوادگی خود را به صورت صحیح وارد نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                            Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                            return;
                        }

                        // Rejects the address when Tools.isValidEmail returns false, or when it is
                        // non-empty and shorter than 3 characters.
                        if ((Email != "" && Email.Length < 3) || !Tools.isValidEmail(Email))
                        {

                            ShowMessage("لطفا پست الکترونیکی خود را به صورت صحیح وارد نمایید", "خطا", "تایید", "", "", MsgButtons.OK);
                            Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                            return;
                        }
                        // tmp holds the checked birth year and is later written to RegInfo.Year.
                        int tmp = 0;
                        try
                        {
                            // The year must lie between 70 and the current Persian year,
                            // approximated as the Gregorian year minus 621. A two-digit 75 becomes
                            // 1375; 150 passes the first check but is rejected by the final else;
                            // text that is not a number throws and is rejected in the catch.
                            tmp = Convert.ToInt32(Years);
                            if (tmp < 70 || tmp > (DateTime.Now.Year - 621))
                            {
                                ShowMessage("لطفا سال تولد خود را به صورت صحیح وارد نمایید ", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            if (tmp >= 70 && tmp <= 99)
                            {
                                tmp = tmp + 1300;
                            }
                            else if (tmp >= 1300 && tmp <= (DateTime.Now.Year - 621))
                            {

                            }
                            else
                            {
                                ShowMessage("لطفا سال تولد خود را به صورت صحیح وارد نمایید ", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                        }
                        catch (System.Exception)
                        {
                            ShowMessage("لطفا سال تولد خود را به صورت صحیح وارد نمایید ", "خطا", "تایید", "", "", MsgButtons.OK);
                            Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                            return;
                        }

                        if (shaba.Length > 0)
                        {
                            if (shaba.Length != 24)
                            {
                                ShowMessage("شماره شبا وارد شده باید 24 رقم باشـد", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            char i = shaba[0];
                            if ((i != 'I') && (i != 'i'))
                            {
                                ShowMessage("شماره شبا باید با حرف I آغاز گردد", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                        }

                        try
                        {
                            Convert.ToDouble(bankCart);
                        }
                        catch (Exception)
                        {
                            ShowMessage("شماره کارت وارد شده اشتباه می باشد", "خطا", "تایید", "", "", MsgButtons.OK);
                            Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                            return;
                        }
                        // Hobbies need at least 3 characters.
                        if (hobbies.Length < 3)
                        {

                            ShowMessage("لطفا گزینه سرگرمی های مورد علاقه را به صورت صحیح وارد نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                            Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                            return;
                        }
                        // Work fields are checked only when askWork is checked: name, post, phone,
                        // address, province, city and district each need at least 3 characters.
                        if (Reg.FindViewById<CheckBox>(Resource.Id.askWork).Checked)
                        {
                            if (work_Name.Length < 3)
                            {

                                ShowMessage("لطفا نام سازمان را به صورت صحیح وارد نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            if (work_Post.Length < 3)
                            {

                                ShowMessage("لطفا پست سازمانی خود را به صورت صحیح وارد نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            if (work_Tel.Length < 3)
                            {

                                ShowMessage("لطفا تلفن سازمان را به صورت صحیح وارد نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }

                            Int64 TmpI;
                            // The phone must also parse as an Int64 greater than zero, so "12345"
                            // passes while "12-34" fails.
                            if ((!Int64.TryParse(work_Tel, out TmpI)) || (TmpI <= 0))
                            {
                                ShowMessage("تلفن سازمان باید عدد مثبت باشد.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }

                            // Fax is optional: anything shorter than 3 characters is replaced with
                            // an empty string instead of being rejected.
                            if (work_Fax.Length < 3)
                            {

                                work_Fax = "";
                            }

                            // The website may be empty, but a non-empty one needs at least 3
                            // characters.
                            if (work_Web != "" && work_Web.Length < 3)
                            {
                                ShowMessage("لطفا آدرس وبسایت سازمان را به صورت صحیح وارد نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            if (work_Add.Length < 3)
                            {

                                ShowMessage("لطفا آدرس سازمان را به صورت صحیح وارد نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            if (work_Prov.Length < 3)
                            {

                                ShowMessage("لطفا استان سازمان را به صورت صحیح وارد نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            if (work_City.Length < 3)
                            {

                                ShowMessage("لطفا شهر سازمان را به صورت صحیح وارد نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            if (work_District.Length < 3)
                            {

                                ShowMessage("لطفا منطقه سازمان را به صورت صحیح وارد نمایید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            // Unit is optional in the same way as fax.
                            if (work_Unit.Length < 3)
                            {

                                work_Unit = "";

                            }
                            // work marks the registration as corporate through
                            // FinacialInfo.isCoporate.
                            work = true;
                        }


                        // The health section is looked up on the activity, not on Reg, and its
                        // fields are checked only while HealthPart is visible.
                        if (FindViewById<Android.Widget.LinearLayout>(Resource.Id.HealthPart).Visibility == ViewStates.Visible)
                        {

                            if (FindViewById<Android.Widget.TextView>(Resource.Id.Hname).Text.Length < 3)
                            {
                                ShowMessage("لطفا نام را وارد کنید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            if (FindViewById<Android.Widget.TextView>(Resource.Id.Hfname).Text.Length < 3)
                            {
                                ShowMessage("لطفا نام خوانوادگی را وارد کنید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            // Only emptiness is checked here; the numeric rule follows below.
                            if (FindViewById<Android.Widget.TextView>(Resource.Id.Hyears).Text.Length < 1)
                            {
                                ShowMessage("لطفا سال تولد را مشخص کنید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            // Same year rule as above, but one year past the current Persian year
                            // is allowed. tmp is reused, so from here on it holds this year, and
                            // that is what RegInfo.Year receives when the section is visible.
                            try
                            {
                                tmp = Convert.ToInt32(FindViewById<Android.Widget.TextView>(Resource.Id.Hyears).Text);
                                if (tmp < 70 || tmp > (DateTime.Now.Year - 621 + 1))
                                {
                                    ShowMessage("لطفا سال تولد خود را به صورت صحیح وارد نمایید ", "خطا", "تایید", "", "", MsgButtons.OK);
                                    Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                    return;
                                }
                                if (tmp >= 70 && tmp <= 99)
                                {
                                    tmp = tmp + 1300;
                                }
                                else if (tmp >= 1300 && tmp <= (DateTime.Now.Year - 621 + 1))
                                {

                                }
                                else
                                {
                                    ShowMessage("لطفا سال تولد خود را به صورت صحیح وارد نمایید ", "خطا", "تایید", "", "", MsgButtons.OK);
                                    Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                    return;
                                }
                            }
                            catch (Exception)
                            {
                                ShowMessage("لطفا سال تولد خود را به صورت صحیح وارد نمایید ", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            // The remaining health fields each need at least 3 characters.
                            if (FindViewById<Android.Widget.TextView>(Resource.Id.Htel).Text.Length < 3)
                            {
                                ShowMessage("لطفا شماره تلفن را وارد کنید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            if (FindViewById<Android.Widget.TextView>(Resource.Id.H_Address).Text.Length < 3)
                            {
                                ShowMessage("لطفا نشانی  را وارد کنید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            if (FindViewById<Android.Widget.TextView>(Resource.Id.H_City).Text.Length < 3)
                            {
                                ShowMessage("لطفا شهر را وارد کنید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            if (FindViewById<Android.Widget.TextView>(Resource.Id.H_Province).Text.Length < 3)
                            {
                                ShowMessage("لطفا استان را وارد کنید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            if (FindViewById<Android.Widget.TextView>(Resource.Id.Frel).Text.Length < 3)
                            {
                                ShowMessage("نسبت خود را وارد کنید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                            if (FindViewById<Android.Widget.TextView>(Resource.Id.Emtel).Text.Length < 3)
                            {
                                ShowMessage("لطفا شماره تلفن را وارد کنید.", "خطا", "تایید", "", "", MsgButtons.OK);
                                Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                                return;
                            }
                        }

                        // askHobby and askWork are read through the activity's FindViewById here,
                        // not through Reg.
                        RegInfo.AskHobby = FindViewById<Android.Widget.CheckBox>(Resource.Id.askHobby).Checked;
                        RegInfo.AskWork = FindViewById<Android.Widget.CheckBox>(Resource.Id.askWork).Checked;
                        // tmp is the checked four-digit year; two-digit input has already had 1300
                        // added.
                        RegInfo.Year = tmp.ToString(); ;
                        RegInfo.BankCard = bankCart;
                        RegInfo.City = "";
                        RegInfo.City = "";
                        RegInfo.FatherName = fatherName;
                        RegInfo.FilaName =                 FName;
                         // The collections in FinacialInfo and HealtInfo are cleared before the
                         // fields are set, and the remaining company fields are filled with empty
                         // strings.
                         RegInfo.FinacialInfo.FinachalInfoCollection.Clear();
                         RegInfo.FinacialInfo.isCoporate = work;
                         RegInfo.FinacialInfo.AccNumber = shaba;
                         RegInfo.FinacialInfo.Comission = 0;
                         RegInfo.FinacialInfo.CompanyName = "";
                         RegInfo.FinacialInfo.CompanyPost = "";
                         RegInfo.FinacialInfo.FaxPhone = "";
                         RegInfo.FinacialInfo.MobilePhone = "";
                         RegInfo.FinacialInfo.Organization = "";
                         RegInfo.FinacialInfo.OrgPhone = "";
                        RegInfo.HealtInfo.HealtInfo.Clear();
                         RegInfo.HealtInfo.Email = Email;
                        RegInfo.HealtInfo.IsMale = male;
                        RegInfo.HealtInfo.Hobbies = hobbies;
                        RegInfo.HealtInfo.Income = "";
                        // Parents' occupations and income come from the activity's views and are
                        // not checked above.
                        RegInfo.HealtInfo.FatherOccup = FindViewById<Android.Widget.TextView>(Resource.Id.father_occup).Text;
                        RegInfo.HealtInfo.MotherOccup = FindViewById<Android.Widget.TextView>(Resource.Id.mother_occup).Text;
                        RegInfo.HealtInfo.Income = FindViewById<Android.Widget.TextView>(Resource.Id.income).Text;
                         RegInfo.HealtInfo.LastName = LName;
                         RegInfo.HealtInfo.Occupations = "";
                         RegInfo.HealtInfo.OtherHobby = "";
                         RegInfo.Province = "";
                        // SendHealth uses the same visibility test that gates the health checks
                        // and the HealthRelInfo block below.
                        RegInfo.SendHealth = FindViewById<Android.Widget.LinearLayout>(Resource.Id.HealthPart).Visibility == ViewStates.Visible;

                        if (FindViewById<Android.Widget.LinearLayout>(Resource.Id.HealthPart).Visibility == ViewStates.Visible)
                        {

                            RegInfo.HealthRelInfo.Name = FindViewById<Android.Widget.TextView>(Resource.Id.Hname).Text;
                            RegInfo.HealthRelInfo.FamilyName = FindViewById<Android.Widget.TextView>(Resource.Id.Hfname).Text;
                            // The health contact's sex comes from the text of the checked radio
                            // button in HSex: text equal to the fixed label gives IsMale false,
                            // any other text gives true.
                            if (((Android.Widget.TextView)FindViewById<Android.Widget.RadioGroup>(Resource.Id.HSex).FindViewById
                            (FindViewById<Android.Widget.RadioGroup>(Resource.Id.HSex)
                            .CheckedRadioButtonId)).Text == "زن")
                            {
                                RegInfo.HealthRelInfo.IsMale = false;
                            }
                            else
                            {
                                RegInfo.HealthRelInfo.IsMale = true;
                            }
                            // The health year is stored as the raw field text, not as the adjusted
                            // tmp.
                            RegInfo.HealthRelInfo.Year = FindViewById<Android.Widget.TextView>(Resource.Id.Hyears).Text;
                            RegInfo.HealthRelInfo.Month = "";
                            RegInfo.HealthRelInfo.Day = "";
                            RegInfo.HealthRelInfo.Address = FindViewById<Android.Widget.TextView>(Resource.Id.H_Address).Text;
                            RegInfo.HealthRelInfo.City = FindViewById<Android.Widget.TextView>(Resource.Id.H_City).Text;
                            RegInfo.HealthRelInfo.Denomination = FindViewById<Android.Widget.TextView>(Resource.Id.Frel).Text;
                            RegInfo.HealthRelInfo.Mobile = "";
                            RegInfo.HealthRelInfo.Phone = FindViewById<Android.Widget.TextView>(Resource.Id.Htel).Text;
                            RegInfo.HealthRelInfo.FaxPhone = "";
                            RegInfo.HealthRelInfo.Province = FindViewById<Android.Widget.TextView>(Resource.Id.H_Province).Text;

                            RegInfo.HealthRelInfo.EMPhone = FindViewById<Android.Widget.TextView>(Resource.Id.Emtel).Text;
                        }
                        // WorkInfo receives ten entries in this fixed order even when askWork is
                        // unchecked, with fax and unit possibly blanked by the checks above.
                        RegInfo.WorkInfo.Add(work_Name);
                        RegInfo.WorkInfo.Add(work_Post);
                        RegInfo.WorkInfo.Add(work_Tel);
                        RegInfo.WorkInfo.Add(work_Fax);
                        RegInfo.WorkInfo.Add(work_Web);
                        RegInfo.WorkInfo.Add(work_Add);
                        RegInfo.WorkInfo.Add(work_Prov);
                        RegInfo.WorkInfo.Add(work_City);
                        RegInfo.WorkInfo.Add(work_District);
                        RegInfo.WorkInfo.Add(work_Unit);
                    });
                }
                catch (System.Exception)
                {
                    // Handles exceptions thrown while the lambda ran: the dialog is closed and a
                    // connection message is shown on the UI thread.
                    HideProgressDialog();
                    RunOnUiThread(() =>
                    {
                        ShowMessage("عدم برقراری ارتباط با سرور. لطفا از اتصال به اینترنت اطمینان حاصل کنید و مجددا سعی به ثبت نام نمایید.", "خطا در ثبت نام", "تایید", "", "Web", MsgButtons.OK);
                    });
                }
            }
            catch (Exception)
            {
                // The outer catch closes the dialog and re-enables the send button so the user can
                // try again.
                HideProgressDialog();
                try
                {
                    Reg.FindViewById<Android.Widget.Button>(Resource.Id.RegSend).Enabled = true;
                }
                catch (Exception) { }
            }
            try
            {
                // RegBottom is made visible after the lambda returns, whether the checks passed or
                // not.
                FindViewById<LinearLayout>(Resource.Id.RegBottom).Visibility = ViewStates.Visible;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Requests usage totals for the last Days days on a background thread and writes them into
        /// the report's text views.
        /// </summary>
        private void GetUsage(int Days)
        {
            ShowProgressDialog("در حال دریافت اطلاعات ...");

            try
            {
                new Thread(() =>
                {
                    try
                    {
                        WCFRestClient.WCFRequest req = new WCFRestClient.WCFRequest();
                        // Days and the token travel in the query string; the string is rebuilt
                        // after Relogin so the retry carries the new token.
                        req.Function = "GetUsageByDay?d=" + Days + "&T=" + SessionInfo.Token;
                        req.Method = WCFRestClient.Methods.GET;
                        Usage usage = rClient.Execute<Usage>(req);
                        if (usage.LogedOut)
                        {
                            Relogin(false);
                            req.Function = "GetUsageByDay?d=" + Days + "&T=" + SessionInfo.Token;
                            usage = rClient.Execute<Usage>(req);
                        }
                        // The reply is handled on the UI thread; on success the dialog closes and
                        // the four totals are written.
                        RunOnUiThread(() =>
                        {
                            if (usage.ok)
                            {
                                try
                                {
                                    HideProgressDialog();
                                }
                                catch (Exception) { }
                                try
                                {
                                    // Download and Upload are shown divided by 1024 and UsageTime
                                    // divided by 60, so 5120 shows as 5 and 180 shows as 3;
                                    // TrafficUsage is shown as received.
                                    FindViewById<TextView>(Resource.Id.download).Text = (usage.Download / 1024).ToString();
                                    FindViewById<TextView>(Resource.Id.upload).Text = (usage.Upload / 1024).ToString();
                                    FindViewById<TextView>(Resource.Id.usage_time).Text = (usage.UsageTime / 60).ToString();
                                    FindViewById<TextView>(Resource.Id.traffic_usage).Text = usage.TrafficUsage.ToString();
                                }
                                catch (Exception) { }
                            }
                            else
                            {
                                try
                                {
                                    // A reply still logged out after the retry opens the login
                                    // page before the server's message is shown.
                                    if (usage.LogedOut)
                                    {
                                        GotoLoginPage();
                                    }
                                    // Empty LastBtn handlers are set before ShowMessage, as in the
                                    // date check of ShowUsageReport.
                                    LastBtn1 = (sender1, e1) =>
                                    {

                                    };
                                    LastBtn = (sender1, e1) =>
                                    {

                                    };

                                    LastBtn2 = (sender1, e1) =>
                                    {

                                    };
                                    ShowMessage(usage.Message, "دریافت مصرف", "تایید", "", "", MsgButtons.OK);
                                }
                                catch (Exception) { }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // Exceptions on the worker thread, including a failed Execute, lead to a
                        // generic message.
                        ShowMessage("در هنگام دریافت میزان مصرف خطایی رخ داده است. لطفا مجددا تلاش نمایید.", "دریافت مصرف", "تایید", "", "", MsgButtons.OK);
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                // This outer catch only covers creating and starting the thread.
                ShowMessage("در هنگام دریافت میزان مصرف خطایی رخ داده است. لطفا مجددا تلاش نمایید.", "دریافت مصرف", "تایید", "", "", MsgButtons.OK);
            }

        }
        /// <summary>
        /// Same flow as GetUsage(int) but for an explicit range: both DateTime values are sent as
        /// their Ticks, counts of 100-nanosecond units, under fd and td.
        /// </summary>
        private void GetUsage(DateTime FromDate, DateTime ToDate)
        {
            ShowProgressDialog("در حال دریافت اطلاعات ...");

            try
            {
                new Thread(() =>
                {
                    try
                    {
                        WCFRestClient.WCFRequest req = new WCFRestClient.WCFRequest();
                        // Ticks are plain integers, so the query needs no date formatting or
                        // culture handling.
                        req.Function = "GetUsageTick?fd=" + FromDate.Ticks + "&td=" + ToDate.Ticks + "&T=" + SessionInfo.Token;
                        req.Method = WCFRestClient.Methods.GET;
                        Usage usage = rClient.Execute<Usage>(req);
                        if (usage.LogedOut)
                        {
                            Relogin(false);
                            req.Function = "GetUsageTick?fd=" + FromDate.Ticks + "&td=" + ToDate.Ticks + "&T=" + SessionInfo.Token;
                            usage = rClient.Execute<Usage>(req);
                        }
                        RunOnUiThread(() =>
                        {
                            if (usage.ok)
                            {
                                try
                                {
                                    HideProgressDialog();
                                }
                                catch (Exception) { }
                                try
                                {
                                    // Same unit division as in GetUsage(int).
                                    FindViewById<TextView>(Resource.Id.download).Text = (usage.Download / 1024).ToString();
                                    FindViewById<TextView>(Resource.Id.upload).Text = (usage.Upload / 1024).ToString();
                                    FindViewById<TextView>(Resource.Id.usage_time).Text = (usage.UsageTime / 60).ToString();
                                    FindViewById<TextView>(Resource.Id.traffic_usage).Text = usage.TrafficUsage.ToString();
                                }
                                catch (Exception) { }
                            }
                            else
                            {
                                try
                                {
                                    if (usage.LogedOut)
                                    {
                                        GotoLoginPage();
                                    }
                                    LastBtn1 = (sender1, e1) =>
                                    {

                                    };
                                    LastBtn = (sender1, e1) =>
                                    {

                                    };

                                    LastBtn2 = (sender1, e1) =>
                                    {

                                    };
                                    ShowMessage(usage.Message, "دریافت مصرف", "تایید", "", "", MsgButtons.OK);
                                }
                                catch (Exception) { }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        ShowMessage("در هنگام دریافت میزان مصرف خطایی رخ داده است. لطفا مجددا تلاش نمایید.", "دریافت مصرف", "تایید", "", "", MsgButtons.OK);
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                ShowMessage("در هنگام دریافت میزان مصرف خطایی رخ داده است. لطفا مجددا تلاش نمایید.", "دریافت مصرف", "تایید", "", "", MsgButtons.OK);
            }

        }

        /// <summary>
        /// Opens the right-side drawer, building the side menu through Menu first when the menu
        /// field is still null.
        /// </summary>
        private void MenuClick(object sender, EventArgs e)
        {
            // The current layout may have no drawer, in which case the click does nothing.
            var drawer = (DrawerLayout)(FindViewById(Resource.Id.top_drawer));
            if (drawer != null)
            {
                if (menu == null)
                {
                    Menu();
                }
                // GravityFlags.Right is cast to int because OpenDrawer takes the gravity as an
                // int.
                drawer.OpenDrawer((int)Android.Views.GravityFlags.Right);
            }
        }
        /// <summary>
        /// Wires the action bar buttons when the current layout has an actionbar view: back runs
        /// OnBackPressed, menu opens the drawer and refresh calls AfterLogin.
        /// </summary>
        private void ActionBarDraw()
        {
            if (FindViewById(Resource.Id.actionbar) != null)
            {
                ImageView arrow = (ImageView)FindViewById(Resource.Id.back_but);
                if (arrow != null)
                {
                    arrow.Click += (sender, e) =>
                    {
                        OnBackPressed();
                    };
                }
                var r = FindViewById(Resource.Id.menu_but);
                // Removing MenuClick before adding it keeps one subscription when ActionBarDraw
                // runs more than once, because delegates built from the same method on the same
                // instance compare equal.
                r.Click -= MenuClick;
                r.Click += MenuClick;

                ImageView refresh = (ImageView)FindViewById(Resource.Id.refresh);
                refresh.Click += (sender, e) =>
                {
                    AfterLogin();
                };
            }
        }
        /// <summary>
        /// Loads quick promotions for the extra-time and extra-traffic flags on a background thread
        /// and fills the QickPromotionList grid; tapping an item asks for confirmation and then
        /// opens the purchase page.
        /// </summary>
        private void AddQuickPromotion(bool extratraffic, bool extratime) 
        {
            try
            {
                new Thread(() =>
                {
                    try
                    {
                        QuickPromotionAdapter adapter = new QuickPromotionAdapter(this);
                        WCFRestClient.WCFRequest req = new WCFRestClient.WCFRequest();
                        // The bool flags are added by string concatenation, so they appear as True
                        // or False in the query; this request has no LogedOut check or retry.
                        req.Function = "GetQuickPromotion?etm="+ extratime + "&etf=" + extratraffic + "&T=" + SessionInfo.Token;
                        req.Method = WCFRestClient.Methods.GET;
                        PromotionWithCategoryResponse resp = rClient.Execute<PromotionWithCategoryResponse>(req);
                        RunOnUiThread(() => 
                        {
                            try
                            {
                                // The empty adapter is attached first; items are added to it one
                                // at a time later, on the UI thread.
                                FindViewById<GridView>(Resource.Id.QickPromotionList).Adapter = adapter;
                            }
                            catch (Exception) { }
                        });
                        foreach (PromotionCategories c in resp.Promotions) 
                        {
                            // Any category with at least one promotion makes the quick promotion
                            // layout visible; empty categories add nothing.
                            if (c.Promotions.Count > 0)
                            {
                                RunOnUiThread(() =>
                                {
                                    try
                                    {
                                        FindViewById<LinearLayout>(Resource.Id.quick_promotion_layout).Visibility = ViewStates.Visible;
                                    }
                                    catch (Exception) { }
                                });
                            }
                            foreach (Promotion prom in c.Promotions)
                            {
                                // Each promotion becomes one item whose Header is its category's
                                // name.
                                QuickPromotionItem item = new QuickPromotionItem();
                                item.Header = c.Name;
                                item.Text = prom.Desc;
                                // Price uses the same "{0:N}" format and ".00"/"/00" removal as
                                // the transaction amounts.
                                item.Price = string.Format("{0:N}", prom.Price).Replace(".00", "").Replace("/00", "") + " ریال";
                                item.ID = prom.PromID;
                                // The handler captures prom from the foreach; each iteration has
                                // its own variable, so every item's handler refers to its own
                                // promotion.
                                item.ev = (b, ce) =>
                                                    {

                                                        Action ButClick = () =>
                                                        {
                                                            try
                                                            {
                                                                // Builds the panel URL from ndpasswordHash, the user
                                                                // name, the promotion id and an escaped back_url,
                                                                // then opens it with an ActionView intent.
                                                                string url = ("https://panel.portal.example/app.php?" + "ndpassword=" + SessionInfo.CurrentUser.ndpasswordHash + "&" + "action=promotion&username=" + SessionInfo.UserName + "&value=" + prom.PromID + "&back_url=myhiweb%3A%2F%2Fpanel%3Faction%3Dpayment%26message%3Dmessage_value");
                                                                var uri = Android.Net.Uri.Parse(url);
                                                                var intent = new Intent(Android.Content.Intent.ActionView);
                                                                intent.SetData(uri);
                                                                this.StartActivity(intent);
                                                            }
                                                            catch (Exception) { }
                                                        };
                                                        // LastBtn1 holds the purchase action and is set
                                                        // before the YesNo dialog is shown.
                                                        LastBtn1 = (r, s) =>
                                                        {
                                                            ButClick();
                                                        };
                                                        ShowMessage("آیا مایل به خرید " + prom.Desc + " به قیمت " + string.Format("{0:N}", prom.Price).Replace(".00", "").Replace("/00", "") + " ریال هستید؟"
                                                            , "خرید بسته", "خیر", "بله", "", MsgButtons.YesNo);
                                                        
                                                        

                                                    };
                                // Items are added and NotifyDataSetChanged is called on the UI
                                // thread, because the adapter is already attached to the grid.
                                RunOnUiThread(() => { adapter.items.Add(item); adapter.NotifyDataSetChanged(); });
                            }
                        }

                    }
                    catch (Exception) { }
                }).Start();
            }
            catch (Exception) { }
        }
    }
}
