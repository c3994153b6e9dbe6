/*
 * Wraps one lazily created HttpClient, shared by the whole process, in static GET, POST, PUT and
 * PATCH helpers. Each public helper builds a request delegate and passes it to
 * PerformHttpRequestAsync along with the URI, the caller name, an optional delay and an optional
 * mock response. That method either runs the delegate or skips it, logs the status and elapsed
 * time, and turns any exception thrown inside into an empty-bodied RequestTimeout result. The
 * plain helpers keep the reply body only on a success status, while the ErrorsReturned variants
 * keep it for every status. All calls share the client, the logger and one stopwatch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace ProFit.Framework.Components.Http
{
    /// <summary>
    /// Singleton for ProFit <see cref="HttpClient"/> instance
    /// </summary>
    public static class HttpClientInstance
    {
        /// <summary>
        /// Status returned for every exception caught in PerformHttpRequestAsync. A caller sees a
        /// failed connection, a client timeout or a failed body read as the same RequestTimeout
        /// with an empty string, and only the logged error line tells these apart from a real 408
        /// reply.
        /// </summary>
        private const HttpStatusCode ExceptionStatusCode = HttpStatusCode.RequestTimeout;

        /// <summary>
        /// Lazy's default thread-safe mode builds the client once, on the first read of Instance.
        /// It is not disposed here, so every request reuses it.
        /// </summary>
        private static readonly Lazy<HttpClient> _httpClient = new(() => new());
        /// <summary>
        /// Shared by every call: each PerformHttpRequestAsync restarts it on entry and stops it in
        /// finally. With overlapping requests, the logged runtime is the time since the latest
        /// restart, not necessarily that request's own.
        /// </summary>
        private static readonly Stopwatch _httpStopwatch = new();
        private static readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(HttpClientInstance));

        /// <summary>
        /// Property to get the instance of <see cref="HttpClient"/>
        /// </summary>
        public static HttpClient Instance => _httpClient.Value;

        /// <summary>
        /// The compiler fills callerName with the calling member's name, and it appears only in log
        /// lines. A non-success reply keeps its status but drops its body, so a 404 comes back as
        /// an empty string with NotFound.
        /// </summary>
        public static async Task<StringHttpResponse> GetAsync(
            string uri,
            [CallerMemberName] string callerName = null,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            return await PerformHttpRequestAsync(async () =>
            {
                // The using disposes the response when the delegate returns, after the body has
                // been read into a string.
                using var response = await Instance.GetAsync(uri).ConfigureAwait(false);

                string responseString;

                if (response.IsSuccessStatusCode)
                {
                    responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                else
                {
                    responseString = string.Empty;
                }

                return new StringHttpResponse(responseString, response.StatusCode);
            }, uri, callerName, simulatedConnectionDelay, mockResponse)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a GET with a bearer token set on the request's own headers for the
        /// duration of the call.
        /// </summary>
        public static async Task<StringHttpResponse> GetWithAuthorizationHeaderAsync(
            string uri,
            string authorizationToken,
            string callerName,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            // callerName has no CallerMemberName default here, so it is whatever the caller
            // passes, and a null is logged as an empty string.
            return await PerformHttpRequestAsync(async () =>
            {
                using var getRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

                // The token lives on this request only, so other requests on the shared client
                // never carry it.
                getRequestMessage.Headers.Authorization = new System.Net.Http.Headers
                    .AuthenticationHeaderValue("Bearer", authorizationToken);

                var response = await Instance.SendAsync(getRequestMessage).ConfigureAwait(false);

                string responseString;

                if (response.IsSuccessStatusCode)
                {
                    responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                else
                {
                    responseString = string.Empty;
                }

                // Clears the token after a completed reply; if the send or read throws, the
                // message holding it is disposed anyway.
                getRequestMessage.Headers.Authorization = null;

                return new StringHttpResponse(responseString, response.StatusCode);
            }, uri, callerName, simulatedConnectionDelay, mockResponse)
                .ConfigureAwait(false);
        }

        public static async Task<StringHttpResponse> PostAsync(
            string uri,
            string json,
            [CallerMemberName] string callerName = null,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            // The content is created before PerformHttpRequestAsync runs, so a null json makes the
            // StringContent constructor throw straight to the caller instead of becoming a
            // RequestTimeout result.
            using var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
            // Awaiting inside the using scope keeps the content alive until the send completes; it
            // is disposed only after the private overload returns.
            return await PostAsync(
                uri,
                stringContent,
                callerName,
                simulatedConnectionDelay,
                mockResponse)
                .ConfigureAwait(false);
        }

        public static async Task<StringHttpResponse> PostAsync(
            string uri,
            string json,
            IEnumerable<KeyValuePair<string, string>> headers,
            [CallerMemberName] string callerName = null,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            using var stringContent = new StringContent(json, Encoding.UTF8, "application/json");

            // Null headers are skipped. The values go onto the content's headers, not the
            // request's, and Add checks them outside PerformHttpRequestAsync, so a rejected
            // header, such as a second Content-Type, throws to the caller.
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    stringContent.Headers.Add(header.Key, header.Value);
                }
            }

            return await PostAsync(
                uri,
                stringContent,
                callerName,
                simulatedConnectionDelay,
                mockResponse)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Posts JSON with a bearer token held on the request's own headers during the
        /// call.
        /// </summary>
        public static async Task<StringHttpResponse> PostWithAuthorizationHeaderAsync(
            string uri,
            string json,
            string authorizationToken,
            [CallerMemberName] string callerName = null,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            // Wraps json as UTF-8 application/json and hands it to the private overload, which
            // sets the bearer token on its own request message.
            using var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
            return await PostWithAuthorizationHeaderAsync(
                uri,
                stringContent,
                authorizationToken,
                callerName,
                simulatedConnectionDelay,
                mockResponse)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike PostAsync, the reply body is kept for every status, so callers can read error
        /// payloads the server sends with a failure code.
        /// </summary>
        public static async Task<StringHttpResponse> PostWithErrorsReturnedAsync(
            string uri,
            string json,
            [CallerMemberName] string callerName = null,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            using var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
            return await PostWithErrorsReturnedAsync(
                uri,
                stringContent,
                callerName,
                simulatedConnectionDelay,
                mockResponse)
                .ConfigureAwait(false);
        }

        public static async Task<StringHttpResponse> PostWithErrorsReturnedAsync(
            string uri,
            string json,
            IEnumerable<KeyValuePair<string, string>> headers,
            [CallerMemberName] string callerName = null,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            using var stringContent = new StringContent(json, Encoding.UTF8, "application/json");

            // Header handling matches the PostAsync overload with headers: null is skipped, and
            // invalid entries throw before any request is made.
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    stringContent.Headers.Add(header.Key, header.Value);
                }
            }

            return await PostWithErrorsReturnedAsync(
                uri,
                stringContent,
                callerName,
                simulatedConnectionDelay,
                mockResponse)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// urlContent is sent exactly as given with the form content type; nothing is encoded here,
        /// so a value such as a=1&amp;b=x%20y must arrive already encoded. It takes the plain POST
        /// path, so failure bodies are dropped.
        /// </summary>
        public static async Task<StringHttpResponse> PostWithEncodedUrlAsync(
            string uri,
            string urlContent,
            [CallerMemberName] string callerName = null,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            using var stringContent = new StringContent(urlContent, Encoding.UTF8, "application/x-www-form-urlencoded");
            return await PostAsync(uri, stringContent, callerName, simulatedConnectionDelay, mockResponse)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Used by both the json and form POST helpers. The content belongs to the caller, whose
        /// using disposes it once this method's awaited result is back.
        /// </summary>
        private static async Task<StringHttpResponse> PostAsync(
            string uri,
            StringContent httpContent,
            string callerName,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            return await PerformHttpRequestAsync(async () =>
            {
                var response = await Instance.PostAsync(uri, httpContent).ConfigureAwait(false);

                string responseString;

                if (response.IsSuccessStatusCode)
                {
                    responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                else
                {
                    responseString = string.Empty;
                }

                return new StringHttpResponse(responseString, response.StatusCode);
            }, uri, callerName, simulatedConnectionDelay, mockResponse)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Same token handling as the GET variant: the token is set on this request's own headers
        /// only.
        /// </summary>
        private static async Task<StringHttpResponse> PostWithAuthorizationHeaderAsync(
            string uri,
            StringContent httpContent,
            string authorizationToken,
            string callerName,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            return await PerformHttpRequestAsync(async () =>
            {
                // Disposing this message at the end of the delegate also disposes the caller's
                // content.
                using var postRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri) { Content = httpContent };
                postRequestMessage.Headers.Authorization = new System.Net.Http.Headers
                    .AuthenticationHeaderValue("Bearer", authorizationToken);

                var response = await Instance.SendAsync(postRequestMessage).ConfigureAwait(false);

                string responseString;

                if (response.IsSuccessStatusCode)
                {
                    responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                else
                {
                    responseString = string.Empty;
                }

                postRequestMessage.Headers.Authorization = null;

                return new StringHttpResponse(responseString, response.StatusCode);
            }, uri, callerName, simulatedConnectionDelay, mockResponse)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the body whatever the status: a 400 carrying a JSON error object returns that JSON
        /// with BadRequest, where the plain POST path would return an empty string.
        /// </summary>
        private static async Task<StringHttpResponse> PostWithErrorsReturnedAsync(
            string uri,
            StringContent httpContent,
            string callerName,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            return await PerformHttpRequestAsync(async () =>
            {
                var response = await Instance.PostAsync(uri, httpContent).ConfigureAwait(false);

                return new StringHttpResponse(await response.Content.ReadAsStringAsync().ConfigureAwait(false), response.StatusCode);
            }, uri, callerName, simulatedConnectionDelay, mockResponse)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Both the content and the message are built inside the delegate, so a mock response skips
        /// building them. A null json throws inside PerformHttpRequestAsync and comes back as an
        /// empty RequestTimeout result rather than as an exception.
        /// </summary>
        public static async Task<StringHttpResponse> PutAsync(
            string uri,
            string json,
            [CallerMemberName] string callerName = null,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            return await PerformHttpRequestAsync(async () =>
            {
                using var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                // new HttpMethod("PUT") compares equal to HttpMethod.Put; the usings dispose both
                // the message and its content when the delegate ends.
                using var httpRequest = new HttpRequestMessage(new HttpMethod("PUT"), uri) { Content = stringContent };
                var response = await Instance.SendAsync(httpRequest).ConfigureAwait(false);

                string responseString;

                if (response.IsSuccessStatusCode)
                {
                    responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                else
                {
                    responseString = string.Empty;
                }

                return new StringHttpResponse(responseString, response.StatusCode);
            }, uri, callerName, simulatedConnectionDelay, mockResponse)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Content and headers are built before the delegate runs, so header errors and a null json
        /// throw to the caller. The body is then kept for every status, as in
        /// PostWithErrorsReturnedAsync.
        /// </summary>
        public static async Task<StringHttpResponse> PutWithErrorsReturnedAsync(
            string uri,
            string json,
            IEnumerable<KeyValuePair<string, string>> headers,
            [CallerMemberName] string callerName = null,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            using var stringContent = new StringContent(json, Encoding.UTF8, "application/json");

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    stringContent.Headers.Add(header.Key, header.Value);
                }
            }

            return await PerformHttpRequestAsync(async () =>
            {
                var response = await Instance.PutAsync(uri, stringContent).ConfigureAwait(false);

                return new StringHttpResponse(await response.Content.ReadAsStringAsync().ConfigureAwait(false), response.StatusCode);
            }, uri, callerName, simulatedConnectionDelay, mockResponse)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Same shape as PutAsync but with the PATCH method: the content is built inside the
        /// delegate, and the body is kept only on success.
        /// </summary>
        public static async Task<StringHttpResponse> PatchAsync(
            string uri,
            string json,
            [CallerMemberName] string callerName = null,
            int simulatedConnectionDelay = 0,
            StringHttpResponse mockResponse = null)
        {
            return await PerformHttpRequestAsync(async () =>
            {
                using var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                using var httpRequest = new HttpRequestMessage(new HttpMethod("PATCH"), uri) { Content = stringContent };
                var response = await Instance.SendAsync(httpRequest).ConfigureAwait(false);

                string responseString;

                if (response.IsSuccessStatusCode)
                {
                    responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                else
                {
                    responseString = string.Empty;
                }

                return new StringHttpResponse(responseString, response.StatusCode);
            }, uri, callerName, simulatedConnectionDelay, mockResponse)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Central runner for every helper. A mock response replaces the real call entirely;
        /// otherwise the delegate runs. Either way one info line is logged, and any exception from
        /// the delay, the delegate or the info logging is caught and mapped to an empty-bodied
        /// ExceptionStatusCode result.
        /// </summary>
        private static async Task<StringHttpResponse> PerformHttpRequestAsync(
            Func<Task<StringHttpResponse>> httpRequest,
            string uri,
            string callerName,
            int simulatedConnectionDelay,
            StringHttpResponse mockResponse)
        {
            // Restarting resets the shared stopwatch to zero, so the elapsed time covers the
            // simulated delay, the mock wait or the real request.
            _httpStopwatch.Restart();
            try
            {
                // Zero or negative delays are skipped. A positive value waits that many
                // milliseconds before the request or mock; for example, 500 adds half a second.
                if (simulatedConnectionDelay > 0)
                {
                    await Task.Delay(simulatedConnectionDelay).ConfigureAwait(false);
                }

                // With a non-null mock, httpRequest is never invoked, so nothing is sent, and the
                // mock object itself is returned to the caller.
                var response = mockResponse;
                if (response is null)
                {
                    response = await httpRequest().ConfigureAwait(false);
                }
                else
                {
                    // Mocked replies wait a fixed 3000 ms on top of any simulated delay: a delay
                    // of 500 with a mock returns after about 3500 ms and is logged with Mocked:
                    // True.
                    await Task.Delay(3000).ConfigureAwait(false);
                }

                // InvariantCulture keeps number formatting the same on every machine, and a null
                // callerName prints as an empty string. For a mock, the status logged is the
                // mock's own.
                _log.Info(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} - URL: {1} - Status: {2} - Runtime: {3} - Mocked: {4}",
                    callerName ?? string.Empty,
                    uri,
                    response.HttpStatusCode,
                    _httpStopwatch.ElapsedMilliseconds,
                    mockResponse != null));

                return response;
            }
            catch (Exception ex)
            {
                // Catches any exception, including the TaskCanceledException HttpClient throws
                // when its timeout elapses. Only the message text is logged, and this line has no
                // status field.
                _log.Error(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} - URL: {1} - Runtime: {2} - Exception: {3}",
                    callerName ?? string.Empty,
                    uri,
                    _httpStopwatch.ElapsedMilliseconds,
                    ex.Message));
                // A new empty-bodied result carrying ExceptionStatusCode; on this path the mock,
                // if any, is not returned.
                return new StringHttpResponse(string.Empty, ExceptionStatusCode);
            }
            finally
            {
                // Stopping in finally halts the stopwatch on success and failure alike, until the
                // next call restarts it.
                _httpStopwatch.Stop();
            }
        }
    }
}
