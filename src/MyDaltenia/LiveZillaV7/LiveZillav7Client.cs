/*
 * Visitor-side chat client over JSON HTTP. init stores the visitor details and resets all chat
 * state. GetResponseClient starts a chat on the first poll after that, then fetches only events
 * newer than the last seen id and maps them to messages. SendMessage posts text once a chat is
 * running, and LogoutClient closes the chat. Every request goes through Call, which always returns
 * a JSON object carrying ok and httpStatus. Polls are serialized by a semaphore, while SendMessage
 * and LogoutClient read the shared state without it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LiveZillaV7
{
    public class LiveZillav7Client
    {
        /// <summary>
        /// ToMsg maps event types onto some of these statuses, and LastStatus holds the latest one
        /// seen.
        /// </summary>
        public enum lzStatus
        {
            STATUS_START,
            STATUS_WAIT,
            STATUS_OFFLINE,
            STATUS_ALOCATED,
            STATUS_ACTIVE,
            STATUS_MESSAGE,
            STATUS_SYSTEM,
            STATUS_FILE,
            STATUS_WAITFORMESSAGE,
            STATUS_STOPPED,
            STATUS_UNAVAILABLE,
            STATUS_UNKNOWN
        }

        public enum ChatType
        {
            support,
            sales,
            technical
        }

        public class lzMsg
        {
            public lzStatus Status = lzStatus.STATUS_UNKNOWN;
            public string Msg = "";
            public string Name = "";
            public string ID = "";
            public DateTime Time = DateTime.Now;
        }

        /// <summary>
        /// Result of one poll: ok is true only when the events request succeeded, and LogedOut
        /// marks a chat that is closed.
        /// </summary>
        public class lzResponse
        {
            public bool ok;
            public string Message = "";
            public bool LogedOut;
            public string ResponseID = "";
            public List<lzMsg> lzMsg = new List<lzMsg>();
        }

        const string DefaultServer = "https://chat.example/livezilla";
        const string WaitText = "درخواست شما ثبت شد. لطفا منتظر بمانید تا اپراتور به گفتگو بپیوندد.";

        /// <summary>
        /// Shared by all instances. A request running past 20 seconds throws, and that exception
        /// lands in the caller's catch.
        /// </summary>
        static readonly HttpClient lzHttp = new HttpClient() { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>
        /// Updated from the last message of each poll. With no new messages it changes only when
        /// the server reports the chat as active.
        /// </summary>
        public lzStatus LastStatus = lzStatus.STATUS_START;
        /// <summary>
        /// Visitor id sent with every request. A chat start replaces it with the server's visitor
        /// value, or keeps the old value when the reply has none.
        /// </summary>
        public string CliCookie = "";
        public bool isWaiting = false;

        string baseUrl = DefaultServer;
        ChatType type = ChatType.support;
        string name = "";
        string username = "";
        string email = "";
        string question = "";
        string chatId = "";
        /// <summary>
        /// Highest event id seen so far, sent as the after parameter. init and every new chat start
        /// reset it to 0.
        /// </summary>
        long lastEventId = 0;
        /// <summary>
        /// Once true, polls return LogedOut at once and SendMessage refuses. Only init clears it.
        /// </summary>
        bool closed = false;
        ChatState state = ChatState.INIT;
        /// <summary>
        /// Lets one poll run at a time, so overlapping polls cannot both start a chat or race on
        /// lastEventId.
        /// </summary>
        readonly SemaphoreSlim pollLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Must run before the first poll. Along with the visitor details, it clears the chat id,
        /// the event cursor and the flags, so one client can be reused for a new chat.
        /// </summary>
        public void init(ChatType Type, string Name, string UserName, string Email, string Question)
        {
            try
            {
                var address = Environment.GetEnvironmentVariable("MYDALTENIA_CHAT");
                if (string.IsNullOrWhiteSpace(address))
                    address = DefaultServer;
                // Trailing slashes are trimmed because Call appends paths that begin with a slash.
                // A base ending in "/" would otherwise produce "//visitor/start".
                baseUrl = address.Trim().TrimEnd('/');
            }
            catch (Exception EX)
            {
                baseUrl = DefaultServer;
            }

            type = Type;
            name = Name ?? "";
            username = UserName ?? "";
            email = Email ?? "";
            question = Question ?? "";

            chatId = "";
            lastEventId = 0;
            closed = false;
            isWaiting = false;
            LastStatus = lzStatus.STATUS_START;
            state = ChatState.INIT;
        }

        /// <summary>
        /// Every call waits on pollLock, and the finally block releases it. An exception from
        /// either request still frees the lock and comes back as ok false with the exception's
        /// message.
        /// </summary>
        public async Task<lzResponse> GetResponseClient()
        {
            var response = new lzResponse();

            await pollLock.WaitAsync();
            try
            {
                if (closed)
                {
                    response.LogedOut = true;
                    response.Message = "chat closed";
                    return response;
                }

                // Any state other than Chat, including a start that failed on an earlier poll,
                // sends a new start request before polling.
                if (state != ChatState.Chat)
                {
                    state = ChatState.LoadingStart;
                    var started = await Call(HttpMethod.Post, "/visitor/start", new Dictionary<string, string>
                    {
                        { "name", name },
                        { "username", username },
                        { "email", email },
                        { "question", question },
                        { "group", type.ToString() },
                        { "visitor", CliCookie ?? "" }
                    });

                    // A failed start puts the state back to INIT, so the next poll retries. The
                    // bool cast relies on Call always setting ok.
                    if (!(bool)started["ok"])
                    {
                        state = ChatState.INIT;
                        response.Message = (string)started["message"] ?? "";
                        return response;
                    }

                    chatId = (string)started["chat"] ?? "";
                    CliCookie = (string)started["visitor"] ?? CliCookie;
                    lastEventId = 0;
                    state = ChatState.Chat;
                }

                var answer = await Call(HttpMethod.Get, "/visitor/events?chat=" + Uri.EscapeDataString(chatId)
                    + "&visitor=" + Uri.EscapeDataString(CliCookie ?? "")
                    + "&after=" + lastEventId, null);

                // A 404 on events is taken to mean the chat is gone. The client closes itself and
                // reports one STATUS_STOPPED message whose id is the current cursor.
                if ((int)answer["httpStatus"] == (int)HttpStatusCode.NotFound)
                {
                    closed = true;
                    response.LogedOut = true;
                    response.Message = (string)answer["message"] ?? "";
                    response.lzMsg.Add(new lzMsg() { Status = lzStatus.STATUS_STOPPED, ID = lastEventId.ToString() });
                    response.ResponseID = lastEventId.ToString();
                    LastStatus = lzStatus.STATUS_STOPPED;
                    return response;
                }

                if (!(bool)answer["ok"])
                {
                    response.Message = (string)answer["message"] ?? "";
                    return response;
                }

                var events = answer["events"] as JArray;
                if (events != null)
                {
                    // Events are handled one at a time, so a malformed event is skipped without
                    // losing the rest. The cursor also advances for event types that ToMsg
                    // discards.
                    foreach (JObject ev in events)
                    {
                        try
                        {
                            long id = (long)ev["id"];
                            if (id > lastEventId)
                                lastEventId = id;

                            var msg = ToMsg(ev);
                            if (msg != null)
                                response.lzMsg.Add(msg);
                        }
                        catch (Exception EX)
                        {

                        }
                    }
                }

                if (response.lzMsg.Count > 0)
                {
                    LastStatus = response.lzMsg[response.lzMsg.Count - 1].Status;
                }
                else if ((string)answer["state"] == "active")
                {
                    // With no new events on an active chat, any of the five in-chat statuses
                    // becomes STATUS_WAITFORMESSAGE. Waiting, offline, stopped and other statuses
                    // stay as they were.
                    if (LastStatus == lzStatus.STATUS_ALOCATED || LastStatus == lzStatus.STATUS_ACTIVE || LastStatus == lzStatus.STATUS_MESSAGE || LastStatus == lzStatus.STATUS_SYSTEM || LastStatus == lzStatus.STATUS_FILE)
                        LastStatus = lzStatus.STATUS_WAITFORMESSAGE;
                }

                response.ResponseID = lastEventId.ToString();
                response.ok = true;
            }
            catch (Exception EX)
            {
                response.ok = false;
                response.Message = EX.Message;
            }
            finally
            {
                pollLock.Release();
            }

            return response;
        }

        /// <summary>
        /// Returns false without sending anything when the chat is closed, not yet started, or the
        /// text is blank. Otherwise it returns the server's ok flag, or false on any exception.
        /// </summary>
        public async Task<bool> SendMessage(string text)
        {
            try
            {
                if (closed || state != ChatState.Chat || string.IsNullOrWhiteSpace(text))
                    return false;

                var answer = await Call(HttpMethod.Post, "/visitor/send", new Dictionary<string, string>
                {
                    { "chat", chatId },
                    { "visitor", CliCookie ?? "" },
                    { "text", text }
                });

                return (bool)answer["ok"];
            }
            catch (Exception EX)
            {
                return false;
            }
        }

        /// <summary>
        /// closed is set before the leave request, so a poll that starts now returns LogedOut. The
        /// local reset after the catch runs even when the leave request fails.
        /// </summary>
        public async Task LogoutClient()
        {
            try
            {
                closed = true;

                if (state == ChatState.Chat)
                {
                    await Call(HttpMethod.Post, "/visitor/leave", new Dictionary<string, string>
                    {
                        { "chat", chatId },
                        { "visitor", CliCookie ?? "" }
                    });
                }
            }
            catch (Exception EX)
            {

            }

            isWaiting = false;
            state = ChatState.INIT;
            LastStatus = lzStatus.STATUS_STOPPED;
        }

        /// <summary>
        /// Missing or unknown type values return null, and the caller drops those events. An
        /// accepted event also clears isWaiting.
        /// </summary>
        lzMsg ToMsg(JObject ev)
        {
            var msg = new lzMsg();
            msg.ID = (string)ev["id"] ?? "";
            msg.Name = (string)ev["name"] ?? "";
            msg.Msg = (string)ev["text"] ?? "";

            try
            {
                // A missing or unparsable time leaves Time at the moment this message object was
                // created.
                if (ev["time"] != null)
                    msg.Time = ((DateTime)ev["time"]).ToLocalTime();
            }
            catch (Exception EX)
            {

            }

            switch ((string)ev["type"])
            {
                case "waiting":
                    msg.Status = lzStatus.STATUS_WAIT;
                    if (msg.Msg == "")
                        msg.Msg = WaitText;
                    break;
                case "busy":
                    msg.Status = lzStatus.STATUS_OFFLINE;
                    break;
                case "accepted":
                    msg.Status = lzStatus.STATUS_ALOCATED;
                    isWaiting = false;
                    break;
                case "message":
                    msg.Status = lzStatus.STATUS_MESSAGE;
                    break;
                case "system":
                    msg.Status = lzStatus.STATUS_SYSTEM;
                    break;
                case "ended":
                    msg.Status = lzStatus.STATUS_STOPPED;
                    break;
                case "unavailable":
                    msg.Status = lzStatus.STATUS_UNAVAILABLE;
                    break;
                default:
                    return null;
            }

            return msg;
        }

        /// <summary>
        /// A non-JSON body becomes an object holding only the reason phrase as message. A missing
        /// or non-boolean ok is filled from the HTTP status, so callers can always cast ok and
        /// httpStatus. Network failures and timeouts still throw.
        /// </summary>
        async Task<JObject> Call(HttpMethod method, string path, Dictionary<string, string> body)
        {
            using (var request = new HttpRequestMessage(method, baseUrl + path))
            {
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                using (var answer = await lzHttp.SendAsync(request))
                {
                    var text = await answer.Content.ReadAsStringAsync();

                    JObject json = null;
                    try
                    {
                        json = JObject.Parse(text);
                    }
                    catch (Exception EX)
                    {

                    }

                    if (json == null)
                    {
                        json = new JObject();
                        json["message"] = answer.ReasonPhrase ?? "";
                    }

                    // A body that carries its own boolean ok keeps it, so a 200 reply with ok
                    // false still counts as a failure.
                    if (json["ok"] == null || json["ok"].Type != JTokenType.Boolean)
                        json["ok"] = answer.IsSuccessStatusCode;

                    json["httpStatus"] = (int)answer.StatusCode;
                    return json;
                }
            }
        }
    }
}
