/*
 * Records the statuses and the latest log list pushed to it. Setting Gone makes each callback
 * throw, as a closed pipe would, so that EventLogging drops it.
 */
using PELDERIX.PrintAgent3.Models;
using PELDERIX.PrintAgent3.Models.Interfaces;
using System;
using System.Collections.Generic;

namespace PELDERIX.ServerConnection.Tests
{
    /// <summary>A desktop UI's events callback, as the events pipe hands it to the service.</summary>
    public class Listener : INamedPipeServiceEventsCallback
    {
        public readonly List<string> Statuses = new List<string>();
        /// <summary>
        /// Holds only the last list received, which is a full copy of the event log.
        /// </summary>
        public List<EventMessage> Log;
        public bool Gone;

        public void StatusChanged(string newStatus)
        {
            if (Gone) throw new ObjectDisposedException("pipe");
            Statuses.Add(newStatus);
        }

        public void LogMessageReceived(List<EventMessage> list)
        {
            if (Gone) throw new ObjectDisposedException("pipe");
            Log = list;
        }
    }
}
