// Stand-in for the LiveZilla chat server: visitors' and operators' sides of a support chat, relayed in memory.
// Parameters are read from the query string, a form body (curl -d a=b) or a JSON object body.
// Visitor:  POST /livezilla/visitor/start   name, username, email, question, group, visitor (the cookie of an earlier chat)
//           GET  /livezilla/visitor/events  chat, visitor, after (the last event id seen)
//           POST /livezilla/visitor/send    chat, visitor, text
//           POST /livezilla/visitor/leave   chat, visitor
// Operator: POST /livezilla/operator/status    operator, status (online | busy | offline)
//           GET  /livezilla/operator/chats     state (optional: waiting | active | ended | missed)
//           POST /livezilla/operator/accept    operator, chat
//           POST /livezilla/operator/send      operator, chat, text
//           POST /livezilla/operator/end       operator, chat
//           GET  /livezilla/operator/messages  chat, after (every event, the visitor's messages too)
// Visitor events: waiting, busy (operators online but all busy), unavailable (no operator online),
// accepted (name = operator), message (from the operator), ended.
using System.Text.Encodings.Web;
using System.Text.Json;

public static class ChatServer
{
    class ChatEvent
    {
        public long Id;
        public string Type, From, Name, Text;
        public DateTime Time;
    }

    class Chat
    {
        public string Id, Visitor, Name, Username, Email, Question, Group, State, Operator;
        public DateTime Created;
        public List<ChatEvent> Events = new();

        public void Add(string type, string from, string name, string text) =>
            Events.Add(new ChatEvent { Id = Events.Count + 1, Type = type, From = from, Name = name ?? "", Text = text ?? "", Time = DateTime.UtcNow });

        public bool Open => State == "waiting" || State == "active";
    }

    class Hub
    {
        public readonly object Gate = new();
        public readonly Dictionary<string, Chat> Chats = new();
        public readonly Dictionary<string, string> Operators = new(StringComparer.OrdinalIgnoreCase);
        public long NextChat = 1;

