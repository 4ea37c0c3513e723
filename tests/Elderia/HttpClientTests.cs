/*
 * Exercises the ELDERIA HttpClient against LoopbackHttpServer and against loopback ports that
 * refuse connections. Each test starts a request with BeginObtainPage or BeginObtainBinaryContent,
 * takes the response from the callback into a TaskCompletionSource, and blocks on it through Wait.
 * The delegate in HttpRequestParams is called before each attempt with the attempt number and the
 * client's name, and the URL it returns is the one that attempt uses. Tests use it to append a
 * flag, switch ports or count attempts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ELDERIA;
using Xunit;

namespace Nornevik.Tests.Elderia
{
    public class HttpClientTests
    {
        /// <summary>
        /// Records the clients that register, as HttpDataLoader does.
        /// </summary>
        sealed class AbortableCollection : IAbortableCollection
        {
            public readonly List<IAbortable> Items = new List<IAbortable>();
            public int AddCount;

            public void Add(IAbortable instance)
            {
                lock (Items) { Items.Add(instance); AddCount++; }
            }

            public void Remove(IAbortable instance)
            {
                lock (Items) Items.Remove(instance);
            }
        }

        /// <summary>
        /// Blocks for up to 20 seconds on the callback, so a client that never completes fails the
        /// test instead of hanging it.
        /// </summary>
        static T Wait<T>(TaskCompletionSource<T> source)
        {
            Assert.True(source.Task.Wait(TimeSpan.FromSeconds(20)), "the client never completed");
            return source.Task.Result;
        }

        /// <summary>
        /// Binding port 0 gets a free port from the OS. Closing the listener at once leaves nothing
        /// there, so a later connect to that port is refused.
        /// </summary>
        static int DeadPortGet()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void PageIsFetchedWithUserAgentAndFlagsAndTheClientUnregisters()
        {
            using (var server = new LoopbackHttpServer(Encoding.UTF8.GetBytes("{\"IP\":\"127.0.0.1\"}")))
            {
                var collection = new AbortableCollection();
                var completed = new TaskCompletionSource<HttpClientResponse<string>>();
                // The third argument receives the client's registration. Other tests pass null and
                // run without one.
                var client = new HttpClient("LoadIpInfo", response => completed.SetResult(response), collection);
                client.UserAgentInitialize += (sender, e) => e.UserAgent = "Test/1.0";

                // The number after the body is the retry limit, 0 here, so only one attempt is
                // made.
                client.BeginObtainPage(new HttpRequestParams(server.Url("/json/?t=1"), new ProxyServerEmpty(), string.Empty, 0, 5, 10,
                    (url, retryCount, location) => HttpClient.AddNewFlag(url, "tls=true")));

                HttpClientResponse<string> result = Wait(completed);
                Assert.True(result.IsSuccess);
                Assert.Equal("{\"IP\":\"127.0.0.1\"}", result.Data);
                Assert.Equal(result.Data, client.ResponseBodyHTTPContent);
                string request = server.Requests.Take();
                // The delegate's flag is joined with & because the URL already has a query.
                Assert.StartsWith("GET /json/?t=1&tls=true HTTP/1.1", request);
                Assert.Contains("User-Agent: Test/1.0", request);
                // The client registered exactly once and had removed itself by the time it
                // completed.
                Assert.Equal(1, collection.AddCount);
                Assert.Empty(collection.Items);
            }
        }

        [Fact]
        public void BinaryContentArrivesUnchanged()
        {
            var body = new byte[] { 0x1f, 0x8b, 0, 255, 10, 13 };
            using (var server = new LoopbackHttpServer(body))
            {
                var completed = new TaskCompletionSource<HttpClientResponse<byte[]>>();
                var client = new HttpClient("LoadStaticData", response => completed.SetResult(response), null);

                client.BeginObtainBinaryContent(new HttpRequestParams(server.Url("/clientapi/json-gz/all_osx"), new ProxyServerEmpty(), string.Empty, 0, 10, 10, null));

                HttpClientResponse<byte[]> result = Wait(completed);
                Assert.True(result.IsSuccess);
                // The body must come back byte for byte, with nothing decoded as text.
                Assert.Equal(body, result.Data);
            }
        }

        [Fact]
        public void FailedAttemptIsRetriedWithTheRewrittenUrl()
        {
            using (var server = new LoopbackHttpServer(Encoding.UTF8.GetBytes("USERNAME:user")))
            {
                int deadPort = DeadPortGet();
                var attempts = new List<string>();
                var messages = new List<string>();
                var completed = new TaskCompletionSource<HttpClientResponse<string>>();
                var client = new HttpClient("LoadBillingInfo", response => completed.SetResult(response), null);
                client.MessageArised += (sender, e) => messages.Add(e.Message);

                // The first attempt goes to a closed port, the second to the server, as
                // IxriraHttpClient rotates its domains.
                client.BeginObtainPage(new HttpRequestParams("http://DOMAIN_TO_BE_REPLACED/info", new ProxyServerEmpty(), string.Empty, 3, 5, 10,
                    (url, retryCount, location) =>
                    {
                        attempts.Add(retryCount + " " + location);
                        // Attempt 0 is pointed at the closed port and fails, and attempt 1 is
                        // pointed at the server. With a retry limit of 3, the second attempt
                        // succeeds and ends the retries.
                        return url.Replace("DOMAIN_TO_BE_REPLACED", "127.0.0.1:" + (retryCount == 0 ? deadPort : server.Port));
                    }));

                HttpClientResponse<string> result = Wait(completed);
                Assert.True(result.IsSuccess);
                Assert.Null(result.Exception);
                Assert.Equal("USERNAME:user", result.Data);
                Assert.Equal(new[] { "0 LoadBillingInfo", "1 LoadBillingInfo" }, attempts);
                // The failed first attempt raised exactly one MessageArised, and the successful
                // one raised none.
                Assert.Single(messages);
            }
        }

        [Fact]
        public void EveryAttemptFailingReportsTheFailure()
        {
            int deadPort = DeadPortGet();
            int attempts = 0;
            var completed = new TaskCompletionSource<HttpClientResponse<string>>();
            var client = new HttpClient("LoadIpInfo", response => completed.SetResult(response), null);

            // A retry limit of 2 gives three attempts, each refused. The delegate returns the URL
            // unchanged and only counts the calls.
            client.BeginObtainPage(new HttpRequestParams("http://127.0.0.1:" + deadPort + "/json/", new ProxyServerEmpty(), string.Empty, 2, 5, 10,
                (url, retryCount, location) => { attempts++; return url; }));

            HttpClientResponse<string> result = Wait(completed);
            Assert.False(result.IsSuccess);
            Assert.NotNull(result.Exception);
            Assert.Equal(3, attempts);
        }

        [Fact]
        public void AbortEndsAWaitingRequestAsAFailure()
        {
            // Silent makes the server record the request and then hold the connection without
            // answering, so the client stays waiting.
            using (var server = new LoopbackHttpServer(new byte[0]) { Silent = true })
            {
                var collection = new AbortableCollection();
                var completed = new TaskCompletionSource<HttpClientResponse<string>>();
                var client = new HttpClient("VerifyLogin", response => completed.SetResult(response), collection);

                client.BeginObtainPage(new HttpRequestParams(server.Url("/"), new ProxyServerEmpty(), string.Empty, 10, 60, 60, null));
                // Take blocks until the server has the request, so the abort below hits a request
                // that is in flight while the client is registered.
                server.Requests.Take();
                Assert.Single(collection.Items);
                client.Abort();

                HttpClientResponse<string> result = Wait(completed);
                Assert.False(result.IsSuccess);
                // The aborted request ends as a failure carrying an OperationCanceledException,
                // and the client unregisters.
                Assert.IsAssignableFrom<OperationCanceledException>(result.Exception);
                Assert.Empty(collection.Items);
            }
        }

        [Fact]
        public void ParametersArePostedThroughTheHttpProxy()
        {
            using (var proxy = new LoopbackHttpServer(Encoding.UTF8.GetBytes("PPTP|secret")))
            {
                var completed = new TaskCompletionSource<HttpClientResponse<string>>();
                var client = new HttpClient("VerifyLogin", response => completed.SetResult(response), null);

                // The host name is never resolved: the proxy receives the whole URL.
                client.BeginObtainPage(new HttpRequestParams("http://vpn-auth.test/pptpfetch/?ng=1", new ProxyServerHttp("127.0.0.1", proxy.Port, false, null, null),
                    "u=user&p=pass", 0, 5, 10, null));

                HttpClientResponse<string> result = Wait(completed);
                Assert.Equal("PPTP|secret", result.Data);
                string request = proxy.Requests.Take();
                // Through the proxy, the request line carries the absolute URL instead of just the
                // path.
                Assert.StartsWith("POST http://vpn-auth.test/pptpfetch/?ng=1 HTTP/1.1", request);
                // The body follows the blank line that ends the head.
                Assert.EndsWith("\r\n\r\nu=user&p=pass", request);
            }
        }

        [Theory]
        [InlineData("https://a/json/?t=5", "https://a/json/?t=5&tls=true")]
        [InlineData("https://a/clientapi/json-gz/load", "https://a/clientapi/json-gz/load?tls=true")]
        [InlineData("https://a/pptpfetch/?", "https://a/pptpfetch/?tls=true")]
        public void AddNewFlagAppendsAQueryParameter(string url, string expected)
        {
            // A URL with a query gets "&" and the flag, and one without a query gets "?" and the
            // flag. A URL ending in "?" gets the flag straight after it.
            Assert.Equal(expected, HttpClient.AddNewFlag(url, "tls=true"));
        }
    }
}
