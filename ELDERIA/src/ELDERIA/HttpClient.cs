/*
 * Fetches a URL over HTTP, with retries, and reports the outcome through a completion delegate.
 * BeginObtainPage and BeginObtainBinaryContent start ObtainAsync without awaiting it. ObtainAsync
 * registers the client in the abortable collection, builds one handler and one System.Net.Http
 * client with the request's proxy, and calls AttemptAsync until an attempt succeeds or the
 * attempts run out. It then unregisters the client and calls the delegate that matches the content
 * type. Each constructor sets only one of the two delegates, so the Begin method must match the
 * constructor that was used. The single _abortSource links Abort to every attempt and its
 * timeouts.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ELDERIA
{
    public interface IHttpClient
    {
        void Abort();
    }

    internal enum PageContentType
    {
        Html = 0,
        Binary = 1
    }

    /// <summary>
    /// Fetches one page or one binary body asynchronously, through the request's proxy, retrying
    /// as many times as the request asks. Each attempt's URL comes from the request's adjustUrl.
    /// The completion delegate is called once, on a pool thread, after the last attempt or an
    /// abort.
    /// </summary>
    public class HttpClient : IHttpClient, IAbortable
    {
        /// <summary>
        /// Appears in log lines and failure messages, and is passed to AdjustUrl as its third
        /// argument.
        /// </summary>
        private readonly string _location;
        private readonly Action<HttpClientResponse<string>> _pageCompleteDelegate;
        private readonly Action<HttpClientResponse<byte[]>> _binContentCompleteDelegate;
        private readonly IAbortableCollection _httpClientCollection;
        /// <summary>
        /// Cancellation cannot be undone, so after Abort any later Begin call on this instance
        /// fails at its first attempt check.
        /// </summary>
        private readonly CancellationTokenSource _abortSource = new CancellationTokenSource();

        public HttpClient(string location, Action<HttpClientResponse<string>> pageCompleteDelegate, IAbortableCollection httpClientCollection)
        {
            _location = location;
            _pageCompleteDelegate = pageCompleteDelegate;
            _httpClientCollection = httpClientCollection;
        }

        public HttpClient(string location, Action<HttpClientResponse<byte[]>> binContentCompleteDelegate, IAbortableCollection httpClientCollection)
        {
            _location = location;
            _binContentCompleteDelegate = binContentCompleteDelegate;
            _httpClientCollection = httpClientCollection;
        }

        /// <summary>
        /// Set only by a successful attempt. On failure the delegate receives whatever this already
        /// held, which is null for a fresh instance.
        /// </summary>
        public string ResponseBodyHTTPContent { get; private set; }

        public byte[] ResponseBodyBinaryContent { get; private set; }

        /// <summary>
        /// Raised once for each failed attempt that was not ended by an abort.
        /// </summary>
        public event EventHandler<MessageArisedEventArgs> MessageArised;

        /// <summary>
        /// Raised before every attempt, so a handler can supply a different user agent on each try.
        /// </summary>
        public event EventHandler<UserAgentInitializeEventArgs> UserAgentInitialize;

        /// <summary>
        /// Appends flag as a query parameter: after "?" when the URL has no query yet, else after
        /// "&amp;". For example ("https://a/json/?t=5", "tls=true") gives "https://a/json/?t=5&amp;tls=true".
        /// </summary>
        public static string AddNewFlag(string url, string flag)
        {
            if (url.EndsWith("?") || url.EndsWith("&"))
            {
                return url + flag;
            }

            return url + (url.Contains("?") ? "&" : "?") + flag;
        }

        public void BeginObtainPage(HttpRequestParams request)
        {
            // Returns at the first await inside ObtainAsync; the result arrives only through the
            // completion delegate.
            ObtainAsync(request, PageContentType.Html);
        }

        public void BeginObtainBinaryContent(HttpRequestParams request)
        {
            ObtainAsync(request, PageContentType.Binary);
        }

        /// <summary>
        /// Stops the running attempt and any retries left; the completion delegate then reports a
        /// failure.
        /// </summary>
        public void Abort()
        {
            Logger.WriteLine(DebugSink.NetFlow, "HttpClient.Abort(): {0}", _location);
            _abortSource.Cancel();
        }

        /// <summary>
        /// Because this method is async void, callers cannot await it. Its outcome goes only to the
        /// completion delegate.
        /// </summary>
        private async void ObtainAsync(HttpRequestParams request, PageContentType contentType)
        {
            if (_httpClientCollection != null)
            {
                // Registered before the first await, so an abort sent through the collection can
                // reach this client for the whole fetch.
                _httpClientCollection.Add(this);
            }

            bool isSuccess = false;
            Exception exception = null;

            try
            {
                var handler = new SocketsHttpHandler();
                handler.Proxy = request.ProxyServer.WebProxy;
                // When the proxy is null, UseProxy is false and the connection goes direct. A null
                // ProxyServer throws here, and that exception is reported through the delegate as
                // a failure.
                handler.UseProxy = request.ProxyServer.WebProxy != null;

                using (var client = new System.Net.Http.HttpClient(handler))
                {
                    // An infinite client timeout leaves the two per-attempt timeouts in
                    // AttemptAsync as the only time limits.
                    client.Timeout = Timeout.InfiniteTimeSpan;

                    // One first attempt, then RetryAttemptCount more.
                    for (int retryCount = 0; retryCount <= request.RetryAttemptCount && !isSuccess; retryCount++)
                    {
                        // For example, RetryAttemptCount 2 runs retryCount 0, 1 and 2, which is up
                        // to three attempts. After Abort this throw goes to the outer catch and
                        // skips the remaining attempts.
                        _abortSource.Token.ThrowIfCancellationRequested();

                        // AdjustUrl receives the attempt number counted from 0, so a callback can
                        // vary the URL on retries.
                        string url = request.AdjustUrl != null ? request.AdjustUrl(request.Url, retryCount, _location) : request.Url;

                        try
                        {
                            await AttemptAsync(client, url, request, contentType);
                            isSuccess = true;
                            // Clears the error from an earlier failed attempt, so a success is
                            // reported with a null exception.
                            exception = null;
                        }
                        catch (Exception ex) when (!_abortSource.IsCancellationRequested)
                        {
                            // The filter leaves aborts uncaught here, so they end the loop.
                            // Otherwise only the last attempt's exception is kept.
                            exception = ex;
                            Logger.WriteLine(DebugSink.NetFlow, "HttpClient: attempt {0} to {1} failed: {2}", retryCount + 1, url, ex.Message);
                            OnMessageArised(new MessageArisedEventArgs(string.Format("Request {0} failed (attempt {1} of {2}): {3}",
                                _location, retryCount + 1, request.RetryAttemptCount + 1, ex.Message)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure caused by an abort is wrapped in OperationCanceledException with the
                // original as its inner exception. Other errors, such as a proxy setup failure,
                // are passed on unchanged.
                exception = _abortSource.IsCancellationRequested ? new OperationCanceledException("The request was aborted.", ex) : ex;
            }
            finally
            {
                if (_httpClientCollection != null)
                {
                    // Runs on every path, so the client leaves the collection before its delegate
                    // is called.
                    _httpClientCollection.Remove(this);
                }
            }

            // The delegate is reached exactly once for each ObtainAsync call.
            if (contentType == PageContentType.Html)
            {
                _pageCompleteDelegate(new HttpClientResponse<string>(ResponseBodyHTTPContent, isSuccess, exception));
            }
            else
            {
                _binContentCompleteDelegate(new HttpClientResponse<byte[]>(ResponseBodyBinaryContent, isSuccess, exception));
            }
        }

        /// <summary>
        /// A request with parameters is POSTed with them as a form body, one without is a GET. The
        /// first timeout covers the wait for the response headers, the second the body's reading.
        /// </summary>
        private async Task AttemptAsync(System.Net.Http.HttpClient client, string url, HttpRequestParams request, PageContentType contentType)
        {
            var message = new HttpRequestMessage(string.IsNullOrEmpty(request.Parameters) ? HttpMethod.Get : HttpMethod.Post, url);
            if (!string.IsNullOrEmpty(request.Parameters))
            {
                message.Content = new StringContent(request.Parameters, Encoding.UTF8, "application/x-www-form-urlencoded");
            }

            var userAgentArgs = new UserAgentInitializeEventArgs();
            // A fresh args object is created for each attempt. If a handler leaves UserAgent null
            // or empty, no User-Agent header is sent.
            OnUserAgentInitialize(userAgentArgs);
            if (!string.IsNullOrEmpty(userAgentArgs.UserAgent))
            {
                // The value is added as given, without header format parsing.
                message.Headers.TryAddWithoutValidation("User-Agent", userAgentArgs.UserAgent);
            }

            // Linked to the abort token, so either Abort or a timeout cancels both the send and
            // the body read.
            using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(_abortSource.Token))
            {
                // A value of 0 cancels at once. A negative value makes CancelAfter throw, which
                // counts as a failed attempt.
                timeoutSource.CancelAfter(TimeSpan.FromSeconds(request.TimeoutSeconds));

                // With ResponseHeadersRead, SendAsync finishes once the headers arrive, so the
                // first timeout does not include reading the body.
                using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, timeoutSource.Token))
                {
                    // A non-success status throws HttpRequestException, which counts as a failed
                    // attempt and is retried.
                    response.EnsureSuccessStatusCode();

                    // Restarts the timer from now. For example, with 30 and 60, the headers must
                    // arrive within 30 seconds, and the body then has 60 seconds more.
                    timeoutSource.CancelAfter(TimeSpan.FromSeconds(request.ReadWriteTimeoutSeconds));
                    byte[] body = await response.Content.ReadAsByteArrayAsync(timeoutSource.Token);

                    if (contentType == PageContentType.Html)
                    {
                        // Always decoded as UTF-8, whatever charset the response declares.
                        ResponseBodyHTTPContent = Encoding.UTF8.GetString(body);
                    }
                    else
                    {
                        ResponseBodyBinaryContent = body;
                    }
                }
            }
        }

        /// <summary>
        /// Raises MessageArised with this client as sender; with no subscribers nothing happens.
        /// </summary>
        protected virtual void OnMessageArised(MessageArisedEventArgs args)
        {
            if (MessageArised != null)
            {
                MessageArised(this, args);
            }
        }

        protected virtual void OnUserAgentInitialize(UserAgentInitializeEventArgs args)
        {
            if (UserAgentInitialize != null)
            {
                UserAgentInitialize(this, args);
            }
        }
    }

    /// <summary>
    /// One request: the URL (adjustUrl rewrites it for each attempt, given the attempt number from
    /// 0 and the client's location), the proxy, the form parameters (empty for a GET), how many
    /// retries follow a failed first attempt, and the two timeouts in seconds.
    /// </summary>
    public class HttpRequestParams
    {
        public HttpRequestParams(string url, IProxyServer proxyServer, string parameters, uint retryAttemptCount,
            int timeoutSeconds, int readWriteTimeoutSeconds, Func<string, int, string, string> adjustUrl)
        {
            Url = url;
            ProxyServer = proxyServer;
            Parameters = parameters;
            RetryAttemptCount = retryAttemptCount;
            TimeoutSeconds = timeoutSeconds;
            ReadWriteTimeoutSeconds = readWriteTimeoutSeconds;
            AdjustUrl = adjustUrl;
        }

        public string Url { get; private set; }
        public IProxyServer ProxyServer { get; private set; }
        public string Parameters { get; private set; }
        /// <summary>
        /// Unsigned, so the retry count cannot be negative; 0 means a single attempt.
        /// </summary>
        public uint RetryAttemptCount { get; private set; }
        public int TimeoutSeconds { get; private set; }
        public int ReadWriteTimeoutSeconds { get; private set; }
        public Func<string, int, string, string> AdjustUrl { get; private set; }
    }

    /// <summary>
    /// Data is the body on success. Exception is null on success and holds the last failure
    /// otherwise.
    /// </summary>
    public class HttpClientResponse<T>
    {
        public HttpClientResponse(T data, bool isSuccess, Exception exception)
        {
            Data = data;
            IsSuccess = isSuccess;
            Exception = exception;
        }

        public T Data { get; private set; }
        public bool IsSuccess { get; private set; }
        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// Carries text such as "Request X failed (attempt 1 of 3): reason", as built by ObtainAsync.
    /// </summary>
    public class MessageArisedEventArgs : EventArgs
    {
        public MessageArisedEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// A handler sets UserAgent; left empty, the request goes without one.
    /// </summary>
    public class UserAgentInitializeEventArgs : EventArgs
    {
        public string UserAgent { get; set; }
    }
}