        public bool Any(string status) => Operators.Values.Any(s => s == status);
    }

    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static void Map(WebApplication app)
    {
        // Every chat and operator status lives in this in-memory Hub, which is created on each Map
        // call, so all of it is gone when the process stops, while LiveZilla keeps chats in its
        // database.
        var hub = new Hub();
        var lz = app.MapGroup("/livezilla");

        lz.MapPost("/visitor/start", async (HttpRequest req) =>
        {
            var p = await Input(req);
            var name = Get(p, "name");
            var username = Get(p, "username");
            if (name == "" && username == "") return Fail(400, "name or username required");
            if (name == "") name = username;

            lock (hub.Gate)
            {
                var visitor = Get(p, "visitor");
                if (visitor == "") visitor = Guid.NewGuid().ToString("N");
                var chat = new Chat
                {
                    Id = (hub.NextChat++).ToString(), Visitor = visitor, Name = name, Username = username,
                    Email = Get(p, "email"), Question = Get(p, "question"), Group = Get(p, "group"),
                    State = "waiting", Created = DateTime.UtcNow
                };
                if (hub.Any("online")) chat.Add("waiting", "system", "", "");
                else if (hub.Any("busy")) chat.Add("busy", "system", "", "");
                else
                {
                    chat.State = "missed";
                    chat.Add("unavailable", "system", "", "");
                }
                if (chat.Question != "") chat.Add("message", "visitor", name, chat.Question);
                hub.Chats[chat.Id] = chat;
                return Ok(new { ok = true, chat = chat.Id, visitor, state = chat.State });
            }
        });

        lz.MapGet("/visitor/events", async (HttpRequest req) =>
        {
            var p = await Input(req);
            lock (hub.Gate)
            {
                var chat = Find(hub, p, true);
                if (chat == null) return Fail(404, "unknown chat");
                long.TryParse(Get(p, "after"), out var after);
                var events = chat.Events.Where(e => e.Id > after && e.From != "visitor").Select(Shape).ToList();
                return Ok(new { ok = true, chat = chat.Id, state = chat.State, @operator = chat.Operator ?? "", last = chat.Events.Count, events });
            }
        });

        lz.MapPost("/visitor/send", async (HttpRequest req) =>
        {
            var p = await Input(req);
            var text = Get(p, "text");
            lock (hub.Gate)
            {
                var chat = Find(hub, p, true);
                if (chat == null) return Fail(404, "unknown chat");
                if (!chat.Open) return Fail(409, "chat is closed");
                if (text == "") return Fail(400, "text required");
                chat.Add("message", "visitor", chat.Name, text);
                return Ok(new { ok = true, id = chat.Events.Count });
            }
        });

        lz.MapPost("/visitor/leave", async (HttpRequest req) =>
        {
            var p = await Input(req);
            lock (hub.Gate)
            {
                var chat = Find(hub, p, true);
                if (chat == null) return Fail(404, "unknown chat");
                if (chat.Open)
                {
                    chat.State = "ended";
                    chat.Add("left", "visitor", chat.Name, "");
                }
                return Ok(new { ok = true, state = chat.State });
            }
        });

        lz.MapPost("/operator/status", async (HttpRequest req) =>
        {
            var p = await Input(req);
            var op = Get(p, "operator");
            var status = Get(p, "status").ToLowerInvariant();
            if (op == "") return Fail(400, "operator required");
            if (status != "online" && status != "busy" && status != "offline") return Fail(400, "status must be online, busy or offline");
            lock (hub.Gate)
            {
                hub.Operators[op] = status;
                if (!hub.Any("online") && !hub.Any("busy"))
                {
                    foreach (var chat in hub.Chats.Values.Where(c => c.State == "waiting"))
                    {
                        chat.State = "missed";
                        chat.Add("unavailable", "system", "", "");
                    }
                }
                return Ok(new { ok = true, operators = hub.Operators.ToDictionary(o => o.Key, o => o.Value) });
            }
        });

        lz.MapGet("/operator/chats", async (HttpRequest req) =>
        {
            var p = await Input(req);
            var state = Get(p, "state");
            lock (hub.Gate)
            {
                var list = hub.Chats.Values.Where(c => state == "" || c.State == state).OrderBy(c => c.Created)
                    .Select(c => new { chat = c.Id, name = c.Name, username = c.Username, email = c.Email, question = c.Question, group = c.Group, state = c.State, @operator = c.Operator ?? "", created = c.Created, last = c.Events.Count })
                    .ToList();
                return Ok(new { ok = true, chats = list });
            }
        });

        lz.MapPost("/operator/accept", async (HttpRequest req) =>
        {
            var p = await Input(req);
            var op = Get(p, "operator");
            lock (hub.Gate)
            {
                if (op == "" || !hub.Operators.TryGetValue(op, out var status) || status == "offline") return Fail(409, "operator is offline");
                var chat = Find(hub, p, false);
                if (chat == null) return Fail(404, "unknown chat");
                if (chat.State != "waiting") return Fail(409, "chat is not waiting");
                chat.State = "active";
                chat.Operator = op;
                chat.Add("accepted", "operator", op, "");
                return Ok(new { ok = true, chat = chat.Id, name = chat.Name, username = chat.Username });
            }
        });

        lz.MapPost("/operator/send", async (HttpRequest req) =>
        {
            var p = await Input(req);
            var op = Get(p, "operator");
            var text = Get(p, "text");
            lock (hub.Gate)
            {
                var chat = Find(hub, p, false);
                if (chat == null) return Fail(404, "unknown chat");
                if (chat.State != "active") return Fail(409, "chat is not active");
                if (!string.Equals(chat.Operator, op, StringComparison.OrdinalIgnoreCase)) return Fail(403, "chat belongs to another operator");
                if (text == "") return Fail(400, "text required");
                chat.Add("message", "operator", chat.Operator, text);
                return Ok(new { ok = true, id = chat.Events.Count });
            }
        });

        lz.MapPost("/operator/end", async (HttpRequest req) =>
        {
            var p = await Input(req);
            var op = Get(p, "operator");
            lock (hub.Gate)
            {
                var chat = Find(hub, p, false);
                if (chat == null) return Fail(404, "unknown chat");
                if (!chat.Open) return Fail(409, "chat is closed");
                if (chat.Operator != null && !string.Equals(chat.Operator, op, StringComparison.OrdinalIgnoreCase)) return Fail(403, "chat belongs to another operator");
                chat.State = "ended";
                chat.Add("ended", "operator", chat.Operator ?? op, "");
                return Ok(new { ok = true, state = chat.State });
            }
        });

        lz.MapGet("/operator/messages", async (HttpRequest req) =>
        {
            var p = await Input(req);
            lock (hub.Gate)
            {
                var chat = Find(hub, p, false);
                if (chat == null) return Fail(404, "unknown chat");
                long.TryParse(Get(p, "after"), out var after);
                var events = chat.Events.Where(e => e.Id > after).Select(Shape).ToList();
                return Ok(new { ok = true, chat = chat.Id, name = chat.Name, username = chat.Username, state = chat.State, @operator = chat.Operator ?? "", last = chat.Events.Count, events });
            }
        });
    }

    static Chat Find(Hub hub, Dictionary<string, string> p, bool visitor)
    {
        if (!hub.Chats.TryGetValue(Get(p, "chat"), out var chat)) return null;
        if (visitor && chat.Visitor != Get(p, "visitor")) return null;
        return chat;
    }

    static object Shape(ChatEvent e) => new { id = e.Id, type = e.Type, from = e.From, name = e.Name, text = e.Text, time = e.Time };

    static IResult Ok(object body) => Results.Json(body, Json);

    static IResult Fail(int status, string message) => Results.Json(new { ok = false, message }, Json, statusCode: status);

    static string Get(Dictionary<string, string> p, string key) => p.TryGetValue(key, out var v) && v != null ? v.Trim() : "";

    static async Task<Dictionary<string, string>> Input(HttpRequest req)
    {
        var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var q in req.Query) p[q.Key] = q.Value.ToString();
        try
        {
            if (req.HasFormContentType)
            {
                foreach (var f in await req.ReadFormAsync()) p[f.Key] = f.Value.ToString();
            }
            else if (HttpMethods.IsPost(req.Method))
            {
                using var doc = await JsonDocument.ParseAsync(req.Body);
                if (doc.RootElement.ValueKind == JsonValueKind.Object)
                    foreach (var f in doc.RootElement.EnumerateObject())
                        p[f.Name] = f.Value.ValueKind == JsonValueKind.String ? f.Value.GetString() : f.Value.ToString();
            }
        }
        catch (JsonException)
        {
        }
        return p;
    }
}
