/*
 * End-to-end account tests that drive the app on a device through Phone commands and then check
 * the backend's debug view of the user. Each test taps through menus by visible text or by control
 * ids, waits for dialog text with WaitFor, and dismisses dialogs with btn_msg1 or confirms them
 * with btn_msg2. The steps must run in the order written, because each WaitFor holds the test
 * until the screen or message that the next command acts on has appeared. State reaches the tests
 * only through the backend's debug routes, which reset the data, arm expiry and dump a user as
 * JSON.
 */
using Xunit;

namespace MyDaltenia.Tests
{
    /// <summary>Vouchers, service inquiry, sign-up, password recovery, user details and documents, run from the device.</summary>
    [Collection("device")]
    public class AccountTests
    {
        readonly Backend backend;
        /// <summary>
        /// xUnit builds a new instance for each test, so the reset posted here starts every test
        /// from the seed data. The assertions on balances, usernames and stored lists depend on
        /// that.
        /// </summary>
        public AccountTests(Backend backend)
        {
            this.backend = backend;
            backend.Post("/debug/reset");
        }

        /// <summary>
        /// Taps the menu button, then each named item in order by its quoted text, so a nested page
        /// such as a parent menu followed by its child is reached in one call. It returns the same
        /// phone so that WaitFor can be chained onto it.
        /// </summary>
        static Phone Open(Phone phone, params string[] menu)
        {
            phone.Do("tap menu_but");
            foreach (var item in menu) phone.Do("tap \"" + item + "\"");
            return phone;
        }

        /// <summary>
        /// Activates a listed voucher, then a typed code. The assertions show 5120 MB added to
        /// RemainMb for the first and 20,000 rial added to the balance for the second. If nothing
        /// else changed them, the totals imply the user began at 250000 rial and 20480 MB.
        /// </summary>
        [Fact]
        public void VouchersAreListedByCategoryAndOneOrATypedCodeIsActivated()
        {
            using var phone = new Phone(backend);
            phone.LogIn();
            // Each expire request names the call that the next step makes, and is posted just
            // before that step. The success messages that follow show the action still completes
            // with that switch set.
            backend.Post("/debug/expire/1001?on=GetVouchersWithCategory");
            Open(phone, "فعالسازی کدهای تخفیف").WaitFor("ترافیک هدیه");
            phone.Do("tap \"ترافیک هدیه\"");
            phone.Do("tap \"5 گیگابایت ترافیک هدیه\"");
            phone.WaitFor("آیا مایل به فعال سازی کد تخفیف ترافیک هدیه هستید؟");
            backend.Post("/debug/expire/1001?on=EnableVouchers");
            phone.Do("tap btn_msg2");
            phone.WaitFor("5120 مگابایت به ترافیک سرویس شما افزوده شد.");
            phone.Do("tap btn_msg1");
            phone.Do("type Vocher SECRET20");
            phone.Do("tap BtnActiveVouch");
            backend.Post("/debug/expire/1001?on=ApplyVouchers");
            phone.Do("tap btn_msg2");
            phone.WaitFor("مبلغ 20,000 ریال به اعتبار شما افزوده شد.");
            var user = backend.Get("/debug/user/1001");
            Assert.Contains("\"balance\":270000,", user);
            Assert.Contains("\"RemainMb\":25600,", user);
            // Both codes are recorded in activation order, the listed one first and the typed one
            // second.
            Assert.Contains("\"usedVouchers\":[\"GIFT5G\",\"SECRET20\"]", user);
        }

        [Fact]
        public void InquiryRefusesAWrongLengthAndAnswersFromTheCoverage()
        {
            using var phone = new Phone(backend);
            phone.LogIn();
            Open(phone, "خرید", "استعلام سرویس جدید").WaitFor("btnInquiry");
            phone.Do("tap InquiryUser");
            phone.Do("type InquiryValue 197361");
            phone.Do("tap btnInquiry");
            phone.WaitFor("کد پستی وارد شده اشتباه است.");
            phone.Do("tap btn_msg1");
            phone.Do("type InquiryValue 1973611111");
            phone.Do("tap btnInquiry");
            phone.WaitFor("امکان ارائه سرویس در منطقه تهران - تجریش وجود دارد.");
        }

