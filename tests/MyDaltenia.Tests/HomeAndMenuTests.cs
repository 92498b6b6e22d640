/*
 * End-to-end tests of the home page, the side menu and the pages and browser hand-offs reached
 * from it, each driving a fresh Phone against the shared Backend. xUnit builds a new instance of
 * this class for each test, and its constructor resets the back end, so every test starts from the
 * same seeded accounts, here 1001 and 1002. The Menu helper opens the drawer and taps an item,
 * unfolding the item's group only when the item is not on screen yet. Assertions match the
 * device's text screen dump, its list of fired intents and the back end's debug user record.
 */
using Xunit;

namespace MyDaltenia.Tests
{
    [Collection("device")]
    public class HomeAndMenuTests
    {
        readonly Backend backend;
        public HomeAndMenuTests(Backend backend)
        {
            this.backend = backend;
            // Runs before every test, because xUnit constructs the class once per test.
            backend.Post("/debug/reset");
        }

        /// <summary>Opens the side menu and taps an item, unfolding its parent first when it is folded.</summary>
        static string Menu(Phone phone, string parent, string item)
        {
            phone.Do("tap menu_but");
            // The screen is checked before tapping the parent because a tap on a parent toggles
            // it: on a group that is already unfolded, a second tap would fold it and hide the
            // item.
            if (parent != null && !phone.Do("screen").Contains("\"" + item + "\"")) phone.Do("tap \"" + parent + "\"");
            // Returns the device's reply to the item tap, which SupportAndReportsTests expects to
            // be "ok".
            return phone.Do("tap \"" + item + "\"");
        }

        [Fact]
        public void HomeShowsServiceAndAccountAndRefreshReloadsIt()
        {
            using var phone = new Phone(backend);
            phone.LogIn("1002", "5678");
            var home = phone.WaitFor("txtfireCretDate");
            Assert.Contains("\"سرویس ۸ مگابیت یک ماهه\"", home);
            // The (blinking) marker is part of the dumped line, so these assertions require the
            // highlight as well as the value.
            Assert.Contains("#txtExpireDate \"300 مگابایت\" (blinking)", home);
            Assert.Contains("#txtExpireRemain \"2 روز دیگر\" (blinking)", home);
            Assert.Contains("#txtFireCretItems \"فشفشه 2.00 گیگابایت\"", home);
            Assert.Contains("1.50 گیگابایت\"", home);
            // The progress bars settle later than the text, so the test waits for the expiry bar
            // to read 970 of 1000 and checks the other bar on that same screen.
            Assert.Contains("#pgFc [25/100]", phone.WaitFor("#expPb [970/1000]"));
            Assert.Contains("#star2 [star]", home);
            Assert.Contains("#star3 [starsoft]", home);
            phone.Do("tap menu_but");
            var menu = phone.WaitFor("nav_name");
            Assert.Contains("#nav_name \"مریم احمدی\"", menu);
            Assert.Contains("#txtMoney \"حساب: 120,000- ریال\" (blinking)", menu);
            Assert.Contains("#txtSit \"وضعیت حساب: بدهکار\"", menu);

            // Activates a voucher; the success text appears only after the confirm dialog's yes
            // button is tapped.
            Menu(phone, null, "فعالسازی کدهای تخفیف");
            phone.WaitFor("BtnActiveVouch");
            phone.Do("type Vocher GIFT5G");
            phone.Do("tap BtnActiveVouch");
            phone.Do("tap \"بله\"");
            phone.WaitFor("کد تخفیف با موفقیت فعال شد");
            // Calls the back end's debug expire endpoint for user 1002 with GetServiceStatus,
            // before the refresh that reloads the service.
            backend.Post("/debug/expire/1002?on=GetServiceStatus");
            phone.Do("tap refresh");
            // With \r removed, the newline right after the closing quote proves the line ends
            // there, so the new value no longer carries the (blinking) marker the 300 MB value
            // had.
            Assert.Contains("#txtExpireDate \"5.29 گیگابایت\"\n", phone.WaitFor("5.29 گیگابایت").Replace("\r", ""));
        }

