/*
 * Adds the account-details form and back-button handling to the main activity. LoadUserInfo
 * fetches the user's details on a background thread, logging in again once if the server reports
 * the session has ended. It then fills the form on the UI thread, enabling each field from the
 * server's editable flags and wiring the add and save buttons. SaveUserInfo reads the same form
 * back and posts it, and AddMultiItem opens a small input box whose checked entry is appended to
 * the adapter lists that SaveUserInfo later sends. OnBackPressed works through a priority chain,
 * from an open drawer and overlays down to per-page confirmation dialogs whose actions are stored
 * in the LastBtn fields before ShowMessage runs. The remaining members store location fixes and
 * reschedule polling, convert pixels, and wrap the context for Calligraphy.
 */
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Widget;
using Android.Content;
using System;
using System.Linq;
using Android.Animation;
using Android.Locations;
using UK.CO.Chrisjenx.Calligraphy;
using System.Threading.Tasks;
using SharpShowcaseView;
using LiveZillaV7;
using System.Collections.Generic;

namespace MyDaltenia
{
	public partial class main : AppCompatActivity, ILocationListener, Animator.IAnimatorListener, IOnShowcaseEventListener
	{
		/// <summary>
		/// Shows a full-frame input overlay for adding one phone number or email to a grid. The
		/// accepted text is appended to adapter.items and gv is redrawn. type selects the hint,
		/// keyboard and validation: 0 and 2 are phone numbers normalised to a +98 prefix, 1 is an
		/// email. LoadUserInfo passes 0 for the mobile grid, 2 for the contact-phone grid and 1 for
		/// the email grid.
		/// </summary>
		void AddMultiItem(MultiItemsAdapter adapter, GridView gv, int type)
		{
            try
            {
                HideMenu();
                // The layout is inflated with no parent, so explicit MatchParent layout parameters
                // are supplied when it is added, making it cover the whole FrameLay.
                TableLayout itemBox = (TableLayout)this.LayoutInflater.Inflate(Resource.Layout.AddMultiItem, null);
                FindViewById<FrameLayout>(Resource.Id.FrameLay).AddView(itemBox, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));

                // Any type other than 0 or 1 gets the landline hint, but only type 2 is validated
                // and normalised in the OK handler.
                if (type == 0)
                {
                    itemBox.FindViewById<EditText>(Resource.Id.editText).Hint = "شماره موبایل: مثال 9121234567";
                    itemBox.FindViewById<EditText>(Resource.Id.editText).InputType = Android.Text.InputTypes.ClassPhone;
                }
                else if (type == 1)
                {
                    itemBox.FindViewById<EditText>(Resource.Id.editText).Hint = "آدرس ایمیل";
                    itemBox.FindViewById<EditText>(Resource.Id.editText).InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress;
                }
                else
                {
                    itemBox.FindViewById<EditText>(Resource.Id.editText).Hint = "شماره تلفن: مثال 2188332233";
                    itemBox.FindViewById<EditText>(Resource.Id.editText).InputType = Android.Text.InputTypes.ClassPhone;
                }


                // The Parent check means a box that is already detached is not removed twice; the
                // same guarded removal is repeated in the OK and error paths.
                itemBox.FindViewById(Resource.Id.btnClose).Click += delegate
                {
                    try
                    {
                        if (itemBox.Parent != null)
                        {
                            (FindViewById<FrameLayout>(Resource.Id.FrameLay)).RemoveView(itemBox);
                            itemBox.Dispose();
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                };

                // Hides the keyboard, then validates and normalises the entry. On success it
                // appends the entry and closes the box; on failure it leaves the box open and
                // shows an error.
                itemBox.FindViewById(Resource.Id.btnOk).Click += delegate
                {

                    try
                    {
                        HideKb();

                        string txt = itemBox.FindViewById<EditText>(Resource.Id.editText).Text; bool isOk = true;

                        if (type == 0)
                        {
                            // A mobile number is accepted as 11 characters starting with 0 or as
                            // any 10 characters. For example, "09121234567" loses its leading 0 to
                            // become "9121234567", and the result is "+989121234567". Typing
                            // "9121234567" gives the same stored value.
                            if ((txt.Trim().Length == 11 && txt.Trim().StartsWith("0")) || txt.Trim().Length == 10)
                            {
                                if (txt.Trim().StartsWith("0"))
                                {
                                    txt = txt.Trim().Remove(0, 1);

                                }
                                 txt = "+98" + txt.Trim();
                            }
                            else
                            {
                                isOk = false;
                            }
                        }
                        else if (type == 1)
                        {
                            if (!txt.Trim().Contains("@") || !txt.Trim().Contains("."))
                            {
                                isOk = false;
                            }
                        }
                        else if (type == 2)
                        {
                            // Uses the same length and leading-zero rule as mobiles. For example,
                            // "02188332233" becomes "+982188332233".
                            if (((txt.Trim().Length == 11 && txt.Trim().StartsWith("0")) || txt.Trim().Length == 10))
                            {
                                if (txt.Trim().StartsWith("0"))
                                {
                                    txt = txt.Trim().Remove(0, 1);


                                }
                                    txt = "+98" + txt.Trim();
                            }
                            else
                            {
                                isOk = false;
                            }
                        }

                        // Blank or whitespace-only input does nothing at all: no item is added, no
                        // message is shown, and the overlay stays open.
                        if (txt.Trim() != "")
                        {
                            if (isOk)
                            {
                                adapter.items.Add(txt);
                                // InvalidateViews makes the grid redraw so the newly appended item
                                // appears, since the list is changed directly rather than through
                                // the adapter.
                                gv.InvalidateViews();

                                try
                                {
                                    if (itemBox.Parent != null)
                                    {
                                        FindViewById<FrameLayout>(Resource.Id.FrameLay).RemoveView(itemBox);
                                        itemBox.Dispose();
                                    }
                                }
                                catch (System.Exception)
                                {
                                }
                            }
                            else if (type == 0 || type == 2)
                            {
                                // The message distinguishes a bad phone number (types 0 and 2)
                                // from a bad email; in both cases the overlay stays open for
                                // correction.
                                this.ShowMessage("شماره وارد شده اشتباه است.", "", "تایید", "", "", MsgButtons.OK);
                            }
                            else
                            {
                                this.ShowMessage("آدرس ایمیل وارد شده اشتباه است.", "", "تایید", "", "", MsgButtons.OK);
                            }
                            
                        }
                    }
                    catch (System.Exception)
                    {
                        // Any exception while validating or adding closes the overlay, so the
                        // entry is silently dropped.
                        try
                        {
                            if (itemBox.Parent != null)
                            {
                                FindViewById<FrameLayout>(Resource.Id.FrameLay).RemoveView(itemBox);
                                itemBox.Dispose();
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                };
            }
            catch (System.Exception)
            { }
		}

        /// <summary>
        /// Collects the profile form into a UserInfoUpdating object on the UI thread, then posts it
        /// as JSON from a background thread and reports the server's reply. It depends on
        /// LoadUserInfo having installed a MultiItemsAdapter on each of the three grids, because
        /// the casts below fail otherwise. The btnSave handler that calls it is only attached by
        /// LoadUserInfo.
        /// </summary>
        private void SaveUserInfo()
        {
            try
            {

                // The progress dialog is hidden after the server responds; it is not hidden in the
                // request's exception path.
                ShowProgressDialog("درحال ثبت مشخصات کاربری");

                UserInfoUpdating uinfo = new UserInfoUpdating();

                uinfo.First = this.FindViewById<EditText>(Resource.Id.inputFirst).Text;
                uinfo.Last = this.FindViewById<EditText>(Resource.Id.inputLast).Text;
                uinfo.PostalCode = this.FindViewById<EditText>(Resource.Id.inputPostalCode).Text;
                uinfo.Account = this.FindViewById<EditText>(Resource.Id.inputAccount).Text;
                uinfo.Address = this.FindViewById<EditText>(Resource.Id.inputAddress).Text;

                // Accounts are treated as "real" unless the type field holds the label that
                // LoadUserInfo writes for non-real accounts.
                uinfo.Type = "real";
                
                if (this.FindViewById<EditText>(Resource.Id.inputType).Text == "حقوقی")
                {
                    uinfo.Type = "legal";
                    // The same five EditTexts carry different meanings per account type, matching
                    // how LoadUserInfo fills them. For example, inputBirthDate holds the contact
                    // phone and inputID holds the CEO for legal accounts.
                    uinfo.ConnectionName = this.FindViewById<EditText>(Resource.Id.inputConnectionName).Text;
                    uinfo.EconomicNo = this.FindViewById<EditText>(Resource.Id.inputEconomicNo).Text;
                    uinfo.ConnectionTell = this.FindViewById<EditText>(Resource.Id.inputBirthDate).Text;
                    uinfo.CEO = this.FindViewById<EditText>(Resource.Id.inputID).Text;
                    uinfo.RegisterNo = this.FindViewById<EditText>(Resource.Id.inputNumber).Text;


                }
                else
                {
                    uinfo.FatherName = this.FindViewById<EditText>(Resource.Id.inputConnectionName).Text;
                    uinfo.BirthPlace = this.FindViewById<EditText>(Resource.Id.inputEconomicNo).Text;

                    try
                    {
                        // The birth-date text is converted from the Persian calendar by
                        // Tools.ConvertToGerigorianDateTime, then parsed. If either step throws,
                        // BirthDate keeps its default value and saving continues.
                        uinfo.BirthDate = System.Convert.ToDateTime(Tools.ConvertToGerigorianDateTime(this.FindViewById<EditText>(Resource.Id.inputBirthDate).Text));
                    }
                    catch (System.Exception)
                    {
                    }
                    uinfo.ID = this.FindViewById<EditText>(Resource.Id.inputID).Text;
                    uinfo.Number = this.FindViewById<EditText>(Resource.Id.inputNumber).Text;


                }
                


                uinfo.SMSAlert = this.FindViewById<CheckBox>(Resource.Id.inputSMSAlert).Checked;
                // The lists sent are the adapters' own items lists, so they include every entry
                // added through AddMultiItem since the last load.
                uinfo.ContactTells = ((MultiItemsAdapter)this.FindViewById<GridView>(Resource.Id.gridContactPhone).Adapter).items;
                uinfo.Emails = ((MultiItemsAdapter)this.FindViewById<GridView>(Resource.Id.gridEmail).Adapter).items;
                uinfo.Mobiles= ((MultiItemsAdapter)this.FindViewById<GridView>(Resource.Id.gridMobile).Adapter).items;


                // The network call runs off the UI thread. uinfo is fully built before the thread
                // starts, so the thread only reads it.
                var  thread = new System.Threading.Thread(() => {
                    try
                    {
                        WCFRestClient.WCFRequest req1 = new WCFRestClient.WCFRequest();
                        req1.bodyType = WCFRestClient.BodyType.JSON;
                        // The session token goes in the query string. A new token issued by
                        // Relogin elsewhere is picked up only when the next save builds its
                        // request.
                        req1.Function = "UpdateUserInfo?T=" + SessionInfo.Token;
                        req1.PostData = uinfo;
                        req1.Method = WCFRestClient.Methods.POST;
                        DefaultResponse res1 = rClient.Execute<DefaultResponse>(req1);

                        HideProgressDialog();


                        // Both outcomes show the server-supplied Message under the same title; ok
                        // only selects the branch.
                        if (res1.ok)
                        {

                            ShowMessage(res1.Message, "ویرایش اطلاعات کاربری", "تایید", "", "", MsgButtons.OK);

                        }
                        else
                        {
                            
                            ShowMessage(res1.Message, "ویرایش اطلاعات کاربری", "تایید", "", "", MsgButtons.OK);
                        }
                    }
                    catch (System.Exception)
                    {

                        // A transport or parse failure shows a generic failure message. The
                        // progress dialog is left as it was in this path.
                        ShowMessage("ثبت اطلاعات موفقیت آمیز نبود!", "ویرایش اطلاعات کاربری", "تایید", "", "", MsgButtons.OK);

                    }
                });


                thread.Start();
            }
            catch (System.Exception)
            {

                // Catches failures while reading the form, such as a grid without a
                // MultiItemsAdapter, before any request is sent.
                ShowMessage("ثبت اطلاعات موفقیت آمیز نبود!", "ویرایش اطلاعات کاربری", "تایید", "", "", MsgButtons.OK);

            }
        }


        /// <summary>
        /// Fetches the user's profile in the background and populates the form on the UI thread. If
        /// the server says the session is logged out, it calls Relogin(false) and repeats the
        /// request once with the refreshed token. On a thrown error it stores a retry action in
        /// LastBtn and offers a retry dialog that calls this method again.
        /// </summary>
        private void LoadUserInfo()
        {
            

            // The progress dialog is shown before the thread starts and hidden once a response
            // (possibly the retried one) has arrived.
            ShowProgressDialog("در حال دریافت اطلاعات...");

            try
            {
                 var  thread = new System.Threading.Thread(() => {
                    try
                    {
                        WCFRestClient.WCFRequest req1 = new WCFRestClient.WCFRequest();
                        req1.Function = "GetUserDetails?T=" + SessionInfo.Token;
                        req1.Method = WCFRestClient.Methods.GET;
                        UserDetails res1 = rClient.Execute<UserDetails>(req1);


                        // Function is rebuilt after Relogin because the token embedded in the
                        // query string is expected to have changed; reusing the old string would
                        // send the stale token.
                        if (res1.LogedOut)
                        {

                            Relogin(false);
                            req1.Function = "GetUserDetails?T=" + SessionInfo.Token;
                            res1 = rClient.Execute<UserDetails>(req1);
                        }

                        HideProgressDialog();

                        try
                        {
                            // When Result is false, the server's Message is shown and the form is
                            // left untouched.
                            if (res1.Result)
                            {

                                // View updates must run on the UI thread, so all form filling
                                // happens inside RunOnUiThread while the request ran on the worker
                                // thread.
                                RunOnUiThread(() => {
                                    try
                                    {
                                        //inputFirst - inputLast - inputPostalCode - inputAccount - inputAddress - inputType - inputConnectionName - inputEconomicNo - inputBirthDate - inputID - inputNumber

                                        this.FindViewById<EditText>(Resource.Id.inputFirst).Text = res1.First;
                                        // Each field follows the same pattern: the value comes
                                        // from the response and Enabled comes from its matching
                                        // *Editable flag, so the server decides which fields the
                                        // user may change.
                                        this.FindViewById<EditText>(Resource.Id.inputFirst).Enabled = res1.FirstEditable;


                                        this.FindViewById<EditText>(Resource.Id.inputLast).Text = res1.Last;
                                        this.FindViewById<EditText>(Resource.Id.inputLast).Enabled = res1.LastEditable;

                                        this.FindViewById<EditText>(Resource.Id.inputPostalCode).Text = res1.PostalCode;
                                        this.FindViewById<EditText>(Resource.Id.inputPostalCode).Enabled = res1.PostalCodeEditable;

                                        this.FindViewById<EditText>(Resource.Id.inputAccount).Text = res1.Account;
                                        this.FindViewById<EditText>(Resource.Id.inputAccount).Enabled = res1.AccountEditable;

                                        this.FindViewById<EditText>(Resource.Id.inputAddress).Text = res1.Address;
                                        this.FindViewById<EditText>(Resource.Id.inputAddress).Enabled = res1.AddressEditable;


                                        // The concurrent value is shown as text and never made
                                        // editable here.
                                        this.FindViewById<EditText>(Resource.Id.inputConcurrent).Text = res1.Concurrent.ToString();
                                       


                                        // Fresh adapters are created on every load, replacing
                                        // whatever the grids held. SaveUserInfo reads these same
                                        // instances back.
                                        MultiItemsAdapter tells = new MultiItemsAdapter(this);
                                        this.FindViewById<GridView>(Resource.Id.gridContactPhone).Adapter = tells;

                                        foreach(string t in res1.ContactTells)
                                        {
                                            tells.items.Add(t);
                                        }

                                        // Only the contact-phone grid is explicitly invalidated
                                        // after filling. The mobile and email grids are drawn from
                                        // their new adapters when the layout next renders.
                                        this.FindViewById<GridView>(Resource.Id.gridContactPhone).InvalidateViews();

                                        MultiItemsAdapter mobiles = new MultiItemsAdapter(this);
                                        this.FindViewById<GridView>(Resource.Id.gridMobile).Adapter = mobiles;

                                        foreach (string t in res1.Mobiles)
                                        {
                                            mobiles.items.Add(t);
                                        }


                                        MultiItemsAdapter emails = new MultiItemsAdapter(this);
                                        this.FindViewById<GridView>(Resource.Id.gridEmail).Adapter = emails;

                                        foreach (string t in res1.Emails)
                                        {
                                            emails.items.Add(t);
                                        }

                                        // The add buttons capture these adapter instances, so
                                        // items typed into the overlay land in the lists that
                                        // SaveUserInfo will send.
                                        this.FindViewById<ImageButton>(Resource.Id.btnAddMobile).Click += delegate
                                        {
                                            this.AddMultiItem(mobiles, this.FindViewById<GridView>(Resource.Id.gridMobile), 0);
                                        };

                                        this.FindViewById<ImageButton>(Resource.Id.btnAddContactPhone).Click += delegate
                                        {
                                            this.AddMultiItem(tells, this.FindViewById<GridView>(Resource.Id.gridContactPhone), 2);
                                        };


                                        this.FindViewById<ImageButton>(Resource.Id.btnAddMail).Click += delegate
                                        {
                                            this.AddMultiItem(emails, this.FindViewById<GridView>(Resource.Id.gridEmail), 1);
                                        };



                                        this.FindViewById<EditText>(Resource.Id.inputServiceTell).Text = res1.ServiceTell;


                                        this.FindViewById<CheckBox>(Resource.Id.inputSMSAlert).Checked = res1.SMSAlert;
                                        this.FindViewById<CheckBox>(Resource.Id.inputSMSAlert).Enabled = res1.SMSAlertEditable;

                                        // A Type of "real" fills the shared fields with personal
                                        // data. Any other value is treated as a legal entity, and
                                        // the labels are rewritten to match.
                                        if (res1.Type=="real")
                                        {
                                            this.FindViewById<EditText>(Resource.Id.inputConnectionName).Text = res1.FatherName;
                                            this.FindViewById<EditText>(Resource.Id.inputConnectionName).Enabled = res1.FatherNameEditable;

                                            this.FindViewById<EditText>(Resource.Id.inputEconomicNo).Text = res1.BirthPlace;
                                            this.FindViewById<EditText>(Resource.Id.inputEconomicNo).Enabled = res1.BirthPlaceEditable;

                                            this.FindViewById<EditText>(Resource.Id.inputID).Text = res1.ID;
                                            this.FindViewById<EditText>(Resource.Id.inputID).Enabled = res1.IDEditable;

                                            // The birth date is shown in its Persian form. It can
                                            // only be changed through the picker button, which is
                                            // made visible only when BirthDateEditable is true.
                                            this.FindViewById<EditText>(Resource.Id.inputBirthDate).Text = res1.BirthDatePersian;

                                            if (res1.BirthDateEditable)
                                            {
                                                this.FindViewById<ImageButton>(Resource.Id.btnShowBirthDate).Visibility = ViewStates.Visible;
                                            this.FindViewById<ImageButton>(Resource.Id.btnShowBirthDate).Click += delegate
                                            {
                                                Com.Mohamadamin.Persianmaterialdatetimepicker.Date.DatePickerDialog datePickerDialog = new Com.Mohamadamin.Persianmaterialdatetimepicker.Date.DatePickerDialog();
                                                datePickerDialog.Show(FragmentManager, "FromPicker");

                                                datePickerDialog.DateSet += (sender, e) =>
                                                {
                                                    // The picked date is written as year/month/day, with
                                                    // the month value incremented by one. For example,
                                                    // P1=1370, P2=5 and P3=12 gives "1370/6/12".
                                                    // SaveUserInfo later converts this text back to a
                                                    // Gregorian date.
                                                    this.FindViewById<EditText>(Resource.Id.inputBirthDate).Text = e.P1 + "/" + (e.P2 + 1) + "/" + e.P3;

                                                };
                                            };

                                            }

                                            this.FindViewById<EditText>(Resource.Id.inputNumber).Text = res1.Number;
                                            this.FindViewById<EditText>(Resource.Id.inputNumber).Enabled = res1.NumberEditable;

                                        }
                                        else
                                        {
                                            // For legal accounts the picker button is hidden and
                                            // the captions are replaced, because inputBirthDate,
                                            // inputID and similar fields hold the contact phone,
                                            // CEO and other legal-entity fields instead.
                                            this.FindViewById<ImageButton>(Resource.Id.btnShowBirthDate).Visibility = ViewStates.Gone;

                                            this.FindViewById<TextView>(Resource.Id.txtNumber).Text = "شماره ثبت";

                                            this.FindViewById<TextView>(Resource.Id.txtID).Text = "مدیرعامل";

                                            this.FindViewById<TextView>(Resource.Id.txtConnectionName).Text = "نام خانوادگی رابط";

                                            this.FindViewById<TextView>(Resource.Id.txtBirthDate).Text = "شماره تماس رابط";

                                            this.FindViewById<TextView>(Resource.Id.txtEconomicNo).Text = "کد اقتصادی";

                                            this.FindViewById<EditText>(Resource.Id.inputConnectionName).Text = res1.ConnectionName;
                                            this.FindViewById<EditText>(Resource.Id.inputConnectionName).Enabled = res1.ConnectionNameEditable;

                                            this.FindViewById<EditText>(Resource.Id.inputEconomicNo).Text = res1.EconomicNo;
                                            this.FindViewById<EditText>(Resource.Id.inputEconomicNo).Enabled = res1.EconomicNoEditable;

                                            this.FindViewById<EditText>(Resource.Id.inputID).Text = res1.CEO;
                                            this.FindViewById<EditText>(Resource.Id.inputID).Enabled = res1.CEOEditable;

                                            this.FindViewById<EditText>(Resource.Id.inputBirthDate).Text = res1.ConnectionTell;
                                            this.FindViewById<EditText>(Resource.Id.inputBirthDate).Enabled = res1.ConnectionTellEditable;

                                            this.FindViewById<EditText>(Resource.Id.inputNumber).Text = res1.RegisterNo;
                                            this.FindViewById<EditText>(Resource.Id.inputNumber).Enabled = res1.RegisterNoEditable;
                                           

                                        }

                                        // The owner and expiry fields are filled for both account
                                        // types, and their Enabled state is not changed here.
                                        this.FindViewById<EditText>(Resource.Id.inputOwnerID).Text = res1.OwnerID;
                                        this.FindViewById<EditText>(Resource.Id.inputOwnerLast).Text = res1.OwnerLast;
                                        this.FindViewById<EditText>(Resource.Id.inputOwnerFirst).Text = res1.OwnerFirst;
                                        this.FindViewById<EditText>(Resource.Id.inputExpire).Text = res1.ExpireDatePersian;

                                        // The label written here is what SaveUserInfo compares
                                        // against to decide between "real" and "legal", so the two
                                        // methods must use the same text.
                                        if (res1.Type == "real")
                                        {
                                            this.FindViewById<EditText>(Resource.Id.inputType).Text = "حقیقی";
                                        }
                                        else
                                        {
                                            this.FindViewById<EditText>(Resource.Id.inputType).Text = "حقوقی";

                                        }

                                        // Saving is only wired after a successful load, so
                                        // SaveUserInfo always finds the adapters that this method
                                        // installed.
                                        this.FindViewById(Resource.Id.btnSave).Click += delegate
                                        {
                                            SaveUserInfo();
                                        };


                                    }
                                    catch (System.Exception)
                                    {
                                        // Any failure while filling the form shows a try-again
                                        // message. Fields set before the failure keep their new
                                        // values.
                                        this.ShowMessage("لطفا مجددا تلاش نمایید", "دریافت مشخصات کاربر", "تایید", "", "", MsgButtons.OK);
                                    }


                                });
                            }
                            else
                            {
                                this.ShowMessage(res1.Message, "دریافت مشخصات کاربر", "تایید", "", "", MsgButtons.OK);
                            }
                           
                        }
                        catch (System.Exception)
                        {


                        }

                    }
                    catch (System.Exception)
                    {
                        // LastBtn is set before ShowMessage so the dialog's retry button can rerun
                        // the whole load.
                        HideProgressDialog();
                        LastBtn = delegate
                        {
                            LoadUserInfo();
                        };
                        this.ShowMessage("لطفا مجددا تلاش نمایید", "خطا", "سعی مجدد", "", "", MsgButtons.Do);
                    }
                });


                thread.Start();
            }
            catch (System.Exception)
            {
                // Reached only if creating or starting the thread throws. Unlike the inner
                // handler, it sets no retry action and does not hide the progress dialog.
                this.ShowMessage("لطفا مجددا تلاش نمایید", "خطا", "سعی مجدد", "", "", MsgButtons.Do);
            }
        }

		/// <summary>
		/// Closes the drawer only when its right-gravity panel is open. CloseDrawers closes every
		/// open drawer in that layout.
		/// </summary>
		void HideMenu()
		{
			DrawerLayout menu = (DrawerLayout)this.FindViewById(Resource.Id.top_drawer);
			if (menu != null)
			{
				if (menu.IsDrawerOpen((int)GravityFlags.Right) && menu != null)
				{
					menu.CloseDrawers();
				}
			}
		}

		/// <summary>
		/// Handles Back as a priority chain, and only when the session is online (offline, Back
		/// does nothing). In order, it closes an open right drawer, removes the "includes" overlay,
		/// or hides a visible result table. Otherwise it asks a page-specific question chosen by
		/// SessionInfo.NavPage. The dialog actions are stored in LastBtn, LastBtn1 and LastBtn2
		/// before ShowMessage is called so its buttons can run them. The base Back behaviour is
		/// never invoked.
		/// </summary>
		public override void OnBackPressed()
		{
			try
			{
                if (SessionInfo.isOffline == false)
                {
                    View menu = this.FindViewById(Resource.Id.top_drawer);
                    Android.Widget.TableLayout res_lay = (Android.Widget.TableLayout)this.FindViewById(Resource.Id.tableLay);
                    TableLayout lay = (TableLayout)this.FindViewById(Resource.Id.includes);

                    // A drawer that is open takes precedence over every other step, so the first
                    // Back press only closes the menu.
                    if ((menu != null) && (menu as DrawerLayout).IsDrawerOpen((int)GravityFlags.Right))
                    {
                        if (menu != null)
                        {
                            this.HideMenu();
                        }
                    }
                    else
                    {

                        // An "includes" overlay, when present in the view tree, is detached and
                        // disposed, and nothing else happens on this press.
                        if (lay != null)
                        {

                            try
                            {
                                if (lay.Parent != null)
                                {
                                    FindViewById<FrameLayout>(Resource.Id.FrameLay).RemoveView(lay);
                                    lay.Dispose();
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                        else
                        {
                            // A visible result table is hidden together with the keyboard before
                            // any page-level dialog is considered.
                            if ((res_lay != null) && res_lay.Visibility == ViewStates.Visible)
                            {
                                res_lay.Visibility = ViewStates.Gone;
                                this.HideKb();
                            }

                            else
                            {
                                // Page 0 asks a yes/no question whose confirming handler ends the
                                // task stack and kills the process.
                                if (SessionInfo.NavPage == 0)
                                {
                                    Action act = () =>
                                    {
                                        try
                                        {
                                            this.FinishAffinity();
                                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                                        }
                                        catch (System.Exception)
                                        {

                                        }
                                    };
                                    EventHandler actClick = (sender1, e1) =>
                                    {
                                        act();
                                    };

                                    // The handler must be stored before ShowMessage so the
                                    // dialog's button finds it when pressed.
                                    LastBtn1 = actClick;

                                    ShowMessage("آیا می خواهید از نرم افزار خارج شوید؟", "اخطار", "خیر", "بله", "", MsgButtons.YesNo);

                                }
                                else if (SessionInfo.NavPage == 1)
                                {
                                    Action act = () =>
                                    {
                                        try
                                        {

                                            // Logging out replaces the token with a new random
                                            // Guid and clears the user name, password and current
                                            // user. It then opens the login page and persists the
                                            // reset SessionInfo with Tools.Save.
                                            SessionInfo.Token = System.Guid.NewGuid();
                                            SessionInfo.UserName = 0;
                                            SessionInfo.Password = "";
                                            SessionInfo.CurrentUser = new UserInfo();
                                            SessionInfo.CurrentUser.Token = System.Guid.NewGuid();
                                            SessionInfo.CurrentUser.LogedIn = false;
                                            this.GotoLoginPage();

                                            Tools.Save(SessionInfo, this);
                                        }
                                        catch (System.Exception)
                                        {

                                        }

                                    };


                                    // The third option on page 1 exits the app entirely instead of
                                    // only logging out.
                                    Action act1 = () =>
                                    {
                                        try
                                        {
                                            this.FinishAffinity();
                                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                                        }
                                        catch (System.Exception)
                                        {

                                        }
                                    };

                                    EventHandler actClick = (sender1, e1) =>
                                    {
                                        act();
                                    };

                                    // The cancel handler is an empty delegate, so choosing it only
                                    // dismisses the dialog.
                                    EventHandler actCancel = (sender1, e1) =>
                                    {
                                    };

                                    EventHandler actClose = (sender1, e1) =>
                                    {
                                        act1();
                                    };

                                    LastBtn1 = actClick;
                                    LastBtn = actCancel;
                                    LastBtn2 = actClose;

                                    ShowMessage("آیا می خواهید از حساب کاربری خود خارج شوید؟", "اخطار", "لغو", "خروج از حساب", "خروج", MsgButtons.YesNoCancel);

                                }

                                else if (SessionInfo.NavPage == 4)
                                {

                                    // Page 4 offers two ways out: act returns to the post-login
                                    // screen and leaves the chat client as it is, while act1 shuts
                                    // the chat down first.
                                    Action act = () =>
                                    {
                                        AfterLogin();
                                    };

                                    Action act1 = () =>
                                    {

                                        ShowProgressDialog("در حال خروج ...");

                                        try
                                        {
                                            // ChatLayout and Started are reset on the calling
                                            // thread before the background shutdown begins.
                                            ChatLayout = null;
                                            Started = false;
                                          

                                            var thread = new System.Threading.Thread(async () =>
                                         {
                                             try
                                             {

                                                 // The chat timer is stopped and disposed before
                                                 // logging out, so no further timer ticks run against
                                                 // a client that is stopping.
                                                 ChatTimer.Stop();
                                                 ChatTimer.Enabled = false;
                                                 ChatTimer.Dispose();

                                                 await SessionInfo.ChatClient.LogoutClient();
                                                 SessionInfo.ChatClient.LastStatus = LiveZillav7Client.lzStatus.STATUS_STOPPED;

                                             }
                                             catch (System.Exception)
                                             {
                                                 // If stopping the timer or the first logout throws,
                                                 // the logout is attempted once more. A second
                                                 // failure is ignored, and the method moves on to the
                                                 // post-login screen regardless.
                                                 try
                                                 {
                                                     await SessionInfo.ChatClient.LogoutClient();
                                                     SessionInfo.ChatClient.LastStatus = LiveZillav7Client.lzStatus.STATUS_STOPPED;
                                                 }
                                                 catch (System.Exception)
                                                 {


                                                 }
                                             }
                                             AfterLogin();


                                         });


                                            thread.Start();

                                        }
                                        catch (System.Exception)
                                        {

                                            // The progress dialog is hidden here only if the
                                            // shutdown thread could not be created or started.
                                            HideProgressDialog();
                                        }
                                    };

                                    EventHandler actClick = (sender1, e1) =>
                                    {
                                        act();
                                    };

                                    EventHandler actCancel = (sender1, e1) =>
                                    {
                                    };

                                    EventHandler actClose = (sender1, e1) =>
                                    {
                                        act1();
                                    };

                                    LastBtn1 = actClick;
                                    LastBtn = actCancel;
                                    LastBtn2 = actClose;

                                    ShowMessage("آیا می خواهید از گفتگوی آنلاین خارج شوید؟", "اخطار", "لغو", "خروج", "خروج از چت", MsgButtons.YesNoCancel);

                                }

                                else
                                {

                                    // Any other page simply returns to the post-login screen
                                    // without asking.
                                    AfterLogin();

                                }






                            }
                        }

                    }
                }
			}
			catch (System.Exception)
			{


			}

		}

		/// <summary>
		/// Empty gesture handlers; they perform no action when called.
		/// </summary>
		private void GestureLeft()
		{

		}
		private void GestureRight()
		{


		}



		private void SingleTap()
		{


		}



		public Display DefaultDisplay { get; }

		/// <summary>
		/// Animator.IAnimatorListener members are implemented with empty bodies, so animation
		/// events have no effect here.
		/// </summary>
		public void OnAnimationEnd(Animator animation)
		{

		}

		public void OnAnimationCancel(Animator animation)
		{

		}

		public void OnAnimationRepeat(Animator animation)
		{

		}

		public void OnAnimationStart(Animator animation)
		{

		}

		/// <summary>
		/// Of the ILocationListener members, only OnLocationChanged does any work; provider and
		/// status changes are ignored.
		/// </summary>
		public void OnProviderEnabled(string provider)
		{

		}

		public void OnProviderDisabled(string provider)
		{

		}

		public void OnStatusChanged(string provider, Availability status, Bundle extras)
		{

		}

		/// <summary>
		/// Reverse-geocodes the stored SessionInfo coordinates, asking for at most 10 addresses and
		/// returning the first one.
		/// </summary>
		async Task<Android.Locations.Address> ReverseGeocodeCurrentLocation()
		{
			Geocoder geocoder = new Geocoder(this);
			IList<Android.Locations.Address> addressList =
				await geocoder.GetFromLocationAsync(SessionInfo.Lat, SessionInfo.Lng, 10);


			// FirstOrDefault returns null when the geocoder finds no address.
			return addressList.FirstOrDefault<Android.Locations.Address>();

		}

		/// <summary>
		/// Takes a single location fix, stores it as floats in SessionInfo and stops further
		/// updates. It then schedules GetLocationUpdate to run after 120000 ms (two minutes) and
		/// every two minutes after that.
		/// </summary>
		public void OnLocationChanged(Location location)
		{
			try
			{
				SessionInfo.Lat = System.Convert.ToSingle(location.Latitude);
				SessionInfo.Lng = System.Convert.ToSingle(location.Longitude);

				// Removing updates right after the first fix makes each request a one-shot read,
				// with the timer below triggering the next one.
				locMgr.RemoveUpdates(this);
			}
			catch (System.Exception)
			{
			}

			try
			{
				// The previous timer is disposed before a new one is created, so repeated fixes do
				// not leave several timers running at once.
				StartLocationCalculator?.Dispose();
				StartLocationCalculator = new System.Threading.Timer(new System.Threading.TimerCallback((state) => {
					GetLocationUpdate();
				}), this, 120000, 120000);
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Divides by the display density and truncates toward zero. For example, 300 px at density
		/// 2.0 gives 150, and 301 px at density 1.5 gives 200.66, returned as 200.
		/// </summary>
		public int ConvertPixelsToDp(float pixelValue)
		{
			var dp = (int)((pixelValue) / this.Resources.DisplayMetrics.Density);
			return dp;
		}
		/// <summary>
		/// Wrapping the base context with CalligraphyContextWrapper lets the Calligraphy library
		/// apply its font settings to views inflated by this activity.
		/// </summary>
		protected override void AttachBaseContext(Context @base)
		{
			base.AttachBaseContext(CalligraphyContextWrapper.Wrap(@base));
		}


	}


}
