/*
 * Checks the interface-text lookup against a translation file written beside the application, and
 * checks how the shared HTTP client handles an authorization token. The translation tests write a
 * file for an invented audience and locale, switch the process-wide translation context to it and
 * compare the text they look up. Each test then deletes the file and restores the default context.
 * The HTTP test first makes an authorized request fail, then serves a plain request on a local
 * listener and inspects its headers.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Http;
using ProFitStringEnums;
using Xunit;

namespace ProFit.Tests.FrameworkComponents
{
    /// <summary>
    /// Interface text looked up through UITranslator for the translation context's target audience
    /// and locale, from the StringsForProFit folder beside the application.
    /// </summary>
    [Collection("TranslationContext")]
    public class FrameworkComponentsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetDirectoryName(typeof(UITranslator).Assembly.Location), "StringsForProFit");
        private readonly string _file;

        public FrameworkComponentsTests()
        {
            // Named from the audience and locale the tests set, Test Audience and xx.
            _file = Path.Combine(_folder, "ProFit.Test Audience.xx.txt");
        }

        /// <summary>
        /// xUnit calls this after each test, on the instance that ran it; restoring Default and en
        /// keeps the invented context from leaking into later tests.
        /// </summary>
        public void Dispose()
        {
            File.Delete(_file);
            TranslationContext.SetContext("Default", "en");
        }

        [Fact]
        public void TextComesFromTheContextsTranslationsAndAKeyTheyLackComesBackAsItIs()
        {
            Directory.CreateDirectory(_folder);
            // The second line has no equals sign, and the key lookups below must still work in
            // spite of it.
            File.WriteAllLines(_file, new[] { "ERR_GENERAL_TITLE=Test title {0}", "not a line of the file" });

            TranslationContext.SetContext("Test Audience", "xx");

            Assert.Equal("Test title {0}", UITranslator.GetString(ProFitStringKeys.ERR_GENERAL_TITLE));
            Assert.Equal("Test title 3", UITranslator.GetFormattedString(ProFitStringKeys.ERR_GENERAL_TITLE, "3"));
            // GetName has no line in the file, so its own key name comes back.
            Assert.Equal("GetName", UITranslator.GetString(ProFitStringKeys.GetName));
            // The normalized text is always the default audience's English, whatever the context.
            Assert.Equal("ERR_GENERAL_TITLE", UITranslator.GetNormalizedString(ProFitStringKeys.ERR_GENERAL_TITLE));
        }

        [Fact]
        public void AChangedContextRebuildsTheTranslator()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllLines(_file, new[] { "ERR_GENERAL_TITLE=Test title" });
            // Reading under the default context first builds a translator that the switch below
            // must replace.
            TranslationContext.SetContext("Default", "en");
            Assert.Equal("ERR_GENERAL_TITLE", UITranslator.GetString(ProFitStringKeys.ERR_GENERAL_TITLE));

            TranslationContext.SetContext("Test Audience", "xx");

            Assert.Equal("Test title", UITranslator.GetString(ProFitStringKeys.ERR_GENERAL_TITLE));
        }
    }

    /// <summary>
    /// The one HttpClient the program shares for its cloud and web requests.
    /// </summary>
    public class HttpClientInstanceTests
    {
        [Fact]
        public async Task AFailedAuthorizedRequestLeavesNoTokenOnTheNextRequest()
        {
            // Port 0 lets the system pick a free port; stopping the probe leaves nothing listening
            // on it, so the connection to the url is refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            // Nothing listens yet, so the authorized request fails.
            await HttpClientInstance.GetWithAuthorizationHeaderAsync(url, "token", "test");

            using var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            // Accepting starts before the request is sent, so the listener is already waiting for
            // it.
            var received = server.GetContextAsync();
            var reply = HttpClientInstance.GetAsync(url);
            var context = await received;
            string authorization = context.Request.Headers["Authorization"];
            context.Response.Close();
            await reply;

            Assert.Null(authorization);
        }
    }
}