        /// <summary>
        /// Cancels a first inquiry, then runs a second one from the register button and checks that
        /// a single registration form results.
        /// </summary>
        [Fact]
        public void InquiryChosenTwiceAsksOnce()
        {
            using var phone = new Phone(backend);
            phone.WaitFor("btnLogin");
            phone.Do("tap register");
            phone.Do("tap btn_msg2");
            phone.Do("tap btnInquiryCancel");
            phone.Do("tap register");
            phone.Do("tap btn_msg2");
            phone.Do("type InquiryValue 02188004455");
            phone.Do("tap btnInquiry");
            phone.WaitFor("btnRegisterSubmit");
            // The pause gives a duplicate form time to appear before the screen dump is searched.
            // Exactly one #btnRegisterSubmit match is required.
            phone.Do("wait 1500");
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(phone.Do("screen"), "#btnRegisterSubmit"));
        }

        /// <summary>
        /// Submitting with only a first name gives one message that lists several missing fields.
        /// WaitFor returns that message, so both the birth-date text and the father-name text are
        /// checked in it.
        /// </summary>
        [Fact]
        public void SignUpAfterAnInquiryEndsSignedInWithTheWelcomeMessage()
        {
            using var phone = new Phone(backend);
            phone.WaitFor("btnLogin");
            phone.Do("tap register");
            phone.Do("tap btn_msg2");
            phone.Do("type InquiryValue 02188004455");
            phone.Do("tap btnInquiry");
            phone.WaitFor("btnRegisterSubmit");
            phone.Do("tap btnInquiryCancel");
            phone.Do("type edtRegisterFirstName سارا");
            phone.Do("tap btnRegisterSubmit");
            Assert.Contains("نام پدر را وارد نمایید", phone.WaitFor("تاریخ تولد را وارد نمایید"));
            phone.Do("tap btn_msg1");
            // Each entry is a field suffix followed by its value, and the suffix is prefixed with
            // edtRegister to form the control id.
            foreach (var field in new[] { "LastName نوری", "FatherName احمد", "Identification 0011223344", "BirthNumber 552", "BirthPlace تهران",
                "BirthDate 1370/5/20", "PostalCode 1969833222", "Tell 02188004455", "Mobile 09120001122" })
                phone.Do("type edtRegister" + field);
            phone.Do("tap btnRegisterSubmit");
            var home = phone.WaitFor("txtServicePackageNameResult");
            // The new account is expected to get username 1004, the next one after the seeded
            // users that the other tests use.
            Assert.Contains("نام کاربری: 1004", phone.WaitFor("ثبت نام شما با موفقیت انجام شد."));
            Assert.Contains("سرویس آزمایشی ۷ روزه", home);
            Assert.Contains("\"fullName\":\"سارا نوری\"", backend.Get("/debug/user/1004"));
        }

        /// <summary>
        /// Recovers the password three ways: first with the default choice, then by username 1002,
        /// then by landline. Each way names a differently masked mobile.
        /// </summary>
        [Fact]
        public void PasswordIsSentByLineUsernameOrLandline()
        {
            using var phone = new Phone(backend);
            phone.WaitFor("btnLogin");
            phone.Do("tap menu");
            phone.Do("tap btnRecover");
            phone.WaitFor("به شماره همراه 0912***4567 پیامک شد.");
            phone.Do("tap btn_msg1");
            phone.Do("tap RecoverUser");
            phone.Do("type RecoverValue 1002");
            phone.Do("tap btnRecover");
            phone.WaitFor("به شماره همراه 0935***2233 پیامک شد.");
            phone.Do("tap btn_msg1");
            phone.Do("tap RecoverBart");
            phone.Do("type RecoverValue 02188776655");
            phone.Do("tap btnRecover");
            phone.WaitFor("به شماره همراه 0912***4455 پیامک شد.");
            // The landline lookup must resolve to user 1003 and record that the request came in by
            // Tell.
            Assert.Contains("\"via\":\"Tell\"", backend.Get("/debug/user/1003"));
        }

        /// <summary>
        /// The short number 0912555 is refused. The full 09125556677 is stored in international
        /// form, +989125556677, after the existing mobile.
        /// </summary>
        [Fact]
        public void UserDetailsTakeAValidatedMobileAndKeepItAfterSaving()
        {
            using var phone = new Phone(backend);
            phone.LogIn();
            backend.Post("/debug/expire/1001?on=GetUserDetails");
            // Waiting for the existing mobile ensures the details have loaded before a mobile is
            // added.
            Open(phone, "مشخصات کاربر", "اطلاعات کاربری").WaitFor("+989121234567");
            phone.Do("tap btnAddMobile");
            phone.Do("type editText 0912555");
            phone.Do("tap btnOk");
            phone.WaitFor("شماره وارد شده اشتباه است.");
            phone.Do("tap btn_msg1");
            phone.Do("type editText 09125556677");
            phone.Do("tap btnOk");
            phone.Do("tap btnSave");
            phone.WaitFor("اطلاعات کاربری شما با موفقیت ثبت شد.");
            Open(phone, "مشخصات کاربر", "اطلاعات کاربری");
            phone.WaitFor("+989125556677");
            Assert.Contains("\"Mobiles\":[\"+989121234567\",\"+989125556677\"]", backend.Get("/debug/user/1001"));
        }

