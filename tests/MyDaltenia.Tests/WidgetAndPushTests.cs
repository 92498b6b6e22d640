/*
 * Tests the home-screen widget and polled notifications against a freshly reset backend. The
 * WaitFor helper repeats a phone command through Wait.Until until the output contains the given
 * text. The widget test checks the sign-in prompt shown before login, the account fields after a
 * tap, and the offline message once the network is off. The notification test logs in on a first
 * phone only to capture its Data. Two later phones start from that data: each must show the next
 * notification, and the backend must record it as opened or dismissed.
 */
using Xunit;

namespace MyDaltenia.Tests
{
    [Collection("device")]
    public class WidgetAndPushTests
    {
        readonly Backend backend;
        public WidgetAndPushTests(Backend backend)
        {
            this.backend = backend;
            backend.Post("/debug/reset");
        }

        static string WaitFor(Phone phone, string command, string text) => Wait.Until(() => phone.Do(command), text);

        [Fact]
        public void WidgetAsksToSignInShowsTheAccountAfterATapAndTheOfflineMessage()
        {
            using var phone = new Phone(backend);
            WaitFor(phone, "widget", "لطفا نرم افزار را باز نمایید و از طریق نرم افزار وارد شوید.");
            phone.LogIn();
            phone.WaitFor("#txtExpireDate \"20 گیگابایت\"");
            // The widget values asserted below, such as 18 days and a 60/100 progress bar, are
            // read after this debug call on user 1001.
            backend.Post("/debug/expire/1001?on=GetServiceStatus");
            phone.Do("widget-tap widgetLayout");
            var widget = WaitFor(phone, "widget", "lblExpireDate \"پایان سرویس: 18 روز دیگر\"");
            Assert.Contains("lblAccount \"نام کاربری: 1001\"", widget);
            Assert.Contains("lblBillingStatus \"وضعیت حساب: فعال\"", widget);
            Assert.Contains("lblConnectionInfo \"آنلاین: ", widget);
            Assert.Contains("lblRemain \"20 گیگابایت\"", widget);
            Assert.Contains("lblRemainDay \"18\"", widget);
            Assert.Contains("pbProgress [60/100]", widget);
            Assert.Contains("lblMessage \"پرداخت آنلاین به مبلغ 300,000 ریال با موفقیت انجام شد.\"", widget);

            phone.Do("network off");
            // The tap with the network off makes the widget refresh and show its connection error
            // instead of account data.
            phone.Do("widget-tap widgetLayout");
            WaitFor(phone, "widget", "lblMessage \"ارتباط دستگاه شما با اینترنت برقرار نیست.");
        }

        [Fact]
        public void PolledNotificationsShowOnceAndOpenOrDismissThroughTheDeepLinks()
        {
            string data;
            // This phone only logs in; its Data is kept so the later phones start already signed
            // in.
            using (var phone = new Phone(backend, appRest: "http://127.0.0.1:9/AppRest.svc"))
            {
                data = phone.Data;
                phone.LogIn();
            }
            using (var phone = new Phone(backend, data))
            {
                WaitFor(phone, "notifications", "notification 0: اطلاعیه قطعی برنامه ریزی شده | به دلیل ارتقای تجهیزات");
                phone.Do("notification-tap 0");
                Assert.Contains("http://isp.example/news/dga-news", phone.Do("intents"));
                // Opening through the deep link must reach the backend as opened true for
                // notification 1.
                Wait.Until(() => backend.Get("/debug/user/1001"), "\"readNotifications\":[{\"id\":1,\"opened\":true,");
            }
            using (var phone = new Phone(backend, data))
            {
                var shown = WaitFor(phone, "notifications", "notification 0: جشنواره تابستانه | با خرید بسته های سه ماهه 20 درصد ترافیک هدیه بگیرید. [picture]");
                // A notification already opened must not be shown again on the next start.
                Assert.DoesNotContain("اطلاعیه قطعی", shown);
                phone.Do("notification-dismiss 0");
                // Dismissing is recorded with opened false, unlike the tap above.
                Wait.Until(() => backend.Get("/debug/user/1001"), "{\"id\":2,\"opened\":false,");
            }
        }
    }
}
