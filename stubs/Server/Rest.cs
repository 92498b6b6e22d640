// Stand-in for the ISP's back end: the functions of MyDalteniaRest.svc and AppRest.svc that the app and its service call.
using System.Globalization;
using System.Text.Json;

public static class Rest
{
    const string ExpiredMsg = "نشست شما منقضی شده است. لطفا مجددا وارد شوید.";

    static IResult J(object o) => Results.Json(o, Store.Out);

    static IResult LogedOut() => J(new { ok = false, Result = false, LogedOut = true, New = false, Message = ExpiredMsg, EventDate = DateTime.Now });

    static IResult Fail(string msg) => J(new { ok = false, Result = false, LogedOut = false, Message = msg, EventDate = DateTime.Now });

    static IResult Ok(string msg) => J(new { ok = true, Result = true, LogedOut = false, Message = msg, EventDate = DateTime.Now });

    static string Q(HttpContext c, string key) => c.Request.Query[key].ToString();

    static string Ip(HttpContext c) => c.Connection.RemoteIpAddress?.MapToIPv4().ToString() ?? "";

    static string Host(HttpContext c) => c.Request.Scheme + "://" + c.Request.Host;

    static async Task<string> Body(HttpContext c)
    {
        using var r = new StreamReader(c.Request.Body);
        return await r.ReadToEndAsync();
    }

    static T Parse<T>(string json) where T : class
    {
        try { return JsonSerializer.Deserialize<T>(json, Store.In); } catch { return null; }
    }

    // A JSON string, possibly holding another JSON string (the app serializes some texts twice).
    static string Text(string json)
    {
        var s = Parse<string>(json) ?? json;
        if (s.Length > 1 && s.StartsWith('"') && s.EndsWith('"')) s = Parse<string>(s) ?? s.Trim('"');
        return s;
    }

    // Runs a function of a signed-in user under the store's lock.
    static IResult Auth(HttpContext c, Func<User, IResult> f)
    {
        lock (Store.Gate)
        {
            var u = Store.ByToken(Q(c, "T"));
            return u == null || Ended(u, c) ? LogedOut() : f(u);
        }
    }

    // Whether the function refuses the request's token as a session that ended (see /debug/expire); once one
    // has, GetInfo refuses it too.
    static bool Ended(User u, HttpContext c)
    {
        if (!u.Ended.Contains(Guid.Parse(Q(c, "T"))) || !c.Request.Path.Value.Split('/').Any(u.EndedFor.Contains)) return false;
        u.EndedFor.Add("GetInfo");
        return true;
    }

    public static void Map(WebApplication app, string root)
    {
        var g = app.MapGroup(root);

        g.MapPost("/Authenticate", async (HttpContext c) => { return await Authenticate(c); });
        g.MapGet("/GetInfo", GetInfo);
        g.MapGet("/GetServiceStatus", (HttpContext c) => Auth(c, u => ServiceStatus(u, c)));
        g.MapGet("/LoadPhoto", (HttpContext c) => Auth(c, u => u.Photo == null
            ? Fail("NotExist")
            : Ok(Host(c) + "/files/photo/" + u.PhotoId)));
        g.MapPost("/UploadPhoto", async (HttpContext c) => { var b = await Body(c); return Auth(c, u => UploadPhoto(u, b)); });
        g.MapGet("/GetQuickPromotion", (HttpContext c) => Auth(c, u => QuickPromotions(c)));
        g.MapGet("/GetPromotionsCategory", (HttpContext c) => Auth(c, u => J(new
        {
            ok = true, LogedOut = false, Message = "", EventDate = DateTime.Now,
            Promotions = Store.Data.PromotionCategories.OrderBy(p => p.Order).Select(Category).ToList(),
        })));
        g.MapGet("/GetPromotionInfo/{id?}", (HttpContext c, string id) => Auth(c, u => PromotionInfo(id)));
        g.MapGet("/GetVouchersWithCategory", (HttpContext c) => Auth(c, Vouchers));
        g.MapGet("/EnableVouchers/{code?}", (HttpContext c, string code) => Auth(c, u => UseVoucher(u, code)));
        g.MapGet("/ApplyVouchers/{code?}", (HttpContext c, string code) => Auth(c, u => UseVoucher(u, code)));
        g.MapGet("/Inquiry", Inquiry);
        g.MapGet("/SendPass/{value?}", (HttpContext c, string value) => SendPass(c, value));
        g.MapPost("/UserRegister", async (HttpContext c) => { return await Register(c); });
        g.MapGet("/GetUserDetails", (HttpContext c) => Auth(c, Details));
        g.MapPost("/UpdateUserInfo", async (HttpContext c) => { var b = await Body(c); return Auth(c, u => UpdateDetails(u, b)); });
        g.MapPost("/GetDocuments", (HttpContext c) => Auth(c, u => Documents(u)));
        g.MapGet("/DocumentsIsUploaded", DocumentsIsUploaded);
        g.MapPost("/UploadDocument", async (HttpContext c) => { return await UploadDocument(c); });
        g.MapGet("/GetPortStatus", (HttpContext c) => Auth(c, PortStatus));
        g.MapGet("/GetIsp", () => J(Store.Data.Isp));
        g.MapPost("/SendFeedback", async (HttpContext c) => { var b = await Body(c); return Auth(c, u => Feedback(u, b)); });
        g.MapGet("/GetPolls", (HttpContext c) => Auth(c, Polls));
        g.MapPost("/AnswerPolls", async (HttpContext c) => { var b = await Body(c); return Auth(c, u => AnswerPolls(u, b)); });
        g.MapGet("/GetUsageByDay", (HttpContext c) => Auth(c, u =>
        {
            int.TryParse(Q(c, "d"), out var d);
            var from = DateTime.Today.AddDays(1 - Math.Max(d, 1));
            return Usage(u, from, DateTime.Today);
        }));
        g.MapGet("/GetUsageTick", (HttpContext c) => Auth(c, u =>
        {
            if (!long.TryParse(Q(c, "fd"), out var fd) || !long.TryParse(Q(c, "td"), out var td)
                || fd < DateTime.MinValue.Ticks || td > DateTime.MaxValue.Ticks || fd > td)
                return Fail("بازه زمانی وارد شده معتبر نیست.");
            return Usage(u, new DateTime(fd).Date, new DateTime(td).Date);
        }));
        g.MapGet("/GetTransaction", (HttpContext c) => Auth(c, Transactions));
        g.MapGet("/PopnotificationV2", (HttpContext c) => Auth(c, u => PopNotification(u, c)));
        g.MapGet("/MakeReadNotificationV2", (HttpContext c) => Auth(c, u =>
        {
            long.TryParse(Q(c, "id"), out var id);
            if (!Store.Data.Notifications.Any(n => n.Id == id && For(n, u))) return Fail("اعلان مورد نظر یافت نشد.");
            u.ReadNotifications.Add(new ReadNote
            {
                id = id,
                opened = string.Equals(Q(c, "opened"), "true", StringComparison.OrdinalIgnoreCase),
                device = Q(c, "D"),
                at = DateTime.Now,
            });
            return Ok("");
        }));
        g.MapGet("/GetLastEvent", (HttpContext c) => Auth(c, u => u.Events.Count == 0 ? Fail("") : Ok(u.Events[^1])));
    }

