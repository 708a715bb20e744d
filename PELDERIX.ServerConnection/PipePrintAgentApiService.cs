/*
 * Implements the UI's inbound pipe contract as one shared instance that may serve several calls at
 * once. Its synchronous operations block on the async work of AppManager and Remote through Wait
 * or Result. Overlapping Print calls are kept apart by AppManager's semaphore, not by this class.
 */
using PELDERIX.PrintAgent3.Models;
using PELDERIX.PrintAgent3.Models.Interfaces;
using PrintServerSharedModels;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace PELDERIX.ServerConnection
{
    /// <summary>
    /// Serves the desktop UI's query pipe: each call goes straight to the agent, Remote or Settings.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PipePrintAgentApiService : INamedPipeServiceInbound
    {
        private readonly AppManager app;
        /// <summary>
        /// Only ever added to here; access is under its own lock because calls can run at the same
        /// time.
        /// </summary>
        private readonly List<INamedPipeServiceInboundCallback> callbacks = new List<INamedPipeServiceInboundCallback>();

        public PipePrintAgentApiService(AppManager app)
        {
            this.app = app;
        }

        public void RegisterCallbacks()
        {
            lock (callbacks)
            {
                // OperationContext.Current exists only inside a WCF call, so this works only when
                // it is called through the pipe.
                callbacks.Add(OperationContext.Current.GetCallbackChannel<INamedPipeServiceInboundCallback>());
            }
        }

        public string UrlLinkForAdmin()
        {
            return Remote.HostUrls.ShipServer;
        }

        public string CurrentConnectionStatus()
        {
            return app.ConnectionStatus.ToString();
        }

        public void Print()
        {
            // Blocks until the pass ends, including any wait for a pass the loop is already
            // running; a failure reaches the caller wrapped in an AggregateException.
            app.Print().Wait();
        }

        public bool RefreshPrinters()
        {
            return app.RefreshPrinters().Result;
        }

        public void Reconnect()
        {
            // Runs a Connect of its own, beside whatever the background loop is doing.
            app.Connect().Wait();
        }

        public bool Restart()
        {
            // Cancels the current loop and starts a new one that reloads the config file; the old
            // loop ends after its current step.
            app.StopAgent();
            app.StartAgent();
            return true;
        }

        /// <summary>
        /// Stops after this call has returned, since stopping closes the pipe that carries it.
        /// </summary>
        public void Shutdown()
        {
            Task.Run(() =>
            {
                app.Stop();
                // Ends the process with exit code 0 once both hosts are closed.
                Environment.Exit(0);
            });
        }

        public string CurrentVersion()
        {
            return Settings.Version;
        }

        public List<PrintJob> PrintQueue()
        {
            // Null when the server can't be reached, the same case that Print treats as a
            // disconnect.
            return Remote.Get_PendingPrintJobs().Result;
        }

        public ConnectionTest DetectProxy()
        {
            return Remote.VerifyProxyConnection();
        }

        public bool SaveProxyCredentials(bool useProxy, string proxy, string port, bool useAuthentication, string username, string password, string domain)
        {
            Settings.SaveProxy(useProxy, proxy, port, useAuthentication, username, password, domain);
            // Always true; a failure inside SaveProxy reaches the caller as an exception.
            return true;
        }

        public ConnectionTest TestProxyCredentials(bool useProxy, string proxy, string port, bool useAuthentication, string username, string password, string domain)
        {
            return Remote.TestProxyCredentials(useProxy, proxy, port, useAuthentication, username, password, domain).Result;
        }

        public LocalSettings CurrentSettings()
        {
            return Settings.LocalSetting;
        }

        public void AddEvent(string msg)
        {
            EventLogging.Write(msg);
        }

        public PrintAgentV3 CurrentPrintAgent()
        {
            return Settings.PrintAgent;
        }

        public string CurrentDataFolder()
        {
            return Settings.DataFolder;
        }
    }
}
