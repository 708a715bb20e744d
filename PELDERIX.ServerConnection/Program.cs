using log4net;
using Topshelf;

namespace PELDERIX.ServerConnection
{
    class Program
    {



        static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();

            var rc = HostFactory.Run(x =>                                   //1
            {
                x.Service<AppManager>(s =>                        //2
                {
                    s.ConstructUsing(name => new AppManager());     //3
                    s.WhenStarted(tc => tc.Start());              //4
                    s.WhenStopped(tc => tc.Stop());               //5
                });
                x.RunAsLocalSystem();                           //6

                x.StartAutomatically();
                x.EnableServiceRecovery(r => { r.RestartService(1); r.RestartService(1); r.SetResetPeriod(1); });


                x.SetDescription("Print Agent 3 Service");        //7
                x.SetDisplayName("Print Agent 3");                       //8
                x.SetServiceName("pa3");
            });
        }
    }
}