    public static void MapFiles(WebApplication app)
    {
        app.MapGet("/files/photo/{id}", (string id) =>
        {
            lock (Store.Gate)
            {
                var u = Store.Data.Users.FirstOrDefault(x => x.PhotoId == id);
                return u == null ? Results.NotFound() : Results.Bytes(u.Photo, Crypto.ImageType(u.Photo) ?? "application/octet-stream");
            }
        });
        app.MapGet("/files/notification/{id}", (long id) =>
        {
            lock (Store.Gate)
            {
                var n = Store.Data.Notifications.FirstOrDefault(x => x.Id == id);
                var b = n == null ? null : Crypto.Bytes(n.PhotoBase64);
                return b == null ? Results.NotFound() : Results.Bytes(b, Crypto.ImageType(b) ?? "application/octet-stream");
            }
        });
    }

    public static void MapDebug(WebApplication app)
    {
        app.MapGet("/debug/user/{username}", (HttpContext c, string username) =>
        {
            lock (Store.Gate)
            {
                var u = Store.ByName(username);
                return u == null ? Results.NotFound() : J(DebugState(u, c));
            }
        });
        app.MapGet("/debug/versions", () => J(new { latestVersion = Store.Data.LatestVersion, minimumVersion = Store.Data.MinimumVersion }));
        app.MapPost("/debug/versions", (HttpContext c) =>
        {
            lock (Store.Gate)
            {
                if (int.TryParse(Q(c, "latest"), out var l)) Store.Data.LatestVersion = l;
                if (int.TryParse(Q(c, "minimum"), out var m)) Store.Data.MinimumVersion = m;
                return J(new { latestVersion = Store.Data.LatestVersion, minimumVersion = Store.Data.MinimumVersion });
            }
        });
        // Ends the user's current sessions for the function ?on= alone: a session that the back end ends while the
        // app is using it, met by one request only.
        app.MapPost("/debug/expire/{username}", (HttpContext c, string username) =>
        {
            lock (Store.Gate)
            {
                var u = Store.ByName(username);
                if (u == null) return Results.NotFound();
                u.Ended = u.Tokens.ToList();
                u.EndedFor = new List<string> { Q(c, "on") };
                return J(new { ok = true });
            }
        });
        app.MapPost("/debug/reset", () => { Store.Reset(); return J(new { ok = true }); });
    }

    static object DebugState(User u, HttpContext c) => new
    {
        username = u.Username,
        fullName = u.FullName,
        password = u.Password,
        balance = u.Balance,
        lastLat = u.LastLat,
        lastLng = u.LastLng,
        tokens = u.Tokens.Count,
        service = new { u.Service.Name, u.Service.TotalMb, u.Service.RemainMb, u.Service.Expiration },
        photos = u.Photo == null ? new object[0] : new object[] { new { id = u.PhotoId, url = Host(c) + "/files/photo/" + u.PhotoId, size = u.Photo.Length } },
        feedbacks = u.Feedbacks,
        pollAnswers = u.PollAnswers,
        readNotifications = u.ReadNotifications,
        deliveredNotifications = u.Delivered,
        documents = Enumerable.Range(0, 3).Select(i => new { type = i, name = DocNames[i], size = u.Documents.TryGetValue(i, out var d) ? d.Length : 0, status = DocStatus(u, i).ToString() }),
        usedVouchers = u.UsedVouchers,
        smsSent = u.SmsSent,
        events = u.Events,
        transactions = u.Transactions.Select(t => new { t.Id, t.Amount, t.Text, t.Time }),
        details = new { u.First, u.Last, u.Type, u.Mobiles, u.ContactTells, u.Emails, u.Address, u.PostalCode, u.Account, u.FatherName, u.BirthPlace, u.BirthDate, u.NationalId, u.BirthCertificateNumber, u.SmsAlert, u.ServiceTell, u.ConnectionName, u.EconomicNo, u.ConnectionTell, u.Ceo, u.RegisterNo },
    };

