/*
 * Pipe client for the service's inbound API at a fixed net.pipe endpoint on the local machine,
 * registering callbacks through each connection.
 */
using PELDERIX.PrintAgent3.Models.Interfaces;

namespace PELDERIX.PrintAgent3.Metro.Utils;

public class QueryConnector : PipeConnector<INamedPipeServiceInbound>, INamedPipeServiceInboundCallback {
    public QueryConnector() : base("net.pipe://localhost/pa3inbound/PipePrintAgentApiService") {
    }

    protected override void Register(INamedPipeServiceInbound connection) {
        connection.RegisterCallbacks();
    }

    /// <summary>
    /// Reports a connection only when the base class holds a non-null Connection.
    /// </summary>
    internal bool IsConnected() {
        return Connection != null;
    }

    public void PlaceHolder() {
    }
}
