// Stand-in for the Topshelf service host library, which is not served here. It holds only the
// members that Program.cs calls, and runs the service as a console program: it builds the
// service, calls WhenStarted, waits for Ctrl+C, then calls WhenStopped. The Windows service
// settings (account, start mode, recovery, description) have no effect. Ctrl+C reaches Mono only
// when the console is a terminal.
using System;
using System.Threading;

namespace Topshelf
{
    public static class HostFactory
    {
        public static void Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            host.Start();
            Console.WriteLine(host.ServiceName + " running; press Ctrl+C to stop.");
            stopped.WaitOne();
            host.Stop();
            // Ends the process here: Mono can abort while it shuts down threads still waiting on
            // the named pipes' listeners.
            Environment.Exit(0);
        }
    }

    public class HostConfigurator
    {
        private Action start;
        private Action stop;

        public string ServiceName { get; private set; }

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            start = () => service.Start(ServiceName);
            stop = service.Stop;
        }

        public void RunAsLocalSystem() { }
        public void StartAutomatically() { }
        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure) { configure(new ServiceRecoveryConfigurator()); }
        public void SetDescription(string description) { }
        public void SetDisplayName(string displayName) { }
        public void SetServiceName(string serviceName) { ServiceName = serviceName; }

        internal void Start() { start(); }
        internal void Stop() { stop(); }
    }

    public class ServiceConfigurator<T> where T : class
    {
        private Func<string, T> factory;
        private Action<T> started;
        private Action<T> stopped;
        private T service;

        public void ConstructUsing(Func<string, T> factory) { this.factory = factory; }
        public void WhenStarted(Action<T> started) { this.started = started; }
        public void WhenStopped(Action<T> stopped) { this.stopped = stopped; }

        internal void Start(string name)
        {
            service = factory(name);
            started(service);
        }

        internal void Stop() { stopped(service); }
    }

    public class ServiceRecoveryConfigurator
    {
        public void RestartService(int delayInMinutes) { }
        public void SetResetPeriod(int days) { }
    }
}
