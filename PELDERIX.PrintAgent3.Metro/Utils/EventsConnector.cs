using System.Collections.Generic;
using PELDERIX.PrintAgent3.Models;
using PELDERIX.PrintAgent3.Models.Interfaces;

namespace PELDERIX.PrintAgent3.Metro.Utils;

/// <summary>
/// The service's events pipe: the event log, and the new messages and status changes that the
/// service pushes, raised as events. Also serves as the callback object for the duplex channel.
/// </summary>
public class EventsConnector : PipeConnector<INamedPipeServiceEvents>, INamedPipeServiceEventsCallback {
    public EventsConnector() : base("net.pipe://localhost/pa3events/PipePrintAgentEventsService") {
    }

    protected override void Register(INamedPipeServiceEvents connection) {
        connection.RegisterForMessageEvents();
        connection.RegisterForStatusChanged();
    }

    public delegate void LogMessageReceivedHandler(List<EventMessage> list);

    public event LogMessageReceivedHandler OnLogMessageReceived;

    public void LogMessageReceived(List<EventMessage> list) {
        if (OnLogMessageReceived != null)
            OnLogMessageReceived(list);
    }

    public delegate void StatusChangedHandler(string newStatus);

    public event StatusChangedHandler OnStatusChanged;

    public void StatusChanged(string newStatus) {
        if (OnStatusChanged != null)
            OnStatusChanged(newStatus);
    }
}
