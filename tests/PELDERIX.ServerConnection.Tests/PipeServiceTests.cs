/*
 * Calls PipePrintAgentApiService in-process to check the proxy detection, the proxy test and the
 * event pushes. The proxy settings are saved in the shared config, so each test clears them.
 */
using PELDERIX.PrintAgent3.Models.Interfaces;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PELDERIX.ServerConnection.Tests
{
    /// <summary>
    /// The pipe services' calls that have behaviour of their own, made in-process as the pipe
    /// would make them (Mono's WCF has no duplex named-pipe client).
    /// </summary>
    public class PipeServiceTests
    {
        /// <summary>
        /// The AppManager is never started, so only the calls made here act on it.
        /// </summary>
        private readonly PipePrintAgentApiService api = new PipePrintAgentApiService(new AppManager());

        public PipeServiceTests()
        {
            Settings.CreateAndInitConfig();
        }

        [Fact]
        public void DetectProxyTriesDirectThenDefaultThenSavedProxy()
        {
            using (new StandIn())
            {
                Environment.SetEnvironmentVariable("http_proxy", StandIn.Url);
                try
                {
                    var direct = api.DetectProxy();
                    Assert.True(direct.IsSuccess, direct.Details);
                    Assert.Equal("Direct Connection successful.", direct.Message);
                }
                finally
                {
                    // Cleared in finally, so the later calls and tests don't inherit the variable.
                    Environment.SetEnvironmentVariable("http_proxy", null);
                }
                // The saved proxy points at localhost port 8089; the details show that the
                // manual-proxy check ran.
                api.SaveProxyCredentials(true, "localhost", "8089", false, null, null, null);
                var saved = api.DetectProxy();
                Assert.True(saved.IsSuccess, saved.Details);
                Assert.StartsWith("Checking for connection manual proxy credentials", saved.Details);
            }
            var none = api.DetectProxy();
            // Cleared before the asserts, so a failed assert can't leave the proxy saved for the
            // other tests.
            api.SaveProxyCredentials(false, null, null, false, null, null, null);
            Assert.False(none.IsSuccess);
            // With no server up, each of the three attempts fails and adds one "Failed to connect"
            // to the details.
            Assert.Equal(3, Regex.Matches(none.Details, "Failed to connect").Count);
        }

        [Fact]
        public void TestProxyCredentialsGoesThroughTheGivenProxy()
        {
            using (new StandIn())
            {
                var through = api.TestProxyCredentials(true, "localhost", "8089", true, "alice", "s3cret!", "");
                Assert.True(through.IsSuccess, through.Details);
                // Nothing is expected to accept on port 8091, so the connection is refused and the
                // message says so.
                var refused = api.TestProxyCredentials(true, "localhost", "8091", false, null, null, null);
                Assert.False(refused.IsSuccess);
                Assert.Contains("refused", refused.Message);
            }
        }

        [Fact]
        public void AddEventReachesTheLogAndEachListenerAndDropsOneThatHasGone()
        {
            var listener = new Listener();
            var gone = new Listener() { Gone = true };
            // The gone listener is registered first, so the test shows that a throwing listener
            // doesn't stop the push to those after it.
            EventLogging.Register(EventLogging.MessageListeners, gone);
            EventLogging.Register(EventLogging.MessageListeners, listener);

            api.AddEvent("Opened UI Interface");
            // The events service returns the same stored log that Write appends to.
            Assert.Equal("Opened UI Interface", new PipePrintAgentEventsService().EventLog().Last().Message);
            Assert.Equal("Opened UI Interface", listener.Log.Last().Message);
            Assert.DoesNotContain(gone, EventLogging.MessageListeners);
        }
    }
}
