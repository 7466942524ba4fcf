// Tests of the Miroren environment: portal information and sign-in against the portal (through the proxy),
// the cached sign-in read from the page's cookie, and the form post that calls back on the dispatcher.
namespace MirorenTests
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Windows.Browser;
    using System.Windows.Threading;
    using Miroren;
    using PlaceNameLookupTests;
    using Xunit;

    /// <summary>
    /// Runs the Miroren environment against a local HTTP server that plays both the proxy and the
    /// portal. Five20Environment is static, so the connection and proxy settings set here are
    /// shared by every test that runs afterwards.
    /// </summary>
    public class MirorenTests
    {
        /// <summary>
        /// Given as the portal connection; requests are expected to reach it only through the
        /// proxy, with the portal URL as the proxy's query string.
        /// </summary>
        const string Portal = "http://portal.example.invalid/arcgis";

        /// <summary>
        /// The server answers only the proxy path and routes on the query text. A portal self
        /// request gets helper services with one geocode URL. A token request gets a token only
        /// when the form carries the expected password, and otherwise the portal's error shape. Any
        /// other proxy query gets 500, and any other path gets 404.
        /// </summary>
        static LocalHttpServer StartPortalBehindProxy()
        {
            var server = new LocalHttpServer(r =>
            {
                if (r.Path != "/proxy.ashx")
                    return Tuple.Create(404, "");
                if (r.Query.Contains("/portals/self"))
                    return Tuple.Create(200, @"{""name"":""p"",""helperServices"":{""geocode"":[{""url"":""https://geocode.example.invalid/GeocodeServer""}]}}");
                if (r.Query.Contains("/generateToken"))
                    return Tuple.Create(200, r.Form["password"] == "secret"
                        ? @"{""token"":""T0K"",""expires"":1,""ssl"":true}"
                        : @"{""error"":{""code"":400,""message"":""Invalid username or password."",""details"":[]}}");
                return Tuple.Create(500, "");
            });
            Five20Environment.ArcGISOnlineConnetion = Portal;
            Five20Environment.ProxyUrl = server.BaseUrl + "/proxy.ashx";
            return server;
        }

        /// <summary>
        /// Waits up to 20 seconds for LoadConfig's callback, so a load that never completes fails
        /// the test instead of hanging it.
        /// </summary>
        static void LoadConfig()
        {
            var done = new ManualResetEvent(false);
            Five20Environment.LoadConfig(() => done.Set());
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void LoadConfig_ReadsPortalHelperServicesThroughProxy()
        {
            using (var server = StartPortalBehindProxy())
            {
                string geocodeUrl = null;
                // The handler reads the geocode URL when Initialized fires. It is removed in the
                // finally block so it does not stay attached to the shared static object for later
                // tests.
                EventHandler initialized = (o, e) => geocodeUrl = Five20Environment.ArcGISOnline.PortalInfo.helperServices.geocode[0].url;
                Five20Environment.ArcGISOnline.Initialized += initialized;
                try
                {
                    LoadConfig();
                }
                finally
                {
                    Five20Environment.ArcGISOnline.Initialized -= initialized;
                }

                // The first request is the self query with f=json. After unescaping, the query is
                // "?" followed by the full portal URL, which shows that the proxy receives the
                // target as its query string.
                Assert.StartsWith("?" + Portal + "/sharing/rest/portals/self?f=json", Uri.UnescapeDataString(server.Requests[0].Query));
                Assert.Equal("https://geocode.example.invalid/GeocodeServer", geocodeUrl);
                Assert.Equal(server.BaseUrl + "/proxy.ashx", Five20Environment.ConfigurationUrls.ProxyServer);
                // The portal was configured with http, but the secure URL is expected to use https
                // and end in sharing/rest/.
                Assert.Equal("https://portal.example.invalid/arcgis/sharing/rest/", Five20Environment.ArcGISOnline.UrlSecure);
            }
        }

        /// <summary>
        /// Turns the callback-based SignIn into a blocking call that returns the completion
        /// arguments, with the same 20-second limit.
        /// </summary>
        static AsyncCompletedEventArgs SignIn(string user, string password)
        {
            AsyncCompletedEventArgs result = null;
            var done = new ManualResetEvent(false);
            Five20Environment.ArcGISOnline.User.SignIn(user, password, (o, e) => { result = e; done.Set(); });
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
            return result;
        }

        [Fact]
        public void SignIn_RequestsTokenFromPortalAndReportsRejection()
        {
            using (var server = StartPortalBehindProxy())
            {
                LoadConfig();
                var user = Five20Environment.ArcGISOnline.User;
                var signedInOut = 0;
                EventHandler counter = (o, e) => signedInOut++;
                user.SignedInOut += counter;
                try
                {
                    // A rejected password is expected to surface the portal's error message, to
                    // leave the user signed out, and to raise no SignedInOut event.
                    var rejected = SignIn("ann", "wrong");
                    Assert.Equal("Invalid username or password.", rejected.Error.Message);
                    Assert.False(user.IsSignedIn);
                    Assert.Equal(0, signedInOut);

                    // A valid password is expected to store the token from the response and to
                    // raise SignedInOut exactly once.
                    var accepted = SignIn("ann", "secret");
                    Assert.Null(accepted.Error);
                    Assert.True(user.IsSignedIn);
                    Assert.Equal("T0K", user.Token);
                    Assert.Equal(1, signedInOut);
                }
                finally
                {
                    user.SignedInOut -= counter;
                }

                // The last request is the token request: a POST whose form body carries the user
                // name, password and f=json, with the target URL in the query.
                var tokenRequest = server.Requests[server.Requests.Count - 1];
                Assert.Equal("?https://portal.example.invalid/arcgis/sharing/rest/generateToken", Uri.UnescapeDataString(tokenRequest.Query));
                Assert.Equal(new[] { "POST", "ann", "secret", "json" },
                    new[] { tokenRequest.Method, tokenRequest.Form["username"], tokenRequest.Form["password"], tokenRequest.Form["f"] });
            }
        }

        [Fact]
        public void CachedSignIn_ReadFromPageCookie()
        {
            // Sets three cookies with the auth cookie in the middle, so GetCookie has to split on
            // "; " and match by name.
            HtmlPage.Document.Cookies = "lang=de; esri_auth=%7B%22email%22%3A%22ann%40example.invalid%22%2C%22token%22%3A%22x%22%7D; other=1";

            var raw = HttpUtility.UrlDecode(WebUtil.GetCookie("esri_auth"));
            // The cookie value is URL-decoded before it is read as JSON.
            var signIn = WebUtil.ReadObject<CachedSignIn>(new MemoryStream(Encoding.UTF8.GetBytes(raw)));

            Assert.Equal("ann@example.invalid", signIn.Email);
            // "esri" is only a prefix of a real cookie name, so exact name matching is expected to
            // return null.
            Assert.Null(WebUtil.GetCookie("esri"));
        }

        [Fact]
        public void PostAsync_PostsBodyAndCallsBackOnDispatcher()
        {
            // The server returns 200 only when the body matches exactly, so a changed or
            // re-encoded body would fail the test.
            using (var server = new LocalHttpServer(r => Tuple.Create(r.Body == "f=json&a=1" ? 200 : 400, "{\"ok\":true}")))
            {
                Dispatcher dispatcher = null;
                var ready = new ManualResetEvent(false);
                // Starts a background thread that runs a dispatcher loop. The main thread waits
                // until the dispatcher has been captured before using it.
                var thread = new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); }) { IsBackground = true };
                thread.Start();
                ready.WaitOne();
                string answer = null;
                Thread callbackThread = null;
                var done = new ManualResetEvent(false);

                // The callback is expected to run on the dispatcher's thread, not on the thread
                // that received the response.
                WebUtil.PostAsync(server.BaseUrl + "/content/features/analyze", "f=json&a=1", dispatcher, s =>
                {
                    answer = new StreamReader(s).ReadToEnd();
                    callbackThread = Thread.CurrentThread;
                    done.Set();
                });

                Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
                // Shutting down the dispatcher ends Dispatcher.Run, so the background thread can
                // finish.
                dispatcher.InvokeShutdown();
                Assert.Equal("{\"ok\":true}", answer);
                // The same Thread object proves the callback was marshalled to the dispatcher
                // thread.
                Assert.Same(thread, callbackThread);
            }
        }
    }
}
