using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ProFit.Framework.Components.Http;
using ProFit.Framework.Configuration;

namespace ProFit.RemoteProgramming.Data.Firebase.Utils
{
    /// <summary>
    /// Provides the ability to turn any uri into a task with <c>StringHttpResponse</c> return.
    /// </summary>
    internal class HttpHelper
    {
        /// <summary>
        /// Static, so every HttpHelper instance shares the same cached delay.
        /// </summary>
        private static int? _simulatedDelay;
        /// <summary>
        /// Read once and cached for the whole process; a missing or unparsable
        /// "SimulatedCloudConnectionDelay" setting yields 0. Changing the setting afterwards has no
        /// effect until restart.
        /// </summary>
        private static int SimulatedConnectionDelay =>
            _simulatedDelay ?? (_simulatedDelay = Int32.TryParse(AppConfigSettings.GetAppSettingFromAnywhere("SimulatedCloudConnectionDelay"), NumberStyles.Any, CultureInfo.InvariantCulture, out int sim) ? sim : 0).Value;

        /// <summary>
        /// Guards swapping and reading the mock table, so a lookup never sees a half-applied
        /// assignment from another thread.
        /// </summary>
        private readonly object _mockResponsesLock = new object();
        /// <summary>
        /// We use _mockResponses to apply test responses that bypass HTTP requests by intercepting uris.
        /// </summary>
        private Dictionary<string, StringHttpResponse> _mockResponses;

        /// <summary>
        /// Constructs a new instance of the <c>HttpHelper</c> object.
        /// </summary>
        public HttpHelper()
        {
        }

        /// <summary>
        /// Await async response for Get.
        /// </summary>
        /// <param name="uri">The URI to get a response from.</param>
        /// <param name="callerName">The name of the calling method</param>
        /// <returns>The HTTP response.</returns>
        public Task<StringHttpResponse> GetAsync(string uri, [CallerMemberName] string callerName = null)
        {
            // Every request method passes the shared simulated delay and any canned response for
            // this exact uri; a null mock means the real request is made.
            return HttpClientInstance.GetAsync(
                uri,
                callerName,
                SimulatedConnectionDelay,
                GetMockedResponseIfApplicable(uri));
        }
        
        /// <summary>
        /// Same as GetAsync, but the token is sent in the Authorization header.
        /// </summary>
        public Task<StringHttpResponse> GetWithAuthorizationHeaderAsync(
            string uri,
            string authorizationToken,
            [CallerMemberName] string callerName = null)
        {
            return HttpClientInstance.GetWithAuthorizationHeaderAsync(
                uri,
                authorizationToken,
                callerName,
                SimulatedConnectionDelay,
                GetMockedResponseIfApplicable(uri));
        }

        /// <summary>
        /// Await async response for Post.
        /// </summary>
        /// <param name="uri">The URI to post to.</param>
        /// <param name="json">The body of content to post.</param>
        /// <param name="callerName">The name of the calling method</param>
        /// <returns>The HTTP response.</returns>
        public Task<StringHttpResponse> PostAsync(string uri, string json, [CallerMemberName] string callerName = null)
        {
            return HttpClientInstance.PostAsync(
                uri,
                json,
                callerName,
                SimulatedConnectionDelay,
                GetMockedResponseIfApplicable(uri));
        }

        /// <summary>
        /// Await async response for Post.
        /// </summary>
        /// <param name="uri">The URI to post to.</param>
        /// <param name="json">The body of content to post.</param>
        /// <param name="headers">Additional headers to add</param>
        /// <param name="callerName">The name of the calling method</param>
        /// <returns>The HTTP response.</returns>
        public Task<StringHttpResponse> PostAsync(string uri, string json, IEnumerable<KeyValuePair<string, string>> headers, [CallerMemberName] string callerName = null)
        {
            return HttpClientInstance.PostAsync(
                uri,
                json,
                headers,
                callerName,
                SimulatedConnectionDelay,
                GetMockedResponseIfApplicable(uri));
        }

        /// <summary>
        /// Same as PostAsync, but the token is sent in the Authorization header.
        /// </summary>
        public Task<StringHttpResponse> PostWithAuthorizationHeaderAsync(
            string uri,
            string json,
            string authorizationToken,
            [CallerMemberName] string callerName = null)
        {
            return HttpClientInstance.PostWithAuthorizationHeaderAsync(
                uri,
                json,
                authorizationToken,
                callerName,
                SimulatedConnectionDelay,
                GetMockedResponseIfApplicable(uri));
        }

