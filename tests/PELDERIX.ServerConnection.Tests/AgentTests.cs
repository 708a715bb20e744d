/*
 * Drives an AppManager through PipePrintAgentApiService in-process, the way the pipe's calls reach
 * it. Settings, Remote and EventLogging are static, so the tests share them; each test cleans up
 * the proxy it sets or reads only what it has just caused. Start is never called, so no background
 * loop runs, and each status change comes from a call the test makes.
 */
using Newtonsoft.Json.Linq;
using PELDERIX.PrintAgent3.Models;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PELDERIX.ServerConnection.Tests
{
    /// <summary>
    /// The agent in-process, as the pipe's calls reach it, against the stand-in print server.
    /// </summary>
    public class AgentTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh AppManager but the
        /// same static state.
        /// </summary>
        private readonly AppManager app = new AppManager();
        private readonly PipePrintAgentApiService api;

        public AgentTests()
        {
            Settings.CreateAndInitConfig();
            api = new PipePrintAgentApiService(app);
        }

        [Fact]
        public void ConfigFileIsCreatedAndKeepsTheProxyPasswordEncrypted()
        {
            // Deleting the file and clearing LocalSetting makes CreateAndInitConfig build the file
            // from scratch.
            File.Delete(Settings.ConfigFilePath);
            Settings.LocalSetting = null;
            Settings.CreateAndInitConfig();
            Assert.True(File.Exists(Settings.ConfigFilePath));

            Assert.True(api.SaveProxyCredentials(true, "proxy.local", "3128", true, "alice", "s3cret!", "CORP"));
            var current = api.CurrentSettings();
            Assert.Equal(new[] { "proxy.local", "3128", "alice", "s3cret!", "CORP" }, new[] { current.ProxyServer, current.ProxyPort, current.ProxyUsername, current.ProxyPassword, current.ProxyDomain });
            var file = File.ReadAllText(Settings.ConfigFilePath);
            // The password must not appear in plain text in the file; a non-empty hash field
            // stands in its place.
            Assert.DoesNotContain("s3cret!", file);
            Assert.NotEqual("", (string)JObject.Parse(file)["ProxyPasswordHash"]);

            Settings.LocalSetting = null;
            // Reloading from the file proves the stored password decrypts back to the saved one.
            Settings.CreateAndInitConfig();
            Assert.True(Settings.LocalSetting.HasProxy);
            Assert.Equal("s3cret!", Settings.LocalSetting.ProxyPassword);
            // Clears the proxy so the other tests connect directly.
            Settings.SaveProxy(false, null, null, false, null, null, null);
        }

        [Fact]
        public void ConnectSavesTheServersUIdAndPushesEachStatus()
        {
            var listener = new Listener();
            // Nothing removes this listener unless a push to it throws, so it stays registered for
            // the rest of the run.
            EventLogging.Register(EventLogging.StatusListeners, listener);
            using (new StandIn())
            {
                api.Reconnect();
                Assert.Equal("Connected", api.CurrentConnectionStatus());
                Assert.NotEqual(Guid.Empty, api.CurrentPrintAgent().UId);
                // The UId the server gave has also been written to the config file.
                Assert.Equal(api.CurrentPrintAgent().UId, (Guid)JObject.Parse(File.ReadAllText(Settings.ConfigFilePath))["UId"]);
                Assert.Equal(StandIn.Url, api.UrlLinkForAdmin());
            }
            // A print pass that can't reach the server leaves the agent to connect again.
            api.Print();
            Assert.Equal("Disconnected", api.CurrentConnectionStatus());
            api.Reconnect();
            Assert.Equal("Disconnected", api.CurrentConnectionStatus());
            Assert.Contains(EventLogging.EventLog(), e => e.Message.StartsWith("Failed to connect"));
            // Traced: the first Reconnect pushes Connecting and Connected, Print pushes
            // Disconnected, and the second Reconnect pushes Connecting and Disconnected.
            Assert.Equal(new[] { "Connecting", "Connected", "Disconnected", "Connecting", "Disconnected" }, listener.Statuses);
        }

        [Fact]
        public void NegotiateFallsBackToTheConfiguredHostsWhenTheServerNamesNone()
        {
            // A one-shot listener at the same URL that names both hosts as empty strings.
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(StandIn.Url + "/");
                server.Start();
                server.BeginGetContext(result =>
                {
                    var response = server.EndGetContext(result).Response;
                    var body = Encoding.UTF8.GetBytes("{\"PrintServer\":\"\",\"ShipServer\":\"\"}");
                    response.ContentType = "application/json";
                    response.OutputStream.Write(body, 0, body.Length);
                    response.Close();
                }, null);
                // The 10 s bound makes a hang fail the test instead of blocking the run.
                var negotiate = Task.Run(() => Remote.NegotiateConnection().Result);
                Assert.True(negotiate.Wait(TimeSpan.FromSeconds(10)));
                // With the names empty, the print server falls back to the configured host, which
                // this test expects to be StandIn.Url.
                Assert.Equal(StandIn.Url, negotiate.Result.PrintServer);
            }
        }

        [Fact]
        public void PrintQueueListsTheAgentsJobsAndPrintConfirmsOnlyThosePrinted()
        {
            using (var server = new StandIn())
            {
                api.Reconnect();
                // The test host has no entry assembly, so Settings.Version fails and Remote's
                // client goes without its auth header: sign in as the agent here instead.
                var uid = Settings.PrintAgent.UId;
                Remote.ApiHttpClient.DefaultRequestHeaders.Add("X-SS-Auth", (string)server.SignIn(uid)["AuthToken"]);
                // One job targets the PDF printer and one a printer that doesn't exist, so the
                // pass has one success and one failure.
                var printed = server.AddJob("PDF", uid);
                var failed = server.AddJob("NoSuchPrinter", uid);
                Assert.Equal(new[] { printed, failed }, api.PrintQueue().Select(j => j.Id));

                api.Print();
                // Only the printed job gets a PrintedDT: the other threw before
                // Post_PrintCompleted was called.
                Assert.NotEqual(JTokenType.Null, server.Job(printed)["PrintedDT"].Type);
                Assert.Equal(JTokenType.Null, server.Job(failed)["PrintedDT"].Type);
                Assert.Contains(EventLogging.EventLog(), e => e.Message.StartsWith("Failed to print job [" + failed + "]"));
                // The failed job is still pending, ready for the next pass.
                Assert.Equal(new[] { failed }, api.PrintQueue().Select(j => j.Id));
            }
        }
    }
}
