/*
 * Callback contract for the events service; both operations are one-way, so the service pushes
 * status text or log entries without waiting for a reply.
 */
using PELDERIX.PrintAgent3.Models.SignalR;
using PrintServerSharedModels;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace PELDERIX.PrintAgent3.Models.Interfaces
{
    public interface INamedPipeServiceEventsCallback
    {
        [OperationContract(IsOneWay = true)]
        void StatusChanged(String newStatus);

        [OperationContract(IsOneWay = true)]
        void LogMessageReceived(List<EventMessage> list);
    }
}