        [Fact]
        public void SideMenuUnfoldsItsSubmenusAndOpensEveryPage()
        {
            using var phone = new Phone(backend);
            phone.LogIn();
            phone.Do("tap menu_but");
            var menu = phone.WaitFor("VersionLbl");
            // The version label carries the build number, 10, in parentheses.
            Assert.Contains("#VersionLbl \"نسخه 3.2.0 (10)\"", menu);
            Assert.Contains("#MenuItemIcon [buy]", menu);
            Assert.DoesNotContain("\"خرید بسته\"", menu);
            // Tapping the group once unfolds its submenu, whose icon is a cart, and a second tap
            // folds it again.
            phone.Do("tap \"خرید\"");
            Assert.Contains("#MenuItemIcon [cart]", phone.WaitFor("\"خرید بسته\""));
            phone.Do("tap \"خرید\"");
            Assert.DoesNotContain("\"خرید بسته\"", phone.Do("screen"));

            // overlays over the home page
            foreach (var (parent, item, shows) in new[]
            {
                ("خرید", "افزایش اعتبار", "charge_layout"),
                ("خرید", "استعلام سرویس جدید", "TBLInquiry"),
                ("پشتیبانی", "بررسی ارتباط", "correct1"),
                ("پشتیبانی", "وضعیت زمینی خط", "LoadAccStatus"),
                ("مشخصات کاربر", "آپلود مدارک", "IDFront"),
                ("ارسال بازخورد", "نظرسنجی", "PollBoxContent"),
            })
            {
                // Refresh between items brings back the home page, which each overlay in this list
                // is shown over.
                phone.Do("tap refresh");
                // A null parent marks a top-level item that needs no unfolding.
                Menu(phone, parent, item);
                phone.WaitFor(shows);
            }
            // pages of their own
            foreach (var (parent, item, shows) in new[]
            {
                ("خرید", "خرید بسته", "PromotionBox"),
                (null, "فعالسازی کدهای تخفیف", "VouchersPlaceHolder1"),
                ("گزارش ها", "گزارش مصرف", "UsageReportSend"),
                ("گزارش ها", "گزارش تراکنش مالی", "TransactionList"),
                ("ارسال بازخورد", "درباره نرم افزار", "feedbacktxt"),
                ("مشخصات کاربر", "اطلاعات کاربری", "inputFirst"),
                (null, "صفحه نخست", "txtServicePackageNameResult"),
                ("پشتیبانی", "پشتیبانی آنلاین", "chatpage"),
            })
            {
                // No refresh here: each page is opened from whatever page the previous item left
                // on screen.
                Menu(phone, parent, item);
                phone.WaitFor(shows);
            }
            // The last top-level item closes the app, which the device reports as [the app is
            // closed].
            Menu(phone, null, "خروج");
            phone.WaitFor("[the app is closed]");
        }

        [Fact]
        public void IncreaseCreditAndPayingTheDebtHandThePaymentToTheBrowser()
        {
            // Two phones in turn: user 1001 has no debt, while user 1002 owes 120,000 rials.
            using (var phone = new Phone(backend))
            {
                phone.LogIn();
                Menu(phone, "خرید", "افزایش اعتبار");
                // Opening the credit overlay must also close the drawer it was opened from.
                Assert.DoesNotContain("(drawer open)", phone.WaitFor("panel_user_pay"));
                phone.Do("type panel_user_pay 50000");
                phone.Do("tap buy_credit_go_to_bank");
                // The confirmation repeats the typed amount with thousands separators, so 50000
                // reads 50,000.
                phone.WaitFor("آیا برای افزایش 50,000 ریال به حساب کاربری خود اطمینان دارید؟");
                phone.Do("tap \"بله\"");
                // The payment leaves the app as a URL in the intents list, holding a
                // word-character ndpassword token, the action, the user and the amount.
                Assert.Matches(@"https://panel\.example/app\.php\?ndpassword=\w+&action=just_pay&username=1001&value=50000&", phone.Do("intents"));
                phone.Do("tap menu_but");
                // For a user with no debt, tapping the balance only shows a toast refusing the
                // increase.
                phone.Do("tap txtMoney");
                phone.WaitFor("[toast] اعتبار شما تنها در هنگام منفی بودن قابل افزایش است.");
            }
            using (var phone = new Phone(backend))
            {
                phone.LogIn("1002", "5678");
                phone.Do("tap menu_but");
                // For the indebted user the same tap offers to pay the debt, and the pay button
                // hands the 120,000 amount to the browser.
                phone.Do("tap txtMoney");
                phone.WaitFor("پرداخت مبلغ بدهکاری حساب به میزان 120,000 ریال");
                phone.Do("tap \"پرداخت\"");
                Assert.Matches(@"https://panel\.example/app\.php\?ndpassword=\w+&action=just_pay&username=1002&value=120000&", phone.Do("intents"));
            }
        }