        /// <summary>
        /// Logs in as user 1003, a legal person. The form shows company-style fields, and saving
        /// must write EconomicNo while leaving ConnectionTell as it was.
        /// </summary>
        [Fact]
        public void LegalPersonDetailsAreShownAndSavedUnderTheirOwnNames()
        {
            using var phone = new Phone(backend);
            phone.LogIn("1003", "9012");
            var form = Open(phone, "مشخصات کاربر", "اطلاعات کاربری").WaitFor("شماره تماس رابط");
            Assert.Contains("EditText #inputID \"رضا کریمی\"", form);
            phone.Do("type inputEconomicNo 499988877766");
            phone.Do("tap btnSave");
            phone.WaitFor("اطلاعات کاربری شما با موفقیت ثبت شد.");
            var user = backend.Get("/debug/user/1003");
            Assert.Contains("\"EconomicNo\":\"499988877766\"", user);
            Assert.Contains("\"ConnectionTell\":\"02188776655\"", user);
        }

        /// <summary>
        /// Writes the embedded image bytes to a uniquely named temp .png so the device's picker has
        /// a real file to choose.
        /// </summary>
        [Fact]
        public void DocumentsShowTheirStateAndTakeAPickedImageWithThePassword()
        {
            var image = Path.Combine(Path.GetTempPath(), "mydaltenia-doc-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(image, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAKUlEQVR42g3HMQEAAAzCMIQhDGEVUVlbviSxcZGY1NZV+pmdm+yDxSF4F/IXwVmoCzoAAAAASUVORK5CYII="));
            using var phone = new Phone(backend);
            phone.LogIn();
            var page = Open(phone, "مشخصات کاربر", "آپلود مدارک").WaitFor("btnUploadDocumentImage");
            Assert.Contains("#IDFrontStatus \"(تایید شده)\"", page);
            Assert.DoesNotContain("imgIdentity", page);
            // The first upload tap without a password asks for one. After the password is typed, a
            // tap without a picked image asks for the image, so both checks run before the real
            // upload.
            phone.Do("tap btnUploadDocumentImage");
            phone.WaitFor("لطفا کلمه عبور حساب کاربری خود را برای تایید وارد نمایید.");
            phone.Do("tap btn_msg1");
            phone.Do("type edtPass 1234");
            phone.Do("tap btnUploadDocumentImage");
            phone.WaitFor("لطفا تصویر مورد نظر خود را انتخاب نمایید.");
            phone.Do("tap btn_msg1");
            phone.Do("tap imgReceiptScr");
            phone.Do("tap showdocimg");
            // Grants the device permission, then picks the temp file for the receipt slot chosen
            // just before.
            phone.Do("grant");
            phone.Do("pick " + image);
            phone.Do("tap btnUploadDocumentImage");
            phone.WaitFor("مدرک شما با موفقیت آپلود شد");
            // The backend must record the upload as document type 2, named Receipt.
            Assert.Contains("{\"type\":2,\"name\":\"Receipt\",\"size\":", backend.Get("/debug/user/1001"));
            phone.Do("tap btn_msg1");
            phone.Do("tap btnCancelDocumentUpload");
            page = Open(phone, "آپلود مدارک").WaitFor("btnUploadDocumentImage");
            // After the upload, the receipt slot shows a picture and no longer offers its picker.
            Assert.Contains("ImageView #BillPic [picture]", page);
            Assert.DoesNotContain("imgReceiptScr", page);
            File.Delete(image);
            // Resetting the backend here invalidates the phone's login. Reopening the page must
            // then show the session-expired message, with no progress dialog still on screen.
            backend.Post("/debug/reset");
            Open(phone, "آپلود مدارک");
            Assert.DoesNotContain("#ProgressDialog", phone.WaitFor("نشست شما منقضی شده است."));
        }
    }
}
