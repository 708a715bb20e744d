/*
 * Callback contract for the inbound service; its single one-way operation takes no arguments and
 * returns nothing.
 */
using PELDERIX.PrintAgent3.Models.SignalR;
using PrintServerSharedModels;
using System.ServiceModel;

namespace PELDERIX.PrintAgent3.Models.Interfaces
{
    public interface INamedPipeServiceInboundCallback
    {
        [OperationContract(IsOneWay = true)]
        void PlaceHolder();
}
}
