/*
 * Configures log4net from the application config file, then hands control to Topshelf, which hosts
 * an AppManager as a Windows service. The service runs as LocalSystem, starts automatically, calls
 * Start and Stop on the manager, and takes its name and description from Constants.
 */
using log4net;
using PELDERIX.PrintAgent3.Models;
using Topshelf;

namespace PELDERIX.ServerConnection
{
    class Program
    {



        static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();

            HostFactory.Run(x =>
            {
                x.Service<AppManager>(s =>
                {
                    s.ConstructUsing(name => new AppManager());
                    s.WhenStarted(manager => manager.Start());
                    s.WhenStopped(manager => manager.Stop());
                });
                x.RunAsLocalSystem();

                x.StartAutomatically();
                // Topshelf reads these values as minutes and days: the first and second failures
                // each restart the service after one minute, and the failure count resets after
                // one day.
                x.EnableServiceRecovery(r => { r.RestartService(1); r.RestartService(1); r.SetResetPeriod(1); });


                x.SetDescription(Constants.SERVICE_DESCRIPTION);
                x.SetDisplayName(Constants.SERVICE_DISPLAY_NAME);
                x.SetServiceName(Constants.SERVICE_NAME);
            });
        }
    }
}
