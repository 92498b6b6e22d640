/*
 * Builds two full-screen panels inside the activity's framel FrameLayout: one for uploading
 * identity documents and one for signing up a new user. The document panel first asks the server,
 * through rClient, which of three document types are already stored. It then lets the user pick
 * one missing type, choose an image held in DocumentToUpload, confirm with their password and
 * upload it on a worker thread. The sign-up panel gathers form fields and device data into a
 * RegisterationInfoRest and validates required fields locally. It then posts the data to the
 * server on a worker thread; on success it stores the returned user in SessionInfo and calls
 * AfterLogin. Both panels report results through ShowMessage and show a progress dialog while
 * network work runs.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Threading;
using Newtonsoft.Json;
using Android.Support.V7.App;

namespace MyDaltenia
{
    public partial class main : AppCompatActivity, ILocationListener
    {

        /// <summary>
        /// Button sets that ShowMessage can be asked to display; every call in this file passes OK.
        /// </summary>
        private enum MsgButtons
        {
            OK,
            Do,
            YesNo,
            YesNoCancel,
            OKCancel,
            YesYes,
        }






        #region Upload Documents
        /// <summary>
        /// Asks the server which documents the user has already uploaded and hides the selector for
        /// each one. If any of the three is still missing, it adds the upload panel over framel;
        /// otherwise it only shows a message. The page argument is not read here.
        /// </summary>
        public void InitUploadDocs(LinearLayout page)
        {
            try
            {
                LayoutInflater inflater = (LayoutInflater)GetSystemService(Context.LayoutInflaterService);
                TableLayout vg = (TableLayout)inflater.Inflate(Resource.Layout.UploadDocs, null, false);
                bool Uploaded = false;
                // The DocumentsIsUploaded call runs synchronously on the calling thread. An empty
                // reply skips the checks below, so Uploaded stays false and all three selectors
                // stay visible.
                string Res = rClient.Execute<string>(new WCFRestClient.WCFRequest("DocumentsIsUploaded").Add("UserName", SessionInfo.UserName.ToString()));
                if (Res != "")
                {
                        // A deserialization failure here is outside the inner try, so it reaches
                        // the outer catch and shows the generic upload error instead of the panel.
                        DocumentUpload resp = JsonConvert.DeserializeObject<DocumentUpload>(Res);
                    // If the reply deserializes to null, reading its flags throws and is swallowed
                    // here, leaving every selector visible and Uploaded false.
                    try
                    {
                        if (resp.Identity)
                        {
                            vg.FindViewById(Resource.Id.imgIdentity).Visibility = Android.Views.ViewStates.Gone;
                        }
                        if (resp.Above128)
                        {
                            vg.FindViewById(Resource.Id.imgDocumentScr).Visibility = Android.Views.ViewStates.Gone;
                        }
                        if (resp.Receipt)
                        {
                            vg.FindViewById(Resource.Id.imgReceiptScr).Visibility = Android.Views.ViewStates.Gone;
                        }
                        // The panel is skipped only when all three flags are true; a single
                        // missing document is enough to open it.
                        Uploaded = resp.Identity && resp.Above128 && resp.Receipt;
                    }
                    catch (System.Exception)
                    {
                    }
                }
                
                if (!Uploaded)
                {
                    // Upload type code, captured by the three click handlers and read by the
                    // upload thread: 0 is identity, 1 is the document image, 2 is the receipt
                    // image. It starts at 0 to match the identity selector being preselected on
                    // the next line.
                    int x = 0;

                    vg.FindViewById(Resource.Id.imgIdentity).Selected = true;
                    // Each selector click selects itself, deselects the other two and sets x, so
                    // exactly one type is marked at a time.
                    vg.FindViewById(Resource.Id.imgIdentity).Click += delegate
                    {
                        try
                        {
                            vg.FindViewById(Resource.Id.imgIdentity).Selected = true;
                            vg.FindViewById(Resource.Id.imgReceiptScr).Selected = false;
                            vg.FindViewById(Resource.Id.imgDocumentScr).Selected = false;
                            x = 0;
                        }
                        catch (System.Exception)
                        {
                        }
                    };
                    vg.FindViewById(Resource.Id.imgDocumentScr).Click += delegate
                    {
                        try
                        {
                            vg.FindViewById(Resource.Id.imgIdentity).Selected = false;
                            vg.FindViewById(Resource.Id.imgReceiptScr).Selected = false;
                            vg.FindViewById(Resource.Id.imgDocumentScr).Selected = true;
                            x = 1;
                        }
                        catch (System.Exception)
                        {
                        }
                    };


                    vg.FindViewById(Resource.Id.imgReceiptScr).Click += delegate
                    {
                        try
                        {
                            vg.FindViewById(Resource.Id.imgIdentity).Selected = false;
                            vg.FindViewById(Resource.Id.imgReceiptScr).Selected = true;
                            vg.FindViewById(Resource.Id.imgDocumentScr).Selected = false;
                            x = 2;
                        }
                        catch (System.Exception)
                        {
                        }

                    };

                    Button Uploadbtn = (Button)vg.FindViewById(Resource.Id.btnUploadDocumentImage);
                    ImageView img = vg.FindViewById<ImageView>(Resource.Id.showdocimg);
                    // Tapping the preview image goes to UploadOnClick, which is expected to fill
                    // DocumentToUpload; a bitmap already chosen earlier is shown at once.
                    img.Click += UploadOnClick;
                    if (DocumentToUpload != null)
                        img.SetImageBitmap(DocumentToUpload);
                    EditText edtPassword = vg.FindViewById<EditText>(Resource.Id.edtPass);
                    // The password must be non-empty and an image chosen, checked in that order,
                    // before any upload starts. Each failed check shows its own message and
                    // nothing is sent.
                    Uploadbtn.Click += delegate
                    {
                        if (edtPassword.Text != "")
                        {
                            if (DocumentToUpload != null)
                            {
                                try
                                {
                                    ShowProgressDialog("در حال آپلود...");
                                    // The upload runs off the UI thread. It reads x, the password
                                    // text and DocumentToUpload when the thread runs, so it uses
                                    // the selection current at that moment.
                                    new Thread(() =>
                                    {
                                        try
                                        {
                                            string resp = "";
                                            // Tools.UploadIdentity fills resp through the ref
                                            // parameter, and that text is shown to the user as the
                                            // result.
                                            Tools.UploadIdentity(SessionInfo.UserName.ToString(), edtPassword.Text, x, ref resp, DocumentToUpload);

                                            ShowMessage(resp, "آپلود مدارک", "تایید", "", "", MsgButtons.OK);
                                        }
                                        catch (System.Exception)
                                        {
                                            ShowMessage("خطا در آپلود مدارک. لطفا مجددا تلاش نمایید.", "آپلود مدارک", "تایید", "", "", MsgButtons.OK);
                                        }
                                        // Placed after the try/catch so the progress dialog is
                                        // hidden whether the upload succeeded or threw.
                                        HideProgressDialog();
                                    }).Start();
                                }
                                catch (System.Exception)
                                {
                                    ShowMessage("خطا در آپلود مدارک. لطفا مجددا تلاش نمایید.", "آپلود مدارک", "تایید", "", "", MsgButtons.OK);
                                }
                            }
                            else
                            {
                                ShowMessage("لطفا تصویر مورد نظر خود را انتخاب نمایید.", "آپلود مدارک", "تایید", "", "", MsgButtons.OK);
                            }
                        }
                        else
                        {
                            ShowMessage("لطفا کلمه عبور حساب کاربری خود را برای تایید وارد نمایید.", "آپلود مدارک", "تایید", "", "", MsgButtons.OK);
                        }
                    };
                    Button btnCancel = (Button)vg.FindViewById(Resource.Id.btnCancelDocumentUpload);
                    // Cancel detaches the panel from its parent FrameLayout and disposes it; any
                    // failure, such as the panel already being removed, is ignored.
                    btnCancel.Click += delegate{
                    try
                    {
                        (vg.Parent as FrameLayout).RemoveView(vg);
                        vg.Dispose();
                    }
                    catch (System.Exception)
                    {

                    }
                };
                    FrameLayout RegFrame = (FrameLayout)FindViewById(Resource.Id.framel);
                    // The panel is added full-size on top of whatever framel already holds, so it
                    // covers the current page until it is removed.
                    RegFrame.AddView(vg, LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                }
                else
                {
                    // Reached only when the server reported all three document types as present.
                    ShowMessage("شما تمامی مدارک لازم را آپلود نموده اید.", "آپلود مدارک", "تایید", "", "", MsgButtons.OK);
                }
            }
            catch (System.Exception)
            {
                ShowMessage("خطا در آپلود مدارک. لطفا مجددا تلاش نمایید.", "آپلود مدارک", "تایید", "", "", MsgButtons.OK);
            }
        }



        #endregion

        #region Sign Up

        /// <summary>
        /// Inflates the registration form, wires its submit button and adds it full-size to framel.
        /// Any failure while building the panel is swallowed, so no form appears.
        /// </summary>
        void InitRegister(LinearLayout page)
        {
            try
            {
                LayoutInflater inflater = (LayoutInflater)GetSystemService(Context.LayoutInflaterService);

                TableLayout vg = (TableLayout)inflater.Inflate(Resource.Layout.Register, null, false);
                vg.FindViewById(Resource.Id.btnRegisterSubmit).Click += delegate
                {
                    // The submit button is disabled at once to block repeat taps. Every failure
                    // path below re-enables it, and a successful registration leaves it disabled.
                    vg.FindViewById(Resource.Id.btnRegisterSubmit).Enabled = false;
                    try
                    {
                        RegisterationInfoRest info = new RegisterationInfoRest();
                        info.EmailAddress = vg.FindViewById<EditText>(Resource.Id.edtRegisterEmail).Text;
                        info.FirstName = vg.FindViewById<EditText>(Resource.Id.edtRegisterFirstName).Text;
                        info.LastName = vg.FindViewById<EditText>(Resource.Id.edtRegisterLastName).Text;
                        info.FatherName = vg.FindViewById<EditText>(Resource.Id.edtRegisterFatherName).Text;
                        info.Identification = vg.FindViewById<EditText>(Resource.Id.edtRegisterIdentification).Text;
                        // A Token is derived from the national identification only when one was
                        // entered, using Tools.CalculateMD5Hash and Encryption.Encrypt, then
                        // Tools.ByteArrayToString; an empty identification leaves Token unset and
                        // is rejected below.
                        if (info.Identification != "")
                            info.Token = Tools.ByteArrayToString(Encryption.Encrypt(Tools.CalculateMD5Hash(info.Identification), info.Identification));
                        info.BirthCertificateNumber = vg.FindViewById<EditText>(Resource.Id.edtRegisterBirthNumber).Text;
                        info.BirthPlace = vg.FindViewById<EditText>(Resource.Id.edtRegisterBirthPlace).Text;
                        // Gender defaults to male and switches to female only when the woman
                        // button is in the selected state.
                        info.Gender = Sex.Male.ToString();
                        if (vg.FindViewById<Button>(Resource.Id.btnRegisterWoman).Selected)
                        {
                            info.Gender = Sex.Female.ToString();
                        }
                        info.PostalCode = vg.FindViewById<EditText>(Resource.Id.edtRegisterPostalCode).Text;
                        info.Tell = vg.FindViewById<EditText>(Resource.Id.edtRegisterTell).Text;
                        info.Mobile = vg.FindViewById<EditText>(Resource.Id.edtRegisterMobile).Text;
                        info.Account = vg.FindViewById<EditText>(Resource.Id.edtRegisterAccount).Text;
                        var PersianCalendar = new System.Globalization.PersianCalendar();
                        // The birth date is typed as year/month/day in the Persian calendar. For
                        // example, "1370/5/12" splits into three parts, and
                        // PersianCalendar.ToDateTime(1370, 5, 12, ...) converts it to the matching
                        // Gregorian DateTime. Parts beyond the third are ignored. A non-numeric or
                        // out-of-range part throws and reaches the outer catch, which re-enables
                        // the button.
                        string[] BirthData = vg.FindViewById<EditText>(Resource.Id.edtRegisterBirthDate).Text.Split('/');
                        if (BirthData.Length > 2)
                            info.BirthDate = PersianCalendar.ToDateTime(System.Convert.ToInt32(BirthData[0]), System.Convert.ToInt32(BirthData[1]), System.Convert.ToInt32(BirthData[2]), 0, 0, 0, 0);
                        // App version code, SDK level, last known session coordinates and device
                        // name are sent with the form; Lat and Lng are narrowed to float.
                        info.Version = PackageManager.GetPackageInfo(this.PackageName, 0).VersionCode.ToString();
                        info.OSVersion = Build.VERSION.Sdk.ToString();
                        info.Lat = System.Convert.ToSingle(SessionInfo.Lat);
                        info.Lng = System.Convert.ToSingle(SessionInfo.Lng);
                        info.Phone = Tools.getDeviceName();

                        // Every empty required field adds its own message rather than stopping at
                        // the first, so the user sees all problems together, joined by line
                        // breaks. Email and account number are not checked here.
                        bool ok = true;
                        List<string> msgs = new List<string>();
                        if (info.FirstName == "")
                        {
                            ok = false;
                            msgs.Add("نام را وارد نمایید");
                        }
                        if (info.LastName == "")
                        {
                            ok = false;
                            msgs.Add("نام خانوادگی را وارد نمایید");
                        }
                        if (info.FatherName == "")
                        {
                            ok = false;
                            msgs.Add("نام پدر را وارد نمایید");
                        }
                        if (info.Identification == "")
                        {
                            ok = false;
                            msgs.Add("کد ملی را وارد نمایید");
                        }
                        if (info.BirthCertificateNumber == "")
                        {
                            ok = false;
                            msgs.Add("شماره شناسنامه را وارد نمایید");
                        }
                        if (info.BirthPlace == "")
                        {
                            ok = false;
                            msgs.Add("محل تولد را وارد نمایید");
                        }
                        if (info.PostalCode == "")
                        {
                            ok = false;
                            msgs.Add("کد پستی را وارد نمایید");
                        }
                        if (info.Tell == "")
                        {
                            ok = false;
                            msgs.Add("تلفن ثابت را وارد نمایید");
                        }
                        if (info.Mobile == "")
                        {
                            ok = false;
                            msgs.Add("تلفن همراه را وارد نمایید");
                        }

                        // Fewer than three date parts, including an empty field that splits into
                        // one part, counts as a missing birth date.
                        if (BirthData.Length <= 2)
                        {
                            ok = false;
                            msgs.Add("تاریخ تولد را وارد نمایید");
                        }

                        if (ok)
                        {
                            ShowProgressDialog("در حال ارسال اطلاعات ...");
                            new Thread(() =>
                            {
                                try
                                {
                                    // The registration is posted as JSON to UserRegister on a
                                    // worker thread, and the reply is read as a UserInfo.
                                    UserInfo resp = rClient.Execute<UserInfo>(new WCFRestClient.WCFRequest()
                                    {
                                        Function = "UserRegister",
                                        Method = WCFRestClient.Methods.POST,
                                        PostData = info,
                                        bodyType = WCFRestClient.BodyType.JSON
                                    });
                                    // On success the returned user becomes the session user and
                                    // its token the session token, and SessionInfo is persisted
                                    // with Tools.Save before AfterLogin runs.
                                    if (resp.LogedIn)
                                    {
                                        SessionInfo.CurrentUser = resp;
                                        SessionInfo.Token = SessionInfo.CurrentUser.Token;
                                        SessionInfo.CurrentUser.LogedIn = true;
                                        ok = true;
                                        Tools.Save(SessionInfo, this);
                                        HideProgressDialog();
                                        // The server's welcome text is queued in
                                        // SessionInfo.Messages as a popup for page 1 rather than
                                        // shown here, so it appears after AfterLogin.
                                        Message msg = new Message();
                                        msg.MessageContent = resp.Message;
                                        msg.Page = 1;
                                        msg.Type = NotType.Popup;
                                        SessionInfo.Messages.Add(msg);
                                        AfterLogin();
                                    }
                                    else
                                    {

                                        // A refusal re-enables the button through RunOnUiThread,
                                        // since this code runs on the worker thread, and shows the
                                        // server's own message.
                                        RunOnUiThread(() => { try { vg.FindViewById(Resource.Id.btnRegisterSubmit).Enabled = true; } catch (System.Exception) { } });
                                        ShowMessage(resp.Message, "ثبت نام", "تایید", "", "", MsgButtons.OK);
                                    }
                                }
                                catch (System.Exception)
                                {
                                    // An exception during the request, such as a network error or
                                    // a null reply, re-enables the button and shows a generic
                                    // error asking the user to check their input.
                                    RunOnUiThread(() => { try { vg.FindViewById(Resource.Id.btnRegisterSubmit).Enabled = true; } catch (System.Exception) { } });
                                    ShowMessage("در هنگام ثبت نام خطایی رخ داده است. لطفا ورودی های خود را بررسی نمایید و مجددا تلاش نمایید.", "ثبت نام", "تایید", "", "", MsgButtons.OK);
                                }
                            }).Start();
                        }
                        else
                        {
                            RunOnUiThread(() => { try { vg.FindViewById(Resource.Id.btnRegisterSubmit).Enabled = true; } catch (System.Exception) { } });
                            ShowMessage(string.Join("\r\n", msgs), "ثبت نام", "تایید", "", "", MsgButtons.OK);
                        }
                    }
                    catch (System.Exception)
                    {
                        RunOnUiThread(() => { try { vg.FindViewById(Resource.Id.btnRegisterSubmit).Enabled = true; } catch (System.Exception) { } });
                        ShowMessage("در هنگام ثبت نام خطایی رخ داده است. لطفا ورودی های خود را بررسی نمایید و مجددا تلاش نمایید.", "ثبت نام", "تایید", "", "", MsgButtons.OK);
                    }
                };
                FrameLayout RegFrame = (FrameLayout)FindViewById(Resource.Id.framel);
                // Like the upload panel, the form is laid full-size over the current content of
                // framel.
                RegFrame.AddView(vg, LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            }
            catch (System.Exception)
            {
            }
        }


        #endregion
    }
}
