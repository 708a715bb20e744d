/*
 * WCF contract for subscribing to agent events: a client calls the Register methods to receive
 * calls on INamedPipeServiceEventsCallback, and EventLog returns the stored entries.
 */
using PELDERIX.PrintAgent3.Models.SignalR;
using PrintServerSharedModels;
using System.Collections.Generic;
using System.ServiceModel;

namespace PELDERIX.PrintAgent3.Models.Interfaces
{
    /// <summary>
    /// Duplex callbacks travel back over the caller's session, so the contract requires one.
    /// </summary>
    [ServiceContract(Namespace = "http://ps.printservice.example/", SessionMode = SessionMode.Required, CallbackContract = typeof(INamedPipeServiceEventsCallback))]
    public interface INamedPipeServiceEvents
    {
        [OperationContract]
        void RegisterForMessageEvents();
        [OperationContract]
        void RegisterForStatusChanged();
        [OperationContract]
        List<EventMessage> EventLog();
    }
}
