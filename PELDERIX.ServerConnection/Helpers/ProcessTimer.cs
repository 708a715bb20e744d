using log4net;
using System;
using System.Diagnostics;

namespace PELDERIX.ServerConnection.Helpers
{
    /// <summary>
    /// Times the work done inside its using block and logs it when disposed.
    /// </summary>
    public class ProcessTimer : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ProcessTimer));
        private readonly string name;
        private readonly Stopwatch watch = Stopwatch.StartNew();

        public ProcessTimer(string name)
        {
            this.name = name;
        }

        public void Dispose()
        {
            log.Debug(name + " took " + watch.ElapsedMilliseconds + " ms");
        }
    }
}
