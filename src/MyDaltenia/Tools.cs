/*
 * Static helpers for digit and HTML text cleanup, hashing, Persian calendar conversion, session
 * persistence, device info, notifications, bitmap handling and document upload. The session lives
 * in one JSON file in the app's files directory, and Save, GetToken and DeleteSession touch it
 * only under one lock. GetToken always returns an object whose nested members are non-null.
 * UploadIdentity depends on the static token and REST client held by main and hands back its
 * result through a ref string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Newtonsoft.Json;

namespace MyDaltenia
{
    public static class Tools
    {
        /// <summary>
        /// Guards every read, write and delete of the session file so these operations don't
        /// interleave across threads.
        /// </summary>
        static readonly object SessionLock = new object();
        const string SessionFile = "SessionInfo.json";
        const int ChatNotificationId = 1;

        /// <summary>
        /// Ignoring reference loops and marking every serialization error as handled makes a bad
        /// member get skipped instead of failing the whole save or load.
        /// </summary>
        static readonly JsonSerializerSettings SessionSettings = new JsonSerializerSettings()
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Error = (sender, args) => { args.ErrorContext.Handled = true; }
        };

        #region Text

        /// <summary>
        /// Maps Extended Arabic-Indic digits (U+06F0 to U+06F9) and Arabic-Indic digits (U+0660 to
        /// U+0669) to ASCII by offset. For example, U+06F5 minus U+06F0 is 5, which gives '5'. Null
        /// or empty input comes back unchanged.
        /// </summary>
        public static string ToEnglishDigit(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c >= '\u06F0' && c <= '\u06F9')
                    sb.Append((char)('0' + (c - '\u06F0')));
                else if (c >= '\u0660' && c <= '\u0669')
                    sb.Append((char)('0' + (c - '\u0660')));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public static string CalculateMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return ByteArrayToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? "")));
            }
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, so the output is twice the input length. A
        /// null array throws.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// With keepLineBreaks set, br tags and closing p and div tags become newlines before all
        /// other tags are stripped. Entities are then decoded and the result is trimmed. Empty
        /// input gives an empty string, and any exception returns the input unchanged.
        /// </summary>
        public static string NoHtml(string html, bool keepLineBreaks)
        {
            try
            {
                if (string.IsNullOrEmpty(html))
                    return "";
                string text = html;
                if (keepLineBreaks)
                {
                    text = Regex.Replace(text, @"<\s*br\s*/?\s*>|</\s*p\s*>|</\s*div\s*>", "\n", RegexOptions.IgnoreCase);
                }
                text = Regex.Replace(text, "<[^>]+>", "");
                return WebUtility.HtmlDecode(text).Trim();
            }
            catch (Exception)
            {
                return html;
            }
        }

        public static bool isValidEmail(string email)
        {
            try
            {
                return email != null && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns form-encoded text into at most one popup message on page 1. Plus signs become
        /// spaces before percent-decoding, and empty or undecodable input gives an empty list.
        /// </summary>
        public static List<Message> ParseMessage(string message)
        {
            var list = new List<Message>();
            try
            {
                if (string.IsNullOrEmpty(message))
                    return list;
                string text = System.Uri.UnescapeDataString(message.Replace("+", " ")).Trim();
                if (text != "")
                {
                    var msg = new Message();
                    msg.MessageContent = text;
                    msg.Page = 1;
                    msg.Type = NotType.Popup;
                    list.Add(msg);
                }
            }
            catch (Exception)
            {
            }
            return list;
        }

        #endregion

        #region Date

        /// <summary>
        /// UTC values are converted to local time first so the day matches the device clock. The
        /// result is year/month/day in the Persian calendar, zero-padded to four, two and two
        /// digits, or empty if conversion throws.
        /// </summary>
        public static string ConvertToPersianV2(DateTime date)
        {
            try
            {
                if (date.Kind == DateTimeKind.Utc)
                    date = date.ToLocalTime();
                var pc = new PersianCalendar();
                return pc.GetYear(date).ToString("0000") + "/" + pc.GetMonth(date).ToString("00") + "/" + pc.GetDayOfMonth(date).ToString("00");
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string ConvertToPersianWithTime(DateTime date)
        {
            try
            {
                if (date.Kind == DateTimeKind.Utc)
                    date = date.ToLocalTime();
                // The date is already local when ConvertToPersianV2 receives it, so that method's
                // UTC check has nothing to do. The time is written as 24-hour HH:mm.
                return ConvertToPersianV2(date) + " " + date.ToString("HH:mm", CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Normalizes digits, splits on slash, dash or space, and reads year, month and day in that
        /// order, giving midnight on that day. Unlike the other converters, this one throws on null
        /// input, fewer than three parts, non-numeric parts or an out-of-range date.
        /// </summary>
        public static DateTime ConvertToGerigorianDateTime(string persianDate)
        {
            string[] parts = persianDate.ToEnglishDigit().Trim().Split(new char[] { '/', '-', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var pc = new PersianCalendar();
            return pc.ToDateTime(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2]), 0, 0, 0, 0);
        }

        #endregion

        #region Session

        static string SessionPath(Context context)
        {
            return System.IO.Path.Combine(context.FilesDir.AbsolutePath, SessionFile);
        }

        /// <summary>
        /// Serializes outside the lock and holds the lock only for the write. Any failure,
        /// including an unwritable file, is silently dropped.
        /// </summary>
        public static void Save(SessionInfo session, Context context)
        {
            try
            {
                string json = JsonConvert.SerializeObject(session, SessionSettings);
                lock (SessionLock)
                {
                    File.WriteAllText(SessionPath(context), json);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns a fresh SessionInfo when the file is missing, empty or unreadable. It also
        /// replaces a null user, message list or password, so callers need no null checks on those
        /// members.
        /// </summary>
        public static SessionInfo GetToken(Context context)
        {
            SessionInfo session = null;
            try
            {
                string json = null;
                lock (SessionLock)
                {
                    if (File.Exists(SessionPath(context)))
                        json = File.ReadAllText(SessionPath(context));
                }
                if (!string.IsNullOrEmpty(json))
                    session = JsonConvert.DeserializeObject<SessionInfo>(json, SessionSettings);
            }
            catch (Exception)
            {
            }

            if (session == null)
                session = new SessionInfo();
            if (session.CurrentUser == null)
                session.CurrentUser = new UserInfo();
            if (session.Messages == null)
                session.Messages = new List<Message>();
            if (session.Password == null)
                session.Password = "";
            return session;
        }

        /// <summary>
        /// main.SessionInfo is reset only if the delete did not throw, because the reset sits
        /// inside the same try.
        /// </summary>
        public static void DeleteSession(Context context)
        {
            try
            {
                lock (SessionLock)
                {
                    if (File.Exists(SessionPath(context)))
                        File.Delete(SessionPath(context));
                }
                main.SessionInfo = new SessionInfo();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Device

        /// <summary>
        /// Returns the platform's per-device Android ID, or an empty string when that ID is null or
        /// the lookup throws.
        /// </summary>
        public static string GetDeviceID(Context context)
        {
            try
            {
                return Settings.Secure.GetString(context.ContentResolver, Settings.Secure.AndroidId) ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Avoids repeating the maker when the model already starts with it, ignoring case. For
        /// example, maker X with model "X 10" gives "X 10", and with model "Z1" gives "X Z1".
        /// </summary>
        public static string getDeviceName()
        {
            try
            {
                string manufacturer = Build.Manufacturer ?? "";
                string model = Build.Model ?? "";
                if (model.StartsWith(manufacturer, StringComparison.OrdinalIgnoreCase))
                    return model;
                return manufacturer + " " + model;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Posts the single notification with id 1, replacing any earlier one. Tapping it opens
        /// main, and SingleTop with ClearTop reuses an instance already on top of the task instead
        /// of stacking a new one.
        /// </summary>
        public static void ShowNotification(Context context, string title, string text)
        {
            try
            {
                var intent = new Intent(context, typeof(main));
                intent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
                var pendingIntent = PendingIntent.GetActivity(context, ChatNotificationId, intent, PendingIntentFlags.UpdateCurrent);
                var builder = new Android.App.Notification.Builder(context)
                    .SetContentIntent(pendingIntent)
                    .SetContentTitle(title)
                    .SetContentText(text)
                    .SetStyle(new Android.App.Notification.BigTextStyle().BigText(text).SetBigContentTitle(title))
                    .SetSmallIcon(Resource.Drawable.Icon)
                    .SetAutoCancel(true);
                var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
                notificationManager.Notify(ChatNotificationId, builder.Build());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes to the debug log under the MyDaltenia tag, cutting the message to maxLength when
        /// maxLength is positive. Zero or a negative value means no limit.
        /// </summary>
        public static void SendDebug(string message, int maxLength)
        {
            try
            {
                if (message == null)
                    return;
                if (maxLength > 0 && message.Length > maxLength)
                    message = message.Substring(0, maxLength);
                Android.Util.Log.Debug("MyDaltenia", message);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Image

        /// <summary>
        /// Returns null for null or empty input, and also when decoding throws.
        /// </summary>
        public static Bitmap FromBytes(byte[] bytes)
        {
            try
            {
                if (bytes == null || bytes.Length == 0)
                    return null;
                return BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Center-crops to a square of the shorter side. For example, 400×300 takes a 300×300 piece
        /// starting at x 50, y 0. Square input comes back as the same object.
        /// </summary>
        public static Bitmap getCroppedBitmap(Bitmap bitmap)
        {
            try
            {
                int size = Math.Min(bitmap.Width, bitmap.Height);
                if (size == bitmap.Width && size == bitmap.Height)
                    return bitmap;
                return Bitmap.CreateBitmap(bitmap, (bitmap.Width - size) / 2, (bitmap.Height - size) / 2, size, size);
            }
            catch (Exception)
            {
                return bitmap;
            }
        }

        /// <summary>
        /// Scales down by the smaller of the two ratios, keeping the aspect ratio. For example,
        /// 4000×3000 into bounds of 1920×1080 uses 0.36 and gives 1440×1080. An image already
        /// within the bounds comes back unchanged.
        /// </summary>
        public static Bitmap get4kAndRotate(Bitmap bitmap, int maxWidth, int maxHeight)
        {
            try
            {
                if (bitmap.Width <= maxWidth && bitmap.Height <= maxHeight)
                    return bitmap;
                double ratio = Math.Min((double)maxWidth / bitmap.Width, (double)maxHeight / bitmap.Height);
                // Keeps each side at least 1 pixel, since a very thin image could otherwise round
                // down to 0.
                int width = Math.Max(1, (int)(bitmap.Width * ratio));
                int height = Math.Max(1, (int)(bitmap.Height * ratio));
                return Bitmap.CreateScaledBitmap(bitmap, width, height, true);
            }
            catch (Exception)
            {
                return bitmap;
            }
        }

        /// <summary>
        /// A file URI or one with no scheme returns its path directly. Any other URI is copied into
        /// one fixed temp file, overwritten on each call, and that file's path is returned. On
        /// failure the URI's own path is returned, or null for a null URI.
        /// </summary>
        public static string GetRealPathFromURI(Android.Net.Uri uri, ContentResolver resolver)
        {
            try
            {
                if (string.IsNullOrEmpty(uri.Scheme) || uri.Scheme == "file")
                    return uri.Path;

                string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "picked_image");
                using (var input = resolver.OpenInputStream(uri))
                using (var output = File.Create(path))
                {
                    input.CopyTo(output);
                }
                return path;
            }
            catch (Exception)
            {
                return uri != null ? uri.Path : null;
            }
        }

        #endregion

        #region Upload

        /// <summary>
        /// Compresses the image as JPEG at quality 90 and sends it hex-encoded as a JSON string
        /// body. The session token, the user name and a double MD5 of the password go in the query.
        /// response receives the server's message, or a fixed error text on any exception.
        /// </summary>
        public static void UploadIdentity(string userName, string password, int type, ref string response, Bitmap image)
        {
            try
            {
                byte[] arr;
                using (var stream = new MemoryStream())
                {
                    image.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
                    arr = stream.ToArray();
                }

                var req = new WCFRestClient.WCFRequest();
                req.bodyType = WCFRestClient.BodyType.JSON;
                // Digits in the user name and password are normalized to ASCII first, so Persian
                // and ASCII digits produce the same name and the same hash.
                req.Function = "UploadDocument?T=" + main.SessionInfo.Token
                    + "&U=" + System.Uri.EscapeDataString(userName.ToEnglishDigit())
                    + "&type=" + type
                    + "&pass=" + CalculateMD5Hash(CalculateMD5Hash(password.ToEnglishDigit()));
                req.PostData = "\"" + ByteArrayToString(arr) + "\"";
                req.Timeout = 5000;
                req.ReadTimeout = 15000;
                req.WriteTimeout = 30000;
                req.Method = WCFRestClient.Methods.POST;
                var resp = main.rClient.Execute<DefaultResponse>(req);
                response = resp.Message;
            }
            catch (Exception)
            {
                response = "خطا در آپلود مدارک. لطفا مجددا تلاش نمایید.";
            }
        }

        #endregion
    }
}
