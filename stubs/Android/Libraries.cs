// Stand-in for the phone: the bound Java/Xamarin libraries the app calls (OkHttp, Connectivity plugin,
// ShowcaseView, Calligraphy, the Persian date picker). OkHttp does real HTTP through HttpClient; the others
// keep what they are given and let the device answer.
using System;
using System.IO;
using System.Net.Http;
using Android.App;
using Android.Content;
using StandIn;

namespace Square.OkHttp3
{
    public class MediaType : Java.Lang.Object
    {
        public string Value { get; private set; }
        public static MediaType Parse(string s) => new MediaType { Value = s };
    }

    public class RequestBody : Java.Lang.Object
    {
        internal string Content;
        internal MediaType Type;
        public static RequestBody Create(MediaType type, string content) => new RequestBody { Type = type, Content = content };
    }

    public class CacheControl : Java.Lang.Object
    {
        public static CacheControl ForceNetwork { get; } = new CacheControl();
        public class Builder : Java.Lang.Object
        {
            public Builder MaxAge(int age, Java.Util.Concurrent.TimeUnit unit) => this;
            public CacheControl Build() => new CacheControl();
        }
    }

    public class Dns : Java.Lang.Object
    {
        public static Dns System { get; } = new Dns();
    }

    public class Request : Java.Lang.Object
    {
        internal string Url, Method = "GET";
        internal RequestBody Body;
        public class Builder : Java.Lang.Object
        {
            readonly Request r = new Request();
            /// <summary>
            /// Cache control is ignored here, so no Cache-Control header is sent, as OkHttp would
            /// send.
            /// </summary>
            public Builder CacheControl(CacheControl c) => this;
            public Builder Url(string url) { r.Url = url; return this; }
            public Builder Get() { r.Method = "GET"; return this; }
            public Builder Post(RequestBody body) { r.Method = "POST"; r.Body = body; return this; }
            public Request Build() => r;
        }
    }

    public class OkHttpClient : Java.Lang.Object
    {
        internal TimeSpan Connect = TimeSpan.FromSeconds(10), Read = TimeSpan.FromSeconds(10), Write = TimeSpan.FromSeconds(10);

        public class Builder : Java.Lang.Object
        {
            readonly OkHttpClient c = new OkHttpClient();
            static TimeSpan Span(long v, Java.Util.Concurrent.TimeUnit u) =>
                u == Java.Util.Concurrent.TimeUnit.Seconds ? TimeSpan.FromSeconds(v) : TimeSpan.FromMilliseconds(v);
            public Builder ConnectTimeout(long v, Java.Util.Concurrent.TimeUnit u) { c.Connect = Span(v, u); return this; }
            public Builder ReadTimeout(long v, Java.Util.Concurrent.TimeUnit u) { c.Read = Span(v, u); return this; }
            public Builder WriteTimeout(long v, Java.Util.Concurrent.TimeUnit u) { c.Write = Span(v, u); return this; }
            public Builder Dns(Dns d) => this;
            public OkHttpClient Build() => c;
        }

        public Call NewCall(Request r) => new Call(this, r);
    }

    public class Call : Java.Lang.Object
    {
        readonly OkHttpClient client;
        readonly Request request;
        internal Call(OkHttpClient c, Request r) { client = c; request = r; }

        public Response Execute()
        {
            if (!Phone.NetworkOn) throw new Java.IO.IOException("Unable to resolve host: network is unreachable");
            using var http = new HttpClient(new SocketsHttpHandler { ConnectTimeout = client.Connect })
            { Timeout = client.Connect + client.Read + client.Write };
            var msg = new HttpRequestMessage(request.Method == "POST" ? HttpMethod.Post : HttpMethod.Get, request.Url);
            if (request.Body != null)
            {
                msg.Content = new StringContent(request.Body.Content);
                msg.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(request.Body.Type.Value);
            }
            try
            {
                var res = http.Send(msg);
                var ms = new MemoryStream();
                res.Content.ReadAsStream().CopyTo(ms);
                return new Response((int)res.StatusCode, ms.ToArray());
            }
            catch (HttpRequestException e) { throw new Java.IO.IOException(e.Message); }
            catch (System.Threading.Tasks.TaskCanceledException e) { throw new Java.Net.SocketTimeoutException("timeout " + e.Message); }
        }
    }

    public class Response : Java.Lang.Object
    {
        readonly ResponseBody body;
        public int Code { get; }
        internal Response(int code, byte[] data) { Code = code; body = new ResponseBody(data); }
        public ResponseBody Body() => body;
    }

    public class ResponseBody : Java.Lang.Object
    {
        readonly byte[] data;
        internal ResponseBody(byte[] d) { data = d; }
        /// <summary>
        /// The body is always decoded as UTF-8, while OkHttp takes the charset from the
        /// Content-Type header and falls back to UTF-8.
        /// </summary>
        public string String() => System.Text.Encoding.UTF8.GetString(data);
        public byte[] Bytes() => data;
        /// <summary>
        /// The bytes can be read any number of times here, whereas an OkHttp body is one-shot and
        /// is consumed by its first read.
        /// </summary>
        public Stream ByteStream() => new MemoryStream(data);
    }
}

