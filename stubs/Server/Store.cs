// Stand-in for the ISP's back end: its state (users, services, vouchers, promotions, polls, notifications), started from seed.json.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

public class Seed
{
    public string Isp = "";
    public int LatestVersion;
    public int MinimumVersion;
    public string InquiryToken = "";
    public Service NewUserService = new();
    public List<User> Users = new();
    public List<VoucherCategory> VoucherCategories = new();
    public List<PromotionCategory> PromotionCategories = new();
    public List<PromotionCategory> QuickPromotions = new();
    public List<Poll> Polls = new();
    public List<Note> Notifications = new();
    public List<Area> Coverage = new();
}

public class User
{
    public long Username;
    public string Password = "";
    public string Type = "real";
    public string First = "", Last = "";
    public string NationalId = "", BirthCertificateNumber = "", FatherName = "", BirthPlace = "", Gender = "Male";
    public DateTime BirthDate;
    public string RegisterNo = "", Ceo = "", ConnectionName = "", ConnectionTell = "", EconomicNo = "";
    public string OwnerFirst = "", OwnerLast = "", OwnerId = "";
    public List<string> Mobiles = new(), ContactTells = new(), Emails = new();
    public string Address = "", PostalCode = "", Account = "", ServiceTell = "";
    public bool SmsAlert;
    public int Stars, Sit, Concurrent = 1;
    public string SitDescription = "";
    public bool Online;
    public string Ip = "";
    public long Balance;
    public Service Service = new();
    public List<Transaction> Transactions = new();
    public List<UsageDay> Usage = new();
    public Dictionary<string, string> Port;
    public bool DocumentsAllowed = true;
    public Dictionary<string, string> DocumentStatus = new();
    public List<string> Events = new();

    [JsonIgnore] public double? LastLat, LastLng;
    [JsonIgnore] public List<Guid> Tokens = new();
    [JsonIgnore] public List<Guid> Ended = new();
    [JsonIgnore] public List<string> EndedFor = new();
    [JsonIgnore] public byte[] Photo;
    [JsonIgnore] public string PhotoId;
    [JsonIgnore] public Dictionary<int, byte[]> Documents = new();
    [JsonIgnore] public List<object> Feedbacks = new();
    [JsonIgnore] public List<PollAnswerIn> PollAnswers = new();
    [JsonIgnore] public List<ReadNote> ReadNotifications = new();
    [JsonIgnore] public List<string> Delivered = new();
    [JsonIgnore] public List<string> UsedVouchers = new();
    [JsonIgnore] public List<object> SmsSent = new();

    public string FullName => (First + " " + Last).Trim();
    public string PasswordHash => Crypto.Md5Hex(Crypto.Md5Hex(Password));
}

public class Service
{
    public string Name = "";
    public long TotalMb, RemainMb;
    public int DurationDays;
    public double ExpiresInDays;
    public bool Stepy;
    public FireCrackerSeed FireCracker;
    [JsonIgnore] public DateTime Expiration;
}

public class FireCrackerSeed
{
    public long TrafficMb, UsedMb;
    public double StartedDaysAgo, EndsInDays;
    [JsonIgnore] public DateTime Start, End;
}

public class Transaction
{
    public string Id = "";
    public long Amount;
    public string Kind = "", Table = "", TableId = "", Text = "", Admin = "", Desc = "";
    public double DaysAgo;
    [JsonIgnore] public DateTime Time;
}

public class UsageDay
{
    public int DaysAgo;
    public long DownloadMb, UploadMb, Minutes;
    [JsonIgnore] public DateTime Date;
}

public class VoucherCategory
{
    public string Name = "";
    public List<VoucherSeed> Vouchers = new();
}

public class VoucherSeed
{
    public string Code = "", Description = "", Kind = "credit";
    public long Amount;
    public bool Listed = true;
    public List<long> Users = new();
}

public class PromotionCategory
{
    public string Name = "", Category = "";
    public int Order;
    public List<PromotionSeed> Promotions = new();
}

public class PromotionSeed
{
    public string Id = "", Desc = "", Info = "", Image = "";
    public long Price;
}

public class Poll
{
    public long Id;
    public string Name = "", Header = "", Description = "";
    public List<long> Users = new();
    public List<PollQuestion> Questions = new();
}

public class PollQuestion
{
    public long Id;
    public Guid UniqId;
    public bool IsStar;
    public string Question = "";
    public List<string> Answers = new();
}

public class Note
{
    public long Id;
    public string Type = "Text", Title = "", Content = "", Link = "", PhotoBase64 = "";
    public List<long> Users = new();
}

public class Area
{
    public string Name = "";
    public bool Available;
    public List<string> TellPrefixes = new(), PostalPrefixes = new();
    public double Lat, Lng, RadiusKm;
}

public class ReadNote
{
    public long id;
    public bool opened;
    public string device = "";
    public DateTime at;
}

public class PollAnswerIn
{
    public string Answer = "", Description = "";
    public long PollId;
    public Guid QuestionUniqId;
    public bool isStar;
    public int Stars;
}

