/*
 * Tests of the support pages, feedback, polls and the usage and transaction reports, each opening
 * its page through the Open helper. Open logs in, dismisses the new-version offer the reset back
 * end shows, and taps the given menu entries, expecting each tap to answer "ok". Dates on screen
 * use the Persian calendar, so expected dates come from the Persian helper, and sent data is
 * checked in the back end's debug user record.
 */
using System.Globalization;
using Xunit;

namespace MyDaltenia.Tests
{
    [Collection("device")]
    public class SupportAndReportsTests
    {
        readonly Backend backend;
        public SupportAndReportsTests(Backend backend)
        {
            this.backend = backend;
            backend.Post("/debug/reset");
        }

        static string Persian(DateTime d)
        {
            var pc = new PersianCalendar();
            // Gives year/month/day in the Persian calendar with month and day padded to two
            // digits, so month 3 and day 7 end in /03/07; the year is not padded.
            return $"{pc.GetYear(d)}/{pc.GetMonth(d):00}/{pc.GetDayOfMonth(d):00}";
        }

        /// <summary>Logs in, leaves the update offer and opens a page through the side menu.</summary>
        Phone Open(string user, string password, params string[] menu)
        {
            var phone = new Phone(backend);
            try
            {
                phone.LogIn(user, password);
                phone.WaitFor("نسخه جدیدی از نرم افزار");
                phone.Do("tap btn_msg1");
                phone.Do("tap menu_but");
                // Each menu tap must reply with exactly "ok", so a missing item fails here.
                foreach (var m in menu) Assert.Equal("ok", phone.Do("tap \"" + m + "\"").Trim());
                return phone;
            }
            catch
            {
                // The phone is disposed on any failure, because the caller's using never receives
                // it and its process would be left running.
                phone.Dispose();
                throw;
            }
        }

        [Fact]
        public void PortStatusShowsTheLine()
        {
            using var phone = Open("1001", "1234", "پشتیبانی", "وضعیت زمینی خط");
            phone.Do("tap LoadAccStatus");
            var screen = phone.WaitFor("TurnOffLbl");
            Assert.Contains("\"نام پروفایل: ADSL2+ 16M\"", screen);
            Assert.Contains("\"وضعیت خط: Up\"", screen);
            Assert.Contains("\"Download Snr: 12.4 dB\"", screen);
            Assert.Contains("\"سرعت آپلود خط: 1024 Kbps\"", screen);
            // Only the date prefix of the update stamp is matched, with no closing quote, so more
            // text may follow it.
            Assert.Contains("\"تاریخ بروزرسانی: " + Persian(DateTime.Now), screen);
        }

        [Fact]
        public void ConnectivityCheckNamesTheIspAndPingsTheSetAddresses()
        {
            using var phone = Open("1001", "1234", "پشتیبانی", "بررسی ارتباط");
            // The check names the ISP and pings the two loopback addresses the Phone sets, and the
            // third tick marks its end.
            phone.Do("tap btn");
            var screen = phone.WaitFor("ImageView #correct3 [tik]");
            Assert.Contains("TextView #tv1 \"دالتنیا (شبکه ارتباطی دالتنیا)\"", screen);
            Assert.Contains("ImageView #correct1 [tik]", screen);
            Assert.Contains("ImageView #correct2 [tik]", screen);
            // Matched as a prefix, because the measured time follows it.
            Assert.Contains("TextView #tv2 \"انجام شد. زمان:", screen);
        }

        [Fact]
        public void FeedbackIsRefusedEmptyAndSentWithText()
        {
            using var phone = Open("1002", "5678", "ارسال بازخورد", "درباره نرم افزار");
            phone.Do("tap SendfeedbackBtn");
            phone.WaitFor("لطفا پیام خود را وارد نمایید.");
            phone.Do("tap btn_msg1");
            phone.Do("type feedbacktxt سرعت خوب است");
            phone.Do("tap SendfeedbackBtn");
            var screen = phone.WaitFor("بازخورد شما با موفقیت ثبت شد.");
            // After a successful send, the text box is cleared while the back end keeps the text.
            Assert.DoesNotContain("سرعت خوب است", screen);
            Assert.Contains("\"text\":\"سرعت خوب است\"", backend.Get("/debug/user/1002"));
        }

