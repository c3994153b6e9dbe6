/*
 * A test window that overrides cloud service responses for each endpoint with a chosen HTTP
 * status. Each override is a MockResponseContext shown in a list. Acquiring one adds it to the
 * active list and pushes the whole set of overrides to CloudServiceManager. Disposing one removes
 * it and pushes the smaller set. ApplyMockResponses also keeps the endpoint picker showing only
 * endpoints that have no override. Closing the window releases every context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using ProFit.Framework.Components.Http;
using ProFit.RemoteProgramming.Data.Enums;

namespace ProFit.Application.Main.Windows
{
    /// <summary>
    /// Interaction logic for HTTPToolkitWindow.xaml
    /// </summary>
    public partial class HTTPToolkitWindow : Window
    {
        public HTTPToolkitWindow()
        {
            InitializeComponent();

            //populate endpoints to endpoint list box
            foreach (Endpoint endpoint in Enum.GetValues(typeof(Endpoint)))
            {
                endpoints.Items.Add(endpoint);
            }

            // The status picker offers every HttpStatusCode value.
            httpResponse.ItemsSource = Enum.GetValues(typeof(HttpStatusCode));

            //set default StringHttpResponse mock responses
            ProFitController.Instance.CloudServiceManager.ApplyMockResponses(null);
        }

        private void AcquireMockResponseContext_Click(object sender, RoutedEventArgs e)
        {
            // Both an endpoint and a status must be selected; otherwise the click does nothing.
            if (endpoints.SelectedItem == null || httpResponse.SelectedValue == null)
                return;

            // The selected items are turned back into enum values through their names with
            // ToString and Enum.TryParse.
            if(Enum.TryParse(endpoints.SelectedItem.ToString(), out Endpoint endpoint) && 
               Enum.TryParse(httpResponse.SelectedValue.ToString(), out HttpStatusCode httpStatusCode))
            {
                mockResponseContexts.Items.Add(AcquireMockResponseContext(endpoint, new StringHttpResponse(null, httpStatusCode)));
                endpoints.UnselectAll();
            }
        }

        private void ReleaseSelected_Click(object sender, RoutedEventArgs e)
        {
            // GetSelectedContexts copies the selection first, because DisposeContext removes rows
            // from the list box while the loop runs.
            GetSelectedContexts().ForEach((IDisposable ctx) => { DisposeContext(ctx); } );
        }

        private void ReleaseAll_Click(object sender, RoutedEventArgs e)
        {
            // Selecting every row lets Release All reuse the same path as Release Selected.
            mockResponseContexts.SelectAll();
            GetSelectedContexts().ForEach((IDisposable ctx) => { DisposeContext(ctx); });
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Contexts are released before the base handler runs, so they are dropped even if
            // another Closing handler cancels the close.
            ReleaseAll_Click(null, null);
            base.OnClosing(e);
        }

        private List<IDisposable> GetSelectedContexts()
        {
            List<IDisposable> selectedContexts = new List<IDisposable>();
            foreach (IDisposable context in mockResponseContexts.SelectedItems)
            {
                selectedContexts.Add(context);
            }
            return selectedContexts;
        }

        private void DisposeContext(IDisposable context)
        {
            // Dispose calls back into ReleaseMockResponseContext, which reapplies the overrides
            // and refreshes the endpoint picker before the row is removed here.
            context.Dispose();
            mockResponseContexts.Items.Remove(context);
        }

        //cloud responses
        private readonly object _lockMockResponseContexts = new object();
        /// <summary>
        /// The active overrides, guarded by _lockMockResponseContexts. The list box holds the same
        /// objects, but only for display.
        /// </summary>
        private readonly List<MockResponseContext> _activeMockResponseContexts = new List<MockResponseContext>();

        private MockResponseContext AcquireMockResponseContext(Endpoint endpoint, StringHttpResponse mockResponse)
        {
            lock (_lockMockResponseContexts)
            {
                // Only one override per endpoint is allowed. A second request for an endpoint that
                // is already overridden returns null and changes nothing.
                if (_activeMockResponseContexts.Any(x => x.Endpoint == endpoint))
                    return null;

                var mockResponseContext = new MockResponseContext(this, endpoint, mockResponse);
                _activeMockResponseContexts.Add(mockResponseContext);
                // This runs inside the lock, so the set sent to CloudServiceManager matches the
                // list at that moment.
                ApplyMockResponses();
                return mockResponseContext;
            }
        }

        private void ReleaseMockResponseContext(MockResponseContext context)
        {
            lock (_lockMockResponseContexts)
            {
                // Remove returns false for a context that was already released, so releasing it
                // again does not reapply the overrides.
                if (_activeMockResponseContexts.Remove(context))
                    ApplyMockResponses();
            }
        }

        /// <summary>
        /// A handle for one endpoint override; disposing it removes the override through the window
        /// that created it.
        /// </summary>
        private class MockResponseContext : IDisposable
        {
            private HTTPToolkitWindow _httpToolkitWindow;

            public MockResponseContext(HTTPToolkitWindow httpToolkitWindow, Endpoint endpoint, StringHttpResponse mockResponse)
            {
                _httpToolkitWindow = httpToolkitWindow;
                Endpoint = endpoint;
                MockResponse = mockResponse;
            }

            public Endpoint Endpoint { get; }
            public StringHttpResponse MockResponse { get; }

            public void Dispose()
            {
                _httpToolkitWindow?.ReleaseMockResponseContext(this);
                // Clearing the back-reference makes a second Dispose a no-op.
                _httpToolkitWindow = null;
            }

            public override string ToString()
            {
                // Shows the endpoint name and the status name in brackets, for example
                // "[<endpoint>] - [NotFound]" for a 404.
                return $"[{Endpoint}] - [{MockResponse.HttpStatusCode}]";
            }
        }

        private void ApplyMockResponses()
        {
            // The map is rebuilt from the active list on every call rather than updated in place.
            var mockResponses = new Dictionary<Endpoint, StringHttpResponse>();

            foreach (MockResponseContext mockResponseContext in _activeMockResponseContexts)
                mockResponses[mockResponseContext.Endpoint] = mockResponseContext.MockResponse;

            // An empty set is sent as null, the same value the constructor uses to reset to the
            // default mock responses.
            ProFitController.Instance.CloudServiceManager.ApplyMockResponses(mockResponses.Count == 0 ? null : mockResponses);

            // Overridden endpoints are removed from the picker and the rest are re-added. A
            // released endpoint therefore reappears at the end of the list, not at its old
            // position.
            foreach (Endpoint endpoint in Enum.GetValues(typeof(Endpoint)))
            {
                var alreadyOverridden = _activeMockResponseContexts.Any(x => x.Endpoint == endpoint);
                var isShown = endpoints.Items.Contains(endpoint);

                if (alreadyOverridden && isShown)
                    endpoints.Items.Remove(endpoint);
                else
                {
                    if (!alreadyOverridden && !isShown)
                        endpoints.Items.Add(endpoint);
                }
            }
        }
    }
}
