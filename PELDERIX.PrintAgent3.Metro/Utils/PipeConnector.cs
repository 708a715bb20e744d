/*
 * Opens, on demand, a duplex WCF channel over a named pipe to the given address, with the
 * connector itself as the callback object, then lets the subclass register its callbacks on the
 * new proxy. The proxy and factory are static, so every connector of the same TService type shares
 * them, and the first connector to connect is the callback for all of them.
 */
using System.ServiceModel;
using System.Threading;

namespace PELDERIX.PrintAgent3.Metro.Utils;

/// <summary>
/// A duplex channel to one of the service's pipes; the connector itself is the callback object.
/// </summary>
public abstract class PipeConnector<TService> where TService : class {
    private static TService pipeProxy;
    private static ChannelFactory<TService> pipeFactory;
    private readonly string address;

    protected PipeConnector(string address) {
        this.address = address;
    }

    public TService Connection {
        get {
            // Connects lazily on first use, and returns null if every attempt fails.
            if (pipeProxy == null)
                Connect();
            return pipeProxy;
        }
    }

    public void Connect() {
        int count = 0;
        while (count < 10) {
            count++;
            try {
                if (pipeProxy == null || pipeFactory == null || pipeFactory.State != CommunicationState.Opened) {
                    pipeFactory = new DuplexChannelFactory<TService>(
                        this
                        , new NetNamedPipeBinding()
                        , new EndpointAddress(address));
                    pipeProxy = pipeFactory.CreateChannel();
                    Register(pipeProxy);
                    break;
                }
            }
            catch {
                pipeFactory = null;
                pipeProxy = null;
            }
            // The wait grows by 500 ms per attempt, so ten failed attempts wait 27.5 s in all and
            // leave the proxy null.
            Thread.Sleep(500 * count);
        }
    }

    /// <summary>
    /// Registers this connector's callbacks with the service.
    /// </summary>
    protected abstract void Register(TService connection);
}