        [Fact]
        public void PollIsRefusedIncompleteAndSentWithEveryAnswer()
        {
            using var phone = Open("1002", "5678", "ارسال بازخورد");
            // Calls the debug expire endpoint with GetPolls before the poll page loads.
            backend.Post("/debug/expire/1002?on=GetPolls");
            phone.Do("tap \"نظرسنجی\"");
            phone.WaitFor("رضایت شما از پشتیبانی تلفنی چقدر است؟");
            // IMG_n gives n stars on the first question and IMG_n:q on question q, as the recorded
            // answers show: IMG_2 stores Stars 2 for the id ending 11, IMG_5:2 stores 5 for 12 and
            // IMG_4:3 stores 4 for 13.
            phone.Do("tap IMG_2");
            phone.Do("type StarAnswerDesc کند است");
            phone.Do("tap IMG_5:2");
            // With question 3 still unanswered, the poll is refused.
            phone.Do("tap BtnSendPoll");
            phone.WaitFor("لطفا تمامی موارد را پر نمایید.");
            phone.Do("tap btn_msg1");
            phone.Do("tap IMG_4:3");
            phone.Do("tap BtnSendPoll");
            phone.WaitFor("نظر شما با موفقیت ثبت شد.");
            var user = backend.Get("/debug/user/1002");
            Assert.Contains("\"Description\":\"کند است\",\"PollId\":1,\"QuestionUniqId\":\"6f1c2a10-0000-4000-8000-000000000011\",\"isStar\":true,\"Stars\":2", user);
            Assert.Contains("000000000012\",\"isStar\":true,\"Stars\":5", user);
            Assert.Contains("000000000013\",\"isStar\":true,\"Stars\":4", user);
        }

        [Fact]
        public void PollWithAWrittenAnswerIsShownAndSent()
        {
            using var phone = Open("1003", "9012", "ارسال بازخورد", "نظرسنجی");
            // User 1003's poll has a written question, so the text goes into Answer and
            // Description stays empty.
            phone.WaitFor("چه سرویس تازه ای را پیشنهاد می کنید؟");
            phone.Do("type StarAnswerDesc فیبر نوری");
            phone.Do("tap BtnSendPoll");
            phone.WaitFor("نظر شما با موفقیت ثبت شد.");
            Assert.Contains("{\"Answer\":\"فیبر نوری\",\"Description\":\"\",\"PollId\":2", backend.Get("/debug/user/1003"));
        }

        [Fact]
        public void UsageReportByTabAndByChosenPersianDates()
        {
            using var phone = Open("1001", "1234", "گزارش ها", "گزارش مصرف");
            phone.Do("tap \"هفته گذشته\"");
            backend.Post("/debug/expire/1001?on=GetUsageByDay");
            phone.Do("tap UsageReportSend");
            // For the last week the download is 5390 and the upload 700, and traffic usage is
            // their sum, 5390 + 700 = 6090; the date pickers stay hidden on this tab.
            var week = phone.WaitFor("TextView #download \"5390\"");
            Assert.Contains("TextView #upload \"700\"", week);
            Assert.Contains("TextView #usage_time \"1130\"", week);
            Assert.Contains("TextView #traffic_usage \"6090\"", week);
            Assert.DoesNotContain("DateLayout", week);

            phone.Do("tap \"بازه انتخابی\"");
            // The chosen-range tab with no dates picked is refused.
            phone.Do("tap UsageReportSend");
            phone.WaitFor("تاریخ شروع و پایان گزارش را به درستی انتخاب نمایید.");
            phone.Do("tap btn_msg1");
            phone.Do("tap FromTime");
            // The date command takes the Persian date with spaces in place of slashes; the range
            // runs from nine days ago through today.
            phone.Do("date " + Persian(DateTime.Today.AddDays(-9)).Replace('/', ' '));
            phone.Do("tap ToTime");
            phone.Do("date " + Persian(DateTime.Today).Replace('/', ' '));
            backend.Post("/debug/expire/1001?on=GetUsageTick");
            phone.Do("tap UsageReportSend");
            var range = phone.WaitFor("TextView #download \"7390\"");
            Assert.Contains("TextView #upload \"950\"", range);
            Assert.Contains("TextView #usage_time \"1550\"", range);
        }

        [Fact]
        public void TransactionReportSplitsIncreasesAndDecreases()
        {
            using var phone = Open("1001", "1234", "گزارش ها");
            backend.Post("/debug/expire/1001?on=GetTransaction");
            phone.Do("tap \"گزارش تراکنش مالی\"");
            var increases = phone.WaitFor("TransactionItemText");
            // The dump indents child views by four spaces, and \r is removed so the expected
            // multi-line block matches on any platform.
            Assert.Contains("TextView #TransactionItemText \"50,000 ریال\"\n    TextView #TransactionItemInfo \"اعتبار هدیه تولد\"\n" +
                "    TextView #TransactionItemType \"پشتیبانی\"\n    TextView #TransactionItemTime \"" + Persian(DateTime.Now.AddDays(-2)) + "\"", increases.Replace("\r", ""));
            Assert.Contains("\"500,000 ریال\"", increases);
            // The increases tab lists increases only, so the 150,000 decrease is absent.
            Assert.DoesNotContain("150,000-", increases);
            // TransactionOut switches to the decreases, which are shown with a trailing minus.
            phone.Do("tap TransactionOut");
            var decreases = phone.Do("screen");
            Assert.Contains("TextView #TransactionItemText \"150,000- ریال\"", decreases);
            Assert.Contains("TextView #TransactionItemInfo \"خرید سرویس ۱۶ مگابیت یک ماهه\"", decreases);
            Assert.DoesNotContain("\"50,000 ریال\"", decreases);
        }
    }
}
