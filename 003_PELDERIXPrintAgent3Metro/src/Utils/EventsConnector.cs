using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using PELDERIX.PrintAgent3.Models;
using PELDERIX.PrintAgent3.Models.Interfaces;

namespace PELDERIX.PrintAgent3.Metro.Utils;

/// <summary>
/// The service's events pipe: the event log, and the new messages and status changes that the
/// service pushes, raised as events. Also serves as the callback object for the duplex channel.
/// </summary>
public class EventsConnector : INamedPipeServiceEventsCallback {
    private static INamedPipeServiceEvents pipeProxy;
    private static ChannelFactory<INamedPipeServiceEvents> pipeFactory;

    public INamedPipeServiceEvents Connection {
        get {
            if (pipeProxy == null)
                Connect();
            return pipeProxy;
        }
    }

    /// <summary>
    /// Retries as QueryConnector.Connect does, and registers for both pushes.
    /// </summary>
    public void Connect() {
        int count = 0;
        while (count < 10) {
            count++;
            try {
                if (pipeProxy == null || pipeFactory == null || pipeFactory.State != CommunicationState.Opened) {
                    pipeFactory = new DuplexChannelFactory<INamedPipeServiceEvents>(
                        this
                        , new NetNamedPipeBinding()
                        , new EndpointAddress("net.pipe://localhost/pa3events/PipePrintAgentEventsService"));
                    pipeProxy = pipeFactory.CreateChannel();
                    pipeProxy.RegisterForMessageEvents();
                    pipeProxy.RegisterForStatusChanged();
                    break;
                }
            }
            catch {
                pipeFactory = null;
                pipeProxy = null;
            }
            Thread.Sleep(500 * count);
        }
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