public static class Store
{
    public static readonly object Gate = new();
    public static Seed Data = new();
    public static readonly Dictionary<Guid, User> Tokens = new();
    static string seedPath;

    public static readonly JsonSerializerOptions Out = new()
    {
        IncludeFields = true,
        PropertyNamingPolicy = null,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    public static readonly JsonSerializerOptions In = new()
    {
        IncludeFields = true,
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        Converters = { new MsDateConverter() },
    };

    public static void Load(string path)
    {
        seedPath = path;
        Reset();
    }

    public static void Reset()
    {
        lock (Gate)
        {
            Data = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), In) ?? new Seed();
            Tokens.Clear();
            var now = DateTime.Now;
            foreach (var u in Data.Users)
            {
                Prepare(u.Service, now);
                foreach (var t in u.Transactions) t.Time = now.AddDays(-t.DaysAgo);
                foreach (var d in u.Usage) d.Date = DateTime.Today.AddDays(-d.DaysAgo);
            }
        }
    }

    public static void Prepare(Service s, DateTime now)
    {
        s.Expiration = DateTime.Today.AddDays(s.ExpiresInDays).AddHours(23).AddMinutes(59);
        if (s.FireCracker != null)
        {
            s.FireCracker.Start = now.AddDays(-s.FireCracker.StartedDaysAgo);
            s.FireCracker.End = now.AddDays(s.FireCracker.EndsInDays);
        }
    }

    public static User ByToken(string t)
    {
        if (Guid.TryParse(t, out var g) && Tokens.TryGetValue(g, out var u)) return u;
        return null;
    }

    public static User ByName(string name)
    {
        return long.TryParse(Digits(name), out var n) ? Data.Users.FirstOrDefault(u => u.Username == n) : null;
    }

    public static Guid Issue(User u)
    {
        var g = Guid.NewGuid();
        Tokens[g] = u;
        u.Tokens.Add(g);
        return g;
    }

    public static string Digits(string s)
    {
        if (s == null) return "";
        var b = new StringBuilder(s.Length);
        foreach (var c in s.Trim())
        {
            if (c >= '\u06F0' && c <= '\u06F9') b.Append((char)('0' + c - '\u06F0'));
            else if (c >= '\u0660' && c <= '\u0669') b.Append((char)('0' + c - '\u0660'));
            else b.Append(c);
        }
        return b.ToString();
    }

    public static string Persian(DateTime d, bool time = false)
    {
        if (d.Year < 700) return "";
        var pc = new PersianCalendar();
        var s = $"{pc.GetYear(d):0000}/{pc.GetMonth(d):00}/{pc.GetDayOfMonth(d):00}";
        return time ? s + d.ToString(" HH:mm", CultureInfo.InvariantCulture) : s;
    }

    public static string Rial(long v) => v.ToString("N0", CultureInfo.InvariantCulture) + " ریال";
}

public static class Crypto
{
    static byte[] Utf8(string s) => Encoding.UTF8.GetBytes(s ?? "");

    public static string Md5Hex(string s) => Convert.ToHexString(MD5.HashData(Utf8(s)));

    public static byte[] Encrypt(string plain, string pass)
    {
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Utf8(pass));
        return aes.EncryptCbc(Utf8(plain), MD5.HashData(Utf8(pass)), PaddingMode.PKCS7);
    }

    public static string Decrypt(string hex, string pass)
    {
        try
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Utf8(pass));
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromHexString(hex), MD5.HashData(Utf8(pass)), PaddingMode.PKCS7));
        }
        catch
        {
            return null;
        }
    }

    public static byte[] Bytes(string s)
    {
        s = (s ?? "").Trim().Trim('"');
        try { return Convert.FromHexString(s); } catch { }
        try { return Convert.FromBase64String(s); } catch { }
        return null;
    }

    public static string ImageType(byte[] b)
    {
        if (b == null || b.Length < 4) return null;
        if (b[0] == 0xFF && b[1] == 0xD8) return "image/jpeg";
        if (b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return "image/png";
        return null;
    }
}

public class MsDateConverter : JsonConverter<DateTime>
{
    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var s = reader.GetString() ?? "";
        if (s.StartsWith("/Date(") && s.EndsWith(")/"))
        {
            var body = s[6..^2];
            var cut = body.IndexOfAny(new[] { '+', '-' }, 1);
            var ms = long.Parse(cut < 0 ? body : body[..cut], CultureInfo.InvariantCulture);
            var d = DateTime.UnixEpoch.AddMilliseconds(ms);
            if (cut < 0) return DateTime.SpecifyKind(d, DateTimeKind.Utc).ToLocalTime();
            var z = body[cut..];
            var off = new TimeSpan(int.Parse(z[1..3], CultureInfo.InvariantCulture), int.Parse(z[3..5], CultureInfo.InvariantCulture), 0);
            if (z[0] == '-') off = -off;
            var ticks = Math.Clamp(d.Ticks + off.Ticks, DateTime.MinValue.Ticks, DateTime.MaxValue.Ticks);
            return new DateTime(ticks, DateTimeKind.Unspecified);
        }
        return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToString("O", CultureInfo.InvariantCulture));
    }
}
