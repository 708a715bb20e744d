/*
 * Keeps a background loop that connects to the print server and then polls it for jobs, and opens
 * two named-pipe hosts through which the desktop UI calls in and receives events. Each status
 * change goes through the ConnectionStatus setter, which logs it and pushes it to the UIs. Print
 * marks the agent Disconnected when the job list can't be fetched, so the loop's next turn
 * reconnects. A one-slot semaphore serialises the print passes of the loop and the pipe's Print.
 * Start must run before Stop, because Stop uses the hosts and the token source that Start creates.
 */
using PELDERIX.PrintAgent3.Logging;
using PELDERIX.PrintAgent3.Models;
using PELDERIX.PrintAgent3.Models.Interfaces;
using PELDERIX.ServerConnection.Helpers;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace PELDERIX.ServerConnection
{
    /// <summary>
    /// The service: keeps the agent connected to the print server, prints its jobs, and serves the
    /// desktop UI over the two named pipes.
    /// </summary>
    public class AppManager
    {
        /// <summary>
        /// Seconds the loop waits between reconnect attempts while not connected.
        /// </summary>
        private const int DisconnectedLoopSecs = 30;
        /// <summary>
        /// One slot, so at most one print pass runs at a time.
        /// </summary>
        private readonly SemaphoreSlim printing = new SemaphoreSlim(1);
        /// <summary>
        /// Replaced by each StartAgent, so StopAgent cancels only the most recent loop.
        /// </summary>
        private CancellationTokenSource cancel;
        private ServiceHost inboundHost;
        private ServiceHost eventsHost;
        private ConnectionStateEnum connectionStatus = ConnectionStateEnum.Disconnected;

        public ConnectionStateEnum ConnectionStatus
        {
            get { return connectionStatus; }
            // Every assignment logs and pushes, even when the value is unchanged: a Connect always
            // pushes Connecting followed by Connected or Disconnected.
            private set
            {
                connectionStatus = value;
                EventLogging.Write("Connection status: " + value);
                EventLogging.StatusChanged(value.ToString());
            }
        }

        public void Start()
        {
            StartAgent();
            // Passing an instance rather than a type makes WCF host it as a singleton, which
            // requires the InstanceContextMode.Single that PipePrintAgentApiService declares.
            inboundHost = OpenHost(new PipePrintAgentApiService(this), typeof(INamedPipeServiceInbound), "net.pipe://localhost/pa3inbound/PipePrintAgentApiService");
            eventsHost = OpenHost(new PipePrintAgentEventsService(), typeof(INamedPipeServiceEvents), "net.pipe://localhost/pa3events/PipePrintAgentEventsService");
        }

        public void Stop()
        {
            EventLogging.Write("Stopping");
            StopAgent();
            inboundHost.Close();
            eventsHost.Close();
        }

        private static ServiceHost OpenHost(object service, Type contract, string address)
        {
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(contract, new NetNamedPipeBinding(), address);
            host.Open();
            EventLogging.Write("Listening on " + address);
            return host;
        }

        /// <summary>
        /// Loads the config file, then connects and prints in the background until StopAgent.
        /// </summary>
        internal void StartAgent()
        {
            Settings.CreateAndInitConfig();
            cancel = new CancellationTokenSource();
            var token = cancel.Token;
            // The loop runs on the thread pool, so Start goes on to open the hosts without waiting
            // for the first connection.
            Task.Run(() => Loop(token));
        }

        internal void StopAgent()
        {
            cancel.Cancel();
        }

        /// <summary>
        /// Connects first, then on each turn prints when connected or reconnects when not.
        /// Cancellation is seen only at the delay or the loop test, so a Connect or Print already
        /// running finishes first.
        /// </summary>
        private async Task Loop(CancellationToken token)
        {
            await Connect();
            while (!token.IsCancellationRequested)
            {
                if (ConnectionStatus == ConnectionStateEnum.Connected)
                {
                    await Print();
                }
                else
                {
                    await Connect();
                }
                // For example, after a failed Connect the status is Disconnected, so the loop
                // waits 30 s before trying again.
                var secs = ConnectionStatus == ConnectionStateEnum.Connected ? Settings.PrintAgent.FallBackLoopSecs : DisconnectedLoopSecs;
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(secs), token);
                }
                catch (TaskCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// Negotiates the hosts, registers with the print server and keeps the UId that it gives,
        /// then reports the local printers.
        /// </summary>
        internal async Task Connect()
        {
            // The steps depend on each other: the hosts are negotiated first, the HTTP client is
            // built next, and only then is the agent's config fetched.
            ConnectionStatus = ConnectionStateEnum.Connecting;
            try
            {
                await Remote.NegotiateConnection();
                Remote.CreateHttpClientWithCredentials(string.Empty);
                Settings.PrintAgent = await Remote.Get_Config();
                Settings.IsLinked = Settings.PrintAgent.AssosiatedDt.HasValue;
                if (Settings.LocalSetting.UId != Settings.PrintAgent.UId)
                {
                    Settings.LocalSetting.UId = Settings.PrintAgent.UId;
                    // The config file is written only when the server hands out a different UId.
                    Settings.SaveConfig();
                }
                // Set before RefreshPrinters, so if reporting the printers throws, the catch still
                // turns the status to Disconnected. The bool result of RefreshPrinters is ignored.
                ConnectionStatus = ConnectionStateEnum.Connected;
                await RefreshPrinters();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Connect");
                EventLogging.Write("Failed to connect: " + ex.GetInnerMostMessage());
                // Any failure at any step ends here, and the event log gets the innermost
                // exception's message.
                ConnectionStatus = ConnectionStateEnum.Disconnected;
            }
        }

        internal Task<bool> RefreshPrinters()
        {
            var printers = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            EventLogging.Write("Printers: " + string.Join(", ", printers));
            // Sends the installed printer names with the machine and user names under the UId that
            // Connect saved.
            return Remote.Send_Printers(Settings.LocalSetting.UId, printers, Environment.MachineName, Environment.UserName);
        }

        /// <summary>
        /// One print pass over the pending jobs; a job is confirmed only once all its items printed.
        /// Passes never overlap, so a job is not printed twice by the loop and the UI's Print.
        /// </summary>
        internal async Task Print()
        {
            // A second caller waits rather than skipping, so a UI Print made during a loop pass
            // runs after that pass.
            await printing.WaitAsync();
            try
            {
                var jobs = await Remote.Get_PendingPrintJobs();
                if (jobs == null)
                {
                    // The server could not be reached or refused the agent: connect again.
                    ConnectionStatus = ConnectionStateEnum.Disconnected;
                    return;
                }
                foreach (var job in jobs)
                {
                    // A failure stays within its job: it is logged, the job is not confirmed, so
                    // it stays pending and the next pass retries it.
                    try
                    {
                        var items = await Remote.Get_JobDetails(job.Id);
                        // A job whose details come back null is skipped without confirmation.
                        if (items == null) continue;
                        foreach (var item in items)
                        {
                            // Items print in order, so if a later item throws, the earlier items
                            // have already printed and will print again on retry.
                            PrintItem(item.BinaryDocument, item.PrinterPath);
                        }
                        await Remote.Post_PrintCompleted(job.Id);
                        EventLogging.Write("Printed job [" + job.Id + "]");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Print job " + job.Id);
                        EventLogging.Write("Failed to print job [" + job.Id + "]: " + ex.GetInnerMostMessage());
                    }
                }
            }
            finally
            {
                // Runs on the early return as well, so the semaphore is always released.
                printing.Release();
            }
        }

        /// <summary>
        /// Prints the decoded image as a single page, at its own size, from the top-left corner of
        /// the margins. An unknown printer name makes Print throw, which fails the job.
        /// </summary>
        private static void PrintItem(byte[] png, string printerPath)
        {
            // GDI+ needs the stream to stay readable for as long as the image is in use.
            using (var image = Image.FromStream(new MemoryStream(png)))
            using (var document = new PrintDocument())
            {
                document.PrinterSettings.PrinterName = printerPath;
                document.PrintPage += (sender, e) => e.Graphics.DrawImage(image, e.MarginBounds.Location);
                document.Print();
            }
        }
    }
}
