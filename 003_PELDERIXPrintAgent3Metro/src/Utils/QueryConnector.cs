using System.ServiceModel;
using System.Threading;
using PELDERIX.PrintAgent3.Models.Interfaces;

namespace PELDERIX.PrintAgent3.Metro.Utils;

/// <summary>
/// Also serves as the callback object for the duplex pipe channel.
/// </summary>
public class QueryConnector : INamedPipeServiceInboundCallback {
    /// <summary>
    /// Static, so every instance shares one channel.
    /// </summary>
    private static INamedPipeServiceInbound pipeProxy;
    private static ChannelFactory<INamedPipeServiceInbound> pipeFactory;

    public INamedPipeServiceInbound Connection {
        get {
            if (pipeProxy == null)
                Connect();
            return pipeProxy;
        }
    }

    public void Connect() {
        int count = 0;
        // Up to ten attempts, waiting 500 ms times the attempt number: 0.5 s, 1 s, and so on up to
        // 5 s, 27.5 s in all if every attempt fails.
        while (count < 10) {
            count++;
            try {
                if (pipeProxy == null || pipeFactory == null || pipeFactory.State != CommunicationState.Opened) {
                    pipeFactory = new DuplexChannelFactory<INamedPipeServiceInbound>(
                        this
                        , new NetNamedPipeBinding()
                        , new EndpointAddress("net.pipe://localhost/pa3inbound/PipePrintAgentApiService"));
                    pipeProxy = pipeFactory.CreateChannel();
                    // Any failure up to and including this call lands in the catch.
                    pipeProxy.RegisterCallbacks();
                    break;
                }
            }
            catch {
                // Both are reset so the next pass rebuilds from scratch.
                pipeFactory = null;
                pipeProxy = null;
            }
            Thread.Sleep(500 * count);
        }
    }

    internal bool IsConnected() {
        return Connection != null;
    }

    public void PlaceHolder() {
    }
}
