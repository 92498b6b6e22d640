/*
 * Exercises the app's online support chat end to end: the test acts as the operator by posting to
 * the backend's operator endpoints, while Phone drives the app. The constructor resets the
 * backend, and xUnit builds a new instance per test, so each test starts from reset state. The
 * test opens the chat by two routes. For each route it accepts the last waiting chat, checks that
 * a visitor message reaches the operator, leaves the chat, receives an operator reply through a
 * notification, and then ends the chat. Finally it sets the operator offline and checks that the
 * app reports that no operator is free.
 */
using System.Diagnostics;
using System.Text.Json;
using Xunit;

namespace MyDaltenia.Tests
{
    [Collection("device")]
    public class SupportChatTests
    {
        readonly Backend backend;
        public SupportChatTests(Backend backend)
        {
            this.backend = backend;
            backend.Post("/debug/reset");
        }

        /// <summary>
        /// The query is appended as is, so callers must escape values themselves, as the send call
        /// does with Uri.EscapeDataString.
        /// </summary>
        string Operator(string action, string query) => backend.Post("/livezilla/operator/" + action + "?operator=Sara&" + query);

        string WaitingChat()
        {
            using var doc = JsonDocument.Parse(backend.Get("/livezilla/operator/chats?state=waiting"));
            // Last throws when no chat is waiting, so this must run only after the app shows its
            // waiting prompt.
            return doc.RootElement.GetProperty("chats").EnumerateArray().Last().GetProperty("chat").GetString();
        }

        [Fact]
        public void ChatConnectsRelaysBothWaysEndsAndReportsNoOperator()
        {
            // The operator must be online before the chat opens; the offline branch is tested
            // after the loop.
            Operator("status", "status=online");
            using var phone = new Phone(backend);
            phone.LogIn();
            phone.WaitFor("btn_msg2");
            phone.Do("tap btn_msg1");
            // from the side menu, then from the home page's button: the popup's «مشاهده» reopens the chat either way
            foreach (var open in new Action[]
            {
                () =>
                {
                    phone.Do("tap menu_but");
                    // The online support entry can sit under a parent menu item, so the parent is
                    // tapped only when the entry is not already on screen.
                    if (!phone.Do("screen").Contains("\"پشتیبانی آنلاین\"")) phone.Do("tap \"پشتیبانی\"");
                    phone.Do("tap \"پشتیبانی آنلاین\"");
                },
                () => { phone.Do("tap callsupport_img"); phone.Do("longtap chatsupport"); },
            })
            {
                open();
                phone.WaitFor("لطفا منتظر بمانید تا اپراتور به گفتگو بپیوندد");

                var chat = WaitingChat();
                Operator("accept", "chat=" + chat);
                Assert.Contains("Sara", phone.WaitFor("پاسخگوی شما:"));
                phone.Do("type txtsendmsg سلام، سرعت اینترنت من کم است");
                phone.Do("tap btnsendmsg");
                // The input showing its hint again means the box was cleared after sending.
                Assert.Contains("txtsendmsg (hint:", phone.Do("screen"));
                var sw = Stopwatch.StartNew();
                // Delivery to the operator is asynchronous, so this polls every 200 ms for up to
                // 10 seconds.
                while (!backend.Get("/livezilla/operator/messages?chat=" + chat).Contains("\"from\":\"visitor\",\"name\":\"علی رضایی\",\"text\":\"سلام، سرعت اینترنت من کم است\"") && sw.ElapsedMilliseconds < 10000)
                    Thread.Sleep(200);
                Assert.True(sw.ElapsedMilliseconds < 10000, "the operator never received the message");

                // Leaving with the exit button keeps the chat open on the server, so the later
                // operator reply arrives as a notification.
                phone.Do("back");
                phone.WaitFor("آیا می خواهید از گفتگوی آنلاین خارج شوید؟");
                phone.Do("tap \"خروج\"");
                phone.WaitFor("txtServicePackageNameResult");
                Operator("send", "chat=" + chat + "&text=" + Uri.EscapeDataString("خط شما بررسی شد"));
                phone.WaitFor("خط شما بررسی شد");
                Assert.Contains("گفتگوی آنلاین | Sara:", phone.Do("notifications"));
                phone.Do("tap \"مشاهده\"");
                Assert.Contains("#omsg \"خط شما بررسی شد\"", phone.WaitFor("chatpage"));

                // Once the operator ends the chat, the exit dialog offers a different button from
                // the one used earlier.
                Operator("end", "chat=" + chat);
                phone.WaitFor("گفتگوی شما به پایان رسید.");
                phone.Do("back");
                phone.WaitFor("آیا می خواهید از گفتگوی آنلاین خارج شوید؟");
                phone.Do("tap \"خروج از چت\"");
                phone.WaitFor("txtServicePackageNameResult");
            }

            Operator("status", "status=offline");
            phone.Do("tap callsupport_img");
            phone.Do("longtap chatsupport");
            phone.WaitFor("در حال حاضر تمامی اپراتور ها در حال گفتگو هستند. لطفا مجددا تلاش نمایید.");
        }
    }
}