    // ---- sign-in ----

    public class LoginIn
    {
        public long Username;
        public string Password = "", Version = "", Phone = "", OSVersion = "", Key = "", Language = "";
        public double Lat, Lng;
    }

    static object UserInfo(User u, Guid token, HttpContext c, string message = "", bool newVersion = false) => new
    {
        FullName = u.FullName,
        LogedIn = true,
        Relogin = false,
        ndpasswordHash = Crypto.Md5Hex("nd" + u.PasswordHash),
        NewVersion = newVersion,
        LatestVersion = Store.Data.LatestVersion.ToString(),
        ForceUpdate = false,
        Sit = u.Sit,
        SitDescription = u.SitDescription,
        Stars = u.Stars,
        Online = u.Online,
        ServiceName = u.Service.Name,
        IPAddress = u.Online ? u.Ip : "",
        RequestIP = Ip(c),
        Money = u.Balance,
        Token = token,
        Message = message,
        EventDate = DateTime.Now,
    };

    static IResult NotLoggedIn(string msg, bool relogin = false, bool forceUpdate = false) => J(new
    {
        LogedIn = false,
        Relogin = relogin,
        ForceUpdate = forceUpdate,
        NewVersion = forceUpdate,
        LatestVersion = Store.Data.LatestVersion.ToString(),
        Token = Guid.Empty,
        Message = msg,
        EventDate = DateTime.Now,
    });

    static async Task<IResult> Authenticate(HttpContext c)
    {
        var input = Parse<LoginIn>(await Body(c));
        IResult res;
        lock (Store.Gate)
        {
            if (input == null) res = NotLoggedIn("اطلاعات ورود نامعتبر است.");
            else
            {
                int.TryParse(Store.Digits(input.Version), out var version);
                var u = Store.Data.Users.FirstOrDefault(x => x.Username == input.Username);
                if (version < Store.Data.MinimumVersion)
                    res = NotLoggedIn("نسخه نرم افزار شما قدیمی است و دیگر پشتیبانی نمی شود. لطفا نرم افزار را بروزرسانی نمایید.", forceUpdate: true);
                else if (u == null || !string.Equals(input.Password, u.PasswordHash, StringComparison.OrdinalIgnoreCase))
                    res = NotLoggedIn("نام کاربری یا کلمه عبور اشتباه است.");
                else if (Crypto.Decrypt(input.Key, u.PasswordHash) != Crypto.Md5Hex(u.PasswordHash + u.Username))
                    res = NotLoggedIn("کلید ورود معتبر نیست. لطفا نرم افزار را بروزرسانی نمایید یا مجددا وارد شوید.");
                else
                {
                    SetLocation(u, input.Lat, input.Lng);
                    var token = Store.Issue(u);
                    res = J(UserInfo(u, token, c, newVersion: version < Store.Data.LatestVersion));
                }
            }
        }
        return res;
    }

    static void SetLocation(User u, double lat, double lng)
    {
        if (double.IsFinite(lat) && double.IsFinite(lng))
        {
            u.LastLat = lat;
            u.LastLng = lng;
        }
    }