        [Fact]
        public void BuyingAPackageOrAQuickPromotionShowsDetailsAndHandsTheBuyToTheBrowser()
        {
            using var phone = new Phone(backend);
            phone.LogIn("1002", "5678");
            // Quick promotions are listed on the home page; tapping one asks to confirm its price
            // and then hands the purchase URL to the browser.
            var home = phone.WaitFor("QuickPromotionItemText");
            Assert.Contains("\"2 گیگابایت ترافیک اضافه\"", home);
            Assert.Contains("\"5 گیگابایت ترافیک اضافه\"", home);
            Assert.Contains("\"تمدید 7 روزه سرویس\"", home);
            phone.Do("tap \"2 گیگابایت ترافیک اضافه\"");
            phone.WaitFor("آیا مایل به خرید 2 گیگابایت ترافیک اضافه به قیمت 40,000 ریال هستید؟");
            phone.Do("tap \"بله\"");
            // intents is read twice with the same expectation, so the test relies on reading the
            // list not clearing it.
            Assert.Contains("https://panel.portal.example/app.php?", phone.Do("intents"));
            Assert.Contains("action=promotion&username=1002&value=Q101&", phone.Do("intents"));

            // Calls the debug expire endpoint with GetPromotionsCategory before the buy page loads
            // its categories.
            backend.Post("/debug/expire/1002?on=GetPromotionsCategory");
            Menu(phone, "خرید", "خرید بسته");
            var page = phone.WaitFor("\"تمدید سرویس\"");
            // Categories start folded, so items of the volume category are not on screen until its
            // header is tapped.
            Assert.DoesNotContain("بسته 10 گیگابایت یک ماهه", page);
            phone.Do("tap \"بسته های حجمی\"");
            backend.Post("/debug/expire/1002?on=GetPromotionInfo");
            phone.Do("tap \"بسته 30 گیگابایت سه ماهه\"");
            // Tapping an item unfolds its details (name, 90-day validity and traffic kind), and
            // tapping it again hides them.
            phone.WaitFor("\"بسته 30 گیگابایت\\nمدت اعتبار: 90 روز\\nترافیک بین الملل و داخلی\"");
            phone.Do("tap \"بسته 30 گیگابایت سه ماهه\"");
            Assert.DoesNotContain("مدت اعتبار: 90 روز", phone.Do("screen"));
            phone.Do("tap \"تمدید سرویس\"");
            phone.Do("tap \"تمدید سه ماهه سرویس 16 مگابیت\"");
            phone.WaitFor("«با 7% تخفیف»");
            // Unfolding another category folds the one opened before it, so the 30 GB item leaves
            // the screen.
            phone.Do("tap \"بسته های حجمی\"");
            Assert.DoesNotContain("بسته 30 گیگابایت سه ماهه", phone.Do("screen"));
            phone.Do("tap BuyItemBtn");
            phone.WaitFor("آیا مایل به خرید تمدید یک ماهه سرویس 16 مگابیت به قیمت 450,000 ریال هستید؟");
            phone.Do("tap \"بله\"");
            Assert.Contains("https://panel.example/app.php?ndpassword=", phone.Do("intents"));
            Assert.Contains("action=promotion&username=1002&value=P201&", phone.Do("intents"));
        }

