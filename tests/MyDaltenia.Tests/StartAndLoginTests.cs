/*
 * Tests of start-up, login, the version check, location and session deletion, each building phones
 * against the shared, reset back end. A session carries across processes when one phone's Data
 * folder is passed to the next, and each using block ends before the next phone starts on that
 * folder. Passing a rest address away from the back end shows what the app does when its service
 * cannot be reached.
 */
using Xunit;

namespace MyDaltenia.Tests
{
    [Collection("device")]
    public class StartAndLoginTests
    {
        readonly Backend backend;
        public StartAndLoginTests(Backend backend)
        {
            this.backend = backend;
            // Runs before every test, because xUnit constructs the class once per test.
            backend.Post("/debug/reset");
        }

        [Fact]
        public void StartShowsLoginThenRestoresTheSavedSession()
        {
            string data;
            using (var phone = new Phone(backend))
            {
                data = phone.Data;
                phone.WaitFor("btnLogin");
                phone.LogIn();
                phone.Do("tap menu_but");
                var menu = phone.WaitFor("nav_user");
                Assert.Contains("علی رضایی", menu);
                Assert.Contains("\"1001\"", menu);
            }
            // The second phone reuses the folder, so the saved session opens home without a login.
            using (var again = new Phone(backend, data))
            {
                var home = again.WaitFor("txtServicePackageNameResult");
                Assert.Contains("سرویس ۱۶ مگابیت یک ماهه", home);
                Assert.DoesNotContain("btnLogin", home);
            }
            // With the REST address moved away from the back end, the saved session is not enough
            // and the app falls back to login; the wait here is doubled to 30 seconds.
            using (var down = new Phone(backend, data, rest: "http://127.0.0.1:9/MyDalteniaRest.svc"))
                down.WaitFor("btnLogin", 30000);
        }

        [Fact]
        public void OfflineMessageHandsSettingsToTheSystemAndGoesOnWhenOnline()
        {
            using var phone = new Phone(backend);
            phone.WaitFor("btnLogin");
            // Going offline brings up the offline message. Each of its two buttons hands a
            // different settings screen to the system, so the network is switched off again to
            // bring the message back before the second button is tapped.
            phone.Do("network off");
            phone.WaitFor("ارتباط شما با اینترنت قطع می باشد");
            phone.Do("tap btn_msg2");
            phone.Do("network off");
            phone.Do("tap btn_msg1");
            var intents = phone.Do("intents");
            Assert.Contains("android.settings.WIFI_SETTINGS", intents);
            Assert.Contains("android.settings.DATA_ROAMING_SETTINGS", intents);
            // Back online, the normal login goes through.
            phone.Do("network on");
            phone.LogIn();
        }

        [Fact]
        public void LoginRefusesEmptyFieldsAndAWrongPassword()
        {
            using var phone = new Phone(backend);
            phone.WaitFor("btnLogin");
            // Only the username is filled, so the empty-field message appears; the second try adds
            // a wrong password.
            phone.Do("type username 1001");
            phone.Do("tap btnLogin");
            phone.WaitFor("لطفا نام کاربری و کلمه عبور خود را وارد نمایید.");
            phone.Do("tap btn_msg1");
            phone.Do("type password 9999");
            phone.Do("tap btnLogin");
            phone.WaitFor("نام کاربری یا کلمه عبور اشتباه است.");
        }

        [Fact]
        public void LoginOffersTheNewVersionAndForcesItBelowTheMinimum()
        {
            using (var phone = new Phone(backend))
            {
                var home = phone.LogIn();
                // By default the back end offers a newer version, which after login shows as an
                // offer the user can pass over.
                Assert.Contains("نسخه جدیدی از نرم افزار آماده شده است", phone.WaitFor("btn_msg2"));
            }
            // Raising the minimum to 11 puts the app's build 10, shown on its version label, below
            // it, so login is blocked by a forced update.
            backend.Post("/debug/versions?minimum=11");
            using (var phone = new Phone(backend))
            {
                phone.WaitFor("btnLogin");
                phone.Do("type username 1001");
                phone.Do("type password 1234");
                phone.Do("tap btnLogin");
                var screen = phone.WaitFor("نسخه حدید نرم افزار");
                Assert.DoesNotContain("txtServicePackageNameResult", screen);
                phone.Do("tap \"بروزرسانی\"");
                // The update button hands a details?id= link for the app's package to the system.
                Assert.Contains("details?id=ir.daltenia.soft.myhiweb", phone.Do("intents"));
            }
        }

        [Fact]
        public void LocationIsSentOnceThePermissionIsGranted()
        {
            string data;
            using (var first = new Phone(backend))
            {
                // The first phone only logs in, to leave a saved session behind.
                data = first.Data;
                first.LogIn();
            }
            // a restored session asks too
            using var phone = new Phone(backend, data);
            // The location command feeds coordinates to the device, and the restored session asks
            // for fine location permission too.
            phone.Do("location 35.7 51.4");
            Assert.Contains("ACCESS_FINE_LOCATION", phone.WaitFor("[permission asked]"));
            phone.Do("grant");
            // The back end is read only once below, after the deep link and the wait for home.
            phone.Do("open myhiweb://panel?action=payment&message=y");
            phone.WaitFor("txtServicePackageNameResult");
            var user = backend.Get("/debug/user/1001");
            Assert.Contains("\"lastLat\":35.7,", user);
            Assert.Contains("\"lastLng\":51.4,", user);
        }

        [Fact]
        public void LongPressOnTheLogoOrOnUsersDeletesTheSession()
        {
            string data;
            using (var phone = new Phone(backend))
            {
                data = phone.Data;
                phone.LogIn();
            }
            // With the back end unreachable, the restored app stays on its start screen, where a
            // long tap on the logo deletes the session and closes the app.
            using (var phone = new Phone(backend, data, rest: "http://127.0.0.1:9/MyDalteniaRest.svc"))
            {
                phone.WaitFor("main_logo");
                phone.Do("longtap main_logo");
                phone.WaitFor("[the app is closed]");
            }
            // The next start shows login, proving the session is gone, and a long tap on USERS
            // there also closes the app.
            using (var phone = new Phone(backend, data))
            {
                phone.WaitFor("btnLogin");
                phone.Do("longtap USERS");
                phone.WaitFor("[the app is closed]");
            }
        }
    }
}
