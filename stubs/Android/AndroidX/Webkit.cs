// Stand-in for Android.Webkit: a WebView that really fetches the page it is given (over HTTP, or a
// file) and keeps its address and text for the device, with no rendering and no JavaScript engine:
// the scripts the app runs in the page are recorded. Not the real browser.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using StandIn;

namespace Android.Webkit
{
    /// <summary>
    /// Pages are fetched on a background task and the result is posted back on the UI thread, but
    /// unlike Android's WebView nothing is rendered and no scripts run; of the settings, only the
    /// user agent and the cache mode change what is sent.
    /// </summary>
    public enum CacheModes { LoadDefault = -1, LoadNormal = 0, LoadCacheElseNetwork = 1, LoadNoCache = 2, LoadCacheOnly = 3 }

    public class WebSettings : Java.Lang.Object
    {
        public sealed class PluginState : Java.Lang.Object
        {
            PluginState() { }
            public static PluginState On { get; } = new PluginState();
        }

        internal WebSettings() { }
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool LoadsImagesAutomatically { get; set; } = true;
        public bool UseWideViewPort { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public CacheModes CacheMode { get; set; } = CacheModes.LoadDefault;
        /// <summary>
        /// A fixed user agent, where Android's default names the device's own WebView build.
        /// </summary>
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 13) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Mobile Safari/537.36";
        public void SetPluginState(PluginState state) { }
        public void SetAppCacheEnabled(bool enabled) { }
    }

    public class WebView : ViewGroup
    {
        /// <summary>
        /// No cookies are sent or stored, unlike Android's WebView, which keeps them through
        /// CookieManager.
        /// </summary>
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(30) };
        readonly List<string> scripts = new List<string>();
        int loads;

        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Title { get; private set; }
        /// <summary>0 while the page loads, 100 once it has come (or failed).</summary>
        public int Progress { get; private set; } = 100;
        /// <summary>For the device: the page as it came, its text without markup, and why it failed.</summary>
        public string Html { get; private set; }
        public string PageText { get; private set; }
        public string LoadError { get; private set; }
        /// <summary>For the device: the JavaScript the app ran in the page ("javascript:" addresses).</summary>
        public IReadOnlyList<string> JavaScriptCalls { get { lock (scripts) return scripts.ToArray(); } }

        public void LoadUrl(string url)
        {
            if (url != null && url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                lock (scripts) scripts.Add(url.Substring("javascript:".Length));
                return;
            }
            int load = ++loads;
            Url = url; Title = null; Html = null; PageText = null; LoadError = null; Progress = 0;
            var agent = Settings.UserAgentString;
            // Only LoadNoCache changes the request (a no-cache header); the other cache modes do
            // not steer loading here as they do in Android.
            var noCache = Settings.CacheMode == CacheModes.LoadNoCache;
            Task.Run(async () =>
            {
                string html = null, error = null;
                try { (html, error) = await Fetch(url, agent, noCache); }
                catch (Exception e) { error = e.GetBaseException().Message; }
                Host.Post(() =>
                {
                    if (load != loads) return;
                    Html = html; LoadError = error; Progress = 100;
                    PageText = html == null ? null : TextOf(html);
                    var t = html == null ? null : Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    Title = t != null && t.Success ? WebUtility.HtmlDecode(t.Groups[1].Value.Trim()) : url;
                });
            });
        }

        /// <summary>Shows the given page text at once (no fetch); the address is the base URL, else about:blank.</summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            ++loads;
            Url = baseUrl ?? "about:blank"; Html = data; PageText = data == null ? null : TextOf(data); LoadError = null; Progress = 100; Title = Url;
        }

        static async Task<(string html, string error)> Fetch(string url, string agent, bool noCache)
        {
            if (string.IsNullOrEmpty(url)) return (null, "net::ERR_INVALID_URL");
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return (null, "net::ERR_INVALID_URL");
            if (uri.IsFile) return File.Exists(uri.LocalPath) ? (File.ReadAllText(uri.LocalPath), null) : (null, "net::ERR_FILE_NOT_FOUND");
            if (uri.Scheme != "http" && uri.Scheme != "https") return (null, "net::ERR_UNKNOWN_URL_SCHEME");
            if (!Host.Connected) return (null, "net::ERR_INTERNET_DISCONNECTED");
            using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
            {
                if (!string.IsNullOrEmpty(agent)) request.Headers.TryAddWithoutValidation("User-Agent", agent);
                if (noCache) request.Headers.TryAddWithoutValidation("Cache-Control", "no-cache");
                using (var response = await http.SendAsync(request))
                {
                    var body = await response.Content.ReadAsStringAsync();
                    return (body, response.IsSuccessStatusCode ? null : "HTTP " + (int)response.StatusCode);
                }
            }
        }

        static string TextOf(string html)
        {
            var s = Regex.Replace(html, @"<(head|script|style)\b[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<[^>]+>", " ");
            return Regex.Replace(WebUtility.HtmlDecode(s), @"\s+", " ").Trim();
        }
    }
}