        [Fact]
        public void ProfilePhotoIsPickedSavedAndLoadedBackAfterAReload()
        {
            using var phone = new Phone(backend);
            // The picture goes into the phone's data folder, which the Phone constructor does not
            // create, so the folder is created first.
            var file = System.IO.Path.Combine(phone.Data, "me.png");
            System.IO.Directory.CreateDirectory(phone.Data);
            System.IO.File.WriteAllBytes(file, System.Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            // Before any upload, the profile shows the default [image].
            Assert.Contains("#profile [image]", phone.LogIn());
            phone.Do("tap profile");
            // Choosing a photo first asks for the storage read permission.
            Assert.Contains("READ_EXTERNAL_STORAGE", phone.WaitFor("[permission asked]"));
            phone.Do("grant");
            phone.WaitFor("[image chooser open");
            phone.Do("pick " + file);
            // After a pick the profile previews [picture]; page_setting_loading1 discards the
            // choice and the default image returns, while page_setting_loading saves it.
            Assert.Contains("#profile [picture]", phone.WaitFor("page_setting_loading1"));
            phone.Do("tap page_setting_loading1");
            Assert.Contains("#profile [image]", phone.Do("screen"));
            phone.Do("tap profile");
            phone.Do("pick " + file);
            backend.Post("/debug/expire/1001?on=UploadPhoto");
            phone.Do("tap page_setting_loading");
            phone.WaitFor("تصویر پروفایل شما با موفقیت ذخیره شد.");
            // After the save, refresh loads the photo back from the back end, and it shows as
            // [picture] in txtPicture.
            backend.Post("/debug/expire/1001?on=LoadPhoto");
            phone.Do("tap refresh");
            phone.WaitFor("#txtPicture [picture]");
        }

        [Fact]
        public void CallSupportAsksForThePermissionAndWebLinksGoToTheBrowser()
        {
            using var phone = new Phone(backend);
            phone.LogIn();
            // A short tap on call support only shows a hint toast; the call itself needs a long
            // tap and the CALL_PHONE permission.
            phone.Do("tap callsupport_img");
            phone.Do("tap callsupport");
            phone.WaitFor("[toast] برای تماس با پشتیبانی چند لحظه کلید را لمس نمایید");
            phone.Do("longtap callsupport");
            Assert.Contains("CALL_PHONE", phone.WaitFor("[permission asked]"));
            phone.Do("grant");
            Menu(phone, "پشتیبانی", "سوالات متداول");
            Menu(phone, "درباره ما", "درباره شرکت");
            Menu(phone, "درباره ما", "اخبار شرکت");
            Menu(phone, "درباره ما", "دفاتر استانی");
            for (int i = 1; i <= 5; i++) phone.Do("tap hw_socials_" + i);
            // The intents must come out in exactly this order: the call, one per menu link tapped
            // above, then hw_socials_1 to 5. The dump is reduced to bare intents by dropping the
            // "intent: " prefix and \r, then split into lines.
            Assert.Equal(new[]
            {
                "android.intent.action.CALL tel:5555",
                "android.intent.action.VIEW http://chat.isp.example/knowledgebase.php?e=MQ_&el=ZW4_",
                "android.intent.action.VIEW http://isp.example/about-us/history",
                "android.intent.action.VIEW http://isp.example/news/dga-news",
                "android.intent.action.VIEW http://isp.example/province",
                "android.intent.action.VIEW https://www.linkedin.com/company/daltenia",
                "android.intent.action.VIEW https://telegram.me/DalteniaOfficial_bot",
                "android.intent.action.VIEW https://telegram.me/Daltenia",
                "android.intent.action.VIEW https://instagram.com/daltenia.official/",
                "android.intent.action.VIEW http://www.aparat.com/daltenia/",
            }, phone.Do("intents").Trim().Replace("intent: ", "").Replace("\r", "").Split('\n'));
        }

        [Fact]
        public void AppGuideRunsOnFirstUseOnlyAndReplaysFromTheVersionLabel()
        {
            string data;
            // The first phone walks the guide through its five steps, and the third step opens the
            // drawer.
            using (var phone = new Phone(backend))
            {
                data = phone.Data;
                phone.LogIn();
                phone.WaitFor("[guide] تصویر پروفایل");
                phone.Do("tap \"بعدی\"");
                phone.WaitFor("[guide] بروزرسانی وضعیت سرویس");
                phone.Do("tap \"بعدی\"");
                Assert.Contains("(drawer open)", phone.WaitFor("[guide] بروزرسانی وضعیت حساب"));
                phone.Do("tap \"بعدی\"");
                phone.WaitFor("[guide] حساب کاربری");
                phone.Do("tap \"OK\"");
                phone.WaitFor("[guide] راهنما");
                phone.Do("tap \"OK\"");
                Assert.DoesNotContain("[guide]", phone.Do("screen"));
            }
            // Reusing the data folder restores the session straight to home, and the guide does
            // not run again.
            using (var phone = new Phone(backend, data))
            {
                Assert.DoesNotContain("[guide]", phone.WaitFor("txtServicePackageNameResult"));
                phone.Do("tap menu_but");
                // A long tap on the version label replays the guide from its first step.
                phone.Do("longtap VersionLbl");
                phone.WaitFor("[guide] تصویر پروفایل");
            }
        }

        [Fact]
        public void BackClosesTheDrawerAndOverlaysThenOffersSignOutOrExit()
        {
            string data;
            using (var phone = new Phone(backend))
            {
                data = phone.Data;
                phone.LogIn();
                phone.Do("tap menu_but");
                // Back with the drawer open only closes the drawer and asks no sign-out question.
                phone.Do("back");
                var home = phone.Do("screen");
                Assert.DoesNotContain("(drawer open)", home);
                Assert.DoesNotContain("آیا می خواهید", home);
                Menu(phone, "مشخصات کاربر", "اطلاعات کاربری");
                phone.WaitFor("btnAddMobile");
                phone.Do("tap btnAddMobile");
                phone.WaitFor("includes");
                // Back first closes the overlay opened by btnAddMobile, and the next back leaves
                // the user info page for home.
                phone.Do("back");
                Assert.DoesNotContain("includes", phone.Do("screen"));
                phone.Do("back");
                phone.WaitFor("txtServicePackageNameResult");
                // Back on the home page asks about signing out, and confirming returns to the
                // login screen.
                phone.Do("back");
                phone.WaitFor("آیا می خواهید از حساب کاربری خود خارج شوید؟");
                phone.Do("tap \"خروج از حساب\"");
                phone.WaitFor("btnLogin");
            }
            // With the session gone, the next start shows login, where back asks to exit the app
            // instead.
            using (var phone = new Phone(backend, data))
            {
                phone.WaitFor("btnLogin");
                phone.Do("back");
                phone.WaitFor("آیا می خواهید از نرم افزار خارج شوید؟");
                phone.Do("tap \"بله\"");
                phone.WaitFor("[the app is closed]");
            }
        }

        [Fact]
        public void DeepLinksShowThePaymentResultAndMarkNotificationsOpenedOrDismissed()
        {
            using var phone = new Phone(backend);
            phone.LogIn();
            phone.Do("open myhiweb://panel?action=payment&message=%D9%BE%D8%B1%D8%AF%D8%A7%D8%AE%D8%AA+%D9%85%D9%88%D9%81%D9%82");
            Assert.Contains("#message_textview \"پرداخت موفق\"", phone.WaitFor("پرداخت موفق"));
            // openurl hands its url to the browser, and dismissnot only records notification 2; a
            // link of another scheme is passed on as a VIEW intent.
            phone.Do("open myhiweb://panel?action=openurl&id=1&url=http://isp.example/news/dga-news");
            phone.Do("open myhiweb://panel?action=dismissnot&id=2");
            phone.Do("open other://x");
            var intents = phone.Do("intents");
            Assert.Contains("android.intent.action.VIEW http://isp.example/news/dga-news", intents);
            Assert.Contains("android.intent.action.VIEW other://x", intents);
            string user = "";
            // The notification updates reach the back end asynchronously, so the user record is
            // read up to 50 times, 200 ms apart (about 10 seconds), until notification 2 is in it.
            // The sleep sits in the loop's increment, so it runs after each read.
            for (int i = 0; i < 50 && !user.Contains("\"id\":2,"); i++, System.Threading.Thread.Sleep(200))
                user = backend.Get("/debug/user/1001");
            // Notification 1 was opened through openurl and notification 2 was dismissed, which
            // the record shows as opened true and false.
            Assert.Contains("{\"id\":1,\"opened\":true,", user);
            Assert.Contains("{\"id\":2,\"opened\":false,", user);
        }
    }
}