namespace Java.IO
{
    public class IOException : Exception { public IOException(string m) : base(m) { } }
}

namespace Java.Net
{
    public class SocketTimeoutException : Java.IO.IOException { public SocketTimeoutException(string m) : base(m) { } }
}

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
    public interface IConnectivity
    {
        bool IsConnected { get; }
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    /// <summary>Reports the device's network switch (the device's `network on|off`).</summary>
    public static class CrossConnectivity
    {
        class Connectivity : Abstractions.IConnectivity
        {
            public bool IsConnected => Phone.NetworkOn;
            public event EventHandler<Abstractions.ConnectivityChangedEventArgs> ConnectivityChanged;
            internal void Raise() => ConnectivityChanged?.Invoke(this, new Abstractions.ConnectivityChangedEventArgs { IsConnected = Phone.NetworkOn });
        }
        static readonly Connectivity current = new Connectivity();
        public static Abstractions.IConnectivity Current => current;

        /// <summary>The device switched its network.</summary>
        public static void Switch(bool on)
        {
            Phone.NetworkOn = on;
            current.Raise();
        }
    }
}

namespace SharpShowcaseView
{
    public interface IOnShowcaseEventListener
    {
        void OnShowcaseViewHide(ShowcaseView showcaseView);
        void OnShowcaseViewDidHide(ShowcaseView showcaseView);
        void OnShowcaseViewShow(ShowcaseView showcaseView);
    }

    /// <summary>A guide step over a view: the device shows its texts and taps its button.</summary>
    public class ShowcaseView : Android.Views.View
    {
        public string Title { get; private set; }
        public string Text { get; private set; }
        public string ButtonText { get; private set; } = "OK";
        public Targets.ViewTarget Target { get; private set; }
        EventHandler button;
        IOnShowcaseEventListener listener;

        ShowcaseView(Context c) : base(c) { }

        public class ConfigOptions : Java.Lang.Object
        {
            public int FadeInDuration, FadeOutDuration;
            public bool Block, HideOnClickOutside;
        }

        public static ShowcaseView InsertShowcaseView(Targets.ViewTarget target, Activity activity, string title, string text, ConfigOptions options)
        {
            var s = new ShowcaseView(activity) { Title = title, Text = text, Target = target };
            Phone.Showcase = s;
            return s;
        }

        public void SetButtonText(string text) => ButtonText = text;
        public void OverrideButtonClick(EventHandler handler) => button = handler;
        public void SetOnShowcaseEventListener(IOnShowcaseEventListener l) { listener = l; l.OnShowcaseViewShow(this); }
        public void Hide()
        {
            if (Phone.Showcase == this) Phone.Showcase = null;
            listener?.OnShowcaseViewHide(this);
            listener?.OnShowcaseViewDidHide(this);
        }
        /// <summary>The device taps the showcase's button.</summary>
        public void TapButton()
        {
            if (button != null) button(this, EventArgs.Empty);
            else Hide();
        }
    }
}

namespace SharpShowcaseView.Targets
{
    public class ViewTarget : Java.Lang.Object
    {
        public int ViewId { get; }
        public ViewTarget(int viewId, Activity activity) { ViewId = viewId; }
    }
}

namespace UK.CO.Chrisjenx.Calligraphy
{
    public class CalligraphyConfig : Java.Lang.Object
    {
        public string FontPath { get; private set; }
        public static CalligraphyConfig Default { get; private set; }
        public static void InitDefault(CalligraphyConfig c) => Default = c;
        public class Builder : Java.Lang.Object
        {
            readonly CalligraphyConfig c = new CalligraphyConfig();
            public Builder SetDefaultFontPath(string path) { c.FontPath = path; return this; }
            public Builder SetFontAttrId(int id) => this;
            public CalligraphyConfig Build() => c;
        }
    }

    public static class CalligraphyContextWrapper
    {
        /// <summary>
        /// The context is returned unchanged, so no font is applied, unlike Calligraphy, which
        /// wraps it to inject the configured font.
        /// </summary>
        public static Context Wrap(Context c) => c;
    }
}

namespace Com.Mohamadamin.Persianmaterialdatetimepicker.Date
{
    /// <summary>A Persian date picker: the device answers it with `date Y M D`.</summary>
    public class DatePickerDialog : Java.Lang.Object
    {
        public event EventHandler<DateSetEventArgs> DateSet;
        public class DateSetEventArgs : EventArgs
        {
            public int P1 { get; set; }
            public int P2 { get; set; }
            public int P3 { get; set; }
        }
        public void Show(Android.Support.V4.App.FragmentManager manager, string tag) => Phone.DatePicker = this;
        /// <summary>The device picks a date (month 1-12; the event carries it 0-based, as the library does).</summary>
        public void Pick(int year, int month, int day)
        {
            if (Phone.DatePicker == this) Phone.DatePicker = null;
            DateSet?.Invoke(this, new DateSetEventArgs { P1 = year, P2 = month - 1, P3 = day });
        }
    }
}
