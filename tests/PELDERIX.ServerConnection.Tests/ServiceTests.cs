/*
 * Starts the built service under mono as its own process and checks what it does from outside: the
 * UId in the shared config file, the printers reported, a job confirmed, a PDF written and the log
 * lines on stdout. The assembly attribute turns off parallel runs for the whole test assembly,
 * because these tests share static state, the config file and the pipe addresses.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELDERIX.ServerConnection.Tests
{
    /// <summary>
    /// Runs the built service as the README starts it: under the test host Settings.Version has no
    /// entry assembly, so only the service itself sends the headers that the print server wants.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// The config file the service writes, under the machine-wide application data folder.
        /// </summary>
        private static readonly string configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Print Agent 3", "appconfig.txt");

        private static Process StartService(StringBuilder output)
        {
            // The service's own build output, beside this project's: bin/<Configuration>/net48.
            var folder = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "PELDERIX.ServerConnection.Tests"), "PELDERIX.ServerConnection");
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "PELDERIX.ServerConnection.exe") + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            var service = Process.Start(info);
            // Output lines arrive on another thread, so the builder is locked; at end of stream
            // Data is null and adds an empty line.
            service.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            service.BeginOutputReadLine();
            return service;
        }

        private static Guid SavedUId()
        {
            // Guid.Empty when the file doesn't exist.
            return File.Exists(configFile) ? (Guid)JObject.Parse(File.ReadAllText(configFile))["UId"] : Guid.Empty;
        }

        [Fact]
        public void ServiceRegistersReportsPrintersAndPrintsAJobAsPdf()
        {
            var pdfFolder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            Directory.CreateDirectory(pdfFolder);
            // The PDFs already there are counted, so only a new file can pass the last wait.
            var pdfsBefore = Directory.GetFiles(pdfFolder).Length;
            // The UId before the run, so the wait can detect the new one the service saves.
            var uidBefore = SavedUId();
            using (var server = new StandIn())
            {
                var service = StartService(new StringBuilder());
                try
                {
                    // A fresh stand-in knows no agent, so the service is given a new UId and saves it.
                    StandIn.WaitFor(() => SavedUId() != uidBefore && SavedUId() != Guid.Empty, "the UId in " + configFile, 20);
                    var uid = SavedUId();
                    // HasPrinters turns true once the service's RefreshPrinters has reached the
                    // server.
                    StandIn.WaitFor(() => (bool)server.SignIn(uid)["Agent"]["HasPrinters"], "the printers to be reported");

                    var job = server.AddJob("PDF", uid);
                    // The longer wait leaves time for the service's loop to reach its next print
                    // pass.
                    StandIn.WaitFor(() => server.Job(job)["PrintedDT"].Type != JTokenType.Null, "the job to be confirmed printed", 30);
                    StandIn.WaitFor(() => Directory.GetFiles(pdfFolder).Length > pdfsBefore, "a new PDF in " + pdfFolder, 20);
                }
                finally
                {
                    // Kill ends the process without running Stop; WaitForExit makes sure it has
                    // gone before StandIn is disposed.
                    service.Kill();
                    service.WaitForExit();
                }
            }
        }

        [Fact]
        public void ServiceFallsBackToTheDefaultHostsAndIsDisconnectedWithoutAServer()
        {
            var output = new StringBuilder();
            var service = StartService(output);
            try
            {
                // No StandIn runs here, so connecting fails; the wait is for the line that the
                // ConnectionStatus setter writes.
                StandIn.WaitFor(() => output.ToString().Contains("Connection status: Disconnected"), "the status Disconnected", 20);
                var log = output.ToString();
                Assert.Contains("Failed to negotiate", log);
                // Negotiation fails, so the print server falls back to a host that this test
                // expects to be StandIn.Url.
                Assert.Contains("Print Server: " + StandIn.Url, log);
                Assert.Contains("Failed to connect", log);
            }
            finally
            {
                service.Kill();
                service.WaitForExit();
            }
        }
    }
}
