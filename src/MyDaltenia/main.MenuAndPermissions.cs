/*
 * Builds the navigation drawer and several screens for the main activity: line port status,
 * document upload and feedback. It also handles runtime permissions, location and image-picker
 * results. Menu inflates the menu layout, fills a MenuAdapter with MenuItems whose ev handlers
 * open other screens, and attaches the result to the NavigationView. The screens fetch data
 * through rClient on a new thread, then post view changes back with RunOnUiThread, with
 * ShowProgressDialog and HideProgressDialog around the call. Permission-gated actions either act
 * at once or call RequestPermissions with a request id; OnRequestPermissionsResult matches that id
 * and reruns the action once it is granted. Image choosers use StartActivityForResult, and
 * OnActivityResult turns the chosen image into ToUpload or DocumentToUpload.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Graphics;
using Android.Locations;

namespace MyDaltenia
{
    public partial class main : AppCompatActivity, ILocationListener, Android.Animation.Animator.IAnimatorListener, SharpShowcaseView.IOnShowcaseEventListener
    {
        /// <summary>
        /// Lays the PortStatus overlay over HomeLayout and wires its two buttons. The server is
        /// only queried when LoadAccStatus is tapped, not when the overlay opens.
        /// </summary>
        void ShowPortStatus()
        {
            try
            {
                // The drawer is hidden first so the overlay is not shown behind an open menu.
                HideMenu();
                // Inflated with a null root, so the full-size layout params are passed explicitly
                // to AddView on the next line.
                TableLayout ps = (TableLayout)LayoutInflater.Inflate(Resource.Layout.PortStatus, null);
                FindViewById<FrameLayout>(Resource.Id.HomeLayout).AddView(ps, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
                // The button is disabled while a request is running, so repeated taps cannot start
                // overlapping threads. The worker's success, failure and exception paths each set
                // Enabled back to true.
                ps.FindViewById(Resource.Id.LoadAccStatus).Click += delegate (object b, EventArgs c)
                {
                    ps.FindViewById(Resource.Id.LoadAccStatus).Enabled = false;
                    ShowProgressDialog("در حال دریافت وضعیت خط...");
                    try
                    {
                        // The blocking rClient call runs on a new thread. Every view change from
                        // that thread is posted through RunOnUiThread, because views may only be
                        // touched on the UI thread.
                        new Thread(new ThreadStart(delegate
                        {
                            try
                            {
                                WCFRestClient.WCFRequest r = new WCFRestClient.WCFRequest();
                                // The session token travels as the T query parameter; a GET
                                // carries no body.
                                r.Function = "GetPortStatus?T=" + SessionInfo.Token;
                                r.Method = WCFRestClient.Methods.GET;
                                PortStatusResponse res = rClient.Execute<PortStatusResponse>(r);
                                // res.ok selects the branch: fill the fields, or show res.Message.
                                // A null res throws here and lands in the outer catch.
                                if (res.ok)
                                {
                                    HideProgressDialog();
                                    this.RunOnUiThread(() => {
                                        try
                                        {
                                            // The warning label is hidden, and each field gets a
                                            // label plus a value and is made visible. The field
                                            // ids do not match their content here: DeadLine holds
                                            // the profile name, PurchasedTraffic the line state,
                                            // UsedTraffic and RemainingTraffic the SNR values, and
                                            // the two Speed fields the line speeds.
                                            ps.FindViewById<TextView>(Resource.Id.AccountStatusWarningLbl).Visibility = ViewStates.Gone;

                                            // Each value is read from the result member of one
                                            // PortStatus entry. A null entry throws part-way
                                            // through, so the fields already filled stay visible,
                                            // later ones stay hidden, and the catch below restores
                                            // the button.
                                            ps.FindViewById<EditText>(Resource.Id.DeadLine).Text = "نام پروفایل: " + res.PortStatus.profilename.result;
                                            ps.FindViewById<EditText>(Resource.Id.DeadLine).Visibility = ViewStates.Visible;

                                            ps.FindViewById<EditText>(Resource.Id.PurchasedTraffic).Text = "وضعیت خط: " + res.PortStatus.operstatus.result;
                                            ps.FindViewById<EditText>(Resource.Id.PurchasedTraffic).Visibility = ViewStates.Visible;

                                            ps.FindViewById<EditText>(Resource.Id.UsedTraffic).Text = "Upload Snr: " + res.PortStatus.uploadsnr.result;
                                            ps.FindViewById<EditText>(Resource.Id.UsedTraffic).Visibility = ViewStates.Visible;

                                            ps.FindViewById<EditText>(Resource.Id.RemainingTraffic).Text = "Download Snr: " + res.PortStatus.downloadsnr.result;
                                            ps.FindViewById<EditText>(Resource.Id.RemainingTraffic).Visibility = ViewStates.Visible;

                                            ps.FindViewById<EditText>(Resource.Id.SpeedFUPDeactive).Text = "سرعت دانلود خط: " + res.PortStatus.operdownload.result;
                                            ps.FindViewById<EditText>(Resource.Id.SpeedFUPDeactive).Visibility = ViewStates.Visible;

                                            ps.FindViewById<EditText>(Resource.Id.SpeedFUPActive).Text = "سرعت آپلود خط: " + res.PortStatus.operupload.result;
                                            ps.FindViewById<EditText>(Resource.Id.SpeedFUPActive).Visibility = ViewStates.Visible;

                                            // EventDate is formatted by
                                            // Tools.ConvertToPersianWithTime before it is shown.
                                            ps.FindViewById<EditText>(Resource.Id.TurnOffLbl).Text = "تاریخ بروزرسانی: " + Tools.ConvertToPersianWithTime(res.EventDate);
                                            ps.FindViewById<EditText>(Resource.Id.TurnOffLbl).Visibility = ViewStates.Visible;

                                            // The button is re-enabled only after every field has
                                            // been filled.
                                            ps.FindViewById(Resource.Id.LoadAccStatus).Enabled = true;
                                        }
                                        catch (Exception e)
                                        {
                                            // The progress dialog is hidden again here because
                                            // this catch can be reached after the success path's
                                            // work.
                                            try
                                            {
                                                HideProgressDialog();
                                                ps.FindViewById(Resource.Id.LoadAccStatus).Enabled = true;
                                            }
                                            catch (Exception x)
                                            {

                                            }
                                        }
                                    }); ;
                                }
                                else
                                {
                                    // On failure the button is re-enabled on the UI thread, and
                                    // the server's message is shown from the worker.
                                    this.RunOnUiThread(() => {
                                        try
                                        {
                                            ps.FindViewById(Resource.Id.LoadAccStatus).Enabled = true;
                                        }
                                        catch (Exception e)
                                        {

                                        }
                                    });
                                    // ShowMessage takes the same argument pattern used throughout:
                                    // text, title, confirm caption, two empty strings and
                                    // MsgButtons.OK.
                                    ShowMessage(res.Message, "دریافت وضعیت خط", "تایید", "", "", MsgButtons.OK);
                                }
                                
                            }
                            catch (Exception e)
                            {
                                // Network, parsing or null-response exceptions end here. Only the
                                // UI is restored; no message is shown.
                                this.RunOnUiThread(() => {
                                    try
                                    {
                                        HideProgressDialog();
                                        ps.FindViewById(Resource.Id.LoadAccStatus).Enabled = true;
                                    }
                                    catch (Exception x)
                                    {

                                    }
                                });
                            }
                        })).Start();
                    }
                    catch (Exception e)
                    {

                    }
                };
                // Return detaches the overlay from its parent and then disposes it. After this, ps
                // must not be touched again.
                ps.FindViewById(Resource.Id.ReturnBtn).Click += (object sender, EventArgs e) =>
                {
                    try
                    {
                        ((ViewGroup)ps.Parent).RemoveView(ps);
                        // Dispose comes after RemoveView, because the parent needs the live view
                        // to remove it.
                        ps.Dispose();
                    }
                    catch
                    {

                    }
                };
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Rebuilds the drawer content from scratch on each call. It inflates a new menu layout
        /// into the menu field, builds the MenuItems tree and adds the layout to NavMenu. FeedBack
        /// calls it right after SetContentView, so the newly set layout's NavMenu gets a menu.
        /// ShowAccountStatus is queued at the end whether or not the build succeeded.
        /// </summary>
        void Menu()
        {
            try
            {
                // ActionBarDraw runs before NavMenu is looked up.
                ActionBarDraw();
                Android.Support.Design.Widget.NavigationView navigationView = (Android.Support.Design.Widget.NavigationView)FindViewById(Resource.Id.NavMenu);
                // A layout without NavMenu skips the whole build, but ShowAccountStatus is still
                // queued below.
                if (navigationView != null)
                {
                    // The menu field is replaced on every call. A freshly inflated layout carries
                    // none of the old handlers, so subscriptions never pile up.
                    menu = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.Menu, null);
                    // Socials receives the menu layout before the version label and the list are
                    // filled.
                    Socials(menu);

                    // Shows the version name followed by the version code in parentheses; a name
                    // of 2.1 and code 21 gives "نسخه 2.1 (21)".
                    menu.FindViewById<TextView>(Resource.Id.VersionLbl).Text = "نسخه " + PackageManager.GetPackageInfo(PackageName, 0).VersionName + " (" + PackageManager.GetPackageInfo(PackageName, 0).VersionCode + ")";
                    // A long press on the version label sets FirstUsage, saves the session with
                    // Tools.Save, and then calls AfterLogin. AfterLogin therefore runs with
                    // FirstUsage set to true again.
                    menu.FindViewById<TextView>(Resource.Id.VersionLbl).LongClick += (object sender, View.LongClickEventArgs e) =>
                    {
                        try
                        {
                            SessionInfo.FirstUsage = true;
                            Tools.Save(SessionInfo, this);
                            AfterLogin();
                        }
                        catch
                        {

                        }
                    };

                    // The params object is read and assigned back unchanged. SetMargins at the end
                    // of this method mutates this same object, after the menu has been attached.
                    var linearLayout9 = menu.FindViewById<LinearLayout>(Resource.Id.linearLayout9);
                    var layoutParams = (LinearLayout.LayoutParams)linearLayout9.LayoutParameters;
                    linearLayout9.LayoutParameters = layoutParams;

                    // Profile image errors are swallowed so that the rest of the menu still gets
                    // built.
                    try
                    {
                        var userImage = menu.FindViewById<ImageView>(Resource.Id.userImage);
                        userImage.SetScaleType(ImageView.ScaleType.CenterCrop);
                        // Uses the cached LastProfilePicture when one exists, and the bundled
                        // profile drawable otherwise.
                        if(LastProfilePicture != null)
                        {
                            userImage.SetImageDrawable(LastProfilePicture);
                        }
                        else
                        {
                            userImage.SetImageResource(Resource.Drawable.profile);
                        }
                        // Tapping the picture calls RefreshUserInfo.
                        userImage.Click += RefreshUserInfo;
                    }
                    catch(Exception ex)
                    {

                    }


                    // MenuList only holds the top-level entries. Children hang off each entry's
                    // Submenus list, and how they are shown is up to MenuAdapter.
                    GridView listView = menu.FindViewById<GridView>(Resource.Id.MenuList);
                    MenuAdapter lAdapter = new MenuAdapter(this);
                    // Each MenuItems carries Text, drawableid and an ev handler. Some children are
                    // marked with hasParent, and groups with hasMenu.
                    MenuItems m1 = new MenuItems();
                    m1.Text = "صفحه نخست";
                    m1.drawableid = Resource.Drawable.home;
                    m1.ev = (object sender, EventArgs e) =>
                    {
                        // The home entry simply reruns AfterLogin.
                        AfterLogin();
                    };
                    lAdapter.items.Add(m1);



                    // A group entry: hasMenu is true and its ev is empty, so it only exists to
                    // hold the purchase children.
                    MenuItems m2 = new MenuItems();
                    m2.Text = "خرید";
                    m2.drawableid = Resource.Drawable.buy;
                    m2.hasMenu = true;
                    m2.ev = (object sender, EventArgs e) =>
                    {

                    };
                    MenuItems m21 = new MenuItems();
                    m21.Text = "افزایش اعتبار";
                    // Opens ShowCharginLayout. Each child handler wraps its call in try/catch, so
                    // a failing screen leaves the menu usable.
                    m21.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            ShowCharginLayout();
                        }
                        catch(Exception ex)
                        {

                        }
                    };
                    MenuItems m22 = new MenuItems();
                    m22.Text = "خرید بسته";
                    // Opens ShowBuyingPage.
                    m22.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            ShowBuyingPage();
                        }
                        catch(Exception ex)
                        {

                        }
                    };
                    // The drawables are set after the handlers. The only ordering need is that
                    // they are set before the adapter is assigned.
                    m22.drawableid = Resource.Drawable.cart;
                    m21.drawableid = Resource.Drawable.credit;
                    m2.Submenus.Add(m21);
                    m2.Submenus.Add(m22);

                    // New-service inquiry calls Inquiry(false) and is added as the third child of
                    // the purchase group.
                    MenuItems m24 = new MenuItems();
                    m24.Text = "استعلام سرویس جدید";
                    m24.drawableid = Resource.Drawable.search;
                    m24.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            Inquiry(false);
                        }
                        catch(Exception ex)
                        {

                        }
                    };
                    m2.Submenus.Add(m24);


                    // A group for user details. Its two children open ShowUserInfo and
                    // ShowUploadLayout.
                    MenuItems m3 = new MenuItems();
                    m3.Text = "مشخصات کاربر";
                    m3.hasMenu = true;
                    m3.ev = (object sender, EventArgs e) =>
                    {

                    };
                    m3.drawableid = Resource.Drawable.account;

                    MenuItems m31 = new MenuItems();
                    m31.Text = "اطلاعات کاربری";
                    m31.hasParent = true;
                    m31.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            ShowUserInfo();
                        }
                        catch(Exception ex)
                        {

                        }
                    };
                    m31.drawableid = Resource.Drawable.info;

                    MenuItems m32 = new MenuItems();
                    m32.Text = "آپلود مدارک";
                    m32.hasParent = true;
                    m32.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            ShowUploadLayout();
                        }
                        catch(Exception ex)
                        {

                        }
                    };
                    m32.drawableid = Resource.Drawable.document_upload;

                    m3.Submenus.Add(m31);
                    m3.Submenus.Add(m32);

                    // Voucher activation is a top-level entry with no children; it calls
                    // LoadVouchers.
                    MenuItems m4 = new MenuItems();
                    m4.Text = "فعالسازی کدهای تخفیف";
                    m4.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            LoadVouchers();
                        }
                        catch(Exception ex)
                        {

                        }
                    };
                    m4.drawableid = Resource.Drawable.promotion;

                    // Exit first calls FinishAffinity and then kills the process. Each call has
                    // its own try, so a failure in the first still lets the second run.
                    MenuItems m5 = new MenuItems();
                    m5.Text = "خروج";
                    m5.drawableid = Resource.Drawable.exit;
                    m5.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            this.FinishAffinity();
                        }
                        catch
                        {

                        }
                        try
                        {
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                        }
                        catch
                        {

                        }
                    };


                    // Online support replaces the whole content view with the webview layout and
                    // calls GotoChatPage.
                    MenuItems m61 = new MenuItems();
                    m61.Text = "پشتیبانی آنلاین";
                    m61.drawableid = Resource.Drawable.chat;
                    m61.hasParent = true;
                    m61.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            SetContentView(Resource.Layout.webview);
                            GotoChatPage();
                            // ShowPage4 keeps a closure that replays this handler with the same
                            // sender and args, so invoking it later reopens the chat page the same
                            // way.
                            ShowPage4 = () => m61.ev(sender, e);
                        }
                        catch(Exception ex)
                        {

                        }
                    };
                    MenuItems m62 = new MenuItems();
                    m62.Text = "بررسی ارتباط";
                    m62.drawableid = Resource.Drawable.connection;
                    m62.hasParent = true;
                    // Runs ConnectivityCheck.
                    m62.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            ConnectivityCheck();
                        }
                        catch(Exception ex)
                        {

                        }
                    };
                    MenuItems m63 = new MenuItems();
                    m63.Text = "سوالات متداول";
                    m63.drawableid = Resource.Drawable.fq;
                    m63.hasParent = true;
                    // Opens a fixed knowledge-base address with ACTION_VIEW. If no app can handle
                    // it, StartActivity throws, and the exception is swallowed by the inner catch.
                    m63.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            try
                            {
                                Android.Net.Uri uri = Android.Net.Uri.Parse("http://chat.isp.example/knowledgebase.php?e=MQ_&el=ZW4_");
                                Intent i = new Intent(Intent.ActionView, uri);
                                StartActivity(i);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    };
                    // The support group. Its child order comes from the Submenus.Add calls below,
                    // not from the order the items are declared.
                    MenuItems m64 = new MenuItems();
                    m64.Text = "پشتیبانی";
                    m64.drawableid = Resource.Drawable.support;
                    m64.hasMenu = true;
                    m64.ev = (object sender, EventArgs e) =>
                    {

                    };


                    MenuItems m641 = new MenuItems();
                    m641.Text = "وضعیت زمینی خط";
                    m641.drawableid = Resource.Drawable.port;
                    m641.hasParent = true;
                    // Opens the port status overlay defined at the top of this file.
                    m641.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            ShowPortStatus();
                        }
                        catch(Exception ex)
                        {

                        }
                    };

                    // Resulting child order: FAQ, online chat, connectivity check, port status.
                    m64.Submenus.Add(m63);
                    m64.Submenus.Add(m61);
                    m64.Submenus.Add(m62);
                    m64.Submenus.Add(m641);

                    // The reports group. Its two children open ShowUsageReport and
                    // ShowTransactionReport.
                    MenuItems m65 = new MenuItems();
                    m65.Text = "گزارش ها";
                    m65.drawableid = Resource.Drawable.list;
                    m65.hasMenu = true;
                    m65.ev = (object sender, EventArgs e) =>
                    {

                    };


                    // Both children are created together, then filled and added in turn: usage
                    // first, financial transactions second.
                    MenuItems m651 = new MenuItems();
                    MenuItems m652 = new MenuItems();
                    m651.Text = "گزارش مصرف";
                    m651.drawableid = Resource.Drawable.overview;
                    m651.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            ShowUsageReport();
                        }
                        catch(Exception ex)
                        {

                        }
                    };
                    m65.Submenus.Add(m651);
                    m652.Text = "گزارش تراکنش مالی";
                    m652.drawableid = Resource.Drawable.finance;
                    m652.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            ShowTransactionReport();
                        }
                        catch(Exception ex)
                        {

                        }
                    };
                    m65.Submenus.Add(m652);


                    // The feedback group. It holds the poll, which calls Polling, and an entry
                    // that opens the FeedBack screen.
                    MenuItems m66 = new MenuItems();
                    m66.Text = "ارسال بازخورد";
                    m66.hasMenu = true;
                    m66.ev = (object sender, EventArgs e) =>
                    {

                    };
                    m66.drawableid = Resource.Drawable.mail;



                    MenuItems m661 = new MenuItems();
                    m661.Text = "نظرسنجی";
                    m661.hasParent = true;
                    m661.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            Polling();
                        }
                        catch(Exception ex)
                        {

                        }
                    };
                    m661.drawableid = Resource.Drawable.vote;

                    MenuItems m662 = new MenuItems();
                    m662.Text = "درباره نرم افزار";
                    m662.hasParent = true;
                    // Opens the FeedBack screen, which rebuilds this menu through its own call to
                    // Menu.
                    m662.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            FeedBack();
                        }
                        catch(Exception ex)
                        {

                        }
                    };
                    m662.drawableid = Resource.Drawable.mail;

                    m66.Submenus.Add(m661);
                    m66.Submenus.Add(m662);


                    // The about group. Its three children each open a fixed web page through
                    // ACTION_VIEW.
                    MenuItems m7 = new MenuItems();
                    m7.Text = "درباره ما";
                    m7.hasMenu = true;
                    m7.ev = (object sender, EventArgs e) =>
                    {

                    };


                    MenuItems m71 = new MenuItems();
                    m71.Text = "درباره شرکت";
                    m71.drawableid = Resource.Drawable.info_company;
                    m71.hasParent = true;
                    m71.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            try
                            {
                                Android.Net.Uri uri = Android.Net.Uri.Parse("http://isp.example/about-us/history");
                                Intent i = new Intent(Intent.ActionView, uri);
                                StartActivity(i);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    };

                    MenuItems m72 = new MenuItems();
                    m72.Text = "اخبار شرکت";
                    m72.hasParent = true;
                    m72.drawableid = Resource.Drawable.lastnews;
                    m72.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            Android.Net.Uri uri = Android.Net.Uri.Parse("http://isp.example/news/dga-news");
                            Intent i = new Intent(Intent.ActionView, uri);
                            StartActivity(i);
                        }
                        catch (Exception ex)
                        {

                        }
                    };

                    MenuItems m73 = new MenuItems();
                    m73.Text = "دفاتر استانی";
                    m73.hasParent = true;
                    m73.drawableid = Resource.Drawable.provinces;
                    m73.ev = (object sender, EventArgs e) =>
                    {
                        try
                        {
                            Android.Net.Uri uri = Android.Net.Uri.Parse("http://isp.example/province");
                            Intent i = new Intent(Intent.ActionView, uri);
                            StartActivity(i);
                        }
                        catch(Exception ex)
                        {

                        }
                    };

                    m7.Submenus.Add(m71);
                    m7.Submenus.Add(m72);
                    m7.Submenus.Add(m73);

                    m7.drawableid = Resource.Drawable.masking;

                    // Final top-level order: home, which was added first, then support, purchase,
                    // vouchers, reports, feedback, user details, about and exit.
                    lAdapter.items.Add(m64);
                    lAdapter.items.Add(m2);
                    
                    lAdapter.items.Add(m4);
                    lAdapter.items.Add(m65);

                    lAdapter.items.Add(m66);

                    lAdapter.items.Add(m3);

                    lAdapter.items.Add(m7);
                    lAdapter.items.Add(m5);

                    // After the adapter is assigned, InvalidateViews forces the grid to redraw
                    // with the new items.
                    listView.Adapter = lAdapter;
                    listView.InvalidateViews();


                    // A view can have only one parent and AddView throws otherwise, so any
                    // existing parent is detached first.
                    if (menu.Parent != null)
                    {
                        try
                        {
                            ((ViewGroup)menu.Parent).RemoveView(menu);
                        }
                        catch
                        {

                        }
                    }

                    // The menu goes into the NavigationView of the current layout.
                    navigationView.AddView(menu);

                    // SetMargins takes pixels, so the gap is 35 pixels top and bottom whatever the
                    // screen density.
                    layoutParams.SetMargins(0, 35, 0, 35);
                }
            }
            catch(Exception ex)
            {

            }
            
            // Posted to the UI thread, so ShowAccountStatus runs after the current UI work has
            // finished.
            this.RunOnUiThread(() => {
                try
                {
                    ShowAccountStatus();
                }
                catch (Exception ex)
                {

                }
            });
        }

        /// <summary>
        /// Replaces the content view with the feedback layout and rebuilds the drawer for it. It
        /// then wires the send button and records the page number in the session.
        /// </summary>
        void FeedBack()
        {
            try
            {
                SetContentView(Resource.Layout.feedback);
                // Menu has to follow SetContentView, because NavMenu only exists in the newly set
                // layout.
                Menu();

                // Each tap shows the progress dialog and starts a worker that validates and posts
                // the text.
                FindViewById<Button>(Resource.Id.SendfeedbackBtn).Click += (object sender, EventArgs e) =>
                {
                    try
                    {
                        ShowProgressDialog("در حال ارسال بازخورد ...");
                        new Thread(new ThreadStart(() =>
                          {
                              try
                              {
                                  // The EditText is read from the worker thread; only clearing it
                                  // is posted back to the UI thread.
                                  EditText tbx = FindViewById<EditText>(Resource.Id.feedbacktxt);
                                  // Only exactly empty text is rejected. Text made of spaces alone
                                  // is still sent.
                                  if (tbx.Text != "")
                                  {
                                      WCFRestClient.WCFRequest r = new WCFRestClient.WCFRequest();
                                      r.Function = "SendFeedback?T=" + SessionInfo.Token;
                                      r.Method = WCFRestClient.Methods.POST;
                                      r.bodyType = WCFRestClient.BodyType.JSON;
                                      // The text is serialized as a JSON string literal, so quotes
                                      // and newlines are escaped; hi "x" is sent as "hi \"x\"".
                                      r.PostData = Newtonsoft.Json.JsonConvert.SerializeObject(tbx.Text);
                                      // The message is shown and the box is cleared whatever
                                      // res.ok says. A null res throws and reaches the retry
                                      // message.
                                      var res = rClient.Execute<DefaultResponse>(r);
                                      HideProgressDialog();
                                      this.RunOnUiThread(() =>
                                      {
                                          try
                                          {
                                              tbx.Text = "";
                                          }
                                          catch (Exception ex)
                                          {

                                          }
                                      });

                                      ShowMessage(res.Message, "ارسال بازخورد", "تایید", "", "", MsgButtons.OK);
                                  }
                                  else
                                  {
                                      HideProgressDialog();
                                      ShowMessage("لطفا پیام خود را وارد نمایید.", "ارسال بازخورد", "تایید", "", "", MsgButtons.OK);
                                  }
                              }
                              catch (Exception ex)
                              {
                                  // Any exception ends with the dialog hidden and a generic retry
                                  // message.
                                  HideProgressDialog();
                                  ShowMessage("لطفا مجددا تلاش نمایید.", "ارسال بازخورد", "تایید", "", "", MsgButtons.OK);
                              }
                          })).Start();
                    }
                    catch (Exception ex)
                    {

                    }
                };
                // The old NavPage is copied into PrevPage before it is overwritten. Swapping these
                // two lines would leave 13 in both fields.
                SessionInfo.PrevPage = SessionInfo.NavPage;
                SessionInfo.NavPage = 13;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Dispatches on the request id passed to RequestPermissions and reruns the action that
        /// asked for the permission. Only grantResults[0] is examined, so for two-permission
        /// requests the decision rests on the first permission listed.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            switch (requestCode)
            {
                case RequestStorageId:
                    {
                        // An empty grantResults array leads to neither a rerun nor any denial
                        // handling.
                        if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                        {
                            // With storage now granted, ProfilePictureOnClick takes its chooser
                            // branch instead of asking again.
                            ProfilePictureOnClick(this, new EventArgs());
                        }
                        break;
                    }
                case RequestDocumentStorageId:
                    {
                        if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                        {
                            // The document upload gets the same treatment under its own request
                            // id.
                            UploadOnClick(this, new EventArgs());
                        }
                        break;
                    }
                case RequestCallId:
                    {
                        if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                        {
                            // Reruns CallingSupport once calling is granted.
                            CallingSupport();
                        }
                        break;
                    }
                case RequestLocationId:
                    {
                        // A denial sets LocationDisabled, which GetLocationPermission checks so
                        // that it stops prompting. An empty result leaves the flag unchanged.
                        if(grantResults.Length > 0)
                        {
                            if (grantResults[0] == Android.Content.PM.Permission.Granted)
                                GetLocation();
                            else
                                LocationDisabled = true;
                        }
                        break;
                    }
                case RequestReadWriteId:
                    {
                        if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                        {
                            // Storage being granted triggers Relogin(true); this is the follow-up
                            // to a false from CheckReadWriteAccess.
                            Relogin(true);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Either opens an image chooser under PickImageId or requests storage read access under
        /// RequestStorageId. Once access is granted, OnRequestPermissionsResult calls this method
        /// again.
        /// </summary>
        private void ProfilePictureOnClick(object sender, EventArgs eventArgs)
        {
            try
            {
                if (Sdk < 23)
                {
                    // Intent here is the activity's own Intent property, so this assignment
                    // replaces the intent the activity was started with.
                    Intent = new Intent();
                    Intent.SetType("image/*");
                    Intent.SetAction(Intent.ActionGetContent);
                    // The chosen image comes back through OnActivityResult with PickImageId.
                    StartActivityForResult(Intent.CreateChooser(Intent, "تصویر مورد نظر را انتخاب نمایید"), PickImageId);
                }
                else
                {
                    if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Granted)
                    {
                        Intent = new Intent();
                        Intent.SetType("image/*");
                        Intent.SetAction(Intent.ActionGetContent);
                        StartActivityForResult(Intent.CreateChooser(Intent, "تصویر مورد نظر را انتخاب نمایید"), PickImageId);
                    }
                    else
                    {
                        Android.Support.V4.App.ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.ReadExternalStorage }, RequestStorageId);
                    }
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Same flow as ProfilePictureOnClick, but with PickImageMadarek and
        /// RequestDocumentStorageId. There is no try here, so exceptions reach the caller.
        /// </summary>
        void UploadOnClick(object sender, EventArgs eventArgs)
        {
            if (Sdk < 23)
            {
                Intent = new Intent();
                Intent.SetType("image/*");
                Intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(Intent, "تصویر مورد نظر را انتخاب نمایید"), PickImageMadarek);
            }
            else
            {
                if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Granted)
                {
                    Intent = new Intent();
                    Intent.SetType("image/*");
                    Intent.SetAction(Intent.ActionGetContent);
                    StartActivityForResult(Intent.CreateChooser(Intent, "تصویر مورد نظر را انتخاب نمایید"), PickImageMadarek);
                }
                else
                {
                    Android.Support.V4.App.ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.ReadExternalStorage }, RequestDocumentStorageId);
                }
            }
        }

        /// <summary>
        /// Fetches the user's documents and then shows the upload page. The layout is inflated on
        /// the calling thread but only added to HomeLayout once the response is ok. The images,
        /// statuses and tap handlers are filled from that response.
        /// </summary>
        void ShowUploadLayout()
        {
            try
            {
                HideMenu();
                ShowProgressDialog("در حال دریافت اطلاعات...");
                TableLayout uploadLayout = (TableLayout)LayoutInflater.Inflate(Resource.Layout.UploadPage, null);

                new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        WCFRestClient.WCFRequest r = new WCFRestClient.WCFRequest();
                        r.Function = "GetDocuments?T=" + SessionInfo.Token;
                        r.Method = WCFRestClient.Methods.POST;
                        r.bodyType = WCFRestClient.BodyType.JSON;
                        // The body is StateID turned into text; a StateID of 5 is sent as 5.
                        r.PostData = SessionInfo.StateID + "";
                        var res = rClient.Execute<UploadedDocumentsResponse>(r);
                        if (res.ok)
                        {
                            HideProgressDialog();

                            this.RunOnUiThread(() =>
                            {
                                try
                                {
                                    FindViewById<FrameLayout>(Resource.Id.HomeLayout).AddView(uploadLayout, new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent));
                                    // InitUploadDocs runs after the layout has been added to
                                    // HomeLayout.
                                    InitUploadDocs(uploadLayout);

                                    ImageView profile = uploadLayout.FindViewById<ImageView>(Resource.Id.profile);
                                    // The default drawable is set first and replaced by the
                                    // cropped server image only when ProfileImage is present.
                                    profile.SetImageResource(Resource.Drawable.profile);
                                    if (res.ProfileImage != null)
                                        profile.SetImageBitmap(Tools.getCroppedBitmap(Tools.FromBytes(res.ProfileImage)));

                                    // IsAllowed decides which explanatory sentence is shown.
                                    uploadLayout.FindViewById<TextView>(Resource.Id.isallowed).Text = res.IsAllowed ? "برای ارتقا سرعت، حجم را متناسب با سطح مصرف خود بخرید!" : "از آنجایی که حساب شما بیش از 3 بار 3 روز پشت سر هم حجم مصرفی آن بیش از ظرفیت خالی آن بوده است، امکان خرید شما فعلا وجود ندارد.";
                                    

                                    // These views are found through the activity rather than
                                    // through uploadLayout, which works because uploadLayout is
                                    // already attached. Each image is decoded and passed through
                                    // get4kAndRotate with 1280 by 1280.
                                    if (res.IDFront != null)
                                        FindViewById<ImageView>(Resource.Id.IDFront).SetImageBitmap(Tools.get4kAndRotate(Tools.FromBytes(res.IDFront), 1280, 1280));
                                    if (res.IDBack != null)
                                        FindViewById<ImageView>(Resource.Id.IDBack).SetImageBitmap(Tools.get4kAndRotate(Tools.FromBytes(res.IDBack), 1280, 1280));
                                    if (res.BillPic != null)
                                        FindViewById<ImageView>(Resource.Id.BillPic).SetImageBitmap(Tools.get4kAndRotate(Tools.FromBytes(res.BillPic), 1280, 1280));

                                    // The status text is empty for NotSeen or Uploaded, the
                                    // verified label for Verified, and the not-verified label for
                                    // any other value.
                                    FindViewById<TextView>(Resource.Id.IDFrontStatus).Text = res.IDFrontStatus == Documents.NotSeen || res.IDFrontStatus == Documents.Uploaded ? "" : (res.IDFrontStatus == Documents.Verified ? "(تایید شده)" : "(تایید نشده)");
                                    FindViewById<TextView>(Resource.Id.IDBackStatus).Text = res.IDBackStatus == Documents.NotSeen || res.IDBackStatus == Documents.Uploaded ? "" : (res.IDBackStatus == Documents.Verified ? "(تایید شده)" : "(تایید نشده)");
                                    FindViewById<TextView>(Resource.Id.BillPicStatus).Text = res.BillPicStatus == Documents.NotSeen || res.BillPicStatus == Documents.Uploaded ? "" : (res.BillPicStatus == Documents.Verified ? "(تایید شده)" : "(تایید نشده)");

                                    // Repeats the logic of ProfilePictureOnClick inline for taps
                                    // on the profile picture.
                                    profile.Click += delegate (object b, EventArgs c)
                                    {
                                        try
                                        {
                                            if (Sdk < 23)
                                            {
                                                Intent = new Intent();
                                                Intent.SetType("image/*");
                                                Intent.SetAction(Intent.ActionGetContent);
                                                StartActivityForResult(Intent.CreateChooser(Intent, "تصویر مورد نظر را انتخاب نمایید"), PickImageId);
                                            }
                                            else
                                            {
                                                if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Granted)
                                                {
                                                    Intent = new Intent();
                                                    Intent.SetType("image/*");
                                                    Intent.SetAction(Intent.ActionGetContent);
                                                    StartActivityForResult(Intent.CreateChooser(Intent, "تصویر مورد نظر را انتخاب نمایید"), PickImageId);
                                                }
                                                else
                                                {
                                                    Android.Support.V4.App.ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.ReadExternalStorage }, RequestStorageId);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {

                                        }
                                    };
                                    

                                    // A document can only be replaced while its status is NotSeen
                                    // or Uploaded and IsAllowed is true. res is captured at load
                                    // time, so a status change only takes effect after the page is
                                    // reopened.
                                    FindViewById<ImageView>(Resource.Id.IDFront).Click += (object b, EventArgs c) =>
                                    {
                                        try
                                        {
                                            if ((res.IDFrontStatus == Documents.NotSeen || res.IDFrontStatus == Documents.Uploaded) && res.IsAllowed)
                                            {
                                                Intent = new Intent();
                                                Intent.SetType("image/*");
                                                Intent.SetAction(Intent.ActionGetContent);
                                                StartActivityForResult(Intent.CreateChooser(Intent, "تصویر مورد نظر را انتخاب نمایید"), PickImageMadarek);
                                            }
                                        }
                                        catch (Exception ex)
                                        {

                                        }
                                    };

                                    FindViewById<ImageView>(Resource.Id.IDBack).Click += (object b, EventArgs c) =>
                                    {
                                        try
                                        {
                                            if ((res.IDBackStatus == Documents.NotSeen || res.IDBackStatus == Documents.Uploaded) && res.IsAllowed)
                                            {
                                                Intent = new Intent();
                                                Intent.SetType("image/*");
                                                Intent.SetAction(Intent.ActionGetContent);
                                                StartActivityForResult(Intent.CreateChooser(Intent, "تصویر مورد نظر را انتخاب نمایید"), PickImageMadarek);
                                            }
                                        }
                                        catch (Exception ex)
                                        {

                                        }
                                    };

                                    FindViewById<ImageView>(Resource.Id.BillPic).Click += (object b, EventArgs c) =>
                                    {
                                        try
                                        {
                                            if ((res.BillPicStatus == Documents.NotSeen || res.BillPicStatus == Documents.Uploaded) && res.IsAllowed)
                                            {
                                                Intent = new Intent();
                                                Intent.SetType("image/*");
                                                Intent.SetAction(Intent.ActionGetContent);
                                                StartActivityForResult(Intent.CreateChooser(Intent, "تصویر مورد نظر را انتخاب نمایید"), PickImageMadarek);
                                            }
                                        }
                                        catch (Exception ex)
                                        {

                                        }
                                    };
                                }
                                catch (Exception ex)
                                {

                                }
                            });
                        }
                        else
                        {
                            // The server's message is shown when res.ok is false.
                            ShowMessage(res.Message, "آپلود مدارک", "تایید", "", "", MsgButtons.OK);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Request or parsing exceptions end with a generic retry message.
                        ShowMessage("لطفا مجددا تلاش نمایید.", "آپلود مدارک", "تایید", "", "", MsgButtons.OK);
                    }
                })).Start();
            }
            catch(Exception ex)
            {
                // This catch only covers the setup done on the calling thread; the worker's
                // exceptions never reach it.
                HideProgressDialog();
            }
        }

        /// <summary>
        /// Returns true when Sdk is below 23 or both storage permissions are granted. Otherwise it
        /// fires a request and returns false at once. Callers must treat false as pending: a later
        /// grant runs Relogin(true) through OnRequestPermissionsResult.
        /// </summary>
        public bool CheckReadWriteAccess()
        {
            bool OK = false;
            if (Sdk < 23)
            {
                OK = true;
            }
            else
            {
                if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Granted &&
                Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted)
                {
                    OK = true;
                }
                else
                {
                    Android.Support.V4.App.ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage }, RequestReadWriteId);
                }
            }
            return OK;
        }
        
        
        
        /// <summary>
        /// Below Sdk 23 the location is read directly; otherwise it goes through the permission
        /// check first.
        /// </summary>
        private void TryGetLocation()
        {
            if (Sdk < 23)
                GetLocation();
            else
                GetLocationPermission();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        /// <summary>
        /// Registers this activity as the listener for both GPS and network updates. A minimum time
        /// and distance of 0 means updates as often as the providers send them.
        /// </summary>
        void GetLocationUpdate()
        {
            try
            {
                if (locMgr != null)
                {
                    string gpsProvider = LocationManager.GpsProvider;
                    string networkProvider = LocationManager.NetworkProvider;
                    locMgr.RequestLocationUpdates(gpsProvider, 0, 0, this);
                    locMgr.RequestLocationUpdates(networkProvider, 0, 0, this);
                }
                else
                {
                    // If there is no manager yet, InitializeLocationManager is called and this
                    // method recurses to register with the new locMgr.
                    InitializeLocationManager();
                    GetLocationUpdate();
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Checks permission and reads the last known location, then registers for updates, then
        /// calls base.OnResume.
        /// </summary>
        protected override void OnResume()
        {
            GetLocationPermission();
            GetLocationUpdate();
            base.OnResume();
            
        }

        /// <summary>
        /// Copies the last known position from _locationProvider into SessionInfo. A null location
        /// throws inside the try, so Lat and Lng keep their previous values.
        /// </summary>
        void GetLocation()
        {
            try
            {
                if (locMgr == null)
                {
                    InitializeLocationManager();
                }

                // The using block disposes the location object once its coordinates have been
                // copied.
                using (Android.Locations.Location loc = locMgr.GetLastKnownLocation(_locationProvider))
                {
                    // Convert.ToSingle narrows the double to a float of about seven significant
                    // digits, so 35.6891975 keeps roughly 35.68920.
                    SessionInfo.Lat = Convert.ToSingle(loc.Latitude);
                    SessionInfo.Lng = Convert.ToSingle(loc.Longitude);
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Both fine and coarse location must be granted before GetLocation runs. After a denial,
        /// LocationDisabled stops further prompts for as long as the flag stays set.
        /// </summary>
        void GetLocationPermission()
        {
            try
            {
                if (Sdk < 23)
                {
                    GetLocation();
                }
                else
                {
                    if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted
                    &&
                    CheckSelfPermission(Android.Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Granted)
                    {
                        GetLocation();
                    }
                    else
                    {
                        if (!LocationDisabled)
                            Android.Support.V4.App.ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation }, RequestLocationId);
                    }
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Handles only the two picker request codes, and only when the result is Ok and carries
        /// data. Cancelled picks are ignored.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok && data != null)
            {
                try
                {
                    if (requestCode == PickImageId)
                    {
                        // SaveLayout is made visible once a new profile picture has been picked.
                        FindViewById<LinearLayout>(Resource.Id.SaveLayout).Visibility = ViewStates.Visible;
                        // ToUpload keeps the full rotated bitmap read from the resolved file path;
                        // only a cropped copy from getCroppedBitmap is displayed.
                        ToUpload = AndroidApp.GetAndRotateBitmap(Tools.GetRealPathFromURI(data.Data, ContentResolver));
                        iv.SetImageBitmap(Tools.getCroppedBitmap(ToUpload));
                    }
                    else
                    if (requestCode == PickImageMadarek)
                    {
                        using (var image = AndroidApp.GetAndRotateBitmap(Tools.GetRealPathFromURI(data.Data, ContentResolver)))
                        {
                            // The longer side is scaled to 800 and the other kept in proportion
                            // with integer division. 4000x3000 becomes 800x600, 3000x4000 becomes
                            // 600x800, and a square image takes the first branch and becomes
                            // 800x800.
                            int ww = 800;
                            int hh = image.Height * 800 / image.Width;
                            if (image.Width < image.Height)
                            {
                                hh = 800;
                                ww = image.Width * 800 / image.Height;
                            }
                            // Scaling runs with filtering off. The using block then disposes the
                            // source bitmap, while the scaled copy lives on in DocumentToUpload
                            // and showdocimg.
                            DocumentToUpload = Bitmap.CreateScaledBitmap(image, ww, hh, false);
                            FindViewById<ImageView>(Resource.Id.showdocimg).SetImageBitmap(DocumentToUpload);
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }
    }
}
