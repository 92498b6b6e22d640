// Stand-in for the phone: Android.Net.Uri.
using System;
using System.Linq;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string s) { text = s; }
        public static Uri Parse(string s) => new Uri(s);
        public static Uri FromFile(Java.IO.File f) => new Uri("file://" + f.AbsolutePath);

        int SchemeEnd => text.IndexOf(':');
        public string Scheme => SchemeEnd > 0 ? text.Substring(0, SchemeEnd) : null;
        string AfterScheme => SchemeEnd >= 0 ? text.Substring(SchemeEnd + 1) : text;
        string Hier => AfterScheme.Split('?', '#')[0];
        public string EncodedAuthority => Hier.StartsWith("//") ? Hier.Substring(2).Split('/')[0] : null;
        public string Authority => EncodedAuthority == null ? null : System.Net.WebUtility.UrlDecode(EncodedAuthority);
        /// <summary>
        /// Host here is the whole encoded authority, with port and user info included, while
        /// Android's getHost returns only the host name.
        /// </summary>
        public string Host => EncodedAuthority;
        public string EncodedPath => Hier.StartsWith("//") ? Hier.Substring(2 + EncodedAuthority.Length) : Hier;
        public string Path => System.Uri.UnescapeDataString(EncodedPath);
        public string EncodedQuery
        {
            get
            {
                var q = text.IndexOf('?');
                return q < 0 ? null : text.Substring(q + 1).Split('#')[0];
            }
        }
        public string Query => EncodedQuery == null ? null : System.Uri.UnescapeDataString(EncodedQuery);
        public string GetQueryParameter(string key) =>
            EncodedQuery?.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p[0] == key)
                .Select(p => p.Length > 1 ? System.Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "").FirstOrDefault();
        public override string ToString() => text;
    }
}
