/*
 * Exposes the events pipe's operations to clients: each registration stores the calling client's
 * callback channel in one of EventLogging's listener lists, and EventLog hands back EventLogging's
 * log; the single shared instance may take several calls at once.
 */
using PELDERIX.PrintAgent3.Models;
using PELDERIX.PrintAgent3.Models.Interfaces;
using System.Collections.Generic;
using System.ServiceModel;

namespace PELDERIX.ServerConnection
{
    /// <summary>
    /// Serves the desktop UI's events pipe: the event log, and pushes of new messages and status changes.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PipePrintAgentEventsService : INamedPipeServiceEvents
    {
        public void RegisterForMessageEvents()
        {
            // OperationContext.Current is set only during an incoming call, so the callback
            // channel belongs to whichever client is making this call.
            EventLogging.Register(EventLogging.MessageListeners, OperationContext.Current.GetCallbackChannel<INamedPipeServiceEventsCallback>());
        }

        public void RegisterForStatusChanged()
        {
            EventLogging.Register(EventLogging.StatusListeners, OperationContext.Current.GetCallbackChannel<INamedPipeServiceEventsCallback>());
        }

        /// <summary>
        /// Returns the log to the client over the pipe.
        /// </summary>
        public List<EventMessage> EventLog()
        {
            return EventLogging.EventLog();
        }
    }
}