        /// <summary>
        /// Awaits an asynchronous post that has a clear return response.
        /// Since .net does not like throwing an error on 400 or 401, we need our own HTTP requests that do not
        /// throw errors on code 4XX.
        /// </summary>
        /// <param name="uri">The URI to post to.</param>
        /// <param name="json">The body of content to post.</param>
        /// <param name="callerName">The name of the calling method</param>
        /// <returns>The HTTP response.</returns>
        public Task<StringHttpResponse> PostWithErrorsReturnedAsync(
            string uri,
            string json,
            [CallerMemberName] string callerName = null)
        {
            return HttpClientInstance.PostWithErrorsReturnedAsync(
                uri,
                json,
                callerName,
                SimulatedConnectionDelay,
                GetMockedResponseIfApplicable(uri));
        }

        /// <summary>
        /// Awaits an asynchronous post that has a clear return response.
        /// Since .net does not like throwing an error on 400 or 401, we need our own HTTP requests that do not
        /// throw errors on code 4XX.
        /// </summary>
        /// <param name="uri">The URI to post to.</param>
        /// <param name="json">The body of content to post.</param>
        /// <param name="headers">Additional headers to add</param>
        /// <param name="callerName">The name of the calling method</param>
        /// <returns>The HTTP response.</returns>
        public Task<StringHttpResponse> PostWithErrorsReturnedAsync(string uri, string json, IEnumerable<KeyValuePair<string, string>> headers, [CallerMemberName] string callerName = null)
        {
            return HttpClientInstance.PostWithErrorsReturnedAsync(
                uri,
                json,
                headers,
                callerName,
                SimulatedConnectionDelay,
                GetMockedResponseIfApplicable(uri));
        }

        /// <summary>
        /// Posts urlContent as a form-encoded body rather than JSON.
        /// </summary>
        public Task<StringHttpResponse> PostWithEncodedUrlAsync(
            string uri,
            string urlContent,
            [CallerMemberName] string callerName = null)
        {
            return HttpClientInstance.PostWithEncodedUrlAsync(
                uri,
                urlContent,
                callerName,
                SimulatedConnectionDelay,
                GetMockedResponseIfApplicable(uri));
        }

        /// <summary>
        /// Awaits an asynchronous put call to a REST service.
        /// </summary>
        /// <param name="uri">The URI to put to.</param>
        /// <param name="json">The body of content to put.</param>
        /// <param name="callerName">The name of the calling method</param>
        /// <returns>The HTTP response.</returns>
        public Task<StringHttpResponse> PutAsync(string uri, string json, [CallerMemberName] string callerName = null)
        {
            return HttpClientInstance.PutAsync(
                uri,
                json,
                callerName,
                SimulatedConnectionDelay,
                GetMockedResponseIfApplicable(uri));
        }

        /// <summary>
        /// Awaits an asynchronous put call to a REST service. If an error occurs, the return response still gets returned.
        /// </summary>
        /// <param name="uri">The URI to put to.</param>
        /// <param name="json">The body of content to put.</param>
        /// <param name="headers">Additional headers to add</param>
        /// <param name="callerName">The name of the calling method</param>
        /// <returns>The HTTP response.</returns>
        public Task<StringHttpResponse> PutWithErrorsReturnedAsync(string uri, string json, IEnumerable<KeyValuePair<string, string>> headers, [CallerMemberName] string callerName = null)
        {
            return HttpClientInstance.PutWithErrorsReturnedAsync(
                uri,
                json,
                headers,
                callerName,
                SimulatedConnectionDelay,
                GetMockedResponseIfApplicable(uri));
        }

        /// <summary>
        /// Awaits an asynchronous patch call to a REST service.
        /// </summary>
        /// <param name="uri">The URI to patch to.</param>
        /// <param name="json">The body of content to patch.</param>
        /// <param name="callerName">The name of the calling method</param>
        /// <returns>The HTTP response.</returns>
        public Task<StringHttpResponse> PatchAsync(string uri, string json, [CallerMemberName] string callerName = null)
        {
            return HttpClientInstance.PatchAsync(
                uri,
                json,
                callerName,
                SimulatedConnectionDelay,
                GetMockedResponseIfApplicable(uri));
        }

        /// <summary>
        /// Replaces the whole table rather than merging; passing null turns mocking off. The
        /// dictionary is stored by reference, so a caller changing it later changes the lookups.
        /// </summary>
        public void ApplyMockResponses(Dictionary<string, StringHttpResponse> mockResponses)
        {
            lock (_mockResponsesLock)
            {
                _mockResponses = mockResponses;
            }
        }

        /// <summary>
        /// Matching is an exact key lookup on the full uri string, so a query string or casing
        /// difference misses the mock. Returns null when no table is set or the uri has no entry.
        /// </summary>
        public StringHttpResponse GetMockedResponseIfApplicable(string uri)
        {
            StringHttpResponse mockResponse = null;
            lock (_mockResponsesLock)
            {
                // The null-conditional skips the lookup entirely while no table has been applied.
                _mockResponses?.TryGetValue(uri, out mockResponse);
            }

            return mockResponse;
        }
    }
}