    static IResult GetInfo(HttpContext c)
    {
        lock (Store.Gate)
        {
            var u = Store.ByToken(Q(c, "T"));
            if (u == null || Ended(u, c)) return NotLoggedIn(ExpiredMsg, relogin: true);
            if (double.TryParse(Q(c, "Lat"), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(Q(c, "Lng"), NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                SetLocation(u, lat, lng);
            return J(UserInfo(u, Guid.Parse(Q(c, "T")), c));
        }
    }

    // ---- service ----

    static IResult ServiceStatus(User u, HttpContext c)
    {
        var s = u.Service;
        var now = DateTime.Now;
        var ended = s.Expiration <= now || s.RemainMb <= 0;
        var days = Math.Max(0, (s.Expiration.Date - DateTime.Today).Days);
        var remainDate = s.Expiration <= now ? "پایان یافته" : days == 0 ? Math.Ceiling((s.Expiration - now).TotalHours) + " ساعت دیگر" : Store.Persian(s.Expiration);
        var fc = s.FireCracker;
        var usingFc = fc != null && fc.End > now && fc.UsedMb < fc.TrafficMb;
        return J(new
        {
            End = ended,
            Total = Math.Max(s.TotalMb, 1),
            Remain = Math.Max(s.RemainMb, 0),
            Duration = s.DurationDays,
            RemainDay = (long)days,
            ExpirationDate = s.Expiration,
            Stepy = s.Stepy,
            ok = true,
            UsingFireCracker = usingFc,
            Online = u.Online,
            LogedOut = false,
            ServiceName = s.Name,
            RemainDate = remainDate,
            IPAddress = u.Online ? u.Ip : "",
            RequestIP = Ip(c),
            FireCracker = fc == null ? new { StartDate = DateTime.MinValue, EndDate = DateTime.MinValue, Traffic = 0L, Used = 0L, RemainDate = "" }
                : new { StartDate = fc.Start, EndDate = fc.End, Traffic = fc.TrafficMb, Used = fc.UsedMb, RemainDate = Math.Max(0, (fc.End.Date - DateTime.Today).Days) + " روز دیگر" },
            Message = "",
            EventDate = now,
        });
    }

    static IResult UploadPhoto(User u, string body)
    {
        var bytes = Crypto.Bytes(Text(body));
        if (Crypto.ImageType(bytes) == null) return Fail("تصویر ارسال شده معتبر نیست.");
        u.Photo = bytes;
        u.PhotoId = Guid.NewGuid().ToString("N");
        return Ok("تصویر پروفایل شما با موفقیت ذخیره شد.");
    }

    // ---- promotions and vouchers ----

    static object Category(PromotionCategory p) => new
    {
        Name = p.Name,
        Category = p.Category,
        order = p.Order,
        Promotions = p.Promotions.Select(x => new { PromID = x.Id, ImageSrc = x.Image, Desc = x.Desc, Price = x.Price, ImageSrcAlt = x.Image }).ToList(),
    };

    static IResult QuickPromotions(HttpContext c)
    {
        var time = string.Equals(Q(c, "etm"), "true", StringComparison.OrdinalIgnoreCase);
        var traffic = string.Equals(Q(c, "etf"), "true", StringComparison.OrdinalIgnoreCase);
        var list = Store.Data.QuickPromotions
            .Where(p => (p.Category == "time" && time) || (p.Category == "traffic" && traffic))
            .OrderBy(p => p.Order).Select(Category).ToList();
        return J(new { ok = true, LogedOut = false, Message = "", EventDate = DateTime.Now, Promotions = list });
    }

    static IResult PromotionInfo(string id)
    {
        var p = Store.Data.PromotionCategories.Concat(Store.Data.QuickPromotions).SelectMany(x => x.Promotions).FirstOrDefault(x => x.Id == id);
        return p == null
            ? J(new { ok = false, LogedOut = false, Info = "", Message = "بسته مورد نظر یافت نشد." })
            : J(new { ok = true, LogedOut = false, Info = p.Info, Message = "" });
    }

    static bool Offered(VoucherSeed v, User u) => v.Users.Count == 0 || v.Users.Contains(u.Username);

    static IResult Vouchers(User u) => J(new
    {
        ok = true,
        LogedOut = false,
        Message = "",
        Vouchers = Store.Data.VoucherCategories.Select(cat => new
        {
            Name = cat.Name,
            Vouchers = cat.Vouchers.Where(v => v.Listed && Offered(v, u) && !u.UsedVouchers.Contains(v.Code))
                .Select(v => new { Code = v.Code, Description = v.Description, HiddenCode = v.Code.Length > 3 ? v.Code[..3] + new string('*', v.Code.Length - 3) : v.Code }).ToList(),
        }).Where(cat => cat.Vouchers.Count > 0).ToList(),
    });

    static IResult UseVoucher(User u, string code)
    {
        code = Store.Digits(code);
        var v = Store.Data.VoucherCategories.SelectMany(x => x.Vouchers).FirstOrDefault(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
        if (v == null || !Offered(v, u)) return Fail("کد تخفیف وارد شده معتبر نیست.");
        if (u.UsedVouchers.Contains(v.Code)) return Fail("این کد تخفیف قبلا استفاده شده است.");
        string msg;
        switch (v.Kind)
        {
            case "credit":
                u.Balance += v.Amount;
                u.Transactions.Add(new Transaction
                {
                    Id = (u.Transactions.Select(t => long.TryParse(t.Id, out var i) ? i : 0).DefaultIfEmpty(0).Max() + 1).ToString(),
                    Amount = v.Amount, Kind = "voucher", Table = "voucher", TableId = v.Code, Text = "کد تخفیف " + v.Code, Admin = "سیستم", Time = DateTime.Now,
                });
                msg = "کد تخفیف با موفقیت فعال شد. مبلغ " + Store.Rial(v.Amount) + " به اعتبار شما افزوده شد.";
                break;
            case "traffic":
                u.Service.RemainMb += v.Amount;
                u.Service.TotalMb += v.Amount;
                msg = "کد تخفیف با موفقیت فعال شد. " + v.Amount + " مگابایت به ترافیک سرویس شما افزوده شد.";
                break;
            case "days":
                u.Service.Expiration = (u.Service.Expiration < DateTime.Now ? DateTime.Today.AddHours(23).AddMinutes(59) : u.Service.Expiration).AddDays(v.Amount);
                msg = "کد تخفیف با موفقیت فعال شد. سرویس شما " + v.Amount + " روز تمدید شد.";
                break;
            default:
                return Fail("کد تخفیف وارد شده معتبر نیست.");
        }
        u.UsedVouchers.Add(v.Code);
        u.Events.Add(msg);
        return Ok(msg);
    }

    // ---- before sign-in: inquiry, password recovery, registration ----

    static IResult Inquiry(HttpContext c)
    {
        lock (Store.Gate)
        {
            if (Q(c, "T") != Store.Data.InquiryToken) return Fail("دسترسی غیر مجاز.");
            var val = Store.Digits(Q(c, "Val"));
            Area a;
            switch (Q(c, "type"))
            {
                case "0":
                    if (val.Length != 11 || !val.StartsWith('0') || !val.All(char.IsAsciiDigit)) return Fail("شماره تلفن وارد شده اشتباه است.");
                    a = Store.Data.Coverage.FirstOrDefault(x => x.TellPrefixes.Any(val.StartsWith));
                    break;
                case "1":
                    if (val.Length != 10 || !val.All(char.IsAsciiDigit)) return Fail("کد پستی وارد شده اشتباه است.");
                    a = Store.Data.Coverage.FirstOrDefault(x => x.PostalPrefixes.Any(val.StartsWith));
                    break;
                case "2":
                    var parts = val.Split(',', ';', ' ');
                    if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                        || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                        return Fail("موقعیت مکانی وارد شده معتبر نیست.");
                    a = Store.Data.Coverage.Where(x => x.RadiusKm > 0).FirstOrDefault(x => Km(lat, lng, x.Lat, x.Lng) <= x.RadiusKm);
                    break;
                default:
                    return Fail("نوع استعلام معتبر نیست.");
            }
            if (a == null) return Fail("متاسفانه در حال حاضر امکان ارائه سرویس در محدوده شما وجود ندارد.");
            if (!a.Available) return Fail("متاسفانه در حال حاضر امکان ارائه سرویس در منطقه " + a.Name + " وجود ندارد.");
            return Ok("امکان ارائه سرویس در منطقه " + a.Name + " وجود دارد.");
        }
    }

    static double Km(double lat1, double lng1, double lat2, double lng2)
    {
        double r(double d) => d * Math.PI / 180;
        var h = Math.Pow(Math.Sin(r(lat2 - lat1) / 2), 2) + Math.Cos(r(lat1)) * Math.Cos(r(lat2)) * Math.Pow(Math.Sin(r(lng2 - lng1) / 2), 2);
        return 2 * 6371 * Math.Asin(Math.Sqrt(h));
    }

    static string Mobile(string s)
    {
        s = Store.Digits(s).Replace(" ", "");
        return s.Length == 11 && s.StartsWith("09") ? "+98" + s[1..] : s;
    }

    static string Mask(string mobile)
    {
        if (mobile.StartsWith("+98")) mobile = "0" + mobile[3..];
        return mobile.Length > 7 ? mobile[..^7] + "***" + mobile[^4..] : mobile;
    }

    static IResult SendPass(HttpContext c, string value)
    {
        lock (Store.Gate)
        {
            value = Store.Digits(value);
            var type = Q(c, "t");
            var users = Store.Data.Users;
            User u = type switch
            {
                "User" => Store.ByName(value),
                "Tell" => users.FirstOrDefault(x => value != "" && x.ServiceTell == value),
                "Auto" => value != ""
                    ? users.FirstOrDefault(x => x.ServiceTell == value)
                    : users.FirstOrDefault(x => x.Online && x.Ip == Ip(c)),
                _ => null,
            };
            if (u == null)
                return Fail(type == "Auto" && value == ""
                    ? "خط اینترنت شما شناسایی نشد. لطفا بازیابی را با نام کاربری یا شماره تلفن انجام دهید."
                    : "حساب کاربری با مشخصات وارد شده یافت نشد.");
            var mobile = u.Mobiles.FirstOrDefault();
            if (string.IsNullOrEmpty(mobile)) return Fail("برای این حساب کاربری شماره همراهی ثبت نشده است. لطفا با پشتیبانی تماس بگیرید.");
            u.SmsSent.Add(new { to = mobile, text = "نام کاربری: " + u.Username + " کلمه عبور: " + u.Password, via = type, at = DateTime.Now });
            return Ok("نام کاربری و کلمه عبور به شماره همراه " + Mask(mobile) + " پیامک شد.");
        }
    }

    public class RegisterIn
    {
        public string FirstName = "", LastName = "", PostalCode = "", Tell = "", Mobile = "", BirthPlace = "", EmailAddress = "", Gender = "";
        public string Identification = "", BirthCertificateNumber = "", FatherName = "", Account = "", Token = "", Version = "";
        public DateTime BirthDate;
        public double Lat, Lng;
    }

    static async Task<IResult> Register(HttpContext c)
    {
        var r = Parse<RegisterIn>(await Body(c));
        IResult res;
        lock (Store.Gate)
        {
            var id = Store.Digits(r?.Identification);
            if (r == null) res = NotLoggedIn("اطلاعات ثبت نام نامعتبر است.");
            else if (id.Length != 10 || !id.All(char.IsAsciiDigit)) res = NotLoggedIn("کد ملی وارد شده معتبر نیست.");
            else if (!string.Equals(r.Token, Convert.ToHexString(Crypto.Encrypt(Crypto.Md5Hex(r.Identification), r.Identification)), StringComparison.OrdinalIgnoreCase))
                res = NotLoggedIn("درخواست ثبت نام معتبر نیست. لطفا نرم افزار را بروزرسانی نمایید.");
            else if (Store.Data.Users.Any(x => x.NationalId == id))
                res = NotLoggedIn("با این کد ملی قبلا ثبت نام شده است. لطفا با نام کاربری خود وارد شوید یا از بازیابی کلمه عبور استفاده نمایید.");
            else if (string.IsNullOrWhiteSpace(r.FirstName) || string.IsNullOrWhiteSpace(r.LastName) || string.IsNullOrWhiteSpace(r.Tell) || string.IsNullOrWhiteSpace(r.Mobile))
                res = NotLoggedIn("لطفا تمامی اطلاعات خواسته شده را وارد نمایید.");
            else
            {
                var s = Store.Data.NewUserService;
                var u = new User
                {
                    Username = Store.Data.Users.Select(x => x.Username).DefaultIfEmpty(1000).Max() + 1,
                    Password = Random.Shared.Next(100000, 1000000).ToString(),
                    First = r.FirstName.Trim(), Last = r.LastName.Trim(), FatherName = r.FatherName, NationalId = id,
                    BirthCertificateNumber = Store.Digits(r.BirthCertificateNumber), BirthPlace = r.BirthPlace, BirthDate = r.BirthDate,
                    Gender = r.Gender, PostalCode = Store.Digits(r.PostalCode), ServiceTell = Store.Digits(r.Tell), Account = r.Account ?? "",
                    Mobiles = new() { Mobile(r.Mobile) },
                    Emails = string.IsNullOrWhiteSpace(r.EmailAddress) ? new() : new() { r.EmailAddress.Trim() },
                    Sit = 1, SitDescription = "فعال", Concurrent = 1, SmsAlert = true,
                    Service = new Service { Name = s.Name, TotalMb = s.TotalMb, RemainMb = s.RemainMb, DurationDays = s.DurationDays, ExpiresInDays = s.ExpiresInDays },
                };
                Store.Prepare(u.Service, DateTime.Now);
                SetLocation(u, r.Lat, r.Lng);
                var welcome = "ثبت نام شما با موفقیت انجام شد. به " + Store.Data.Isp + " خوش آمدید.\r\nنام کاربری: " + u.Username + "\r\nکلمه عبور: " + u.Password;
                u.Events.Add("ثبت نام شما با موفقیت انجام شد.");
                u.SmsSent.Add(new { to = u.Mobiles[0], text = welcome, via = "Register", at = DateTime.Now });
                Store.Data.Users.Add(u);
                res = J(UserInfo(u, Store.Issue(u), c, welcome));
            }
        }
        return res;
    }

    // ---- user details ----

    static IResult Details(User u)
    {
        var real = u.Type == "real";
        return J(new
        {
            Result = true, LogedOut = false, Message = "", EventDate = DateTime.Now,
            First = u.First, Last = u.Last, FirstEditable = false, LastEditable = false,
            Stars = u.Stars, ndpasswordHash = Crypto.Md5Hex("nd" + u.PasswordHash),
            OwnerFirst = u.OwnerFirst == "" ? u.First : u.OwnerFirst, OwnerLast = u.OwnerLast == "" ? u.Last : u.OwnerLast, OwnerID = u.OwnerId == "" ? u.NationalId : u.OwnerId,
            ID = u.NationalId, IDEditable = false,
            Number = u.BirthCertificateNumber, NumberEditable = false,
            FatherName = u.FatherName, FatherNameEditable = true,
            BirthPlace = u.BirthPlace, BirthPlaceEditable = true,
            BirthDate = u.BirthDate, BirthDatePersian = Store.Persian(u.BirthDate), BirthDateEditable = true,
            Mobile = u.Mobiles.FirstOrDefault() ?? "", Mobiles = u.Mobiles, MobileEditable = true,
            Type = u.Type, TypeEditable = false,
            ContactTell = u.ContactTells.FirstOrDefault() ?? "", ContactTells = u.ContactTells, ContactTellEditable = true,
            Email = u.Emails.FirstOrDefault() ?? "", Emails = u.Emails, EmailEditable = true,
            ServiceTell = u.ServiceTell, ServiceTellEditable = false,
            Address = u.Address, AddressEditable = true,
            Account = u.Account, AccountEditable = true,
            PostalCode = u.PostalCode, PostalCodeEditable = true,
            ExpireDate = u.Service.Expiration, ExpireDatePersian = Store.Persian(u.Service.Expiration),
            Concurrent = u.Concurrent,
            SMSAlert = u.SmsAlert, SMSAlertEditable = true,
            RegisterNo = u.RegisterNo, RegisterNoEditable = !real,
            CEO = u.Ceo, CEOEditable = !real,
            ConnectionName = u.ConnectionName, ConnectionNameEditable = !real,
            ConnectionTell = u.ConnectionTell, ConnectionTellEditable = !real,
            EconomicNo = u.EconomicNo, EconomicNoEditable = !real,
        });
    }

    public class DetailsIn
    {
        public string First = "", Last = "", ID = "", Number = "", FatherName = "", BirthPlace = "", Type = "", Address = "", Account = "", PostalCode = "";
        public List<string> Mobiles = new(), ContactTells = new(), Emails = new();
        public DateTime BirthDate;
        public bool SMSAlert;
        public string RegisterNo, CEO, ConnectionName, ConnectionTell, EconomicNo;
    }

    static bool IranPhone(string s) => s.StartsWith("+98") && s.Length == 13 && s[3..].All(char.IsAsciiDigit);

    static IResult UpdateDetails(User u, string body)
    {
        var d = Parse<DetailsIn>(body);
        if (d == null) return Fail("اطلاعات ارسال شده معتبر نیست.");
        var mobiles = (d.Mobiles ?? new()).Select(Store.Digits).Where(x => x != "").ToList();
        var tells = (d.ContactTells ?? new()).Select(Store.Digits).Where(x => x != "").ToList();
        var emails = (d.Emails ?? new()).Select(x => x.Trim()).Where(x => x != "").ToList();
        var postal = Store.Digits(d.PostalCode);
        if (mobiles.Count == 0) return Fail("حداقل یک شماره همراه وارد نمایید.");
        if (mobiles.Any(m => !IranPhone(m) || m[3] != '9')) return Fail("شماره همراه وارد شده اشتباه است.");
        if (tells.Any(t => !IranPhone(t))) return Fail("شماره تلفن وارد شده اشتباه است.");
        if (emails.Any(e => !e.Contains('@') || !e.Contains('.'))) return Fail("آدرس ایمیل وارد شده اشتباه است.");
        if (postal != "" && (postal.Length != 10 || !postal.All(char.IsAsciiDigit))) return Fail("کد پستی وارد شده اشتباه است.");
        u.Mobiles = mobiles;
        u.ContactTells = tells;
        u.Emails = emails;
        u.PostalCode = postal;
        u.Address = d.Address ?? "";
        u.Account = d.Account ?? "";
        u.SmsAlert = d.SMSAlert;
        if (u.Type == "real")
        {
            u.FatherName = d.FatherName ?? u.FatherName;
            u.BirthPlace = d.BirthPlace ?? u.BirthPlace;
            if (d.BirthDate.Year > 1900) u.BirthDate = d.BirthDate;
        }
        else
        {
            u.ConnectionName = d.ConnectionName ?? u.ConnectionName;
            u.ConnectionTell = d.ConnectionTell ?? u.ConnectionTell;
            u.EconomicNo = d.EconomicNo ?? u.EconomicNo;
            u.Ceo = d.CEO ?? u.Ceo;
            u.RegisterNo = d.RegisterNo ?? u.RegisterNo;
        }
        return Ok("اطلاعات کاربری شما با موفقیت ثبت شد.");
    }

    // ---- documents ----

    enum DocState { NotSeen = 0, Uploaded = 1, Verified = 2, Rejected = 3 }

    static readonly string[] DocNames = { "Identity", "Above128", "Receipt" };

    static DocState DocStatus(User u, int type)
    {
        if (u.DocumentStatus.TryGetValue(DocNames[type], out var s) && Enum.TryParse<DocState>(s, true, out var st)) return st;
        return u.Documents.ContainsKey(type) ? DocState.Uploaded : DocState.NotSeen;
    }

    static bool HasDoc(User u, int type) => u.Documents.ContainsKey(type) || DocStatus(u, type) == DocState.Verified;

    static IResult Documents(User u) => J(new
    {
        ok = true,
        LogedOut = false,
        Message = "",
        IsAllowed = u.DocumentsAllowed,
        ProfileImage = u.Photo,
        IDFront = u.Documents.GetValueOrDefault(0),
        IDBack = u.Documents.GetValueOrDefault(1),
        BillPic = u.Documents.GetValueOrDefault(2),
        IDFrontStatus = (int)DocStatus(u, 0),
        IDBackStatus = (int)DocStatus(u, 1),
        BillPicStatus = (int)DocStatus(u, 2),
    });

    static IResult DocumentsIsUploaded(HttpContext c)
    {
        lock (Store.Gate)
        {
            var u = Store.ByName(Q(c, "UserName"));
            if (u == null) return J("");
            return J(JsonSerializer.Serialize(new { Identity = HasDoc(u, 0), Above128 = HasDoc(u, 1), Receipt = HasDoc(u, 2) }));
        }
    }

    public class DocumentIn
    {
        public string UserName = "", Password = "", Image = "";
        public int Type;
    }

    // The upload names the user, the document type and the password (MD5hex(MD5hex(plain))) in the query
    // (U, type, pass) with the image's hex as a JSON string body, or all of them in a JSON object (DocumentIn).
    static async Task<IResult> UploadDocument(HttpContext c)
    {
        var body = await Body(c);
        var d = body.TrimStart().StartsWith('{') ? Parse<DocumentIn>(body) : null;
        if (d == null)
        {
            int.TryParse(Q(c, "type"), out var type);
            d = new DocumentIn { UserName = Q(c, "U"), Password = Q(c, "pass"), Type = type, Image = Text(body) };
        }
        lock (Store.Gate)
        {
            var u = Store.ByName(d.UserName);
            var bytes = Crypto.Bytes(d.Image);
            if (u == null || !string.Equals(d.Password, u.PasswordHash, StringComparison.OrdinalIgnoreCase))
                return Fail("نام کاربری یا کلمه عبور اشتباه است.");
            if (d.Type < 0 || d.Type > 2) return Fail("نوع مدرک معتبر نیست.");
            if (Crypto.ImageType(bytes) == null) return Fail("تصویر ارسال شده معتبر نیست.");
            if (DocStatus(u, d.Type) == DocState.Verified) return Fail("این مدرک قبلا تایید شده است.");
            u.Documents[d.Type] = bytes;
            u.DocumentStatus.Remove(DocNames[d.Type]);
            return Ok("مدرک شما با موفقیت آپلود شد و پس از بررسی تایید خواهد شد.");
        }
    }

    // ---- line, feedback, polls ----

    static readonly Dictionary<string, string> PortTitles = new()
    {
        ["adminstatus"] = "وضعیت مدیریتی", ["profilename"] = "نام پروفایل", ["operstatus"] = "وضعیت خط",
        ["operdownload"] = "سرعت دانلود", ["operupload"] = "سرعت آپلود", ["downloadsnr"] = "Download SNR",
        ["uploadsnr"] = "Upload SNR", ["downloadatn"] = "Download Attenuation", ["uploadatn"] = "Upload Attenuation",
    };

    static IResult PortStatus(User u)
    {
        if (u.Port == null || u.Port.Count == 0) return Fail("اطلاعات خط برای سرویس شما در دسترس نیست.");
        return J(new
        {
            ok = true,
            LogedOut = false,
            Message = "",
            EventDate = DateTime.Now,
            PortStatus = PortTitles.ToDictionary(k => k.Key, k => new
            {
                title = k.Value,
                result = u.Port.GetValueOrDefault(k.Key, ""),
                realResult = u.Port.GetValueOrDefault(k.Key, ""),
            }),
        });
    }

    static IResult Feedback(User u, string body)
    {
        var text = Text(body).Trim();
        if (text == "") return Fail("لطفا پیام خود را وارد نمایید.");
        u.Feedbacks.Add(new { text, at = DateTime.Now });
        return Ok("بازخورد شما با موفقیت ثبت شد. از همراهی شما سپاسگزاریم.");
    }

    static IEnumerable<Poll> OpenPolls(User u) => Store.Data.Polls.Where(p => (p.Users.Count == 0 || p.Users.Contains(u.Username)) && !u.PollAnswers.Any(a => a.PollId == p.Id));

    static IResult Polls(User u)
    {
        var list = OpenPolls(u).ToList();
        if (list.Count == 0) return Fail("در حال حاضر نظرسنجی فعالی برای شما وجود ندارد.");
        return J(new
        {
            Result = true,
            LogedOut = false,
            Message = "",
            Polls = list.Select(p => new
            {
                PollId = p.Id, PollName = p.Name, PollHeader = p.Header, PollDescription = p.Description,
                Questions = p.Questions.Select(q => new { isStar = q.IsStar, QuestionId = q.Id, QuestionUniqId = q.UniqId, Question = q.Question, Answers = q.Answers }),
            }),
        });
    }

    static IResult AnswerPolls(User u, string body)
    {
        var answers = Parse<List<PollAnswerIn>>(body);
        if (answers == null || answers.Count == 0) return Fail("لطفا به تمامی سوالات پاسخ دهید.");
        var polls = answers.Select(a => a.PollId).Distinct().Select(id => OpenPolls(u).FirstOrDefault(p => p.Id == id)).ToList();
        if (polls.Any(p => p == null)) return Fail("این نظرسنجی قبلا پاسخ داده شده یا وجود ندارد.");
        var acks = new List<object>();
        var complete = true;
        foreach (var q in polls.SelectMany(p => p.Questions))
        {
            var a = answers.FirstOrDefault(x => x.QuestionUniqId == q.UniqId);
            var good = a != null && (q.IsStar ? a.Stars >= 1 && a.Stars <= 5
                : !string.IsNullOrWhiteSpace(a.Answer) && (q.Answers.Count == 0 || q.Answers.Contains(a.Answer)));
            complete &= good;
            acks.Add(new { QuestionId = q.UniqId, OK = good });
        }
        if (!complete) return J(new { Result = false, LogedOut = false, Acks = acks, Message = "لطفا به تمامی سوالات پاسخ دهید." });
        u.PollAnswers.AddRange(answers);
        return J(new { Result = true, LogedOut = false, Acks = acks, Message = "نظر شما با موفقیت ثبت شد. از همکاری شما سپاسگزاریم." });
    }

    // ---- reports ----

    static IResult Usage(User u, DateTime from, DateTime to)
    {
        var days = u.Usage.Where(d => d.Date >= from && d.Date <= to).ToList();
        return J(new
        {
            ok = true,
            LogedOut = false,
            Message = "",
            EventDate = DateTime.Now,
            UsageTime = days.Sum(d => d.Minutes) * 60,
            Download = days.Sum(d => d.DownloadMb) * 1024,
            Upload = days.Sum(d => d.UploadMb) * 1024,
            TrafficUsage = days.Sum(d => d.DownloadMb + d.UploadMb),
        });
    }

    static IResult Transactions(User u) => J(new
    {
        ok = true,
        LogedOut = false,
        Message = "",
        EventDate = DateTime.Now,
        Transactions = u.Transactions.OrderByDescending(t => t.Time).Select(t => new
        {
            id = t.Id,
            amount = t.Amount.ToString(CultureInfo.InvariantCulture),
            kind = t.Kind,
            table = t.Table,
            table_id = t.TableId,
            text = t.Text,
            time = Store.Persian(t.Time, true),
            admin = t.Admin,
            desc = t.Desc,
            EngTime = t.Time,
        }),
    });

    // ---- notifications ----

    static bool For(Note n, User u) => n.Users.Count == 0 || n.Users.Contains(u.Username);

    static IResult PopNotification(User u, HttpContext c)
    {
        var device = Q(c, "D");
        var n = Store.Data.Notifications.FirstOrDefault(x => For(x, u)
            && !u.ReadNotifications.Any(r => r.id == x.Id)
            && !u.Delivered.Contains(x.Id + "@" + device));
        if (n == null) return J(new { New = false, LogedOut = false, Id = 0, Type = "Text", Content = "", Url = "", PhotoUrl = "", Title = "" });
        u.Delivered.Add(n.Id + "@" + device);
        var photo = n.Type == "Photo" && !string.IsNullOrEmpty(n.PhotoBase64);
        return J(new
        {
            New = true,
            LogedOut = false,
            Id = n.Id,
            Type = n.Type,
            Title = n.Title,
            Content = n.Content,
            Url = "myhiweb://panel?action=openurl&id=" + n.Id + "&url=" + n.Link,
            PhotoUrl = photo ? Host(c) + "/files/notification/" + n.Id : "",
        });
    }
}
